/*
 * Holds an ordered list of child actions, variables and functions read from the installer script
 * XML, and runs it forward on install and in reverse on uninstall. Each group is a variable scope:
 * names are looked up locally first and then up the Parent chain, and `%name%` tokens in text are
 * expanded from that scope. While executing, variables that need user input are collected and
 * shown in one blocking dialog just before the next non-variable item runs. Before each child
 * runs, its Root and Parent are set from this group, so this group must already have a Root.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.ServiceProcess;
using System;
using System.Threading;

namespace Dorvara.Web.Installer.Script.Actions
{
    public class ActionGroup : Action
    {
        /// <summary>
        /// Variables are looked for between % and i.e. %SolutionDirectory% will be translated to the value of the variable specified in the script.config with name "SolutionDirectory"
        /// </summary>
        private static readonly Regex variablePattern = new Regex(@"%[-_a-zA-Z][-_a-zA-Z0-9]*%", RegexOptions.Compiled);

        /// <summary>
        /// Backing list for ActionsAndVariables; list order is execution order and may mix
        /// Variable, Function and Action objects.
        /// </summary>
        private List<object> actionsAndVariables;

        internal override string ReplaceVariables(string source)
        {
            if (source == null)
                return null;

            // Matches are collected from the input before any replacement, so text brought in by a
            // substituted value is not scanned again in this pass. For example, "%Dir%\bin" with
            // Dir = "C:\App" gives "C:\App\bin", and a name with no variable in any scope is left
            // as written.
            foreach (Match m in variablePattern.Matches(source))
            {
                string fullVariableName = m.Groups[0].Value;
                // Strips the surrounding percent signs, so "%Dir%" becomes "Dir".
                string variableName = fullVariableName.Substring(1, fullVariableName.Length - 2);
                Variable variable = GetVariable(variableName);
                if (variable != null)
                    source = source.Replace(fullVariableName, variable.GetExpandedValue());
            }
            return source;
        }

        /// <summary>
        /// Variables of this scope keyed by name with the default case-sensitive comparer; filled
        /// by Execute, CollectAllVariables, CopyVariablesFrom and AddVariable.
        /// </summary>
        private Dictionary<string, Variable> variablesHash = new Dictionary<string, Variable>();

        /// <summary>
        /// Copies only the other group's own scope, not its parents. An existing entry with the
        /// same name gets its value overwritten; a new entry is a fresh Variable holding the
        /// other's expanded value at this moment, not a link to it.
        /// </summary>
        internal void CopyVariablesFrom(ActionGroup otherGroup)
        {
            foreach (Variable otherVariable in otherGroup.variablesHash.Values)
            {
                if (variablesHash.ContainsKey(otherVariable.Name))
                {
                    variablesHash[otherVariable.Name].Value = otherVariable.GetExpandedValue();
                }
                else
                {
                    Variable newVariable = new Variable(otherVariable.Name, otherVariable.GetExpandedValue());
                    newVariable.owner = this;

                    // UserControl is copied only if it was changed on the source variable;
                    // otherwise the new variable keeps its constructor default.
                    if(otherVariable.userControlChanged)
                        newVariable.UserControl = otherVariable.UserControl;
                    variablesHash.Add(otherVariable.Name, newVariable);
                }
            }
        }

        internal Variable GetLocalVariable(string name)
        {
            if (variablesHash.ContainsKey(name))
                return (variablesHash[name]);

            return null;
        }

        /// <summary>
        /// The nearest scope wins: a local variable hides one with the same name in any enclosing
        /// group.
        /// </summary>
        internal Variable GetVariable(string name)
        {
            Variable local = GetLocalVariable(name);
            if (local != null)
                return local;

            if (Parent != null)
                return Parent.GetVariable(name);

            return null;
        }

        #region XML serialization

        /// <summary>
        /// Each XML element name maps to its type; the serializer keeps document order in the list,
        /// which sets execution order.
        /// </summary>
        [XmlElement("If", typeof(If))]
        [XmlElement("Variable", typeof(Variable))]
        [XmlElement("Function", typeof(Function))]
        [XmlElement("Install", typeof(Install))]
        [XmlElement("Invoke", typeof(Invoke))]
        [XmlElement("Download", typeof(Download))]
        [XmlElement("CopyFile", typeof(CopyFile))]
        [XmlElement("ExecuteFile", typeof(ExecuteFile))]
        [XmlElement("InstallService", typeof(InstallService))]
        [XmlElement("StartService", typeof(StartService))]
        [XmlElement("ModifyTextFile", typeof(ModifyTextFile))]
        [XmlElement("SetEnvironmentVariable", typeof(SetEnvironmentVariable))]
        public List<object> ActionsAndVariables
        {
            get
            {
                return actionsAndVariables;
            }
            set
            {
                actionsAndVariables = value;
            }
        }

        #endregion

        public override void Execute()
        {
            if (ActionsAndVariables != null)
            {
                Variable var;
                List<Variable> userVariables = new List<Variable>();
                foreach (object actionOrFunction in ActionsAndVariables)
                {
                    // Variables are registered in the scope and may be queued for the user dialog;
                    // they are not executed.
                    if (actionOrFunction is Variable)
                    {
                        var = actionOrFunction as Variable;
                        var.owner = this;

                        // If the name is already in this scope, for example from CopyVariablesFrom
                        // or AddVariable, the existing instance is used instead of the one read
                        // from XML.
                        if (variablesHash.ContainsKey(var.Name))
                            var = variablesHash[var.Name];

                        Variable parentVariable = null;
                        if (Parent != null)
                            parentVariable = Parent.GetVariable(var.Name);

                        // A variable already defined in an enclosing group takes precedence, so
                        // this declaration is neither registered nor shown to the user.
                        if (parentVariable == null)
                        {
                            if (!variablesHash.ContainsKey(var.Name))
                                variablesHash.Add(var.Name, var);

                            // During an offline install, web-control variables are skipped unless
                            // they are checkboxes whose expanded value is not "false".
                            if (Root.InstallingOffline && var.WebControl && (var.UserControl != Variable.UserControlType.Checkbox || var.GetExpandedValue() == "false"))
                                continue;

                            if (var.UserControl == Variable.UserControlType.None)
                                continue;

                            userVariables.Add(var);
                        }
                    }
                    else
                    {
                        // Queued variables are shown just before the next non-variable item runs.
                        // Variables at the end of the list with no item after them are never
                        // shown.
                        if (userVariables.Count > 0)
                        {
                            if (!Root.CollectingOfflineInstallerFiles)
                            {
                                // The dialog is handed a wait state whose event must be set when
                                // the user is done; this thread blocks on it, then reads
                                // Cancelled.
                                using (ManualResetEvent resultEvent = new ManualResetEvent(false))
                                {
                                    DialogWaitState waitState = new DialogWaitState();
                                    waitState.WaitHandle = resultEvent;

                                    Root.DoUserVariableDialog(userVariables, waitState);

                                    waitState.WaitHandle.WaitOne();

                                    if (waitState.Cancelled)
                                        throw new UserCancelledException();
                                }
                            }
                            // The queue is cleared even when the dialog is skipped while
                            // collecting offline files.
                            userVariables.Clear();
                        }
                        Action action = (Action)actionOrFunction;
                        action.Root = Root;
                        action.Parent = this;

                        // Root is copied from this group, so this throws when the group itself has
                        // no Root.
                        if (action.Root == null)
                            throw new ApplicationException("Data model transition error (object with no root): " + action);

                        // A Function is not run in place; only its variables are registered.
                        if (actionOrFunction is Function)
                        {
                            (actionOrFunction as Function).CollectAllVariables();
                        }
                        else
                        {
                            // Only items marked for install, or for both install and uninstall,
                            // run here.
                            if (action.ExecuteDuring == Script.ExecuteDuringEvent.InstallAndUninstall
                                || action.ExecuteDuring == Script.ExecuteDuringEvent.InstallOnly)
                            {

                                object entry = null;
                                // With ExecuteUndo set, the action runs its Undo during install
                                // and logs its UndoMessage instead.
                                string executeMessage = action.ExecuteUndo ? action.UndoMessage : action.ExecuteMessage;
                                if (executeMessage != null && !action.Quiet)
                                    entry = Root.DoLog(executeMessage + "...", null);

                                // A user cancel is rethrown to stop the whole run; any other
                                // exception is logged under the action's entry and execution moves
                                // on, and "Done." is still logged.
                                try
                                {
                                    if (action.ExecuteUndo)
                                        action.Undo();
                                    else
                                        action.Execute();
                                }
                                catch (UserCancelledException)
                                {
                                    throw;
                                }
                                catch (Exception e)
                                {
                                    Root.DoLog(e.Message, entry);
                                }
                                if (entry != null)
                                    Root.DoLog("Done.", entry);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared between the thread waiting in Execute and the dialog handler: the handler sets
        /// Cancelled, then signals WaitHandle.
        /// </summary>
        public sealed class DialogWaitState
        {
            public ManualResetEvent WaitHandle;
            public bool Cancelled;
        }

        public sealed class UserCancelledException : Exception
        {
        }

        /// <summary>
        /// Registers this group's variables without prompting, using the same rule as Execute: a
        /// name already defined in an enclosing group is not added.
        /// </summary>
        protected void CollectAllVariables()
        {
            if (ActionsAndVariables != null)
            {
                foreach (object actionOrFunction in ActionsAndVariables)
                {
                    if (!(actionOrFunction is Variable))
                        continue;

                    var variable = (Variable)actionOrFunction;
                    variable.owner = this;

                    Variable parentVariable = null;
                    if (Parent != null)
                        parentVariable = Parent.GetVariable(variable.Name);

                    if (parentVariable == null && !variablesHash.ContainsKey(variable.Name))
                        variablesHash.Add(variable.Name, variable);
                }
            }
        }

        /// <summary>
        /// Searches this group's list first, then enclosing groups; the first Function with a
        /// matching name wins.
        /// </summary>
        internal Function GetFunction(string name)
        {
            if (ActionsAndVariables != null)
            {
                foreach (object actionOrFunction in ActionsAndVariables)
                {
                    if ((actionOrFunction is Function) && ((actionOrFunction as Function).Name == name))
                        return actionOrFunction as Function;
                }
            }
            if (Parent != null)
                return Parent.GetFunction(name);

            return null;
        }

        /// <summary>
        /// Throws when the name already exists in this scope; names from enclosing groups are not
        /// checked.
        /// </summary>
        internal void AddVariable(string name, string value)
        {
            Variable var = new Variable(name, value);
            var.owner = this;
            if (variablesHash.ContainsKey(name))
            {
                throw new ApplicationException("Variables with the same name (" + name + ") in the same scope are not allowed. This is a usage error.");
            }
            variablesHash.Add(name, var);
        }

        /// <summary>
        /// Variables of this group and of each child Function are collected first, so names resolve
        /// even if Execute never ran on this group.
        /// </summary>
        public override void Undo()
        {
            if (ActionsAndVariables != null)
            {
                CollectAllVariables();

                Function function;
                foreach (object actionOrFunction in ActionsAndVariables)
                {
                    if (!(actionOrFunction is Function))
                        continue;

                    function = (Function)actionOrFunction;
                    function.Parent = this;
                    function.Root = Root;
                    function.CollectAllVariables();
                }

                // Children are undone in reverse list order, so later install steps are reversed
                // first.
                for (int i = ActionsAndVariables.Count - 1; i >= 0;i-- )
                {
                    object actionOrFunction = ActionsAndVariables[i];

                    if (Root == null)
                        throw new ApplicationException("Data model transition error (object with no root): " + this);

                    if ((actionOrFunction is Variable) || (actionOrFunction is Function))
                        continue;

                    Action action = (Action)actionOrFunction;

                    // Only items marked for uninstall, or for both install and uninstall, are
                    // reversed.
                    if (action.ExecuteDuring == Script.ExecuteDuringEvent.InstallAndUninstall || action.ExecuteDuring == Script.ExecuteDuringEvent.UninstallOnly)
                    {
                        action.Parent = this;
                        action.Root = Root;

                        object entry = null;

                        // Messages swap like the calls: with ExecuteUndo set, Execute runs and
                        // ExecuteMessage is logged.
                        string executeMessage = action.ExecuteUndo ? action.ExecuteMessage : action.UndoMessage;
                        if(executeMessage != null && !action.Quiet)
                            entry = Root.DoLog(executeMessage + "...", null);

                        try
                        {
                            if (action.ExecuteUndo)
                                action.Execute();
                            else
                                action.Undo();
                        }
                        catch (Exception exception)
                        {
                            Root.DoLog(exception.Message, entry);
                            // Unlike Execute, any failure is logged and rethrown, so uninstall
                            // stops at the first failing action.
                            throw;
                        }
                        if (entry != null)
                            Root.DoLog("Done.", entry);
                    }
                }
            }
        }
    }
}

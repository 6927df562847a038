using System;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Dorvara.Web.Installer.Script.Actions {
	// Sets an environment variable
	public sealed class SetEnvironmentVariable : Action {
		string m_Name;
		string m_Value;
		string m_PreviousValue;


		// The name of the environment variable
		[XmlAttribute]
		public string Name {
			get { return m_Name; }
			set { m_Name = value; }
		}

		// The value of the environment variable
		[XmlAttribute]
		public string Value {
			get { return m_Value; }
			set { m_Value = value; }
		}

		// The machine value the variable held before Execute (null when it had none), restored by Undo
		[XmlAttribute]
		public string PreviousValue {
			get { return m_PreviousValue; }
			set { m_PreviousValue = value; }
		}

		// Evaluates the value of the variable
		public string ResolveValue() {
			if (Value == null)
				return null;
			return Parent.ReplaceVariables(Value);
		}

		// Executes the action
		public override void Execute() {
			if (Root.CollectingOfflineInstallerFiles)
				return;

			PreviousValue = Environment.GetEnvironmentVariable(Name, EnvironmentVariableTarget.Machine);
			// Writes to the machine scope, which needs administrative rights; a null resolved
			// value deletes the variable.
			Environment.SetEnvironmentVariable(Name, ResolveValue(), EnvironmentVariableTarget.Machine);
		}

		// Undoes the action
		public override void Undo() {
			if (Root.CollectingOfflineInstallerFiles)
				return;

			// Restores the value held before Execute; a variable that had none is deleted.
			Environment.SetEnvironmentVariable(Name, PreviousValue, EnvironmentVariableTarget.Machine);
		}

		[XmlIgnore]
		internal override string ExecuteMessage {
			get { return "Setting environment variable " + Name + "'."; }
		}
		[XmlIgnore]
		internal override string UndoMessage {
			get { return "Setting environment variable " + Name + "'."; }
		}
	}
}

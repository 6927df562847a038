using System;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Dorvara.Web.Installer.Script.Actions {
	// Sets an environment variable
	public sealed class SetEnvironmentVariable : Action {
		string m_Name;
		string m_Value;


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

			// Writes to the machine scope, which needs administrative rights; a null resolved
			// value deletes the variable.
			Environment.SetEnvironmentVariable(Name, ResolveValue(), EnvironmentVariableTarget.Machine);
		}

		// Undoes the action
		public override void Undo() {
			if (Root.CollectingOfflineInstallerFiles)
				return;

			// Undo always deletes the variable, so any value it held before Execute is lost.
			Environment.SetEnvironmentVariable(Name, null, EnvironmentVariableTarget.Machine);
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

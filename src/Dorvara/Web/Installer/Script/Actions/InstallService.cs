using System;
using System.Xml.Serialization;

namespace Dorvara.Web.Installer.Script.Actions
{
	/// <summary>
	/// Registers an automatically starting Windows service; Undo removes it.
	/// </summary>
	public sealed class InstallService : Action
	{
		string name;
		string displayName;
		string binaryPath;

		[XmlAttribute]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		[XmlAttribute]
		public string DisplayName
		{
			get { return displayName; }
			set { displayName = value; }
		}

		[XmlAttribute]
		public string BinaryPath
		{
			get { return binaryPath; }
			set { binaryPath = value; }
		}

		public override void Execute()
		{
			if (Root.CollectingOfflineInstallerFiles)
				return;

			if (!ServiceNative.InstallService(Parent.ReplaceVariables(BinaryPath), Name, DisplayName))
				throw new ApplicationException("Cannot install service " + Name + ".");
		}

		public override void Undo()
		{
			if (Root.CollectingOfflineInstallerFiles)
				return;

			ServiceNative.RemoveService(Name);
		}

		[XmlIgnore]
		internal override string ExecuteMessage
		{
			get { return "Installing service " + Name; }
		}

		[XmlIgnore]
		internal override string UndoMessage
		{
			get { return "Removing service " + Name; }
		}
	}
}

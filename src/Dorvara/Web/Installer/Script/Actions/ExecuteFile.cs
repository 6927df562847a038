using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace Dorvara.Web.Installer.Script.Actions
{
	/// <summary>
	/// Runs a program and waits for it to end; the path is relative like other script paths.
	/// </summary>
	public sealed class ExecuteFile : Action
	{
		string file;

		[XmlAttribute]
		public string File
		{
			get { return file; }
			set { file = value; }
		}

		public override void Execute()
		{
			if (Root.CollectingOfflineInstallerFiles)
				return;

			string path = Parent.ReplaceVariables(File);
			bool usingTemporaryDirectory;
			DirectoryInfo directory = GetAbsoluteDirectory(path, out usingTemporaryDirectory);
			if (directory == null)
				throw new ApplicationException("Cannot find " + path + ".");

			ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(directory.FullName, Path.GetFileName(path)));
			startInfo.UseShellExecute = false;
			startInfo.WorkingDirectory = directory.FullName;
			using (Process process = Process.Start(startInfo))
				process.WaitForExit();
		}

		// Nothing to undo; with ExecuteUndo the program runs during uninstall instead.
		public override void Undo()
		{
		}

		[XmlIgnore]
		internal override string ExecuteMessage
		{
			get { return "Executing " + Parent.ReplaceVariables(File); }
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;

namespace Dorvara.Web.Installer {
	// The command line: /offline, /network, /session:<id> and Name=Value script variables. With no
	// arguments and Install.data beside the program (the copy Add/Remove starts) it is a repair.
	public sealed class InstallerHost {
		bool repair;
		bool offline;
		bool network;
		string session = string.Empty;
		string dataDir;
		string project;
		List<KeyValuePair<string, string>> scriptArguments = new List<KeyValuePair<string, string>>();

		public InstallerHost(string[] arguments, string programDirectory) {
			repair = arguments.Length == 0 && File.Exists(Path.Combine(programDirectory, "Install.data"));
			if (repair)
				dataDir = programDirectory;
			foreach (string argument in arguments) {
				if (argument.Equals("/offline", StringComparison.OrdinalIgnoreCase))
					offline = true;
				else if (argument.Equals("/network", StringComparison.OrdinalIgnoreCase))
					network = true;
				else if (argument.StartsWith("/session:", StringComparison.OrdinalIgnoreCase))
					session = argument.Substring("/session:".Length);
				else if (argument.IndexOf('=') > 0)
					scriptArguments.Add(new KeyValuePair<string, string>(argument.Substring(0, argument.IndexOf('=')), argument.Substring(argument.IndexOf('=') + 1)));
			}
		}

		public bool Repair() { return repair; }
		public bool OfflineInstall() { return offline; }
		public bool NetworkInstall() { return network; }
		public string Session() { return session; }
		public string DataDir() { return dataDir; }
		public void SetDataDir(string dataDir) { this.dataDir = dataDir; }
		public string Project() { return project; }
		public void SetProject(string project) { this.project = project; }
		public IEnumerable<KeyValuePair<string, string>> ScriptArguments() { return scriptArguments; }
	}
}

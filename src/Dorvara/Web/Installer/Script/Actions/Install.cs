using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace Dorvara.Web.Installer.Script.Actions
{
	/// <summary>
	/// A project's install script: the root of Install.data, and nested as &lt;Install Project="X"/&gt;.
	/// With no items of its own it obtains its script (from the deploy server, or offline from the
	/// package's files); the loaded items stay in the group so Undo finds them.
	/// </summary>
	public class Install : ActionGroup
	{
		[XmlAttribute]
		public string Project { get; set; }

		[XmlAttribute]
		public string ProjectDisplayName { get; set; }

		[XmlAttribute]
		public string Version { get; set; }

		public OfflineInstallFiles OfflineInstallFiles { get; set; }

		[XmlIgnore]
		public bool Undoing { get; set; }

		[XmlIgnore]
		public string DownloadSessionIdentifier { get; set; }

		[XmlIgnore]
		public bool InstallingOffline { get; set; }

		[XmlIgnore]
		public bool NetworkInstall { get; set; }

		[XmlIgnore]
		public string ExecutablePath { get; set; }

		[XmlIgnore]
		public bool CollectingOfflineInstallerFiles { get; set; }

		[XmlIgnore]
		public bool SavingOfflineInstallerScript { get; set; }

		public event Func<string, object, object> Log;
		public event Action<int> UpdateProgress;
		public event Action<IEnumerable<Variable>, DialogWaitState> UserVariableDialog;

		/// <summary>
		/// Returns the handler's id for the entry, which later calls pass back to add to that line.
		/// </summary>
		internal object DoLog(string message, object entry)
		{
			Func<string, object, object> log = Log;
			return log != null ? log(message, entry) : null;
		}

		internal void DoUpdateProgress(int percent)
		{
			Action<int> updateProgress = UpdateProgress;
			if (updateProgress != null)
				updateProgress(percent);
		}

		internal void DoUserVariableDialog(IEnumerable<Variable> variables, DialogWaitState waitState)
		{
			Action<IEnumerable<Variable>, DialogWaitState> userVariableDialog = UserVariableDialog;
			if (userVariableDialog != null)
				userVariableDialog(variables, waitState);
		}

		/// <summary>
		/// While collecting an offline package, fetches a file into the executable's folder and
		/// records it under the key Download looks up offline.
		/// </summary>
		internal void DoDownload(string project, string version, string configuration, string file)
		{
			string key = project.ToLower() + "_" + (file ?? configuration ?? "Release");
			using (WebClient client = new WebClient())
			{
				client.QueryString["sessionId"] = DownloadSessionIdentifier;
				client.QueryString["projectName"] = project;
				if (version != null)
					client.QueryString["version"] = version;
				client.QueryString["architecture"] = HostInfo.OperatingSystemArchitecture();
				if (file != null)
					client.QueryString["file"] = file;
				else
					client.QueryString["config"] = configuration ?? "Release";
				client.DownloadFile(new Uri("http://deploy.example/download"), Path.Combine(Path.GetDirectoryName(ExecutablePath), key));
			}
			if (OfflineInstallFiles == null)
				OfflineInstallFiles = new OfflineInstallFiles();
			OfflineInstallFiles.DownloadFiles[key] = key;
		}

		List<object> LoadScript()
		{
			string script;
			if (Root.InstallingOffline)
			{
				string directory = Path.GetDirectoryName(Root.ExecutablePath);
				script = File.ReadAllText(Path.Combine(directory, Root.OfflineInstallFiles.Projects[Project].FileNameInstallScript));
			}
			else
			{
				using (WebClient client = new WebClient())
				{
					client.QueryString["project"] = Project;
					if (Version != null)
						client.QueryString["version"] = Version;
					client.QueryString["session"] = Root.DownloadSessionIdentifier;
					script = client.DownloadString(new Uri("http://deploy.example/install-script"));
				}
				if (script.StartsWith("::"))
					throw new ServerResponseException(Project, script);
			}
			using (StringReader reader = new StringReader(script))
				return ((Install)new XmlSerializer(typeof(Install)).Deserialize(reader)).ActionsAndVariables;
		}

		public override void Execute()
		{
			if (ActionsAndVariables == null || ActionsAndVariables.Count == 0)
				ActionsAndVariables = LoadScript();

			base.Execute();
		}
	}
}

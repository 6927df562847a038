using System;

namespace Dorvara.Web.Installer.Script {
	// A collection of files for an offline installation
	public class OfflineInstallFiles {
		/// <summary>
		/// Keyed by project; each entry records the version and the install script file name used
		/// for the offline installation.
		/// </summary>
		SerializableDictionary<string, ProjectInformation> projects = new SerializableDictionary<string, ProjectInformation>();
		/// <summary>
		/// Kept as a SerializableDictionary, since the XML serializer cannot write a plain
		/// Dictionary.
		/// </summary>
		SerializableDictionary<string, string> downloadFiles = new SerializableDictionary<string, string>();
		string mainProject;
		string mainProjectVersion;

		/// <summary>
		/// The version and install script file name of one project.
		/// </summary>
		public class ProjectInformation {
			// The XML serializer needs a parameterless constructor
			public ProjectInformation () {
			}

			public ProjectInformation (string version, string fileNameInstallScript) {
				this.version = version;
				this.fileNameInstallScript = fileNameInstallScript;
			}

			string version;
			string fileNameInstallScript;

			public string Version {
				get { return version; }
				set { version = value; }
			}

			public string FileNameInstallScript {
				get { return fileNameInstallScript; }
				set { fileNameInstallScript = value; }
			}
		}

		public SerializableDictionary<string, ProjectInformation> Projects {
			get { return projects; }
			set { projects = value; }
		}

		public SerializableDictionary<string, string> DownloadFiles {
			get { return downloadFiles; }
			set { downloadFiles = value; }
		}

		// The product code of the product that is submitted for installation
		public string MainProject {
			get { return mainProject; }
			set { mainProject = value; }
		}

		// The product version of the product that is submitted for installation
		public string MainProjectVersion {
			get { return mainProjectVersion; }
			set { mainProjectVersion = value; }
		}
	}
}

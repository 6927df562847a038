using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Linq;

namespace Dorvara.Web.Installer.Script.Actions
{
	public sealed partial class Download
		: ActionGroup
	{
		string project;

		/// <summary>
		/// The project name as identified by the web deployment service.
		/// </summary>
		[XmlAttribute]
		public string Project
		{
			get { return project; }
			set { project = value; }
		}

		string configuration;

		/// <summary>
		/// The configuration of the project to download binaries (Release, Debug, Release-Symbols, etc).
		/// </summary>
		[XmlAttribute]
		public string Configuration
		{
			get { return configuration; }
			set { configuration = value; }
		}

		string version;

		/// <summary>
		/// The version to download
		/// </summary>
		[XmlAttribute]
		public string Version
		{
			get { return version; }
			set { version = value; }
		}

		string potentialConfigurations;

		/// <summary>
		/// The alternative configurations (in case the requested one is not available).
		/// </summary>
		[XmlAttribute]
		public string PotentialConfigurations
		{
			get { return potentialConfigurations; }
			set { potentialConfigurations = value; }
		}
		
		/// <summary>
		/// Gets the Potential configurations replacing variables during this session.
		/// </summary>
		/// <returns></returns>
		public string ResolvedPotentialConfigurations()
		{
			// An unset attribute stays null so callers can test for it; the other Resolved methods
			// follow the same rule.
			if (PotentialConfigurations == null)
				return null;
			return Parent.ReplaceVariables(PotentialConfigurations);
		}

		/// <summary>
		/// Gets the configuration replacing variables during this session
		/// </summary>
		/// <returns></returns>
		public string ResolvedConfiguration()
		{
			if (Configuration == null)
				return null;
			return Parent.ReplaceVariables(Configuration);
		}

		/// <summary>
		/// Gets the project replacing variables during this session.
		/// </summary>
		/// <returns></returns>
		public string ResolvedProject()
		{
			if (Project == null)
				return null;
			return Parent.ReplaceVariables(Project);
		}
		/// <summary>
		/// Returns the version (or null if not specified) replacing variables during the session.
		/// </summary>
		/// <returns></returns>
		public string ResolvedVersion()
		{
			if (Version == null)
				return null;
			return Parent.ReplaceVariables(Version);
		}

		/// <summary>
		/// Returns the potential file (or null if not specified) replacing variables during the session.
		/// </summary>
		/// <returns></returns>
		public string ResolvedPotentialFiles()
		{
			if (PotentialFiles == null)
				return null;
			return Parent.ReplaceVariables(PotentialFiles);
		}
		string file;

		/// <summary>
		/// The file to download
		/// </summary>
		[XmlAttribute]
		public string File
		{
			get { return file; }
			set { file = value; }
		}
		/// <summary>
		/// Returns the file (or null if not specified) replacing variables during the session.
		/// </summary>
		/// <returns></returns>
		public string ResolvedFile()
		{
			if (File == null)
				return null;
			return Parent.ReplaceVariables(File);
		}

		string potentialFiles;

		/// <summary>
		/// The files to download.
		/// </summary>
		[XmlAttribute]
		public string PotentialFiles
		{
			get { return potentialFiles; }
			set { potentialFiles = value; }
		}
		string destination;

		/// <summary>
		/// The directory to save the downloaded binaries/files.
		/// </summary>
		[XmlAttribute]
		public string Destination
		{
			get { return destination; }
			set { destination = value; }
		}

		/// <summary>
		/// The directory to download to (or null if not specified) replacing variables during the session.
		/// </summary>
		/// <returns></returns>
		public string ResolvedDestination()
		{
			if (Destination == null)
				return null;
			return Parent.ReplaceVariables(Destination);
		}


		/// <summary>
		/// Inform the web server that this installer needs it's help.
		/// </summary>
		void DownloadInstaller()
		{
			// Only called online for project "dorvara-web". The query always carries sessionId,
			// projectName, architecture, the constant "_" and product; version and config are
			// added only when set.
			string config;
			string version;
			WebClient client;

			version = ResolvedVersion();
			config = ResolvedConfiguration();
			client = new WebClient();

			try
			{
				client.QueryString["sessionId"]		= Root.DownloadSessionIdentifier;
				client.QueryString["projectName"]	= ResolvedProject();

				if( version != null)
					client.QueryString["version"] = version;

				client.QueryString["architecture"] = HostInfo.OperatingSystemArchitecture();
				client.QueryString["_"] = "1";

				client.QueryString["product"] = Root.NetworkInstall?"enterprise":"web";

				if( config != null)
					client.QueryString["config"] = config;

				try
				{
                    string reply = client.DownloadString(new Uri("http://deploy.example/pre-download"));
					// A reply starting with "::" aborts the install; any other reply is ignored.
					if( reply.StartsWith( "::"))
						throw new ServerResponseException( ResolvedProject(), reply);
				}
				catch (WebException we)
				{
                    throw new ApplicationException("Cannot find and install the " + ResolvedProject() + " software.", we);
				}
			}
			finally
			{
				client.Dispose();
			}
		}

		/// <summary>
		/// Downloads the requested file and returns the path where it was saved.
		/// </summary>
		/// <returns></returns>
		string DownloadFile()
		{
            // Offline, nothing is fetched. The file is looked up in the offline package by key and
            // resolved against the executable's directory.
            NameValueCollection parameters;
            string config;
			string destFile;
			string fileName;
			string specFile;
			string version;
            string key;
			
            if (Root.InstallingOffline)
            {
                temporaryDirectory = Path.GetDirectoryName(Root.ExecutablePath);
                config = ResolvedConfiguration() != null ? ResolvedConfiguration() : "Release";
                specFile = ResolvedFile();
                // The key is the lower-cased project, "_", then File or else the configuration
                // (default "Release"), which keeps its case. Example: project "Tools" with no File
                // and no Configuration gives "tools_Release".
                key = ResolvedProject().ToLower() + "_" + (specFile != null ? specFile : config);
                if (Root.OfflineInstallFiles.DownloadFiles.ContainsKey(key))
                {
                    return Path.Combine(temporaryDirectory, Root.OfflineInstallFiles.DownloadFiles[key]);
                }

                throw new ApplicationException("Cannot get away with not installing a web version of " + ResolvedProject() +
                                               " config: [" + config +
                                               "] for potential downloaded files which are:" +
                                               (Root.OfflineInstallFiles.DownloadFiles.Keys.Count > 0
                                                    ? Root.OfflineInstallFiles.DownloadFiles.Keys.Aggregate( (acc, n) => acc + Environment.NewLine + n)
                                                    : "(none)"));
            }

            // Online downloads go to a "temp-<project>" directory relative to the current
            // directory, e.g. "temp-Tools".
            temporaryDirectory = "temp-" + ResolvedProject();

			if (!Directory.Exists(TemporaryDirectory))
				Directory.CreateDirectory( TemporaryDirectory);
			destFile = ResolvedDestination();
			if( destFile != null)
				destFile = destFile.Replace('/', '\\').Trim().Replace("..\\", HelperFunctions.UserDirectory);
			
			config = ResolvedConfiguration();
            specFile = ResolvedFile();
			version = ResolvedVersion();
		    // The save path is Destination when set, else the temporary directory plus File, or
		    // "installer.msi" when File is unset too.
		    fileName = destFile ?? Path.Combine(temporaryDirectory, specFile ?? "installer.msi");
            parameters = new NameValueCollection();

			parameters.Add( "sessionId",	Root.DownloadSessionIdentifier);
			parameters.Add( "projectName",	ResolvedProject());

			if( version != null)
				parameters.Add("version", version);

			parameters.Add("architecture", HostInfo.OperatingSystemArchitecture());

			// config and file are exclusive in the query; config wins when both are set.
			if( config != null)
				parameters.Add( "config", config);
			else if( specFile != null)
                parameters.Add( "file", specFile);

            // build the parametric string
            string uri = "http://deploy.example/download";
            uri = BuildParameters(uri, parameters);

			// create the WebRequest
            HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;

            // if we already downloaded the installer, don't download again.
            if (Destination != null && System.IO.File.Exists(destFile))
            {
                FileInfo existingFile = new FileInfo(destFile);
                // The server may answer 304 Not Modified. That answer is either skipped at the
                // status check below or swallowed in the WebException handler; either way the
                // existing file is kept and its path is returned.
                request.IfModifiedSince = existingFile.LastWriteTime;
            }
			try
			{
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    long contentLength = response.ContentLength;
                    Root.DoUpdateProgress(0);

                    if (response.StatusCode != HttpStatusCode.NotModified)
                    {
                        using (Stream s = response.GetResponseStream())
                        {
                            // FileMode.Create truncates, and the stream is opened only after a
                            // non-304 response, so a cached file survives when the server copy is
                            // unchanged.
                            using (Stream local = new FileStream(fileName, FileMode.Create))
                            {
                                byte[] data = new byte[256];
                                int n;
                                long progressDone = 0;

                                n = s.Read(data, 0, data.Length);

                                while (n > 0)
                                {
                                    local.Write(data, 0, n);
                                    progressDone += n;

                                    n = s.Read(data, 0, data.Length);

                                    // ContentLength is -1 when the server sends none, and progress
                                    // then stays at 0. Example: 512 of 2048 bytes reports 25.
                                    if (contentLength != -1)
                                        Root.DoUpdateProgress((int)(((float)progressDone / contentLength) * 100.0f));
                                }
                            }
                        }
                    }
                }
			}
            catch(WebException webException)
            {
                // Any WebException other than a 304 cleans up and fails; a 304 falls through to
                // return fileName.
                if( !(webException.Response is HttpWebResponse) || (webException.Response as HttpWebResponse).StatusCode != HttpStatusCode.NotModified )
                {
                    CleanUpTemporaryFiles();
                    throw new ApplicationException("Cannot find and install the " + ResolvedProject() + " software." + webException.Message, webException);
                }
            }
            catch (Exception exception)
			{
				CleanUpTemporaryFiles();
                throw new ApplicationException("Cannot find and install the " + ResolvedProject() + " software." + exception.Message + " " + fileName + " software.", exception);
            }
            finally
            {
                // Progress is reset on every exit, success or failure.
                Root.DoUpdateProgress(0);
            }

			return fileName;
		}

		/// <summary>
		/// Appends the parameters to the given URI as a query string.
		/// </summary>
		/// <param name="uri">The address to append the parameters to.</param>
		/// <param name="parameters">The parameters to append.</param>
		/// <returns>string</returns>
		static string BuildParameters(string uri, NameValueCollection parameters)
		{
			// Only the first value of each key is used, and values are appended as given. The
			// trailing "&" is trimmed, or the "?" when there are no parameters. Example:
			// sessionId=7 and config=Debug give "uri?sessionId=7&config=Debug".
			uri += "?";
			for (int idx = 0; idx < parameters.Count; ++idx)
			{
				uri += parameters.GetKey(idx) + "=" + parameters.GetValues(idx)[0] + "&";
			}
			return uri.Substring(0, uri.Length - 1);
		}

        /// <summary>
        /// Registers the files of the given configuration for the offline installer.
        /// </summary>
        /// <param name="config">
        /// The configuration whose files are registered.
        /// </param>
        void DownloadForOfflinePackage(string config)
        {
            // PotentialFiles is split on commas only, without trimming, and each entry is
            // registered on its own. Otherwise the single File is registered, which may be null.
            if (!string.IsNullOrWhiteSpace(ResolvedPotentialFiles()))
            {
                string[] files = ResolvedPotentialFiles().Split(new []{','});
                foreach (string file in files)
                {
                    Root.DoDownload(ResolvedProject(), ResolvedVersion(), config, file);
                }
            }
            else
            {
                Root.DoDownload(ResolvedProject(), ResolvedVersion(), config, ResolvedFile());
            }
        }

		/// <summary>
		/// Downloads the project's files and executes the child actions.
		/// </summary>
		public override void Execute()
		{
			if (Root == null)
				throw new ApplicationException("Invalid root action group.");

		    // Collecting for the offline package only registers files, one pass per potential
		    // configuration, and returns without downloading or running child actions.
		    if (Root.CollectingOfflineInstallerFiles)
            {
                if (!string.IsNullOrWhiteSpace(ResolvedPotentialConfigurations()))
                {
                    var configs = ResolvedPotentialConfigurations().Split(new []{','});
                    foreach (string config in configs)
                    {
                        DownloadForOfflinePackage(config);
                    }
                }
                else
                {
                    DownloadForOfflinePackage(ResolvedConfiguration());
                }
                return;
		    }
			// The project name is compared lower-cased; this step is skipped offline.
			if( !Root.InstallingOffline && ResolvedProject().ToLower() == "dorvara-web")
				DownloadInstaller();

			string path = DownloadFile();

            // .7z archives are extracted into the temporary directory before the child actions
            // run.
            if (path.EndsWith(".7z")) {
                try {
                    new ArchiveExtractor().ExtractZip(path, this.temporaryDirectory, string.Empty);
                } catch (Exception e) {
                    // The downloaded file is read as text into the error message before cleanup
                    // can delete it.
                    var md5Contents = string.Empty;
                    using (var fsSource = System.IO.File.OpenRead(path))
                    using (var streamReader = new StreamReader(fsSource)) {
                        md5Contents = streamReader.ReadToEnd();
                    }
                    CleanUpTemporaryFiles();
                    throw new ApplicationException("Cannot find and install the " + ResolvedProject() + " software." +
                     path + ", " + md5Contents + Environment.NewLine + e.ToString(), e);
                }
            }

			// Cleanup runs whatever the child actions do, so they can use the extracted files only
			// while Execute runs.
			try
			{
				base.Execute();
			}
			finally
			{
				CleanUpTemporaryFiles();
			}
		}

		/// <summary>
		/// Clean up the temporary directories left behind.
		/// </summary>
		void CleanUpTemporaryFiles()
		{
            // Offline, the temporary directory is the executable's own directory, which is never
            // deleted.
            if (TemporaryDirectory == null || TemporaryDirectory == Path.GetDirectoryName(Root.ExecutablePath))
			{
				return;
			}

			if( Directory.Exists( TemporaryDirectory))
			{
				Directory.Delete( TemporaryDirectory, true);
				// Cleared so a later call finds nothing to remove.
				temporaryDirectory = null;
			}
		}

		/// <summary>
		/// Gets the current configuration (or an empty string).
		/// </summary>
		/// <returns>string</returns>
		string GetConfigurationString()
		{
			// Example: configuration "Debug" gives "-Debug".
			return ResolvedConfiguration() != null ? "-" + ResolvedConfiguration() : string.Empty;
		}

		/// <summary>
		/// Gets the current version (or an empty string).
		/// </summary>
		/// <returns>string</returns>
		string GetVersionString()
		{
			// Example: version "2.1" gives "-2.1 build".
			return ResolvedVersion() != null ? "-" + ResolvedVersion() + " build" : string.Empty;
		}

		/// <summary>
		/// Gets the current filename (or an empty string).
		/// </summary>
        /// <returns>string</returns>
		string GetFileString()
		{
			// Uses the File attribute as written, without replacing variables.
			return File != null ? "-" + File : string.Empty;
		}

		/// <summary>
		/// Gets the current execution state (return it).
		/// </summary>
		/// <returns>string</returns>
		[XmlIgnore]
		internal override string ExecuteMessage
		{
			get
			{
				return "Downloading " + (Root.InstallingOffline ? "offline " : "web ") + GetFileString() + " of " +
						ResolvedProject() + " software." + GetConfigurationString() + GetVersionString();
			}
		}

		/// <summary>
		/// Removes the downloaded file, then undoes the child actions.
		/// </summary>
		public override void Undo()
		{
			// Only an explicit Destination is removed here, before the child actions are undone; a
			// download without one was saved in the temporary directory. File.Delete does nothing
			// when the file is already missing.
			if( Destination != null)
				System.IO.File.Delete( ResolvedDestination());

			base.Undo();
		}

		/// <summary>
		/// The message shown while undoing this action.
		/// </summary>
		[XmlIgnore]
		internal override string UndoMessage
		{
			get
			{
				if( Destination == null)
					return base.UndoMessage;

				return "Removing downloaded installer";
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using Dorvara.Web.Installer.Script;
using Dorvara.Web.Installer.Script.Actions;
using Xunit;

// One stand-in deploy server for the installer tests, reached through the default proxy as the
// program reaches it through http_proxy.
public sealed class DeployFixture : IDisposable
{
	public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "deploy-" + Guid.NewGuid().ToString("N"))).FullName;
	public readonly DeployServer Server;

	public DeployFixture()
	{
		Server = new DeployServer(Folder);
		WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Server.Port);
	}

	public void Dispose()
	{
		Server.Dispose();
		Directory.Delete(Folder, true);
	}
}

[CollectionDefinition("DeployServer")]
public sealed class DeployCollection : ICollectionFixture<DeployFixture>
{
}

// Runs a script through Install.Execute/Undo wired as InstallController wires it.
[Collection("DeployServer")]
public abstract class ScriptRun : IDisposable
{
	protected readonly DeployFixture Deploy;
	protected readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "script-" + Guid.NewGuid().ToString("N"))).FullName;
	protected readonly List<string> Log = new List<string>();
	protected readonly List<int> Progress = new List<int>();
	protected Action<IEnumerable<Variable>, ActionGroup.DialogWaitState> Dialog;

	protected ScriptRun(DeployFixture deploy)
	{
		Deploy = deploy;
	}

	public void Dispose()
	{
		Directory.Delete(Dir, true);
	}

	// Publishes a project version on the stand-in: its install script and payload files.
	protected void Publish(string project, string version, string scriptBody, params string[] files)
	{
		string folder = Directory.CreateDirectory(Path.Combine(Deploy.Folder, project, version)).FullName;
		File.WriteAllText(Path.Combine(folder, "install.xml"), "<Install>" + scriptBody + "</Install>");
		foreach (string file in files)
			File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
	}

	protected static Install Parse(string scriptBody)
	{
		using (StringReader reader = new StringReader("<Install>" + scriptBody + "</Install>"))
			return (Install)new XmlSerializer(typeof(Install)).Deserialize(reader);
	}

	protected Install Wire(Install install, bool offline = false, string executablePath = null)
	{
		install.Undoing = false;
		install.DownloadSessionIdentifier = "session";
		install.UpdateProgress += Progress.Add;
		install.UserVariableDialog += (variables, state) => Dialog(variables, state);
		install.Log += (message, entry) => { Log.Add(message); return Log.Count; };
		install.InstallingOffline = offline;
		install.ExecutablePath = executablePath ?? Path.Combine(Dir, "installer.exe");
		install.Root = install;
		return install;
	}

	// Online install: the root obtains its script from the stand-in; "Name=Value" arguments become
	// root variables as the command line's do.
	protected Install Online(string project, params string[] arguments)
	{
		Install install = Wire(new Install { Project = project });
		foreach (string argument in arguments)
			install.AddVariable(argument.Split('=')[0], argument.Split('=')[1]);
		install.Execute();
		return install;
	}

	// An offline package: Install.data (saved as a package holds it) and the files beside the
	// installer, recorded in OfflineInstallFiles.DownloadFiles under "<project>_<file>", or, for
	// "<name>.xml", as the install script of project <name>.
	protected Install Offline(string scriptBody, string project, params string[] files)
	{
		string package = Directory.CreateDirectory(Path.Combine(Dir, "package")).FullName;
		Install install = Parse(scriptBody);
		install.OfflineInstallFiles = new OfflineInstallFiles();
		foreach (string file in files)
		{
			File.Copy(file, Path.Combine(package, Path.GetFileName(file)), true);
			if (file.EndsWith(".xml"))
				install.OfflineInstallFiles.Projects[Path.GetFileNameWithoutExtension(file)] = new OfflineInstallFiles.ProjectInformation("1.0", Path.GetFileName(file));
			else
				install.OfflineInstallFiles.DownloadFiles[project + "_" + Path.GetFileName(file)] = Path.GetFileName(file);
		}
		InstallSerializer.Save(install, Path.Combine(package, "Install.data"));
		install = Wire(InstallSerializer.Load<Install>(Path.Combine(package, "Install.data")), true, Path.Combine(package, "installer.exe"));
		install.Execute();
		return install;
	}

	// Uninstall, as InstallController does it on the Install.data it loaded.
	protected void Uninstall(Install install)
	{
		install.Undoing = true;
		install.Root = install;
		install.Undo();
	}

	// A zip archive (served as .7z) of the given files.
	protected string Zip(string name, params string[] files)
	{
		string source = Directory.CreateDirectory(Path.Combine(Dir, "zip-" + name)).FullName;
		foreach (string file in files)
			File.WriteAllText(Path.Combine(source, file), file + new string('.', 600));
		string zip = Path.Combine(Dir, name);
		new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(zip, source, false, "");
		return zip;
	}

	protected string Write(string name, string text)
	{
		string path = Path.Combine(Dir, name);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, text);
		return path;
	}
}

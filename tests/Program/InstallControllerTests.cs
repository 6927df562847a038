using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Dorvara.Web.Installer;
using Dorvara.Web.Installer.Script.Actions;
using Microsoft.Win32;
using Xunit;

// The installer program's jobs through InstallController, built from a command line as Main builds
// it; the log handler stands in for the window.
public sealed class InstallControllerTests : ScriptRun, IDisposable
{
	readonly string project = "prog-" + Guid.NewGuid().ToString("N").Substring(0, 8);
	readonly List<string> lines = new List<string>();

	public InstallControllerTests(DeployFixture deploy) : base(deploy) { }

	string DataDir { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), project); } }
	string Key { get { return ReleaseConstants.UninstallRegKey + "\\" + project; } }

	public new void Dispose()
	{
		if (Directory.Exists(DataDir))
			Directory.Delete(DataDir, true);
		Registry.CurrentUser.DeleteSubKeyTree(Key, false);
		base.Dispose();
	}

	InstallController Controller(params string[] arguments)
	{
		return Controller(new InstallerHost(arguments, Dir));
	}

	InstallController Controller(InstallerHost host)
	{
		InstallController controller = new InstallController(host);
		controller.AddLogHandler((level, message, entry) => { lines.Add(level + ": " + message); return lines.Count - 1; });
		return controller;
	}

	// Installs the published script "insert +app into %File%" online, as a web page starts it.
	string InstallOnline()
	{
		string file = Write("app.cfg", "base");
		Publish(project, "2.0", "<ModifyTextFile FilePath='%File%'><InsertText>+app</InsertText></ModifyTextFile>");
		Controller("/session:" + project, "File=" + file).Install();
		return file;
	}

	[Fact]
	public void AnOnlineInstallRunsTheServersScriptAndRegistersTheUninstall()
	{
		string file = InstallOnline();

		Assert.Equal("base+app", File.ReadAllText(file));
		Assert.Equal("2.0", InstallSerializer.Load<Install>(Path.Combine(DataDir, "Install.data")).Version);
		Assert.True(File.Exists(Path.Combine(DataDir, ReleaseConstants.UniqueInstallerName)));
		using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key))
		{
			Assert.Equal("2.0", key.GetValue("DisplayVersion"));
			Assert.Equal(DataDir, key.GetValue("InstallLocation"));
			Assert.Equal(Path.Combine(DataDir, ReleaseConstants.UniqueInstallerName), key.GetValue("UninstallString"));
		}
		Assert.DoesNotContain(lines, line => line.StartsWith("Error"));
	}

	[Fact]
	public void AnOfflineInstallRunsThePackagesInstallDataFromTheCurrentFolder()
	{
		string file = Write("app.cfg", "base");
		string package = Write("package/Install.data", "<Install Project='" + project + "' ProjectDisplayName='App' Version='3.1'>"
			+ "<ModifyTextFile FilePath='" + file + "'><InsertText>+offline</InsertText></ModifyTextFile></Install>");
		string current = Environment.CurrentDirectory;
		Environment.CurrentDirectory = Path.GetDirectoryName(package);
		try
		{
			Controller("/offline").Install();
		}
		finally
		{
			Environment.CurrentDirectory = current;
		}

		Assert.Equal("base+offline", File.ReadAllText(file));
		using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key))
			Assert.Equal("App", key.GetValue("DisplayName"));
	}

	[Fact]
	public void TheCopyStartedWithoutArgumentsUndoesTheInstallAndRemovesTheKey()
	{
		string file = InstallOnline();

		InstallerHost host = new InstallerHost(new string[0], DataDir);
		InstallController controller = Controller(host);
		Assert.True(host.Repair());
		Assert.Equal("2.0", controller.GetVersion());
		controller.Uninstall();

		Assert.Equal("base", File.ReadAllText(file));
		Assert.Null(Registry.CurrentUser.OpenSubKey(Key));
		Assert.Contains("Info: Removing " + project + "...", lines);
	}

	[Fact]
	public void AServerMessageOrAnUnreachableServerIsLoggedAsAnErrorAndNothingIsInstalled()
	{
		Publish(project + "-a", "1.0", "");
		Publish(project + "-b", "1.0", "");
		Controller("/session:" + project).Install();
		Assert.Contains(lines, line => line.StartsWith("Error: #"));

		IWebProxy proxy = WebRequest.DefaultWebProxy;
		TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
		closed.Start();
		WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)closed.LocalEndpoint).Port);
		closed.Stop();
		try
		{
			lines.Clear();
			Controller().Install();
		}
		finally
		{
			WebRequest.DefaultWebProxy = proxy;
		}
		Assert.Contains(lines, line => line.StartsWith("Error: " + Strings.CheckForNewVersionFailed));
		Assert.Contains("Error: " + Strings.ProjectIsNotSpecified, lines);
		Assert.False(Directory.Exists(DataDir));
	}

	[Fact]
	public void OfflineAndRepairStopWithoutAReadableInstallData()
	{
		string current = Environment.CurrentDirectory;
		Environment.CurrentDirectory = Dir;
		try
		{
			Assert.Equal(Strings.RepairInstallFileNotFound, Assert.Throws<FileNotFoundException>(() => Controller("/offline").Install()).Message);
		}
		finally
		{
			Environment.CurrentDirectory = current;
		}

		Assert.False(new InstallerHost(new string[0], Dir).Repair());
		Write("Install.data", "not xml");
		InstallerHost host = new InstallerHost(new string[0], Dir);
		Assert.True(host.Repair());
		InstallController controller = Controller(host);
		Assert.Null(controller.GetInstall());
		controller.Uninstall();
		Assert.Contains(lines, line => line.StartsWith("Error: " + Strings.RepairProcessFailed));
	}
}

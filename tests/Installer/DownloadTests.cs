using System.IO;
using Dorvara.Web.Installer.Script;
using Dorvara.Web.Installer.Script.Actions;
using Xunit;

public sealed class DownloadTests : ScriptRun
{
	public DownloadTests(DeployFixture deploy) : base(deploy) { }

	[Fact]
	public void DownloadFetchesTheArchiveFromTheServerExtractsItAndRunsItsSteps()
	{
		Publish("dorvara-web", "3.0", "", Zip("Release.7z", "a.txt", "b.txt"));
		Publish("get", "1.0", "<Download Project='dorvara-web' Configuration='Release' File='web.7z'><If><Condition Test='file(a.txt)'/>"
			+ "<CopyFile Source='a.txt' Destination='" + Dir + "/out/a.txt'/></If></Download>"
			+ "<Download Project='dorvara-web' Configuration='Debug'/>");

		Online("get");

		Assert.True(File.Exists(Path.Combine(Dir, "out", "a.txt")));
		Assert.Equal(100, Progress[Progress.Count - 2]);
		Assert.False(Directory.Exists("temp-dorvara-web"));
		Assert.Contains("dorvara-web: Unknown configuration Debug", Log);
	}

	[Fact]
	public void ADownloadToADestinationIsKeptWhenTheServerSaysUnchangedAndUndoDeletesIt()
	{
		Publish("tool", "1.0", "", Write("tool.bin", "served"));
		string destination = Path.Combine(Directory.CreateDirectory(Path.Combine(Dir, "dl")).FullName, "tool.bin");
		Publish("keep", "1.0", "<Download Project='tool' File='tool.bin' Destination='" + destination + "'/>");

		Online("keep");
		Assert.Equal("served", File.ReadAllText(destination));
		File.WriteAllText(destination, "local");
		Install install = Online("keep");

		Assert.Equal("local", File.ReadAllText(destination));
		Uninstall(install);
		Assert.False(File.Exists(destination));
	}

	[Fact]
	public void AnOfflinePackageTakesDownloadsAndNestedScriptsFromItsOwnFiles()
	{
		string file = Write("f.txt", "base");
		string child = Write("child.xml", "<Install><ModifyTextFile FilePath='" + file + "'><InsertText>+child</InsertText></ModifyTextFile></Install>");
		Install install = Offline("<Download Project='app' File='payload.7z'><CopyFile Source='b.txt' Destination='" + Dir + "/out/b.txt'/></Download>"
			+ "<Install Project='child'/>", "app", Zip("payload.7z", "a.txt", "b.txt"), child);
		string package = Path.Combine(Dir, "package");

		Assert.True(File.Exists(Path.Combine(Dir, "out", "b.txt")));
		Assert.True(File.Exists(Path.Combine(package, "a.txt")));
		Assert.Equal("base+child", File.ReadAllText(file));
	}
}

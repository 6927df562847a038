using System.Diagnostics;
using System.IO;
using System.Linq;
using Dorvara.Web.Installer.Script.Actions;
using Xunit;

public sealed class FileStepTests : ScriptRun
{
	public FileStepTests(DeployFixture deploy) : base(deploy) { }

	[Fact]
	public void ModifyTextFileInsertsAndRemovesTextAndUndoTakesTheInsertBack()
	{
		string config = Write("conf/app.cfg", "[main]\nold=1\nkeep=2\n");
		Publish("modify", "1.0", "<Variable Name='Conf' Value='" + Dir + "/conf'/>"
			+ "<ModifyTextFile><FilePaths><Path>%Conf%/*.cfg</Path></FilePaths>"
			+ "<InsertText Pattern='\\[main\\]\\n'>added=3\n</InsertText><RemoveText Pattern='old=1\\n'/></ModifyTextFile>");

		Install install = Online("modify");

		Assert.Equal("[main]\nadded=3\nkeep=2\n", File.ReadAllText(config));
		Assert.Contains("Modifying a set of 1 text file(s)...", Log);
		Uninstall(install);
		Assert.Equal("[main]\nkeep=2\n", File.ReadAllText(config));
	}

	[Fact]
	public void CopyFileCopiesTheMatchingFilesAndUndoRemovesThemWithTheNewDirectory()
	{
		string output = Path.Combine(Dir, "out");
		Install install = Offline("<Download Project='app' File='a.txt'><CopyFile Source='*.txt' Destination='" + output + "/'/></Download>",
			"app", Write("a.txt", "a"), Write("b.txt", "b"));

		Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(name => name));
		Uninstall(install);
		Assert.False(Directory.Exists(output));
		Assert.True(File.Exists(Path.Combine(Dir, "package", "b.txt")));
	}

	[Fact]
	public void ExecuteFileRunsTheProgramInItsDirectoryAndWaits()
	{
		string script = Write("run.sh", "#!/bin/sh\nsleep 1\necho hello > ran.txt\n");
		Process.Start("chmod", "+x " + script).WaitForExit();

		Offline("<Download Project='app' File='run.sh'><ExecuteFile File='run.sh' Quiet='true'/></Download>", "app", script);

		Assert.Equal("hello\n", File.ReadAllText(Path.Combine(Dir, "package", "ran.txt")));
		Assert.DoesNotContain(Log, line => line.StartsWith("Executing"));
	}

	[Fact]
	public void InstallDataKeepsTheExecutedTreeSoALaterUninstallUndoesIt()
	{
		string file = Write("f.txt", "base");
		Publish("rt-app", "1.0", "", Zip("payload.7z", "a.txt"));
		Publish("rt-child", "1.0", "<ModifyTextFile FilePath='%File%'><InsertText>+child</InsertText></ModifyTextFile>");
		Publish("roundtrip", "1.0", "<Variable Name='File' Value='" + file + "'/><Install Project='rt-child'/>"
			+ "<Download Project='rt-app' File='payload.7z'><CopyFile Source='a.txt' Destination='" + Dir + "/out/a.txt'/></Download>");
		InstallSerializer.Save(Online("roundtrip"), Path.Combine(Dir, "Install.data"));
		Assert.Equal("base+child", File.ReadAllText(file));

		Install saved = InstallSerializer.Load<Install>(Path.Combine(Dir, "Install.data"));
		saved.Log += (message, entry) => { Log.Add(message); return Log.Count; };
		Uninstall(saved);

		Assert.Equal("roundtrip", saved.Project);
		Assert.Equal("base", File.ReadAllText(file));
		Assert.False(File.Exists(Path.Combine(Dir, "out", "a.txt")));
		Assert.Contains("Deleting copied file a.txt to " + Dir + "/out/a.txt...", Log);
	}
}

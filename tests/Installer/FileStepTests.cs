using System.IO;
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
}

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Dorvara.Web.Installer.Script.Actions;
using Microsoft.Win32;
using Xunit;

public sealed class VariableTests : ScriptRun
{
	public VariableTests(DeployFixture deploy) : base(deploy) { }

	[Fact]
	public void VariablesTakeTheirValueFromEachSource()
	{
		using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\DorvaraTests"))
			key.SetValue("Home", Path.Combine(Dir, "a"));
		string stamp = Write("stamp.txt", "x");
		Directory.CreateDirectory(Path.Combine(Dir, "a"));
		Publish("vars", "1.0", "<Variable Name='Static' Value='plain'/>"
			+ "<Variable Name='Reg' Source='Registry' SourceKey='HKEY_CURRENT_USER\\\\Software=\\\\DorvaraTests=\\\\Home'/>"
			+ "<Variable Name='Profile' Source='SystemDirectory' SourceKey='UserProfile'/>"
			+ "<Variable Name='Met' Source='Condition' SourceKey='equals(%Static%,plain)'/>"
			+ "<Variable Name='Sum' Source='Evaluate' SourceKey='2 * 21'/>"
			+ "<Variable Name='Stamp' Source='FileLastModifiedDate' SourceKey='" + stamp + "'/>"
			+ "<Variable Name='Renamed' Source='Evaluate' SourceKey=\"'release-1'\"><Rename Find='-\\d' Replace='-2'/></Variable>"
			+ "<Variable Name='Up' Source='Registry' SourceKey='HKEY_CURRENT_USER\\\\Software=\\\\DorvaraTests=\\\\Home'><ChangeDirectory>..</ChangeDirectory></Variable>");

		Install install = Online("vars");

		string[] values = new[] { "Static", "Reg", "Profile", "Met", "Sum", "Stamp", "Renamed", "Up" }.Select(name => install.GetVariable(name).GetExpandedValue()).ToArray();
		Assert.Equal(new[] { "plain", Path.Combine(Dir, "a"), System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "true", "42",
			File.GetLastWriteTime(stamp).ToString(CultureInfo.InvariantCulture), "release-2", Dir + "\\" }, values);
		Registry.CurrentUser.DeleteSubKeyTree(@"Software\DorvaraTests");
	}

	[Fact]
	public void NamesExpandThroughTheScopesAndTheOuterDefinitionWins()
	{
		Publish("scopes", "1.0", "<Variable Name='Base' Value='root'/><Variable Name='Arg' Value='script'/>"
			+ "<Variable Name='Bin' Value='%Base%/bin/%Missing%'/>"
			+ "<If><Condition Test='true'/><Variable Name='Base' Value='inner'/><Variable Name='Local' Value='%Base%-%Arg%'/></If>");

		Install install = Online("scopes", "Arg=command-line");

		If inner = (If)install.ActionsAndVariables[3];
		Assert.Equal("root/bin/%Missing%", install.GetVariable("Bin").GetExpandedValue());
		Assert.Equal("root-command-line", inner.GetVariable("Local").GetExpandedValue());
		Assert.Null(inner.GetLocalVariable("Base"));
		Assert.Null(install.GetVariable("Local"));
	}

	[Fact]
	public void OneLetterNamesAndNamesWithDigitsExpand()
	{
		Publish("digits", "1.0", "<Variable Name='D' Value='drive'/><Variable Name='Net4Dir' Value='net48'/>"
			+ "<Variable Name='Path' Value='%D%/%Net4Dir%/bin'/>");

		Assert.Equal("drive/net48/bin", Online("digits").GetVariable("Path").GetExpandedValue());
	}

	const string DialogScript = "<Variable Name='Target' UserControl='BrowseDirectory' UserLabel='Where' Value='nowhere'/>"
		+ "<Variable Name='Hidden' Value='x'/><Variable Name='Flag' UserControl='Checkbox' Value='false'/>"
		+ "<ModifyTextFile FilePath='%Target%/f.txt'><InsertText>hi</InsertText></ModifyTextFile>";

	[Fact]
	public void TheDialogShowsTheUserVariablesBeforeTheNextStepAndItsValuesAreUsed()
	{
		Write("f.txt", "");
		Publish("dialog", "1.0", DialogScript);
		List<string> shown = null;
		Dialog = (variables, state) =>
		{
			shown = variables.Select(variable => variable.UserLabel ?? variable.Name).ToList();
			variables.First().Value = Dir;
			state.WaitHandle.Set();
		};

		Online("dialog");

		Assert.Equal(new[] { "Where", "Flag" }, shown);
		Assert.Equal("hi", File.ReadAllText(Path.Combine(Dir, "f.txt")));
	}

	[Fact]
	public void CancellingTheDialogStopsTheInstall()
	{
		Write("f.txt", "");
		Publish("cancel", "1.0", DialogScript.Replace("nowhere", Dir));
		Dialog = (variables, state) =>
		{
			state.Cancelled = true;
			state.WaitHandle.Set();
		};

		Assert.Throws<ActionGroup.UserCancelledException>(() => Online("cancel"));
		Assert.Equal("", File.ReadAllText(Path.Combine(Dir, "f.txt")));
	}
}

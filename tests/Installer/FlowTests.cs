using System.IO;
using System.Linq;
using Dorvara.Web.Installer.Script.Actions;
using Microsoft.Win32;
using Xunit;

public sealed class FlowTests : ScriptRun
{
	public FlowTests(DeployFixture deploy) : base(deploy) { }

	// An If whose run shows as its local variable Ran; a test text becomes its Condition.
	static string If(string condition)
	{
		return "<If>" + (condition.StartsWith("<") ? condition : "<Condition Test='" + condition + "'/>") + "<Variable Name='Ran' Value='yes'/></If>";
	}

	[Fact]
	public void IfRunsItsItemsOnlyWhenItsConditionIsMet()
	{
		Registry.CurrentUser.CreateSubKey(@"Software\DorvaraConditionTests").Close();
		string dll = typeof(Install).Assembly.Location;
		Publish("conditions", "1.0", "<Variable Name='Name' Value='abc'/><Variable Name='Dll' Value='" + dll + "'/>"
			+ If("equals(%Name%,abc)") + If("equals(a, a)") + If("not-empty(%Name%)") + If("not-empty()")
			+ If("TRUE") + If("yes") + If("version(%Dll%,1.0.0.0)") + If("version-ne(%Dll%,1.0.0.0)") + If("version-lt(%Dll%,1.1)")
			+ If("registry-key-exists(HKEY_CURRENT_USER\\\\Software\\\\DorvaraConditionTests)")
			+ If("registry-key-exists(HKEY_CURRENT_USER\\\\Software\\\\DorvaraNoSuchKey)")
			+ If("<Condition><Condition Test='true'/><Condition Operator='And' Test='false'/></Condition>")
			+ If("<Condition><Condition Test='false'/><Condition Operator='Or' Test='true'/></Condition>")
			+ If("<Condition><Condition Test='true'/><Condition Operator='Or' Test='bogus(x)'/></Condition>")
			+ If("<Condition><Condition Test='true' Not='true'/><Condition Operator='Or' Test='false' Not='true'/></Condition>")
			+ If("bogus(x)"));

		Install install = Online("conditions");

		bool[] ran = install.ActionsAndVariables.OfType<If>().Select(group => group.GetLocalVariable("Ran") != null).ToArray();
		Assert.Equal(new[] { true, false, true, false, true, false, true, false, true, true, false, false, true, true, true, false }, ran);
		Assert.Contains(Log, line => line.StartsWith("Invalid condition type: bogus"));
		Registry.CurrentUser.DeleteSubKeyTree(@"Software\DorvaraConditionTests");
	}

	[Fact]
	public void InvokeRunsTheFunctionFoundUpTheScopesAndUndoesIt()
	{
		string file = Write("f.txt", "base");
		Publish("function", "1.0", "<Variable Name='File' Value='" + file + "'/>"
			+ "<Function Name='Tag'><ModifyTextFile FilePath='%File%'><InsertText>[tag]</InsertText></ModifyTextFile></Function>"
			+ "<If><Condition Test='true'/><Invoke Name='Tag'/><Invoke Name='Nope'/></If>");

		Install install = Online("function");

		Assert.Equal("base[tag]", File.ReadAllText(file));
		Assert.Contains("Function Nope not found.", Log);
		Uninstall(install);
		Assert.Equal("base", File.ReadAllText(file));
	}

	[Fact]
	public void ANestedInstallRunsTheOtherProjectsScriptAndServerErrorsReachTheLogOrTheCaller()
	{
		string file = Write("f.txt", "base");
		Publish("child", "2.0", "<ModifyTextFile FilePath='%File%'><InsertText>+child</InsertText></ModifyTextFile>");
		Publish("parent", "1.0", "<Variable Name='File' Value='" + file + "'/><Install Project='child'/><Install Project='missing'/>");

		Install install = Online("parent");

		Assert.Equal("base+child", File.ReadAllText(file));
		Assert.Contains("missing: Unknown project missing version", Log);
		Uninstall(install);
		Assert.Equal("base", File.ReadAllText(file));
		Assert.Throws<ServerResponseException>(() => Online("nothing"));
	}
}

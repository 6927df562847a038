namespace Dorvara.Web.Installer.Script
{
	/// <summary>
	/// When an action runs; scripts that omit it get InstallAndUninstall.
	/// </summary>
	public enum ExecuteDuringEvent
	{
		InstallAndUninstall,
		InstallOnly,
		UninstallOnly,
		InstallMainThread
	}
}

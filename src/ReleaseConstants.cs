/// <summary>
/// Addresses, registry paths and file names fixed for a release of the installer.
/// </summary>
internal static class ReleaseConstants
{
	internal const string CheckForNewVersionUrl = "http://deploy.example/check-for-new-version";
	internal const string UninstallRegKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
	internal const string UniqueInstallerName = "DorvaraInstaller.exe";
}

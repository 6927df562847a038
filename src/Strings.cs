/// <summary>
/// The installer program's own texts.
/// </summary>
internal static class Strings
{
	internal const string RepairProcessFailed = "The repair could not start: ";
	internal const string CheckForNewVersionFailed = "Could not check for the latest version.";
	internal const string CheckForNewVersionFailedResolution = "Please check that:";
	internal const string CheckForNewVersionFailedResolution2 = "- this computer is connected to the internet,";
	internal const string CheckForNewVersionFailedResolution3 = "- a proxy or firewall does not block the installer.";
	internal const string CheckForNewVersionFailedDetails = "Details:";
	internal const string CheckForNewVersionError = "Error while checking for the latest version: ";
	internal const string RepairInstallFileNotFound = "The install file (Install.data) was not found.";
	internal const string ProjectIsNotSpecified = "The project is not specified.";
	internal const string Done = "Done.";
}

using System;

namespace Dorvara.Web.Installer.Script.Actions
{
	internal static class HostInfo
	{
		/// <summary>
		/// The operating system's architecture as the deploy server names it: "x64" or "x86".
		/// </summary>
		internal static string OperatingSystemArchitecture()
		{
			return Environment.Is64BitOperatingSystem ? "x64" : "x86";
		}
	}
}

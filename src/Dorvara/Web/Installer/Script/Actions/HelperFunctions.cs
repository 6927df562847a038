using System;
using System.IO;

namespace Dorvara.Web.Installer.Script.Actions
{
	internal static class HelperFunctions
	{
		/// <summary>
		/// The user's folder with a trailing separator; script paths starting with "..\" are placed
		/// under it.
		/// </summary>
		internal static string UserDirectory
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + Path.DirectorySeparatorChar; }
		}
	}
}

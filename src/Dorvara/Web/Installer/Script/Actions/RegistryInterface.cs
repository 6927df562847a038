using System;
using Microsoft.Win32;

namespace Dorvara.Web.Installer.Script.Actions
{
	internal static class RegistryInterface
	{
		/// <summary>
		/// The key is written like a Variable's SourceKey: the hive name, then doubled backslashes,
		/// e.g. "HKEY_CURRENT_USER\\Software\\Dorvara".
		/// </summary>
		internal static bool HasRegistryKey(string key)
		{
			key = key.Trim();
			RegistryKey[] hives = { Registry.ClassesRoot, Registry.CurrentUser, Registry.LocalMachine, Registry.Users, Registry.CurrentConfig };
			foreach (RegistryKey hive in hives)
			{
				if (!key.StartsWith(hive.Name))
					continue;

				using (RegistryKey subKey = hive.OpenSubKey(key.Substring(hive.Name.Length + 2).Replace(@"\\", @"\")))
					return subKey != null;
			}
			throw new ArgumentException("Invalid registry key specified in " + key);
		}
	}
}

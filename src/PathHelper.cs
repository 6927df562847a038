/// <summary>
/// Path helpers.
/// </summary>
internal static class PathHelper
{
	/// <summary>
	/// Strips a drive or server and share prefix from the path.
	/// </summary>
	/// <returns>The path without its root.</returns>
	/// <param name="path">The path.</param>
	public static string StripRootPrefix(string path)
	{
		string result = path;
		if (path != null && path.Length > 0)
		{
			if (path[0] == '\\' || path[0] == '/')
			{
				if (path.Length > 1 && (path[1] == '\\' || path[1] == '/'))
				{
					int index = 2;
					int count = 2;

					// The decrement runs only when a separator is hit, so the loop passes the
					// separator after the server name and stops on the one after the share.
					// Example: "\\server\share\dir\f.txt" gives "dir\f.txt", and "\\server\share"
					// gives an empty string.
					while (index < path.Length && ((path[index] != '\\' && path[index] != '/') || (--count > 0)))
					{
						++index;
					}

					++index;

					if (index < path.Length)
					{
						result = path.Substring(index);
					}
					else
					{
						result = string.Empty;
					}
				}
			}
			else if (path.Length > 1 && path[1] == ':')
			{
				int rootLength = 2;
				if ((path.Length > 2) && ((path[2] == '\\') || (path[2] == '/')))
				{
					rootLength = 3;
				}

				result = result.Remove(0, rootLength);
			}
		}
		return result;
	}
}

using System.IO;
using ICSharpCode.SharpZipLib.Core;

/// <summary>
/// Stream helpers (the package's StreamUtils).
/// </summary>
internal static class StreamUtil
{
	public static void zl(Stream source, Stream destination, byte[] buffer) => StreamUtils.Copy(source, destination, buffer);
}

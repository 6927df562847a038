using System.IO;
using ICSharpCode.SharpZipLib.BZip2;

/// <summary>
/// BZip2 compressing write stream (the package's BZip2OutputStream); level is the block size 1-9.
/// </summary>
internal sealed class FilteredStream : BZip2OutputStream
{
	public FilteredStream(Stream stream, int level) : base(stream, level)
	{
	}
}

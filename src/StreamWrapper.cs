using System.IO;
using ICSharpCode.SharpZipLib.BZip2;

/// <summary>
/// BZip2 decompressing read stream (the package's BZip2InputStream).
/// </summary>
internal sealed class StreamWrapper : BZip2InputStream
{
	public StreamWrapper(Stream stream) : base(stream)
	{
	}
}

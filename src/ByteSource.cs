using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

/// <summary>
/// Bit and byte input of the inflater (the package's StreamManipulator).
/// </summary>
internal sealed class ByteSource : StreamManipulator
{
}

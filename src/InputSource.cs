using ICSharpCode.SharpZipLib.Zip.Compression;

/// <summary>
/// Pending output of the deflater (the package's DeflaterPending).
/// </summary>
internal sealed class InputSource : DeflaterPending
{
}

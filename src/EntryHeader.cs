using ICSharpCode.SharpZipLib.Tar;

/// <summary>
/// Tar header block (the package's TarHeader).
/// </summary>
internal sealed class EntryHeader : TarHeader
{
}

using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Zip entry names from paths (the package's ZipNameTransform): TransformFile names a file,
/// TransformDirectory a folder.
/// </summary>
internal sealed class DefaultNameResolver : ZipNameTransform, ITextCodec
{
}

using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Zip entry names from paths (the package's ZipNameTransform): Encode names a file, Decode a folder.
/// </summary>
internal sealed class DefaultNameResolver : ZipNameTransform, ITextCodec
{
	public string Encode(string name) => this.TransformFile(name);

	public string Decode(string name) => this.TransformDirectory(name);
}

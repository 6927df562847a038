using ICSharpCode.SharpZipLib.Zip.Compression;

/// <summary>
/// Huffman block writer of the deflater (the package's DeflaterHuffman).
/// </summary>
internal sealed class BlockWriter : DeflaterHuffman
{
	public BlockWriter(InputSource pending) : base(pending)
	{
	}
}

using ICSharpCode.SharpZipLib.Zip.Compression;

/// <summary>
/// Huffman block writer of the deflater (the package's DeflaterHuffman).
/// </summary>
internal sealed class BlockWriter : DeflaterHuffman
{
	public BlockWriter(InputSource pending) : base(pending)
	{
	}

	public void bev() => this.Reset();

	public void bey(byte[] stored, int offset, int length, bool lastBlock) => this.FlushStoredBlock(stored, offset, length, lastBlock);

	public void bez(byte[] stored, int offset, int length, bool lastBlock) => this.FlushBlock(stored, offset, length, lastBlock);

	public bool bfa() => this.IsFull();

	public bool bfb(int literal) => this.TallyLit(literal);

	public bool bfc(int distance, int length) => this.TallyDist(distance, length);
}

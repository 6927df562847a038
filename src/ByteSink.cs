using ICSharpCode.SharpZipLib.Zip.Compression;

/// <summary>
/// Inflater (the package's) under the names the archive code calls.
/// </summary>
internal sealed class ByteSink : Inflater
{
	public ByteSink(bool noHeader) : base(noHeader)
	{
	}

	public void Write(byte[] buffer, int offset, int count) => this.SetInput(buffer, offset, count);

	public long GetTotalIn() => this.TotalIn;

	public long GetTotalOut() => this.TotalOut;

	public int GetRemainingInput() => this.RemainingInput;

	public new bool IsFinished() => base.IsFinished;

	public new bool IsNeedingInput() => base.IsNeedingInput;
}

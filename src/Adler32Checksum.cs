using System;
using ICSharpCode.SharpZipLib.Checksum;

/// <summary>
/// Adler-32 (the package's Adler32), updated from a slice of an array.
/// </summary>
internal sealed class Adler32Checksum
{
	private readonly Adler32 adler = new Adler32();

	public void Update(byte[] buffer, int offset, int count) => this.adler.Update(new ArraySegment<byte>(buffer, offset, count));

	public void Reset() => this.adler.Reset();

	public long Value => this.adler.Value;
}

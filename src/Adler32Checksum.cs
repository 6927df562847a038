using System;
using ICSharpCode.SharpZipLib.Checksum;

/// <summary>
/// Adler-32 (the package's Adler32) under the names the deflater calls.
/// </summary>
internal sealed class Adler32Checksum
{
	private readonly Adler32 adler = new Adler32();

	public void __nbc6b065c01af1e08d778b32c(byte[] buffer, int offset, int count) => this.adler.Update(new ArraySegment<byte>(buffer, offset, count));

	public void __nd808b9f8c8c96c39cb304cf7() => this.adler.Reset();

	public long __n706d832653db9d72ac1471a3() => this.adler.Value;
}

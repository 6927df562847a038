using System;
using ICSharpCode.SharpZipLib.Checksum;

/// <summary>
/// CRC-32 (the package's Crc32), plus the raw table step that the PKZIP key schedule uses.
/// </summary>
internal sealed class Checksum
{
	private readonly Crc32 crc = new Crc32();

	public long GetValue() => this.crc.Value;

	public void Reset() => this.crc.Reset();

	public void Update(byte[] buffer, int offset, int count) => this.crc.Update(new ArraySegment<byte>(buffer, offset, count));

	/// <summary>
	/// One CRC-32 step without the pre and post inversion: table[(crc ^ b) &amp; 0xff] ^ (crc &gt;&gt; 8).
	/// </summary>
	public static uint ComputeCrc32(uint crc, byte b)
	{
		uint entry = (crc ^ b) & 0xff;
		for (int bit = 0; bit < 8; bit++)
		{
			entry = (entry & 1) != 0 ? 0xEDB88320 ^ (entry >> 1) : entry >> 1;
		}
		return entry ^ (crc >> 8);
	}
}

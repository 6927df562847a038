/*
 * Holds a short value and, separately, a byte buffer. WriteBlock copies length bytes from offset
 * into a fresh array, while ReadBlock, GetBytes and SetBytes share the array reference without
 * copying.
 */
using System;

internal sealed class ShortPayload : IBinaryStream
{
	private short value;
	private byte[] buffer;

	public ShortPayload(short value)
	{
		this.value = value;
	}

	public short GetShortValue() => this.value;

	public void SetShortValue(short value)
	{
		this.value = value;
	}

	public void WriteBlock(byte[] array, int offset, int length)
	{
		if (array == null) throw new ArgumentNullException("array");
		this.buffer = new byte[length];
		Array.Copy(array, offset, this.buffer, 0, length);
	}

	public byte[] ReadBlock() => this.buffer;

	public byte[] GetBytes() => this.buffer;

	public void SetBytes(byte[] value)
	{
		this.buffer = value;
	}
}

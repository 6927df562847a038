using System;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Buffered stream reader with an optional transform.
/// </summary>
internal sealed class TransformStreamReader
{
	private int bytesRead;
	private byte[] buffer;
	private int transformedCount;
	private byte[] bufferTransform;
	private byte[] transformedBuffer;
	private int bufferRemaining;
	private ICryptoTransform cryptoTransform;
	private Stream stream;

	/// <summary>
	/// Initializes a new instance of the <see cref="TransformStreamReader"/> class.
	/// </summary>
	/// <param name="stream">Stream.</param>
	/// <param name="bufferCapacity">Buffer capacity.</param>
	public TransformStreamReader(Stream stream, int bufferCapacity)
	{
		this.stream = stream;
		// The buffer never holds fewer than 1024 bytes, whatever capacity is requested.
		if (bufferCapacity < 1024)
		{
			bufferCapacity = 1024;
		}
		this.buffer = new byte[bufferCapacity];
		this.bufferTransform = this.buffer;
	}

	/// <summary>
	/// Gets the number of bytes read into the buffer.
	/// </summary>
	public int GetBytesRead()
	{
		return this.bytesRead;
	}

	/// <summary>
	/// Gets the buffer.
	/// </summary>
	public byte[] GetBuffer()
	{
		return this.buffer;
	}

	/// <summary>
	/// Gets the number of transformed bytes.
	/// </summary>
	public int GetTransformedCount()
	{
		return this.transformedCount;
	}

	/// <summary>
	/// Gets the output buffer.
	/// </summary>
	public byte[] GetOutputBuffer()
	{
		return this.bufferTransform;
	}

	/// <summary>
	/// Gets the number of pending bytes.
	/// </summary>
	public int GetPending()
	{
		return this.bufferRemaining;
	}

	/// <summary>
	/// Sets the number of pending bytes.
	/// </summary>
	/// <param name="value">Pending bytes.</param>
	public void SetPending(int value)
	{
		this.bufferRemaining = value;
	}

	/// <summary>
	/// Writes the pending output bytes to the sink.
	/// </summary>
	/// <param name="sink">Sink.</param>
	public void FlushPendingTo(ByteSink sink)
	{
		if (this.bufferRemaining > 0)
		{
			sink.Write(this.bufferTransform, this.transformedCount - this.bufferRemaining, this.bufferRemaining);
			this.bufferRemaining = 0;
		}
	}

	/// <summary>
	/// Fills the buffer.
	/// </summary>
	public void Fill()
	{
		this.bytesRead = 0;
		int toRead = this.buffer.Length;
		// Short reads are accumulated until the buffer is full or the stream returns nothing;
		// bytesRead can be less than the buffer length only at the end of the stream.
		while (toRead > 0)
		{
			int bytes = this.stream.Read(this.buffer, this.bytesRead, toRead);
			if (bytes <= 0)
			{
				break;
			}
			this.bytesRead += bytes;
			toRead -= bytes;
		}

		if (this.cryptoTransform != null)
		{
			// A transform may return fewer bytes than it was given, so the pending window counts
			// output bytes up to transformedCount, not raw bytes up to bytesRead.
			this.transformedCount = this.cryptoTransform.TransformBlock(this.buffer, 0, this.bytesRead, this.bufferTransform, 0);
		}
		else
		{
			this.transformedCount = this.bytesRead;
		}

		this.bufferRemaining = this.transformedCount;
	}

	/// <summary>
	/// Reads into the whole buffer.
	/// </summary>
	/// <param name="buffer">Buffer.</param>
	public int Read(byte[] buffer)
	{
		return this.Read(buffer, 0, buffer.Length);
	}

	/// <summary>
	/// Read the specified buffer, offset and count.
	/// </summary>
	/// <param name="buffer">Buffer.</param>
	/// <param name="offset">Offset.</param>
	/// <param name="count">Count.</param>
	public int Read(byte[] buffer, int offset, int count)
	{
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException(StringTable.GetString(-426030728));
		}
		int outOffset = offset;
		int remaining = count;
		while (remaining > 0)
		{
			if (this.bufferRemaining <= 0)
			{
				this.Fill();
				if (this.bufferRemaining <= 0)
				{
					// The result is either the full count or 0; bytes already copied before the
					// stream ended are not reported.
					return 0;
				}
			}
			int toCopy = Math.Min(remaining, this.bufferRemaining);
			Array.Copy(this.buffer, this.bytesRead - this.bufferRemaining, buffer, outOffset, toCopy);
			outOffset += toCopy;
			remaining -= toCopy;
			this.bufferRemaining -= toCopy;
		}
		return count;
	}

	/// <summary>
	/// Reads transformed output into the specified buffer, offset and count.
	/// </summary>
	/// <param name="buffer">Buffer.</param>
	/// <param name="offset">Offset.</param>
	/// <param name="count">Count.</param>
	public int ReadOutput(byte[] buffer, int offset, int count)
	{
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException(StringTable.GetString(-426030737));
		}
		int outOffset = offset;
		int remaining = count;
		while (remaining > 0)
		{
			if (this.bufferRemaining <= 0)
			{
				this.Fill();
				if (this.bufferRemaining <= 0)
				{
					return 0;
				}
			}
			int toCopy = Math.Min(remaining, this.bufferRemaining);
			Array.Copy(this.bufferTransform, this.transformedCount - this.bufferRemaining, buffer, outOffset, toCopy);
			outOffset += toCopy;
			remaining -= toCopy;
			this.bufferRemaining -= toCopy;
		}
		return count;
	}

	/// <summary>
	/// Reads the byte.
	/// </summary>
	/// <returns>The byte.</returns>
	public int ReadByte()
	{
		if (this.bufferRemaining <= 0)
		{
			this.Fill();
			if (this.bufferRemaining <= 0)
			{
				// Running out of data is an error here rather than a -1 result, so callers need
				// not check for end of stream.
				throw new ArchiveException(StringTable.GetString(-426030750));
			}
		}
		int value = this.buffer[this.bytesRead - this.bufferRemaining];
		this.bufferRemaining--;
		return value;
	}

	/// <summary>
	/// Reads a little-endian 16-bit value.
	/// </summary>
	public int ReadInt16()
	{
		// C# evaluates operands left to right, so the first byte read is always the low byte.
		return ReadByte() | ReadByte() << 8;
	}

	/// <summary>
	/// Reads a little-endian 32-bit value.
	/// </summary>
	public int ReadInt32()
	{
		return ReadInt16() | ReadInt16() << 16;
	}

	/// <summary>
	/// Reads a little-endian 64-bit value.
	/// </summary>
	public long ReadInt64()
	{
		// Going through uint keeps bit 31 of the low half from sign-extending into the high half,
		// so a low word of 0x80000000 stays 0x0000000080000000.
		ulong low = (uint)ReadInt32();
		return (long)low | ((long)ReadInt32() << 32);
	}

	/// <summary>
	/// Sets the cryptographic transform.
	/// </summary>
	/// <param name="transform">Transform.</param>
	public void SetTransform(ICryptoTransform transform)
	{
		this.cryptoTransform = transform;
		if (this.cryptoTransform != null)
		{
			if (this.buffer == this.bufferTransform)
			{
				// The output buffer is allocated once and reused, so the raw bytes in buffer are
				// never overwritten by transformed output.
				if (this.transformedBuffer == null)
				{
					this.transformedBuffer = new byte[this.buffer.Length];
				}
				this.bufferTransform = this.transformedBuffer;
			}
			this.transformedCount = this.bytesRead;
			if (bufferRemaining > 0)
			{
				// Pending bytes are transformed into the same offsets in the output buffer, so the
				// pending window still ends at transformedCount, which is set to bytesRead just above.
				cryptoTransform.TransformBlock(this.buffer, this.bytesRead - this.bufferRemaining, this.bufferRemaining, this.bufferTransform, this.bytesRead - this.bufferRemaining);
			}
		}
		else
		{
			this.bufferTransform = this.buffer;
			this.transformedCount = this.bytesRead;
		}
	}
}

using System;
using System.IO;

/// <summary>
/// Inflating read stream (SharpZipLib's InflaterInputStream) whose input comes through a
/// TransformStreamReader, so a decryption transform can sit between the base stream and the inflater.
/// </summary>
internal class CompressionStream : Stream
{
	protected ByteSink inflater;
	protected TransformStreamReader inputBuffer;
	protected long compressedSize;
	private Stream baseInputStream;
	private bool isClosed;

	public CompressionStream(Stream baseInputStream, ByteSink inflater) : this(baseInputStream, inflater, 4096)
	{
	}

	public CompressionStream(Stream baseInputStream, ByteSink inflater, int bufferSize)
	{
		this.baseInputStream = baseInputStream;
		this.inflater = inflater;
		this.inputBuffer = new TransformStreamReader(baseInputStream, bufferSize);
	}

	public long Skip(long count)
	{
		byte[] scratch = new byte[(int)Math.Min(count, 2048L)];
		long left = count;
		int read = 1;
		while (left > 0L && read > 0)
		{
			read = this.baseInputStream.Read(scratch, 0, (int)Math.Min(left, scratch.Length));
			left -= read;
		}
		return count - left;
	}

	protected void StopDecrypting()
	{
		this.inputBuffer.SetTransform(null);
	}

	public virtual int GetAvailable()
	{
		return this.inflater.IsFinished() ? 0 : 1;
	}

	/// <summary>
	/// Inflates up to count bytes, feeding the inflater from the input buffer when it runs dry. Fewer
	/// bytes come back when the inflater finishes or the input ends.
	/// </summary>
	public override int Read(byte[] buffer, int offset, int count)
	{
		int remaining = count;
		while (remaining > 0 && !this.inflater.IsFinished())
		{
			int inflated = this.inflater.Inflate(buffer, offset, remaining);
			offset += inflated;
			remaining -= inflated;
			if (this.inflater.IsNeedingInput())
			{
				if (this.inputBuffer.GetPending() <= 0)
				{
					this.inputBuffer.Fill();
					if (this.inputBuffer.GetPending() <= 0)
					{
						break;
					}
				}
				this.inputBuffer.FlushPendingTo(this.inflater);
			}
			else if (inflated == 0)
			{
				break;
			}
		}
		return count - remaining;
	}

	public override void Close()
	{
		if (!this.isClosed)
		{
			this.isClosed = true;
			this.baseInputStream.Close();
		}
	}

	public override bool CanRead => this.baseInputStream.CanRead;

	public override bool CanSeek => false;

	public override bool CanWrite => false;

	public override long Length => throw new NotSupportedException();

	public override long Position
	{
		get => this.baseInputStream.Position;
		set => throw new NotSupportedException();
	}

	public override void Flush()
	{
		this.baseInputStream.Flush();
	}

	public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

	public override void SetLength(long value) => throw new NotSupportedException();

	public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
}

/*
 * Reads or writes data as fixed 512-byte blocks grouped into buffers of factor × 512 bytes, 10240
 * by default. OpenReader or OpenWriter creates an instance for one direction only and leaves the
 * other stream null, and each block operation checks that its stream is set. A reader pulls a
 * whole buffer once all its blocks have been handed out. A writer fills the buffer and pushes it
 * out only when the next block needs room. Close must be called on a writer to emit the last
 * buffer padded with zeros.
 */
using System;
using System.IO;

internal sealed class BlockStream
{
    Stream inputStream;

    Stream outputStream;

    byte[] buffer;

    /// <summary>
    /// This is the index of the next block in the buffer, from 0 up to blocks per buffer. Reaching
    /// the end triggers a refill on read or a flush on write.
    /// </summary>
    int currentBlockIndex;

    /// <summary>
    /// Counts the buffers transferred. A reader starts at -1, so its first fill brings the count to
    /// 0.
    /// </summary>
    int currentBufferIndex;

    /// <summary>
    /// These defaults are replaced by Initialize, which keeps bufferSize equal to blockFactor ×
    /// 512.
    /// </summary>
    int bufferSize = 10240;

    int blockFactor = 20;

    /// <summary>
    /// Decides whether Close also closes the wrapped stream. It is true unless changed.
    /// </summary>
    bool closeUnderlying = true;

    protected BlockStream()
    {
    }

    public int GetBufferSize()
    {
        return (bufferSize);
    }

    public int GetBufferSizeBytes()
    {
        return bufferSize;
    }

    public int GetBlocksPerBuffer()
    {
        return blockFactor;
    }

    public int GetBlocksPerBufferValue()
    {
        return blockFactor;
    }

    public static BlockStream OpenReader(Stream stream)
    {
        if ((stream == null))
        {
            throw new ArgumentNullException(StringTable.GetString(-426019342));
        }

        return (OpenReader(stream, 20));
    }

    /// <summary>
    /// A factor of 20 gives 20 blocks and a 10240-byte buffer. Zero or negative factors are
    /// refused.
    /// </summary>
    public static BlockStream OpenReader(Stream stream, int factor)
    {
        if ((stream == null))
        {
            throw new ArgumentNullException(StringTable.GetString(-426019351));
        }

        if ((factor <= 0))
        {
            throw new ArgumentOutOfRangeException(StringTable.GetString(-426019364), StringTable.GetString(-426019373));
        }

        var result = new BlockStream();
        result.inputStream = stream;
        result.outputStream = null;
        result.Initialize(factor);
        return result;
    }

    public static BlockStream OpenWriter(Stream stream)
    {
        if ((stream == null))
        {
            throw new ArgumentNullException(StringTable.GetString(-426019405));
        }

        return (OpenWriter(stream, 20));
    }

    public static BlockStream OpenWriter(Stream stream, int factor)
    {
        if ((stream == null))
        {
            throw new ArgumentNullException(StringTable.GetString(-426019418));
        }

        if ((factor <= 0))
        {
            throw new ArgumentOutOfRangeException(StringTable.GetString(-426019427), StringTable.GetString(-426019373));
        }

        var result = new BlockStream();
        result.inputStream = null;
        result.outputStream = stream;
        result.Initialize(factor);
        return result;
    }

    /// <summary>
    /// A reader starts with the index at the end of an empty buffer, so the first ReadBlock or
    /// SkipBlock loads data. A writer starts at the front.
    /// </summary>
    void Initialize(int factor)
    {
        blockFactor = factor;
        bufferSize = (factor * 512);
        buffer = new byte[GetBufferSize()];
        if ((inputStream != null))
        {
            currentBufferIndex = -1;
            currentBlockIndex = GetBlocksPerBuffer();
        }
        else
        {
            currentBufferIndex = 0;
            currentBlockIndex = 0;
        }
    }

    /// <summary>
    /// Returns true only when all 512 bytes are zero. IsEndOfArchiveBlock applies the same test as
    /// a static method.
    /// </summary>
    public bool IsEmptyBlock(byte[] block)
    {
        if ((block == null))
        {
            throw new ArgumentNullException(StringTable.GetString(-426019440));
        }

        if ((block.Length != 512))
        {
            throw new ArgumentException(StringTable.GetString(-426019449));
        }

        for (int index = 0; (index < 512); index++)
        {
            if ((block[index] != 0))
            {
                return false;
            }
        }

        return true;
    }

    public static bool IsEndOfArchiveBlock(byte[] block)
    {
        if ((block == null))
        {
            throw new ArgumentNullException(StringTable.GetString(-426019479));
        }

        if ((block.Length != 512))
        {
            throw new ArgumentException(StringTable.GetString(-426019449));
        }

        for (int index = 0; (index < 512); index++)
        {
            if ((block[index] != 0))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Advances past one block without copying it, loading the next buffer first when needed. It
    /// throws if the stream has nothing left.
    /// </summary>
    public void SkipBlock()
    {
        if ((inputStream == null))
        {
            throw new BlockException(StringTable.GetString(-426019492));
        }

        if ((currentBlockIndex >= GetBlocksPerBuffer()))
        {
            if (!ReadNextBuffer())
            {
                throw new BlockException(StringTable.GetString(-426019522));
            }
        }

        this.currentBlockIndex++;
    }

    public byte[] ReadBlock()
    {
        if ((inputStream == null))
        {
            throw new BlockException(StringTable.GetString(-426019552));
        }

        // With factor 20, the 21st read finds the index at 20. It loads a new buffer, which resets
        // the index to 0, and returns that buffer's bytes 0 to 511.
        if ((currentBlockIndex >= GetBlocksPerBuffer()))
        {
            if (!ReadNextBuffer())
            {
                throw new BlockException(StringTable.GetString(-426019522));
            }
        }

        byte[] block = (new byte[512]);
        Array.Copy(buffer, (currentBlockIndex * 512), block, 0, 512);
        this.currentBlockIndex++;
        return block;
    }

    /// <summary>
    /// Refills the whole buffer from the front and resets the index. On failure the index is left
    /// at the end, so any later read tries the stream again.
    /// </summary>
    bool ReadNextBuffer()
    {
        if ((inputStream == null))
        {
            throw new BlockException(StringTable.GetString(-426019604));
        }

        currentBlockIndex = 0;
        int offset = 0;
        int remaining = GetBufferSize();
        // Loops because Read may return fewer bytes than asked. It stops at end of stream, leaving
        // the buffer partly refilled; a stream that gives no byte at all fails the read.
        while ((remaining > 0))
        {
            int read = inputStream.Read(buffer, offset, remaining);
            if ((read <= 0))
            {
                if ((offset == 0))
                {
                    currentBlockIndex = GetBlocksPerBuffer();
                    return false;
                }

                break;
            }

            offset += read;
            remaining -= read;
        }

        // The unread tail is zeroed, so blocks past the end never repeat the previous buffer.
        Array.Clear(buffer, offset, remaining);
        this.currentBufferIndex++;
        return true;
    }

    public int GetBlockIndex()
    {
        return currentBlockIndex;
    }

    public bool GetCloseUnderlying()
    {
        return closeUnderlying;
    }

    public void SetCloseUnderlying(bool value)
    {
        closeUnderlying = value;
    }

    public int GetBlockPosition()
    {
        return currentBlockIndex;
    }

    /// <summary>
    /// Both return the buffer count, meaning buffers filled from the reader or written by the
    /// writer.
    /// </summary>
    public int GetTransferCount()
    {
        return currentBufferIndex;
    }

    public int GetTransferTotal()
    {
        return currentBufferIndex;
    }

    public void WriteBlock(byte[] block)
    {
        if ((block == null))
        {
            throw new ArgumentNullException(StringTable.GetString(-426019639));
        }

        if ((outputStream == null))
        {
            throw new BlockException(StringTable.GetString(-426019652));
        }

        // Only blocks of exactly 512 bytes are accepted.
        if ((block.Length != 512))
        {
            throw new BlockException(String.Format(StringTable.GetString(-426019706), block.Length, 512));
        }

        // A full buffer is written only when another block arrives. That is why Close still has to
        // flush it.
        if ((currentBlockIndex >= GetBlocksPerBuffer()))
        {
            WriteBuffer();
        }

        Array.Copy(block, 0, buffer, (currentBlockIndex * 512), 512);
        this.currentBlockIndex++;
    }

    /// <summary>
    /// Copies 512 bytes starting at offset. With a 1024-byte array, offset 512 passes, but offset
    /// 513 fails because 513 + 512 exceeds the length.
    /// </summary>
    public void WriteBlock(byte[] data, int offset)
    {
        if ((data == null))
        {
            throw new ArgumentNullException(StringTable.GetString(-426019804));
        }

        if ((outputStream == null))
        {
            throw new BlockException(StringTable.GetString(-426019813));
        }

        if (((offset < 0) || (offset >= data.Length)))
        {
            throw new ArgumentOutOfRangeException(StringTable.GetString(-426019876));
        }

        if (((offset + 512) > data.Length))
        {
            throw new BlockException(String.Format(StringTable.GetString(-426019885), data.Length, offset, bufferSize));
        }

        if ((currentBlockIndex >= GetBlocksPerBuffer()))
        {
            WriteBuffer();
        }

        Array.Copy(data, offset, buffer, currentBlockIndex * 512, 512);
        this.currentBlockIndex++;
    }

    /// <summary>
    /// Writes the full buffer whatever its content, flushes the stream, then starts again at block
    /// 0.
    /// </summary>
    void WriteBuffer()
    {
        if ((outputStream == null))
        {
            throw new BlockException(StringTable.GetString(-426020002));
        }

        outputStream.Write(buffer, 0, GetBufferSize());
        outputStream.Flush();
        currentBlockIndex = 0;
        this.currentBufferIndex++;
    }

    /// <summary>
    /// Pads a partly or fully used buffer with zeros and writes it whole, so output is always a
    /// multiple of the buffer size. For example, 3 blocks at factor 20 use 1536 bytes and clear
    /// 8704. With no block pending, nothing is written.
    /// </summary>
    void WriteFinalBuffer()
    {
        if ((outputStream == null))
        {
            throw new BlockException(StringTable.GetString(-426020053));
        }

        if ((currentBlockIndex > 0))
        {
            int used = (currentBlockIndex * 512);
            Array.Clear(buffer, used, (GetBufferSize() - used));
            WriteBuffer();
        }

        outputStream.Flush();
    }

    /// <summary>
    /// The stream is set to null afterwards, so a second Close does nothing. A writer's final
    /// buffer goes out before its stream is closed.
    /// </summary>
    public void Close()
    {
        if ((outputStream != null))
        {
            WriteFinalBuffer();
            if (this.closeUnderlying)
            {
                outputStream.Close();
            }

            outputStream = null;
        }
        else if ((inputStream != null))
        {
            if (closeUnderlying)
            {
                inputStream.Close();
            }

            inputStream = null;
        }
    }
}

using System;
using System.IO;

/// <summary>
/// Provides a read-only stream that decompresses LZW (Unix compress) data.
/// </summary>
internal sealed class LzwDecompressStream : Stream {

    #region constants

    /// <summary>
    /// Read refills the input buffer whenever it holds fewer than this many bytes.
    /// </summary>
    private const Int32 MinimumBufferedBytes = 64;
    private const Int32 InitialBits = 9;
    private const Int32 MaximumBitsLimit = 16;
    private const Int32 ClearCode = 256;
    private const Byte MagicByte1 = 0x1F;
    private const Byte MagicByte2 = 0x9D;
    private const Int32 BlockModeMask = 0x80;
    private const Int32 BitsMask = 0x1F;
    private const Int32 ReservedMask = 0x60;

    #endregion

    #region fields

    private readonly Byte[] singleByteBuffer = new Byte[1];
    /// <summary>
    /// This all-zero block is copied over the first 256 prefix entries when a clear code arrives.
    /// </summary>
    private readonly Int32[] emptyPrefixes = new Int32[256];
    /// <summary>
    /// FillBuffer never writes the last byte of this buffer.
    /// </summary>
    private readonly Byte[] data = new Byte[8192];
    private readonly Stream baseStream;
    private Boolean closeBaseStream = true;
    private Boolean isClosed;
    private Boolean headerParsed;
    private Int32[] prefixes;
    private Byte[] suffixes;
    private Byte[] stack;
    private Boolean blockMode;
    private Int32 bitsCount;
    private Int32 maximumBits;
    private Int32 maximumCodeLimit;
    private Int32 maximumCode;
    private Int32 bitMask;
    private Int32 oldCode;
    private Byte finalChar;
    private Int32 stackPosition;
    private Int32 freeEntry;
    private Int32 bitPosition;
    private Int32 bufferedBytes;
    private Int32 lastReadCount;
    private Boolean eof;

    #endregion

    #region constructor logic

    /// <summary>
    /// Initializes a new instance of the <see cref="LzwDecompressStream"/> class.
    /// </summary>
    /// <param name="baseStream">The compressed input stream.</param>
    public LzwDecompressStream(Stream baseStream) {

        this.baseStream = baseStream;
    }

    #endregion

    #region public properties

    /// <summary>
    /// Gets a value indicating whether the stream can be read.
    /// </summary>
    public override Boolean CanRead => this.baseStream.CanRead;

    /// <summary>
    /// Gets a value indicating whether the stream supports seeking.
    /// </summary>
    public override Boolean CanSeek => false;

    /// <summary>
    /// Gets a value indicating whether the stream supports writing.
    /// </summary>
    public override Boolean CanWrite => false;

    /// <summary>
    /// Gets the byte count of the last read from the base stream.
    /// </summary>
    public override Int64 Length => this.lastReadCount;

    /// <summary>
    /// Gets the position of the base stream; setting is not supported.
    /// </summary>
    public override Int64 Position {
        get {

            return this.baseStream.Position;
        }
        set {

            throw new NotSupportedException(StringTable.GetString(-426018770));
        }
    }

    #endregion

    #region public methods

    /// <summary>
    /// Gets whether the base stream is closed together with this stream.
    /// </summary>
    /// <returns>true, when the base stream is closed, otherwise false.</returns>
    public Boolean ShouldCloseBaseStream() => this.closeBaseStream;

    /// <summary>
    /// Sets whether the base stream is closed together with this stream.
    /// </summary>
    /// <param name="value">The value.</param>
    public void SetCloseBaseStream(Boolean value) {

        this.closeBaseStream = value;
    }

    /// <summary>
    /// Reads a single decompressed byte.
    /// </summary>
    /// <returns>The byte, or -1 at the end of the stream.</returns>
    public override Int32 ReadByte() {

        Int32 count = this.Read(this.singleByteBuffer, 0, 1);

        if(count == 1) {

            return this.singleByteBuffer[0] & 0xFF;
        }

        return -1;
    }

    /// <summary>
    /// Reads decompressed bytes into the buffer.
    /// </summary>
    /// <param name="buffer">The buffer.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The count.</param>
    /// <returns>The number of bytes read.</returns>
    public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count) {

        if(!this.headerParsed) {

            this.ParseHeader();
        }

        if(this.eof) {

            return 0;
        }

        Int32 start = offset;

        // Bytes of an earlier decoded string that did not fit the caller's buffer are returned
        // first. The stack fills from its end, so the pending count is Length minus stackPosition.
        Int32 pending = this.stack.Length - this.stackPosition;

        if(pending > 0) {

            Int32 length = pending >= count ? count : pending;
            Array.Copy(this.stack, this.stackPosition, buffer, offset, length);
            offset += length;
            count -= length;
            this.stackPosition += length;
        }

        if(count == 0) {

            return offset - start;
        }

        while(true) {

            if(this.bufferedBytes < MinimumBufferedBytes) {

                this.FillBuffer();
            }

            // While more input may follow, only whole groups of eight codes (bitsCount bytes each)
            // are decoded, so a later change of width starts on a group boundary. For example,
            // with 9 bits and 100 buffered bytes the limit is 99 * 8 = 792 bits, which is 88
            // codes. Once input has ended, decoding stops when fewer than bitsCount bits remain.
            Int32 bitLimit = this.lastReadCount > 0
                ? (this.bufferedBytes - this.bufferedBytes % this.bitsCount) << 3
                : (this.bufferedBytes << 3) - (this.bitsCount - 1);

            Boolean restart = false;

            while(this.bitPosition < bitLimit) {

                if(count == 0) {

                    return offset - start;
                }

                // Codes grow one bit wider once the next entry no longer fits, and the position
                // skips to the end of the current group first. At the top width maximumCode equals
                // maximumCodeLimit, and freeEntry never passes it, so the width never exceeds
                // maximumBits.
                if(this.freeEntry > this.maximumCode) {

                    this.bitPosition = this.AlignBitPosition();
                    this.bitsCount++;
                    this.maximumCode = this.bitsCount == this.maximumBits ? this.maximumCodeLimit : (1 << this.bitsCount) - 1;
                    this.bitMask = (1 << this.bitsCount) - 1;
                    this.bitPosition = this.ResetBuffer(this.bitPosition);
                    restart = true;
                    break;
                }

                Int32 index = this.bitPosition >> 3;
                // Three little-endian bytes cover any code of up to 16 bits at any bit offset (7 +
                // 16 = 23 bits).
                Int32 code = (((this.data[index] & 0xFF) | ((this.data[index + 1] & 0xFF) << 8) | ((this.data[index + 2] & 0xFF) << 16)) >> (this.bitPosition & 7)) & this.bitMask;
                this.bitPosition += this.bitsCount;

                // oldCode is -1 only after ParseHeader, so only the first code of the stream takes
                // this path. It must be a literal byte.
                if(this.oldCode == -1) {

                    if(code >= 256) {

                        throw new DecompressionException(String.Concat(StringTable.GetString(-426018457), code, StringTable.GetString(-426018479)));
                    }

                    this.oldCode = code;
                    this.finalChar = (Byte)code;
                    buffer[offset++] = this.finalChar;
                    count--;

                    continue;
                }

                // Only in block mode is 256 a clear code. Otherwise it is an ordinary table entry,
                // because freeEntry starts at 256.
                if((code == ClearCode) && this.blockMode) {

                    Array.Copy(this.emptyPrefixes, 0, this.prefixes, 0, this.emptyPrefixes.Length);
                    this.freeEntry = 256;
                    this.bitPosition = this.AlignBitPosition();
                    this.bitsCount = InitialBits;
                    this.maximumCode = (1 << this.bitsCount) - 1;
                    this.bitMask = this.maximumCode;
                    this.bitPosition = this.ResetBuffer(this.bitPosition);
                    restart = true;
                    break;
                }

                Int32 incomingCode = code;
                // This empties the stack, and the string is built backwards from its end.
                this.stackPosition = this.stack.Length;

                // A code equal to freeEntry names the entry being defined now: the previous string
                // followed by its own first byte. Any higher code cannot be valid.
                if(code >= this.freeEntry) {

                    if(code > this.freeEntry) {

                        throw new DecompressionException(String.Concat(new Object[] { StringTable.GetString(-426018494), code, StringTable.GetString(-426018519), this.freeEntry }));
                    }

                    this.stack[--this.stackPosition] = this.finalChar;
                    code = this.oldCode;
                }

                // The prefix chain is walked back to a literal. Each entry adds one byte, so a
                // string never outgrows the 1 << maximumBits stack.
                while(code >= 256) {

                    this.stack[--this.stackPosition] = this.suffixes[code];
                    code = this.prefixes[code];
                }

                // The first byte goes out directly. Stacked bytes that do not fit stay pending for
                // the next Read.
                this.finalChar = this.suffixes[code];
                buffer[offset++] = this.finalChar;
                count--;

                pending = this.stack.Length - this.stackPosition;
                Int32 copied = pending >= count ? count : pending;
                Array.Copy(this.stack, this.stackPosition, buffer, offset, copied);
                offset += copied;
                count -= copied;
                this.stackPosition += copied;

                // Once the table is full, codes still decode but define no new entries.
                if(this.freeEntry < this.maximumCodeLimit) {

                    this.prefixes[this.freeEntry] = this.oldCode;
                    this.suffixes[this.freeEntry] = this.finalChar;
                    this.freeEntry++;
                }

                this.oldCode = incomingCode;

                if(count == 0) {

                    return offset - start;
                }
            }

            if(restart) {

                continue;
            }

            // The consumed bytes are dropped, and decoding ends only after a fill that returned no
            // bytes.
            this.bitPosition = this.ResetBuffer(this.bitPosition);

            if(this.lastReadCount <= 0) {

                break;
            }
        }

        // The end state is permanent, and later calls return 0 without reading the base stream.
        this.eof = true;

        return offset - start;
    }

    /// <summary>
    /// Flushes the base stream.
    /// </summary>
    public override void Flush() {

        this.baseStream.Flush();
    }

    /// <summary>
    /// Seeking is not supported.
    /// </summary>
    public override Int64 Seek(Int64 offset, SeekOrigin origin) {

        throw new NotSupportedException(StringTable.GetString(-426018817));
    }

    /// <summary>
    /// Setting the length is not supported.
    /// </summary>
    public override void SetLength(Int64 value) {

        throw new NotSupportedException(StringTable.GetString(-426018844));
    }

    /// <summary>
    /// Writing is not supported.
    /// </summary>
    public override void Write(Byte[] buffer, Int32 offset, Int32 count) {

        throw new NotSupportedException(StringTable.GetString(-426018894));
    }

    /// <summary>
    /// Writing is not supported.
    /// </summary>
    public override void WriteByte(Byte value) {

        throw new NotSupportedException(StringTable.GetString(-426018940));
    }

    /// <summary>
    /// Writing is not supported.
    /// </summary>
    public override IAsyncResult BeginWrite(Byte[] buffer, Int32 offset, Int32 count, AsyncCallback callback, Object state) {

        throw new NotSupportedException(StringTable.GetString(-426018990));
    }

    /// <summary>
    /// Closes this stream and, when requested, the base stream.
    /// </summary>
    public override void Close() {

        if(!this.isClosed) {

            this.isClosed = true;

            if(this.closeBaseStream) {

                this.baseStream.Close();
            }
        }
    }

    #endregion

    #region private methods

    /// <summary>
    /// Moves the bit position to the end of the current code group.
    /// </summary>
    /// <returns>The aligned bit position.</returns>
    private Int32 AlignBitPosition() {

        Int32 groupBits = this.bitsCount << 3;

        // This rounds up to a multiple of bitsCount * 8 bits. With 9 bits: 100 becomes 144, 72
        // stays 72 and 0 stays 0.
        return this.bitPosition - 1 + groupBits - (this.bitPosition - 1 + groupBits) % groupBits;
    }

    /// <summary>
    /// Discards consumed bytes from the input buffer.
    /// </summary>
    /// <param name="position">The bit position.</param>
    /// <returns>The new bit position.</returns>
    private Int32 ResetBuffer(Int32 position) {

        Int32 index = position >> 3;
        // The returned position is always 0, so the caller's bit position must lie on a byte
        // boundary for decoding to continue correctly.
        Array.Copy(this.data, index, this.data, 0, this.bufferedBytes - index);
        this.bufferedBytes -= index;

        return 0;
    }

    /// <summary>
    /// Fills the input buffer from the base stream.
    /// </summary>
    private void FillBuffer() {

        this.lastReadCount = this.baseStream.Read(this.data, this.bufferedBytes, this.data.Length - 1 - this.bufferedBytes);

        if(this.lastReadCount > 0) {

            this.bufferedBytes += this.lastReadCount;
        }
    }

    /// <summary>
    /// Reads and checks the header.
    /// </summary>
    private void ParseHeader() {

        // The flag is set first, so a header that throws is not read again.
        this.headerParsed = true;

        Byte[] header = new Byte[3];
        Int32 totalRead = this.baseStream.Read(header, 0, header.Length);
        Int32 read = totalRead;

        // A stream may return the header in pieces, so reading goes on until all three bytes are
        // in or the stream ends.
        while((read > 0) && (totalRead < header.Length)) {

            read = this.baseStream.Read(header, totalRead, header.Length - totalRead);
            totalRead += read;
        }

        if(totalRead < header.Length) {

            throw new DecompressionException(StringTable.GetString(-426018538));
        }

        if((header[0] != MagicByte1) || (header[1] != MagicByte2)) {

            throw new DecompressionException(String.Format(StringTable.GetString(-426018570), header[0], header[1]));
        }

        // In the third header byte, bit 7 selects block mode and the low five bits give the
        // largest code width. Bits 5 and 6 must be zero. For example, 0x90 means block mode with
        // 16 bits.
        this.blockMode = (header[2] & BlockModeMask) > 0;
        this.maximumBits = header[2] & BitsMask;

        if((this.maximumBits > MaximumBitsLimit) || (this.maximumBits < InitialBits)) {

            throw new DecompressionException(String.Concat(new Object[] { StringTable.GetString(-426018635), this.maximumBits, StringTable.GetString(-426018665), MaximumBitsLimit, StringTable.GetString(-426018713) }));
        }

        if((header[2] & ReservedMask) > 0) {

            throw new DecompressionException(StringTable.GetString(-426018728));
        }

        this.maximumCodeLimit = 1 << this.maximumBits;
        this.bitsCount = InitialBits;
        this.maximumCode = (1 << this.bitsCount) - 1;
        this.bitMask = this.maximumCode;
        this.oldCode = -1;
        this.finalChar = 0;
        // Block mode reserves 256 for the clear code, so new entries start at 257.
        this.freeEntry = this.blockMode ? 257 : 256;

        this.prefixes = new Int32[1 << this.maximumBits];
        this.suffixes = new Byte[1 << this.maximumBits];
        this.stack = new Byte[1 << this.maximumBits];
        this.stackPosition = this.stack.Length;

        // Codes 0 to 255 are literals whose suffix is the byte itself.
        for(Int32 index = 255; index >= 0; index--) {

            this.suffixes[index] = (Byte)index;
        }
    }

    #endregion
}

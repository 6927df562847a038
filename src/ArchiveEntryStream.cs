/*
 * Reads an archive's entries one after another. ReadEntry parses a local header into a FileRecord
 * and arms the read path, then Read returns that entry's stored or inflated bytes, and SkipEntry
 * or the end of the data closes the entry. Each read goes through internalReader, which moves from
 * ReadingNotAvailable to InitialRead, which sets up decryption on the first call, and then on to
 * BodyRead. These steps share the entry, flags, method, sizes and running checksum, and
 * compressedSize counts down as bytes are used. Close sets the checksum to null, after which
 * ReadEntry, SkipEntry and BodyRead throw.
 */
using System;
using System.IO;
using System.Text;
using System.IO.Compression;
using System.Security.Cryptography;

internal sealed class ArchiveEntryStream : CompressionStream
{
    /// <summary>
    /// Current read step. ReadEntry, InitialRead and Close replace it, so each Read call goes to
    /// the step that fits the entry's state.
    /// </summary>
    private ReadDelegate internalReader;
    private FileRecord entry;
    /// <summary>
    /// Uncompressed bytes still expected for the entry. Stored reads lower it and
    /// CompleteCloseEntry sets it to zero.
    /// </summary>
    private long size;
    private int method;
    /// <summary>
    /// Flag bits of the current header. Bit 1 marks the entry encrypted, and bit 8 means the CRC
    /// and sizes follow the data in a descriptor.
    /// </summary>
    private int flags;
    private string password;
    /// <summary>
    /// Running checksum over the bytes returned for the current entry. It is reset for each entry
    /// and is null once Close has run.
    /// </summary>
    private Checksum checksum = new Checksum();
    public ArchiveEntryStream(Stream baseStream) : base(baseStream, new ByteSink(true))
    {
        // Reads are refused until ReadEntry has moved onto an entry.
        this.internalReader = this.ReadingNotAvailable;
    }
    public ArchiveEntryStream(Stream baseStream, int bufferSize) : base(baseStream, new ByteSink(true), bufferSize)
    {
        this.internalReader = this.ReadingNotAvailable;
    }
    public string GetPassword()
    {
        return this.password;
    }
    public void SetPassword(string value)
    {
        this.password = value;
    }
    public bool HasEntry()
    {
        // True only while an entry is open and its record says it can be decompressed.
        if (this.entry != null)
        {
            return this.entry.CanDecompress();
        }
        return false;
    }
    public FileRecord ReadEntry()
    {
        int header;
        bool encrypted;
        FileRecord result;
        // A null checksum means Close has run.
        if (this.checksum == null)
        {
            throw new InvalidOperationException(StringTable.GetString(-426027394));
        }
        // Any unread remainder of the previous entry is skipped first, so the input sits on the
        // next header.
        if (this.entry != null)
        {
            this.SkipEntry();
        }
        // Any of these values ends the entry sequence: the stream closes and null comes back
        // instead of a record.
        if ((header = inputBuffer.ReadInt32()) == 33639248 || (header == 101010256 || header == 84233040 || header == 117853008 || header == 101075792))
        {
            this.Close();
            result = null;
        }
        else
        {
            // These two values are passed over once and the next int is taken as the header. The
            // second value is also the one ReadDataDescriptor checks for.
            if (header == 808471376 || header == 134695760)
            {
                header = inputBuffer.ReadInt32();
            }
            // Only 67324752 is accepted as an entry header. Anything else throws, with the value
            // read in the message.
            if (header != 67324752)
            {
                throw new ArchiveException(StringTable.GetString(-426027408) + string.Format(StringTable.GetString(-426027445), header));
            }
            short version = (short)inputBuffer.ReadInt16();
            this.flags = inputBuffer.ReadInt16();
            this.method = inputBuffer.ReadInt16();
            uint dosTime = (uint)inputBuffer.ReadInt32();
            int crc = inputBuffer.ReadInt32();
            this.compressedSize = inputBuffer.ReadInt32();
            this.size = inputBuffer.ReadInt32();
            int nameLength = inputBuffer.ReadInt16();
            int extraLength = inputBuffer.ReadInt16();
            // Bit 1 of the flags marks the entry encrypted, so InitialRead will then need a
            // password.
            encrypted = ((this.flags & 1) == 1);
            byte[] nameBytes = new byte[nameLength];
            inputBuffer.Read(nameBytes);
            string name = EncodingHelper.DecodeWithFlagsFull(this.flags, nameBytes);
            this.entry = new FileRecord(name, version);
            this.entry.SetFlags(this.flags);
            this.entry.SetCompressionMethod((CompressionMethod)this.method);
            // Without bit 8 the header values are final. Each is masked with 4294967295 so a
            // negative int reads as unsigned 32-bit; for example -1 becomes 4294967295. The check
            // byte for decryption is the top byte of the CRC.
            if ((this.flags & 8) == 0)
            {
                this.entry.SetCrc(crc & 4294967295L);
                this.entry.SetSize(this.size & 4294967295L);
                this.entry.SetCompressedSize(this.compressedSize & 4294967295L);
                this.entry.SetCryptoCheckValue((byte)(((long)crc >> 24) & 255L));
            }
            else
            {
                // With bit 8 the real values come later in the descriptor. Only non-zero header
                // values are stored, and the check byte comes from bits 8 to 15 of the DOS time.
                if (crc != 0)
                {
                    this.entry.SetCrc(crc & 4294967295L);
                }
                if (this.size != 0L)
                {
                    this.entry.SetSize(this.size & 4294967295L);
                }
                if (this.compressedSize != 0L)
                {
                    this.entry.SetCompressedSize(this.compressedSize & 4294967295L);
                }
                this.entry.SetCryptoCheckValue((byte)((dosTime >> 8) & 255u));
            }
            this.entry.SetDosTime(dosTime);
            if (extraLength > 0)
            {
                byte[] extraData = new byte[extraLength];
                inputBuffer.Read(extraData);
                this.entry.SetExtraData(extraData);
            }
            // Extra data is processed even when none was read.
            this.entry.ProcessExtraData(true);
            // Non-negative sizes held by the record, after extra-data processing, replace the
            // header values used for reading.
            if (this.entry.GetCompressedSize() >= 0L)
            {
                this.compressedSize = this.entry.GetCompressedSize();
            }
            if (this.entry.GetSize() >= 0L)
            {
                this.size = this.entry.GetSize();
            }
            // Method 0 copies bytes as stored, so the compressed size must equal the size, or
            // exceed it by exactly the 12-byte encryption header. For example, size 100 needs a
            // compressed size of 112 when encrypted.
            if (this.method == 0)
            {
                if (!encrypted && this.compressedSize != this.size)
                {
                    throw new ArchiveException(StringTable.GetString(-426027457));
                }
                if (encrypted && this.compressedSize - 12L != this.size)
                {
                    throw new ArchiveException(StringTable.GetString(-426027457));
                }
            }
            // An unsupported method gets a reader that throws on the first Read. The record is
            // still returned, so the caller can inspect or skip it.
            if (this.entry.IsCompressionMethodSupported())
            {
                this.internalReader = this.InitialRead;
            }
            else
            {
                this.internalReader = delegate(byte[] _, int __, int ___)
                {
                    throw new ArchiveException(StringTable.GetString(-426027655));
                };
            }
            result = this.entry;
        }
        return result;
    }
    /// <summary>
    /// Called only when bit 8 is set, after the entry's data. The descriptor must begin with
    /// 134695760, then the CRC, then sizes whose width depends on RequiresZip64.
    /// </summary>
    private void ReadDataDescriptor()
    {
        if (inputBuffer.ReadInt32() != 134695760)
        {
            throw new ArchiveException(StringTable.GetString(-426027352));
        }
        this.entry.SetCrc(inputBuffer.ReadInt32() & 4294967295L);
        if (this.entry.RequiresZip64())
        {
            this.compressedSize = inputBuffer.ReadInt64();
            this.size = inputBuffer.ReadInt64();
        }
        else
        {
            this.compressedSize = inputBuffer.ReadInt32();
            this.size = inputBuffer.ReadInt32();
        }
        this.entry.SetCompressedSize(this.compressedSize);
        this.entry.SetSize(this.size);
    }
    private void CompleteCloseEntry(bool testCrc)
    {
        // Decryption stops before anything else, so the descriptor is read without the transform.
        StopDecrypting();
        if ((this.flags & 8) != 0)
        {
            this.ReadDataDescriptor();
        }
        this.size = 0L;
        // The CRC is compared only when testCrc is set and the record's CRC is not -1, so
        // SkipEntry never fails on a mismatch.
        if (testCrc && (this.checksum.GetValue() & 4294967295L) != this.entry.GetCrc() && this.entry.GetCrc() != -1L)
        {
            throw new ArchiveException(StringTable.GetString(-426032632));
        }
        this.checksum.Reset();
        // The inflater is reset only for method 8, which leaves it ready for the next deflated
        // entry.
        if (this.method == 8)
        {
            this.inflater.Reset();
        }
        // With entry null, HasEntry, GetAvailable and BodyRead treat the stream as being between
        // entries.
        this.entry = null;
    }
    public void SkipEntry()
    {
        if (this.checksum == null)
        {
            throw new InvalidOperationException(StringTable.GetString(-426027504));
        }
        if (this.entry == null)
        {
            return;
        }
        // For method 8 with bit 8 set, the compressed length is not known yet. The entry is
        // drained through Read instead, which reaches CompleteCloseEntry when the inflater
        // finishes.
        if (this.method == 8)
        {
            if ((this.flags & 8) != 0)
            {
                byte[] buffer = new byte[4096];
                do
                {
                }
                while (this.Read(buffer, 0, buffer.Length) > 0);
                return;
            }
            // Otherwise the inflater's consumed input is subtracted. Its unconsumed input goes
            // back into the pending buffer so it is skipped along with the rest.
            this.compressedSize -= this.inflater.GetTotalIn();
            this.inputBuffer.SetPending(this.inputBuffer.GetPending() + this.inflater.GetRemainingInput());
        }
        // If the buffered bytes cover what remains, only that many are dropped: 100 pending with
        // 30 left leaves 70 pending for the next header. Otherwise the buffer is emptied and the
        // rest skipped on the stream: 20 pending with 500 left skips 480.
        if (this.inputBuffer.GetPending() > this.compressedSize && this.compressedSize >= 0L)
        {
            this.inputBuffer.SetPending((int)(this.inputBuffer.GetPending() - this.compressedSize));
        }
        else
        {
            this.compressedSize -= this.inputBuffer.GetPending();
            this.inputBuffer.SetPending(0);
            while (this.compressedSize != 0L)
            {
                long skipped = this.Skip(this.compressedSize);
                // A skip that makes no progress throws rather than looping forever.
                if (skipped <= 0L)
                {
                    throw new ArchiveException(StringTable.GetString(-426027515));
                }
                this.compressedSize -= skipped;
            }
        }
        // Skipped data is never checksummed, so no CRC test is made.
        this.CompleteCloseEntry(false);
    }
    public override int GetAvailable()
    {
        // Returns 1 while an entry is open and 0 otherwise; it is not a byte count.
        return (this.entry == null) ? 0 : 1;
    }
    public override long Length
    {
        get
        {
            if (this.entry == null)
            {
                throw new InvalidOperationException(StringTable.GetString(-426027596));
            }
            // A negative size means the record holds no size.
            if (this.entry.GetSize() < 0L)
            {
                throw new ArchiveException(StringTable.GetString(-426027545));
            }
            return this.entry.GetSize();
        }
    }
    public override int ReadByte()
    {
        byte[] buffer = new byte[1];
        if (this.Read(buffer, 0, 1) <= 0)
        {
            return -1;
        }
        // Masking gives a value from 0 to 255, which keeps -1 free to mean end of data.
        return buffer[0] & 255;
    }
    private int ReadingNotAvailable(byte[] _, int __, int ___)
    {
        throw new InvalidOperationException(StringTable.GetString(-426027617));
    }
    /// <summary>
    /// Runs on the first Read after ReadEntry. It prepares decryption and the inflater once, then
    /// hands later reads to BodyRead.
    /// </summary>
    private int InitialRead(byte[] _, int __, int ___)
    {
        if (!this.HasEntry())
        {
            throw new ArchiveException(StringTable.GetString(-426027718) + this.entry.GetVersion().ToString() + StringTable.GetString(-426038591));
        }
        if (this.entry.IsCrypted())
        {
            if (this.password == null)
            {
                throw new ArchiveException(StringTable.GetString(-426027779));
            }
            // Decryption keys are generated from the encoded password and installed on the input
            // buffer, so every later read from that buffer is decrypted.
            AesDecryptor decryptor = new AesDecryptor();
            byte[] key = ChecksumAlgorithm.GenerateKeys(EncodingHelper.EncodeOemString(this.password));
            this.inputBuffer.SetTransform(decryptor.CreateDecryptor(key, null));
            // The first 12 decrypted bytes form the encryption header. Its last byte must equal
            // the check value set by ReadEntry, or the password is rejected.
            byte[] cryptHeader = new byte[12];
            this.inputBuffer.ReadOutput(cryptHeader, 0, 12);
            if (cryptHeader[11] != this.entry.GetCryptoCheckValue())
            {
                throw new ArchiveException(StringTable.GetString(-426027222));
            }
            // Those 12 bytes are removed from the remaining compressed size. A smaller size is an
            // error unless bit 8 defers the real sizes.
            if (this.compressedSize >= 12L)
            {
                this.compressedSize -= 12L;
            }
            else if ((this.entry.GetFlags() & 8) == 0)
            {
                throw new ArchiveException(string.Format(StringTable.GetString(-426027804), this.compressedSize));
            }
        }
        else
        {
            this.inputBuffer.SetTransform(null);
        }
        // Bytes already buffered are fed to the inflater before BodyRead, so data read along with
        // the header is not lost.
        if (this.compressedSize > 0L || (this.flags & 8) != 0)
        {
            if (this.method == 8 && this.inputBuffer.GetPending() > 0)
            {
                this.inputBuffer.FlushPendingTo(this.inflater);
            }
            this.internalReader = this.BodyRead;
            return this.BodyRead(_, __, ___);
        }
        // An empty entry needs no body read, so later Reads throw until the next ReadEntry.
        this.internalReader = this.ReadingNotAvailable;
        return 0;
    }
    public override int Read(byte[] buffer, int offset, int count)
    {
        if (buffer == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-426027859));
        }
        if (offset < 0)
        {
            throw new ArgumentOutOfRangeException(StringTable.GetString(-426027872), StringTable.GetString(-426029256));
        }
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException(StringTable.GetString(-426027881), StringTable.GetString(-426029256));
        }
        if (buffer.Length - offset < count)
        {
            throw new ArgumentException(StringTable.GetString(-426027894));
        }
        // Arguments are checked here once, and the current step does the work.
        return this.internalReader(buffer, offset, count);
    }
    private int BodyRead(byte[] buffer, int offset, int count)
    {
        bool finished = false;
        if (this.checksum == null)
        {
            throw new InvalidOperationException(StringTable.GetString(-426027504));
        }
        // Returns 0 once the entry has closed, or for an empty request.
        if (this.entry == null || count <= 0)
        {
            return 0;
        }
        if (offset + count > buffer.Length)
        {
            throw new ArgumentException(StringTable.GetString(-426027931));
        }
        switch (this.method)
        {
            case 0:
                // For stored data the request is capped at the bytes left. With 10 left and a
                // count of 4096, at most 10 are read.
                if (count > this.compressedSize && this.compressedSize >= 0L)
                {
                    count = (int)this.compressedSize;
                }
                if (count > 0)
                {
                    count = this.inputBuffer.ReadOutput(buffer, offset, count);
                    if (count > 0)
                    {
                        this.compressedSize -= count;
                        this.size -= count;
                    }
                }
                // Reaching zero remaining closes the entry. A negative count while data is left
                // means the input ended early.
                if (this.compressedSize == 0L)
                {
                    finished = true;
                }
                else if (count < 0)
                {
                    throw new ArchiveException(StringTable.GetString(-426028035));
                }
                break;
            case 8:
                // Deflated data comes through the base stream's inflating read. A result of 0 or
                // less means the inflater produced nothing more.
                count = base.Read(buffer, offset, count);
                if (count <= 0)
                {
                    if (!this.inflater.IsFinished())
                    {
                        throw new ArchiveException(StringTable.GetString(-426027974));
                    }
                    // Input the inflater did not use belongs to the next header, so it goes back
                    // into the pending buffer.
                    this.inputBuffer.SetPending(this.inflater.GetRemainingInput());
                    // Without a descriptor the totals must match the header. The compressed input
                    // must equal compressedSize unless that is 4294967295 or -1, and the output
                    // must equal size.
                    if ((this.flags & 8) == 0 && ((this.inflater.GetTotalIn() != this.compressedSize && this.compressedSize != 4294967295L && this.compressedSize != -1L) || this.inflater.GetTotalOut() != this.size))
                    {
                        throw new ArchiveException(StringTable.GetString(-426028001) + this.compressedSize.ToString() + StringTable.GetString(-426038658) + this.size.ToString() + StringTable.GetString(-426028023) + this.inflater.GetTotalIn().ToString() + StringTable.GetString(-426038658) + this.inflater.GetTotalOut().ToString());
                    }
                    this.inflater.Reset();
                    finished = true;
                }
                break;
        }
        // Only bytes handed to the caller go into the checksum that CompleteCloseEntry tests.
        if (count > 0)
        {
            this.checksum.Update(buffer, offset, count);
        }
        if (finished)
        {
            this.CompleteCloseEntry(true);
        }
        return count;
    }
    public override void Close()
    {
        // Close switches to the refusing reader and sets checksum to null, which the other methods
        // use as the closed marker.
        this.internalReader = this.ReadingNotAvailable;
        this.checksum = null;
        this.entry = null;
        base.Close();
    }
    private delegate int ReadDelegate(byte[] buffer, int offset, int count);
}

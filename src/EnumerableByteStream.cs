/*
 * Exposes a byte sequence as a read-only Stream. When the sequence is also an IList<byte>, bytes
 * are read by index at position, and Length, setting Position and Seek all work. Otherwise bytes
 * are pulled once from a single enumerator, going forward only, and those members throw
 * NotSupportedException. In both modes position counts the bytes handed out. Write and SetLength
 * always throw.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Dorvara.Annotations;

internal sealed class EnumerableByteStream : Stream {
    private readonly IList<byte> list;
    private readonly IEnumerator<byte> enumerator;
    private long position;

    public EnumerableByteStream([NotNull] IEnumerable<byte> bytes) {
        if (bytes == null) {
            throw new ArgumentNullException(StringTable.GetString(-426037401));
        }

        // The as cast gives null for a sequence that is not a list, and that null selects the
        // forward-only mode in every member.
        this.list = bytes as IList<byte>;
        this.enumerator = bytes.GetEnumerator();
    }

    public override bool CanRead {
        get {
            return true;
        }
    }

    public override bool CanSeek {
        get {
            return this.list != null;
        }
    }

    public override bool CanWrite {
        get {
            return false;
        }
    }

    /// <summary>
    /// Nothing is ever written, so there is nothing to flush.
    /// </summary>
    public override void Flush() {
    }

    public override long Length {
        get {
            if (this.list == null) {
                throw new NotSupportedException();
            }

            return this.list.Count;
        }
    }

    /// <summary>
    /// Over a list, Read starts at Position and moves it past the bytes read, so a seek changes
    /// which bytes come next.
    /// </summary>
    public override long Position {
        get {
            return this.position;
        }
        set {
            if (this.list != null) {
                this.position = value;
                return;
            }

            throw new NotSupportedException();
        }
    }

    public override int Read(byte[] buffer, int offset, int count) {
        Contracts.AssertArgumentRange(offset >= 0, StringTable.GetString(-426037414), null);
        Contracts.AssertArgumentRange(count >= 0, StringTable.GetString(-426037425), null);
        Contracts.AssertArgument(offset + count <= buffer.Length, StringTable.GetString(-426037437), null);
        int read = 0;
        // The check read < count comes first, so once the buffer is full MoveNext is not called
        // and no byte is taken from the enumerator and lost. Over 5 list bytes at position 3,
        // Read(buf, 0, 4) copies 2 bytes, returns 2 and leaves position at 5; a later call returns
        // 0.
        while (read < count && (this.list != null ? this.position < this.list.Count : this.enumerator.MoveNext())) {
            buffer[offset + read] = this.list != null ? this.list[(int)this.position] : this.enumerator.Current;
            ++read;
            ++this.position;
        }

        return read;
    }

    public override long Seek(long offset, SeekOrigin origin) {
        if (this.list == null) {
            throw new NotSupportedException();
        }

        long newPosition;
        switch(origin) {
            case SeekOrigin.Begin:
                newPosition = offset;
                break;
            case SeekOrigin.Current:
                // From position 4, Seek(3, Current) lands on 7.
                newPosition = this.position + offset;
                break;
            case SeekOrigin.End:
                // For End the offset is added, so Seek(-2, End) on 10 bytes gives 8.
                newPosition = this.Length + offset;
                break;
            default:
                throw new ArgumentException(StringTable.GetString(-426037504));
        }

        this.Position = newPosition;
        return newPosition;
    }

    public override void SetLength(long value) {
        throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count) {
        throw new NotSupportedException();
    }
}

/*
 * Returns text for an integer id, read from an embedded resource, and caches each string it looks
 * up. The static constructor records what kind of caller first touched the class and folds a check
 * value into seed. GetString works under a lock on the cache. On first need it opens the resource
 * and derives a key, then uses id and key to find a record. A record can point to another id;
 * otherwise its data is XOR-decrypted, optionally mixed with the assembly's public key token,
 * decompressed and decoded. Once the cache reaches a computed count, the resource and key material
 * are released.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Security;
using System.Text;

internal static partial class StringTable
{
    /// <summary>
    /// Public key token of the executing assembly, or null when it has none. GetString uses it to
    /// mix record bytes.
    /// </summary>
    private static byte[] publicKeyToken;
    /// <summary>
    /// Collects values from the caller checks. GetString compares it to choose between a fixed
    /// reply, token mixing and the decoding mode.
    /// </summary>
    private static int state;
    /// <summary>
    /// Caller kind seen by the static constructor. GetString checks its InternalCaller bit.
    /// </summary>
    private static ResourceFlags callerFlags;
    private static StringCache cache;
    /// <summary>
    /// Key derived on the first lookup and reused while the resource stays open.
    /// </summary>
    private static int cachedKey;
    private static ResourceReader reader;
    /// <summary>
    /// Check value from the static constructor. It is used and set to zero when the key is derived.
    /// </summary>
    private static int seed;
    /// <summary>
    /// Fixed key length for each record when no shared key exists. A value of -1 means each record
    /// carries its own length.
    /// </summary>
    private static short keyLength;
    /// <summary>
    /// Key read once from the resource header and used for every record when present.
    /// </summary>
    private static byte[] sharedKey;
    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringTable()
    {
        int baseValue = -1391648800;
        int offset = baseValue ^ -1403886391;
        cache = new StringCache(-1368612748 - baseValue - offset);
        int check;
        // With one frame skipped, frame 0 is the method that triggered the static constructor. Its
        // declaring type decides the caller kind.
        StackFrame frame = new StackTrace(1, false).GetFrame(0);
        check = (-((1687548799 ^ baseValue) + offset) - 2) ^ -((baseValue + 1057864021) ^ offset);
        MethodBase method = (frame == null) ? null : frame.GetMethod();
        if (frame != null)
        {
            check ^= -((1189845815 ^ baseValue) + offset);
        }
        Type type = (method == null) ? null : method.DeclaringType;
        // Each caller kind sets one flag and folds a different value into check.
        if (type == typeof(RuntimeMethodHandle))
        {
            callerFlags |= ResourceFlags.ReflectionCaller;
            check ^= -1368613328 - baseValue - offset;
        }
        else if (type == null)
        {
            check ^= -((baseValue ^ 1402137599) + offset) - 2;
            callerFlags |= ResourceFlags.NoCaller;
        }
        else if (type.Assembly != typeof(StringTable).Assembly)
        {
            callerFlags |= ResourceFlags.ExternalCaller;
            check ^= 2103962080 + baseValue ^ offset;
        }
        else
        {
            callerFlags |= ResourceFlags.InternalCaller;
            check ^= -(-1368638173 - baseValue - offset) - 2;
        }
        // seed starts at zero, so it ends up equal to check.
        seed += check;
    }
    /// <summary>
    /// Expands back-reference-compressed data into target, which must already have the decoded
    /// length. A control byte supplies 8 flag bits, lowest first: a set bit means a two-byte
    /// back-reference and a clear bit means a literal byte.
    /// </summary>
    private static void Decompress(byte[] source, int offset, byte[] target)
    {
        int index = 0;
        int control = 0;
        // Starting at 128 makes the first shift reach 256, so a control byte is read before any
        // data.
        int bit = 128;
        int length = target.Length;
        while (index < length)
        {
            if ((bit <<= 1) == 256)
            {
                bit = 1;
                control = source[offset++];
            }
            if ((control & bit) != 0)
            {
                // The length is the first byte's top six bits plus 3, giving 3 to 66. The distance
                // is its low two bits joined with the second byte, giving 0 to 1023. For example,
                // bytes 0x15 and 0x02 copy 8 bytes from 258 back.
                int count = (source[offset] >> 2) + 3;
                int distance = ((source[offset] & 3) << 8 | source[offset + 1]) & 1023;
                offset += 2;
                int from = index - distance;
                // A distance that reaches before the start ends decoding, and the rest of target
                // stays zero.
                if (from < 0)
                {
                    return;
                }
                // Copies one byte at a time, so a reference may overlap the bytes it writes. It
                // stops at the end of target.
                while (((count = count - 1) >= 0) && (index < length))
                {
                    target[index++] = target[from++];
                }
            }
            else
            {
                target[index++] = source[offset++];
            }
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        StringBuilder builder;
        int code;
        string result;
        int primary = -1385414192;
        int secondary = -1122084781 ^ primary;
        StringCache syncRoot = cache;
        // A single lock on the cache serializes lookups and every use of the shared reader and key
        // fields.
        Monitor.Enter(syncRoot);
        try
        {
            int key;
            int header;
            byte[] xorKey;
            // Loops while records redirect to another id. Each pass checks the cache for the
            // current id first.
            while (true)
            {
                result = cache.Find(id);
                if (result != null)
                {
                    return result;
                }
                // The reader and key material are set up on the first miss, and again on a miss
                // after they have been released.
                if (reader == null)
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    state |= -1109996335 - primary ^ secondary;
                    // The resource name is built from pairs of characters taken from computed
                    // ints.
                    builder = new StringBuilder();
                    code = primary + -2096105547 - secondary;
                    builder.Append((char)code).Append((char)(code >> 16));
                    code = (-1560656044 ^ primary) + secondary;
                    builder.Append((char)code).Append((char)(code >> 16));
                    code = -2096695369 + primary ^ secondary;
                    builder.Append((char)(code >> 16)).Append((char)code);
                    code = -572556458 - primary - secondary;
                    builder.Append((char)code).Append((char)(code >> 16));
                    code = primary + -2096826446 ^ secondary;
                    builder.Append((char)code).Append((char)(code >> 16));
                    code = (-1122076588 ^ primary) - secondary;
                    builder.Append((char)code);
                    Stream resourceStream = assembly.GetManifestResourceStream(builder.ToString());
                    // The caller of GetString is inspected as in the static constructor, and the
                    // result is folded into state.
                    int depth = 1;
                    StackTrace trace = new StackTrace(depth, false);
                    state ^= -1109507435 - primary ^ secondary | depth;
                    depth--;
                    StackFrame frame = trace.GetFrame(depth);
                    MethodBase method = (frame == null) ? null : frame.GetMethod();
                    state ^= depth + (1661327411 + primary - secondary);
                    Type callerType = (method == null) ? null : method.DeclaringType;
                    if (frame == null)
                    {
                        state ^= -1109556480 - primary ^ secondary;
                    }
                    bool suspicious = callerType == typeof(RuntimeMethodHandle);
                    state ^= primary + 1109501261 + secondary;
                    if (!suspicious)
                    {
                        suspicious = callerType == null;
                        if (suspicious)
                        {
                            state ^= -1109556512 - primary ^ secondary;
                        }
                    }
                    if (suspicious == (trace != null))
                    {
                        state ^= 32;
                    }
                    state ^= (1122090547 ^ primary) + secondary | 1 + depth;
                    reader = new ResourceReader(resourceStream);
                    // The resource begins with a masked length. A non-zero value means a shared
                    // key of that many bytes follows; zero means a masked key length for each
                    // record follows instead.
                    short sharedKeyLength = (short)(reader.ReadInt16() ^ (short)~-~-(-~~-(-~~(-1109475835 - primary ^ secondary))));
                    if (sharedKeyLength == (short)0)
                    {
                        keyLength = (short)(reader.ReadInt16() ^ (short)(-~-~-~~-~(primary + 1661346817 - secondary)));
                    }
                    else
                    {
                        sharedKey = reader.ReadBytes((int)sharedKeyLength);
                    }
                    AssemblyName assemblyName;
                    try
                    {
                        // If GetName throws, the name is rebuilt from FullName.
                        assemblyName = assembly.GetName();
                    }
                    catch
                    {
                        assemblyName = new AssemblyName(assembly.FullName);
                    }
                    publicKeyToken = assemblyName.GetPublicKeyToken();
                    // An empty token counts as no token.
                    if ((publicKeyToken != null) && (publicKeyToken.Length == 0))
                    {
                        publicKeyToken = null;
                    }
                    // seed is used once and then cleared, so a setup after a release does not get
                    // the constructor's check value again.
                    key = seed;
                    seed = 0;
                    key ^= (-1813528340 ^ primary) + secondary;
                    // The key also mixes in the low 32 bits of the current timestamp.
                    long timestamp = Clock.GetTimestamp();
                    key ^= (int)(uint)timestamp;
                    key ^= 1802834281 + primary ^ secondary;
                    int step = -1109500984 - primary - secondary;
                    int mixed = key;
                    // A value sequence seeded with the mixed key is walked. Each element is folded
                    // into mixed, and step is adjusted along the way.
                    ft.QueryContext context = new ft.QueryContext((primary ^ 1122084779) + secondary);
                    context.Seed = mixed;
                    ValueSequence<int> sequence = context;
                    ValueEnumerator<int> enumerator = sequence.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            int current = enumerator.GetCurrent();
                            mixed ^= current - step;
                            step -= (mixed + 3) >> 8;
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            enumerator.Dispose();
                        }
                    }
                    // The result of the walk enters key through a product taken modulo a computed
                    // divisor.
                    int scrambled = (-751292327 + primary - secondary) ^ mixed;
                    key ^= (primary + 1661775585 ^ secondary) - ((-1122084450 ^ primary) - secondary) - 3;
                    int remainder = (-1661321990 - primary + secondary) * scrambled % ((primary ^ -1082841440) - secondary);
                    key ^= -~-~-~~-(-~~(-1118462847 - primary + secondary));
                    key = remainder + key;
                    state &= 1929762597 + primary - secondary ^ (primary ^ 1122123985) + secondary;
                    // cachedKey keeps the finished key for later lookups and for adjusting each
                    // record's key.
                    cachedKey = key;
                    // Without the InternalCaller flag, state is set to a fixed value.
                    if ((callerFlags & ResourceFlags.InternalCaller) == 0)
                    {
                        state = (primary ^ 1122161639) + secondary;
                    }
                }
                else
                {
                    key = cachedKey;
                }
                // One state value returns a fixed three-character string without reading the
                // resource.
                if (state == 1661371245 + primary - secondary)
                {
                    result = new string(new char[]
                    {
                        (char)(-1109501013 - primary ^ secondary),
                        '0',
                        (char)(1109501189 + primary + secondary)
                    });
                    return result;
                }
                // The record's offset in the resource comes from id XORed with key and with
                // constants.
                int position = id ^ (primary ^ -1051874778 ^ secondary) ^ key;
                position ^= 973932122 - primary - secondary;
                reader.GetStream().Position = position;
                if (sharedKey != null)
                {
                    xorKey = sharedKey;
                }
                else
                {
                    short length;
                    // The key length is either fixed or read from the record and unmasked with the
                    // position when keyLength is -1. A length of 0 means no key.
                    if (keyLength == -1)
                    {
                        length = (short)(reader.ReadInt16() ^ (primary ^ 1122084874) + secondary ^ position);
                    }
                    else
                    {
                        length = keyLength;
                    }
                    if (length == (short)0)
                    {
                        xorKey = null;
                    }
                    else
                    {
                        xorKey = reader.ReadBytes((int)length);
                        for (int i = 0; i != xorKey.Length; i++)
                        {
                            // Each key byte is XORed with one byte of cachedKey, cycling through
                            // its four bytes: i=5 shifts by 8 and i=7 shifts by 24.
                            xorKey[i] ^= (byte)(cachedKey >> ((3 & i) << 3));
                        }
                    }
                }
                // The unmasked header either equals a marker value, meaning the record points to
                // another id, or holds flag bits and the data length.
                header = reader.ReadInt32() ^ position ^ -~~-~-~-~(primary + 493004312 ^ secondary) ^ key;
                if (header != -1661327285 - primary + secondary)
                {
                    break;
                }
                byte[] redirect = reader.ReadBytes(4);
                id = (-1730585915 ^ primary) - secondary ^ key;
                // The next four bytes give the target id, with byte 2 lowest, then byte 0, byte 3,
                // and byte 1 highest. This is XORed with a negated value from key, and the loop
                // then looks that id up.
                id = ((((int)redirect[2] | ((int)redirect[3] << 16)) | ((int)redirect[0] << 8)) | ((int)redirect[1] << 24)) ^ -id;
            }
            // Three header bits say whether the data is compressed, must not be cached, or holds
            // one byte per character. The mask then leaves the byte length.
            bool compressed = (header & (primary + -1037982547 + secondary)) != 0;
            bool noCache = (header & (-572630189 - primary ^ secondary)) != 0;
            bool ascii = (header & (-35759277 - primary ^ secondary)) != 0;
            header &= (1390520236 ^ primary) + secondary;
            // That many bytes are read and XOR-decrypted with the record's key.
            byte[] data = XorCipher.Decrypt(xorKey, reader.ReadBytes((int)header));
            // Token mixing runs when token presence and the state check disagree. Each byte is
            // XORed with the token byte at position i modulo 8, rotated left by 3.
            if ((publicKeyToken != null) != (state != (-1109994795 - primary ^ secondary)))
            {
                for (int i = 0; i < header; i++)
                {
                    byte tokenByte = publicKeyToken[i & 7];
                    tokenByte = (byte)((tokenByte << 3) | (tokenByte >> 5));
                    data[i] ^= tokenByte;
                }
            }
            int mode = state - 12;
            int textLength;
            byte[] plain;
            if (compressed)
            {
                // Compressed data starts with a 4-byte length: byte 1 highest, then byte 0, byte
                // 3, and byte 2 lowest. Decompress starts after it.
                textLength = ((int)data[2] | ((int)data[0] << 16) | ((int)data[3] << 8) | ((int)data[1] << 24));
                plain = new byte[textLength];
                Decompress(data, 4, plain);
            }
            else
            {
                textLength = header;
                plain = data;
            }
            // One byte per character is used only when the ascii bit is set and mode matches.
            // Otherwise the bytes decode as UTF-16 little-endian.
            if (ascii && (mode == (-1108942803 ^ primary) - secondary))
            {
                char[] chars = new char[textLength];
                for (int i = 0; i < textLength; i++)
                {
                    chars[i] = (char)plain[i];
                }
                result = new string(chars);
            }
            else
            {
                result = Encoding.Unicode.GetString(plain, 0, plain.Length);
            }
            // If the adjusted mode differs from a fixed value, the decoded text is replaced by a
            // number formatted with a one-character format string.
            mode += -1661327156 - primary + secondary + (3 & mode) << 5;
            if (mode != (-1108937779 ^ primary) - secondary)
            {
                int number = header + id ^ (1661997611 + primary ^ secondary) ^ mode & (1122085466 ^ primary) + secondary;
                builder = new StringBuilder();
                code = -1109501013 - primary ^ secondary;
                builder.Append((char)(byte)code);
                result = number.ToString(builder.ToString());
            }
            // Cacheable results are interned and stored under the final id, which after a redirect
            // is the target id.
            if (!noCache)
            {
                result = string.Intern(result);
                cache.Add(id, result);
                // At a computed cache count the resource stream is closed and the key material
                // cleared. A later miss builds them again.
                if (cache.GetCount() == 1109502488 + primary + secondary)
                {
                    reader.Release();
                    reader = null;
                    publicKeyToken = null;
                    sharedKey = null;
                }
            }
            return result;
        }
        finally
        {
            Monitor.Exit(syncRoot);
        }
    }
    /// <summary>
    /// Little-endian reader over the resource stream, using a 4-byte scratch buffer.
    /// </summary>
    private sealed class ResourceReader
    {
        private Stream stream;
        private byte[] buffer;
        public ResourceReader(Stream stream)
        {
            this.stream = stream;
            this.buffer = new byte[4];
        }
        public Stream GetStream()
        {
            return this.stream;
        }
        /// <summary>
        /// Reads two bytes, low byte first, so 0x34 then 0x12 gives 0x1234.
        /// </summary>
        public short ReadInt16()
        {
            this.FillBuffer(2);
            return (short)(this.buffer[0] | this.buffer[1] << 8);
        }
        public int ReadInt32()
        {
            this.FillBuffer(4);
            return this.buffer[0] | this.buffer[1] << 8 | this.buffer[2] << 16 | this.buffer[3] << 24;
        }
        private void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }
        /// <summary>
        /// Loops until count bytes are in the buffer, because a stream may return fewer than asked.
        /// End of stream throws.
        /// </summary>
        private void FillBuffer(int count)
        {
            int offset = 0;
            int read = 0;
            if (count == 1)
            {
                read = this.stream.ReadByte();
                if (read == -1)
                {
                    this.ThrowEndOfStream();
                }
                this.buffer[0] = (byte)read;
                return;
            }
            do
            {
                read = this.stream.Read(this.buffer, offset, count - offset);
                if (read == 0)
                {
                    this.ThrowEndOfStream();
                }
                offset += read;
            }
            while (offset < count);
        }
        /// <summary>
        /// Closes the stream and drops the buffer, after which the reader can't be used.
        /// </summary>
        public void Release()
        {
            Stream current = this.stream;
            this.stream = null;
            if (current != null)
            {
                current.Close();
            }
            this.buffer = null;
        }
        /// <summary>
        /// Unlike FillBuffer, end of stream is not an error here: the array comes back shorter,
        /// holding only the bytes read.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            byte[] result = new byte[count];
            int total = 0;
            do
            {
                int read = this.stream.Read(result, total, count);
                if (read == 0)
                {
                    break;
                }
                total += read;
                count -= read;
            }
            while (count > 0);
            if (total != result.Length)
            {
                byte[] trimmed = new byte[total];
                Buffer.BlockCopy(result, 0, trimmed, 0, total);
                result = trimmed;
            }
            return result;
        }
    }
    /// <summary>
    /// Map from int id to string using open addressing with linear probing. The table size is a
    /// power of two, so key &amp; (size - 1) picks the starting slot, and a slot with a null Value
    /// counts as empty.
    /// </summary>
    internal sealed class StringCache
    {
        private CacheEntry[] entries;
        private int count;
        public StringCache()
        {
            this.entries = new CacheEntry[16];
        }
        public StringCache(int capacity)
        {
            int size = 16;
            // The size doubles from 16 until it reaches twice the capacity, so a capacity of 20
            // gives 64. If doubling overflows, 16 is used.
            capacity <<= 1;
            for (; size < capacity && size > 0; size <<= 1)
            {
            }
            if (size < 0)
            {
                size = 16;
            }
            this.entries = new CacheEntry[size];
        }
        public int GetCount()
        {
            return this.count;
        }
        /// <summary>
        /// Moves every stored pair into a table twice as large. If doubling overflows, the table
        /// stays as it is.
        /// </summary>
        private void Grow()
        {
            CacheEntry[] oldEntries = this.entries;
            int oldSize = oldEntries.Length;
            int newSize = oldSize * 2;
            if (newSize <= 0)
            {
                return;
            }
            CacheEntry[] newEntries = new CacheEntry[newSize];
            int newCount = 0;
            for (int i = 0; i < oldSize; i++)
            {
                string value = oldEntries[i].Value;
                if (value != null)
                {
                    int key = oldEntries[i].Key;
                    int index = key & newSize - 1;
                    while (true)
                    {
                        if (newEntries[index].Value == null)
                        {
                            newEntries[index].Value = value;
                            newEntries[index].Key = key;
                            newCount++;
                            break;
                        }
                        index++;
                        if (index >= newSize)
                        {
                            index = 0;
                        }
                    }
                }
            }
            this.entries = newEntries;
            this.count = newCount;
        }
        /// <summary>
        /// Probes from key &amp; (size - 1) until it finds the key or an empty slot; key 35 in a
        /// table of 16 starts at slot 3. Null means the id is not cached.
        /// </summary>
        public string Find(int key)
        {
            CacheEntry[] current = this.entries;
            int size = current.Length;
            int index = key & size - 1;
            string result = null;
            while (true)
            {
                if (current[index].Key == key)
                {
                    result = current[index].Value;
                    break;
                }
                if (current[index].Value == null)
                {
                    break;
                }
                index++;
                if (index >= size)
                {
                    index = 0;
                }
            }
            return result;
        }
        /// <summary>
        /// An existing key keeps its slot and takes the new value, while a new key takes the first
        /// empty slot. Passing half the table size triggers Grow, which keeps free slots where
        /// probing can stop.
        /// </summary>
        public void Add(int key, string value)
        {
            CacheEntry[] current = this.entries;
            int size = current.Length;
            int limit = size >> 1;
            int index = key & size - 1;
            while (true)
            {
                int existingKey = current[index].Key;
                bool empty = current[index].Value == null;
                if (existingKey == key || empty)
                {
                    current[index].Value = value;
                    if (empty)
                    {
                        current[index].Key = key;
                        this.count++;
                        if (this.count > limit)
                        {
                            this.Grow();
                        }
                    }
                    return;
                }
                index++;
                if (index >= size)
                {
                    index = 0;
                }
            }
        }
        internal struct CacheEntry
        {
            public int Key;
            public string Value;
        }
    }
}

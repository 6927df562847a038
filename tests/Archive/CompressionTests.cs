using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Xunit;

public class CompressionTests
{
    [Theory]
    [InlineData(0, 0)]
    [InlineData(1, 0)]
    [InlineData(9, 0)]
    [InlineData(6, 2)]
    public void LzCompressorOutputInflatesToTheInput(int level, int strategy)
    {
        // More than the 64 KB window, so the window slides.
        byte[] data = ZipReadTests.Text("deflate me", 9000);
        var pending = new InputSource();
        var engine = new LzCompressor(pending);
        engine.SetLevel(level);
        engine.SetStrategy((CompressionStrategy)strategy);
        engine.SetInput(data, 0, data.Length);

        var deflated = new MemoryStream();
        byte[] chunk = new byte[4096];
        void Drain()
        {
            int count;
            while ((count = pending.Flush(chunk, 0, chunk.Length)) > 0)
            {
                deflated.Write(chunk, 0, count);
            }
        }
        // As the package's Deflater drives its engine: input first, then flush and finish.
        while (!engine.NeedsInput())
        {
            engine.Deflate(false, false);
            Drain();
        }
        while (engine.Deflate(true, true))
        {
            Drain();
        }
        pending.AlignToByte();
        Drain();

        Assert.Equal(data.Length, engine.GetTotalIn());
        var inflated = new MemoryStream();
        new DeflateStream(new MemoryStream(deflated.ToArray()), CompressionMode.Decompress).CopyTo(inflated);
        Assert.Equal(data, inflated.ToArray());
        if (level > 0)
        {
            Assert.True(deflated.Length < data.Length / 2);
        }
    }

    // Unix compress (.Z) writer: block mode, codes from 9 bits up to maxBits; when the code width grows,
    // the current group of eight codes (counted from the last width change) is padded out, as compress does.
    private static byte[] CompressZ(byte[] input, int maxBits)
    {
        var output = new List<byte> { 0x1F, 0x9D, (byte)(0x80 | maxBits) };
        var table = new Dictionary<int, int>();
        int bits = 9, maxCode = 511, free = 257, position = 0, segment = 0;
        var packed = new byte[input.Length * 2 + 64];
        void Put(int code)
        {
            for (int i = 0; i < bits; i++, position++)
            {
                packed[position >> 3] |= (byte)(((code >> i) & 1) << (position & 7));
            }
            if (free > maxCode)
            {
                int group = bits * 8;
                position = segment += (position - segment + group - 1) / group * group;
                bits++;
                maxCode = bits == maxBits ? 1 << maxBits : (1 << bits) - 1;
            }
        }
        int prefix = input[0];
        for (int i = 1; i < input.Length; i++)
        {
            int key = (prefix << 8) | input[i];
            if (table.TryGetValue(key, out int code))
            {
                prefix = code;
                continue;
            }
            Put(prefix);
            if (free < 1 << maxBits)
            {
                table[key] = free++;
            }
            prefix = input[i];
        }
        Put(prefix);
        for (int i = 0; i < (position + 7) >> 3; i++)
        {
            output.Add(packed[i]);
        }
        return output.ToArray();
    }

    [Theory]
    [InlineData(12)]
    [InlineData(9)]
    public void LzwStreamDecodesUnixCompressData(int maxBits)
    {
        byte[] data = ZipReadTests.Text("lzw", 3000);
        var stream = new LzwDecompressStream(new MemoryStream(CompressZ(data, maxBits)));
        var output = new MemoryStream();
        byte[] buffer = new byte[1000];
        int read;
        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
            output.Write(buffer, 0, read);
        }
        Assert.Equal(data, output.ToArray());
    }

    [Fact]
    public void StreamCopierRoundTripsThroughBzip2()
    {
        byte[] data = ZipReadTests.Text("bzip2", 2000);
        var compressed = new MemoryStream();
        StreamCopier.CompressBzip2(new MemoryStream(data), compressed, false, 9);
        byte[] bz = compressed.ToArray();
        Assert.Equal(new byte[] { (byte)'B', (byte)'Z', (byte)'h', (byte)'9' }, new[] { bz[0], bz[1], bz[2], bz[3] });

        var restored = new MemoryStream();
        StreamCopier.DecompressBzip2(new MemoryStream(bz), restored, true);
        Assert.Equal(data, restored.ToArray());
        Assert.False(restored.CanWrite);
    }
}

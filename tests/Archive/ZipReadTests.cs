using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

public class ZipReadTests
{
    private sealed class ForwardOnlyStream : MemoryStream
    {
        public override bool CanSeek => false;
    }

    internal static byte[] Text(string seed, int lines)
    {
        var text = new StringBuilder();
        for (int i = 0; i < lines; i++)
        {
            text.Append(seed).Append(' ').Append(i * 7919 % 1000).Append('\n');
        }
        return Encoding.ASCII.GetBytes(text.ToString());
    }

    // Writes a zip with the package; a forward-only target makes deflated entries carry a data descriptor.
    private static byte[] Zip(MemoryStream target, string password, int aesKeySize, params (string Name, byte[] Data, bool Stored)[] entries)
    {
        using (var zip = new ZipOutputStream(target))
        {
            zip.IsStreamOwner = false;
            zip.Password = password;
            foreach (var item in entries)
            {
                var entry = new ZipEntry(item.Name) { AESKeySize = aesKeySize };
                if (item.Stored)
                {
                    entry.CompressionMethod = ICSharpCode.SharpZipLib.Zip.CompressionMethod.Stored;
                }
                zip.PutNextEntry(entry);
                zip.Write(item.Data, 0, item.Data.Length);
            }
        }
        return target.ToArray();
    }

    private static Dictionary<string, byte[]> ReadAll(byte[] zip, string password, List<FileRecord> records)
    {
        var result = new Dictionary<string, byte[]>();
        var stream = new ArchiveEntryStream(new MemoryStream(zip));
        stream.SetPassword(password);
        FileRecord entry;
        while ((entry = stream.ReadEntry()) != null)
        {
            records?.Add(entry);
            var data = new MemoryStream();
            var buffer = new byte[100];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                data.Write(buffer, 0, read);
            }
            result[entry.Name] = data.ToArray();
        }
        return result;
    }

    [Fact]
    public void StoredDeflatedAndDescriptorEntriesReadBackWithTheirCrcChecked()
    {
        byte[] stored = Text("stored", 40), deflated = Text("deflated", 3000), described = Text("described", 500);
        var records = new List<FileRecord>();
        var first = ReadAll(Zip(new MemoryStream(), null, 0, ("s.txt", stored, true), ("d/deflated.txt", deflated, false)), null, records);
        var second = ReadAll(Zip(new ForwardOnlyStream(), null, 0, ("desc.txt", described, false)), null, records);

        Assert.Equal(stored, first["s.txt"]);
        Assert.Equal(deflated, first["d/deflated.txt"]);
        Assert.Equal(described, second["desc.txt"]);
        Assert.Equal(0, records[0].GetFlags() & 8);
        Assert.Equal(8, records[2].GetFlags() & 8);
        // The descriptor's CRC and sizes are taken into the entry once it is read.
        Assert.Equal(described.Length, records[2].GetSize());
        Assert.NotEqual(-1L, records[2].GetCrc());
    }

    [Fact]
    public void ABzip2EntryIsRefusedLikeAnyMethodTheStreamCannotRead()
    {
        byte[] zip = Zip(new MemoryStream(), null, 0, ("b.txt", Text("b", 10), true));
        zip[8] = 12;
        var stream = new ArchiveEntryStream(new MemoryStream(zip));

        Assert.Equal("b.txt", stream.ReadEntry().Name);
        Assert.False(stream.HasEntry());
    }

    [Fact]
    public void ReadEntryWithoutReadingSkipsToTheNextHeader()
    {
        byte[] zip = Zip(new ForwardOnlyStream(), null, 0, ("a.txt", Text("a", 2000), false), ("b.txt", Text("b", 10), false), ("c.txt", Text("c", 3000), true));
        var stream = new ArchiveEntryStream(new MemoryStream(zip), 1024);
        var names = new List<string>();
        FileRecord entry;
        while ((entry = stream.ReadEntry()) != null)
        {
            names.Add(entry.Name);
        }
        Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, names);
        Assert.Equal(0, stream.GetAvailable());
    }

    [Fact]
    public void PasswordProtectedEntryDecryptsWithItsPassword()
    {
        byte[] data = Text("secret data", 300);
        byte[] zip = Zip(new MemoryStream(), "secret", 0, ("p.txt", data, false), ("q.txt", data, true));
        var records = new List<FileRecord>();

        var read = ReadAll(zip, "secret", records);

        Assert.True(records[0].IsCrypted());
        Assert.Equal(data, read["p.txt"]);
        Assert.Equal(data, read["q.txt"]);

        // The last byte of the 12-byte encryption header must equal the entry's check value, checked
        // here with the same key schedule and cipher.
        int headerStart = 30 + BitConverter.ToInt16(zip, 26) + BitConverter.ToInt16(zip, 28);
        byte[] header = new byte[12];
        Array.Copy(zip, headerStart, header, 0, 12);
        Func<string, byte> lastHeaderByte = password =>
        {
            byte[] key = ChecksumAlgorithm.GenerateKeys(Encoding.ASCII.GetBytes(password));
            byte[] plain = new byte[12];
            new AesDecryptor().CreateDecryptor(key, null).TransformBlock(header, 0, 12, plain, 0);
            return plain[11];
        };
        Assert.Equal(records[0].GetCryptoCheckValue(), lastHeaderByte("secret"));
    }

    [Fact]
    public void AesTransformDecryptsAWinZipAesEntryAndMatchesItsVerifierAndAuthCode()
    {
        byte[] data = Text("aes", 200);
        byte[] zip = Zip(new MemoryStream(), "pw", 128, ("x.txt", data, false));
        // Local header, then salt (8), verifier (2), ciphertext, 10-byte auth code.
        int start = 30 + BitConverter.ToInt16(zip, 26) + BitConverter.ToInt16(zip, 28);
        int cipherLength = (int)new ICSharpCode.SharpZipLib.Zip.ZipFile(new MemoryStream(zip))[0].CompressedSize - 8 - 2 - 10;
        byte[] salt = new byte[8], cipher = new byte[cipherLength], plain = new byte[cipherLength];
        Array.Copy(zip, start, salt, 0, 8);
        Array.Copy(zip, start + 10, cipher, 0, cipherLength);

        var decrypt = new AesHmacTransform("pw", salt, 16, false);
        decrypt.TransformBlock(cipher, 0, cipherLength, plain, 0);

        Assert.Equal(new[] { zip[start + 8], zip[start + 9] }, decrypt.GetVerifier());
        Assert.Equal(new ArraySegment<byte>(zip, start + 10 + cipherLength, 10), new ArraySegment<byte>(decrypt.ComputeHash(), 0, 10));
        var inflated = new MemoryStream();
        new DeflateStream(new MemoryStream(plain), CompressionMode.Decompress).CopyTo(inflated);
        Assert.Equal(data, inflated.ToArray());

        // Encrypting the plain text again gives the same cipher text and authentication code.
        var encrypt = new AesHmacTransform("pw", salt, 16, true);
        byte[] again = new byte[cipherLength];
        encrypt.TransformBlock(plain, 0, cipherLength, again, 0);
        Assert.Equal(cipher, again);
        Assert.Equal(decrypt.ComputeHash(), encrypt.ComputeHash());
    }
}

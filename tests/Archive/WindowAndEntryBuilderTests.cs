using System;
using System.IO;
using Xunit;

public class WindowAndEntryBuilderTests
{
    [Fact]
    public void WindowRepeatsEarlierOutputAcrossTheRingEnd()
    {
        var window = new SlidingWindow();
        var input = new ByteSource();
        byte[] stored = new byte[32766];
        for (int i = 0; i < stored.Length; i++)
        {
            stored[i] = (byte)(i % 251);
        }
        input.SetInput(stored, 0, stored.Length);
        Assert.Equal(stored.Length, window.FillFromInput(input, 40000));
        byte[] output = new byte[stored.Length];
        Assert.Equal(stored.Length, window.ReadOutput(output, 0, 40000));
        Assert.Equal(stored, output);

        // "abc" sits across the end of the 32 KB ring; a match of 7 at distance 3 repeats it.
        foreach (char c in "abc")
        {
            window.WriteByte(c);
        }
        window.CopyMatch(7, 3);
        // A match longer than its distance repeats the byte being written.
        window.WriteByte('z');
        window.CopyMatch(5, 1);
        byte[] text = new byte[16];
        Assert.Equal(16, window.ReadOutput(text, 0, 100));
        Assert.Equal("abcabcabcazzzzzz", System.Text.Encoding.ASCII.GetString(text));
        Assert.Equal(0, window.GetAvailableBytes());
    }

    [Fact]
    public void EntriesForAFileAndAFolderTakeTheirNameSizeTimeAndAttributes()
    {
        string dir = Path.Combine(Path.GetTempPath(), "entries-" + Guid.NewGuid().ToString("N"));
        string path = Path.Combine(dir, "f.txt");
        Directory.CreateDirectory(dir);
        File.WriteAllText(path, "four");
        var written = new DateTime(2019, 3, 4, 5, 6, 8);
        File.SetLastWriteTime(path, written);
        try
        {
            var builder = new FileEntryBuilder();
            FileRecord file = builder.CreateFile(path);
            Assert.EndsWith("/f.txt", file.Name);
            Assert.False(file.Name.StartsWith("/") || file.Name.Contains("\\"));
            Assert.Equal(4, file.Size);
            Assert.Equal(written, file.DateTime);
            Assert.Equal((int)File.GetAttributes(path), file.ExternalFileAttributes);

            FileRecord folder = builder.CreateFolder(dir);
            Assert.EndsWith("/", folder.Name);
            Assert.Equal(0, folder.Size);
            Assert.Equal(16, folder.ExternalFileAttributes & 16);

            // A file that is not on disk gets no size, and the fixed time when one is given.
            var fixedTime = new DateTime(2001, 2, 3, 4, 5, 6);
            FileRecord missing = new FileEntryBuilder(fixedTime).CreateFile(Path.Combine(dir, "none.txt"));
            Assert.Equal(fixedTime, missing.DateTime);
            Assert.Equal(-1, missing.Size);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}

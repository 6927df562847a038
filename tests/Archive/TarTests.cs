using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Tar;
using Xunit;

public class TarTests
{
    [Fact]
    public void HeaderBlockWrittenByAnEntryReadsBackFromABlockStreamArchive()
    {
        var entry = ArchiveEntry.FromArchiveName("docs/readme.txt");
        entry.SetSize(5);
        entry.SetOwner(12, 34);
        entry.SetOwner("ann", "staff");
        var modified = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        entry.SetModified(modified);
        byte[] header = new byte[512], data = new byte[512];
        entry.WriteEntryHeader(header);
        Encoding.ASCII.GetBytes("hello").CopyTo(data, 0);

        var target = new MemoryStream();
        var writer = BlockStream.OpenWriter(target, 4);
        writer.SetCloseUnderlying(false);
        writer.WriteBlock(header);
        writer.WriteBlock(data);
        writer.Close();
        byte[] tar = target.ToArray();
        Assert.Equal(4 * 512, tar.Length);

        var reader = BlockStream.OpenReader(new MemoryStream(tar), 4);
        var back = new ArchiveEntry(reader.ReadBlock());
        Assert.Equal("docs/readme.txt", back.GetName());
        Assert.Equal(5, back.GetSize());
        Assert.Equal(34, back.GetGid());
        Assert.Equal("ann", back.GetUserName());
        Assert.Equal(modified, back.GetModified());
        Assert.False(back.IsDirectory());
        Assert.Equal(data, reader.ReadBlock());
        Assert.True(reader.IsEmptyBlock(reader.ReadBlock()));

        // The package's tar reader takes the archive as well.
        using (var tarIn = new TarInputStream(new MemoryStream(tar), Encoding.ASCII))
        {
            var read = tarIn.GetNextEntry();
            Assert.Equal("docs/readme.txt", read.Name);
            Assert.Equal(12, read.UserId);
        }
    }

    [Fact]
    public void BlockStreamReadsNoStaleBlockPastTheEndOfItsStream()
    {
        // Three blocks at factor 2: the second buffer holds one block and the end of the stream.
        byte[] tar = new byte[3 * 512];
        for (int index = 0; index < tar.Length; index++)
        {
            tar[index] = (byte)(1 + index / 512);
        }

        var reader = BlockStream.OpenReader(new MemoryStream(tar), 2);
        Assert.Equal(1, reader.ReadBlock()[0]);
        reader.SkipBlock();
        Assert.Equal(3, reader.ReadBlock()[0]);
        Assert.True(reader.IsEmptyBlock(reader.ReadBlock()));
    }

    [Fact]
    public void EntryFromAFolderIsADirectoryAndListsItsChildren()
    {
        string root = Path.Combine(Path.GetTempPath(), "tar-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "sub"));
        File.WriteAllText(Path.Combine(root, "f.txt"), "abc");
        try
        {
            var folder = ArchiveEntry.FromFileSystemPath(root);
            Assert.True(folder.IsDirectory());
            Assert.EndsWith("/", folder.GetName());

            var children = folder.GetChildEntries();
            Assert.Equal(2, children.Length);
            var file = Array.Find(children, c => !c.IsDirectory());
            Assert.Equal(3, file.GetSize());
            Assert.EndsWith("f.txt", file.GetName());
            byte[] block = new byte[512];
            file.WriteEntryHeader(block);
            Assert.Equal((byte)'0', block[156]);
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}

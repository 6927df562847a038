using System;
using System.IO;
using Xunit;

public class FileEntryBuilderTests
{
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

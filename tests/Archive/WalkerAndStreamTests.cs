using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class WalkerAndStreamTests : IDisposable
{
    private readonly string root = Path.Combine(Path.GetTempPath(), "walk-" + Guid.NewGuid().ToString("N"));

    public WalkerAndStreamTests()
    {
        Directory.CreateDirectory(Path.Combine(root, "sub"));
        Directory.CreateDirectory(Path.Combine(root, "skip"));
        foreach (string file in new[] { "a.txt", "b.log", "sub/c.txt", "skip/d.txt" })
        {
            File.WriteAllText(Path.Combine(root, file), file);
        }
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    [Fact]
    public void WalkerReportsMatchingFilesAndVisitedFoldersThroughTheFilters()
    {
        var walker = new DirectoryWalker(@"\.txt$", @"sub$");
        var found = new List<string>();
        var visited = new List<string>();
        walker.FileFound = (sender, e) => found.Add(Path.GetFileName(e.GetMessage()));
        walker.DirectoryVisiting = (sender, e) => visited.Add(Path.GetFileName(e.GetMessage()) + ":" + e.HasMatchingFiles());

        walker.Walk(root, true);

        Assert.Equal(new[] { "a.txt", "c.txt" }, found.OrderBy(n => n));
        Assert.Equal(new[] { Path.GetFileName(root) + ":True", "sub:True" }, visited);
    }

    [Fact]
    public void AHandlerThatClearsTheFlagStopsTheWholeWalk()
    {
        var walker = new DirectoryWalker(@"\.txt$");
        int found = 0;
        walker.FileFound = (sender, e) => { found++; e.SetShouldContinue(false); };

        walker.Walk(root, true);

        Assert.Equal(1, found);
    }

    [Fact]
    public void AFileErrorHandlerThatStopsEndsTheWalk()
    {
        File.WriteAllText(Path.Combine(root, "e.txt"), "e.txt");
        var walker = new DirectoryWalker(@"\.txt$");
        var errors = new List<string>();
        walker.FileFound = (sender, e) => throw new IOException();
        walker.FileError = (sender, e) => { errors.Add(e.GetName()); e.SetShouldContinue(false); };

        walker.Walk(root, true);

        Assert.Single(errors);
    }

    [Fact]
    public void AFolderThatCannotBeListedGoesToTheErrorHandlerOrIsThrown()
    {
        string missing = Path.Combine(root, "missing");
        var walker = new DirectoryWalker(@"\.txt$");
        Assert.Throws<DirectoryNotFoundException>(() => walker.Walk(missing, false));

        var errors = new List<ErrorEventArgs>();
        walker.DirectoryError = (sender, e) => { errors.Add(e); e.SetShouldContinue(false); };
        walker.Walk(missing, true);

        // Stopped by the handler, so the failed listing of subfolders is not reported a second time.
        Assert.Single(errors);
        Assert.Equal(missing, errors[0].GetName());
        Assert.IsType<DirectoryNotFoundException>(errors[0].GetException());
    }

    [Fact]
    public void NotifierResultsFollowWhatTheHandlersLeaveOnTheArgs()
    {
        var notifier = new TransferNotifier();
        Assert.False(notifier.RaiseError("x", new IOException()));
        Assert.True(notifier.RaiseConfirm("x"));
        notifier.ErrorRaised = (sender, e) => { };
        Assert.True(notifier.RaiseError("x", new IOException()));
        notifier.ErrorHandled = (sender, e) => e.SetShouldContinue(false);
        Assert.False(notifier.RaiseErrorHandled("x", new IOException()));
        notifier.FlagRequested = (sender, e) => e.SetShouldContinue(!e.HasMatchingFiles());
        Assert.False(notifier.RaiseFlag("dir", true));
    }

    [Fact]
    public void PathHelperDropsDriveAndShareRoots()
    {
        Assert.Equal(@"dir\f.txt", PathHelper.StripRootPrefix(@"\\server\share\dir\f.txt"));
        Assert.Equal("", PathHelper.StripRootPrefix("//server/share"));
        Assert.Equal("dir/f.txt", PathHelper.StripRootPrefix("C:/dir/f.txt"));
        Assert.Equal("f.txt", PathHelper.StripRootPrefix("C:f.txt"));
        Assert.Equal("/dir/f.txt", PathHelper.StripRootPrefix("/dir/f.txt"));
    }

    [Fact]
    public void ByteStreamSeeksOnlyOverAList()
    {
        var stream = new EnumerableByteStream(new byte[10]);
        Assert.True(stream.CanSeek);
        Assert.Equal(10, stream.Length);
        Assert.Equal(8, stream.Seek(-2, SeekOrigin.End));
        Assert.Equal(9, stream.Seek(1, SeekOrigin.Current));
        Assert.Equal(3, stream.Seek(3, SeekOrigin.Begin));
        Assert.Equal(3, stream.Position);

        var sequence = new EnumerableByteStream(Enumerable.Range(0, 4).Select(i => (byte)i));
        Assert.False(sequence.CanSeek);
        Assert.Throws<NotSupportedException>(() => sequence.Seek(0, SeekOrigin.Begin));
        Assert.Throws<NotSupportedException>(() => sequence.Length);
    }
}

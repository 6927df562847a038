using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class NativeListTests
{
    [Fact]
    public void NativeListRoundTripsValuesInAFixedSize()
    {
        var list = new NativeList<int>(new[] { 1, 2, 3 });
        list[1] = 5;

        Assert.Equal(new[] { 1, 5, 3 }, list);
        Assert.Equal(new[] { 1, 5, 3 }, list.ToArray());
        Assert.Equal(2, list.IndexOf(3));
        Assert.False(list.Remove(9));
        Assert.Throws<NotSupportedException>(() => list.Add(4));

        list.Dispose();
        Assert.Equal(0, list.Count);
        Assert.Equal(IntPtr.Zero, list.GetAddress());

        var empty = new NativeList<long>(2);
        Assert.Equal(new long[] { 0, 0 }, empty.ToArray());
        empty.Dispose();
    }

    [Fact]
    public void NativeStringListHoldsCopiesAndSkipsEmptySlots()
    {
        using (var list = new NativeStringList(new[] { "one", "two" }))
        {
            Assert.Equal(new[] { "one", "two" }, list);
            Assert.Equal(1, list.IndexOf("two"));
        }

        var unset = new NativeStringList(2);
        unset[1] = "x";
        Assert.Null(unset[0]);
        Assert.Equal(1, unset.IndexOf("x"));
        Assert.False(unset.Contains("y"));
        unset.Dispose();
    }

    [Fact]
    public void DynamicRowsAreBuiltFromListAndWholeColumns()
    {
        var rows = new DynamicRowList<string>();
        rows.SetColumnSources(new object[] { Enumerable.Range(0, 20).ToList(), "#" });
        rows.SetColumnIsList(new[] { true, false });
        rows.SetAccessor((target, args) => (string)args[1] + args[0]);
        rows.SetCount(20);

        var tasks = new string[21];
        rows.CopyTo(tasks, 1);
        rows.SetParallelEnabled(true);
        var loop = new string[20];
        rows.CopyTo(loop, 0);

        Assert.Equal("#7", rows[7]);
        Assert.Equal(Enumerable.Range(0, 20).Select(i => "#" + i), tasks.Skip(1));
        Assert.Equal(loop, tasks.Skip(1));
        Assert.Throws<NotSupportedException>(() => ((IList<string>)rows).Insert(0, "x"));
    }

    [Fact]
    public void DynamicRowsAreCopiedInTasksOnlyWhenParallelCopyingIsOn()
    {
        var rows = new DynamicRowList<string>();
        rows.SetColumnSources(new object[] { "#" });
        rows.SetColumnIsList(new[] { false });
        rows.SetAccessor((target, args) => throw new InvalidOperationException());
        rows.SetCount(2);

        // The plain loop lets the accessor's error through; Task.WaitAll wraps it.
        Assert.Throws<InvalidOperationException>(() => rows.CopyTo(new string[2], 0));
        rows.SetParallelEnabled(true);
        Assert.Throws<AggregateException>(() => rows.CopyTo(new string[2], 0));
    }
}

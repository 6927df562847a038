using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

public class InstallerHelpersTests
{
    private static class Sample
    {
        public static void Pair<TFirst, TSecond>() { }
    }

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
    public void ValueHoldersCopyBetweenListsAndHolders()
    {
        ListItemAccessor holder = ListItemAccessor.GetFactory(typeof(int))();
        ListItemAccessor other = ListItemAccessor.GetFactory(typeof(int))();
        var list = new List<int> { 7, 8 };

        holder.CopyToList(list, 1);
        other.__nacfe62835d906ec7f68f555c(holder);
        other.CopyFromList(list, 0);

        Assert.Equal(typeof(int), holder.GetElementType());
        Assert.Equal(new[] { 8, 8 }, list);
        Assert.Throws<InvalidCastException>(() => holder.SetValue("8"));
    }

    [Fact]
    public void TypeAssignabilityIsLenientForInterfacesAndDeepForGenerics()
    {
        Assert.True(typeof(List<int>).IsAssignableTo(typeof(IEnumerable<int>)));
        Assert.True(typeof(string[]).IsAssignableTo(typeof(object[])));
        Assert.True(typeof(IDisposable).IsAssignableTo(typeof(IComparable)));
        Assert.False(typeof(IDisposable).IsAssignableToWithOptions(typeof(IComparable), false));
        Assert.False(typeof(object).IsAssignableTo(typeof(string)));
        Assert.True(typeof(List<string[]>).IsAssignableToDeep(typeof(List<object[]>)));
        Assert.False(typeof(List<object>).IsAssignableToDeep(typeof(List<string>)));
        Assert.Equal(new[] { typeof(int), typeof(string) }, new[] { "int", "System.String" }.ToTypes());
    }

    [Fact]
    public void ElementTypesAndNestingArePeeledLevelByLevel()
    {
        Type innermost;

        Assert.Equal(typeof(int), typeof(List<int>).UnwrapElementType());
        Assert.Equal(typeof(KeyValuePair<int, string>), typeof(Dictionary<int, string>).UnwrapElementType());
        Assert.Equal(typeof(string), typeof(string).UnwrapElementType());
        Assert.Equal(2, typeof(List<int[]>).CountNestingLevels(out innermost));
        Assert.Equal(typeof(int), innermost);
        Assert.Equal(typeof(int), typeof(List<int[]>).UnwrapUntil(typeof(int[][])));
        Assert.True(typeof(HashSet<int>).IsCollection());
        Assert.False(typeof(IEnumerable<int>).IsCollection());
        Assert.Equal(3, new[,] { { 1 }, { 2 }, { 3 } }.GetCount());
    }

    [Fact]
    public void MethodKeysCarryTheArityOrTheTypeArguments()
    {
        MethodInfo pair = typeof(Sample).GetMethod("Pair").MakeGenericMethod(typeof(int), typeof(string));

        Assert.Equal(typeof(Sample).FullName + ".Pair`2", pair.GetMethodKey());
        Assert.Equal(typeof(Sample).FullName + ".Pair<Int32,String>", pair.GetMethodKeyWithGenerics(true));
        Assert.Equal(typeof(Sample).FullName + ".Pair", pair.GetMethodKeyWithArity(false));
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
}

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
    public void ValueHoldersCopyBetweenListsAndHolders()
    {
        ListItemAccessor holder = ListItemAccessor.GetFactory(typeof(int))();
        ListItemAccessor other = ListItemAccessor.GetFactory(typeof(int))();
        var list = new List<int> { 7, 8 };

        holder.ReadFromList(list, 1);
        other.CopyFrom(holder);
        other.WriteToList(list, 0);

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
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class CollectionExtensionsTests
{
    [Fact]
    public void CollectionsConvertToArraysAndOtherCollections()
    {
        Assert.Equal(new[] { 1.5f, float.NaN }, new List<double> { 1.5, double.NaN }.ToFloatArray());
        Assert.Equal(new[] { 2f }, Enumerable.Repeat(2.0, 1).ToFloatArray());
        Assert.Equal(new[] { new[] { 0.5 } }, new[] { new[] { 0.5f } }.ToDoubleJagged());
        Assert.Equal(new[] { 1, 2 }, (int[])new List<int> { 1, 2 }.ConvertCollection(typeof(Array)));
        Assert.IsType<HashSet<int>>(new List<int> { 1 }.ConvertCollection(typeof(HashSet<int>)));
        Assert.IsType<Queue<int>>(new[] { 1 }.ConvertTo(typeof(Queue<int>)));
        Assert.Throws<ArgumentException>(() => new[] { 1 }.ConvertTo(typeof(object)));
    }

    [Fact]
    public void ArraysAreFilledWithOneValueOrAFactory()
    {
        int calls = 0;
        var shared = new object[2];
        shared.Fill(new object());
        var distinct = new object[2];
        distinct.FillWith(() => new object());

        Assert.Same(shared[0], shared[1]);
        Assert.NotSame(distinct[0], distinct[1]);
        Assert.Equal(new[] { 3, 3 }, CollectionExtensions.Repeat(3, 2));
        Assert.Equal(new[] { 1, 2 }, CollectionExtensions.Generate(() => ++calls, 2));
        Assert.Throws<ArgumentOutOfRangeException>(() => CollectionExtensions.Generate(() => 0, -1));
    }

    [Fact]
    public void SequencesMergeAndUnite()
    {
        int[] merged = CollectionExtensions.MergeAndCombine(new[] { 1, 5 }, new[] { 3 }, (a, b) => a * 10 + b, (a, b) => a.CompareTo(b));

        Assert.Equal(new[] { 11, 13, 53 }, merged);
        Assert.Equal(new[] { 1, 2, 3 }, new[] { 1, 2 }.UnionDistinct(new[] { 2, 3 }).OrderBy(x => x));
        Assert.Equal(new[] { 1, 2 }, new[] { 1 }.ConcatNonNull(new[] { 2 }));
    }

    [Fact]
    public void StructuralEqualityComparesNestedCollectionsByContent()
    {
        var left = new List<object> { 1, new List<int> { 2, 3 } };
        var right = new List<object> { 1, new List<int> { 2, 3 } };

        Assert.True(left.StructurallyEqual(right, true, null));
        Assert.False(left.StructurallyEqual(right, false, null));
        Assert.False(left.StructurallyEqual(new List<object> { 1, new List<int> { 2, 4 } }, true, null));
        Assert.False(left.StructurallyEqual(new List<object> { 1 }, true, null));
        Assert.True(new[] { "A" }.StructurallyEqual(new[] { "a" }, false, (a, b) => string.Equals((string)a, (string)b, StringComparison.OrdinalIgnoreCase)));
        Assert.False(new[] { 1, 2 }.EqualsSequence(new[] { 1 }));
    }

    [Fact]
    public void RepeatedElementsIncludingNullsAreNumbered()
    {
        var numbered = new[] { "a", null, "a", null }.SelectOccurrences((s, n) => (s ?? "-") + n);

        Assert.Equal(new[] { "a", null, "a1", "-1" }, numbered);
    }
}

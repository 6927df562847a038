/*
 * Static extension helpers over arrays, sequences and dictionaries: double-to-float and
 * float-to-double array conversion, array filling, sequence equality and text formatting,
 * null-tolerant concatenation and union, a sorted merge that combines the latest value from each
 * of two sources, locked get-or-add on dictionaries, replacement of repeated items, and
 * reflection-based conversion between collection types. The methods share no state except two
 * lazily cached conversion delegates. SelectOccurrences returns a wrapper that does no work until
 * enumerated, and each enumeration keeps its own occurrence counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorvara.Annotations;

internal static class CollectionExtensions
{
    #region Conversion
    /// <summary>
    /// Cached delegates for the LINQ paths, built on first use so later calls reuse one instance
    /// instead of allocating a new method-group delegate each time.
    /// </summary>
    static Func<double, float> _doubleToFloat;
    static Func<float, double> _floatToDouble;

    /// <summary>
    /// Returns null for null input. Values outside the float range become infinity through the
    /// cast, and NaN is mapped to float.NaN explicitly.
    /// </summary>
    public static float[] ToFloatArray(this IEnumerable<double> enumerable)
    {
        if (enumerable == null) return null;

        // Special treatment for ICollection<double>
        if (enumerable is ICollection<double>)
        {
            // ICollection input lets the array be sized from Count and filled in one pass, with no
            // intermediate buffer from ToArray.
            var array = new float[((ICollection<double>) enumerable).Count];
            var i = 0;
            foreach (var a in enumerable)
                array[i++] = double.IsNaN(a) ? float.NaN : (float)a;
            return array;
        }

        // Any other sequence goes through Select and ToArray, converting each element the same way
        // as the ICollection branch.
        return enumerable.Select(_doubleToFloat ?? (_doubleToFloat = _ConvertDouble2Float)).ToArray();
    }

    static float _ConvertDouble2Float(double value)
    {
        return double.IsNaN(value) ? float.NaN : (float) value;
    }

    /// <summary>
    /// Builds a new jagged array row by row; each row is converted on its own, so rows of different
    /// lengths keep their lengths.
    /// </summary>
    public static double[][] ToDoubleJagged(this float[][] a)
    {
        if (a == null) return null;
        var result = new double[a.Length][];
        for (var i = 0; i < a.Length; i++)
            result[i] = a[i].Select(_floatToDouble ?? (_floatToDouble = _ConvertFloat2Double)).ToArray();
        return result;
    }

    static double _ConvertFloat2Double(float value)
    {
        return value;
    }
    #endregion

    #region Array filling

    public static void Fill<T>(this T[] arrayToFill, T arrayFillValue)
    {
        for (int i = 0; i < arrayToFill.Length; i++)
            arrayToFill[i] = arrayFillValue;
    }

    /// <summary>
    /// The factory is called once per slot, in index order, so a factory that returns new objects
    /// gives each slot its own instance.
    /// </summary>
    public static void FillWith<T>(this T[] arrayToFill, Func<T> arrayFillValue)
    {
        for (int i = 0; i < arrayToFill.Length; i++)
            arrayToFill[i] = arrayFillValue();
    }

    /// <summary>
    /// Size zero gives an empty array, and a negative size throws before anything is allocated.
    /// Every slot receives the same value, so a reference-type value is shared by all slots.
    /// </summary>
    public static T[] Repeat<T>(T value, int size)
    {
        if (size < 0) throw new ArgumentOutOfRangeException("size", size, "size cannot be less than zero.");
        var result = new T[size];
        for (int i = 0; i < result.Length; i++)
            result[i] = value;
        return result;
    }

    /// <summary>
    /// Same contract as Repeat, except that the factory is invoked size times, filling indexes from
    /// 0 upward.
    /// </summary>
    public static T[] Generate<T>(Func<T> value, int size)
    {
        if (size < 0) throw new ArgumentOutOfRangeException("size", size, "size cannot be less than zero.");

        var result = new T[size];
        for (int i = 0; i < result.Length; i++)
            result[i] = value();
        return result;
    }

    #endregion

    #region Conversion

    /// <summary>
    /// Uses the is operator, so a null element counts as not of TType, and an empty sequence yields
    /// true.
    /// </summary>
    public static bool AllOfType<T, TType>(this IEnumerable<T> enumerable)
    {
        return enumerable.All(a => a is TType);
    }

    /// <summary>
    /// Each element is cast explicitly; an element that is not a TType makes the cast throw
    /// InvalidCastException and no array is returned.
    /// </summary>
    public static TType[] CastAll<T, TType>(this T[] array) where TType : T
    {
        var newArray = new TType[array.Length];
        for (int i = 0; i < array.Length; i++)
            newArray[i] = (TType)array[i];
        return newArray;
    }
    #endregion

    #region Enumerable

    public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
    {
        if (action == null) throw new ArgumentNullException("action");
        foreach (var a in enumerable)
            action(a);
    }

    /// <summary>
    /// Writes each result back through the indexer, so the list keeps its Count and order; the loop
    /// re-reads Count on every step.
    /// </summary>
    public static void TransformInPlace<T>(this IList<T> list, Func<T, T> action)
    {
        if (list == null) throw new ArgumentNullException("list");
        if (action == null) throw new ArgumentNullException("action");
        for (int i = 0; i < list.Count; i++)
            list[i] = action(list[i]);
    }

    /// <summary>
    /// Delegates to Parallel.ForEach, so items run on several threads in no fixed order and the
    /// action must tolerate concurrent calls.
    /// </summary>
    public static void ParallelForEach<T>(this IEnumerable<T> enumerable, Action<T> method)
    {
        Parallel.ForEach(enumerable, method);
    }

    #endregion

    #region Collection

    /// <summary>
    /// Passing 0 makes ToWrappedString fall back to its default width of 100 characters.
    /// </summary>
    public static string ToDisplayString(this IEnumerable a)
    {
        return a.ToWrappedString(0);
    }

    /// <summary>
    /// Produces "{a,b,c}" with null items written as "null". lineLength counts the characters on
    /// the current line, including commas, and a line break is inserted before an item once the
    /// running total passes maxLineLength.
    /// </summary>
    public static string ToWrappedString(this IEnumerable a, int maxLineLength)
    {
        if (a == null) return "null";
        if (maxLineLength <= 0) maxLineLength = 100; // Default
        int lineLength;
        var sb = new System.Text.StringBuilder("{");
        var isFirst = true;
        lineLength = 0;
        foreach (var item in a)
        {
            var itemText = item == null ? "null" : item.ToString();
            lineLength += itemText.Length;
            if (isFirst)
                isFirst = false;
            else
            {
                sb.Append(',');
                ++lineLength;
                // The comma stays at the end of the previous line. Example with maxLineLength 5
                // and items "12","34","56": after "34" the count is 5, which is not over 5; "56"
                // brings it to 8, so a newline goes in and the count restarts at 2, giving
                // "{12,34," then a newline, then "56}".
                if (lineLength > maxLineLength)
                {
                    sb.Append(Environment.NewLine);
                    lineLength = itemText.Length;
                }
            }
            sb.Append(itemText);
        }
        sb.Append('}');
        return sb.ToString();
    }
    #endregion

    #region EnumerableEquality

    /// <summary>
    /// Compares items pairwise with object.Equals. Two nulls are equal, and one null with one
    /// non-null is unequal.
    /// </summary>
    public static bool EqualsSequence(this IEnumerable a, IEnumerable b)
    {
        if (a == null && b == null) { return true; }
        if ((a != null && b == null) || (b != null && a == null)) { return false; }

        var it1 = a.GetEnumerator();
        var it2 = b.GetEnumerator();
        bool hasA, hasB;
        // The non-short-circuit & advances both enumerators on every step, so the final hasA and
        // hasB show whether either sequence still had items left.
        while ((hasA = it1.MoveNext()) & (hasB = it2.MoveNext()))
        {
            if (!object.Equals(it1.Current, it2.Current))
            {
                return false;
            }
        }

        // Example: {1,2} against {1}: the second step gives hasA true and hasB false, the loop
        // stops, and the result is false because the lengths differ.
        return hasA == hasB;
    }

    #endregion

    #region Concat, union & stuff

    /// <summary>
    /// Appended version of <see cref="Enumerable.Concat{TSource}(System.Collections.Generic.IEnumerable{TSource},System.Collections.Generic.IEnumerable{TSource})"/>;
    /// 
    /// "Concatenates two sequences.";
    /// 
    /// If <paramref name="first"/> or <paramref name="second"/> is null, then the other is returned, as-is.
    /// If both of them are <c>null</c>, then null is returned.
    /// If both of them are there, then the result of <see cref="Enumerable.Concat{TSource}(System.Collections.Generic.IEnumerable{TSource},System.Collections.Generic.IEnumerable{TSource})"/> is returned.
    /// </summary>
    /// <param name="first">"The first sequence to concatenate."</param>
    /// <param name="second">"The sequence to concatenate to the first sequence."</param>
    /// <returns>The result of <see cref="Enumerable.Concat{TSource}(System.Collections.Generic.IEnumerable{TSource},System.Collections.Generic.IEnumerable{TSource})"/> as described.</returns>
    /// <typeparam name="T">Type of the objects inside the enumerable.</typeparam>
    public static IEnumerable<T> ConcatNonNull<T>(this IEnumerable<T> first, IEnumerable<T> second)
    {
        // Both inputs non-null gives the lazy Enumerable.Concat, so the two sources are only read
        // when the result is enumerated.
        IEnumerable<T> s = first ?? second;
        if (first != null && second != null) s = first.Concat(second);
        return s;
    }

    /// <summary>
    /// Set union of two sequences.
    /// 
    /// If <paramref name="first"/> or <paramref name="second"/> is null, then the other is returned, as-is.
    /// If both of them are <c>null</c>, then null is returned.
    /// If both of them are there, then a <see cref="HashSet{T}"/> holding the distinct items of both is returned.
    /// </summary>
    /// <param name="first">The first sequence.</param>
    /// <param name="second">The second sequence.</param>
    /// <returns>The union as described.</returns>
    /// <typeparam name="T">Type of the objects inside the enumerable.</typeparam>
    public static IEnumerable<T> UnionDistinct<T>(this IEnumerable<T> first, IEnumerable<T> second)
    {
        IEnumerable<T> s = first ?? second;
        if (first != null && second != null)
        {
            // The set uses the default equality comparer for T, and its iteration order is not
            // tied to the order of the inputs.
            var set = new HashSet<T>(first);
            set.UnionWith(second);
            s = set;
        }
        return s;
    }

    #endregion

    #region Special combine

    /// <summary>
    /// Merges two sequences in sorted order and replaces each item with the combination of the latest values
    /// seen from each source; neighbours that compare equal are collapsed.
    /// </summary>
    public static T[] MergeAndCombine<T>(IEnumerable<T> sourceA, IEnumerable<T> sourceB, Func<T, T, T> combineFunc, Comparison<T> comparer)
    {
        // Each item is tagged 0 for sourceA or 1 for sourceB, then all items are sorted together
        // with the caller's comparison. List.Sort is unstable, so items that compare equal may end
        // up in any relative order.
        var tupleList = new List<Tuple<int, T>>();
        tupleList.AddRange(sourceA.Select(a => new Tuple<int, T>(0, a)));
        tupleList.AddRange(sourceB.Select(a => new Tuple<int, T>(1, a)));
        tupleList.Sort((a, b) => comparer(a.Item2, b.Item2));

        // Both "latest" values start at the smallest sorted item, so a source that has not
        // appeared yet contributes that item. At least one source must be non-empty, because
        // First() throws on an empty list.
        var lastA = tupleList.First().Item2;
        var lastB = tupleList.First().Item2;
        for (int i = 0; i < tupleList.Count; i++)
        {
            var tuple = tupleList[i];
            if (tuple.Item1 == 0)
                lastA = tuple.Item2;
            else if (tuple.Item1 == 1)
                lastB = tuple.Item2;

            // Example with sourceA {1,3}, sourceB {2} and an adding combineFunc: sorted
            // (A,1),(B,2),(A,3) gives combine(1,1)=2, combine(1,2)=3, combine(3,2)=5, so the
            // result is [2,3,5].
            tupleList[i] = new Tuple<int, T>(tuple.Item1, combineFunc(lastA, lastB));
        }

        // Remove equal neighbours
        for (int i = tupleList.Count - 1; i >= 0; --i)
            if (i < tupleList.Count - 1 && comparer(tupleList[i].Item2, tupleList[i + 1].Item2) == 0)
                tupleList.RemoveAt(i);

        // Removal runs from the end, so deleting index i never shifts the indexes still to be
        // checked. Within a run of combined values that compare equal, only the last is kept.
        return tupleList.Select(x => x.Item2).ToArray();
    }

    #endregion

    #region .ReadAndSet<,> extension for any dictionary

    /// <summary>
    /// A thread-safety extension over <see cref="IDictionary{TKey,TValue}"/>;
    /// returns the item at the specified location or sets it to whatever is provided.
    /// </summary>
    public static TValue GetOrAddValue<TKey, TValue>(this Dictionary<TKey, TValue> hash, TKey key, TValue value)
    {
        TValue result;
        // Locks on the dictionary instance itself, so this only serialises callers that lock the
        // same object. An existing entry wins, and the supplied value is ignored when the key is
        // present.
        lock (hash)
        {
            if (!hash.TryGetValue(key, out result))
                hash.Add(key, result = value);
        }
        return result;
    }

    /// <summary>
    /// A thread-safety extension over <see cref="IDictionary{TKey,TValue}"/>;
    /// returns the item at the specified location or sets it to whatever is provided.
    /// </summary>
    public static TValue GetOrAddComputed<TKey, TValue>(this Dictionary<TKey, TValue> hash, TKey key, Func<TKey, TValue> value)
    {
        TValue result;
        lock (hash)
        {
            // The factory runs inside the lock and only for a missing key. If the factory throws,
            // nothing is added and the exception propagates.
            if (!hash.TryGetValue(key, out result))
                hash.Add(key, result = value(key));
        }
        return result;
    }
    #endregion

    /// <summary>
    /// Nothing is read until the result is enumerated, and each GetEnumerator starts fresh counts.
    /// Example: "a","b","a","a" yields "a","b",replaceRepeat("a",1),replaceRepeat("a",2).
    /// </summary>
    public static IEnumerable<T> SelectOccurrences<T>([NotNull]this IEnumerable<T> enumerable, [NotNull] Func<T, int, T> replaceRepeat)
    {
        if (enumerable == null)
            throw new ArgumentNullException("enumerable");

        return new OccurrenceEnumerable<T>(enumerable, replaceRepeat);
    }

    private sealed class OccurrenceEnumerable<T> : IEnumerable<T>
    {
        private readonly IEnumerable<T> _enumerable;
        private readonly Func<T, int, T> _replaceRepeat;

        public OccurrenceEnumerable(IEnumerable<T> enumerable, Func<T, int, T> replaceRepeat)
        {
            _enumerable = enumerable;
            _replaceRepeat = replaceRepeat;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new OccurrenceEnumerator(_replaceRepeat, _enumerable.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal sealed class OccurrenceEnumerator : IEnumerator<T>
        {
            private readonly Func<T, int, T> _replaceRepeat;
            private readonly IEnumerator<T> _it;
            private T _itCurrent;
            /// <summary>
            /// Counts are keyed by the original item, not by the replaced one. The first occurrence
            /// is stored as 0, so the n-th repeat passes n to replaceRepeat.
            /// </summary>
            private Dictionary<T, int> _countMap = new Dictionary<T, int>();
            /// <summary>
            /// Starts at -1 so that the first null becomes 0 and passes through unchanged, matching
            /// the first-occurrence rule for non-null items.
            /// </summary>
            private int _nullCount = -1;

            public OccurrenceEnumerator(Func<T, int, T> replaceRepeat, IEnumerator<T> it)
            {
                _replaceRepeat = replaceRepeat;
                _it = it;
            }

            public T Current => _itCurrent;

            private void SetCurrent(T value)
            {
                _itCurrent = value;
            }

            public void Dispose()
            {
                _it.Dispose();
                _countMap = null;
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                if (!_it.MoveNext())
                    return false;

                SetCurrent(_it.Current);

                // A null element cannot be a dictionary key, so nulls are counted on their own.
                if (Current == null)
                {
                    if (++_nullCount > 0)
                        SetCurrent(_replaceRepeat(Current, _nullCount));
                    return true;
                }

                int count;
                // The dictionary uses the default comparer for T, so "same item" means equal under
                // T's Equals and GetHashCode.
                if (_countMap.TryGetValue(Current, out count))
                {
                    var newCount = count + 1;
                    _countMap[Current] = newCount;
                    SetCurrent(_replaceRepeat(Current, newCount));
                }
                else
                    _countMap.Add(Current, 0);

                return true;
            }

            public void Reset()
            {
                // Rewinds the source and forgets all counts, so numbering restarts from the first
                // occurrence.
                _it.Reset();
                _countMap.Clear();
                _nullCount = -1;
            }
        }
    }
    /// <summary>
    /// If both are collections, check count &amp; unguarded-enumerate.
    /// Otherwise, enumerate at run-time.
    /// Advantage over default ICollection &lt;T&gt; behavior is; if Count mismatch happens.
    /// </summary>
    public static bool StructurallyEqual(this IEnumerable enumerable, IEnumerable obj, bool equalsCollectionRecursively, Func<object, object, bool> customEquals)
    {
        // Also covers both arguments being null.
        if (ReferenceEquals(enumerable, obj)) return true;
        // Two collections with different Count are rejected before any enumeration.
        if (enumerable is ICollection && obj is ICollection)
            if (((ICollection) enumerable).Count != ((ICollection) obj).Count)
                return false;

        if (enumerable != null && obj != null)
        {
            var it = enumerable.GetEnumerator();
            var it2 = obj.GetEnumerator();
            var hasFirst = it.MoveNext();
            var hasSecond = it2.MoveNext();
            while (hasFirst && hasSecond)
            {
                // Nested collections are compared recursively instead of by the element check below.
                if (equalsCollectionRecursively && it.Current is ICollection && it2.Current is ICollection)
                {
                    // Nested collections are compared with customEquals set to null, so the custom
                    // check applies only at the top level. Only ICollection values recurse, so
                    // other nested sequences go through the element check.
                    if (!StructurallyEqual((ICollection) it.Current, (ICollection) it2.Current, true, null))
                        return false;
                }
                else if (customEquals != null && !customEquals(it.Current, it2.Current) ||
                    customEquals == null && !Equals(it.Current, it2.Current))
                    return false;

                hasFirst = it.MoveNext();
                hasSecond = it2.MoveNext();
            }
            // A sequence that ends before the other is unequal, which covers non-collection inputs
            // skipped by the Count shortcut.
            if (hasFirst != hasSecond) return false;
            return true;
        }
        return enumerable == null && obj == null;
    }

    /// <summary>
    /// Tries to cast the first argument to the second argument.
    /// </summary>
    public static IEnumerable<T> ConvertTo<T>(this IEnumerable<T> enumerable, Type enumerableType)
    {
        // An exact type match returns the same instance. List, HashSet and array targets are built
        // directly, and any other target needs a public constructor taking IEnumerable<T>.
        if (enumerable.GetType() == enumerableType) return enumerable;
        if (enumerableType == typeof (List<T>)) return new List<T>(enumerable);
        if (enumerableType == typeof (HashSet<T>)) return new HashSet<T>(enumerable);
        if (enumerableType == typeof (T[])) return enumerable.ToArray();

        // Example: a Queue<T> target is found through its IEnumerable<T> constructor. A target
        // type without such a constructor ends in ArgumentException.
        var constructor = enumerableType.GetConstructor(new[] {typeof (IEnumerable<T>)});
        if (constructor != null)
            return (IEnumerable<T>) constructor.Invoke(new object[] {enumerable});
        throw new ArgumentException(
            "'Enumerable' type does not contain a valid constructor for the provided enumerable type: " +
            enumerableType + ", was: " + enumerable.GetType());
    }

    /// <summary>
    /// Both the source and the target must be an array or a generic type, and the target may also
    /// be Array itself. Any other pairing reaches the bare ArgumentException at the end.
    /// </summary>
    public static object ConvertCollection(this IEnumerable enumerable, Type enumerableType)
    {
        var fromType = enumerable.GetType();
        if (fromType == enumerableType)
            return enumerable;

        if ((fromType.IsArray || fromType.IsGenericType) &&
            (enumerableType.IsArray || enumerableType == typeof (Array) || enumerableType.IsGenericType))
        {
            if (enumerableType.IsArray || enumerableType == typeof (Array))
            {
                var elementType = enumerableType == typeof (Array) ? TypeHelpers.UnwrapElementType(fromType) : enumerableType.GetElementType();

                // Copy data, return as new array
                var count = -1;
                // Counting a non-collection walks it once here and again in the copy below, so
                // such a source is enumerated twice.
                if (enumerable is ICollection)
                    count = ((ICollection) enumerable).Count;
                else
                {
                    count = 0;
                    var it = enumerable.GetEnumerator();
                    while (it.MoveNext()) ++count;
                }

                var array = Array.CreateInstance(elementType, count);

                if (enumerable is ICollection)
                    ((ICollection)enumerable).CopyTo(array, 0);
                else
                {
                    var i = 0;
                    foreach (var c in enumerable)
                        array.SetValue(c, i++);
                }
                return array;
            }
            else
            {
                // Only the first generic argument is used, so the target needs a constructor that
                // takes IEnumerable of that argument, such as List<int>(IEnumerable<int>).
                var requiredSubType = enumerableType.GetGenericArguments()[0];
                var requiredGenericType = typeof (IEnumerable<>).MakeGenericType(requiredSubType);
                var constructor = enumerableType.GetConstructor(new[] { requiredGenericType });
                if (constructor != null)
                    return constructor.Invoke(new object[] {enumerable});
                throw new ArgumentException(
                    "'Enumerable' type does not contain a valid constructor for the provided enumerable type: " +
                    enumerableType + ", was: " + fromType);
            }
        }
        throw new ArgumentException();            
    }
}

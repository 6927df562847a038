using System;    
using System.Collections;   
using System.Collections.Concurrent;    
using System.Collections.Generic; 
using System.IO;    
using System.Linq; 
using System.Reflection;  
using System.Runtime.CompilerServices;  
using System.Runtime.InteropServices; 
using Dorvara.Annotations;
 
/// <summary>
/// The caches are shared across threads. GetOrAdd keeps whichever equal result was stored first.
/// </summary>
static class TypeHelpers { 
  private static readonly ConcurrentDictionary<Type, bool> collectionCache = new ConcurrentDictionary<Type, bool>();
 
  private static readonly ConcurrentDictionary<Type, bool> enumerableCache = new ConcurrentDictionary<Type, bool>();
 
  private static readonly ConcurrentDictionary<Type, Type> elementTypeCache = new ConcurrentDictionary<Type, Type>();
 
  public static Type GetEnumerableTypeParameter() { 
    return typeof (IEnumerable<>).GetGenericArguments()[0];
  } 
 
  public static bool AreBothInterfaces(Type first, Type second) { 
    return TypeHelper.cfo(first) && TypeHelper.cfo(second);
  } 
 
  public static bool IsAssignableTo(this Type source, Type target) { 
    return source.IsAssignableToWithOptions(target, true);
  } 
 
  public static bool IsAssignableToWithOptions(this Type source, Type target, bool lenient) { 
    if (source == null) {
      throw new ArgumentNullException(StringTable.GetString(-426034786));
    }
    
    if (target == null) {
      throw new ArgumentNullException(StringTable.GetString(-426034795));
    }
    
    // Array element types are compared recursively, always in lenient mode.
    if (source.IsArray && target.IsArray) {
      return IsAssignableTo(source.GetElementType(), target.GetElementType());
    }
    
    // The equality check is needed because IsSubclassOf is false when the two types are equal.
    if (source == target) {
      return true;
    }
    
    if (target.IsInterface ? target.IsAssignableFrom(source) : source.IsSubclassOf(target)) {
      return true;
    }
    
    return lenient && AreBothInterfaces(source, target);
  } 
 
  public static bool IsAssignableToDeep(this Type source, Type target) { 
    if (source.IsAssignableTo(target)) {
      return true;
    }
    
    if (source.IsArray) {
      if (target.IsArray) {
        return IsAssignableToDeep(source.GetElementType(), target.GetElementType());
      }
      
      // Array sources can match three generic targets named in the string table, using their first
      // type argument.
      if (target.Name == StringTable.GetString(-426034808) || target.Name == StringTable.GetString(-426034828) || target.Name == StringTable.GetString(-426034848)) {
        return IsAssignableToDeep(source.GetElementType(), target.GetGenericArguments()[0]);
      }
    } else if (source.IsGenericType && target.IsGenericType && IsAssignableTo(source.GetGenericTypeDefinition(), target.GetGenericTypeDefinition())) {
      // The generic definitions already match; each type argument pair must also match deeply.
      // Differing argument counts give false.
      Type[] sourceArguments = source.GetGenericArguments();

      Type[] targetArguments = target.GetGenericArguments();
      
      if (sourceArguments.Length == targetArguments.Length) {
        int index = 0;
        
        for (; index < sourceArguments.Length; index++) { 
          if (!IsAssignableToDeep(sourceArguments[index], targetArguments[index])) {
            return false;
          }
        } 
 
        return true;
      }
    }
    
    return false;
  } 
 
  public static bool IsParamArray(this ParameterInfo parameter) { 
    return Attribute.IsDefined(parameter, typeof (ParamArrayAttribute));
  } 
 
  /// <summary>
  /// True for T, and for T[] or List&lt;T&gt; at any depth.
  /// </summary>
  public static bool IsGenericParameterLike(this Type type) { 
    if (type.IsGenericParameter) {
      return true;
    }
    
    if (IsCollection(type)) {
      return IsGenericParameterLike(UnwrapElementType(type));
    }
    
    return false;
  } 
 
  public static Type[] ToTypes(this string[] names) { 
    return ToTypesWithMode(names, true);
  } 
 
  public static Type[] ToTypesWithMode(this string[] names, bool convertNames) { 
    Type[] types = new Type[names.Length];
    
    int index = 0;
    
    for (; index < types.Length; index++) { 
      types[index] = TypeHelper.cfc(convertNames ? TypeHelper.cfi(names[index]) : names[index]);
    } 
 
    return types;
  } 
 
  public static string GetMethodKey(this MethodInfo method) { 
    return GetMethodKeyWithArity(method, true);
  } 
 
  public static string GetMethodKeyWithArity(this MethodInfo method, bool includeArity) { 
    if (method.DeclaringType == null) {
      throw new ArgumentNullException(StringTable.GetString(-426034862));
    }
    
    string key = (method.DeclaringType.FullName + '.') + method.Name;
    
    Type[] arguments = method.GetGenericArguments();
    
    if (includeArity && arguments.Length > 0) {
      // Appends the arity marker, e.g. "`2" for two type arguments.
      key = key + '`' + arguments.Length;
    }
    
    return key;
  } 
 
  public static string GetMethodKeyWithGenerics(this MethodInfo method, bool includeGenerics) { 
    if (method.DeclaringType == null) {
      throw new ArgumentNullException(StringTable.GetString(-426034871));
    }
    
    string key = (method.DeclaringType.FullName + '.') + method.Name;
    
    Type[] arguments = method.GetGenericArguments();
    
    if (includeGenerics && arguments.Length > 0) {
      // Short type names are joined without spaces, e.g. "Ns.C.M<Int32,String>". The length check
      // keeps Aggregate from seeing an empty sequence.
      key = key + "<" + Enumerable.Aggregate<string>(Enumerable.Select<Type, string>(arguments, GetTypeName), JoinWithComma) + ">";
    }
    
    return key;
  } 
 
  public static bool IsCollection(this Type type) { 
    if (type == null || type == typeof (string)) {
      return false;
    }
    
    bool result;
    
    if (collectionCache.TryGetValue(type, out result)) {
      return result;
    }
    
    // ICollection<T> itself is checked directly because GetInterfaces does not list the type
    // itself. Non-generic ICollection does not count.
    if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof (ICollection<>)) {
      result = true;
    } else {
      result = Enumerable.Any(type.GetInterfaces(), IsGenericCollectionInterface);
    }
    
    return collectionCache.GetOrAdd(type, result);
  } 
 
  /// <summary>
  /// One element level is peeled from type for each level limit has. For example, List&lt;int[]&gt;
  /// against int[][] gives int.
  /// </summary>
  public static Type UnwrapUntil(this Type type, Type limit) { 
    Type limitElement = limit.UnwrapElementType();
    
    if (limitElement == limit) {
      return type;
    }

    Type element = type.UnwrapElementType();
    
    if (element == type) {
      return type;
    }
    
    return UnwrapUntil(element, limitElement);
  } 
 
  public static int GetCount(this object value) { 
    Array array = value as Array;
    
    if (array != null) {
      // For multi-dimensional arrays this counts the first dimension only.
      return array.GetLength(0);
    }
    
    ICollection collection = value as ICollection;
    
    if (collection != null) {
      return collection.Count;
    }
    
    // A null value throws NullReferenceException here. A value that is no array or collection
    // throws ArgumentException.
    Type collectionInterface = Enumerable.FirstOrDefault(value.GetType().GetInterfaces(), IsGenericCollectionType);
    
    if (collectionInterface == null) {
      throw new ArgumentException();
    }
    
    return (int)collectionInterface.GetProperty(StringTable.GetString(-426034884)).GetValue(value, null);
  } 
 
  /// <summary>
  /// For example, List&lt;int[]&gt; gives 2 with innermost int; a non-collection gives 0 and
  /// itself.
  /// </summary>
  public static int CountNestingLevels(this Type type, out Type innermost) { 
    Type element = type.UnwrapElementType();
    
    if (type != element) {
      return element.CountNestingLevels(out innermost) + 1;
    }
    
    innermost = element;
    
    return 0;
  } 
 
  public static int GetNestingDepth(this Type type) { 
    Type innermost;
    
    return type.CountNestingLevels(out innermost);
  } 
 
  public static bool IsEnumerable(this Type type) { 
    if (type == null || type == typeof (string)) {
      return false;
    }
    
    return enumerableCache.GetOrAdd(type, IsNonGenericEnumerable);
  } 
 
  private static Type GetSingleTypeArgument([NotNull] Type type) { 
    if (type == null) {
      throw new ArgumentNullException(StringTable.GetString(-426034896));
    }
    
    if (!type.IsGenericType || !type.IsEnumerable()) {
      return null;
    }
    
    Type[] arguments = type.GetGenericArguments();
    
    if (arguments.Length != 1) {
      return null;
    }
    
    return arguments[0];
  } 
 
  /// <summary>
  /// A type with no element type maps to itself. Callers detect the innermost level by comparing
  /// the result with the input.
  /// </summary>
  public static Type UnwrapElementType(this Type type) { 
    // String is kept whole even though it enumerates chars.
    if (type == typeof (string)) {
      return type;
    }
    
    if (type.IsArray) {
      return type.GetElementType();
    }

    Type element;
    
    if (elementTypeCache.TryGetValue(type, out element)) {
      return element;
    }
    
    // The type's own single generic argument is preferred over its interfaces.
    element = GetSingleTypeArgument(type);
    
    if (element == null) {
      element = type;

      Type[] interfaces = type.GetInterfaces();
      
      int index = 0;
      
      // The first single-argument enumerable interface wins. GetInterfaces has no defined order,
      // so a type enumerating two element types may get either one.
      for (; index < interfaces.Length; index++) { 
        Type argument = GetSingleTypeArgument(interfaces[index]);
        
        if (argument != null) {
          element = argument;
          break;
        }
      } 
    }
    
    return elementTypeCache.GetOrAdd(type, element);
  } 
 
  private static string GetTypeName(Type type) { 
    return type.Name;
  } 
 
  private static string JoinWithComma(string left, string right) { 
    return left + ',' + right;
  } 
 
  private static bool IsGenericCollectionInterface(Type type) { 
    if (!type.IsGenericType) {
      return false;
    }
    
    return type.GetGenericTypeDefinition() == typeof (ICollection<>);
  } 
 
  private static bool IsGenericCollectionType(Type type) { 
    if (!type.IsGenericType) {
      return false;
    }
    
    return type.GetGenericTypeDefinition() == typeof (ICollection<>);
  } 
 
  private static bool IsNonGenericEnumerable(Type type) { 
    return typeof (IEnumerable).IsAssignableFrom(type);
  } 
} 
 
/// <summary>
/// A 32768-byte ring of decompressed output. end is the next write position, and filled counts
/// bytes written but not yet read. The oldest unread byte sits at (end - filled) &amp; 32767.
/// </summary>
sealed class SlidingWindow { 
  private int end = 0;
 
  private int filled = 0;
 
  private byte[] buffer = new byte[32768];
 
  public void WriteByte(int value) { 
    // The check sees the count before it is incremented, so the byte that would make 32769 is
    // refused.
    if (filled++ == 32768) {
      throw new InvalidOperationException(StringTable.GetString(-426030886));
    }
    
    buffer[end++] = (byte)value;
    
    end &= 32767;
  } 
 
  /// <summary>
  /// Byte-by-byte copy for runs that cross the buffer end. Both indexes wrap independently after
  /// each byte.
  /// </summary>
  private void SlowRepeat(int repeatStart, int length, int distance) { 
    while (length-- > 0) { 
      buffer[end++] = buffer[repeatStart++];
      
      end &= 32767;
      
      repeatStart &= 32767;
    } 
  } 
 
  public void CopyMatch(int length, int distance) { 
    filled += length;
    
    if (filled > 32768) {
      throw new InvalidOperationException(StringTable.GetString(-426030886));
    }
    
    // Operator precedence makes this (end - distance) & 32767, so the source start wraps into the
    // ring. For example, end 10 and distance 20 give 32758.
    int repeatStart = end - distance & 32767;
    
    int border = 32768 - length;
    
    // If neither the source nor the destination run reaches the buffer end, no index needs
    // masking. Otherwise SlowRepeat masks both indexes on every byte.
    if (repeatStart <= border && end < border) {
      // The ranges overlap when length exceeds distance. Array.Copy would then copy the old bytes,
      // but a byte-wise copy repeats the pattern being written: distance 1 with length 5 writes
      // the last byte five times.
      if (length <= distance) {
        System.Array.Copy(buffer, repeatStart, buffer, end, length);
        
        end += length;
      } else {
        while (length-- > 0) { 
          buffer[end++] = buffer[repeatStart++];
        } 
      }
    } else {
      SlowRepeat(repeatStart, length, distance);
    }
  } 
 
  public int FillFromInput(ByteSource input, int length) { 
    // The request is capped by the free space and by what input.bgh() reports.
    length = Math.Min(Math.Min(length, 32768 - filled), input.bgh());
    
    int tailLength = 32768 - end;
    
    int copied;
    
    // A write past the buffer end is split. For example, end 32000 and length 1000 copy 768 bytes
    // to the tail, then 232 bytes at 0. The second part is read only if the tail was filled
    // completely.
    if (length > tailLength) {
      copied = input.bgk(buffer, end, tailLength);
      
      if (copied == tailLength) {
        copied += input.bgk(buffer, 0, length - tailLength);
      }
    } else {
      copied = input.bgk(buffer, end, length);
    }
    
    end = (end + copied) & 32767;
    
    filled += copied;
    
    return copied;
  } 
 
  public void LoadDictionary(byte[] dictionary, int offset, int length) { 
    if (dictionary == null) {
      throw new ArgumentNullException(StringTable.GetString(-426030904));
    }
    
    // A preset dictionary is only allowed before any output exists.
    if (filled > 0) {
      throw new InvalidOperationException();
    }
    
    // Only the last 32768 bytes are kept. A 40000-byte dictionary moves offset forward by 7232.
    if (length > 32768) {
      offset += length - 32768;
      
      length = 32768;
    }
    
    System.Array.Copy(dictionary, offset, buffer, 0, length);
    
    // filled stays 0. The dictionary serves only as match history and is never returned by
    // ReadOutput. A full 32768-byte dictionary wraps end to 0.
    end = length & 32767;
  } 
 
  public int GetFreeSpace() { 
    return 32768 - filled;
  } 
 
  public int GetAvailableBytes() { 
    return filled;
  } 
 
  public int ReadOutput(byte[] output, int offset, int length) { 
    int copyEnd = end;
    
    if (length > filled) {
      length = filled;
    } else {
      // copyEnd is the position just after the last byte to hand out, counted from the oldest
      // unread byte.
      copyEnd = (end - filled + length) & 32767;
    }
    
    int copied = length;

    // A positive value means the span wraps. For example, copyEnd 100 with length 300 copies 200
    // bytes from 32568 first, then 100 bytes from 0.
    int tailLength = length - copyEnd;
    
    if (tailLength > 0) {
      System.Array.Copy(buffer, (32768 - tailLength), output, offset, tailLength);
      
      offset += tailLength;
      
      length = copyEnd;
    }
    
    System.Array.Copy(buffer, (copyEnd - length), output, offset, length);
    
    filled -= copied;
    
    if (filled < 0) {
      throw new InvalidOperationException();
    }
    
    return copied;
  } 
 
  /// <summary>
  /// Only the counters are cleared; old bytes stay in the buffer.
  /// </summary>
  public void Reset() { 
    end = (filled = 0);
  } 
} 
 
/// <summary>
/// Holds count pointers to separately allocated ANSI strings. Copies of this struct share the same
/// memory, so only one copy may be disposed, and only once.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
struct NativeStringArray : IDisposable { 
  private NativeBuffer buffer;
 
  private int count;
 
  public int GetCount() { 
    return this.count;
  } 
 
  /// <summary>
  /// The pointers are read out of the buffer before the buffer itself is released.
  /// </summary>
  public void Dispose() { 
    NativeBuffer2<IntPtr> pointers = new NativeBuffer2<IntPtr>(this.buffer.GetHandle(), this.count);

    int index = 0;
    
    for (; index < pointers.Count; index++) { 
      Marshal.FreeCoTaskMem(pointers[index]);
    } 
 
    this.buffer.Dispose();
  } 
 
  /// <summary>
  /// The strings are copied into managed memory and stay valid after Dispose.
  /// </summary>
  public string[] ToStringArray() { 
    NativeBuffer2<IntPtr> pointers = new NativeBuffer2<IntPtr>(this.buffer.GetHandle(), this.count);

    string[] result = new string[pointers.Count];
    
    int index = 0;
    
    for (; index < result.Length; index++) { 
      result[index] = Marshal.PtrToStringAnsi(pointers[index]);
    } 
 
    return result;
  } 
} 
 
sealed partial class FileEntryBuilder : EntryBase { 
  /// <summary>
  /// The default time is captured when the builder is created, not when entries are made.
  /// </summary>
  private DateTime defaultTime = DateTime.Now;
 
  private ITextCodec resolver;
 
  private FileEntryBuilder.TimeSource timeSource;
 
  private bool isLocked;
 
  /// <summary>
  /// -1 keeps every file attribute bit.
  /// </summary>
  private int attributeMask = -1;
 
  private int extraAttributes;
 
  public FileEntryBuilder() { 
    this.resolver = new DefaultNameResolver();
  } 
 
  public FileEntryBuilder(FileEntryBuilder.TimeSource timeSource) { 
    this.timeSource = timeSource;
    
    this.resolver = new DefaultNameResolver();
  } 
 
  public FileEntryBuilder(DateTime time) { 
    this.timeSource = TimeSource.Fixed;
    
    this.SetDefaultTime(time);
    
    this.resolver = new DefaultNameResolver();
  } 
 
  public ITextCodec Resolver { 
    get { 
      return resolver;
    } 
    set { 
      if (value == null) {
        resolver = new DefaultNameResolver();
      } else {
        resolver = value;
      }
    } 
  } 
 
  public FileEntryBuilder.TimeSource GetTimeSource() { 
    return this.timeSource;
  } 
 
  public void SetTimeSource(FileEntryBuilder.TimeSource value) { 
    this.timeSource = value;
  } 
 
  public DateTime GetDefaultTime() { 
    return this.defaultTime;
  } 
 
  public void SetDefaultTime(DateTime value) { 
    // Times before 1970 are rejected.
    if (value.Year < 1970) {
      throw new ArgumentException(StringTable.GetString(-426031846), StringTable.GetString(-426031879));
    }
    
    defaultTime = value;
  } 
 
  public int GetAttributeMask() { 
    return this.attributeMask;
  } 
 
  public void SetAttributeMask(int value) { 
    this.attributeMask = value;
  } 
 
  public int GetExtraAttributes() { 
    return this.extraAttributes;
  } 
 
  public void SetExtraAttributes(int value) { 
    this.extraAttributes = value;
  } 
 
  public bool GetIsLocked() { 
    return this.isLocked;
  } 
 
  public void SetIsLocked(bool value) { 
    this.isLocked = value;
  } 
 
  public FileRecord CreateFile(string fileName) { 
    return this.CreateFileEntry(fileName, true);
  } 
 
  public FileRecord CreateFileEntry(string fileName, bool useFileSystem) { 
    // The entry takes the encoded name, while the disk lookup uses the name as given.
    FileRecord entry = new FileRecord(this.resolver.Encode(fileName));
    
    entry.ars(this.isLocked);
    
    int attributes = 0;

    // Without a disk file, attributes are written only when extra bits are set.
    bool setAttributes = this.extraAttributes != 0;

    FileInfo info = null;
    
    if (useFileSystem) {
      info = new FileInfo(fileName);
    }
    
    if (info != null && info.Exists) {
      switch (this.timeSource) { 
        case FileEntryBuilder.TimeSource.CreationTime: 
          entry.asr(info.CreationTime);
          break;
        case FileEntryBuilder.TimeSource.CreationTimeUtc: 
          entry.asr(info.CreationTimeUtc);
          break;
        case FileEntryBuilder.TimeSource.LastAccessTime: 
          entry.asr(info.LastAccessTime);
          break;
        case FileEntryBuilder.TimeSource.LastAccessTimeUtc: 
          entry.asr(info.LastAccessTimeUtc);
          break;
        case FileEntryBuilder.TimeSource.LastWriteTime: 
          entry.asr(info.LastWriteTime);
          break;
        case FileEntryBuilder.TimeSource.LastWriteTimeUtc: 
          entry.asr(info.LastWriteTimeUtc);
          break;
        case FileEntryBuilder.TimeSource.Fixed: 
          entry.asr(this.defaultTime);
          break;
        // Only an undefined TimeSource value reaches this. For a missing file it leaves the time
        // unset instead of throwing.
        default: 
          throw new ArchiveException(StringTable.GetString(-426031892));
      } 
      
      entry.SetSize(info.Length);
      
      setAttributes = true;
      
      attributes = (int)info.Attributes & this.attributeMask;
    } else if (this.timeSource == FileEntryBuilder.TimeSource.Fixed) {
      entry.asr(this.defaultTime);
    }
    
    if (setAttributes) {
      attributes = attributes | this.extraAttributes;
      
      entry.asc(attributes);
    }
    
    return entry;
  } 
 
  public FileRecord CreateFolder(string directoryName) { 
    return this.CreateFolderEntry(directoryName, true);
  } 
 
  public FileRecord CreateFolderEntry(string directoryName, bool useFileSystem) { 
    FileRecord entry = new FileRecord(this.resolver.Decode(directoryName));
    
    entry.ars(this.isLocked);
    
    // Folders always have size 0.
    entry.SetSize(0L);
    
    int attributes = 0;

    DirectoryInfo info = null;
    
    if (useFileSystem) {
      info = new DirectoryInfo(directoryName);
    }
    
    if (info != null && info.Exists) {
      switch (this.timeSource) { 
        case FileEntryBuilder.TimeSource.CreationTime: 
          entry.asr(info.CreationTime);
          break;
        case FileEntryBuilder.TimeSource.CreationTimeUtc: 
          entry.asr(info.CreationTimeUtc);
          break;
        case FileEntryBuilder.TimeSource.LastAccessTime: 
          entry.asr(info.LastAccessTime);
          break;
        case FileEntryBuilder.TimeSource.LastAccessTimeUtc: 
          entry.asr(info.LastAccessTimeUtc);
          break;
        case FileEntryBuilder.TimeSource.LastWriteTime: 
          entry.asr(info.LastWriteTime);
          break;
        case FileEntryBuilder.TimeSource.LastWriteTimeUtc: 
          entry.asr(info.LastWriteTimeUtc);
          break;
        case FileEntryBuilder.TimeSource.Fixed: 
          entry.asr(this.defaultTime);
          break;
        default: 
          throw new ArchiveException(StringTable.GetString(-426031938));
      } 
      
      attributes = (int)info.Attributes & this.attributeMask;
    } else if (this.timeSource == FileEntryBuilder.TimeSource.Fixed) {
      entry.asr(this.defaultTime);
    }
    
    // 16 is the FileAttributes.Directory bit, so folders are always marked as directories.
    attributes = attributes | this.extraAttributes | 16;
    
    entry.asc(attributes);
    
    return entry;
  } 
} 
 
sealed class StructValueHolder<T> : ListItemAccessor
  where T : struct { 
  private T value;
 
  public T GetValue2() { 
    return this.value;
  } 
 
  public void SetValue(T newValue) { 
    value = newValue;
  } 
 
  [SpecialName]
  public override Type GetElementType() { 
    return typeof (T);
  } 
 
  [SpecialName]
  public override object GetValue() { 
    return this.GetValue2();
  } 
 
  /// <summary>
  /// Unboxing throws InvalidCastException for another type and NullReferenceException for null.
  /// </summary>
  public override void SetValue(object newValue) { 
    SetValue(((T)newValue));
  } 
 
  /// <summary>
  /// source must be a holder of the same T, otherwise the cast throws.
  /// </summary>
  public override void __nacfe62835d906ec7f68f555c(ListItemAccessor source) { 
    SetValue(((StructValueHolder<T>)source).GetValue2());
  } 
 
  /// <summary>
  /// Reads list[index] into this holder. The list must implement IList&lt;T&gt;.
  /// </summary>
  public override void CopyToList(IList list, int index) { 
    SetValue(((IList<T>)list)[index]);
  } 
 
  public override void CopyFromList(IList list, int index) { 
    ((IList<T>)list)[index] = this.GetValue2();
  } 
} 
 
sealed class AliasAttribute : Attribute { 
  protected string[] values = new string[1] { default(string) };
 
  public AliasAttribute(string value) { 
    this.values[0] = value;
  } 
 
  /// <summary>
  /// The passed array itself is stored and returned, so later changes to it show through GetValues.
  /// </summary>
  public AliasAttribute(params string[] values) { 
    this.values = values;
  } 
 
  public string[] GetValues() { 
    return this.values;
  } 
} 

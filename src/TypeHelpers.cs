using System;    
using System.Collections;   
using System.Collections.Concurrent;    
using System.Collections.Generic; 
using System.Linq; 
using System.Reflection;  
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
    return first.IsInterface && second.IsInterface;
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
      types[index] = TypeHelper.FindType(convertNames ? TypeHelper.ExpandTypeAlias(names[index]) : names[index]);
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
    Type collectionInterface = Enumerable.FirstOrDefault(value.GetType().GetInterfaces(), IsGenericCollectionInterface);
    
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
 
  private static bool IsNonGenericEnumerable(Type type) { 
    return typeof (IEnumerable).IsAssignableFrom(type);
  } 
} 

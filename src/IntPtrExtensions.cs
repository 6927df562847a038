using System;
using System.Runtime.InteropServices;

/// <summary>
/// Provides methods to read native memory.
/// </summary>
internal static class IntPtrExtensions {

    /// <summary>
    /// Reads a structure.
    /// </summary>
    public static T ReadStruct<T>(this IntPtr pointer) => (T)Marshal.PtrToStructure(pointer, typeof(T));

    /// <summary>
    /// Reads an ANSI string.
    /// </summary>
    public static String ReadAnsiString(this IntPtr pointer) => Marshal.PtrToStringAnsi(pointer);

    /// <summary>
    /// Reads a Unicode string.
    /// </summary>
    public static String ReadUnicodeString(this IntPtr pointer) => Marshal.PtrToStringUni(pointer);

    /// <summary>
    /// Gets the pointer to a field of a structure.
    /// </summary>
    public static IntPtr GetFieldPointer<T>(this IntPtr pointer, String fieldName) {

        Contracts.AssertOrThrow<NullReferenceException>(pointer != IntPtr.Zero, null);

        // The offset comes from the marshalled layout of T. fieldName must name a field of T,
        // otherwise Marshal.OffsetOf throws ArgumentException.
        IntPtr offset = Marshal.OffsetOf(typeof(T), fieldName);

        // The offset is narrowed to 32 bits before being added to the pointer.
        return IntPtr.Add(pointer, offset.ToInt32());
    }

    /// <summary>
    /// Reads a field of a structure.
    /// </summary>
    public static TField ReadField<T, TField>(this IntPtr pointer, String fieldName) where TField : struct => pointer.GetFieldPointer<T>(fieldName).ReadStruct<TField>();

    /// <summary>
    /// Reads an ANSI string field of a structure.
    /// </summary>
    public static String ReadStringField<T>(this IntPtr pointer, String fieldName) => Marshal.PtrToStringAnsi(pointer.ReadField<T, IntPtr>(fieldName));

    /// <summary>
    /// Gets a delegate for a function pointer.
    /// </summary>
    public static TDelegate GetDelegate<TDelegate>(this IntPtr pointer) where TDelegate : class => (TDelegate)(Object)Marshal.GetDelegateForFunctionPointer(pointer, typeof(TDelegate));
}

using System;    
using System.Runtime.InteropServices; 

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
    NativeArrayView<IntPtr> pointers = new NativeArrayView<IntPtr>(this.buffer.GetHandle(), this.count);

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
    NativeArrayView<IntPtr> pointers = new NativeArrayView<IntPtr>(this.buffer.GetHandle(), this.count);

    string[] result = new string[pointers.Count];
    
    int index = 0;
    
    for (; index < result.Length; index++) { 
      result[index] = Marshal.PtrToStringAnsi(pointers[index]);
    } 
 
    return result;
  } 
} 

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// A typed view of count elements at address; it owns nothing. The default value has address zero
/// and count 0.
/// </summary>
internal struct NativeArrayView<T> where T : struct
{
    private readonly IntPtr _address;
    private readonly int _count;

    public NativeArrayView(IntPtr address, int count)
    {
        _address = address;
        _count = count;
    }

    public int Count
    {
        get { return _count; }
    }

    public IntPtr GetAddress()
    {
        return _address;
    }

    public T this[int index]
    {
        get
        {
            return (T)Marshal.PtrToStructure(_address + Marshal.SizeOf(typeof(T)) * index, typeof(T));
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < _count; i++)
            yield return this[i];
    }

    public NativeBlock GetMemoryView()
    {
        return new NativeBlock(_address, _count * Marshal.SizeOf(typeof(T)));
    }
}

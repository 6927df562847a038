using System;

/// <summary>
/// An untyped view of length bytes at address; it owns nothing.
/// </summary>
internal struct NativeBlock
{
    private readonly IntPtr _address;
    private readonly int _length;

    public NativeBlock(IntPtr address, int length)
    {
        _address = address;
        _length = length;
    }
}

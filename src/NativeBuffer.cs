/*
 * Owns a pointer to unmanaged memory together with the delegate that releases it. The size
 * constructor allocates with AllocHGlobal and frees with FreeHGlobal, while AssignHandle installs
 * an outside handle and its own disposer on an instance that has none yet. WrapHandle keeps a
 * static handle-to-weak-reference map, so repeated calls for a live handle return the same wrapper
 * and create one only when none is alive. A property dictionary is created only on first request.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal class NativeBuffer : NativeHandleBase
{
    private IntPtr _nativeHandle;
    private Action<IntPtr> _nativeDisposer;
    private Dictionary<string, object> _properties = null;

    protected NativeBuffer(int initialSize)
    {
        _nativeHandle = Marshal.AllocHGlobal(initialSize);
        _nativeDisposer = Marshal.FreeHGlobal;
        SetWarnIfNotDisposed(true);
    }

    #region singleton mapping

    static readonly Dictionary<IntPtr, WeakReference> _wrappersByHandle = new Dictionary<IntPtr, WeakReference>();

    /// <summary>
    /// Asserts a non-zero handle and that no handle is held yet, so it can be used only once on an
    /// instance whose handle is still zero.
    /// </summary>
    protected void AssignHandle(IntPtr handle, Action<IntPtr> customDisposer)
    {
        Contracts.AssertArgument(handle != IntPtr.Zero, StringTable.GetString(-426034104), null);
        Contracts.AssertState(_nativeHandle == IntPtr.Zero, StringTable.GetString(-426034124));
        _nativeHandle = handle;
        _nativeDisposer = customDisposer;
    }

    #endregion

    #region IsNull
    public IntPtr GetHandle()
    {
        return _nativeHandle;
    }

    protected Action<IntPtr> GetFreeAction()
    {
        return _nativeDisposer;
    }

    public bool IsNull()
    {
        return GetHandle() == IntPtr.Zero;
    }

    public bool HasFreeAction()
    {
        return _nativeDisposer != null;
    }

    /// <summary>
    /// The memory is released only when both a handle and a disposer exist. With disposing false,
    /// meaning finalization under the standard dispose pattern, a not-disposed warning is also
    /// raised.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (_nativeHandle != IntPtr.Zero)
        {
            if (_nativeDisposer != null)
            {
                _nativeDisposer(GetHandle());
                if (!disposing)
                {
                    WarnNotDisposed();
                }
            }
        }
    }
    #endregion

    #region Mapping

    protected Dictionary<string, object> GetProperties()
    {
        // Created on first request, so HasProperties stays false until GetProperties has been
        // called.
        if (_properties == null)
            _properties = new Dictionary<string, object>();

        return _properties;
    }

    protected bool HasProperties()
    {
        return _properties != null;
    }

    #endregion

    #region Singleton pattern

    public static TWrapper WrapHandle<TWrapper>(IntPtr handle) where TWrapper : NativeBuffer
    {
        // Null
        if (handle == IntPtr.Zero)
            return null;

        // Lookup
        object cached;
        WeakReference reference;
        if (_wrappersByHandle.TryGetValue(handle, out reference))
        {
            // Cached object
            cached = reference.Target;
            // A wrapper that has been collected leaves a dead weak reference, which is dropped so
            // a fresh wrapper can be cached under the same handle.
            if (cached == null)
            {
                // Expired weak reference
                _wrappersByHandle.Remove(handle);
            }
            else
            {
                // Return cached object
                return (TWrapper) cached;
            }
        }

        // Create a new wrapper object & cache it
        object[] args = {handle, null};
        // TWrapper must have a constructor accepting the handle and a second, null argument. The
        // new wrapper is held only weakly, so callers must keep their own reference.
        var newObject = (TWrapper)Activator.CreateInstance(typeof (TWrapper), args);
        _wrappersByHandle.Add(handle, new WeakReference(newObject));
        return newObject;
    }

    #endregion
}

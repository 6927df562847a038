using System;
using System.Diagnostics;

/// <summary>
/// Base of the native wrappers: Dispose(bool) runs once, with true from Dispose and with false from
/// the finalizer.
/// </summary>
internal abstract class NativeHandleBase : IDisposable
{
    private bool _disposed;
    private bool _warnIfNotDisposed;

    ~NativeHandleBase()
    {
        DisposeOnce(false);
    }

    public void Dispose()
    {
        DisposeOnce(true);
        GC.SuppressFinalize(this);
    }

    private void DisposeOnce(bool disposing)
    {
        if (_disposed)
            return;

        _disposed = true;
        Dispose(disposing);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    protected void SetWarnIfNotDisposed(bool value)
    {
        _warnIfNotDisposed = value;
    }

    protected void WarnNotDisposed()
    {
        if (_warnIfNotDisposed)
            Trace.TraceWarning("{0} was finalized without Dispose.", GetType().FullName);
    }
}

using System;

using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

struct BufferCursor : System.IDisposable
{
	private NativeBuffer buffer;
	private int offset;
	#region Methods
	#region Common Methods
	public int GetOffset()
	{
		return offset;
	}
	#endregion
	#region Dispose Pattern
	public void Dispose()
	{
		buffer.Dispose();
	}
	#endregion
	/// <summary>
	/// The view covers the buffer at GetHandle up to this cursor: its offset is the element count.
	/// </summary>
	public NativeArrayView<T> AsView<T>() where T : struct
	{
		return new NativeArrayView<T>( buffer.GetHandle(), offset );
	}
	#endregion
}

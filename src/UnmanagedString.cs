using System;
using System.Runtime.InteropServices;

struct UnmanagedString
	: IDisposable
{
	private nint pointer;

	#region Constructors
	public UnmanagedString( string val )
		: this()
	{
		CopyFrom( val );
	}
	#endregion

	#region Methods
	#region Common Methods
	public override string ToString()
	{
		return Marshal.PtrToStringUni( pointer );
	}
	#endregion
	public void CopyFrom( string str )
	{
		// A string already held is freed first. Null leaves the pointer zero, so ToString returns
		// null and Dispose frees nothing.
		Dispose();
		pointer = str == null ? IntPtr.Zero : Marshal.StringToHGlobalUni( str );
	}
	#endregion
	#region Dispose Pattern
	public void Dispose()
	{
		if( pointer != IntPtr.Zero )
		{
			Marshal.FreeHGlobal( pointer );
			pointer = IntPtr.Zero;
		}
	}
	#endregion
}

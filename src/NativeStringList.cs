/*
 * Keeps strings as UTF-16 copies in unmanaged HGlobal memory, storing only their pointers in a
 * NativeList; each read marshals a fresh managed string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

struct NativeStringList
	: IEnumerable<string>, IList<string>, ICollection<string>, IEnumerable, IDisposable
{
	private NativeList<nint> pointers;

	#region Constructors
	public NativeStringList( int capacity )
	{
		pointers = new NativeList<nint>( capacity );
	}
	public NativeStringList( IEnumerable<string> data )
	{
		// data is enumerated twice, to count and to copy, so it must yield the same items both
		// times.
		var len = Enumerable.Count( data );
		pointers = new NativeList<nint>( len );

		var index = 0;
		foreach( var item in data )
			this[ index++ ] = item;
	}
	#endregion

	#region Dispose Pattern
	public void Dispose()
	{
		// Clear frees each string before emptying the pointer list.
		Clear();
	}
	#endregion

	#region Methods
	#region Common Methods
	public IEnumerator<string> GetEnumerator()
	{
		return new ListEnumerator<string>( this );
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return new ListEnumerator<string>( this );
	}
	#endregion
	#region IEnumerable<string>
	public int Count
	{
		get
		{
			return pointers.Count;
		}
	}

	public string this[ int index ]
	{
		get
		{
			return Marshal.PtrToStringUni( pointers[ index ] );
		}
		set
		{
			// The old copy is freed before the new one is allocated, so replacing a value leaves
			// no allocation behind.
			Marshal.FreeHGlobal( pointers[ index ] );
			pointers[ index ] = Marshal.StringToHGlobalUni( value );
		}
	}
	#endregion
	#region IList<string>
	public bool IsReadOnly
	{
		get
		{
			return false;
		}
	}

	public void Add( string item )
	{
		// Insert throws NotSupportedException, as do Remove and RemoveAt.
		Insert( Count, item );
	}

	public void Clear()
	{
		for( var i = 0;i < pointers.Count;i++ )
		{
			Marshal.FreeHGlobal( pointers[ i ] );
		}
		pointers.Clear();
	}

	public bool Contains( string item )
	{
		return IndexOf( item ) >= 0;
	}

	public void CopyTo( string[] array, int arrayIndex )
	{
		for( var i = 0;i < pointers.Count;i++ )
		{
			array[ arrayIndex + i ] = this[ i ];
		}
	}

	public bool Remove( string item )
	{
		throw new NotSupportedException();
	}

	public int IndexOf( string item )
	{
		for( var i = 0;i < pointers.Count;i++ )
		{
			// Comparison is ordinal, and each step marshals a new copy of the stored string.
			if( string.Equals( this[ i ], item ) )
				return i;
		}
		return -1;
	}

	public void Insert( int index, string item )
	{
		throw new NotSupportedException();
	}

	public void RemoveAt( int index )
	{
		throw new NotSupportedException();
	}
	#endregion
	#endregion
}

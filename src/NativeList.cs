using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// Fixed-size list stored in unmanaged memory.
/// </summary>
internal struct NativeList<T> : IList<T>, IDisposable where T : struct
{
	/// <summary>
	/// Buffer instance.
	/// </summary>
	private NativeArrayView<T> bufferInstance;

	/// <summary>
	/// Initializes a new instance of the <see cref="NativeList{T}"/> struct.
	/// </summary>
	/// <param name="capacity">Capacity.</param>
	public NativeList(int capacity)
	{
		this.bufferInstance = default(NativeArrayView<T>);

		// A capacity of zero or less leaves the address at zero, and Clear and Dispose then do
		// nothing.
		if (capacity > 0)
		{
			this.bufferInstance = Allocate(capacity);
			// Memory from AllocHGlobal is uninitialized, so every slot gets a default value first;
			// passing false is required because there is no earlier structure to release.
			for (int i = 0; i < this.bufferInstance.Count; i++)
			{
				WriteSegment(i, default(T));
			}
		}
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="NativeList{T}"/> struct.
	/// </summary>
	/// <param name="list">List.</param>
	public NativeList(IEnumerable<T> list)
	{
		IList<T> actualList = null;
		this.bufferInstance = default(NativeArrayView<T>);
		if (list == null)
		{
			return;
		}
		if (list is IList<T>)
		{
			actualList = (IList<T>)list;
		}
		else
		{
			// A sequence that is not a list is materialized once so its length is known before
			// allocating.
			actualList = list.ToList();
		}
		int count = actualList.Count;
		if (count > 0)
		{
			this.bufferInstance = Allocate(count);
			int index = 0;
			foreach (T item in actualList)
			{
				this.WriteSegment(index++, item);
			}
		}
	}

	/// <summary>
	/// Allocate the specified capacity.
	/// </summary>
	/// <param name="capacity">Capacity.</param>
	private static NativeArrayView<T> Allocate(int capacity)
	{
		IntPtr data = Marshal.AllocHGlobal(capacity * Marshal.SizeOf(typeof(T)));
		return new NativeArrayView<T>(data, capacity);
	}

	/// <summary>
	/// Write the specified index and value.
	/// </summary>
	/// <param name="index">Index.</param>
	/// <param name="value">Value.</param>
	private void WriteSegment(int index, T value)
	{
		Marshal.StructureToPtr(value, this.bufferInstance.GetAddress() + (Marshal.SizeOf(typeof(T)) * index), false);
	}

	/// <summary>
	/// Gets the address of the memory.
	/// </summary>
	public IntPtr GetAddress()
	{
		return this.bufferInstance.GetAddress();
	}

	/// <summary>
	/// Gets a view of the memory.
	/// </summary>
	public NativeBlock GetMemoryView()
	{
		return this.bufferInstance.GetMemoryView();
	}

	/// <summary>
	/// Dispose this instance.
	/// </summary>
	public void Dispose()
	{
		this.Clear();
	}

	/// <summary>
	/// Gets the enumerator.
	/// </summary>
	/// <returns>The enumerator.</returns>
	public IEnumerator<T> GetEnumerator()
	{
		return this.bufferInstance.GetEnumerator();
	}

	/// <summary>
	/// Gets the enumerator.
	/// </summary>
	/// <returns>The enumerator.</returns>
	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.bufferInstance.GetEnumerator();
	}

	/// <summary>
	/// Gets the count.
	/// </summary>
	/// <value>The count.</value>
	public int Count
	{
		get {
			return this.bufferInstance.Count;
		}
	}

	/// <summary>
	/// Gets or sets the item at the specified index.
	/// </summary>
	/// <param name="i">Index.</param>
	public T this[int i]
	{
		get
		{
			return this.bufferInstance[i];
		}
		set
		{
			// Passing true releases whatever the previous value in the slot held before it is
			// overwritten.
			Marshal.StructureToPtr(value, this.bufferInstance.GetAddress() + (Marshal.SizeOf(typeof(T)) * i), true);
		}
	}

	/// <summary>
	/// Gets a value indicating whether
	/// this instance is read only.
	/// </summary>
	/// <value><c>true</c> if is read only; otherwise, <c>false</c>.</value>
	public bool IsReadOnly
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Add the specified item.
	/// </summary>
	/// <param name="item">Item.</param>
	public void Add(T item)
	{
		// Always throws, because Insert is not supported.
		this.Insert(this.Count, item);
	}

	/// <summary>
	/// Clear this instance.
	/// </summary>
	public void Clear()
	{
		if (this.bufferInstance.GetAddress() != IntPtr.Zero)
		{
			int elementSize = Marshal.SizeOf(typeof(T));
			for (int i = 0; i < this.bufferInstance.Count; i++)
			{
				// Each element is destroyed before the block is freed so that marshaled fields
				// inside the elements are released too.
				Marshal.DestroyStructure(this.bufferInstance.GetAddress() + (elementSize * i), typeof(T));
			}
			Marshal.FreeHGlobal(this.bufferInstance.GetAddress());
			this.bufferInstance = default(NativeArrayView<T>);
		}
	}

	/// <summary>
	/// Whether this instance contains the
	/// specified item.
	/// </summary>
	/// <returns><c>true</c>, if item was
	/// existant in this instance,
	/// <c>false</c> otherwise.</returns>
	/// <param name="item">Item.</param>
	public bool Contains(T item)
	{
		return this.IndexOf(item) >= 0;
	}

	/// <summary>
	/// Copies all items to a compatible one-dimensional array.
	/// </summary>
	/// <param name="array">Array.</param>
	/// <param name="arrayIndex">Array index.</param>
	public void CopyTo(T[] array, int arrayIndex)
	{
		for (int i = 0; i < this.bufferInstance.Count; i++)
		{
			array[arrayIndex + i] = this[i];
		}
	}

	/// <summary>
	/// Remove the specified item.
	/// </summary>
	/// <param name="item">Item.</param>
	public bool Remove(T item)
	{
		int index = this.IndexOf(item);
		if (index < 0)
		{
			return false;
		}
		this.RemoveAt(index);
		return true;
	}

	/// <summary>
	/// Index of the specific item.
	/// </summary>
	/// <returns>The index.</returns>
	/// <param name="item">Item.</param>
	public int IndexOf(T item)
	{
		for (var i = 0; i < this.bufferInstance.Count; i++)
		{
			if (this[i].Equals(item))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Not supported; the list has a fixed size.
	/// </summary>
	/// <param name="index">Index.</param>
	/// <param name="item">Item.</param>
	public void Insert(int index, T item)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Not supported; the list has a fixed size.
	/// </summary>
	/// <param name="index">Index.</param>
	public void RemoveAt(int index)
	{
		bool inRange = 0 <= index && index < this.Count;
		// An out-of-range index fails the range check before the fixed-size failure is raised.
		Contracts.AssertArgumentRange(inRange, StringTable.GetString(-426037367), null);
		throw new NotSupportedException();
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;

/// <summary>
/// List whose items are produced on demand from column sources.
/// </summary>
internal sealed class DynamicRowList<T> : IList<T>
{
	private object[] columnSources;
	private T[] cache;
	private int count;
	private bool[] columnIsList;
	private Func<object, object[], object> accessor;
	private bool cacheEnabled;
	private bool parallelEnabled;

	/// <summary>
	/// Gets the column sources.
	/// </summary>
	public object[] GetColumnSources()
	{
		return this.columnSources;
	}

	/// <summary>
	/// Sets the column sources and drops the cached items.
	/// </summary>
	/// <param name="value">Column sources.</param>
	public void SetColumnSources(object[] value)
	{
		this.columnSources = value;
		this.cache = null;
	}

	/// <summary>
	/// Gets which columns are lists.
	/// </summary>
	public bool[] GetColumnIsList()
	{
		return this.columnIsList;
	}

	/// <summary>
	/// Sets which columns are lists.
	/// </summary>
	/// <param name="value">Flags per column.</param>
	public void SetColumnIsList(bool[] value)
	{
		this.columnIsList = value;
	}

	/// <summary>
	/// Gets the accessor that builds an item.
	/// </summary>
	public Func<object, object[], object> GetAccessor()
	{
		return this.accessor;
	}

	/// <summary>
	/// Sets the accessor that builds an item.
	/// </summary>
	/// <param name="value">Accessor.</param>
	public void SetAccessor(Func<object, object[], object> value)
	{
		this.accessor = value;
	}

	/// <summary>
	/// Gets whether built items are cached.
	/// </summary>
	public bool IsCacheEnabled()
	{
		return this.cacheEnabled;
	}

	int IList<T>.IndexOf(T item)
	{
		throw new NotSupportedException();
	}

	void IList<T>.Insert(int index, T item)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Not supported.
	/// </summary>
	/// <param name="index">Index.</param>
	public void RemoveAt(int index)
	{
		throw new NotSupportedException();
	}

	private T InvokeAccessor(object[] arguments)
	{
		Func<object, object[], object> function = this.GetAccessor();
		// The first argument is always null, and the result must be castable to T.
		return (T)function(null, arguments);
	}

	private T BuildItem(int index)
	{
		object[] arguments = new object[this.columnSources.Length];
		for (int i = 0; i < this.columnSources.Length; i++)
		{
			// columnIsList must be at least as long as columnSources. List columns give one value
			// per row, while other columns are passed whole to every row.
			if (this.GetColumnIsList()[i])
			{
				arguments[i] = ((IList)this.columnSources[i])[index];
			}
			else
			{
				arguments[i] = this.columnSources[i];
			}
		}
		return this.InvokeAccessor(arguments);
	}

	/// <summary>
	/// Gets the item at the specified index.
	/// </summary>
	/// <param name="index">Index.</param>
	public T this[int index]
	{
		get
		{
			if (this.IsCacheEnabled() && this.cache == null)
			{
				this.cache = new T[this.Count];
			}
			if (this.cache != null)
			{
				// A slot holding null or the default value means the item is not built yet, so an
				// item that builds to null or the default value is rebuilt on every access.
				T item = this.cache[index];
				if (EqualityComparer<T>.Default.Equals(item, default(T)))
				{
					item = this.BuildItem(index);
					this.cache[index] = item;
				}
				return item;
			}
			return this.BuildItem(index);
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	void ICollection<T>.Add(T item)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Clears the column sources.
	/// </summary>
	public void Clear()
	{
		// Dropping the column sources also drops the cache.
		this.SetColumnSources(null);
	}

	bool ICollection<T>.Contains(T item)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Gets whether parallel copying is enabled.
	/// </summary>
	public bool IsParallelEnabled()
	{
		return this.parallelEnabled;
	}

	/// <summary>
	/// Sets whether parallel copying is enabled.
	/// </summary>
	/// <param name="value">Flag.</param>
	public void SetParallelEnabled(bool value)
	{
		this.parallelEnabled = value;
	}

	/// <summary>
	/// Copies all items to an array.
	/// </summary>
	/// <param name="array">Array.</param>
	/// <param name="arrayIndex">Array index.</param>
	public void CopyTo(T[] array, int arrayIndex)
	{
		CopyContext context = new CopyContext();
		context.target = array;
		context.offset = arrayIndex;
		context.source = this;
		if (!this.IsParallelEnabled())
		{
			for (int i = 0; i < this.Count; i++)
			{
				context.target[context.offset + i] = this[i];
			}
			return;
		}
		if (this.count > 0)
		{
			ChunkPlan plan = new ChunkPlan();
			// The chunk size is capped at 16 and at the item count, so the divisions below never
			// divide by zero once count is positive.
			plan.chunkSize = Math.Min(this.count, 16);
			plan.fullChunks = this.count / plan.chunkSize;
			plan.remainder = this.count % plan.chunkSize;
			int taskCount = plan.chunkSize + (plan.remainder == 0 ? 0 : 1);
			Task[] tasks = new Task[taskCount];
			for (int i = 0; i < taskCount; i++)
			{
				ParallelCopyWorker worker = new ParallelCopyWorker();
				worker.plan = plan;
				worker.context = context;
				worker.index = i;
				tasks[i] = Task.Factory.StartNew(worker.Run);
			}
			Task.WaitAll(tasks);
		}
	}

	/// <summary>
	/// Gets the count.
	/// </summary>
	public int Count
	{
		get
		{
			// Once the cache exists its length is the count, so SetCount has no effect on Count
			// until the column sources are set again and the cache is dropped.
			if (this.cache != null)
			{
				return this.cache.Length;
			}
			return this.count;
		}
	}

	/// <summary>
	/// Sets the count.
	/// </summary>
	/// <param name="value">Count.</param>
	public void SetCount(int value)
	{
		this.count = value;
	}

	bool ICollection<T>.IsReadOnly
	{
		get
		{
			return true;
		}
	}

	bool ICollection<T>.Remove(T item)
	{
		throw new NotSupportedException();
	}

	IEnumerator<T> IEnumerable<T>.GetEnumerator()
	{
		throw new NotSupportedException();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		throw new NotSupportedException();
	}

	private sealed class ParallelCopyWorker
	{
		public ChunkPlan plan;
		public CopyContext context;
		public int index;

		public void Run()
		{
			int start = this.index * this.plan.fullChunks;
			// Example: 40 items give chunkSize 16, fullChunks 2 and remainder 8, so 17 tasks run;
			// tasks 0 to 15 copy two items each (0 to 31) and task 16 starts at 16 * 2 = 32 and
			// copies the last 8. With fewer than 16 items each task copies exactly one.
			int end = start + (this.index < this.plan.chunkSize ? this.plan.fullChunks : this.plan.remainder);
			for (int i = start; i < end; i++)
			{
				this.context.target[this.context.offset + i] = this.context.source[i];
			}
		}
	}

	private sealed class CopyContext
	{
		public DynamicRowList<T> source;
		public T[] target;
		public int offset;
	}

	private sealed class ChunkPlan
	{
		public int chunkSize;
		public int fullChunks;
		public int remainder;
	}
}

/// <summary>
/// Buffered stream reader with an optional transform.
/// </summary>
internal sealed class TransformStreamReader
{
	private int count;
	private byte[] buffer;
	private int bufferPosition;
	private byte[] bufferTransform;
	private byte[] bufferTransform2;
	private int bufferRemaining;
	private ICryptoTransform cryptoTransform;
	private Stream stream;

	/// <summary>
	/// Initializes a new instance of the <see cref="TransformStreamReader"/> class.
	/// </summary>
	/// <param name="stream">Stream.</param>
	/// <param name="bufferCapacity">Buffer capacity.</param>
	public TransformStreamReader(Stream stream, int bufferCapacity)
	{
		this.stream = stream;
		// The buffer never holds fewer than 1024 bytes, whatever capacity is requested.
		if (bufferCapacity < 1024)
		{
			bufferCapacity = 1024;
		}
		this.buffer = new byte[bufferCapacity];
		this.bufferTransform = this.buffer;
	}

	/// <summary>
	/// Gets the number of bytes read into the buffer.
	/// </summary>
	public int GetBytesRead()
	{
		return this.count;
	}

	/// <summary>
	/// Gets the buffer.
	/// </summary>
	public byte[] GetBuffer()
	{
		return this.buffer;
	}

	/// <summary>
	/// Gets the number of transformed bytes.
	/// </summary>
	public int GetTransformedCount()
	{
		return this.bufferPosition;
	}

	/// <summary>
	/// Gets the output buffer.
	/// </summary>
	public byte[] GetOutputBuffer()
	{
		return this.bufferTransform;
	}

	/// <summary>
	/// Gets the number of pending bytes.
	/// </summary>
	public int GetPending()
	{
		return this.bufferRemaining;
	}

	/// <summary>
	/// Sets the number of pending bytes.
	/// </summary>
	/// <param name="value">Pending bytes.</param>
	public void SetPending(int value)
	{
		this.bufferRemaining = value;
	}

	/// <summary>
	/// Writes the pending output bytes to the sink.
	/// </summary>
	/// <param name="sink">Sink.</param>
	public void FlushPendingTo(ByteSink sink)
	{
		if (this.bufferRemaining > 0)
		{
			sink.Write(this.bufferTransform, this.bufferPosition - this.bufferRemaining, this.bufferRemaining);
			this.bufferRemaining = 0;
		}
	}

	/// <summary>
	/// Fills the buffer.
	/// </summary>
	public void Fill()
	{
		this.count = 0;
		int index = this.buffer.Length;
		// Short reads are accumulated until the buffer is full or the stream returns nothing;
		// count can be less than the buffer length only at the end of the stream.
		while (index > 0)
		{
			int bytes = this.stream.Read(this.buffer, this.count, index);
			if (bytes <= 0)
			{
				break;
			}
			this.count += bytes;
			index -= bytes;
		}

		if (this.cryptoTransform != null)
		{
			// A transform may return fewer bytes than it was given, so the pending window counts
			// output bytes up to bufferPosition, not raw bytes up to count.
			this.bufferPosition = this.cryptoTransform.TransformBlock(this.buffer, 0, this.count, this.bufferTransform, 0);
		}
		else
		{
			this.bufferPosition = this.count;
		}

		this.bufferRemaining = this.bufferPosition;
	}

	/// <summary>
	/// Reads into the whole buffer.
	/// </summary>
	/// <param name="buffer">Buffer.</param>
	public int Read(byte[] buffer)
	{
		return this.Read(buffer, 0, buffer.Length);
	}

	/// <summary>
	/// Read the specified buffer, offset and count.
	/// </summary>
	/// <param name="buffer">Buffer.</param>
	/// <param name="offset">Offset.</param>
	/// <param name="count">Count.</param>
	public int Read(byte[] buffer, int offset, int count)
	{
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException(StringTable.GetString(-426030728));
		}
		int num = offset;
		int num2 = count;
		while (num2 > 0)
		{
			if (this.bufferRemaining <= 0)
			{
				this.Fill();
				if (this.bufferRemaining <= 0)
				{
					// The result is either the full count or 0; bytes already copied before the
					// stream ended are not reported.
					return 0;
				}
			}
			int num3 = Math.Min(num2, this.bufferRemaining);
			Array.Copy(this.buffer, this.count - this.bufferRemaining, buffer, num, num3);
			num += num3;
			num2 -= num3;
			this.bufferRemaining -= num3;
		}
		return count;
	}

	/// <summary>
	/// Reads transformed output into the specified buffer, offset and count.
	/// </summary>
	/// <param name="buffer">Buffer.</param>
	/// <param name="offset">Offset.</param>
	/// <param name="count">Count.</param>
	public int ReadOutput(byte[] buffer, int offset, int count)
	{
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException(StringTable.GetString(-426030737));
		}
		int num = offset;
		int num2 = count;
		while (num2 > 0)
		{
			if (this.bufferRemaining <= 0)
			{
				this.Fill();
				if (this.bufferRemaining <= 0)
				{
					return 0;
				}
			}
			int num3 = Math.Min(num2, this.bufferRemaining);
			Array.Copy(this.bufferTransform, this.bufferPosition - this.bufferRemaining, buffer, num, num3);
			num += num3;
			num2 -= num3;
			this.bufferRemaining -= num3;
		}
		return count;
	}

	/// <summary>
	/// Reads the byte.
	/// </summary>
	/// <returns>The byte.</returns>
	public int ReadByte()
	{
		if (this.bufferRemaining <= 0)
		{
			this.Fill();
			if (this.bufferRemaining <= 0)
			{
				// Running out of data is an error here rather than a -1 result, so callers need
				// not check for end of stream.
				throw new ArchiveException(StringTable.GetString(-426030750));
			}
		}
		int number = this.buffer[this.count - this.bufferRemaining];
		this.bufferRemaining--;
		return number;
	}

	/// <summary>
	/// Reads a little-endian 16-bit value.
	/// </summary>
	public int ReadInt16()
	{
		// C# evaluates operands left to right, so the first byte read is always the low byte.
		return ReadByte() | ReadByte() << 8;
	}

	/// <summary>
	/// Reads a little-endian 32-bit value.
	/// </summary>
	public int ReadInt32()
	{
		return ReadInt16() | ReadInt16() << 16;
	}

	/// <summary>
	/// Reads a little-endian 64-bit value.
	/// </summary>
	public long ReadInt64()
	{
		// Going through uint keeps bit 31 of the low half from sign-extending into the high half,
		// so a low word of 0x80000000 stays 0x0000000080000000.
		ulong low = (uint)ReadInt32();
		return (long)low | ((long)ReadInt32() << 32);
	}

	/// <summary>
	/// Sets the cryptographic transform.
	/// </summary>
	/// <param name="transform">Transform.</param>
	public void SetTransform(ICryptoTransform transform)
	{
		this.cryptoTransform = transform;
		if (this.cryptoTransform != null)
		{
			if (this.buffer == this.bufferTransform)
			{
				// The output buffer is allocated once and reused, so the raw bytes in buffer are
				// never overwritten by transformed output.
				if (this.bufferTransform2 == null)
				{
					this.bufferTransform2 = new byte[this.buffer.Length];
				}
				this.bufferTransform = this.bufferTransform2;
			}
			this.bufferPosition = this.count;
			if (bufferRemaining > 0)
			{
				// Pending bytes are transformed into the same offsets in the output buffer, so the
				// pending window still ends at bufferPosition, which is set to count just above.
				cryptoTransform.TransformBlock(this.buffer, this.count - this.bufferRemaining, this.bufferRemaining, this.bufferTransform, this.count - this.bufferRemaining);
			}
		}
		else
		{
			this.bufferTransform = this.buffer;
			this.bufferPosition = this.count;
		}
	}
}

/// <summary>
/// Fixed-size list stored in unmanaged memory.
/// </summary>
internal struct NativeList<T> : IList<T>, IDisposable where T : struct
{
	/// <summary>
	/// Buffer instance.
	/// </summary>
	private NativeBuffer2<T> bufferInstance;

	/// <summary>
	/// Initializes a new instance of the <see cref="NativeList{T}"/> struct.
	/// </summary>
	/// <param name="capacity">Capacity.</param>
	public NativeList(int capacity)
	{
		this.bufferInstance = default(NativeBuffer2<T>);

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
		this.bufferInstance = default(NativeBuffer2<T>);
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
			int num2 = 0;
			foreach (T local in actualList)
			{
				int num3 = num2;
				num2 = num3 + 1;
				this.WriteSegment(num3, local);
			}
		}
	}

	/// <summary>
	/// Allocate the specified capacity.
	/// </summary>
	/// <param name="capacity">Capacity.</param>
	private static NativeBuffer2<T> Allocate(int capacity)
	{
		IntPtr data = Marshal.AllocHGlobal(capacity * Marshal.SizeOf(typeof(T)));
		return new NativeBuffer2<T>(data, capacity);
	}

	/// <summary>
	/// Write the specified index and value.
	/// </summary>
	/// <param name="index">Index.</param>
	/// <param name="value">Value.</param>
	private void WriteSegment(int index, T value)
	{
		object tmp = value;
		Marshal.StructureToPtr(tmp, this.bufferInstance.GetAddress() + (Marshal.SizeOf(typeof(T)) * index), false);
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
			object tmp = value;
			// Passing true releases whatever the previous value in the slot held before it is
			// overwritten.
			Marshal.StructureToPtr(tmp, this.bufferInstance.GetAddress() + (Marshal.SizeOf(typeof(T)) * i), true);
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
			int num = Marshal.SizeOf(typeof(T));
			for (int i = 0; i < this.bufferInstance.Count; i++)
			{
				// Each element is destroyed before the block is freed so that marshaled fields
				// inside the elements are released too.
				Marshal.DestroyStructure(this.bufferInstance.GetAddress() + (num * i), typeof(T));
			}
			Marshal.FreeHGlobal(this.bufferInstance.GetAddress());
			this.bufferInstance = default(NativeBuffer2<T>);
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
		int num = this.IndexOf(item);
		if (num < 0)
		{
			return false;
		}
		this.RemoveAt(num);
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

/// <summary>
/// Path helpers.
/// </summary>
internal static class PathHelper
{
	/// <summary>
	/// Strips a drive or server and share prefix from the path.
	/// </summary>
	/// <returns>The path without its root.</returns>
	/// <param name="path">The path.</param>
	public static string StripRootPrefix(string path)
	{
		string k = path;
		if (path != null && path.Length > 0)
		{
			if (path[0] == '\\' || path[0] == '/')
			{
				if (path.Length > 1 && (path[1] == '\\' || path[1] == '/'))
				{
					int index = 2;
					int count = 2;

					// The decrement runs only when a separator is hit, so the loop passes the
					// separator after the server name and stops on the one after the share.
					// Example: "\\server\share\dir\f.txt" gives "dir\f.txt", and "\\server\share"
					// gives an empty string.
					while (index < path.Length && ((path[index] != '\\' && path[index] != '/') || (--count > 0)))
					{
						++index;
					}

					++index;

					if (index < path.Length)
					{
						k = path.Substring(index);
					}
					else
					{
						k = string.Empty;
					}
				}
			}
			else if (path.Length > 1 && path[1] == ':')
			{
				int num = 2;
				if ((path.Length > 2) && ((path[2] == '\\') || (path[2] == '/')))
				{
					num = 3;
				}

				k = k.Remove(0, num);
			}
		}
		return k;
	}
}

/// <summary>
/// Walks a directory tree and reports matching files.
/// </summary>
internal sealed class DirectoryWalker
{
	public FlagRequestedHandler DirectoryVisiting;
	public ConfirmHandler FileFound;
	public PromptHandler DirectoryFound;
	public ObjectNotifier DirectoryError;
	public ErrorHandledHandler FileError;
	private EntryFilter fileFilter;
	private EntryFilter directoryFilter;
	private bool continueRunning;

	/// <summary>
	/// Initializes a new instance of the <see cref="DirectoryWalker"/> class.
	/// </summary>
	/// <param name="fileFilter">File pattern.</param>
	public DirectoryWalker(string fileFilter)
	{
		this.fileFilter = new PatternFilter(fileFilter);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DirectoryWalker"/> class.
	/// </summary>
	/// <param name="fileFilter">File pattern.</param>
	/// <param name="directoryFilter">Directory pattern.</param>
	public DirectoryWalker(string fileFilter, string directoryFilter)
	{
		this.fileFilter = new PatternFilter(fileFilter);
		this.directoryFilter = new PatternFilter(directoryFilter);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DirectoryWalker"/> class.
	/// </summary>
	/// <param name="fileFilter">File filter.</param>
	public DirectoryWalker(EntryFilter fileFilter)
	{
		this.fileFilter = fileFilter;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DirectoryWalker"/> class.
	/// </summary>
	/// <param name="fileFilter">File filter.</param>
	/// <param name="directoryFilter">Directory filter.</param>
	public DirectoryWalker(EntryFilter fileFilter, EntryFilter directoryFilter)
	{
		this.fileFilter = fileFilter;
		this.directoryFilter = directoryFilter;
	}

	private bool OnDirectoryError(string path, Exception exception)
	{
		ObjectNotifier handler = this.DirectoryError;
		bool handled = handler != null;
		if (handled)
		{
			ErrorEventArgs args = new ErrorEventArgs(path, exception);
			handler(this, args);
			this.continueRunning = args.ShouldContinue();
		}
		// Returning false when no handler is set makes the caller rethrow.
		return handled;
	}

	private bool OnFileError(string path, Exception exception)
	{
		ErrorHandledHandler handler = this.FileError;
		bool handled = handler != null;
		if (handled)
		{
			ErrorEventArgs args = new ErrorEventArgs(path, exception);
			handler(this, args);
			this.continueRunning = args.ShouldContinue();
		}
		return handled;
	}

	private void OnFileFound(string path)
	{
		ConfirmHandler handler = this.FileFound;
		if (handler != null)
		{
			NotificationEventArgs args = new NotificationEventArgs(path);
			handler(this, args);
			this.continueRunning = args.IsEnabled();
		}
	}

	private void OnDirectoryVisiting(string path, bool hasMatchingFiles)
	{
		FlagRequestedHandler handler = this.DirectoryVisiting;
		if (handler != null)
		{
			FlaggedName args = new FlaggedName(path, hasMatchingFiles);
			handler(this, args);
			this.continueRunning = args.IsEnabled();
		}
	}

	/// <summary>
	/// Walks the specified directory.
	/// </summary>
	/// <param name="directory">Directory.</param>
	/// <param name="recurse">Whether to walk subdirectories.</param>
	public void Walk(string directory, bool recurse)
	{
		// continueRunning is shared by every level of the recursion, so any handler that clears it
		// stops the whole walk; resetting it here lets the walker run again.
		this.continueRunning = true;
		this.WalkDirectory(directory, recurse);
	}

	private void WalkDirectory(string directory, bool recurse)
	{
		try
		{
			string[] files = Directory.GetFiles(directory);
			bool hasMatchingFiles = false;
			for (int i = 0; i < files.Length; i++)
			{
				if (!this.fileFilter.IsMatch(files[i]))
				{
					// Non-matching entries are nulled in place so the second pass skips them
					// without testing the filter again.
					files[i] = null;
				}
				else
				{
					hasMatchingFiles = true;
				}
			}

			// Visiting is reported even when no file matches, and the handler can end the walk
			// before any file is reported.
			this.OnDirectoryVisiting(directory, hasMatchingFiles);
			if (this.continueRunning && hasMatchingFiles)
			{
				foreach (string file in files)
				{
					try
					{
						if (file != null)
						{
							this.OnFileFound(file);
							if (!this.continueRunning)
							{
								break;
							}
						}
					}
					catch (Exception exception)
					{
						if (!this.OnFileError(file, exception))
						{
							// With no file error handler the exception reaches the outer catch and
							// is reported as a directory error.
							throw;
						}
						if (!this.continueRunning)
						{
							break;
						}
					}
				}
			}
		}
		catch (Exception exception)
		{
			if (!this.OnDirectoryError(directory, exception))
			{
				throw;
			}
		}

		// Subdirectories are still listed after a failure to list files, as long as the error
		// handler allowed the walk to continue.
		if (this.continueRunning && recurse)
		{
			try
			{
				string[] directories = Directory.GetDirectories(directory);
				foreach (string subdirectory in directories)
				{
					// A null directory filter means every subdirectory is visited.
					if (this.directoryFilter == null || this.directoryFilter.IsMatch(subdirectory))
					{
						this.WalkDirectory(subdirectory, true);
						if (!this.continueRunning)
						{
							break;
						}
					}
				}
			}
			catch (Exception exception)
			{
				if (!this.OnDirectoryError(directory, exception))
				{
					throw;
				}
			}
		}
	}
}

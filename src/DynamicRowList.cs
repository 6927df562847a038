using System;
using System.Collections;
using System.Collections.Generic;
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
			// The chunk count is capped at 16 and at the item count, so the divisions below never
			// divide by zero once count is positive.
			plan.chunkCount = Math.Min(this.count, 16);
			plan.chunkLength = this.count / plan.chunkCount;
			plan.remainder = this.count % plan.chunkCount;
			int taskCount = plan.chunkCount + (plan.remainder == 0 ? 0 : 1);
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
			int start = this.index * this.plan.chunkLength;
			// Example: 40 items give chunkCount 16, chunkLength 2 and remainder 8, so 17 tasks run;
			// tasks 0 to 15 copy two items each (0 to 31) and task 16 starts at 16 * 2 = 32 and
			// copies the last 8. With fewer than 16 items each task copies exactly one.
			int end = start + (this.index < this.plan.chunkCount ? this.plan.chunkLength : this.plan.remainder);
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
		public int chunkCount;
		public int chunkLength;
		public int remainder;
	}
}

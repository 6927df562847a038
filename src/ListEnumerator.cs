using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Enumerates a list by index.
/// </summary>
internal sealed class ListEnumerator<T> : IEnumerator<T>
{
    private readonly IList<T> _list;
    private int _index = -1;

    public ListEnumerator(IList<T> list)
    {
        _list = list;
    }

    public T Current
    {
        get { return _list[_index]; }
    }

    object IEnumerator.Current
    {
        get { return Current; }
    }

    public bool MoveNext()
    {
        if (_index + 1 >= _list.Count)
            return false;

        _index++;
        return true;
    }

    public void Reset()
    {
        _index = -1;
    }

    public void Dispose()
    {
    }
}

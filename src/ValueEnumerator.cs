internal interface ValueEnumerator<T>
{
    bool MoveNext();

    T GetCurrent();

    void Dispose();
}

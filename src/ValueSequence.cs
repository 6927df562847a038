internal interface ValueSequence<T>
{
    ValueEnumerator<T> GetEnumerator();
}

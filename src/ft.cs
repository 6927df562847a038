internal static class ft
{
    /// <summary>An iterator over StringTable's key material; it yields no value.</summary>
    internal sealed class QueryContext : ValueSequence<int>, ValueEnumerator<int>
    {
        private int state;
        private int current;

        public QueryContext(int state)
        {
            this.state = state;
        }

        public int Seed { get; set; }

        public ValueEnumerator<int> GetEnumerator()
        {
            return this;
        }

        public bool MoveNext()
        {
            return false;
        }

        public int GetCurrent()
        {
            return current;
        }

        public void Dispose()
        {
        }
    }
}

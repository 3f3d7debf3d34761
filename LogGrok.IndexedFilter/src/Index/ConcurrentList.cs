using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LogGrok.IndexedFilter.Index
{
    /// <summary>
    /// A list that one thread appends to while others enumerate it; each enumeration sees the items
    /// added before it began.
    /// </summary>
    class ConcurrentList<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();

        public void Add(T item)
        {
            lock (_items)
                _items.Add(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_items)
                return _items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

using System;
using System.Collections.Generic;
using LogGrok.Storage;

namespace LogGrok.IndexedFilter.Index
{
    /// <summary>
    /// The ascending line indexes of one field value. Each full page of them goes to the paged
    /// storage; the page numbers and the first index of each page stay in memory and lead to them.
    /// </summary>
    class IndexTree
    {
        private const int PageLength = 1024;
        public const int PageSize = PageLength * sizeof(int);

        private readonly PagedStorage _storage;
        private readonly List<int> _pages = new List<int>();
        private readonly List<int> _firstIndexes = new List<int>();
        private readonly int[] _lastPage = new int[PageLength];
        private int _count;

        public IndexTree(PagedStorage storage)
        {
            _storage = storage;
        }

        public int Count
        {
            get { lock (_lastPage) return _count; }
        }

        /// <summary>
        /// Indexes must come in ascending order.
        /// </summary>
        public void Add(int index)
        {
            lock (_lastPage)
            {
                _lastPage[_count % PageLength] = index;
                _count++;
                if (_count % PageLength == 0)
                {
                    var page = _storage.ReservePage();
                    var bytes = new byte[PageSize];
                    Buffer.BlockCopy(_lastPage, 0, bytes, 0, PageSize);
                    _storage.StorePage(page, bytes);
                    _pages.Add(page);
                    _firstIndexes.Add(_lastPage[0]);
                }
            }
        }

        /// <summary>
        /// The indexes from the given one on, in ascending order, of those added before the call.
        /// </summary>
        public IEnumerable<int> GetIndexes(int from)
        {
            int count;
            int page;
            lock (_lastPage)
            {
                count = _count;
                // The last page starting at or before from is the first that can hold it.
                page = _firstIndexes.BinarySearch(from);
                page = Math.Max(page < 0 ? ~page - 1 : page, 0);
            }

            for (var position = page * PageLength; position < count; page++)
            {
                foreach (var index in LoadPage(page))
                {
                    if (position++ >= count)
                        yield break;
                    if (index >= from)
                        yield return index;
                }
            }
        }

        private int[] LoadPage(int page)
        {
            lock (_lastPage)
            {
                if (page == _pages.Count)
                    return (int[])_lastPage.Clone();

                var values = new int[PageLength];
                Buffer.BlockCopy(_storage.LoadPage(_pages[page]), 0, values, 0, PageSize);
                return values;
            }
        }
    }
}

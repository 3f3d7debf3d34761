/*
 * Caches pages of PageSize items by page number, fetching each from the provider when first read,
 * and empties the whole cache once it holds MaxPages pages. Count changes may come from the
 * provider on any thread and are posted to the synchronization context. There each one drops the
 * cached page that held the old end and raises a Reset so bound views read again. Only reads work;
 * every mutating member throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using LogGrok.Core;

namespace LogGrok.LogView.DataVirtualization
{
    /// <summary>
    /// A read-only list over an item provider for the list views. Items are fetched a page at a time
    /// as they are asked for; count growth reaches the UI thread through the synchronization context
    /// and is told as a reset.
    /// </summary>
    public class VirtualList<T> : IList, INotifyCollectionChanged
    {
        private const int PageSize = 100;
        private const int MaxPages = 100;

        private readonly IItemProvider<T> _provider;
        private readonly Dictionary<int, IList<T>> _pages = new Dictionary<int, IList<T>>();
        /// <summary>
        /// After construction this changes only in OnCountChanged, which runs through the posted
        /// callbacks.
        /// </summary>
        private int _count;

        public VirtualList(IItemProvider<T> provider, SynchronizationContext syncContext)
        {
            _provider = provider;
            _count = provider.Count;
            provider.CountChanged += count => syncContext.Post(_ => OnCountChanged(count), null);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged = delegate { };

        private void OnCountChanged(int count)
        {
            if (count == _count)
                return;
            // Only the page that held the last items can have grown.
            _pages.Remove(_count / PageSize);
            _count = count;
            // A Reset makes bound views read Count and their visible items again.
            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public int Count
        {
            get { return _count; }
        }

        public object this[int index]
        {
            get
            {
                // Example: index 250 is in page 2, which is fetched by asking for items 200 to
                // 299, and it is item 50 of that page.
                var pageNumber = index / PageSize;
                IList<T> page;
                if (!_pages.TryGetValue(pageNumber, out page))
                {
                    // Emptying every page at once keeps the cache at 100 pages of 100 items; the
                    // page asked for is fetched again just after.
                    if (_pages.Count >= MaxPages)
                        _pages.Clear();
                    _pages[pageNumber] = page = _provider.Fetch(pageNumber * PageSize, pageNumber * PageSize + PageSize - 1);
                }
                return page[index % PageSize];
            }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Looks among the fetched items only, which hold every item that is shown.
        /// </summary>
        public int IndexOf(object value)
        {
            // A value that is not a T is never found.
            if (value is T)
            {
                foreach (var page in _pages)
                {
                    var index = page.Value.IndexOf((T)value);
                    if (index >= 0)
                        return page.Key * PageSize + index;
                }
            }
            return -1;
        }

        public bool Contains(object value)
        {
            return IndexOf(value) >= 0;
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerating reads every item through the indexer, so it fetches each page in turn
            // and may empty and refill the cache on the way.
            for (var index = 0; index < Count; index++)
                yield return this[index];
        }

        public void CopyTo(Array array, int index)
        {
            for (var i = 0; i < Count; i++)
                array.SetValue(this[i], index + i);
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }
    }
}

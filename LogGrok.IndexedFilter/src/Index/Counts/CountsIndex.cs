/*
 * Takes periodic snapshots of the per-key counts held by a dictionary of IndexTree values and
 * appends each one to a concurrent list. The caller passes Add the index of the latest entry. A
 * snapshot is taken each time one more full block of Granularity (65536) entries has been passed.
 * Finish takes one last snapshot for the remainder.
 */
using System.Collections.Generic;
using System.Linq;

using Nemerle.Builtins;

namespace LogGrok.IndexedFilter.Index.Counts
{
    class CountsIndex<T>
    {
        public CountsIndex()
        {
        }

        #region Building index

        internal void Add(int lastIndex, IDictionary<T, IndexTree> indices)
        {
            // lastIndex is zero-based, so the first snapshot comes at lastIndex 65535, because
            // 65536 % 65536 == 0, and the next at 131071.
            if ((lastIndex + 1) % Granularity == 0)
                Snapshot(indices);
        }

        internal void Finish(IDictionary<T, IndexTree> indices)
        {
            Snapshot(indices);
        }

        void Snapshot(IDictionary<T, IndexTree> indices)
        {
            // ToList copies each key's Count as it is now, so the snapshot keeps these values when
            // the trees grow later.
            _countIndices.Add(
                indices.Select(kv => new Tuple<T, int>(kv.Key, kv.Value.Count)).ToList()
                );
        }

        #endregion

        public int Granularity 
        { 
            get { return 65536; } 
        }

        public ConcurrentList<List<Tuple<T, int>>> CountIndices
        {
            get { return _countIndices; }
        }        

        public readonly ConcurrentList<List<Tuple<T, int>>> _countIndices = new ConcurrentList<List<Tuple<T, int>>>();
    }
}

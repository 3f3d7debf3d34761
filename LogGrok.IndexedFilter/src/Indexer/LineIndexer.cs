using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LogGrok.Core;
using LogGrok.IndexedFilter.Index;
using LogGrok.IndexedFilter.Index.Counts;
using LogGrok.Storage;
using Nemerle.Core;

namespace LogGrok.IndexedFilter.Indexer
{
    /// <summary>
    /// The index of one log, fed by its processor: for each indexed field and each value seen, the
    /// tree of the lines holding it, and the field's counts. Pages go to one temporary file.
    /// </summary>
    public class LineIndexer : ILineIndexer
    {
        private readonly PagedStorage _storage = new PagedStorage(IndexTree.PageSize);
        private readonly list<FieldDescriptor> _fields;
        // By field position; null for a field that is not indexed.
        private readonly Dictionary<Text, IndexTree>[] _trees;
        private readonly CountsIndex<Text>[] _counts;
        private int _count;

        public LineIndexer(MetaInformation meta)
        {
            _fields = meta.Fields;
            _trees = new Dictionary<Text, IndexTree>[_fields.Count()];
            _counts = new CountsIndex<Text>[_trees.Length];
            foreach (var field in _fields.Where(f => f.IsIndexed))
            {
                var position = _fields.IndexOf(field);
                _trees[position] = new Dictionary<Text, IndexTree>();
                _counts[position] = new CountsIndex<Text>();
            }
        }

        /// <summary>
        /// Told once the last line of the log is indexed.
        /// </summary>
        public event Action Finished = () => { };

        /// <summary>
        /// How many lines are indexed so far.
        /// </summary>
        public int Count
        {
            get { return Volatile.Read(ref _count); }
        }

        public void Add(int index, ILine line)
        {
            var position = 0;
            foreach (var field in _fields)
            {
                var trees = _trees[position];
                if (trees != null)
                {
                    var value = line[field.FieldName] as Text ?? Text.Empty;
                    lock (trees)
                    {
                        IndexTree tree;
                        if (!trees.TryGetValue(value, out tree))
                            trees[value] = tree = new IndexTree(_storage);
                        tree.Add(index);
                        _counts[position].Add(index, trees);
                    }
                }
                position++;
            }
            Volatile.Write(ref _count, index + 1);
        }

        public void Finish()
        {
            for (var position = 0; position < _trees.Length; position++)
            {
                if (_trees[position] != null)
                {
                    lock (_trees[position])
                        _counts[position].Finish(_trees[position]);
                }
            }
            Finished();
        }

        internal IList<Text> GetValues(string fieldName)
        {
            var trees = TreesOf(fieldName);
            lock (trees)
                return trees.Keys.ToList();
        }

        internal IndexTree GetTree(string fieldName, Text value)
        {
            var trees = TreesOf(fieldName);
            lock (trees)
                return trees[value];
        }

        /// <summary>
        /// Each value's count and their total, as of the last snapshot: every 65536 lines and at the
        /// end of the log.
        /// </summary>
        internal CountsIndexLeaf<Text> GetCounts(string fieldName)
        {
            var position = _fields.IndexOf(FieldOf(fieldName));
            var last = _counts[position].CountIndices.LastOrDefault();
            return new CountsIndexLeaf<Text>(last ?? new List<Nemerle.Builtins.Tuple<Text, int>>());
        }

        private Dictionary<Text, IndexTree> TreesOf(string fieldName)
        {
            return _trees[_fields.IndexOf(FieldOf(fieldName))];
        }

        private FieldDescriptor FieldOf(string fieldName)
        {
            return _fields.First(f => f.FieldName == fieldName);
        }
    }
}

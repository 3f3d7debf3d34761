using System;
using System.Collections.Generic;
using System.Linq;
using LogGrok.Core;
using LogGrok.IndexedFilter.Index;
using LogGrok.IndexedFilter.Indexer;

namespace LogGrok.IndexedFilter
{
    /// <summary>
    /// Passes the lines whose indexed fields all hold ticked values; every value starts ticked.
    /// </summary>
    public class IndexedFilter : IFilter
    {
        private const int ChunkSize = 65536;

        private readonly LineIndexer _indexer;
        // The unticked values of each field.
        private readonly Dictionary<string, HashSet<Text>> _unticked = new Dictionary<string, HashSet<Text>>();

        public IndexedFilter(LineIndexer indexer)
        {
            _indexer = indexer;
            // A filter set while the log loads covered only the lines indexed then.
            _indexer.Finished += () => { if (Enabled) Changed(); };
        }

        public event Action Changed = () => { };

        public bool Enabled
        {
            get { return _unticked.Values.Any(values => values.Count > 0); }
        }

        /// <summary>
        /// Below the search filter's, so searches run over the lines that pass this one.
        /// </summary>
        public int Priority
        {
            get { return 0; }
        }

        public bool IsTicked(string fieldName, Text value)
        {
            HashSet<Text> unticked;
            return !_unticked.TryGetValue(fieldName, out unticked) || !unticked.Contains(value);
        }

        public void SetTicked(string fieldName, Text value, bool isTicked)
        {
            HashSet<Text> unticked;
            if (!_unticked.TryGetValue(fieldName, out unticked))
                _unticked[fieldName] = unticked = new HashSet<Text>();
            if (isTicked)
                unticked.Remove(value);
            else
                unticked.Add(value);
            Changed();
        }

        public void SetAllTicked(string fieldName, bool isTicked)
        {
            _unticked[fieldName] = new HashSet<Text>(isTicked ? Enumerable.Empty<Text>() : _indexer.GetValues(fieldName));
            Changed();
        }

        /// <summary>
        /// The field's values with the number of lines holding each.
        /// </summary>
        public IEnumerable<KeyValuePair<Text, int>> GetValueCounts(string fieldName)
        {
            return _indexer.GetCounts(fieldName).Counts.Select(pair => new KeyValuePair<Text, int>(pair.Field0, pair.Field1));
        }

        public int GetTotalCount(string fieldName)
        {
            return _indexer.GetCounts(fieldName).TotalCount;
        }

        public IFilteredLinesProvider GetFilteredLinesProvider()
        {
            // The trees of the ticked values of each field that has unticked ones, as they are now.
            var tickedTrees = _unticked.Where(field => field.Value.Count > 0)
                .Select(field => _indexer.GetValues(field.Key)
                    .Where(value => !field.Value.Contains(value))
                    .Select(value => _indexer.GetTree(field.Key, value))
                    .ToList())
                .ToList();
            return new FilteredLinesProvider(tickedTrees, _indexer);
        }

        private class FilteredLinesProvider : IFilteredLinesProvider
        {
            private readonly List<List<IndexTree>> _tickedTrees;
            private readonly LineIndexer _indexer;

            public FilteredLinesProvider(List<List<IndexTree>> tickedTrees, LineIndexer indexer)
            {
                _tickedTrees = tickedTrees;
                _indexer = indexer;
            }

            /// <summary>
            /// Goes through the lines a chunk at a time: every ticked value of a field marks its
            /// lines in the chunk, and a line marked by every field passes.
            /// </summary>
            public IEnumerable<LineOrProgress> GetLines(int fromIndex)
            {
                var cursors = _tickedTrees
                    .Select(trees => trees.Select(tree => tree.GetIndexes(fromIndex).GetEnumerator())
                        .Select(enumerator => Tuple.Create(enumerator, new TreeCursor(enumerator)))
                        .ToList())
                    .ToList();
                var marks = new int[ChunkSize];

                for (var chunkStart = fromIndex; chunkStart < _indexer.Count; chunkStart += ChunkSize)
                {
                    var chunkEnd = chunkStart + ChunkSize - 1;
                    Array.Clear(marks, 0, ChunkSize);
                    foreach (var field in cursors)
                    {
                        foreach (var cursor in field)
                        {
                            // A cursor that stopped at an index past the last chunk holds it as its
                            // enumerator's current one, and is asked again once a chunk reaches it.
                            if (cursor.Item1.Current <= chunkEnd)
                            {
                                foreach (var index in cursor.Item2.GetNextChunk(chunkEnd))
                                    marks[index - chunkStart]++;
                            }
                        }
                    }

                    for (var offset = 0; offset < ChunkSize; offset++)
                    {
                        if (marks[offset] == cursors.Count)
                            yield return new LineOrProgress.Line(chunkStart + offset);
                    }
                }
            }
        }
    }
}

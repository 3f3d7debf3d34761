/*
 * Holds one snapshot of (key, count) pairs and computes their sum the first time TotalCount is
 * read.
 */
using System.Collections.Generic;
using System.Linq;

using Nemerle.Builtins;

namespace LogGrok.IndexedFilter.Index.Counts
{
    class CountsIndexLeaf<T>
    {
        public CountsIndexLeaf(List<Tuple<T, int>> counts)
        {
            // The lambda reads Counts only when it runs, so setting Counts on the next line is in
            // time. The sum is cached after that first read.
            totalCount = new System.Lazy<int>( () => Counts.Sum(pair => pair.Field1) );
            Counts = counts;
        }
        
        public List<Tuple<T, int>> Counts
        {
            get { return counts; }
            private set { counts = value; }
        }

        public int TotalCount
        {
            get { return totalCount.Value; }
        }

        List<Tuple<T, int>> counts;
        readonly System.Lazy<int> totalCount;
    }
}

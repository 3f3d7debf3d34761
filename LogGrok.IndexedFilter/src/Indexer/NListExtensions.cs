/*
 * Searches an immutable Nemerle linked list from the head. It returns the zero-based position of
 * the first element equal to elem, or -1 if there is none.
 */
using Nemerle.Core;

namespace LogGrok.IndexedFilter.Indexer
{
    public static class NListExtensions
    {
        public static int IndexOf<T>(this list<T> source, T elem)
        {
            var current = source;
            var idx = 0;
            
            while(true)
            {
                // A node that is not a Cons marks the end of the list.
                var cons = current as list<T>.Cons;
                if (cons != null)
                {
                    // For a list [a, b, c], a search for c moves past two nodes and returns 2.
                    if (cons.hd.Equals(elem))
                    {
                        return idx;
                    }
                    else
                    {
                        current = cons.tl;
                        idx++;
                    }
                }
                else
                {
                    return -1;
                }
            }
        }
    }
}

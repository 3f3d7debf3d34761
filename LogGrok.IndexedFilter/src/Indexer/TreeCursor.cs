/*
 * Splits one stream of ints into chunks, each limited by a maxIndexValue. GetNextChunk yields
 * values until it meets one above the limit. It keeps that value in stored and emits it first on
 * the next call. All chunks share one enumerator and stored, so they must be consumed in order.
 */
using System;
using System.Collections.Generic;

using Nemerle.Core;

namespace LogGrok.IndexedFilter.Indexer
{
    class TreeCursor
    {
        IEnumerable<int> Enumerate(int maxIndexValue)
        {
            // Stops at the first value above the limit, so values after it stay in the enumerator
            // for later chunks.
            while (enumerator.MoveNext())
            {
                if (enumerator.Current <= maxIndexValue)
                    yield return enumerator.Current;
                else
                {
                    // This value has already been taken from the enumerator, so it is kept here or
                    // it would be lost.
                    stored = new option<int>.Some(enumerator.Current);
                    yield break;
                }
            }
        }

        public IEnumerable<int> GetNextChunk(int maxIndexValue)
        {
            var firstValue = stored as option<int>.Some;
            
            if (firstValue != null) {
                
                // With the stream 3, 7, 12 and a limit of 10, 12 is stored. A next call with limit
                // 20 yields it first, while limit 5 throws.
                if (firstValue.val <= maxIndexValue)
                {
                    // Cleared before yielding so the carried value is not emitted twice.
                    stored = option<int>.None._N_constant_object;

                    yield return firstValue.val;

                    foreach (var v in Enumerate(maxIndexValue)) 
                        yield return v;
                }
                else
                    throw new InvalidOperationException(stored.ToString());
                
            }else if (stored is option<int>.None){
                
                foreach(var v in Enumerate(maxIndexValue)) 
                    yield return v;
                
            }else throw new InvalidOperationException(stored.ToString());
        }

        public TreeCursor(IEnumerator<int> enumerator)
        {
            this.enumerator = enumerator;
        }

        readonly IEnumerator<int> enumerator;

        option<int> stored = option<int>.None._N_constant_object;
    }
}

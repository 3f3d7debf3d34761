using System.Collections.Generic;
using Nemerle.Builtins;

namespace LogGrok.LogParserBase
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The factory applied to each pair of consecutive values: 1, 4, 9 gives f(1, 4), f(4, 9).
        /// </summary>
        public static IEnumerable<R> GetDifferences<T, R>(this IEnumerable<T> values, Function<T, T, R> factory)
        {
            using (var enumerator = values.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                    yield break;

                var previous = enumerator.Current;
                while (enumerator.MoveNext())
                {
                    yield return factory.apply(previous, enumerator.Current);
                    previous = enumerator.Current;
                }
            }
        }
    }
}

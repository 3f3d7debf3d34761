using System;
using System.Collections.Generic;

namespace LogGrok.Core
{
    /// <summary>
    /// A list that may still be growing; Fetch takes inclusive bounds.
    /// </summary>
    public interface IItemProvider<T>
    {
        int Count { get; }

        IList<T> Fetch(int start, int end);

        int Search(T wildcard);

        event Action<int> CountChanged;
    }

    public interface IIndexedLineProvider
    {
        ILine GetLine(int index);
    }

    public interface ILogProcessor
    {
        /// <summary>
        /// Indexes of the lines from fromIndex on that hold the text, in ascending order, mixed with
        /// progress items that end at 100.
        /// </summary>
        IEnumerable<LineOrProgress> GetLineWithText(string text, SearchOptions options, int fromIndex);
    }

    /// <summary>
    /// Takes every line the log processor reads, in order; the indexed filter's index plugs in here.
    /// </summary>
    public interface ILineIndexer
    {
        void Add(int index, ILine line);

        void Finish();
    }

    public interface IFilter
    {
        event Action Changed;

        bool Enabled { get; }

        int Priority { get; }

        IFilteredLinesProvider GetFilteredLinesProvider();
    }

    public interface IFilteredLinesProvider
    {
        /// <summary>
        /// The indexes, from fromIndex on and in ascending order, of the lines that pass the filter.
        /// </summary>
        IEnumerable<LineOrProgress> GetLines(int fromIndex);
    }

    [Flags]
    public enum SearchOptions
    {
        None = 0,
        CaseSensitive = 1,
        RegEx = 2,
        StartsWith = 4
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using LogGrok.LogParserBase;

namespace LogGrok.Core
{
    /// <summary>
    /// Reads a log once on a background thread, keeping each line's offsets and handing each line to
    /// the indexer. Serves lines by index, all line indexes as an item provider, and searches, also
    /// over lines that are still loading. Disposing it stops the reading and closes the log.
    /// </summary>
    public class LogProcessor : ILogProcessor, IIndexedLineProvider, IItemProvider<int>, IDisposable
    {
        private static readonly TimeSpan NotifyInterval = TimeSpan.FromMilliseconds(200);

        private readonly ILineReader _reader;
        private readonly long _length;
        private readonly ILineIndexer _indexer;
        // Start and end offset of each line, in turn.
        private readonly List<long> _offsets = new List<long>();
        // Guards the offsets and the reader, whose readers may share one stream between
        // enumeration and ReadLineAt.
        private readonly object _sync = new object();
        private bool _isLoaded;
        private bool _isDisposed;

        /// <param name="length">The log's length in bytes, against which progress is measured.</param>
        public LogProcessor(ILineReader reader, long length, ILineIndexer indexer)
        {
            _reader = reader;
            _length = length;
            _indexer = indexer;
            Task.Run(() => Load());
        }

        public event Action<int> CountChanged = _ => { };

        public event Action<double> ProgressChanged = _ => { };

        /// <summary>
        /// How much of the log is read, in percent; 100 once every line is read.
        /// </summary>
        public double Progress { get; private set; }

        public int Count
        {
            get { lock (_sync) return _offsets.Count / 2; }
        }

        private void Load()
        {
            using (var lines = _reader.GetEnumerator())
            {
                var notified = DateTime.MinValue;
                while (true)
                {
                    Line line;
                    int index;
                    lock (_sync)
                    {
                        if (_isDisposed || !lines.MoveNext())
                            break;
                        line = lines.Current;
                        index = _offsets.Count / 2;
                        _offsets.Add(line.Offset);
                        _offsets.Add(line.EndOffset);
                        Monitor.PulseAll(_sync);
                    }

                    _indexer.Add(index, line);
                    if (DateTime.UtcNow - notified > NotifyInterval)
                    {
                        notified = DateTime.UtcNow;
                        Notify(Math.Min(99, 100.0 * line.EndOffset / Math.Max(_length, 1)));
                    }
                }
            }

            _indexer.Finish();
            lock (_sync)
            {
                _isLoaded = true;
                Monitor.PulseAll(_sync);
            }
            Notify(100);
        }

        private void Notify(double progress)
        {
            Progress = progress;
            CountChanged(Count);
            ProgressChanged(progress);
        }

        public ILine GetLine(int index)
        {
            lock (_sync)
                return _reader.ReadLineAt(_offsets[2 * index], _offsets[2 * index + 1]);
        }

        public IList<int> Fetch(int start, int end)
        {
            var last = Math.Min(end, Count - 1);
            return last < start ? new int[0] : Enumerable.Range(start, last - start + 1).ToArray();
        }

        public int Search(int wildcard)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<LineOrProgress> GetLineWithText(string text, SearchOptions options, int fromIndex)
        {
            var isMatch = CreateMatcher(text, options);
            for (var index = fromIndex; ; index++)
            {
                int count;
                lock (_sync)
                {
                    // Waits for the line while the log is still loading.
                    while (index >= _offsets.Count / 2 && !_isLoaded && !_isDisposed)
                        Monitor.Wait(_sync);
                    count = _offsets.Count / 2;
                }
                if (index >= count)
                    break;

                if (isMatch(GetLine(index).RawLine))
                    yield return new LineOrProgress.Line(index);
                if (index % 1000 == 999)
                    yield return new LineOrProgress.Progress(100.0 * index / count);
            }
            yield return new LineOrProgress.Progress(100);
        }

        private static Func<string, bool> CreateMatcher(string text, SearchOptions options)
        {
            var caseSensitive = (options & SearchOptions.CaseSensitive) != 0;
            if ((options & SearchOptions.RegEx) != 0)
                return new Regex(text, caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase).IsMatch;

            var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return line => line.IndexOf(text, comparison) >= 0;
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _isDisposed = true;
                _reader.Dispose();
                Monitor.PulseAll(_sync);
            }
        }
    }
}

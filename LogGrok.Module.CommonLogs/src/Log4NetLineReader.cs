/*
 * Reads Log4Net XML event records from a stream as log lines. Enumeration searches the stream for
 * the UTF-8 text "<prefix:event", and the found offsets go to GetDifferences together with a
 * LineFactory, which receives a start and end offset for each record. The factory reads those
 * bytes, decodes them as UTF-8 and builds a Log4NetLine whose Time is the time of day of the
 * parsed timestamp. ReadLineAt does the same for one known span. Each line parses its raw text
 * with the supplied parser on first use and caches the result, and the reader owns and disposes
 * the stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LogGrok.Core;
using LogGrok.LogParserBase;

using FieldsParser = Nemerle.Builtins.Function<string, Nemerle.Builtins.Tuple<System.DateTime, System.Collections.Generic.Dictionary<string, LogGrok.Core.Text>>>;
using ParsedFields = Nemerle.Builtins.Tuple<System.DateTime, System.Collections.Generic.Dictionary<string, LogGrok.Core.Text>>;

namespace LogGrok.Module.CommonLogs
{
    /* An implementation of ILineReader for reading logs written with Log4Net's
     * XmlLayout. This isn't a complete Log4Net parser because it doesn't handle
     * the file's "outer XML" (that Log4Net omits).
     *
     * Format is:
     *   <log4j:event xmlns:log4j="http://jakarta.apache.org/log4j/"
     *                logger="System.Web.ApplicationShutdownException"
     *                timestamp="1187142659506"
     *                level="INFO"
     *                thread="5">
     *     <log4j:message>Application is shutting down.
     *   Shutdown reason:&#xD;
     *           Unknown
     *</log4j:message>
     *</log4j:event>
     */
    internal class Log4NetLineReader : IDisposable, IEnumerable<Line>, IEnumerable, ILineReader
    {
        /// <summary>
        /// One stream, shared by enumeration and ReadLineAt, both of which move its position.
        /// </summary>
        private readonly Stream _stream;
        private readonly string _prefix;
        private readonly FieldsParser _parser;
        private bool _disposed;

        public Log4NetLineReader(Nemerle.Builtins.Function<Stream> streamFactory,
                                 string prefix,
                                 FieldsParser parser)
        {
            if (parser == null)
                throw new ArgumentNullException("parser");
            if (prefix == null)
                throw new ArgumentNullException("prefix");
            if (streamFactory == null)
                throw new ArgumentNullException("streamFactory");

            // The factory is called once, here, so the stream exists from construction until
            // Dispose.
            _stream = streamFactory.apply();
            _prefix = prefix;
            _parser = parser;
        }

        public ILine GetLastLine()
        {
            // Nothing is read from the stream; if this line's fields are asked for, the parser
            // receives an empty string.
            return new Log4NetLine(TimeSpan.Zero, string.Empty, _parser);
        }

        public ILine ReadLineAt(long beginOffset, long endOffset)
        {
            _stream.Seek(beginOffset, SeekOrigin.Begin);
            // Convert.ToInt32 throws OverflowException for spans longer than int.MaxValue bytes,
            // and a negative span fails when the buffer is allocated.
            var length = Convert.ToInt32(checked(endOffset - beginOffset));
            var buffer = new byte[length];
            // Read may return fewer bytes than requested, so it is called until the span is read
            // or the stream ends.
            var read = _stream.ReadFully(buffer, length);
            var s = Encoding.UTF8.GetString(buffer, 0, read);
            var line = new Log4NetLine(TimeSpan.Zero, s, _parser);
            // Parsing happens here and is cached on the line; only the time of day is kept, so the
            // date part of the timestamp is not in Time.
            line.Time = line.GetFields().Field0.TimeOfDay;
            line.RawLine = s;
            line.Offset = beginOffset;
            line.EndOffset = endOffset;
            return line;
        }

        public IEnumerator<Line> GetEnumerator()
        {
            // With prefix "log4j" the search text is "<log4j:event", the opening tag shown in the
            // format above.
            var prefix = "<" + _prefix + ":event";

            var lineFactory = new LineFactory(this);

            // Can only search an utf8 text.
            var offsets = FileSearch.GetOffsetsWithUtf8Text(_stream, prefix, SearchOptions.StartsWith, 0L);

            return EnumerableExtensions.GetDifferences<long, Log4NetLine>(offsets, lineFactory).GetEnumerator();
        }

        public virtual IEnumerator NonGenericGetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return NonGenericGetEnumerator();
        }

        private void DisposeDisposableFields()
        {
            if (_stream != null)
                _stream.Dispose();
        }

        /// <summary>
        /// The _disposed flag makes repeated calls do nothing; the stream is released only when
        /// called with disposing true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                    DisposeDisposableFields();
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected internal class Log4NetLine : Line
        {
            /// <summary>
            /// Separate flag, so a cached default-valued tuple is not mistaken for "not yet
            /// parsed".
            /// </summary>
            private bool _isCached;
            private ParsedFields _cachedValue;
            private TimeSpan _time;
            private readonly string _rawLine;
            private readonly FieldsParser _parser;

            public override TimeSpan Time
            {
                get { return _time; }
                set { _time = value; }
            }

            internal ParsedFields GetFields()
            {
                if (!_isCached)
                {
                    _cachedValue = _parser.apply(_rawLine);
                    _isCached = true;
                }
                return _cachedValue;
            }

            public override object this[string s]
            {
                get
                {
                    var parsed = GetFields();
                    var timestamp = parsed.Field0;
                    var fields = parsed.Field1;
                    // The "timestamp" key returns the whole DateTime as a string, date included;
                    // any other missing key returns Text.Empty instead of throwing.
                    if (s == "timestamp")
                        return timestamp.ToString();
                    else
                        return fields.ContainsKey(s) ? fields[s] : Text.Empty;
                }
            }

            public Log4NetLine(TimeSpan time, string rawLine, FieldsParser parser)
            {
                Time = time;
                _rawLine = rawLine;
                _parser = parser;
            }
        }

        private sealed class LineFactory : Nemerle.Builtins.Function<long, long, Log4NetLine>
        {
            private readonly Log4NetLineReader _reader;
            /// <summary>
            /// Reused across records and replaced only when a record is longer, so it can hold
            /// stale bytes past the current record; that is why decoding below stops at the count
            /// read.
            /// </summary>
            private byte[] _buffer = new byte[1024];

            public LineFactory(Log4NetLineReader reader)
            {
                _reader = reader;
            }

            public override Log4NetLine apply(long start, long end)
            {
                var stream = _reader._stream;
                // Saved and restored after reading, so the record read leaves the stream position
                // as the caller of this factory had it.
                var originalPosition = stream.Position;
                stream.Seek(start, SeekOrigin.Begin);
                var length = Convert.ToInt32(checked(end - start));
                // For example, a 3000-byte record replaces the 1024-byte buffer, and later shorter
                // records reuse the 3000-byte one.
                if (_buffer.Length < length)
                    _buffer = new byte[length];
                // Read may return fewer bytes than requested, so it is called until the record is
                // read or the stream ends, and only the bytes read are decoded.
                var read = stream.ReadFully(_buffer, length);
                stream.Position = originalPosition;
                var s = Encoding.UTF8.GetString(_buffer, 0, read);
                var line = new Log4NetLine(TimeSpan.Zero, s, _reader._parser);
                // Same construction as ReadLineAt, so a line built during enumeration and one read
                // again by its offsets get the same Time and raw text.
                line.Time = line.GetFields().Field0.TimeOfDay;
                line.RawLine = s;
                line.Offset = start;
                line.EndOffset = end;
                return line;
            }
        }
    }
}

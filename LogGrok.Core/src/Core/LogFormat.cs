using System;
using System.IO;
using LogGrok.LogParserBase;
using Nemerle.Builtins;

namespace LogGrok.Core
{
    /// <summary>
    /// A log format: its fields, a test of whether a file's content is in it, and how to read it.
    /// </summary>
    public class LogFormat
    {
        private readonly Func<Stream, bool> _isOfFormat;
        private readonly Func<Function<Stream>, ILineReader> _createReader;

        public LogFormat(MetaInformation meta, Func<Stream, bool> isOfFormat, Func<Function<Stream>, ILineReader> createReader)
        {
            Meta = meta;
            _isOfFormat = isOfFormat;
            _createReader = createReader;
        }

        public MetaInformation Meta { get; private set; }

        public bool IsOfFormat(Stream stream)
        {
            return _isOfFormat(stream);
        }

        /// <summary>
        /// The factory opens a new stream over the log on each call.
        /// </summary>
        public ILineReader CreateReader(Function<Stream> streamFactory)
        {
            return _createReader(streamFactory);
        }
    }
}

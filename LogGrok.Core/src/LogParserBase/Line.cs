using System;
using LogGrok.Core;

namespace LogGrok.LogParserBase
{
    /// <summary>
    /// A line as a reader makes it: [Offset, EndOffset) are its bytes in the log. RawLine is the text
    /// set on it, or else what GetRawLine gives.
    /// </summary>
    public abstract class Line : ILine
    {
        private string _rawLine;

        public long Offset { get; set; }

        public long EndOffset { get; set; }

        public abstract object this[string s] { get; }

        public abstract TimeSpan Time { get; set; }

        public string RawLine
        {
            get { return _rawLine ?? GetRawLine(); }
            set { _rawLine = value; }
        }

        public virtual string GetRawLine()
        {
            return string.Empty;
        }
    }
}

using System;
using System.Collections.Generic;
using LogGrok.Core;

namespace LogGrok.LogParserBase
{
    /// <summary>
    /// Enumerates a log's lines once, in order, and reads any of them again by its offsets.
    /// </summary>
    public interface ILineReader : IEnumerable<Line>, IDisposable
    {
        ILine ReadLineAt(long beginOffset, long endOffset);
    }
}

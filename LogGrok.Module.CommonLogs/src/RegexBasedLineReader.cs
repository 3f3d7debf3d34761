/*
 * Reads log lines from a stream and keeps only those that one of a list of regular expressions
 * matches, exposing each line's named groups as encoded text. Enumeration pulls byte chunks with
 * line ranges from a BufferStreamReader, decodes each range, tries the regexes in order and stamps
 * the first match with absolute byte offsets. ReadLineAt instead seeks a second stream to a known
 * offset range and parses that text again. Both paths build RegexBasedLine objects from the
 * match's group positions and a cached group-name map, and take the time from a Time group;
 * Dispose closes both streams.
 */
namespace LogGrok.Module.CommonLogs {
  using System;
  using System.IO;
  using System.Text;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Collections;
  using System.Text.RegularExpressions;
  using System.Collections.Generic;
  using LogGrok.LogParserBase;
  using LogGrok.Core;
  
  internal class RegexBasedLineReader : IDisposable, IEnumerable<Line>, IEnumerable, ILineReader
  {
    /// <summary>
    /// Shared single instance returned whenever no regex matches or no real line exists.
    /// </summary>
    public static readonly Line EmptyLine = new EmptyLinePrivate();
    
    /// <summary>
    /// Compiled once per reader; reads the Match field named "_matches", whose per-group arrays
    /// hold the group's start at [0] and length at [1], as RegexBasedLine uses them.
    /// </summary>
    private readonly Func<Match, int[][]> _matchesGetter = GetFieldAccessor<Match, int[][]>("_matches");

    private readonly Stream _lineStream;
    private readonly BufferStreamReader _streamReader;
    private readonly Nemerle.Core.list<Regex> _regexes;
    private readonly MetaInformation _meta;

    public RegexBasedLineReader(Nemerle.Builtins.Function<Stream> streamFactory, Encoding encoding, Nemerle.Core.list<Regex> regexes, MetaInformation meta)
    {
      if (streamFactory == null)
        throw new ArgumentNullException("streamFactory");

      // The factory is called twice so sequential enumeration and random access through ReadLineAt
      // each get their own stream and position.
      Stream stream = streamFactory.apply();
      
      this._meta = meta;
      this._streamReader = new BufferStreamReader(stream, encoding);
      this._lineStream = streamFactory.apply();
      this._regexes = regexes;
    }
    
    
    public ILine GetLastLine()
    {
      // Always the shared empty line, whatever the stream holds.
      return EmptyLine;
    }
    
    
    /// <summary>
    /// Merges runs of elements: the first is converted, each later one for which needCombine holds
    /// is folded into the current result, and any other element yields the current result and
    /// starts a new one. With needCombine testing for a leading space, "a", " b", "c" gives
    /// combine(convert("a"), " b") and convert("c"). An empty source yields nothing.
    /// </summary>
    private static IEnumerable<U> Combine<T, U>(IEnumerable<T> source, Nemerle.Builtins.Function<T, U> convert, Nemerle.Builtins.Function<T, bool> needCombine, Nemerle.Builtins.Function<U, T, U> combine)
    {
      IEnumerator<T> enumerator = source.GetEnumerator();
      if (enumerator.MoveNext())
      {
        U current = convert.apply(enumerator.Current);
        while (enumerator.MoveNext())
        {
          if (needCombine.apply(enumerator.Current))
            current = combine.apply(current, enumerator.Current);
          else
          {
            yield return current;

            current = convert.apply(enumerator.Current);
          }
        }
        yield return current;
      }
    }
    
    
    public IEnumerator<Line> GetEnumerator()
    {
      Encoding encoding = _streamReader.Encoding;
      
      // Lazy: no bytes are read until the returned enumerator is advanced.
      return _streamReader.ReadBuffers()
        .Select(chunk =>
          {
            // Each chunk carries its line ranges as (begin, length) pairs into buffer, and
            // startOffset, the stream position of buffer[0].
            byte[] buffer = chunk.Field1;
            long startOffset = chunk.Field2;

            return chunk.Field0
              .Select(range =>
                {
                  int begin = range.Field0;
                  int length = range.Field1;

                  string text = encoding.GetString(buffer, begin, length);
                  
                  // Only the first regex that matches builds the line; a range no regex matches
                  // gives null and is dropped by the Where below.
                  return _regexes
                    .Select(r => new Nemerle.Builtins.Tuple<Match, Regex>(r.Match(text), r))
                    .Where(m => m.Field0.Success)
                    .Select(m =>
                      {
                        Line line = this.CreateLine(m, text, buffer, begin, true);
                        
                        // Offsets are absolute: a chunk at 4096 with a range at begin 10, length
                        // 20 gives Offset 4106 and EndOffset 4126.
                        line.Offset = checked(begin + startOffset);
                        line.EndOffset = checked(begin + length + startOffset);
                        return line;
                      })
                    .FirstOrDefault();
                })
              .Where(line => line != null);
          })
        .SelectMany(lines => lines)
        .GetEnumerator();
    }
    
    public IEnumerator NonGenericGetEnumerator()
    {
      return GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.NonGenericGetEnumerator();
    }

    private static Nemerle.Builtins.Tuple<string, byte[]> ReadTextAt(Encoding encoding, Stream stream, long beginOffset, long endOffset)
    {
      // The checked cast throws OverflowException if the range spans more than int.MaxValue bytes.
      int length = checked((int)(endOffset - beginOffset));
      
      byte[] buffer = new byte[length];
      
      stream.Position = beginOffset;
      
      // Read may return fewer bytes than requested, so it is called until the range is read or the
      // stream ends; only the bytes actually read are decoded.
      length = stream.ReadFully(buffer, length);
      
      // Trailing newline characters are stripped from the text; the raw buffer is returned as well
      // because the line later encodes group text into it from index 0.
      return new Nemerle.Builtins.Tuple<string, byte[]>(encoding.GetString(buffer, 0, length).TrimEnd(Environment.NewLine.ToCharArray()), buffer);
    }

    public ILine ReadLineAt(long beginOffset, long endOffset)
    {
      Nemerle.Builtins.Tuple<string, byte[]> textAndBuffer = ReadTextAt(_streamReader.Encoding, this._lineStream, beginOffset, endOffset);
      
      // If no regex matches the text, this returns EmptyLine.
      Line res = this.CreateLine(textAndBuffer.Field0, textAndBuffer.Field1, 0, false);
      
      res.Offset = beginOffset;
      
      res.EndOffset = endOffset;        
      
      return res;
    }

    private static Func<T, R> GetFieldAccessor<T, R>(string fieldName)
    {
      ParameterExpression parameterExpression = Expression.Parameter(typeof(T), "arg");
      MemberExpression memberExpression = Expression.Field(parameterExpression, fieldName);
      // Expression.Field resolves the field by name on T at run time, so a missing field fails
      // here, when the reader is constructed.
      LambdaExpression lambda = Expression.Lambda(typeof(Func<T, R>), memberExpression, new[] { parameterExpression });

      return (Func<T, R>)lambda.Compile();
    }
    
    /// <summary>
    /// Created on first use and filled per regex, so each regex's group map is built once for the
    /// reader's lifetime.
    /// </summary>
    private Nemerle.Collections.Hashtable<Regex, Dictionary<string, int>> _cache;

    private Dictionary<string, int> GetGroupNamesMapping(Regex regex)
    {
      if (_cache == null)
        _cache = new Nemerle.Collections.Hashtable<Regex, Dictionary<string, int>>();

      Dictionary<string, int> actualResult;
      if (_cache.TryGetValue(regex, out actualResult))
        return actualResult;

      // GetGroupNames and GetGroupNumbers list groups in the same order, so zipping pairs each
      // name with its number; the number is later used as an index into the match's group arrays.
      Dictionary<string, int> res =
        regex.GetGroupNames()
        .Zip(regex.GetGroupNumbers(), (name, num) => new { Name = name, Number = num })
        .ToDictionary(p => p.Name, p => p.Number);
      _cache[regex] = res;
      return res;
    }
    
    private Nemerle.Builtins.Tuple<Match, Regex> Match(string lineText)
    {
      // Returns the first successful (match, regex) pair in list order, or null when none matches.
      return _regexes
        .Select(r => new Nemerle.Builtins.Tuple<Match, Regex>(r.Match(lineText), r))
        .FirstOrDefault(m => m.Field0.Success);
    }

    private Line CreateLine(Nemerle.Builtins.Tuple<Match, Regex> matchAndRegex, string lineText, byte[] buffer, int startIndex, bool onlyIndexed)
    {
      if (matchAndRegex == null)
        return EmptyLine;

      int[][] matches = _matchesGetter(matchAndRegex.Field0);
        
      // The line shares the match's group arrays and changes them in place the first time each
      // group is read.
      var line = new RegexBasedLine(this.Encoding, lineText, matches, buffer, startIndex, GetGroupNamesMapping(matchAndRegex.Field1));
      // The line's time of day is its Time field; a line without one keeps zero.
      TimeSpan time;
      TimeSpan.TryParse(line["Time"].ToString(), System.Globalization.CultureInfo.InvariantCulture, out time);
      line.Time = time;
      return line;
    }

    private Line CreateLine(string lineText, byte[] buffer, int startIndex, bool onlyIndexed)
    {
      Nemerle.Builtins.Tuple<Match, Regex> lineresult = _regexes
                     .Select(r => new Nemerle.Builtins.Tuple<Match, Regex>(r.Match(lineText), r))
                     .FirstOrDefault(m => m.Field0.Success);
                     
      return this.CreateLine(lineresult, lineText, buffer, startIndex, false);
    }
    
    /// <summary>
    /// The encoding is taken from the stream reader, so decoding and re-encoding group text use the
    /// same one.
    /// </summary>
    private Encoding Encoding
    {
      get
      {
        return _streamReader.Encoding;
      }
    }
    
    
    /// <summary>
    /// Holds one parsed line and turns group character positions into byte ranges of the buffer
    /// lazily, on first access per group.
    /// </summary>
    protected internal class RegexBasedLine : Line
    {
      private readonly Encoding _encoding;
      private readonly string _rawLine;
      private readonly int[][] _matchs;
      private readonly byte[] _buffer;
      /// <summary>
      /// Not readonly: each first access to a group moves it past the bytes just written.
      /// </summary>
      private int _startIndex;
      private readonly Dictionary<string, int> _groupNameMapping;

      public RegexBasedLine(Encoding encoding, string rawLine, int[][] matchs, byte[] buffer, int startIndex, Dictionary<string, int> groupNameMapping)
      {
        _encoding = encoding;
        _rawLine = rawLine;
        _matchs = matchs;
        _buffer = buffer;
        _startIndex = startIndex;
        _groupNameMapping = groupNameMapping;
      }
      
      public override object this[string s]
      {
        get
        {
          int index;
          
          // Names not in the regex give Text.Empty rather than an exception.
          if (_groupNameMapping.TryGetValue(s, out index))
          {
            int[] match = _matchs[index];

            // A non-negative length marks a group not yet converted. Its characters are encoded
            // into the buffer at _startIndex, and the entry is rewritten as byte offset and
            // negated byte length. Example: a 3-byte group with _startIndex 100 writes bytes 100
            // to 102, sets _startIndex to 103, stores [100, -3] and returns 100..103; a later read
            // gives 100 to 100 - (-3) = 103 without encoding again. A zero-length group stays at 0
            // and is encoded again, with no effect, on each read.
            if (match[1] >= 0)
            {
              int newOffset = _startIndex;
              int length = _encoding.GetBytes(_rawLine, match[0], match[1], _buffer, _startIndex);
              _startIndex = checked(_startIndex + length);

              match[0] = newOffset;
              match[1] = checked(length * -1);
              
              return new LogGrok.Core.TextWithEncoding(newOffset, _startIndex, _buffer, _encoding);
            }
            else
              return new LogGrok.Core.TextWithEncoding(match[0], checked(match[0] - match[1]), _buffer, _encoding);
          }
          else
            return LogGrok.Core.Text.Empty;
        }
      }

      public override TimeSpan Time
      {
        get;
        set;
      }
      
      public override string GetRawLine()
      {
        return _rawLine;
      }
    }
    
    private class EmptyLinePrivate : Line
    {
      public EmptyLinePrivate()
      {
      }
      
      public override object this[string _s]
      {
        get
        {
          return LogGrok.Core.Text.Empty;
        }
      }
      
      public override TimeSpan Time
      {
        get;
        set;
      }
      
      
      public override string GetRawLine()
      {
        return string.Empty;
      }

    }
    
    
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
    
    
    /// <summary>
    /// The _disposed flag makes repeated calls no-ops; both streams are closed only when called
    /// from Dispose, not from a finalizer.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          if (_lineStream != null)
            _lineStream.Dispose();
          if (_streamReader != null)
            _streamReader.Dispose();
        }
        _disposed = true;
      }
    }
    
    private bool _disposed;
  }
}

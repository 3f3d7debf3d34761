/*
 * Splits a byte stream into lines without decoding it: ReadBuffers skips any byte-order mark,
 * fills 4 MiB buffers, finds CR and LF characters a 64-bit word at a time, and turns their
 * positions into (start, length) ranges inside each buffer. GetPatterns builds per-lane masks for
 * the encoding's character width, FindCrlfPositionInBuffer uses them to locate breaks, and
 * MergeCrlfs groups the breaks into line ranges and ranges for runs of extra breaks. Read and
 * ReadStrings sit on top and turn those ranges into absolute stream offsets or decoded strings.
 * Every pass runs through the one stream's position, which each pass resets to the start.
 */
namespace LogGrok.Module.CommonLogs {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;
    using LogGrok.LogParserBase;
    using IntRange = Nemerle.Builtins.Tuple<int, int>;
    using LongRange = Nemerle.Builtins.Tuple<long, long>;
    using BufferChunk = Nemerle.Builtins.Tuple<System.Collections.Generic.IEnumerable<Nemerle.Builtins.Tuple<int, int>>, byte[], long>;
    using Patterns = Nemerle.Builtins.Tuple<ulong, ulong, ulong, ulong>;
    
    public class BufferStreamReader : IDisposable
    {
        /// <summary>
        /// Both arguments are required, and the reader takes the stream over: Dispose disposes it.
        /// </summary>
        public BufferStreamReader(Stream stream, Encoding encoding)
        {
            if (encoding == null) throw new ArgumentNullException("encoding");
            if (stream == null) throw new ArgumentNullException("stream");
            _stream = stream;
            _encoding = new Lazy<Encoding>(() => encoding);
        }
        /// <summary>
        /// Both fields share offset 0, so writing Bytes and reading Longs gives the same array
        /// object seen as ulong[], with no copy; FindCrlfPositionInBuffer reads it only up to the
        /// number of words its byte count covers.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct UnionArray
        {            
            [FieldOffset(0)]
            public byte[] Bytes;            
            [FieldOffset(0)]
            public readonly ulong[] Longs;
                    
            
            public static ulong[] ToLongs(byte[] bytes)
            {        
                UnionArray unions = default(UnionArray);
                unions.Bytes = bytes;
                return unions.Longs;
            }
        }
        public Encoding Encoding
        {
            get
            {
                return _encoding.Value;
            }
        }
        /// <summary>
        /// Turns each chunk's buffer-relative ranges into absolute [start, end) stream offsets; a
        /// range (10, 5) in a chunk at 4121 becomes (4131, 4136).
        /// </summary>
        public IEnumerable<LongRange> Read()
        {
            return ReadBuffers()
                      .SelectMany(chunk => chunk.Field0.Select(range => new LongRange(range.Field0 + chunk.Field2, range.Field0 + chunk.Field2 + range.Field1)));
        }
        
        /// <summary>
        /// Decodes each range from its chunk's buffer with the reader's encoding; a blank-line
        /// range from MergeCrlfs covers break bytes, so its string holds those breaks.
        /// </summary>
        public IEnumerable<string> ReadStrings()
        {
            return ReadBuffers()
                .Select(chunk => chunk.Field0.Select(range => Encoding.GetString(chunk.Field1, range.Field0, range.Field1)))
                .SelectMany(strings => strings);
        }
        /// <summary>
        /// Compares l bytes of b from bPos with a1 and a2 at once and stops as soon as the current
        /// byte differs from both; the result comes from the flags of the last byte compared. With
        /// l = 1 it tests that the byte equals a1[0] or a2[0], and with l = 0 it returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool Compare(byte[] a1, byte[] a2, byte[] b, int bPos, int l)
        {
            int i = 0;
            bool isEqual1 = true;
            bool isEqual2 = true;
            while (i < l && (isEqual1 || isEqual2))
            {
                byte bi = b[i + bPos];
                isEqual1 = a1[i] == bi;
                isEqual2 = a2[i] == bi;
                ++i;
            }                
            
            return isEqual1 || isEqual2;
        }
        /// <summary>
        /// For UTF-8 and a buffer beginning "\r\n\r\nab" this gives 4; ReadBuffers uses it to drop
        /// break bytes left at the start of a buffer.
        /// </summary>
        private int GetLeadingCrlfCount(byte[] r, byte[] n, byte[] byteBuffer, int bytesRead, int crSize)
        {
            // Counts the leading bytes taken by CR and LF characters, moving one character at a time.
            return Enumerable.Range(0, bytesRead / crSize).TakeWhile(c => Compare(r, n, byteBuffer, c * crSize, crSize)).Count() * crSize;
        }
        
        /// <summary>
        /// Each enumeration restarts at the beginning through SkipPreamble and moves the shared
        /// stream position, so two enumerations run interleaved would move each other's reads.
        /// </summary>
        public IEnumerable<BufferChunk> ReadBuffers()
        {
            Trace.TraceInformation("Start read file");
            SkipPreamble();
            Encoding encoding = Encoding;
            // position is the stream offset of byteBuffer[0], which consumers add to a chunk's
            // ranges.
            long position = _stream.Position;
            int crSize = Encoding.GetByteCount("\r");
            byte[] r = encoding.GetBytes("\r");
            byte[] n = encoding.GetBytes("\n");
            Patterns patterns = GetPatterns(r, n);
            ulong rPattern = patterns.Field0;
            ulong nPattern = patterns.Field1;
            ulong minusPattern = patterns.Field2;
            ulong andPattern = patterns.Field3;
            // Stops once no more than crSize bytes remain, so a lone trailing break left after the
            // last rewind yields nothing. For UTF-8 "ab\r\n" (length 4) the first pass gives [(0,
            // 2)], rewinds to 3, and 3 < 3 ends the loop.
            while (position < _stream.Length - crSize)
            {
                // A fresh array each pass, because every yielded chunk keeps a reference to its
                // buffer; reusing one would overwrite chunks a caller still holds.
                byte[] byteBuffer = new byte[4194304];
                
                // Read may return fewer bytes than requested, so the buffer is filled until the
                // stream ends: a short read would otherwise end a line early.
                int bytesRead = _stream.ReadFully(byteBuffer, byteBuffer.Length);
                IntRange[] rangesInBuffer = GetRangesBuffer(byteBuffer, bytesRead, rPattern, nPattern, minusPattern, andPattern);
                // No line end was found, either because the buffer has no break or has breaks only
                // at its start; what follows those leading breaks becomes one range and the stream
                // is not rewound. For "ab\r\ncd", the pass at 3 reads "\ncd", drops the LF and
                // yields (1, 2), which is "cd".
                if (rangesInBuffer.Length == 0)
                {
                    int l = GetLeadingCrlfCount(r, n, byteBuffer, bytesRead, crSize);
                    if (l < bytesRead)
                    {
                        yield return new BufferChunk(new[] { new IntRange(l, bytesRead - l) }, byteBuffer, position);
                    }
                    position += bytesRead;
                }
                else
                {
                    // Ranges end at the last break, so the stream is rewound just past that break's
                    // first character and the unfinished tail is read again at the start of the
                    // next buffer. A chunk at 0 whose last range is (4000, 120) continues from 4121.
                    IntRange last = rangesInBuffer[rangesInBuffer.Length - 1];
                    int lastPosition = last.Field0 + last.Field1;
                    yield return new BufferChunk(rangesInBuffer, byteBuffer, position);
                    
                    position += lastPosition + crSize; 
                    _stream.Position = position;
                }
            }
            Trace.TraceInformation("End read file");
        }
        
        private IntRange[] GetRangesBuffer(byte[] buffer, int length, ulong rPattern, ulong nPattern, ulong minusPattern, ulong andPattern)
        {
            return MergeCrlfs(FindCrlfPositionInBuffer(buffer, length, rPattern, nPattern, minusPattern, andPattern)).ToArray();
        }
        
        /// <summary>
        /// Walks break positions in order. A break more than one character after the previous one
        /// closes a line from lineStart; a break directly after another raises crlfCount and moves
        /// lineStart past itself. Before a line is emitted, a pending run of extra breaks is
        /// emitted from firstCrlf. With one-byte "a\r\n\r\nb\r\n" the positions 1, 2, 3, 4, 6, 7
        /// give (0,1), (1,2), (5,1). Breaks after the last line are never emitted; ReadBuffers
        /// reads them again.
        /// </summary>
        private IEnumerable<IntRange> MergeCrlfs(IEnumerable<int> source)
        {
            int charLength = Encoding.GetBytes("\r").Length;

            // With no breaks nothing is yielded, and ReadBuffers treats the whole buffer as one
            // line.
            if (source.Any()) 
            {
                int firstCrlf = 0;
                // As right after a line's break one character before the buffer: a buffer that
                // continues the stream starts just past such a break's first character, and a
                // break right after a one-character first line still closes that line.
                int crlfCount = -1;
                int lineStart = 0;
                int lastCrlf = -charLength;
                
                foreach (int crlfPosition in source)
                {
                    if (crlfPosition - lastCrlf > charLength)
                    {
                        // Splits the run into ranges of length at most two: crlfCount 5 gives
                        // (firstCrlf, 2), (firstCrlf + 2, 2), (firstCrlf + 4, 1).
                        while (crlfCount > 0)
                        {
                            if (crlfCount < 3)
                            {
                                yield return new IntRange(firstCrlf, crlfCount);
                                crlfCount = 0;
                            }
                            else
                            {
                                yield return new IntRange(firstCrlf, 2);
                                firstCrlf += 2;
                                crlfCount = crlfCount - 2;
                            }
                        }
                        yield return new IntRange(lineStart, crlfPosition - lineStart);
                        firstCrlf = crlfPosition;
                        crlfCount = -1;
                        lineStart = (firstCrlf + charLength); 
                    }
                    else
                    {
                        ++crlfCount;
                        lineStart = (lineStart + charLength); 
                    }
                    lastCrlf = crlfPosition; 
                }
            }
        }
        
        /// <summary>
        /// Leaves the stream just after the encoding's byte-order mark when the stream starts with
        /// it, otherwise at 0; an empty preamble reads nothing and the position stays 0.
        /// </summary>
        private void SkipPreamble()
        {
            _stream.Position = 0;
            byte[] preamble = Encoding.GetPreamble();
            byte[] buffer = new byte[preamble.Length];
            int readBytes = _stream.Read(buffer, 0, buffer.Length);
            if (readBytes < buffer.Length || !Compare(preamble, preamble, buffer, 0, preamble.Length))
            {
                _stream.Position = 0;
            }
        }
        
        /// <summary>
        /// Yields the absolute offset of every CR or LF character and then the stream length as a
        /// last entry; each Read result is scanned as it arrives and position advances by the bytes
        /// actually read.
        /// </summary>
        private IEnumerable<long> FindCrlfs(Encoding encoding)
        {
            SkipPreamble();
            long position = _stream.Position;
            byte[] byteBuffer = new byte[4194304];
            Patterns patterns = GetPatterns(encoding.GetBytes("\r"), encoding.GetBytes("\n"));
            ulong rPattern = patterns.Field0;
            ulong nPattern = patterns.Field1;
            ulong minusPattern = patterns.Field2;
            ulong andPattern = patterns.Field3;
            while (position < _stream.Length - 1)
            {
                int bytesRead = _stream.Read(byteBuffer, 0, byteBuffer.Length);
                foreach (int pos in FindCrlfPositionInBuffer(byteBuffer, bytesRead, rPattern, nPattern, minusPattern, andPattern))
                    yield return pos + position;
                position += bytesRead;
            }
            yield return _stream.Length;
        }
        
        /// <summary>
        /// Returns buffer offsets of CR or LF characters in the first length bytes, testing only
        /// offsets that are multiples of the character width, so buffer[0] must sit on a character
        /// boundary; ReadBuffers keeps that by restarting at a break offset plus crSize.
        /// </summary>
        private IEnumerable<int> FindCrlfPositionInBuffer(byte[] buffer, int length, ulong rPattern, ulong nPattern, ulong minusPattern, ulong andPattern)
        {
            int mod = length % 8;
            byte[] fixedBuffer;
            // A length of 4,194,300 is copied into a 4,194,304-byte array so the last word can be
            // read whole; a full 4,194,304-byte read is used in place.
            if (mod == 0)
                fixedBuffer = buffer;
            else
            {
                fixedBuffer = new byte[length + 8 - mod];
                Buffer.BlockCopy(buffer, 0, fixedBuffer, 0, length);
            }
            byte[] r = Encoding.GetBytes("\r");
            byte[] n = Encoding.GetBytes("\n");
            int rLength = r.Length;
            
            ulong[] ints = UnionArray.ToLongs(fixedBuffer);                                   
            // Reads every word; a last partial word is zero-padded in the copy, so its breaks count too.
            for (int idx = 0; idx < (length + 7) / 8; ++idx) 
            {
                ulong v = ints[idx];
                ulong maskedN = v ^ nPattern;
                bool found;
                // Zero-lane test: a lane of maskedN is zero exactly where v holds the pattern
                // character, and (x - ones-per-lane) & ~x & 0x80-per-lane is nonzero only when
                // some lane of x is zero. For one-byte encodings these constants are
                // 0x0101010101010101 and 0x8080808080808080. A hit only says the word holds a
                // break; the loop below finds where.
                if ((maskedN - minusPattern & ~maskedN & andPattern) != 0UL)
                {
                    found = true;
                }
                else
                {
                    ulong maskedR = v ^ rPattern;
                    found = (maskedR - minusPattern & ~maskedR & andPattern) != 0UL;
                }
                // At least one lane holds a break, so each character slot of the word is checked
                // with Compare: eight slots for one-byte encodings, four for two-byte ones.
                if (found)
                {
                    int bytePosition = idx * 8;
                    for (int i = bytePosition; i < bytePosition + 8; i += rLength)
                    {
                        if (Compare(r, n, fixedBuffer, i, rLength))
                        {
                            yield return i;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds four masks with one lane per character: r and n repeated in memory order, and
        /// per-lane "one" and "top bit" constants. Those two are laid out big-endian and reversed
        /// by ToLongBE, so on a little-endian machine each lane's 1 lands in its low bit and 128 in
        /// its top bit. For a two-byte encoding minusPattern is 0x0001000100010001 and andPattern
        /// 0x8000800080008000.
        /// </summary>
        private static Patterns GetPatterns(byte[] r, byte[] n)
        {
                int charSize = r.Length;
                int i = 0;
                byte[] rBytes = new byte[8];
                byte[] nBytes = new byte[8];
                byte[] minusBytes = new byte[8];
                byte[] andBytes = new byte[8];
                while (i < 8)
                {
                    Buffer.BlockCopy(r, 0, rBytes, i, charSize);
                    Buffer.BlockCopy(n, 0, nBytes, i, charSize);
                    minusBytes[i + charSize - 1] = 1;
                    andBytes[i] = 128;
                    i += charSize;
                }
                ulong rPattern = BitConverter.ToUInt64(rBytes, 0);
                ulong nPattern = BitConverter.ToUInt64(nBytes, 0);
                ulong minusPattern = ToLongBE(minusBytes);
                ulong andPattern = ToLongBE(andBytes);
                
                return new Patterns(rPattern, nPattern, minusPattern, andPattern);
        }
        
        /// <summary>
        /// Reverses the eight bytes and reads them with BitConverter from index 0, since
        /// value.Length - 8 is 0 for these arrays.
        /// </summary>
        private static ulong ToLongBE(byte[] value)
        {
            return BitConverter.ToUInt64(value.Reverse().ToArray(), value.Length - 8);
        }
        private readonly Lazy<Encoding> _encoding;
        private readonly Stream _stream;
        private bool _disposed;
        /// <summary>
        /// Disposes the stream only on an explicit Dispose call and only once; later calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_stream != null)
                    {
                        _stream.Dispose();
                    }
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Text;
using LogGrok.Core;

namespace LogGrok.LogParserBase
{
    public static class FileSearch
    {
        private static readonly byte[] Utf8Preamble = Encoding.UTF8.GetPreamble();

        /// <summary>
        /// Offsets of each occurrence of the text's UTF-8 bytes from the given offset on; with
        /// StartsWith, only occurrences at a line start (after a line feed, or at the start of the
        /// stream or of its byte order mark). The stream's length comes last, so the last occurrence
        /// has an end. The stream is positioned before each read, so others may move it in between.
        /// </summary>
        public static IEnumerable<long> GetOffsetsWithUtf8Text(Stream stream, string text, SearchOptions options, long from)
        {
            var pattern = Encoding.UTF8.GetBytes(text);
            var startsWith = (options & SearchOptions.StartsWith) != 0;
            var buffer = new byte[1024 * 1024];
            var position = from;
            // The byte before buffer[0]; the search start counts as a line start.
            var previous = (byte)'\n';

            while (true)
            {
                stream.Position = position;
                var read = stream.Read(buffer, 0, buffer.Length);
                if (position == 0 && read >= Utf8Preamble.Length && StartsWithAt(buffer, 0, Utf8Preamble))
                {
                    position = Utf8Preamble.Length;
                    continue;
                }

                var last = read - pattern.Length;
                for (var i = 0; i <= last; i++)
                {
                    var before = i == 0 ? previous : buffer[i - 1];
                    if ((!startsWith || before == '\n') && StartsWithAt(buffer, i, pattern))
                        yield return position + i;
                }

                // The next read starts where a match could still begin, so none is cut in two. A read
                // shorter than the buffer need not be the end; one too short to hold the text is.
                if (last < 0)
                    break;
                previous = buffer[last];
                position += last + 1;
            }

            yield return stream.Length;
        }

        private static bool StartsWithAt(byte[] buffer, int index, byte[] pattern)
        {
            for (var j = 0; j < pattern.Length; j++)
            {
                if (buffer[index + j] != pattern[j])
                    return false;
            }
            return true;
        }
    }
}

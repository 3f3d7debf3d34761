/*
 * Checks how BufferStreamReader.ReadStrings splits a byte stream into lines. The cases cover LF
 * and CRLF breaks, a missing final break, breaks near the end of the data, a boundary of its
 * buffer, and UTF-16. Each case writes the encoding's preamble before the text;
 * UTF8Encoding(false) has an empty preamble, so only the UTF-16 case starts with a byte order
 * mark.
 */
using System.IO;
using System.Linq;
using System.Text;
using LogGrok.Module.CommonLogs;
using Xunit;

namespace LogGrok.Tests
{
    public class BufferStreamReaderTests
    {
        private static string[] Lines(string text, Encoding encoding)
        {
            var bytes = encoding.GetPreamble().Concat(encoding.GetBytes(text)).ToArray();
            using (var reader = new BufferStreamReader(new MemoryStream(bytes), encoding))
                return reader.ReadStrings().ToArray();
        }

        [Theory]
        [InlineData("first line\nsecond line\nthird\n")]
        [InlineData("first line\r\nsecond line\r\nthird\r\n")]
        [InlineData("first line\nsecond line\nthird")]
        public void SplitsLinesAtEachBreak(string text)
        {
            Assert.Equal(new[] { "first line", "second line", "third" }, Lines(text, new UTF8Encoding(false)));
        }

        [Fact]
        public void FindsBreaksInTheFinalPartialWord()
        {
            Assert.Equal(new[] { "a", "b", "c" }, Lines("a\nb\nc\n", new UTF8Encoding(false)));
            Assert.Equal(new[] { "a", "bb" }, Lines("a\r\nbb\r\n", new UTF8Encoding(false)));
        }

        [Fact]
        public void KeepsAnEmptyLineAsABreakOfItsOwn()
        {
            // A blank line comes back as its own CRLF break, not as an empty string.
            Assert.Equal(new[] { "first line", "\r\n", "third line" }, Lines("first line\r\n\r\nthird line\r\n", new UTF8Encoding(false)));
        }

        [Fact]
        public void LinesAcrossTheFourMegabyteBufferBoundaryStayWhole()
        {
            // Each line is about 38 bytes with its CRLF, so 150000 lines make over five megabytes,
            // and some line must cross the four-megabyte size named in the test.
            var lines = Enumerable.Range(0, 150000).Select(i => "12:00:00.000 [1] INFO A - line " + i).ToArray();

            Assert.Equal(lines, Lines(string.Join("\r\n", lines) + "\r\n", new UTF8Encoding(false)));
        }

        [Fact]
        public void ReadsUtf16AfterItsByteOrderMark()
        {
            Assert.Equal(new[] { "première ligne", "zweite Zeile" }, Lines("première ligne\r\nzweite Zeile\r\n", Encoding.Unicode));
        }
    }
}

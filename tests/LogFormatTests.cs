/*
 * Checks how logs are parsed into lines and fields. The cases are: the text format with and
 * without short reads, text in the encoding its byte order mark names, log4net XML events, a text
 * line that no pattern matches, a partial open by offsets, and DocumentManager adding and closing
 * documents. Logs are written to files by Logs.Write and opened through Logs.Open. The Text sample
 * gives three lines, the middle one without thread or severity.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using LogGrok.Core;
using LogGrok.IndexedFilter.Indexer;
using LogGrok.LogParserBase;
using LogGrok.LogView;
using Nemerle.Builtins;
using Nemerle.Core;
using Unity;
using Xunit;

namespace LogGrok.Tests
{
    public class LogFormatTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TextLogGivesEachLineItsFieldsAndTime(bool shortReads)
        {
            // The same expectations must hold whichever value of shortReads Logs.Open is given.
            var processor = Logs.Open(Logs.Write(Logs.Text), shortReads: shortReads);

            Assert.Equal(3, processor.Count);
            Assert.Equal(new[] { "7", "", "8" }, processor.Field("Thread"));
            Assert.Equal(new[] { "ERROR", "", "INFO" }, processor.Field("Severity"));
            Assert.Equal(new[] { "connection lost", "   at Socket.Read()", "query done" }, processor.Field("Message"));
            // The first line's time is 12:00:01.250; the middle line has no time of its own, so
            // its Time is zero.
            Assert.Equal(new TimeSpan(0, 12, 0, 1, 250), processor.GetLine(0).Time);
            Assert.Equal(TimeSpan.Zero, processor.GetLine(1).Time);
            // RawLine keeps the whole text line, not just the message.
            Assert.Equal("12:00:02.500 [8] INFO Db - query done", processor.GetLine(2).RawLine);
        }

        [Fact]
        public void TextLogIsReadInTheEncodingOfItsByteOrderMark()
        {
            // Encoding.Unicode is little-endian UTF-16; Open is given no encoding, so the reader
            // must find it from the byte order mark.
            var processor = Logs.Open(Logs.Write("12:00:00.000 [1] INFO Net - déjà vu\r\n12:00:01.000 [2] WARN Db - über\r\n", Encoding.Unicode));

            Assert.Equal(new[] { "déjà vu", "über" }, processor.Field("Message"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Log4NetLogIsCutIntoItsEvents(bool shortReads)
        {
            // Two log4j events, each followed by CRLF, with a blank line before the first; the
            // second event's message holds a newline, and that event also carries a properties
            // block.
            var log = "\n<log4j:event logger=\"App.Net\" timestamp=\"1765627201250\" level=\"ERROR\" thread=\"7\"><log4j:message>connection lost</log4j:message></log4j:event>\r\n" +
                      "<log4j:event logger=\"App.Db\" timestamp=\"1765627202500\" level=\"INFO\" thread=\"8\"><log4j:message>query done\nnext line</log4j:message>" +
                      "<log4j:properties><log4j:data name=\"host\" value=\"a\" /></log4j:properties></log4j:event>\r\n";
            LineIndexer indexer;
            // Written as UTF-8 with a byte order mark.
            var processor = Logs.Open(Logs.Write(log, new UTF8Encoding(true)), out indexer, shortReads: shortReads);

            Assert.Equal(2, processor.Count);
            // Thread values are also checked through the indexer, sorted so that the order of
            // GetValueCounts does not matter.
            Assert.Equal(new[] { "7", "8" }, new IndexedFilter.IndexedFilter(indexer).GetValueCounts("Thread").Select(pair => pair.Key.ToString()).OrderBy(value => value));
            Assert.Equal(new[] { "App.Net", "App.Db" }, processor.Field("Logger"));
            Assert.Equal(new[] { "ERROR", "INFO" }, processor.Field("Level"));
            Assert.Equal(new[] { "7", "8" }, processor.Field("Thread"));
            // The newline inside the second message stays part of that one event.
            Assert.Equal(new[] { "connection lost", "query done\nnext line" }, processor.Field("Message"));
            // The timestamp is in Unix milliseconds; the expected value is its local time of day,
            // so the test holds in any time zone.
            Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(1765627202500).LocalDateTime.TimeOfDay, processor.GetLine(1).Time);
            Assert.StartsWith("<log4j:event logger=\"App.Db\"", processor.GetLine(1).RawLine);
        }

        [Fact]
        public void TextLineThatNoRegexMatchesIsReadAsTheEmptyLine()
        {
            var file = Logs.Write(Logs.Text);
            // RegexBasedLineReader is built by reflection from the module's assembly. It gets a
            // stream factory, UTF-8, one pattern that matches none of the sample's lines, and the
            // Text format's meta information.
            var type = typeof(Module.CommonLogs.Module).Assembly.GetType("LogGrok.Module.CommonLogs.RegexBasedLineReader");
            var arguments = new object[] { Function<Stream>.From(() => File.OpenRead(file)), Encoding.UTF8, list<Regex>.FromArray(new Regex("^none$")), Logs.Container().Resolve<MetaInformation>("Text") };
            using (var reader = (ILineReader)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public, null, arguments, null))
                Assert.Equal(string.Empty, reader.ReadLineAt(0, 20).RawLine);
        }

        [Fact]
        public void PartialOpenHoldsOnlyTheLinesInsideTheWindow()
        {
            // The window runs from the indentation of the middle line to the end of the text, so
            // only the last two lines fall inside it.
            var start = Logs.Text.IndexOf("   at", StringComparison.Ordinal);
            var processor = Logs.Open(Logs.Write(Logs.Text), start, Logs.Text.Length);

            Assert.Equal(new[] { "   at Socket.Read()", "query done" }, processor.Field("Message"));
        }

        [Fact]
        public void DocumentManagerAddsEachLoadedLogAsCurrentAndNoneForAMissingFile()
        {
            var manager = new DocumentManager(Logs.Container());
            var file = Logs.Write(Logs.Text);
            manager.LoadNew(file);
            // A new GUID name in the temp folder, so no such file exists.
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");

            // The missing file throws FileNotFoundException, and the list keeps just the one
            // document.
            Assert.Throws<FileNotFoundException>(() => manager.LoadNew(missing));
            var document = Assert.Single(manager.Documents);
            // Title is the file name without its folder.
            Assert.Equal(Path.GetFileName(file), document.Title);
            Assert.Same(document, manager.CurrentDocument.Value);

            // Closing the only document empties the list and leaves CurrentDocument as None.
            manager.Close(document);
            Assert.Empty(manager.Documents);
            Assert.False(manager.CurrentDocument.IsSome);
        }
    }
}

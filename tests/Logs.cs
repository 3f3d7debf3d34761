using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using LogGrok.Core;
using LogGrok.IndexedFilter.Indexer;
using LogGrok.Search;
using Nemerle.Builtins;
using Unity;
using Xunit;

namespace LogGrok.Tests
{
    /// <summary>
    /// Logs written to temporary files and opened as DocumentManager opens them: the format that
    /// the text module registers for the content, the document's index, and its processor.
    /// </summary>
    internal static class Logs
    {
        public const string Text =
            "2026-12-13 12:00:01.250 [7] ERROR Net - connection lost\n" +
            "   at Socket.Read()\n" +
            "12:00:02.500 [8] INFO Db - query done\n";

        public static IUnityContainer Container()
        {
            IUnityContainer container = new UnityContainer();
            new Module.CommonLogs.Module(container).Initialize();
            return container;
        }

        public static string Write(string text, Encoding encoding = null)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, text, encoding ?? new UTF8Encoding(false));
            return file;
        }

        public static LogProcessor Open(string file, long start = 0, long end = long.MaxValue, bool shortReads = false)
        {
            LineIndexer indexer;
            return Open(file, out indexer, start, end, shortReads);
        }

        /// <summary>
        /// The processor once it has read the whole log; with shortReads, its streams give at most
        /// 16 bytes a read, as a stream may.
        /// </summary>
        public static LogProcessor Open(string file, out LineIndexer indexer, long start = 0, long end = long.MaxValue, bool shortReads = false)
        {
            Func<Stream> open = () => shortReads ? new ShortReadStream(File.OpenRead(file), start, end) : new WindowStream(File.OpenRead(file), start, end);
            LogFormat format;
            long length;
            using (var stream = open())
            {
                length = stream.Length;
                format = FormatOf(stream);
            }
            indexer = new LineIndexer(format.Meta);
            var processor = new LogProcessor(format.CreateReader(Function<Stream>.From(open)), length, indexer);
            Assert.True(SpinWait.SpinUntil(() => processor.Progress == 100, TimeSpan.FromSeconds(30)));
            return processor;
        }

        /// <summary>
        /// The one format that the text module registers for the content.
        /// </summary>
        public static LogFormat FormatOf(Stream stream)
        {
            return Container().ResolveAll<LogFormat>().Single(f =>
            {
                stream.Position = 0;
                return f.IsOfFormat(stream);
            });
        }

        /// <summary>
        /// SearchFilter.Reset is internal to the search part, which the search document calls.
        /// </summary>
        public static void Reset(SearchFilter filter, string text, SearchOptions options)
        {
            typeof(SearchFilter).GetMethod("Reset", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(filter, new object[] { text, options });
        }

        private class ShortReadStream : WindowStream
        {
            public ShortReadStream(Stream stream, long start, long end) : base(stream, start, end)
            {
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return base.Read(buffer, offset, Math.Min(count, 16));
            }
        }

        public static string[] Field(this LogProcessor processor, string field)
        {
            return Enumerable.Range(0, processor.Count).Select(i => processor.GetLine(i)[field].ToString()).ToArray();
        }

        public static int[] Lines(this IEnumerable<LineOrProgress> items)
        {
            return items.OfType<LineOrProgress.Line>().Select(line => line.index).ToArray();
        }
    }
}

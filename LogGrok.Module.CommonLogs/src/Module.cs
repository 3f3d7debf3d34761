using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using LogGrok.Core;
using Microsoft.Practices.Prism.Modularity;
using Nemerle.Builtins;
using Nemerle.Core;
using Unity;

namespace LogGrok.Module.CommonLogs
{
    /// <summary>
    /// Registers the two formats this part reads, and their MetaInformation, each by the format's
    /// name: Log4Net XmlLayout logs, and text logs for every other file.
    /// </summary>
    [Module(ModuleName = "CommonLogs")]
    public class Module : IModule
    {
        private const string Log4NetPrefix = "log4j";

        private readonly IUnityContainer _container;

        public Module(IUnityContainer container)
        {
            _container = container;
        }

        public void Initialize()
        {
            var log4NetMeta = new MetaInformation("Log4Net", list<FieldDescriptor>.FromArray(
                new FieldDescriptor("Time", "Time", false),
                new FieldDescriptor("Logger", "Logger", false),
                new FieldDescriptor("Thread", "Thread", true),
                new FieldDescriptor("Level", "Level", true),
                new FieldDescriptor("Message", "Message", false)));
            var textMeta = new MetaInformation("Text", list<FieldDescriptor>.FromArray(
                new FieldDescriptor("Time", "Time", false),
                new FieldDescriptor("Thread", "Thread", true),
                new FieldDescriptor("Severity", "Severity", true),
                new FieldDescriptor("Component", "Component", false),
                new FieldDescriptor("Message", "Message", false)));
            // A record such as "2026-12-13 12:00:01.250 [7] ERROR Net - text", the date optional;
            // any other line, a continuation say, becomes a line with only a Message.
            var textRegexes = list<Regex>.FromArray(
                new Regex(@"^(?:\d{4}-\d{2}-\d{2} )?(?<Time>\d{2}:\d{2}:\d{2}(?:\.\d+)?) \[(?<Thread>[^\]]*)\] (?<Severity>\w+) (?<Component>\S+) - (?<Message>.*)$"),
                new Regex(@"(?<Message>.*)", RegexOptions.Singleline));

            _container.RegisterInstance(log4NetMeta.Name, log4NetMeta);
            _container.RegisterInstance(textMeta.Name, textMeta);
            _container.RegisterInstance(log4NetMeta.Name, new LogFormat(log4NetMeta, IsLog4Net,
                streamFactory => new Log4NetLineReader(streamFactory, Log4NetPrefix, new Log4NetFieldsParser(Log4NetPrefix))));
            _container.RegisterInstance(textMeta.Name, new LogFormat(textMeta, stream => !IsLog4Net(stream),
                streamFactory => new RegexBasedLineReader(streamFactory, DetectEncoding(streamFactory), textRegexes, textMeta)));
        }

        /// <summary>
        /// Whether the UTF-8 text starts, after a byte order mark or white space, with an event.
        /// </summary>
        private static bool IsLog4Net(Stream stream)
        {
            var start = new char[256];
            var read = new StreamReader(stream, Encoding.UTF8, false).ReadBlock(start, 0, start.Length);
            return new string(start, 0, read).TrimStart().StartsWith("<" + Log4NetPrefix + ":event", StringComparison.Ordinal);
        }

        /// <summary>
        /// The encoding that the byte order mark names, else UTF-8.
        /// </summary>
        private static Encoding DetectEncoding(Function<Stream> streamFactory)
        {
            using (var reader = new StreamReader(streamFactory.apply(), Encoding.UTF8, true))
            {
                reader.Peek();
                return reader.CurrentEncoding;
            }
        }
    }
}

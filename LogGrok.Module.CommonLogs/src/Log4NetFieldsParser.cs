using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using LogGrok.Core;

using ParsedFields = Nemerle.Builtins.Tuple<System.DateTime, System.Collections.Generic.Dictionary<string, LogGrok.Core.Text>>;

namespace LogGrok.Module.CommonLogs
{
    /// <summary>
    /// Reads one XmlLayout event: the timestamp attribute (milliseconds since 1970 UTC) as local
    /// time, the logger, level and thread attributes and the message element, as fields of those
    /// names. The prefix is declared here, since the log itself leaves it undeclared. An event cut
    /// short keeps the fields read before the cut.
    /// </summary>
    internal class Log4NetFieldsParser : Nemerle.Builtins.Function<string, ParsedFields>
    {
        private const string Log4jNamespace = "http://jakarta.apache.org/log4j/";

        private readonly string _prefix;

        public Log4NetFieldsParser(string prefix)
        {
            _prefix = prefix;
        }

        public override ParsedFields apply(string rawLine)
        {
            var time = DateTime.MinValue;
            var fields = new Dictionary<string, Text>();
            var nameTable = new NameTable();
            var namespaces = new XmlNamespaceManager(nameTable);
            namespaces.AddNamespace(_prefix, Log4jNamespace);
            var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment };

            using (var reader = XmlReader.Create(new StringReader(rawLine), settings, new XmlParserContext(nameTable, namespaces, null, XmlSpace.None)))
            {
                try
                {
                    reader.MoveToContent();
                    long milliseconds;
                    if (long.TryParse(reader.GetAttribute("timestamp"), out milliseconds))
                        time = DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;
                    foreach (var attribute in new[] { "Logger", "Level", "Thread" })
                        fields[attribute] = new Text(reader.GetAttribute(attribute.ToLowerInvariant()) ?? string.Empty);
                    if (reader.ReadToDescendant("message", Log4jNamespace))
                        fields["Message"] = new Text(reader.ReadElementContentAsString());
                }
                catch (XmlException)
                {
                }
            }

            return new ParsedFields(time, fields);
        }
    }
}

using System.Diagnostics;

namespace LogGrok.Diagnostics
{
    /// <summary>
    /// Writes a named source's messages through System.Diagnostics.Trace.
    /// </summary>
    public class Logger
    {
        private readonly string _name;

        private Logger(string name)
        {
            _name = name;
        }

        public static Logger Get(string name)
        {
            return new Logger(name);
        }

        public void Info(string format, params object[] args)
        {
            Trace.TraceInformation("{0}: {1}", _name, string.Format(format, args));
        }

        public void Warn(string format, params object[] args)
        {
            Trace.TraceWarning("{0}: {1}", _name, string.Format(format, args));
        }
    }
}

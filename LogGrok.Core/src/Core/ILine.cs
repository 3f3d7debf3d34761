using System;

namespace LogGrok.Core
{
    /// <summary>
    /// One record of a log: its raw text, its time of day and its fields by name.
    /// </summary>
    public interface ILine
    {
        object this[string s] { get; }

        TimeSpan Time { get; }

        string RawLine { get; }
    }
}

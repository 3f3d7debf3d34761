using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace LogGrok.LogView
{
    /// <summary>
    /// Where a colour rule's pattern is looked for: the whole record, its message, or the chosen fields.
    /// </summary>
    public enum ColorRuleUsage
    {
        Record,
        Text,
        SearchAreas
    }

    public class TextColor
    {
        public TextColor(Color foreground, Color background)
        {
            Foreground = foreground;
            Background = background;
        }

        public Color Foreground { get; set; }

        public Color Background { get; set; }
    }

    /// <summary>
    /// Lines that the pattern matches take the colours; SearchAreas names the fields to look in.
    /// </summary>
    public class ColorRule
    {
        public ColorRule(string name, Regex rule, TextColor textColor)
        {
            Name = name;
            Rule = rule;
            TextColor = textColor;
            SearchAreas = new List<string>();
        }

        public string Name { get; set; }

        public Regex Rule { get; set; }

        public TextColor TextColor { get; private set; }

        public ColorRuleUsage Usage { get; set; }

        public IList<string> SearchAreas { get; private set; }
    }
}

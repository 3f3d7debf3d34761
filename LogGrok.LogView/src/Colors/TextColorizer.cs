/*
 * Picks a line's colours from its format's colour rules, taking the first rule in list order whose
 * pattern matches the part of the line that the rule's usage names. It also passes settings
 * changes on to views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LogGrok.Core;
using Nemerle.Core;

namespace LogGrok.LogView
{
    /// <summary>
    /// Colours a document's lines by the first of its format's colour rules that matches.
    /// </summary>
    public class TextColorizer
    {
        private readonly IList<ColorRule> _rules;

        public TextColorizer(MetaInformation meta, ColorSettings settings)
        {
            // This is the list that ColorSettings keeps, so later edits to the rules are seen here
            // without rebuilding the colorizer.
            _rules = settings.GetRules(meta);
            settings.Changed += (sender, e) => SettingsChanged(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> SettingsChanged = delegate { };

        public option<TextColor> GetTextColor(ILine line)
        {
            var rule = _rules.FirstOrDefault(r => IsMatch(r, line));
            return rule == null
                ? (option<TextColor>)option<TextColor>.None._N_constant_object
                : new option<TextColor>.Some(rule.TextColor);
        }

        private static bool IsMatch(ColorRule rule, ILine line)
        {
            switch (rule.Usage)
            {
                case ColorRuleUsage.Text:
                    return rule.Rule.IsMatch(line["Message"].ToString());
                case ColorRuleUsage.SearchAreas:
                    return rule.SearchAreas.Any(field => rule.Rule.IsMatch(line[field].ToString()));
                // Record, like any other usage value, matches against the raw line.
                default:
                    return rule.Rule.IsMatch(line.RawLine);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using LogGrok.Core;

namespace LogGrok.LogView
{
    /// <summary>
    /// The colour rules of each log format, in the order they are tried. The settings dialog edits
    /// them and tells of each change; every document's colorizer reads them.
    /// </summary>
    public class ColorSettings
    {
        private readonly Dictionary<string, List<ColorRule>> _rules = new Dictionary<string, List<ColorRule>>();

        public event EventHandler Changed = delegate { };

        public IList<ColorRule> GetRules(MetaInformation format)
        {
            List<ColorRule> rules;
            if (!_rules.TryGetValue(format.Name, out rules))
                _rules[format.Name] = rules = new List<ColorRule>();
            return rules;
        }

        public void OnChanged()
        {
            Changed(this, EventArgs.Empty);
        }
    }
}

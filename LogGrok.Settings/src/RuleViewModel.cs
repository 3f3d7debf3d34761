/*
 * Wraps one ColorRule for editing. Every setter writes straight into the rule and raises
 * PropertyChanged, so the rule itself holds all the state. The constructor builds the colour
 * choice lists from the public static Colors properties, adding the rule's own colour when it has
 * no name. It offers the SearchAreas usage only when the meta information has fields. Search area
 * view models share the rule's SearchAreas list and forward their changes as a SearchAreas change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Media;
using System.ComponentModel;
using LogGrok.LogView;
using System.Text.RegularExpressions;
using LogGrok.Core;

namespace LogGrok.Settings
{
    public partial class RuleViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<ColorViewModel> _foregroundColors;
        private ObservableCollection<ColorViewModel> _backgroundColors;
        private ObservableCollection<ColorRuleUsage> _usages;
        private ObservableCollection<SearchAreaViewModel> _searchAreas;
        private ColorRule _originalRule;

        internal RuleViewModel(ColorRule rule, MetaInformation metaInformation)
        {
            OriginalRule = rule;

            // Names and colours come from the same property array in the same order, so zipping
            // them pairs each colour with its own name.
            PropertyInfo[] properties = typeof(Colors).GetProperties(BindingFlags.Static | BindingFlags.Public);
            IEnumerable<Color> colors = properties.Select(x => (Color)x.GetValue(null));
            IEnumerable<string> names = properties.Select(x => x.Name);

            // One entry per log field, all backed by the same rule.SearchAreas list.
            SearchAreas = new ObservableCollection<SearchAreaViewModel>(metaInformation.Fields.Select(CreateSearchAreaViewModel));
            ForegroundColors = CreateListOfColorsWithColor(rule.TextColor.Foreground);
            BackgroundColors = CreateListOfColorsWithColor(rule.TextColor.Background);
            // Record and Text are always offered; SearchAreas is offered only when there are
            // fields to choose from.
            Usages = new ObservableCollection<ColorRuleUsage>(new[] { ColorRuleUsage.Record, ColorRuleUsage.Text });

            if (metaInformation.Fields.Any())
            {
                Usages.Add(ColorRuleUsage.SearchAreas);
            }
            SearchAreaViewModel CreateSearchAreaViewModel(FieldDescriptor fieldDescription)
            {
                var areaViewModel = new SearchAreaViewModel(fieldDescription.FieldHeader, fieldDescription.FieldName, rule.SearchAreas);
                // Toggling an area re-raises SearchAreas so that bindings on the list refresh.
                areaViewModel.PropertyChanged += (sender, e) => OnPropertyChanged("SearchAreas");
                return areaViewModel;
            }
            // The named colours, with the given one added under its own code when it has no name.
            ObservableCollection<ColorViewModel> CreateListOfColorsWithColor(Color color)
            {
                var list = new ObservableCollection<ColorViewModel>(names.Zip(colors, (name, c) => new ColorViewModel(name, c)));
                // A colour with no named match, such as partly transparent red, is appended under
                // its hex text, for example #80FF0000, so that the Foreground and Background
                // getters can still find it.
                if (!colors.Contains(color))
                    list.Add(new ColorViewModel(color.ToString(), color));
                return list;
            }
        }

        public string Name
        {
            get { return OriginalRule.Name; }
            set { OriginalRule.Name = value; OnPropertyChanged("Name"); }
        }
        public string Rule
        {
            // The new pattern keeps the current case option. An invalid pattern makes the Regex
            // constructor throw before the rule is changed.
            set { OriginalRule.Rule = new Regex(value, RuleIsCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase); OnPropertyChanged("Rule"); }
            get { return OriginalRule.Rule.ToString(); }
        }
        public Boolean RuleIsCaseSensitive
        {
            // The regex is rebuilt from its pattern text with the new option, because a Regex
            // instance's options can't be changed.
            set { OriginalRule.Rule = new Regex(OriginalRule.Rule.ToString(), value ? RegexOptions.None : RegexOptions.IgnoreCase); OnPropertyChanged("RuleIsCaseSensitive"); }
            // Case sensitive means IgnoreCase is not set; any other options are ignored here.
            get { return ((OriginalRule.Rule.Options & RegexOptions.IgnoreCase) == RegexOptions.None); }
        }

        public ObservableCollection<ColorViewModel> ForegroundColors
        {
            get { return _foregroundColors; }
            private set { _foregroundColors = value; OnPropertyChanged("ForegroundColors"); }
        }
        public ObservableCollection<ColorViewModel> BackgroundColors
        {
            get { return _backgroundColors; }
            private set { _backgroundColors = value; OnPropertyChanged("BackgroundColors"); }
        }
        public ObservableCollection<ColorRuleUsage> Usages
        {
            get { return _usages; }
            private set { _usages = value; OnPropertyChanged("Usages"); }
        }
        public ObservableCollection<SearchAreaViewModel> SearchAreas {
            get {
                // The real list is returned only while Usage is SearchAreas. Otherwise a fresh
                // empty collection is returned, so no areas are shown, but the stored area names
                // are kept.
                if (OriginalRule.Usage == ColorRuleUsage.SearchAreas)
                    return _searchAreas;
                return new ObservableCollection<SearchAreaViewModel>();
            }
            private set { _searchAreas = value; OnPropertyChanged("SearchAreas"); }
        }

        public ColorViewModel Foreground
        { set { OriginalRule.TextColor.Foreground = value.Color; OnPropertyChanged("Foreground"); } get { return ForegroundColors.First(x => x.Color.Equals(OriginalRule.TextColor.Foreground)); } }
        public ColorViewModel Background
        { set { OriginalRule.TextColor.Background = value.Color; OnPropertyChanged("Background"); } get { return BackgroundColors.First(x => x.Color.Equals(OriginalRule.TextColor.Background)); } }
        public ColorRuleUsage Usage
        {
            // SearchAreas is also raised because its getter depends on Usage.
            set { OriginalRule.Usage = value; OnPropertyChanged("Usage"); OnPropertyChanged("SearchAreas"); }
            get { return OriginalRule.Usage; }
        }

        internal ColorRule OriginalRule
        {
            get { return _originalRule; }
            private set { _originalRule = value; OnPropertyChanged("OriginalRule"); }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so that an unsubscribe between the check and
            // the call can't turn it null.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

/*
 * Holds the colour rules of one log format at a time, picked from a fixed list of formats.
 * Choosing a format rebuilds Rules as RuleViewModel wrappers around the list that
 * ColorSettings.GetRules returns for that format. The two commands run AddRule and RemoveRule,
 * which edit both that list and Rules, and keep SelectedRule on an item of Rules. Every add or
 * remove, and every property change of a wrapper, calls ColorSettings.OnChanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Media;
using LogGrok.Core;
using LogGrok.LogView;
using Microsoft.Practices.Prism.Commands;

namespace LogGrok.Settings
{
    /// <summary>
    /// The colour settings dialog's model: the formats, and the rules of the chosen one, which it
    /// adds and removes. Every change reaches the documents' colorizers through ColorSettings.
    /// </summary>
    public class ColorRulesViewModel : INotifyPropertyChanged
    {
        private readonly ColorSettings _settings;
        private MetaInformation _selectedFormat;
        private ObservableCollection<RuleViewModel> _rules;
        private RuleViewModel _selectedRule;

        public ColorRulesViewModel(IEnumerable<MetaInformation> formats, ColorSettings settings)
        {
            _settings = settings;
            // Copied into a list, so the dialog's formats stay the same even if the given sequence
            // is lazy.
            Formats = formats.ToList();
            AddRuleCommand = new DelegateCommand(AddRule);
            RemoveRuleCommand = new DelegateCommand(RemoveRule);
            // Set last, through the property, so that settings and commands exist when Rules is
            // filled; with no formats, Rules is empty and SelectedRule is null.
            SelectedFormat = Formats.FirstOrDefault();
        }

        public IList<MetaInformation> Formats { get; private set; }

        public MetaInformation SelectedFormat
        {
            get { return _selectedFormat; }
            set
            {
                _selectedFormat = value;
                // Each change of format builds new wrappers; a null format gives an empty
                // collection rather than null, so the later uses of Rules need no null check.
                Rules = new ObservableCollection<RuleViewModel>(value == null
                    ? Enumerable.Empty<RuleViewModel>()
                    : _settings.GetRules(value).Select(rule => Watch(new RuleViewModel(rule, value))));
                // The first rule, or null when the format has none.
                SelectedRule = Rules.FirstOrDefault();
                OnPropertyChanged("SelectedFormat");
            }
        }

        public ObservableCollection<RuleViewModel> Rules
        {
            get { return _rules; }
            private set { _rules = value; OnPropertyChanged("Rules"); }
        }

        public RuleViewModel SelectedRule
        {
            get { return _selectedRule; }
            set { _selectedRule = value; OnPropertyChanged("SelectedRule"); }
        }

        public ICommand AddRuleCommand { get; private set; }

        public ICommand RemoveRuleCommand { get; private set; }

        private void AddRule()
        {
            if (SelectedFormat == null)
                return;
            // An empty pattern matches every line, so a new rule colours all lines until its
            // pattern is edited.
            var rule = new ColorRule("New rule", new Regex(string.Empty, RegexOptions.IgnoreCase), new TextColor(Colors.Black, Colors.White));
            // The rule goes into the settings list before its wrapper is made. OnChanged is called
            // last, once the settings list, Rules and the selection all agree.
            _settings.GetRules(SelectedFormat).Add(rule);
            var ruleViewModel = Watch(new RuleViewModel(rule, SelectedFormat));
            Rules.Add(ruleViewModel);
            SelectedRule = ruleViewModel;
            _settings.OnChanged();
        }

        private void RemoveRule()
        {
            if (SelectedRule == null)
                return;
            // Removes the wrapped ColorRule from the settings and the wrapper from Rules, then
            // selects the first rule left, or null.
            _settings.GetRules(SelectedFormat).Remove(SelectedRule.OriginalRule);
            Rules.Remove(SelectedRule);
            SelectedRule = Rules.FirstOrDefault();
            _settings.OnChanged();
        }

        private RuleViewModel Watch(RuleViewModel ruleViewModel)
        {
            // Any property change of the wrapper, whichever property it is, counts as a change of
            // the settings.
            ruleViewModel.PropertyChanged += (sender, e) => _settings.OnChanged();
            return ruleViewModel;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

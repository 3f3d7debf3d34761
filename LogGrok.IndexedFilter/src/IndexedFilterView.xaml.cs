using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LogGrok.Core;

namespace LogGrok.IndexedFilter
{
    /// <summary>
    /// The filter button of an indexed field's column header. Its popup lists the field's values,
    /// each with its count and a box that ticks it, and a box for all of them.
    /// </summary>
    public partial class IndexedFilterView : UserControl
    {
        private readonly string _fieldName;
        private readonly IndexedFilter _filter;

        public IndexedFilterView(string fieldName, IndexedFilter filter)
        {
            _fieldName = fieldName;
            _filter = filter;
            InitializeComponent();
        }

        private void OnPopupOpened(object sender, EventArgs e)
        {
            var counts = _filter.GetValueCounts(_fieldName).ToList();
            // Rebuilt on each opening so counts and ticks show the index and filter as they are
            // now.
            Values.ItemsSource = counts.Select(pair => new ValueItem(_filter, _fieldName, pair.Key, pair.Value)).ToList();
            All.Content = string.Format("All ({0})", _filter.GetTotalCount(_fieldName));
            // Ticked only when every listed value is; with no values All() is true, so the box
            // shows ticked.
            All.IsChecked = counts.All(pair => _filter.IsTicked(_fieldName, pair.Key));
        }

        private void OnAllClick(object sender, RoutedEventArgs e)
        {
            _filter.SetAllTicked(_fieldName, All.IsChecked == true);
            // Reloads the list so each value's box shows the state just set for all.
            OnPopupOpened(sender, e);
        }

        public class ValueItem
        {
            private readonly IndexedFilter _filter;
            private readonly string _fieldName;
            private readonly Text _value;

            public ValueItem(IndexedFilter filter, string fieldName, Text value, int count)
            {
                _filter = filter;
                _fieldName = fieldName;
                _value = value;
                Count = count;
            }

            public string Name
            {
                get { return _value.ToString(); }
            }

            public int Count { get; private set; }

            public bool IsTicked
            {
                get { return _filter.IsTicked(_fieldName, _value); }
                // Each box change goes straight to the filter, which raises Changed.
                set { _filter.SetTicked(_fieldName, _value, value); }
            }
        }
    }
}

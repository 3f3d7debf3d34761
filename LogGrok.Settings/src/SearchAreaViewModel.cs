/*
 * A selectable entry for one field. IsSet reads and edits a list of selected area names that is
 * shared with the other entries and is not copied, so changes go straight into it. Name is the
 * text shown, and the area name is the value stored in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace LogGrok.Settings
{
    public class SearchAreaViewModel : INotifyPropertyChanged
    {
        private readonly string _name;
        private readonly string _areaName;
        private readonly IList<string> _areas;

        public SearchAreaViewModel(string name, string areaName, IList<string> areas)
        {
            _name = name;
            _areaName = areaName;
            _areas = areas;
            
        }

        public Boolean IsSet
        {
            set {
                // Add does not check for duplicates, so setting true twice stores the name twice,
                // and Remove then drops only one copy.
                if (value)
                 _areas.Add(_areaName);
                else 
                    _areas.Remove(_areaName);
                OnPropertyChanged("IsSet");
            }
            get{
                return _areas.Contains(_areaName);
            }
        }

        public String Name { get { return _name; } }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

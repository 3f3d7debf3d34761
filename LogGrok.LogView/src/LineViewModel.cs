/*
 * Wraps one log line for display: it builds the line once through a factory, copies its raw text,
 * formats its time and snapshots every field named in the metadata into a dictionary. The string
 * indexer serves "Index", "Time" or a field by name and memoizes each answer. Colours come from
 * the TextColorizer at construction and again on each SettingsChanged event, after which all
 * bindings are told to refresh. Equality and hashing use only the row index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Unity.Lifetime;
using Unity;
using Nemerle.Collections;
using Nemerle.Core;
using Nemerle.Utility;
using LogGrok.Core;
using Nemerle.Builtins;

namespace LogGrok.LogView {
    public class LineViewModel : IEquatable<LineViewModel>, INotifyPropertyChanged {
        Dictionary<string, object> _cache;
        readonly int _index;
        readonly Dictionary<string, object> _fields;
        readonly TextColorizer _textColorizer;
        readonly ILine _line;
        public LineViewModel(int index, Func<ILine> lineFactory, MetaInformation meta, TextColorizer textColorizer) {
            _index = index;
            _line = new LineWithNonLazyRawLine(lineFactory);
            // Fields are read once, here, so later indexer lookups come from this dictionary
            // rather than from the line.
            _fields = (from field in meta.Fields select field.FieldName).ToDictionary(name => name, name => (object)_line[name]);
            _textColorizer = textColorizer;
            // A TimeSpan of 1:02:03.045 becomes "01:02:03.045"; hh is the hours component only, so
            // whole days do not appear.
            Time = string.Format("{0:hh\\:mm\\:ss\\.fff}", _line.Time);
            RawLine = _line.RawLine;

            // The weak subscription lets rows be collected while the colorizer lives on.
            WeakEventManager<TextColorizer, EventArgs>.AddHandler(textColorizer, "SettingsChanged", UpdateColors);
            UpdateColors(this, EventArgs.Empty);
        }

        public object this[string s] {
            get {
                if (_cache == null) _cache = new Dictionary<string, object>();
                object value;
                if (!_cache.TryGetValue(s, out value)) {
                    // A name that is neither "Index", "Time" nor a metadata field throws
                    // KeyNotFoundException and nothing is cached.
                    value = s == "Index" ? (object)Index : (s == "Time" ? Time : _fields[s]);
                    _cache[s] = value;
                }
                return value;
            }
        }

        private void UpdateColors(object _, EventArgs __) {
            option<TextColor> textColor = _textColorizer.GetTextColor(_line);
            // When no colour applies, Background and Foreground keep their previous values, so
            // bindings should check HasTextColor first.
            HasTextColor = textColor.IsSome;
            if (HasTextColor) {
                Background = textColor.Value.Background;
                Foreground = textColor.Value.Foreground;
            }
            // Shown rows take the new colours at once.
            OnPropertyChanged(string.Empty);
        }

        public Color Background { get; private set; }
        public Color Foreground { get; private set; }

        public bool HasTextColor { get; private set; }
        private option<TextColor> TextColor {
            get { return _textColorizer.GetTextColor(_line); }
        }

        public int Index {
            get { return _index; }
        }
        public string Time { get; private set; }
        public string RawLine { get; private set; }

        /// <summary>
        /// Two rows with the same index are equal even if they wrap different lines.
        /// </summary>
        public bool Equals(LineViewModel other) {
            return other != null && Index == other.Index;
        }
        public override bool Equals(object other) {
            return other is LineViewModel line && Index == line.Index;
        }
        public override int GetHashCode() {
            return Index.GetHashCode();
        }
        public override string ToString() {
            return RawLine;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Calls the factory once and copies RawLine at construction; the other members forward to
        /// the wrapped line on each access.
        /// </summary>
        class LineWithNonLazyRawLine : ILine {
            readonly ILine _line;
            public LineWithNonLazyRawLine(Func<ILine> lineFactory) {
                _line = lineFactory();
                RawLine = _line.RawLine;
            }

            public object this[string s] {
                get { return _line[s]; }
            }
            public TimeSpan Time {
                get { return _line.Time; }
            }
            public string RawLine { get; private set; }
        }
    }
}

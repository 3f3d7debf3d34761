using System;
using System.ComponentModel;
using LogGrok.LogView;

namespace LogGrok.Search
{
    /// <summary>
    /// The search panel of a document: each change of the text or of an option searches again,
    /// through the one search document it takes from the factory, and the main view highlights
    /// the same text. Disposing it disposes that document.
    /// </summary>
    internal class SearchViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly SearchDocumentFactory _searchDocumentFactory;
        private readonly ILogHighlight _logHighlight;
        private string _searchText = string.Empty;
        private bool _isCaseSensitive;
        private bool _useRegex;

        public SearchViewModel(SearchDocumentFactory searchDocumentFactory, ILogHighlight logHighlight)
        {
            _searchDocumentFactory = searchDocumentFactory;
            _logHighlight = logHighlight;
        }

        public string SearchText
        {
            get { return _searchText; }
            set { _searchText = value ?? string.Empty; Search(); }
        }

        public bool IsCaseSensitive
        {
            get { return _isCaseSensitive; }
            set { _isCaseSensitive = value; Search(); }
        }

        public bool UseRegex
        {
            get { return _useRegex; }
            set { _useRegex = value; Search(); }
        }

        /// <summary>
        /// Whether there is a search whose results to show.
        /// </summary>
        public bool IsSearchActive
        {
            get { return _searchText.Length > 0; }
        }

        public SearchDocument Document { get; private set; }

        private void Search()
        {
            if (Document == null)
            {
                Document = _searchDocumentFactory.Create();
                OnPropertyChanged("Document");
            }
            Document.SetSearchPattern(new SearchPattern(_searchText, _isCaseSensitive, _useRegex));
            _logHighlight.HighlightedText = _searchText;
            _logHighlight.IsCaseSensitive = _isCaseSensitive;
            OnPropertyChanged("IsSearchActive");
        }

        public void Dispose()
        {
            if (Document != null)
                Document.Dispose();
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

using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using LogGrok.Core;
using LogGrok.FilterManager;
using LogGrok.Infrastructure.Controls;
using LogGrok.LogView;
using LogGrok.LogView.DataVirtualization;
using Nemerle.Builtins;
using Unity;

namespace LogGrok.Shell
{
    /// <summary>
    /// A document's view model: its lines, all of them or those its filters pass, its columns, the
    /// load's progress and the view of the "MainDocumentView" region around the list. The search
    /// moves it to a line and has it highlight the searched text.
    /// </summary>
    public class DocumentViewModel : ILineViewModelProviderAcceptor, ILogNavigation, ILogHighlight, INotifyPropertyChanged
    {
        private const string MainDocumentViewRegion = "MainDocumentView";

        private readonly LogProcessor _processor;
        private readonly LogGridViewFactory _gridViewFactory;
        private readonly Function<IItemProvider<int>, IItemProvider<LineViewModel>> _lineViewModelProviderFactory;
        private readonly SynchronizationContext _syncContext;
        private readonly IUnityContainer _container;
        private IItemProvider<int> _lineIndexes;
        private VirtualList<LineViewModel> _lines;
        private string _highlightedText;
        private bool _isCaseSensitive;

        public DocumentViewModel(LogProcessor processor,
            FilterManager.FilterManager filterManager,
            LogGridViewFactory gridViewFactory,
            Function<IItemProvider<int>, IItemProvider<LineViewModel>> lineViewModelProviderFactory,
            SynchronizationContext syncContext,
            IUnityContainer container)
        {
            _processor = processor;
            _gridViewFactory = gridViewFactory;
            _lineViewModelProviderFactory = lineViewModelProviderFactory;
            _syncContext = syncContext;
            _container = container;
            NavigateToLineRequest = new NavigateToLineRequest();

            processor.ProgressChanged += _ => OnPropertyChanged("Progress");
            ResetFilter();
            filterManager.RegisterClient(this);
        }

        public VirtualList<LineViewModel> Lines
        {
            get { return _lines; }
            private set { _lines = value; OnPropertyChanged("Lines"); }
        }

        public double Progress
        {
            get { return _processor.Progress; }
        }

        /// <summary>
        /// A new view on each read, since a view serves one list only.
        /// </summary>
        public ViewBase View
        {
            get { return _gridViewFactory.CreateView(true); }
        }

        /// <summary>
        /// A new region view on each read, over the document's one view model for that region.
        /// </summary>
        public FrameworkElement MainDocumentViewDecorator
        {
            get { return _container.Resolve<FrameworkElement>(MainDocumentViewRegion); }
        }

        public NavigateToLineRequest NavigateToLineRequest { get; private set; }

        public string HighlightedText
        {
            get { return _highlightedText; }
            set { _highlightedText = value; OnPropertyChanged("HighlightedText"); }
        }

        public bool IsCaseSensitive
        {
            get { return _isCaseSensitive; }
            set { _isCaseSensitive = value; OnPropertyChanged("IsCaseSensitive"); }
        }

        public void ResetFilter()
        {
            ShowLines(_processor);
        }

        public void SetItemProvider(DynamicFilteredLinesProvider itemProvider)
        {
            ShowLines(itemProvider);
        }

        private void ShowLines(IItemProvider<int> lineIndexes)
        {
            _lineIndexes = lineIndexes;
            Lines = new VirtualList<LineViewModel>(_lineViewModelProviderFactory.apply(lineIndexes), _syncContext);
        }

        /// <summary>
        /// Brings the line's row into view, if the line is among those shown.
        /// </summary>
        public void NavigateTo(int index)
        {
            var row = _lineIndexes.Fetch(0, _lineIndexes.Count - 1).IndexOf(index);
            if (row >= 0)
                NavigateToLineRequest.Raise(row);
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

/*
 * View model for one search tab. It holds the pattern the user enters, pushes it into the
 * SearchFilter and shows the lines of whatever provider it is given. SetSearchPattern copies a
 * pattern and calls StartSearch, which turns the case and regex flags into SearchOptions and
 * resets the filter. The document registers itself with the filter manager, and result providers
 * come in through SetItemProvider, which wraps them in a VirtualList bound to the synchronization
 * context. Provider progress drives SearchProgress and the flags derived from it, and selecting a
 * result navigates the main log to that line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using LogGrok.Core;
using LogGrok.FilterManager;
using LogGrok.LogView;
using LogGrok.LogView.DataVirtualization;
using Microsoft.Practices.Prism.Commands;

namespace LogGrok.Search
{
  internal class SearchDocument : ILineViewModelProviderAcceptor, IDisposable, INotifyPropertyChanged
  {
    public SearchDocument(ILogNavigation navigationService,
      FilterManager.FilterManager filterManager,
      SearchFilter searchFilter,
      IScratchPad scratchPad,
      LogGridViewFactory gridViewFactory,
      Nemerle.Builtins.Function<IItemProvider<int>, IItemProvider<LineViewModel>> lineViewModelProviderFactory,
      SynchronizationContext syncContext)
    {
      // All dependencies are required; any null throws before the document is registered with the
      // filter manager.
      if (syncContext == null) throw new ArgumentNullException("syncContext");
      if (lineViewModelProviderFactory == null) throw new ArgumentNullException("lineViewModelProviderFactory");
      if (gridViewFactory == null) throw new ArgumentNullException("gridViewFactory");
      if (scratchPad == null) throw new ArgumentNullException("scratchPad");
      if (searchFilter == null) throw new ArgumentNullException("searchFilter");
      if (filterManager == null) throw new ArgumentNullException("filterManager");
      if (navigationService == null) throw new ArgumentNullException("navigationService");

      _navigationService = navigationService;
      filterManager.RegisterClient(this);
      _searchFilter = searchFilter;
      _syncContext = syncContext;
      _gridViewFactory = gridViewFactory;
      _lineViewModelProviderFactory = lineViewModelProviderFactory;
      // Every item must be a LineViewModel, since Cast throws on anything else; raw lines go to
      // the scratch pad in the order given.
      AddToScratchPad =
        new DelegateCommand<IEnumerable<object>>(
          objs => { foreach (var x in objs.Cast<LineViewModel>()) scratchPad.AddText(x.RawLine); });

      // Wraps the single item in a one-element array so both commands share one path.
      AddSingleLineToScratchPad = new DelegateCommand<object>(o => AddToScratchPad.Execute(new[] { o }));
    }

    public void SetSearchPattern(SearchPattern pattern)
    {
      SearchText = pattern.Text;
      IsCaseSensitive = pattern.CaseSensitive;
      UseRegex = pattern.UseRegex;
      StartSearch();
    }

    public ViewBase CustomView
    {
      get { return _gridViewFactory.CreateView(false); }
    }

    public string SearchText
    {
      get { return _searchText; }
      // PropertyChanged is raised on every assignment, changed or not; IsCaseSensitive and
      // UseRegex behave the same way.
      set
      {
        if (_searchText != value)
        {
          _searchText = value;
        }
        OnPropertyChanged("SearchText");
      }
    }

    public bool IsCaseSensitive
    {
      get { return _isCaseSensitive; }
      set
      {
        if (value != _isCaseSensitive)
        {
          _isCaseSensitive = value;
        }
        OnPropertyChanged("IsCaseSensitive");
      }
    }

    public bool UseRegex
    {
      get { return _useRegex; }
      set
      {
        if (value != _useRegex)
        {
          _useRegex = value;
        }
        OnPropertyChanged("UseRegex");
      }
    }
    
    /// <summary>
    /// Clearing the text leaves the shared filter disabled, since SearchFilter treats empty text as
    /// off.
    /// </summary>
    public void Dispose()
    {
      _searchFilter.Reset(string.Empty, SearchOptions.None);
    }


    /// <summary>
    /// Progress drops to 0 first, so the view shows a running, indeterminate search before the
    /// filter reports anything. Example: case sensitive plus regex gives CaseSensitive | RegEx, and
    /// neither gives None.
    /// </summary>
    private void StartSearch()
    {
      SearchProgress = 0;
      var opts = SearchOptions.None;
      if (IsCaseSensitive)
      {
        opts |= SearchOptions.CaseSensitive;
      }
      if (UseRegex)
      {
        opts |= SearchOptions.RegEx;
      }

      _searchFilter.Reset(SearchText, opts);
    }


    public VirtualList<LineViewModel> SearchResults
    {
      get { return _searchResults; }
      set
      {
        _searchResults = value;
        OnPropertyChanged("SearchResults");
      }
    }

    /// <summary>
    /// Progress runs from 0 to 100: 0.5 makes both IsSearching and IsIndeterninateProgress true, 50
    /// only IsSearching, and 100 neither. For that reason the setter also notifies both derived
    /// properties.
    /// </summary>
    public double SearchProgress
    {
      get { return _searchProgress; }
      private set
      {
        _searchProgress = value;
        OnPropertyChanged("SearchProgress");
        OnPropertyChanged("IsIndeterninateProgress");
        OnPropertyChanged("IsSearching");
      }
    }
    public bool IsSearching
    {
      get { return SearchProgress < 100; }
    }
    
    public bool IsIndeterninateProgress
    {
      get { return SearchProgress < 1; }
    }

    public LineViewModel SelectedValue
    {
      get { return _selectedValue; }
      set
      {
        _selectedValue = value;
        // A null selection is stored and announced without navigating.
        if (value != null) _navigationService.NavigateTo(value.Index);
        OnPropertyChanged("SelectedValue");
      }
    }

    /// <summary>
    /// Does nothing for this document.
    /// </summary>
    void ILineViewModelProviderAcceptor.ResetFilter()
    {
    }

    /// <summary>
    /// The progress handler reads the _itemProvider field when it runs, so it reports whichever
    /// provider was stored last. Progress is also copied once right away, so the view is current
    /// without waiting for the next event.
    /// </summary>
    public void SetItemProvider(DynamicFilteredLinesProvider itemProvider)
    {
      _itemProvider = itemProvider;
      _itemProvider.ProgressChanged += _ => SearchProgress = _itemProvider.Progress;

      SearchResults = new VirtualList<LineViewModel>(_lineViewModelProviderFactory.apply(itemProvider), _syncContext);
      SearchProgress = _itemProvider.Progress;
    }

    public ICommand AddToScratchPad
    {
      get { return _addToScratchPad; }
      private set
      {
        _addToScratchPad = value;
        OnPropertyChanged("AddToScratchPad");
      }
    }

    public ICommand AddSingleLineToScratchPad
    {
      get { return _addSingleLineToScratchPad; }
      private set
      {
        _addSingleLineToScratchPad = value;
        OnPropertyChanged("AddSingleLineToScratchPad");
      }
    }
    private readonly ILogNavigation _navigationService;

    private LineViewModel _selectedValue;
    private DynamicFilteredLinesProvider _itemProvider;
    private readonly Nemerle.Builtins.Function<IItemProvider<int>, IItemProvider<LineViewModel>> _lineViewModelProviderFactory;
    private readonly SearchFilter _searchFilter;
    private readonly SynchronizationContext _syncContext;
    private readonly LogGridViewFactory _gridViewFactory;
    private string _searchText;
    private bool _isCaseSensitive;
    private bool _useRegex;
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
      // Copying the handler to a local avoids a race with a subscriber leaving between the null
      // check and the call.
      var handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private VirtualList<LineViewModel> _searchResults;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double _searchProgress;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private ICommand _addToScratchPad;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private ICommand _addSingleLineToScratchPad;
  }
}

/*
 * Search filter for the filter pipeline. Reset stores the text and options and raises Changed.
 * Each call to GetFilteredLinesProvider snapshots the current values into a provider that asks the
 * log processor for matching lines from a given index, so later Reset calls leave providers
 * already handed out unchanged.
 */
using System;
using System.Collections.Generic;
using LogGrok.Core;
using Nemerle.Collections;

namespace LogGrok.Search
{
  public class SearchFilter : IFilter
  {
    private readonly ILogProcessor _logProcessor;
    private SearchOptions _searchOptions = SearchOptions.None;
    private string _searchText = "";

    public SearchFilter(ILogProcessor logProcessor)
    {
      _logProcessor = logProcessor;
    }

    internal void Reset(string searchText, SearchOptions searchOptions)
    {
      _searchText = searchText;
      _searchOptions = searchOptions;
      Changed();
    }

    #region IFilter Members

    
    /// <summary>
    /// Starts with an empty handler, so Reset can raise it with no subscribers.
    /// </summary>
    public event Action Changed = () => { };

    public bool Enabled
    {
      // Empty text turns the filter off.
      get { return !_searchText.IsEmpty(); }
    }

    public int Priority
    {
      get { return int.MaxValue; }
    }

    public IFilteredLinesProvider GetFilteredLinesProvider()
    {
      return new FilteredLinesProvider(_searchOptions, _searchText, _logProcessor);
    }

    #endregion

    private class FilteredLinesProvider : IFilteredLinesProvider
    {
      private readonly SearchOptions _searchOptions;
      private readonly string _searchText;
      private readonly ILogProcessor _logProcessor;

      public IEnumerable<LineOrProgress> GetLines(int fromIndex)
      {
        return _logProcessor.GetLineWithText(_searchText, _searchOptions, fromIndex);
      }

      public FilteredLinesProvider(SearchOptions searchOptions, string searchText, ILogProcessor logProcessor)
      {
        _searchOptions = searchOptions;
        _searchText = searchText;
        _logProcessor = logProcessor;
      }
    }
  }
}

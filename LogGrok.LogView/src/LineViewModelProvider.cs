/*
 * Turns the line indexes of another index provider into `LineViewModel` items for a view. `Count`
 * and `CountChanged` come straight from the index provider, so the two always report the same
 * size. `Fetch` maps each index to a view model that shares the colorizer and meta information.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LogGrok.Core;

namespace LogGrok.LogView {
  public class LineViewModelProvider : IItemProvider<LineViewModel> {
    public LineViewModelProvider(IItemProvider<int> indexesProvider, TextColorizer textColorizer, IIndexedLineProvider coreLineProvider, MetaInformation metaInformation) {
      if (indexesProvider == null)
        throw new ArgumentNullException("indexesProvider");
      if (textColorizer == null)
        throw new ArgumentNullException("textColorizer");
      if (coreLineProvider == null)
        throw new ArgumentNullException("coreLineProvider");
      if (metaInformation == null)
        throw new ArgumentNullException("metaInformation");

      _indexesProvider = indexesProvider;
      _textColorizer = textColorizer;
      _coreLineProvider = coreLineProvider;
      _meta = metaInformation;

      // An empty handler comes first, since the index provider may report from its own thread
      // before anyone subscribes here.
      CountChanged += _ => { };
      // Count changes are re-raised from whatever thread the index provider uses, so subscribers
      // may be called off the UI thread.
      _indexesProvider.CountChanged += c => CountChanged(c);
    }

    public event Action<int> CountChanged;

    public int Count { get { return _indexesProvider.Count; } }

    public IList<LineViewModel> Fetch(int start, int end) {
      // The view model gets a delegate rather than the line text, so `GetLine` runs only if the
      // `LineViewModel` invokes it. The lambda captures that item's own `i`.
      return _indexesProvider.Fetch(start, end).Select(i => new LineViewModel(i, () => _coreLineProvider.GetLine(i), _meta, _textColorizer)).ToList();
    }

    public int Search(LineViewModel wildcard) {
      throw new NotSupportedException();
    }

    readonly IItemProvider<int> _indexesProvider;
    readonly TextColorizer _textColorizer;
    readonly MetaInformation _meta;
    readonly IIndexedLineProvider _coreLineProvider;
  }
}

/*
 * Rebuilds the filtered line source whenever a filter changes and hands it to every registered
 * client. The constructor hooks each filter's Changed event to UpdateLines. UpdateLines cancels
 * the previous provider's load. It then either resets all clients when no filter is enabled, or
 * builds a DynamicFilteredLinesProvider from the enabled filters' providers in Priority order.
 * FilterLines intersects a stream of line indices with one provider's output and passes progress
 * reports through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nemerle.Core;
using LogGrok.Core;
using LogGrok.LogView;

namespace LogGrok.FilterManager
{
    public partial class FilterManager
    {
        /// <summary>
        /// Re-read on every update, but only filters present at construction have their Changed
        /// event hooked.
        /// </summary>
        private readonly IEnumerable<IFilter> _filters;
        private readonly List<ILineViewModelProviderAcceptor> _clients = new List<ILineViewModelProviderAcceptor>();
        /// <summary>
        /// Kept so its load can be cancelled on the next change; it is not cleared when all filters
        /// are disabled.
        /// </summary>
        private DynamicFilteredLinesProvider _filter = null;

        public FilterManager(IEnumerable<IFilter> filters)
        {
            _filters = filters;
            foreach (IFilter filter in filters)
            {
                filter.Changed += () => UpdateLines();
            }
        }

        public void RegisterClient(ILineViewModelProviderAcceptor client)
        {
            _clients.Add(client);
        }

        private void UpdateLines()
        {
            if (_filter != null)
                _filter.CancelLoad();

            var enabledFilters = _filters.Where(f => f.Enabled).ToList();

            if (enabledFilters.Count == 0)
            {
                foreach (var client in _clients)
                    client.ResetFilter();
                return;
            }

            // Lower Priority values come first.
            var lineProviders = enabledFilters.OrderBy(f => f.Priority)
                                              .Select(f => f.GetFilteredLinesProvider())
                                              .ToList();

            _filter = new DynamicFilteredLinesProvider(GetLines(lineProviders));
            foreach (var client in _clients)
                client.SetItemProvider(_filter);
        }

        private IEnumerable<LineOrProgress> FilterLines(IFilteredLinesProvider filteredLineProvider, IEnumerable<LineOrProgress> lines)
        {
            var linesEnum = lines.GetEnumerator();
            bool hasMoreToDo = linesEnum.MoveNext();
            IEnumerator<LineOrProgress> filteredLinesEnum = null;

            // Ends as soon as either stream is exhausted, including a provider that yields nothing
            // at all.
            while (hasMoreToDo)
            {
                var current = linesEnum.Current;
                var lineItem = current as LineOrProgress.Line;

                if (current is LineOrProgress.Progress)
                {
                    yield return current;
                    hasMoreToDo = linesEnum.MoveNext();
                }
                else if (lineItem != null)
                {
                    int line = lineItem.index;
                    if (filteredLinesEnum == null)
                    {
                        // The provider is started at the current input line, so it only reports
                        // matches from there on; its first item is compared on the next pass
                        // without consuming the input line.
                        filteredLinesEnum = filteredLineProvider.GetLines(line).GetEnumerator();
                        hasMoreToDo = filteredLinesEnum.MoveNext();
                    }
                    else
                    {
                        var filteredCurrent = filteredLinesEnum.Current;
                        var progressItem = filteredCurrent as LineOrProgress.Progress;
                        var filteredLineItem = filteredCurrent as LineOrProgress.Line;

                        if (progressItem != null)
                        {
                            yield return new LineOrProgress.Progress(progressItem.value);
                            hasMoreToDo = filteredLinesEnum.MoveNext();
                        }
                        else if (filteredLineItem != null)
                        {
                            int filteredLine = filteredLineItem.index;
                            if (line == filteredLine)
                            {
                                yield return new LineOrProgress.Line(line);
                                // Short-circuit evaluation stops the loop once the input runs out,
                                // without advancing the provider.
                                hasMoreToDo = linesEnum.MoveNext() && filteredLinesEnum.MoveNext();
                            }
                            else
                            {
                                // A lagging input line is skipped; a lagging provider is dropped
                                // and restarted at the current line. For input 3,5,8 where
                                // GetLines(3) yields 4 and GetLines(5) yields 8: 3<4 skips, 5>4
                                // restarts, 5<8 skips, 8 is yielded.
                                if (line < filteredLine)
                                    hasMoreToDo = linesEnum.MoveNext();
                                else
                                    filteredLinesEnum = null;
                            }
                        }
                        else
                        {
                            throw new MatchFailureException();
                        }
                    }
                }
                else
                {
                    throw new MatchFailureException();
                }
            }
        }
    }
}

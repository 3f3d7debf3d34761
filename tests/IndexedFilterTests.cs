/*
 * Tests IndexedFilter, which passes only lines whose indexed field values are all ticked, and
 * FilterManager, which combines it with a search filter for a registered client. Each test writes
 * a log through the Logs helper, opens it to get a LogProcessor and its LineIndexer, and builds
 * the filter on that indexer. Expected numbers are zero-based line positions. GetLines(start) on
 * the filtered provider yields the passing lines from that line on. The last test feeds the
 * indexer by hand, so it can untick a value while lines are still arriving.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LogGrok.Core;
using LogGrok.FilterManager;
using LogGrok.IndexedFilter.Indexer;
using LogGrok.LogView;
using LogGrok.Search;
using Xunit;

namespace LogGrok.Tests
{
    public class IndexedFilterTests
    {
        private const string Log =
            "12:00:00.000 [1] INFO A - a\n" +
            "12:00:01.000 [2] ERROR A - b\n" +
            "12:00:02.000 [1] ERROR B - c\n" +
            "12:00:03.000 [2] INFO B - d\n" +
            "12:00:04.000 [1] WARN C - e\n";

        private static IndexedFilter.IndexedFilter Filter(string log, out LogProcessor processor)
        {
            LineIndexer indexer;
            processor = Logs.Open(Logs.Write(log), out indexer);
            return new IndexedFilter.IndexedFilter(indexer);
        }

        [Fact]
        public void IndexCountsEachValueOfAnIndexedField()
        {
            LogProcessor processor;
            var filter = Filter(Log, out processor);

            // Keys are compared through ToString, since the test builds its values as Text.
            var counts = filter.GetValueCounts("Severity").ToDictionary(pair => pair.Key.ToString(), pair => pair.Value);
            Assert.Equal(new Dictionary<string, int> { { "INFO", 2 }, { "ERROR", 2 }, { "WARN", 1 } }, counts);
            // The total counts every line over all values: 2 + 2 + 1.
            Assert.Equal(5, filter.GetTotalCount("Severity"));
        }

        [Fact]
        public void FilterPassesLinesWhoseValuesAreAllTicked()
        {
            LogProcessor processor;
            var filter = Filter(Log, out processor);
            var changes = 0;
            filter.Changed += () => changes++;
            // No value has been unticked yet, so the filter is off.
            Assert.False(filter.Enabled);

            filter.SetTicked("Severity", new Text("INFO"), false);
            Assert.True(filter.Enabled);
            Assert.Equal(new[] { 1, 2, 4 }, filter.GetFilteredLinesProvider().GetLines(0).Lines());

            filter.SetTicked("Thread", new Text("2"), false);
            Assert.Equal(new[] { 2, 4 }, filter.GetFilteredLinesProvider().GetLines(0).Lines());
            Assert.Equal(new[] { 4 }, filter.GetFilteredLinesProvider().GetLines(3).Lines());

            // With every value ticked again the filter is off; the test expects one Changed per
            // call over these four calls.
            filter.SetAllTicked("Severity", true);
            filter.SetTicked("Thread", new Text("2"), true);
            Assert.False(filter.Enabled);
            Assert.Equal(4, changes);
        }

        [Fact]
        public void FilterFindsSparseValuesAcrossChunksAndPages()
        {
            // WARN stands on lines 3 and 140000 only, so its index holds a line two chunks ahead.
            var lines = Enumerable.Range(0, 150000).Select(i =>
                string.Format("12:00:00.000 [{0}] {1} A - line {2}\n", i % 3, i == 3 || i == 140000 ? "WARN" : "INFO", i));
            LogProcessor processor;
            // Threads cycle 0, 1, 2 by line number over 150000 lines.
            var filter = Filter(string.Concat(lines), out processor);

            filter.SetTicked("Severity", new Text("INFO"), false);
            Assert.Equal(new[] { 3, 140000 }, filter.GetFilteredLinesProvider().GetLines(0).Lines());

            filter.SetTicked("Severity", new Text("INFO"), true);
            filter.SetTicked("Thread", new Text("0"), false);
            filter.SetTicked("Thread", new Text("1"), false);
            var passed = filter.GetFilteredLinesProvider().GetLines(100000).Lines();
            Assert.Equal(Enumerable.Range(100000, 50000).Where(i => i % 3 == 2), passed);
        }

        [Fact]
        public void FilterManagerIntersectsTheIndexedFilterWithTheSearch()
        {
            LogProcessor processor;
            var indexedFilter = Filter(Log, out processor);
            var searchFilter = new SearchFilter(processor);
            // The client gets a new provider when the filters change, and ResetFilter once none of
            // them is active.
            var manager = new FilterManager.FilterManager(new IFilter[] { indexedFilter, searchFilter });
            var client = new Client();
            manager.RegisterClient(client);

            indexedFilter.SetTicked("Severity", new Text("INFO"), false);
            Logs.Reset(searchFilter, "ERROR", SearchOptions.CaseSensitive);
            var result = client.Provider;
            // The combined provider fills asynchronously, so the test waits up to ten seconds for
            // Progress to reach 100 before reading it.
            Assert.True(SpinWait.SpinUntil(() => result.Progress == 100, 10000));
            Assert.Equal(new[] { 1, 2 }, result.Fetch(0, result.Count));

            // Clearing the search and ticking INFO again leaves no filter active, so the client is
            // told to reset instead of getting a provider.
            Logs.Reset(searchFilter, string.Empty, SearchOptions.None);
            indexedFilter.SetTicked("Severity", new Text("INFO"), true);
            Assert.True(client.IsReset);
        }

        [Fact]
        public void FilterSetWhileTheLogLoadsShowsEveryMatchingLineOnceTheLoadEnds()
        {
            var file = Logs.Write(Log);
            var processor = Logs.Open(file);
            // The processor and indexer are built separately here, so the test decides when each
            // line reaches the indexer.
            LineIndexer indexer;
            using (var stream = File.OpenRead(file))
                indexer = new LineIndexer(Logs.FormatOf(stream).Meta);
            var filter = new IndexedFilter.IndexedFilter(indexer);
            var client = new Client();
            new FilterManager.FilterManager(new IFilter[] { filter }).RegisterClient(client);

            indexer.Add(0, processor.GetLine(0));
            indexer.Add(1, processor.GetLine(1));
            filter.SetTicked("Severity", new Text("INFO"), false);
            for (var index = 2; index < processor.Count; index++)
                indexer.Add(index, processor.GetLine(index));
            indexer.Finish();

            // After Finish, the provider must grow to the three passing lines, so the test waits
            // for its Count.
            Assert.True(SpinWait.SpinUntil(() => client.Provider.Count == 3, 10000));
            // Fetch(0, 2) gives three items here, so its second argument is the last position,
            // taken inclusively.
            Assert.Equal(new[] { 1, 2, 4 }, client.Provider.Fetch(0, 2));
        }

        /// <summary>
        /// Records what a document view model would receive: the last provider handed over and
        /// whether it was told to reset.
        /// </summary>
        private class Client : ILineViewModelProviderAcceptor
        {
            public DynamicFilteredLinesProvider Provider { get; private set; }

            public bool IsReset { get; private set; }

            public void SetItemProvider(DynamicFilteredLinesProvider itemProvider)
            {
                Provider = itemProvider;
                // A new provider clears the flag, so IsReset tells which of the two calls came
                // last.
                IsReset = false;
            }

            public void ResetFilter()
            {
                IsReset = true;
            }
        }
    }
}

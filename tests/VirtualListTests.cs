/*
 * Checks that VirtualList fetches items from a DynamicFilteredLinesProvider a page at a time, on
 * demand, and reports later growth in the provider's count as a Reset. The source blocks after 250
 * indexes until the test releases it, so the count can be checked both before and after it grows.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using LogGrok.Core;
using LogGrok.LogView;
using LogGrok.LogView.DataVirtualization;
using Xunit;

namespace LogGrok.Tests
{
    public class VirtualListTests
    {
        [Fact]
        public void ItemsComeAPageAtATimeAndCountGrowthIsToldAsAReset()
        {
            var more = new ManualResetEventSlim();
            var provider = new DynamicFilteredLinesProvider(Indexes(more));
            Assert.True(SpinWait.SpinUntil(() => provider.Count == 250, 10000));
            var list = new VirtualList<int>(provider, new SynchronizationContext());
            var reset = new ManualResetEventSlim();
            list.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                    reset.Set();
            };

            Assert.Equal(250, list.Count);
            // IndexOf sees only fetched items: 150 is unknown until list[150] loads its page, and
            // 99 stays outside the pages fetched for 150 and 249.
            Assert.Equal(-1, list.IndexOf(150));
            Assert.Equal(150, list[150]);
            Assert.Equal(249, list[249]);
            Assert.Equal(199, list.IndexOf(199));
            Assert.Equal(-1, list.IndexOf(99));

            more.Set();
            Assert.True(reset.Wait(10000));
            Assert.Equal(300, list.Count);
            Assert.Equal(Enumerable.Range(0, 300), list.Cast<int>());
        }

        private static IEnumerable<LineOrProgress> Indexes(ManualResetEventSlim more)
        {
            for (var i = 0; i < 300; i++)
            {
                // Holds the producer at 250 indexes until the test sets the event.
                if (i == 250)
                    more.Wait();
                yield return new LineOrProgress.Line(i);
            }
        }
    }
}

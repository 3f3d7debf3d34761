/*
 * Checks text search over a three-line log. GetLineWithText yields matching line indexes in order
 * and ends with a progress item. NavigateToLineRequest accepts a raise with no listener.
 * SearchFilter, reset through reflection, is enabled only for non-empty text.
 */
using System.Linq;
using System.Threading;
using LogGrok.Core;
using LogGrok.Infrastructure.Controls;
using LogGrok.Search;
using Xunit;

namespace LogGrok.Tests
{
    public class SearchTests
    {
        [Fact]
        public void SearchFindsMatchingLinesInOrderWithProgressEndingAt100()
        {
            var processor = Logs.Open(Logs.Write(Logs.Text));

            // Without CaseSensitive, "SOCKET" matches "Socket.Read()" on the indented line, index
            // 1.
            var items = processor.GetLineWithText("SOCKET", SearchOptions.None, 0).ToList();
            Assert.Equal(new[] { 1 }, items.Lines());
            Assert.Equal(100, ((LineOrProgress.Progress)items.Last()).value);

            Assert.Empty(processor.GetLineWithText("SOCKET", SearchOptions.CaseSensitive, 0).Lines());
            Assert.Equal(new[] { 0, 2 }, processor.GetLineWithText(@"(lost|done)$", SearchOptions.RegEx, 0).Lines());
            Assert.Equal(new[] { 2 }, processor.GetLineWithText("o", SearchOptions.None, 2).Lines());
        }

        [Fact]
        public void PickingAResultBeforeAnyViewListensMovesNothingAndThrowsNothing()
        {
            new NavigateToLineRequest().Raise(1);
        }

        [Fact]
        public void SearchFilterIsOffForAnEmptyTextAndSearchesOtherwise()
        {
            var processor = Logs.Open(Logs.Write(Logs.Text));
            var filter = new SearchFilter(processor);
            var changes = 0;
            filter.Changed += () => changes++;

            Logs.Reset(filter, string.Empty, SearchOptions.None);
            Assert.False(filter.Enabled);

            Logs.Reset(filter, "Lost", SearchOptions.CaseSensitive);
            Logs.Reset(filter, "lost", SearchOptions.CaseSensitive);
            Assert.True(filter.Enabled);
            // One Changed event for each Reset, the empty one included.
            Assert.Equal(3, changes);
            Assert.Equal(new[] { 0 }, filter.GetFilteredLinesProvider().GetLines(0).Lines());
        }
    }
}

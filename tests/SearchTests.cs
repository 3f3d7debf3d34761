using System.Linq;
using System.Threading;
using LogGrok.Core;
using Xunit;

namespace LogGrok.Tests
{
    public class SearchTests
    {
        [Fact]
        public void SearchFindsMatchingLinesInOrderWithProgressEndingAt100()
        {
            var processor = Logs.Open(Logs.Write(Logs.Text));

            var items = processor.GetLineWithText("SOCKET", SearchOptions.None, 0).ToList();
            Assert.Equal(new[] { 1 }, items.Lines());
            Assert.Equal(100, ((LineOrProgress.Progress)items.Last()).value);

            Assert.Empty(processor.GetLineWithText("SOCKET", SearchOptions.CaseSensitive, 0).Lines());
            Assert.Equal(new[] { 0, 2 }, processor.GetLineWithText(@"(lost|done)$", SearchOptions.RegEx, 0).Lines());
            Assert.Equal(new[] { 2 }, processor.GetLineWithText("o", SearchOptions.None, 2).Lines());
        }
    }
}

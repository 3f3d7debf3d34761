/*
 * Checks that PagedStorage returns each page's bytes by its reserved number, and that parallel
 * calls get page numbers without gaps or repeats.
 */
using System.Linq;
using System.Threading.Tasks;
using LogGrok.Storage;
using Xunit;

namespace LogGrok.Tests
{
    public class StorageTests
    {
        [Fact]
        public void PagesAreReadBackAsWritten()
        {
            var storage = new PagedStorage(16);
            var first = storage.ReservePage();
            var second = storage.ReservePage();
            // Writing in the reverse of reservation order shows that pages are found by number,
            // not by write order.
            storage.StorePage(second, Enumerable.Repeat((byte)2, 16).ToArray());
            storage.StorePage(first, Enumerable.Range(0, 16).Select(i => (byte)i).ToArray());

            Assert.Equal(Enumerable.Range(0, 16).Select(i => (byte)i), storage.LoadPage(first));
            Assert.Equal(Enumerable.Repeat((byte)2, 16), storage.LoadPage(second));
        }

        [Fact]
        public void ConcurrentReservationsAreDistinctAndStartAtZero()
        {
            var storage = new PagedStorage(8);
            var pages = Enumerable.Range(0, 1000).AsParallel().Select(_ => storage.ReservePage()).ToList();

            // Sorted, the 1000 results must equal 0 to 999, so any duplicate or skipped number
            // fails.
            Assert.Equal(Enumerable.Range(0, 1000), pages.OrderBy(p => p));
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using LogGrok.Core;

namespace LogGrok.FilterManager
{
    public partial class FilterManager
    {
        /// <summary>
        /// The first provider's lines from the start, narrowed by each further provider in turn.
        /// FilterLines stops as soon as either side ends, which can cut off the last provider's own
        /// final progress, so the chain's end is told as progress 100.
        /// </summary>
        private IEnumerable<LineOrProgress> GetLines(List<IFilteredLinesProvider> lineProviders)
        {
            return lineProviders.Skip(1)
                .Aggregate(lineProviders[0].GetLines(0), (lines, provider) => FilterLines(provider, lines))
                .Concat(new[] { new LineOrProgress.Progress(100) });
        }
    }
}

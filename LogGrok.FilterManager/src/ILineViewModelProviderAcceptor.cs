/*
 * Receives the active filtered line provider, or a reset when no filter is enabled.
 */
using LogGrok.LogView;

namespace LogGrok.FilterManager
{
    public interface ILineViewModelProviderAcceptor
    {
        void SetItemProvider(DynamicFilteredLinesProvider itemProvider);
        void ResetFilter();
    }
}

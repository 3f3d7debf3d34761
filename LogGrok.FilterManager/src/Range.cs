/*
 * Immutable pair of integer bounds, start and end, set once by the constructor.
 */
namespace LogGrok.FilterManager
{
    public struct Range
    {
        public readonly int start;
        public readonly int end;

        public Range(int start, int end)
        {
            this.start = start;
            this.end = end;
        }
    }
}

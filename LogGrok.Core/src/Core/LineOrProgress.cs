namespace LogGrok.Core
{
    /// <summary>
    /// An item of a line sequence: the index of a line, or how far the sequence has got, in percent.
    /// </summary>
    public abstract class LineOrProgress
    {
        public sealed class Line : LineOrProgress
        {
            public readonly int index;

            public Line(int index)
            {
                this.index = index;
            }
        }

        public sealed class Progress : LineOrProgress
        {
            public readonly double value;

            public Progress(double value)
            {
                this.value = value;
            }
        }
    }
}

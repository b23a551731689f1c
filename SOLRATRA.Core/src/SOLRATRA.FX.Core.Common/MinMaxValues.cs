namespace SOLRATRA.FX.Core.Common
{
    /// <summary>
    /// A range of values from Min to Max in steps of Step.
    /// </summary>
    public class MinMaxValues
    {
        public int Min { get; }
        public int Max { get; }
        public int Step { get; }

        public MinMaxValues(int min, int max, int step)
        {
            Min = min;
            Max = max;
            Step = step;
        }
    }
}

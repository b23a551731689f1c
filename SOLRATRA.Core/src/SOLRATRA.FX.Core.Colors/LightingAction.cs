using SOLRATRA.FX.Core.Constant;

namespace SOLRATRA.FX.Core.Colors
{
    /// <summary>
    /// One step of a lighting sequence: an effect over ARGB colours.
    /// </summary>
    public class LightingAction
    {
        public Effect Effect { get; set; }

        /// <summary>
        /// ARGB colours, the first one shown first.
        /// </summary>
        public uint[] Color { get; set; }

        /// <summary>
        /// Brightness in percent.
        /// </summary>
        public int Brightness { get; set; }

        public int Duration { get; set; }

        public int Tempo { get; set; }
    }
}

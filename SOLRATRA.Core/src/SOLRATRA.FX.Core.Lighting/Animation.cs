using System.Collections.Generic;
using SOLRATRA.FX.Core.Colors;
using SOLRATRA.FX.Core.Device;

namespace SOLRATRA.FX.Core.Lighting
{
    /// <summary>
    /// A custom animation: sequences of lighting actions, each on its own LEDs.
    /// </summary>
    public class Animation
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public IList<Sequence> Sequence { get; set; }
    }

    /// <summary>
    /// Lighting actions played in order on a set of LEDs.
    /// </summary>
    public class Sequence
    {
        public bool IsLooped { get; set; }

        public PlayOnEvent PlayOnEvent { get; set; }

        /// <summary>
        /// IDs of the LEDs the sequence lights.
        /// </summary>
        public IList<int> LEDs { get; set; }

        public IList<LightingAction> Actions { get; set; }
    }
}

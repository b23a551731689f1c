// Stand-in for the keyboard vendor's API (Intrepid.FX.API.Core): the lighting data it takes.
using System.Collections.Generic;
using SOLRATRA.FX.API.Core.Lighting;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Device;

namespace Intrepid.FX.API.Core.Lighting
{
    public class AnimationAPI : IAnimationAPI
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public IList<ISequenceAPI> Sequence { get; set; }
    }

    public class SequenceAPI : ISequenceAPI
    {
        public bool IsLooped { get; set; }
        public bool AllLEDs { get; set; }
        public PlayOnEvent PlayOnEvent { get; set; }
        public IList<int> LEDs { get; set; }
        public IList<ILightingActionAPI> Actions { get; set; }
    }

    public class LightingActionAPI : ILightingActionAPI
    {
        public Effect Effect { get; set; }
        public int Duration { get; set; }
        public int Speed { get; set; }
        public uint[] Color { get; set; }
    }

    public class PredefinedAnimationAPI : IPredefinedAnimationAPI
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public Direction Direction { get; set; }
        public int Angle { get; set; }
        public int Brightness { get; set; }
        public uint[] Colors { get; set; }
        public int Duration { get; set; }
        public int Speed { get; set; }
        public IList<int> LEDs { get; set; }
        public PlayOnEvent PlayOnEvent { get; set; }
    }
}

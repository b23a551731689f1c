using System.Collections.Generic;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Device;

namespace SOLRATRA.FX.API.Core.Lighting
{
    /// <summary>
    /// A custom animation in the device's form.
    /// </summary>
    public interface IAnimationAPI
    {
        int ID { get; }

        string Name { get; }

        IList<ISequenceAPI> Sequence { get; }
    }

    public interface ISequenceAPI
    {
        bool IsLooped { get; }

        /// <summary>
        /// When true the sequence lights every LED and <see cref="LEDs"/> is not read.
        /// </summary>
        bool AllLEDs { get; }

        PlayOnEvent PlayOnEvent { get; }

        IList<int> LEDs { get; }

        IList<ILightingActionAPI> Actions { get; }
    }

    public interface ILightingActionAPI
    {
        Effect Effect { get; }

        int Duration { get; }

        int Speed { get; }

        /// <summary>
        /// ARGB colours.
        /// </summary>
        uint[] Color { get; }
    }

    /// <summary>
    /// A built-in animation of the device, with the settings it plays with.
    /// </summary>
    public interface IPredefinedAnimationAPI
    {
        int ID { get; }

        string Name { get; }

        Direction Direction { get; }

        int Angle { get; }

        int Brightness { get; }

        uint[] Colors { get; }

        int Duration { get; }

        int Speed { get; }

        IList<int> LEDs { get; }

        PlayOnEvent PlayOnEvent { get; }
    }
}

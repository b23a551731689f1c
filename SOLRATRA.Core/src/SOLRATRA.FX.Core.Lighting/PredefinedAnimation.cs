/*
 * Describes a device's built-in animation in two parts. The fixed part is the identity and an
 * AnimationCapabilities object. The other part is settable values a client fills in, such as
 * colours, brightness, tempo and LEDs. The constructor sets only the identity, the capabilities,
 * the direction and the angle. AnimationCapabilities is read-only and stores every constructor
 * argument as given.
 */
using System.Collections.Generic;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Device;

namespace SOLRATRA.FX.Core.Lighting
{
    /// <summary>
    /// An animation built into a device, with what of it can be customized.
    /// </summary>
    public class PredefinedAnimation
    {
        /// <summary>
        /// Brightness, Colors, Duration, Tempo, LEDs and PlayOnEvent are not set here, so they
        /// start at zero or null until a caller assigns them.
        /// </summary>
        public PredefinedAnimation(int id, string name, AnimationCapabilities capabilities, Direction direction, int angle, string description)
        {
            ID = id;
            Name = name;
            Capabilities = capabilities;
            Direction = direction;
            Angle = angle;
            Description = description;
        }

        public int ID { get; }

        public string Name { get; }

        public string Description { get; }

        public AnimationCapabilities Capabilities { get; }

        /// <summary>
        /// Direction and Angle take their first values from the constructor but may be changed
        /// afterwards, unlike ID, Name, Description and Capabilities.
        /// </summary>
        public Direction Direction { get; set; }

        public int Angle { get; set; }

        /// <summary>
        /// Starts at zero, because the constructor does not set it.
        /// </summary>
        public int Brightness { get; set; }

        /// <summary>
        /// ARGB colours.
        /// </summary>
        public uint[] Colors { get; set; }

        public int Duration { get; set; }

        public int Tempo { get; set; }

        public IList<int> LEDs { get; set; }

        public PlayOnEvent PlayOnEvent { get; set; }
    }

    /// <summary>
    /// What a predefined animation lets a client change.
    /// </summary>
    public class AnimationCapabilities
    {
        /// <summary>
        /// Each argument becomes the matching read-only property. SupportedDurations holds the
        /// array passed in, not a copy of it.
        /// </summary>
        public AnimationCapabilities(SupportLevel supportLevel, WorkingMode workingMode, bool supportsBrightnessCtrl, bool supportsTempoCtrl, bool supportsDurationCtrl, int numberOfColorSupported, Direction supportedDirections, bool supportsAngleCtrl, int[] supportedDurations)
        {
            SupportLevel = supportLevel;
            WorkingMode = workingMode;
            SupportsBrightnessCtrl = supportsBrightnessCtrl;
            SupportsTempoCtrl = supportsTempoCtrl;
            SupportsDurationCtrl = supportsDurationCtrl;
            NumberOfColorSupported = numberOfColorSupported;
            SupportedDirections = supportedDirections;
            SupportsAngleCtrl = supportsAngleCtrl;
            SupportedDurations = supportedDurations;
        }

        public SupportLevel SupportLevel { get; }
        public WorkingMode WorkingMode { get; }
        public bool SupportsBrightnessCtrl { get; }
        public bool SupportsTempoCtrl { get; }
        public bool SupportsDurationCtrl { get; }
        public int NumberOfColorSupported { get; }
        public Direction SupportedDirections { get; }
        public bool SupportsAngleCtrl { get; }
        public int[] SupportedDurations { get; }
    }
}

using System.Collections.Generic;

namespace SOLRATRA.FX.Core.Metadata.Win32.Classes
{
    /// <summary>
    /// A device's lights, their groups, its predefined animations and its lighting capabilities.
    /// Enum-valued fields hold the numbers of the matching <see cref="Constant"/> enums.
    /// </summary>
    public class LightingInfo
    {
        public LedInfo[] Leds { get; set; }

        public GroupInfo[] Groups { get; set; }

        public AnimationInfo[] Animations { get; set; }

        public LightingCapabilitiesInfo LightingCapabilities { get; set; }
    }

    public class LedInfo
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public int PseudoDeviceIndex { get; set; }
        public bool CanBeTurnedOff { get; set; }
        public bool IsMacroModeAttached { get; set; }
        public bool IsPowerStatusLED { get; set; }
    }

    public class GroupInfo
    {
        public int ID { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// IDs of the group's LEDs.
        /// </summary>
        public int[] LEDs { get; set; }
    }

    /// <summary>
    /// Capabilities of one of the device's predefined animations.
    /// </summary>
    public class AnimationInfo
    {
        public int ID { get; set; }
        public AnimationCapabilitiesInfo Capabilities { get; set; }
    }

    public class AnimationCapabilitiesInfo
    {
        public int SupportLevel { get; set; }
        public int WorkingMode { get; set; }
        public bool SupportsBrightnessCtrl { get; set; }
        public bool SupportsTempoCtrl { get; set; }
        public bool SupportsDurationCtrl { get; set; }
        public int NumberOfColorSupported { get; set; }
        public int SupportedDirections { get; set; }
        public bool SupportsAngleCtrl { get; set; }
        public int[] SupportedDurations { get; set; }
    }

    public class LightingCapabilitiesInfo
    {
        public int SupportedEffects { get; set; }

        /// <summary>
        /// Tempo names and values, in the order offered.
        /// </summary>
        public Dictionary<string, int> Tempo { get; set; }

        /// <summary>
        /// Duration names and values, in the order offered.
        /// </summary>
        public Dictionary<string, int> Duration { get; set; }

        public int BrightnessControlLevel { get; set; }
        public MinMaxInfo Brightness { get; set; }
        public int Directions { get; set; }
        public MinMaxInfo Angle { get; set; }
        public bool OnKeyPressSupported { get; set; }
        public bool CanChangeBootupAnimation { get; set; }
        public int CustomAnimationsSupport { get; set; }
    }
}

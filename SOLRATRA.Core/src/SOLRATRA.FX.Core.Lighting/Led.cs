using System.Collections.Generic;

namespace SOLRATRA.FX.Core.Lighting
{
    /// <summary>
    /// One light of a device.
    /// </summary>
    public class Led
    {
        public Led(int id, string description, int pseudoDeviceIndex, LedCapabilities capabilities)
        {
            ID = id;
            Description = description;
            PseudoDeviceIndex = pseudoDeviceIndex;
            Capabilities = capabilities;
        }

        public int ID { get; }

        public string Description { get; }

        /// <summary>
        /// Index of the part of the device the LED sits on.
        /// </summary>
        public int PseudoDeviceIndex { get; }

        public LedCapabilities Capabilities { get; }
    }

    public class LedCapabilities
    {
        public LedCapabilities(bool canBeTurnedOff, bool isMacroModeAttached, bool isPowerStatusLED)
        {
            CanBeTurnedOff = canBeTurnedOff;
            IsMacroModeAttached = isMacroModeAttached;
            IsPowerStatusLED = isPowerStatusLED;
        }

        public bool CanBeTurnedOff { get; }

        /// <summary>
        /// The LED shows the macro mode, so clients do not light it.
        /// </summary>
        public bool IsMacroModeAttached { get; }

        /// <summary>
        /// The LED shows the power status, so clients do not light it.
        /// </summary>
        public bool IsPowerStatusLED { get; }
    }

    /// <summary>
    /// A named set of LEDs.
    /// </summary>
    public class Group
    {
        public Group(int id, string description, IList<Led> leds)
        {
            ID = id;
            Description = description;
            Leds = leds;
        }

        public int ID { get; }

        public string Description { get; }

        public IList<Led> Leds { get; }
    }
}

using System;

namespace SOLRATRA.FX.Core.Constant
{
    /// <summary>
    /// Kind of device; the metadata and the registry give it as a number.
    /// </summary>
    public enum DeviceType
    {
        Keyboard = 1,
        Light = 2,
        Peripheral = 3
    }

    /// <summary>
    /// Interfaces a device offers; each bit gives the device manager one of its managers.
    /// </summary>
    [Flags]
    public enum SupportedInterfaces
    {
        Lighting = 1,
        Macro = 2,
        FWUpgrade = 4
    }

    public enum KeyboardLayout
    {
        Unknown,
        US_QWERTY,
        English_QWERTY,
        Russian_QWERTY,
        US_QWERTZ,
        Swiss_QWERTZ,
        Hebrew_QWERTY,
        Japanese_QWERTY,
        France_AZERTY,
        Woblink_QWERTZ,
        Italy_QWERTY
    }
}

/*
 * Declares the server's enums: registry change-notify flags, BRATADEX tempo, duration and action
 * codes, and activation option flags.
 */
using System;

namespace SOLRATRA.Background.Server.Classes
{
    /// <summary>
    /// Flag values combine bitwise; for example Key | Value gives 5.
    /// </summary>
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8,
    }





    enum BRATADEX_TempoType
    {
        Low = 0,
        Medium = 1,
        Fast = 2
    }

    enum BRATADEX_DurationType
    {
        Low = 0,
        Medium = 1,
        Fast = 2,
        /// <summary>
        /// 255 sits outside the 0–2 range used by the speed values.
        /// </summary>
        Loop = 255
    }

    enum BRATADEX_ActionType
    {
        Morph = 1,
        Pulse = 2,
        Color = 3,
        Release = 255
    }

    [Flags]
    enum ACTIVATEOPTIONS
    {
        AO_NONE = 0x00000000,
        AO_DESIGNMODE = 0x00000001,
        AO_NOERRORUI = 0x00000002,
        AO_NOSPLASHSCREEN = 0x00000004,
        AO_PRELAUNCH = 0x02000000
    }
}

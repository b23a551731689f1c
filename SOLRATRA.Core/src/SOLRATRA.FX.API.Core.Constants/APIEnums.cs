namespace SOLRATRA.FX.API.Core.Constants
{
    /// <summary>
    /// Outcome of a device API call; it converts to SOLRATRA.FX.Core.Constant.Result by value.
    /// </summary>
    public enum API_Result
    {
        Success = 0,
        Ok = Success,
        Error = 1
    }

    public enum API_KeyboardLayout
    {
        US_QWERTY = 1,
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

    /// <summary>
    /// Kinds of key action a device stores.
    /// </summary>
    public enum API_ActionType
    {
        KEYSTROKE,
        MACRO
    }

    public enum API_MacroEventType
    {
        KEYBOARD,
        TIMER
    }
}

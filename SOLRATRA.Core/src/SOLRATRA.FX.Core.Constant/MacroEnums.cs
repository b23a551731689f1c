using System;

namespace SOLRATRA.FX.Core.Constant
{
    /// <summary>
    /// Kinds of key action; as a capability the supported actions are combined.
    /// </summary>
    [Flags]
    public enum ActionType
    {
        NOT_SUPPORTED = 0,
        KEYSTROKE = 1,
        MACRO = 2,
        MODE = 4,
        ID = 8,
        KeyboardKeyDown = 16,
        KeyboardKeyUp = 32
    }

    public enum MacroEventType
    {
        KEYBOARD,
        TIMER
    }

    public enum KeyConfigurationType
    {
        /// <summary>
        /// The key takes any action.
        /// </summary>
        Programmable = 1
    }
}

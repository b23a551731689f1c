using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Constant;

namespace SOLRATRA.FX.Core.Macro
{
    /// <summary>
    /// The macro modes of a device: each mode binds its own actions to the keys.
    /// </summary>
    public interface IMacroModeProvider
    {
        event OnModeChangedEvent ModeChanged;

        int MacroModesCount { get; }

        int CurrentMode { get; }

        /// <summary>
        /// ARGB colour of each mode, mode 0 first.
        /// </summary>
        uint[] Colors { get; }

        Result SetMode(int modeID);
    }
}

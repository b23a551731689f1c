using System.Collections.Generic;
using SOLRATRA.FX.API.Core.Constants;

namespace SOLRATRA.FX.API.Core.Macro
{
    /// <summary>
    /// The key actions stored in the device.
    /// </summary>
    public interface IMacroManagerAPI
    {
        API_Result SetKeyActions(IList<IActionPerKeyAPI> actionsPerKey, bool isTemporal);

        /// <summary>
        /// Removes every stored key action.
        /// </summary>
        API_Result CleanConfiguration();
    }

    public interface IActionPerKeyAPI
    {
        int KeyID { get; }

        IList<IActionPerModeAPI> ActionsPerMode { get; }
    }

    public interface IActionPerModeAPI
    {
        int ModeID { get; }

        /// <summary>
        /// Null for an action the device cannot store.
        /// </summary>
        IKeyActionAPI Action { get; }
    }

    public interface IKeyActionAPI
    {
        API_ActionType Type { get; }
    }

    public interface IMacroEventAPI
    {
        API_MacroEventType Type { get; }
    }
}

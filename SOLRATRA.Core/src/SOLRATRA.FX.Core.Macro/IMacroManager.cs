using System.Collections.Generic;
using SOLRATRA.FX.Core.Constant;

namespace SOLRATRA.FX.Core.Macro
{
    /// <summary>
    /// A device's programmable keys and the actions bound to them.
    /// </summary>
    public interface IMacroManager
    {
        Result GetMacroCapabilites(out MacroCapabilities macroCapabilites);

        Result GetKeys(out IList<Key> keys);

        /// <summary>
        /// Binds the actions to the keys; a temporal binding is not kept by the device.
        /// </summary>
        Result SetKeyActions(IList<ActionPerKey> actionsPerKey, bool isTemporal);

        Result CleanConfiguration();
    }
}

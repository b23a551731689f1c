/*
 * Defines numbered keys for RPC configuration values, starting at 1.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace SOLRATRA.Common.Enums
{
    public enum RPCConfigurationValues
    {
        IsAlienFXSDKEnabled = 1,
        IsAlienFXSDKEngaged = 2
    }
}

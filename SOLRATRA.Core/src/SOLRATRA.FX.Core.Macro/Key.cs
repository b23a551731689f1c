/*
 * Describes a programmable key by its scan code, name and flags. A KeyCapabilities object gives
 * its configuration type and whether it switches the macro mode. All of these values are fixed at
 * construction.
 */
using SOLRATRA.FX.Core.Constant;

namespace SOLRATRA.FX.Core.Macro
{
    /// <summary>
    /// A programmable key.
    /// </summary>
    public class Key
    {
        public Key(ushort scanCode, string name, ushort flags, KeyCapabilities capabilities)
        {
            ScanCode = scanCode;
            Name = name;
            Flags = flags;
            Capabilities = capabilities;
        }

        public ushort ScanCode { get; }
        public string Name { get; }
        public ushort Flags { get; }
        public KeyCapabilities Capabilities { get; }
    }

    public class KeyCapabilities
    {
        /// <summary>
        /// Both values are stored as given and cannot change afterwards.
        /// </summary>
        public KeyCapabilities(KeyConfigurationType keyConfigurationType, bool isMacroModeAttached)
        {
            KeyConfigurationType = keyConfigurationType;
            IsMacroModeAttached = isMacroModeAttached;
        }

        public KeyConfigurationType KeyConfigurationType { get; }

        /// <summary>
        /// The key switches the macro mode.
        /// </summary>
        public bool IsMacroModeAttached { get; }
    }
}

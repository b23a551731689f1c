namespace SOLRATRA.FX.Core.Metadata.Win32.Classes
{
    /// <summary>
    /// A device's macro modes, their colours, its programmable keys and macro capabilities.
    /// </summary>
    public class MacroInfo
    {
        public int NumberOfModes { get; set; }

        /// <summary>
        /// ARGB colour of each mode, mode 0 first.
        /// </summary>
        public uint[] Colors { get; set; }

        public KeyInfo[] Keys { get; set; }

        public MacroCapabilitiesInfo MacroCapabilities { get; set; }
    }

    public class KeyInfo
    {
        public ushort ScanCode { get; set; }
        public string Name { get; set; }
        public ushort Flags { get; set; }

        /// <summary>
        /// A <see cref="Constant.KeyConfigurationType"/> value.
        /// </summary>
        public int KeyConfigurationType { get; set; }

        public bool IsMacroModeAttached { get; set; }
    }

    public class MacroCapabilitiesInfo
    {
        /// <summary>
        /// <see cref="Constant.ActionType"/> bits.
        /// </summary>
        public int SupportedActions { get; set; }

        public bool SupportsKeyPressRepetition { get; set; }
        public bool SupportsWhileToggleRepetition { get; set; }
        public MinMaxInfo DelayRange { get; set; }
    }
}

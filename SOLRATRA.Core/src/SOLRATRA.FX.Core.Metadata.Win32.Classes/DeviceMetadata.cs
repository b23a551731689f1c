namespace SOLRATRA.FX.Core.Metadata.Win32.Classes
{
    /// <summary>
    /// What a device's metadata file says about it: identity, lighting and macro keys.
    /// </summary>
    public class DeviceMetadata
    {
        public DeviceInfo DeviceInfo { get; set; }

        public LightingInfo LigthingInfo { get; set; }

        public MacroInfo MacroInfo { get; set; }
    }

    public class DeviceInfo
    {
        public string Model { get; set; }

        /// <summary>
        /// "0x" and four hex digits.
        /// </summary>
        public string VID { get; set; }

        /// <summary>
        /// "0x" and four hex digits.
        /// </summary>
        public string PID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// A <see cref="Constant.DeviceType"/> value.
        /// </summary>
        public int DeviceType { get; set; }

        /// <summary>
        /// <see cref="Constant.SupportedInterfaces"/> bits.
        /// </summary>
        public int SupportedInterfaces { get; set; }
    }

    /// <summary>
    /// A range of values from Min to Max in steps of Step.
    /// </summary>
    public class MinMaxInfo
    {
        public int Min { get; set; }
        public int Max { get; set; }
        public int Step { get; set; }
    }
}

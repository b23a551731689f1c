namespace SOLRATRA.FX.DeviceDiscovery.Interfaces.Win32
{
    /// <summary>
    /// One device entry of the registry.
    /// </summary>
    public interface IAFXDeviceInfo
    {
        string VID { get; }
        string PID { get; }
        string Model { get; }
        string Description { get; }
        int DeviceType { get; }
        int SupportedInterfaces { get; }

        /// <summary>
        /// Path of the library that holds the device's DeviceRepository.
        /// </summary>
        string CommunicationDLL { get; }
    }
}

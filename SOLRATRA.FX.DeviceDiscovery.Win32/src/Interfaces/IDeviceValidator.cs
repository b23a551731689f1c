namespace SOLRATRA.FX.DeviceDiscovery.Interfaces.Win32
{
    /// <summary>
    /// Tells whether a device entry is an authorized device.
    /// </summary>
    public interface IDeviceValidator
    {
        bool IsAuthorizedDevice(IAFXDeviceInfo deviceInfo);

        /// <summary>
        /// Also gives the metadata version of the device and whether its repository needs it.
        /// </summary>
        bool IsAuthorizedDevice(IAFXDeviceInfo deviceInfo, out string version, out bool metadataRequired);
    }
}

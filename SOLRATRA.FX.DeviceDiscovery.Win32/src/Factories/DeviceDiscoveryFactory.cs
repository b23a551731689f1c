/*
 * Creates one reader and one validator on first request and keeps them in static fields. The
 * validator is wired to the same shared reader, so registry keys and the authorized-device cache
 * are shared.
 */
#pragma warning disable 1591
using SOLRATRA.FX.DeviceDiscovery.Interfaces.Win32;
using SOLRATRA.FX.DeviceDiscovery.Win32.Classes;

namespace SOLRATRA.FX.DeviceDiscovery.Win32.Factories
{
    public class DeviceDiscoveryFactory
    {
        private static IDeviceValidator deviceValidator;

        private static IDeviceInfoReader deviceInfoReader;

        #region Public Methods

        public static IDeviceValidator NewDeviceValidator()
        {
            if (deviceValidator != null)
                return deviceValidator;
            // Getting the reader here creates it too if it did not exist yet.
            deviceValidator = new DeviceValidator { DeviceInfoReader = NewDeviceInfoReader() };
            return deviceValidator;
        }

        public static IDeviceInfoReader NewDeviceInfoReader()
        {
            if (deviceInfoReader != null)
                return deviceInfoReader;
            deviceInfoReader = new DeviceInfoReader();
            return deviceInfoReader;
        }

        #endregion
    }
}

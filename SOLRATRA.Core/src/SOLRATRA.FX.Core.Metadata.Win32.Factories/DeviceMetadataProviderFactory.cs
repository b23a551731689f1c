/*
 * Returns a new DeviceMetadataProvider on every call; the provider keeps no instance state.
 */
using SOLRATRA.FX.Core.Metadata.Win32.Helpers;

namespace SOLRATRA.FX.Core.Metadata.Win32.Factories
{
    public static class DeviceMetadataProviderFactory
    {
        public static DeviceMetadataProvider NewDeviceMetadataProvider()
        {
            return new DeviceMetadataProvider();
        }
    }
}

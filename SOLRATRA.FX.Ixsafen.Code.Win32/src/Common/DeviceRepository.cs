/*
 * Holds exactly one device manager, built from the given metadata when the repository is created.
 * The connect and disconnect events keep no handlers, so the list never changes.
 */
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Metadata.Win32.Classes;
using System.Collections.Generic;

namespace SOLRATRA.FX.Ixsafen.Code.Win32.Common
{
    public class DeviceRepository : IDeviceRepository
    {
        public IList<IDeviceManager> Devices { get; }

        public event OnNotificationEvent DeviceConnected { add { } remove { } }
        public event OnNotificationEvent DeviceDisconnected { add { } remove { } }

        public DeviceRepository(DeviceMetadata metadata)
        {
            var device = new DeviceManager(metadata);
            Devices = new List<IDeviceManager> { device };
        }
    }
}

using System.Collections.Generic;

namespace SOLRATRA.FX.Core.Common
{
    /// <summary>
    /// The devices that one communication library drives. Discovery creates it through the type
    /// named DeviceRepository, with the device's metadata or without arguments.
    /// </summary>
    public interface IDeviceRepository
    {
        IList<IDeviceManager> Devices { get; }

        event OnNotificationEvent DeviceConnected;

        event OnNotificationEvent DeviceDisconnected;
    }
}

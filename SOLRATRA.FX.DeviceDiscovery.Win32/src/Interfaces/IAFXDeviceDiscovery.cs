using System;
using System.Collections.Generic;
using SOLRATRA.FX.Core.Common;

namespace SOLRATRA.FX.DeviceDiscovery.Interfaces.Win32
{
    /// <summary>
    /// Finds the lighting-capable devices of this machine and keeps them initialized.
    /// </summary>
    public interface IAFXDeviceDiscovery
    {
        /// <summary>
        /// The initialized devices.
        /// </summary>
        List<IDeviceManager> AllDevices { get; }

        event OnNotificationEvent DeviceAddOrRemoved;

        /// <summary>
        /// Raised with the names of the devices whose model is connected for the first time.
        /// </summary>
        event Action<List<string>> NewDeviceConnectedForFirstTime;

        void Discover();

        /// <summary>
        /// The authorized-devices list as JSON text.
        /// </summary>
        string GetAuthorizedDeviceInfo();
    }
}

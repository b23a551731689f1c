using System.Collections.Generic;
using SOLRATRA.FX.Core.Common;

namespace SOLRATRA.FX.DeviceDiscovery.Interfaces.Win32
{
    /// <summary>
    /// Reads device entries and the authorized devices, and remembers which models have been
    /// initialized.
    /// </summary>
    public interface IDeviceInfoReader
    {
        List<IAFXDeviceInfo> Find();

        IList<AuthorizedDevice> GetAuthorizedDevices();

        /// <summary>
        /// Marks the model as initialized.
        /// </summary>
        bool IntializeDevice(string device);

        /// <summary>
        /// The models marked as initialized.
        /// </summary>
        List<string> FindInitializedDevices();
    }
}

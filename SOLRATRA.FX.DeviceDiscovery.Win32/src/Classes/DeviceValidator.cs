/*
 * Decides whether a device entry is on the authorized list by exact VID, PID and Model match. The
 * list is fetched lazily from the DeviceInfoReader property and kept once non-null. The overload
 * with outputs also returns the matched entry's version and metadata flag, which the discovery
 * code uses to pick a repository constructor.
 */
#pragma warning disable 1591
using System.Collections.Generic;
using System.Linq;
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.DeviceDiscovery.Interfaces.Win32;

namespace SOLRATRA.FX.DeviceDiscovery.Win32.Classes
{
    public class DeviceValidator : IDeviceValidator
    {
        private IList<AuthorizedDevice> authorizedDevices;
        /// <summary>
        /// A null reader or a null list makes every check return false, and the next check tries
        /// again.
        /// </summary>
        private IList<AuthorizedDevice> AuthorizedDevices
        {
            get
            {
                if (authorizedDevices == null)
                    authorizedDevices = DeviceInfoReader?.GetAuthorizedDevices();
                return authorizedDevices;
            }
        }

        public IDeviceInfoReader DeviceInfoReader { get; set; }

        #region IDeviceValidator implementation

        public bool IsAuthorizedDevice(IAFXDeviceInfo deviceInfo)
        {
            if (AuthorizedDevices == null || AuthorizedDevices.Count == 0)
                return false;
            // Reads the field directly; the getter just called has filled it when this line is
            // reached.
            return authorizedDevices.Any(ad => ad.VID == deviceInfo.VID && ad.PID == deviceInfo.PID && ad.Model == deviceInfo.Model);
        }
        
        public bool IsAuthorizedDevice(IAFXDeviceInfo deviceInfo, out string version, out bool metadataRequired)
        {
            // Set before any early return, so a false result always comes with an empty version
            // and false.
            version = string.Empty;
            metadataRequired = false;
            if (AuthorizedDevices == null || AuthorizedDevices.Count == 0)
                return false;

            var dev = authorizedDevices.FirstOrDefault(
              ad =>
                ad.VID == deviceInfo.VID &&
                ad.PID == deviceInfo.PID &&
                ad.Model == deviceInfo.Model);
            if (dev != null)
            {
                version = dev.Version;
                metadataRequired = dev.MetadataRequired;
            }
            return dev != null;
        }

        #endregion
    }
}

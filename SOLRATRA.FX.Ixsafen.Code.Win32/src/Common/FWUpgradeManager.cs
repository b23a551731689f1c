/*
 * Passes firmware version, upgrade check and flash requests to the native device's firmware
 * interface, reading that interface again on each call. When the device or its interface is null,
 * each method returns Error with its out values left at their defaults: an empty version string
 * and false flags.
 */
using SOLRATRA.FX.API.Core.Common;
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Constant;

namespace SOLRATRA.FX.Ixsafen.Code.Win32.Common
{
    public class FWUpgradeManager : IFWUpgradeManager
    {
        private readonly IDeviceManagerAPI ixsafenDevice;

        /// <summary>
        /// Empty accessors: progress handlers are never stored or raised.
        /// </summary>
        public event OnProgressChangedEvent OnProgressChanged { add { } remove { } }

        public Result GetFWVersion(out string version)
        {
            version = "";
            IFWUpgradeManagerAPI fwManagerAPI = ixsafenDevice?.FWUpgradeManager;

            if (fwManagerAPI == null)
            {
                return Result.Error;
            }

            return fwManagerAPI.GetFWVersion(out version);
        }

        public Result IsFWUpgradeRequired(string filename, out bool isUpgradeRequired)
        {
            isUpgradeRequired = false;
            IFWUpgradeManagerAPI fwManagerAPI = ixsafenDevice?.FWUpgradeManager;

            if (fwManagerAPI == null)
            {
                return Result.Error;
            }

            return fwManagerAPI.IsFWUpgradeRequired(filename, out isUpgradeRequired);
        }

        public Result FlashFW(string filename, out bool rebootRequired)
        {
            rebootRequired = false;
            IFWUpgradeManagerAPI fwManagerAPI = ixsafenDevice?.FWUpgradeManager;
            
            if (fwManagerAPI == null)
            {
                return Result.Error;
            }

            return fwManagerAPI.FlashFW(filename, out rebootRequired);
        }

        public FWUpgradeManager(IDeviceManagerAPI device)
        {
            ixsafenDevice = device;
        }
    }
}

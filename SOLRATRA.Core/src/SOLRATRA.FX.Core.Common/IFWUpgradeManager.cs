using SOLRATRA.FX.Core.Constant;

namespace SOLRATRA.FX.Core.Common
{
    /// <summary>
    /// Reads and upgrades a device's firmware from a firmware file.
    /// </summary>
    public interface IFWUpgradeManager
    {
        event OnProgressChangedEvent OnProgressChanged;

        Result GetFWVersion(out string version);

        Result IsFWUpgradeRequired(string filename, out bool isUpgradeRequired);

        Result FlashFW(string filename, out bool rebootRequired);
    }
}

using SOLRATRA.FX.API.Core.Constants;
using SOLRATRA.FX.API.Core.Lighting;
using SOLRATRA.FX.API.Core.Macro;

namespace SOLRATRA.FX.API.Core.Common
{
    /// <summary>
    /// A device as its vendor's API presents it; each interface it lacks is null.
    /// </summary>
    public interface IDeviceManagerAPI
    {
        API_KeyboardLayout SupportedKeyboardLayout { get; }

        ILightingManagerAPI LightingManager { get; }

        IMacroManagerAPI MacroManager { get; }

        IMacroModeProviderAPI MacroModeProvider { get; }

        IFWUpgradeManagerAPI FWUpgradeManager { get; }

        API_Result Initialize();

        API_Result Release();
    }

    /// <summary>
    /// The macro mode the device is in.
    /// </summary>
    public interface IMacroModeProviderAPI
    {
        int CurrentMode { get; }

        API_Result SetMode(int modeID);
    }

    /// <summary>
    /// The device's firmware, upgraded from a firmware file.
    /// </summary>
    public interface IFWUpgradeManagerAPI
    {
        API_Result GetFWVersion(out string version);

        API_Result IsFWUpgradeRequired(string filename, out bool isUpgradeRequired);

        API_Result FlashFW(string filename, out bool rebootRequired);
    }
}

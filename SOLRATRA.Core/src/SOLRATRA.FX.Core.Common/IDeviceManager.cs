using System.Collections.Generic;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Lighting;
using SOLRATRA.FX.Core.Macro;
using SOLRATRA.FX.Core.Settings;

namespace SOLRATRA.FX.Core.Common
{
    /// <summary>
    /// One device as the hub sees it: identity, state and the managers of the interfaces it
    /// supports (a manager is null when its interface is not supported).
    /// </summary>
    public interface IDeviceManager
    {
        #region Identity

        string Model { get; }

        /// <summary>
        /// Vendor id as written in the registry and metadata, for example "0x1234".
        /// </summary>
        string VID { get; }

        string PID { get; }

        string Name { get; }

        DeviceType DeviceType { get; }

        KeyboardLayout SupportedKeyboardLayout { get; }

        /// <summary>
        /// Tells apart devices of the same model, VID and PID.
        /// </summary>
        int Instance { get; }

        bool IsConnected { get; }

        SupportedInterfaces SupportedInterfaces { get; }

        bool ConvertPredefinedAnimation { get; }

        #endregion

        #region Managers

        IMacroModeProvider MacroModeProvider { get; }

        ILightingManager LightingManager { get; }

        IMacroManager MacroManager { get; }

        ISettingsManager SettingsManager { get; }

        IFWUpgradeManager FWUpgradeManager { get; }

        #endregion

        #region Events

        event OnNotificationEvent Connected;

        event OnNotificationEvent Disconnected;

        event OnConfigurationChangedEvent ConfigurationChanged;

        event OnSendMessageEvent SendMessage;

        #endregion

        #region Methods

        Result Initialize();

        Result Release();

        Result GetPredefinedAnimations(out IList<PredefinedAnimation> animations);

        /// <summary>
        /// Handles a message from a client; an answer comes back through <see cref="SendMessage"/>.
        /// </summary>
        void MessageRecived(string message);

        #endregion
    }
}

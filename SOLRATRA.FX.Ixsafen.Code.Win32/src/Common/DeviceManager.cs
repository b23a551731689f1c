/*
 * Wraps one keyboard device described by metadata. The constructor creates the native device API
 * object and stores whether its Initialize call succeeded, so Initialize() only reports that
 * stored result. It copies identity fields from DeviceInfo and builds the lighting, macro,
 * macro-mode and firmware managers, each only when its interface flag is set, all sharing the same
 * native object. Release forwards to that object. MessageRecived answers a "DEVICE_COLOR" request
 * by looking up this model's color in the registry and raising SendMessage with the reply.
 */
using SOLRATRA.FX.API.Core.Constants;
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Lighting;
using SOLRATRA.FX.Core.Macro;
using SOLRATRA.FX.Core.Settings;
using SOLRATRA.FX.Ixsafen.Code.Win32.Lighting;
using SOLRATRA.FX.Ixsafen.Code.Win32.Macro;
using SOLRATRA.FX.Core.Metadata.Win32.Classes;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;
using System.Collections.Generic;
using System;
using Microsoft.Win32;
using Intrepid.FX.API.Core.Common;
using SOLRATRA.FX.API.Core.Common;

namespace SOLRATRA.FX.Ixsafen.Code.Win32.Common
{
    public class DeviceManager : IDeviceManager
    {
        private static readonly ILogger logger = LoggerFactory.LoggerInstance;
        private readonly IDeviceManagerAPI ixsafenDevice;

        public DeviceManager(DeviceMetadata metadata)
        {
            // With null metadata or DeviceInfo the constructor returns at once, leaving every
            // property at its default, the native object null and the init result at Failed.
            DeviceInfo info = metadata?.DeviceInfo;

            if (info == null)
            {
                return;
            }

            try
            {
                // If construction or Initialize throws, the native object is cleared and the
                // result stays Failed, but setup continues, so the managers below receive a null
                // device. Success maps to Success; any other API result maps to Error.
                ixsafenDevice = new DeviceManagerAPI();
                _initResult = ixsafenDevice.Initialize() == API_Result.Success ? Result.Success : Result.Error;
            }
            catch (Exception ex)
            {
                ixsafenDevice = null;
                logger?.WriteError("Ixsafen KB Creation Error", null, ex.ToString());
            }

            Model = info.Model;
            VID = info.VID;
            PID = info.PID;
            Name = info.Name;
            DeviceType = (DeviceType)info.DeviceType;
            // Must run after the try block because the layout is read from the native object; when
            // that object is null the layout is Unknown.
            SupportedKeyboardLayout = getKeyboardLayout();
            Instance = 0;
            IsConnected = true;
            SupportedInterfaces = (SupportedInterfaces)info.SupportedInterfaces;

            // Each interface is chosen by masking its bit in the flags, so several managers can
            // coexist.
            if ((SupportedInterfaces & SupportedInterfaces.Lighting) > 0)
            {
                LightingManager = new LightingManager(metadata, ixsafenDevice);
            }

            if ((SupportedInterfaces & SupportedInterfaces.Macro) > 0)
            {
                // Kept as the concrete MacroManager because MacroModeProvider needs that type to
                // read the last per-key actions.
                MacroManager macroManager = new MacroManager(metadata, ixsafenDevice);
                MacroManager = macroManager;

                MacroInfo macroInfo = metadata.MacroInfo;

                // A mode provider exists only when metadata declares at least one macro mode;
                // otherwise it stays null.
                if (macroInfo != null && macroInfo.NumberOfModes > 0)
                {
                    MacroModeProvider = new MacroModeProvider(metadata, ixsafenDevice, macroManager);
                }
            }

            if ((SupportedInterfaces & SupportedInterfaces.FWUpgrade) > 0)
            {
                FWUpgradeManager = new FWUpgradeManager(ixsafenDevice);
            }
        }

        public string Model { get; }

        public string VID { get; }

        public string PID { get; }

        public string Name { get; }

        public DeviceType DeviceType { get; }

        public KeyboardLayout SupportedKeyboardLayout { get; }

        public int Instance { get; }

        public bool IsConnected { get; }

        public IMacroModeProvider MacroModeProvider { get; set; }

        public ILightingManager LightingManager { get; }

        public IMacroManager MacroManager { get; }

        public ISettingsManager SettingsManager { get; }

        public IFWUpgradeManager FWUpgradeManager { get; }

        public SupportedInterfaces SupportedInterfaces { get; }

        public bool ConvertPredefinedAnimation { get; }

        /// <summary>
        /// These accessors are empty, so subscribing or unsubscribing has no effect and no handler
        /// is ever called.
        /// </summary>
        public event OnNotificationEvent Connected { add { } remove { } }

        public event OnNotificationEvent Disconnected { add { } remove { } }

        public event OnConfigurationChangedEvent ConfigurationChanged { add { } remove { } }

        public event OnSendMessageEvent SendMessage;

        /// <summary>
        /// Failed remains when Initialize was never reached or threw; Error means it ran and did
        /// not return Success.
        /// </summary>
        private Result _initResult = Result.Failed;

        public Result Initialize() => _initResult;

        public Result Release()
        {
            // Without a native object there is nothing to release, so this reports Failed, not
            // Error.
            if (ixsafenDevice == null)
            {
                return Result.Failed;
            }

            return ixsafenDevice.Release() == SOLRATRA.FX.API.Core.Constants.API_Result.Success ? Result.Success : Result.Error;
        }

        public Result GetPredefinedAnimations(out IList<PredefinedAnimation> animations)
        {
            // The out value is null and Error is returned whenever no lighting manager was
            // created.
            animations = null;

            if (LightingManager != null)
            {
                return LightingManager.GetPredefinedAnimations(out animations);
            }

            return Result.Error;
        }

        private KeyboardLayout getKeyboardLayout()
        {
            // A null native object gives a null switch value, which matches no case and yields
            // Unknown, as does any layout not listed.
            switch (ixsafenDevice?.SupportedKeyboardLayout)
            {
                case API_KeyboardLayout.US_QWERTY:
                    return KeyboardLayout.US_QWERTY;
                case API_KeyboardLayout.English_QWERTY:
                    return KeyboardLayout.English_QWERTY;
                case API_KeyboardLayout.Russian_QWERTY:
                    return KeyboardLayout.Russian_QWERTY;
                case API_KeyboardLayout.US_QWERTZ:
                    return KeyboardLayout.US_QWERTZ;
                case API_KeyboardLayout.Swiss_QWERTZ:
                    return KeyboardLayout.Swiss_QWERTZ;
                case API_KeyboardLayout.Hebrew_QWERTY:
                    return KeyboardLayout.Hebrew_QWERTY;
                case API_KeyboardLayout.Japanese_QWERTY:
                    return KeyboardLayout.Japanese_QWERTY;
                case API_KeyboardLayout.France_AZERTY:
                    return KeyboardLayout.France_AZERTY;
                case API_KeyboardLayout.Woblink_QWERTZ:
                    return KeyboardLayout.Woblink_QWERTZ;
                case API_KeyboardLayout.Italy_QWERTY:
                    return KeyboardLayout.Italy_QWERTY;
                default:
                    return KeyboardLayout.Unknown;
            }
        }

        /// <summary>
        /// Caches the color found for this model; null means not looked up yet, or no Color value
        /// was present.
        /// </summary>
        private string color = null;

        private string readColorFromRegistry()
        {
            if (color != null) return color;

            try
            {
                // Opens the 64-bit registry view of the local machine so the same keys are read
                // from a 32-bit or 64-bit process.
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey capableDevicesKey = baseKey.OpenSubKey(@"SOFTWARE\Cyberel\System\BRATADEXCapableDevices"))
                    {
                        // Searches two levels, platform subkeys then device subkeys, for the first
                        // device whose Model value equals this device's Model. A missing key makes
                        // this call throw, which the outer catch turns into an empty result.
                        var platformsNames = capableDevicesKey.GetSubKeyNames();

                        foreach (var platformName in platformsNames)
                        {
                            using (RegistryKey platform = capableDevicesKey.OpenSubKey(platformName))
                            {
                                var devices = platform.GetSubKeyNames();
                                foreach (var deviceName in devices)
                                {
                                    using (RegistryKey deviceKey = platform.OpenSubKey(deviceName))
                                    {
                                        // Errors while reading one device key are swallowed so the
                                        // search moves on to the next device.
                                        try
                                        {
                                            string model = deviceKey.GetValue("Model") as string;

                                            if (!string.IsNullOrEmpty(model))
                                            {
                                                if (model == Model)
                                                {
                                                    // On a match without a Color value, an empty string
                                                    // is returned but nothing is cached, so the next
                                                    // request searches again.
                                                    color = deviceKey.GetValue("Color") as string;
                                                    if (color != null) return color;
                                                    return string.Empty;
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return string.Empty;
        }

        public void MessageRecived(string message)
        {
            if (message == "DEVICE_COLOR")
            {
                // The reply is "DEVICE_COLOR:" followed by the color, or just "DEVICE_COLOR:" when
                // none is found; any other message is ignored.
                SendMessage?.Invoke(this, $"DEVICE_COLOR:{readColorFromRegistry()}");
            }
        }
    }
}

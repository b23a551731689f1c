/*
 * Tracks the current macro mode, the number of modes and the per-mode colors from metadata, passes
 * mode changes on to the native device and raises ModeChanged. The constructor also sets up the
 * macro engine, finds the HID device by VID and PID, and registers getKeyActionCallbackHid. That
 * callback turns raw HID reports into mode cycling or into key ids 1 to 9, and looks up the
 * keyboard action that MacroManager last stored for that key in the current mode.
 */
using SOLRATRA.FX.API.Core.Common;
using SOLRATRA.FX.API.Core.Constants;
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Macro;
using SOLRATRA.FX.Core.Metadata.Win32.Classes;
using SOLRATRA.FX.Ixsafen.Code.Win32.Macro;
using SOLRATRA.Macro.Engine.Classes;
using System;
using System.Globalization;
using System.Linq;

namespace SOLRATRA.FX.Ixsafen.Code.Win32.Common
{
    public class MacroModeProvider : IMacroModeProvider
    {
        private readonly IDeviceManagerAPI ixsafenDevice;

        private DeviceMetadata metadata;

        public event OnModeChangedEvent ModeChanged;

        public MacroModeProvider(DeviceMetadata deviceMetadata, IDeviceManagerAPI device, MacroManager macroManager)
        {
            metadata = deviceMetadata;
            ixsafenDevice = device;
            _macroManager = macroManager;

            // With no macro info the count stays 0, the mode 0, the colors null, and no engine
            // callback is registered.
            MacroInfo info = metadata?.MacroInfo;

            if (info == null)
            {
                return;
            }

            MacroModesCount = info.NumberOfModes;

            try
            {
                // A null native object or a failing read falls back to mode 0.
                CurrentMode = ixsafenDevice.MacroModeProvider.CurrentMode;
            }
            catch (Exception)
            {
                CurrentMode = 0;
            }

            Colors = info.Colors;

            if (MacroEngine.Initialize())
            {
                // The first two characters are dropped and the rest parsed as hex, e.g. "0x1A2B"
                // gives 0x1A2B; a failed parse leaves the value at 0.
                ushort.TryParse(deviceMetadata.DeviceInfo.VID.Substring(2), NumberStyles.AllowHexSpecifier, null, out ushort vid);
                ushort.TryParse(deviceMetadata.DeviceInfo.PID.Substring(2), NumberStyles.AllowHexSpecifier, null, out ushort pid);

                UIntPtr handle = MacroEngine.FindHidDeviceHandle(vid, pid, 0x03, 0, 1, 0xC);

                // Without a device handle no macro processor is made, so HID reports never reach
                // the callback.
                if (handle != UIntPtr.Zero)
                {
                    _macroProcessor = MacroEngine.GetMacroProcessorForDevice(handle, null, getKeyActionCallbackHid);
                }
            }
        }

        public int MacroModesCount { get; }

        public int CurrentMode { get; private set; }

        public uint[] Colors { get; }

        public Result SetMode(int modeID)
        {
            // Rejects an id at or above the mode count, or equal to the current mode; for example,
            // with 3 modes, SetMode(3) returns Error.
            if (modeID >= MacroModesCount || CurrentMode == modeID)
            {
                return Result.Error;
            }

            // The mode and the event change even when no native mode provider is there to receive
            // the new mode.
            CurrentMode = modeID;
            IMacroModeProviderAPI modeProviderAPI = ixsafenDevice?.MacroModeProvider;

            if (modeProviderAPI != null)
            {
                modeProviderAPI.SetMode(modeID);
            }

            ModeChanged?.Invoke(this, CurrentMode);

            return Result.Success;
        }

        /// <summary>
        /// Remembers the key id of the last press, so that a following report with no recognized
        /// key byte can be reported as that key's release.
        /// </summary>
        private ushort _lastMakeCode;

        private MacroManager _macroManager;
        private SOLRATRA.Macro.Engine.Classes.MacroProcessor _macroProcessor = null;

        private KeyAction getKeyActionCallbackHid(byte[] hidData, long timeStamp, out ushort makeCode, out ushort flags, out ushort vKey, out uint message, out uint extraInformation)
        {
            KeyAction action = null;
            makeCode = 0;
            flags = 0;
            vKey = 0;
            message = 0U;
            extraInformation = 0U;

            // These bytes cycle the mode with wrap-around, e.g. with 3 modes 2 goes to 0 and 0
            // goes to 1. With a single mode, SetMode(0) is rejected as unchanged, so nothing
            // happens. The callback returns null here.
            if (hidData[1] == 0x50 || hidData[1] == 0x4A || hidData[1] == 0x4B)
            {
                if (CurrentMode + 1 == MacroModesCount)
                {
                    SetMode(0);
                }
                else
                {
                    SetMode(CurrentMode + 1);
                }
            }
            else if (hidData[0] == 0x02)
            {
                // Three different byte values map to each key id from 1 to 5; ids 6 to 9 each have
                // one value.
                if (hidData[1] == 0x51 || hidData[1] == 0x56 || hidData[1] == 0x5B)
                {
                    makeCode = 1;
                }
                else if (hidData[1] == 0x52 || hidData[1] == 0x57 || hidData[1] == 0x5C)
                {
                    makeCode = 2;
                }
                else if (hidData[1] == 0x53 || hidData[1] == 0x58 || hidData[1] == 0x5D)
                {
                    makeCode = 3;
                }
                else if (hidData[1] == 0x54 || hidData[1] == 0x59 || hidData[1] == 0x5E)
                {
                    makeCode = 4;
                }
                else if (hidData[1] == 0x55 || hidData[1] == 0x5A || hidData[1] == 0x5F)
                {
                    makeCode = 5;
                }
                else if (hidData[1] == 0x4C)
                {
                    makeCode = 6;
                }
                else if (hidData[1] == 0x4D)
                {
                    makeCode = 7;
                }
                else if (hidData[1] == 0x4E)
                {
                    makeCode = 8;
                }
                else if (hidData[1] == 0x4F)
                {
                    makeCode = 9;
                }

                // An unrecognized second byte counts as a release: the remembered key id is reused
                // with the key-up flag and then cleared. A release with no earlier press looks up
                // key id 0.
                if (makeCode != 0)
                {
                    _lastMakeCode = makeCode;
                }
                else
                {
                    makeCode = _lastMakeCode;
                    flags = 0x0001; // key up
                    _lastMakeCode = 0;
                }

                var actionsPerKey = _macroManager.LastActionsPerKey;
                if (actionsPerKey != null)
                {
                    int keyId = makeCode;
                    var act = actionsPerKey.FirstOrDefault((d) => d.KeyID == keyId);
                    if (act != null)
                    {
                        // Only keyboard key-down or key-up macros bound to the current mode
                        // qualify; any other action type leaves the result null.
                        var actionForThisMode = act.ActionPerMode.FirstOrDefault((m) => m.ModeID == CurrentMode && (m.Macro.ActionType == ActionType.KeyboardKeyUp || m.Macro.ActionType == ActionType.KeyboardKeyDown));
                        if (actionForThisMode != null)
                            action = actionForThisMode.Macro;
                    }
                }
            }
            // Null means the engine gets no action for this report.
            return action;
        }
    }
}

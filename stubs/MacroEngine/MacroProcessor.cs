// Stand-in for the macro engine's per-device processor: it asks the device's callbacks for the action of each input and plays it by logging it.
using System;
using SOLRATRA.FX.Core.Macro;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;

namespace SOLRATRA.Macro.Engine.Classes
{
    /// <summary>
    /// Turns one device's input into the actions its callbacks return.
    /// </summary>
    public class MacroProcessor
    {
        private static readonly ILogger logger = LoggerFactory.LoggerInstance;
        private readonly GetKeyActionCallback keyboardCallback;
        private readonly GetKeyActionCallbackHid hidCallback;
        private readonly UIntPtr deviceHandle;

        internal MacroProcessor(UIntPtr deviceHandle, GetKeyActionCallback keyboardCallback, GetKeyActionCallbackHid hidCallback)
        {
            this.deviceHandle = deviceHandle;
            this.keyboardCallback = keyboardCallback;
            this.hidCallback = hidCallback;
        }

        internal KeyAction ProcessKey(ushort makeCode, ushort flags, ushort vKey, uint message, uint extraInformation, long timeStamp)
        {
            var action = keyboardCallback?.Invoke(makeCode, flags, vKey, message, extraInformation, timeStamp);
            play(action, makeCode, flags);
            return action;
        }

        internal KeyAction ProcessHidReport(byte[] report, long timeStamp)
        {
            if (hidCallback == null)
                return null;
            var action = hidCallback(report, timeStamp, out ushort makeCode, out ushort flags, out ushort vKey, out uint message, out uint extraInformation);
            play(action, makeCode, flags);
            return action;
        }

        private void play(KeyAction action, ushort makeCode, ushort flags)
        {
            if (action == null)
                return;
            var name = (action as FX.Core.Macro.Macro)?.Name;
            logger?.WriteLine($"MacroProcessor 0x{deviceHandle.ToUInt64():X8}: key {makeCode} {((flags & 0x0001) != 0 ? "up" : "down")} plays {action.ActionType} {name}");
        }
    }
}

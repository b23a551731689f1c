// Stand-in for the macro engine's Windows raw-input and HID layer: key events and HID reports are read from the file or FIFO named by SOLRATRA_MACRO_INPUT, or given by the static calls RaiseKeyboardInput and SendHidReport.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using SOLRATRA.FX.Core.Macro;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;

namespace SOLRATRA.Macro.Engine.Classes
{
    /// <summary>
    /// A key event as raw input reports it.
    /// </summary>
    public delegate void KeyboardRawInputEventHandler(ushort makeCode, ushort flags, ushort vKey, uint message, uint extraInformation, long timeStamp);

    /// <summary>
    /// Gives the action to play for a key event of a device.
    /// </summary>
    public delegate KeyAction GetKeyActionCallback(ushort makeCode, ushort flags, ushort vKey, uint message, uint extraInformation, long timeStamp);

    /// <summary>
    /// Gives the action to play for a HID report of a device, and the key event it stands for.
    /// </summary>
    public delegate KeyAction GetKeyActionCallbackHid(byte[] hidData, long timeStamp, out ushort makeCode, out ushort flags, out ushort vKey, out uint message, out uint extraInformation);

    /// <summary>
    /// Delivers keyboard input and HID reports. Input lines, in the file or FIFO named by
    /// SOLRATRA_MACRO_INPUT (read from its start, then followed as lines are added):
    /// "key makeCode flags vKey [message [extraInformation]]" raises KeyboardRawInputEvent and
    /// "hid vid pid byte..." hands the report to the processor of that device. Numbers are
    /// decimal or 0x-prefixed hex; blank lines and lines starting with # are skipped.
    /// </summary>
    public static class MacroEngine
    {
        #region Fields

        private const string inputVariable = "SOLRATRA_MACRO_INPUT";

        private static readonly ILogger logger = LoggerFactory.LoggerInstance;
        private static readonly object sync = new object();
        private static readonly Dictionary<UIntPtr, MacroProcessor> processors = new Dictionary<UIntPtr, MacroProcessor>();
        private static bool running;

        #endregion

        public static event KeyboardRawInputEventHandler KeyboardRawInputEvent;

        #region Public Methods

        /// <summary>
        /// Starts the engine once; later calls only report that it runs. False when the input
        /// file that SOLRATRA_MACRO_INPUT names does not exist.
        /// </summary>
        public static bool Initialize()
        {
            lock (sync)
            {
                if (running)
                    return true;
                var path = Environment.GetEnvironmentVariable(inputVariable);
                if (!string.IsNullOrEmpty(path))
                {
                    if (!File.Exists(path))
                    {
                        logger?.WriteLine("MacroEngine: input " + path + " not found, engine not started");
                        return false;
                    }
                    new Thread(() => readInput(path)) { IsBackground = true, Name = "MacroEngineInput" }.Start();
                    logger?.WriteLine("MacroEngine: reading input from " + path);
                }
                running = true;
                return true;
            }
        }

        /// <summary>
        /// The handle of the device's HID collection. Only the vendor and product ids select it
        /// here: every report of the device belongs to the collection asked for.
        /// </summary>
        public static UIntPtr FindHidDeviceHandle(ushort vendorId, ushort productId, int interfaceNumber, int collection, int usage, int usagePage)
        {
            return new UIntPtr(((uint)vendorId << 16) | productId);
        }

        /// <summary>
        /// Creates the processor of the device; it replaces the device's previous processor.
        /// </summary>
        public static MacroProcessor GetMacroProcessorForDevice(UIntPtr deviceHandle, GetKeyActionCallback keyboardCallback, GetKeyActionCallbackHid hidCallback)
        {
            var processor = new MacroProcessor(deviceHandle, keyboardCallback, hidCallback);
            lock (sync)
                processors[deviceHandle] = processor;
            return processor;
        }

        /// <summary>
        /// Delivers a key event to the KeyboardRawInputEvent handlers and to the processors.
        /// </summary>
        public static void RaiseKeyboardInput(ushort makeCode, ushort flags, ushort vKey, uint message = 0, uint extraInformation = 0)
        {
            var timeStamp = DateTime.Now.Ticks;
            KeyboardRawInputEvent?.Invoke(makeCode, flags, vKey, message, extraInformation, timeStamp);
            foreach (var processor in currentProcessors())
                processor.ProcessKey(makeCode, flags, vKey, message, extraInformation, timeStamp);
        }

        /// <summary>
        /// Hands a HID report of the device to its processor and returns the action played, or
        /// null when the device has no processor or the report plays nothing.
        /// </summary>
        public static KeyAction SendHidReport(ushort vendorId, ushort productId, byte[] report)
        {
            MacroProcessor processor;
            lock (sync)
                processors.TryGetValue(FindHidDeviceHandle(vendorId, productId, 0, 0, 0, 0), out processor);
            return processor?.ProcessHidReport(report, DateTime.Now.Ticks);
        }

        #endregion

        #region Private methods

        private static List<MacroProcessor> currentProcessors()
        {
            lock (sync)
                return processors.Values.ToList();
        }

        private static void readInput(string path)
        {
            while (true)
            {
                try
                {
                    // A FIFO blocks here until a writer opens it; at its end, or at the end of a
                    // file, reading goes on when more lines come.
                    using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        while (true)
                        {
                            var line = reader.ReadLine();
                            if (line == null)
                                Thread.Sleep(100);
                            else
                                dispatch(line);
                        }
                    }
                }
                catch (Exception ex) when (!(ex is ThreadAbortException))
                {
                    logger?.WriteError("MacroEngine: reading input failed", path, ex.Message);
                    Thread.Sleep(1000);
                }
            }
        }

        private static void dispatch(string line)
        {
            var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
                return;
            try
            {
                var numbers = parts.Skip(1).Select(parseNumber).ToArray();
                if (parts[0] == "key" && numbers.Length >= 3)
                    RaiseKeyboardInput((ushort)numbers[0], (ushort)numbers[1], (ushort)numbers[2], numbers.ElementAtOrDefault(3), numbers.ElementAtOrDefault(4));
                else if (parts[0] == "hid" && numbers.Length >= 3)
                    SendHidReport((ushort)numbers[0], (ushort)numbers[1], numbers.Skip(2).Select(n => (byte)n).ToArray());
                else
                    logger?.WriteLine("MacroEngine: input line not understood: " + line);
            }
            catch (FormatException)
            {
                logger?.WriteLine("MacroEngine: input line not understood: " + line);
            }
            catch (Exception ex)
            {
                logger?.WriteError("MacroEngine: input line failed, skipped", line, ex.ToString());
            }
        }

        private static uint parseNumber(string text)
        {
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? uint.Parse(text.Substring(2), NumberStyles.AllowHexSpecifier)
                : uint.Parse(text);
        }

        #endregion
    }
}

// Stand-in for the keyboard vendor's API (Intrepid.FX.API.Core): one keyboard that keeps what it is sent (LED colours, brightness, boot and default animations, macro-mode colours, key actions, mode, firmware version) and logs each change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Intrepid.FX.API.Core.Lighting;
using SOLRATRA.FX.API.Core.Common;
using SOLRATRA.FX.API.Core.Constants;
using SOLRATRA.FX.API.Core.Lighting;
using SOLRATRA.FX.API.Core.Macro;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;

namespace Intrepid.FX.API.Core.Common
{
    /// <summary>
    /// The keyboard, reached through every interface of its API. Each call is refused with
    /// Error while the keyboard is not initialized.
    /// </summary>
    public class DeviceManagerAPI : IDeviceManagerAPI, ILightingManagerAPI, IMacroManagerAPI, IMacroModeProviderAPI, IFWUpgradeManagerAPI
    {
        #region Fields

        private static readonly ILogger logger = LoggerFactory.LoggerInstance;
        private readonly object sync = new object();

        /// <summary>
        /// The animations built into the keyboard's firmware.
        /// </summary>
        private readonly List<PredefinedAnimationAPI> predefinedAnimations = new List<PredefinedAnimationAPI>
        {
            new PredefinedAnimationAPI { ID = 1, Name = "Breathing", Brightness = 100, Speed = 2, Colors = new uint[] { 0xFFFFFFFF }, LEDs = new[] { 1, 2, 3 } },
            new PredefinedAnimationAPI { ID = 2, Name = "Wave", Brightness = 100, Speed = 2, Duration = 1000, Direction = Direction.LeftToRight, Colors = new uint[] { 0xFFFF0000, 0xFF0000FF }, LEDs = new[] { 1, 2, 3 } },
            new PredefinedAnimationAPI { ID = 3, Name = "Starlight", Brightness = 100, Speed = 1, Colors = new uint[] { 0xFFFFFF00 }, LEDs = new[] { 1, 2, 3 } }
        };

        #endregion

        #region Keyboard state

        /// <summary>
        /// The keyboard initialized last.
        /// </summary>
        public static DeviceManagerAPI Current { get; private set; }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// ARGB colour each LED shows, by LED ID.
        /// </summary>
        public IDictionary<int, uint> LedColors { get; } = new Dictionary<int, uint>();

        /// <summary>
        /// ID of the animation playing, predefined or custom; null when none plays.
        /// </summary>
        public int? PlayingAnimation { get; private set; }

        public IAnimationAPI DefaultAnimation { get; private set; }

        public int BootupAnimation { get; private set; }

        public int Brightness { get; private set; } = 100;

        public uint[] MacroModeColors { get; private set; }

        /// <summary>
        /// Actions stored per key ID, one per mode.
        /// </summary>
        public IDictionary<int, IList<IActionPerModeAPI>> KeyActions { get; } = new Dictionary<int, IList<IActionPerModeAPI>>();

        /// <summary>
        /// Whether the key actions were sent as temporary, kept only until the keyboard restarts.
        /// </summary>
        public bool KeyActionsAreTemporary { get; private set; }

        public int CurrentMode { get; private set; }

        public string FirmwareVersion { get; private set; } = "1.0.0";

        #endregion

        #region IDeviceManagerAPI

        public API_KeyboardLayout SupportedKeyboardLayout => API_KeyboardLayout.US_QWERTY;

        public ILightingManagerAPI LightingManager => this;

        public IMacroManagerAPI MacroManager => this;

        public IMacroModeProviderAPI MacroModeProvider => this;

        public IFWUpgradeManagerAPI FWUpgradeManager => this;

        public API_Result Initialize()
        {
            lock (sync)
                IsConnected = true;
            Current = this;
            logger?.WriteLine("Keyboard: initialized, firmware " + FirmwareVersion);
            return API_Result.Success;
        }

        public API_Result Release()
        {
            return apply("released", () => IsConnected = false);
        }

        #endregion

        #region ILightingManagerAPI

        public API_Result GetPredefinedAnimations(out IList<IPredefinedAnimationAPI> animations)
        {
            animations = predefinedAnimations.ToList<IPredefinedAnimationAPI>();
            return IsConnected ? API_Result.Ok : API_Result.Error;
        }

        public API_Result StartAnimation(int animationId)
        {
            var animation = predefinedAnimations.FirstOrDefault(a => a.ID == animationId);
            return animation == null ? refuse("unknown animation " + animationId) : show(animation);
        }

        public API_Result StopAnimation()
        {
            return apply("animation stopped", () => PlayingAnimation = null);
        }

        public API_Result SaveCustomAnimation(IAnimationAPI animation)
        {
            return apply($"default animation {animation.ID} saved: {describe(animation)}", () => DefaultAnimation = animation);
        }

        /// <summary>
        /// Each LED of a sequence takes the first colour of the sequence's first action.
        /// </summary>
        public API_Result PlayAnimation(IAnimationAPI animation)
        {
            return apply($"animation {animation.ID} playing: {describe(animation)}", () =>
            {
                foreach (var sequence in animation.Sequence)
                {
                    var color = sequence.Actions.FirstOrDefault()?.Color?.FirstOrDefault() ?? 0;
                    setColor(sequence.LEDs, color);
                }
                PlayingAnimation = animation.ID;
            });
        }

        public API_Result PlayCustomizedPredifinedAnimation(IPredefinedAnimationAPI animation)
        {
            return predefinedAnimations.Any(a => a.ID == animation.ID) ? show(animation) : refuse("unknown animation " + animation.ID);
        }

        public API_Result SetBootupAnimation(int animationId)
        {
            if (predefinedAnimations.All(a => a.ID != animationId))
                return refuse("unknown boot animation " + animationId);
            return apply("boot animation " + animationId, () => BootupAnimation = animationId);
        }

        public API_Result SetColorsForMacroModes(uint[] colors)
        {
            return apply("macro mode colours " + string.Join(" ", colors.Select(c => c.ToString("X8"))), () => MacroModeColors = colors.ToArray());
        }

        public API_Result SetGlobalBrightnessLevel(int brightness)
        {
            if (brightness < 0 || brightness > 100)
                return refuse("brightness " + brightness);
            return apply("brightness " + brightness, () => Brightness = brightness);
        }

        #endregion

        #region IMacroManagerAPI and IMacroModeProviderAPI

        public API_Result SetKeyActions(IList<IActionPerKeyAPI> actionsPerKey, bool isTemporal)
        {
            return apply($"{(isTemporal ? "temporary " : "")}key actions for keys {string.Join(" ", actionsPerKey.Select(k => k.KeyID))}", () =>
            {
                KeyActionsAreTemporary = isTemporal;
                KeyActions.Clear();
                foreach (var key in actionsPerKey)
                    KeyActions[key.KeyID] = key.ActionsPerMode;
            });
        }

        public API_Result CleanConfiguration()
        {
            return apply("key actions cleared", () => KeyActions.Clear());
        }

        public API_Result SetMode(int modeID)
        {
            return apply("macro mode " + modeID, () => CurrentMode = modeID);
        }

        #endregion

        #region IFWUpgradeManagerAPI

        public API_Result GetFWVersion(out string version)
        {
            version = FirmwareVersion;
            return IsConnected ? API_Result.Success : API_Result.Error;
        }

        public API_Result IsFWUpgradeRequired(string filename, out bool isUpgradeRequired)
        {
            var fileVersion = readFirmwareVersion(filename);
            isUpgradeRequired = fileVersion != null && fileVersion > Version.Parse(FirmwareVersion);
            return fileVersion == null || !IsConnected ? API_Result.Error : API_Result.Success;
        }

        /// <summary>
        /// Takes the version the firmware file holds; the keyboard restarts by itself, so the
        /// machine needs no reboot.
        /// </summary>
        public API_Result FlashFW(string filename, out bool rebootRequired)
        {
            rebootRequired = false;
            var fileVersion = readFirmwareVersion(filename);
            if (fileVersion == null)
                return refuse("firmware file " + filename);
            return apply("firmware " + fileVersion + " flashed from " + filename, () => FirmwareVersion = fileVersion.ToString());
        }

        #endregion

        #region Private methods

        private API_Result show(IPredefinedAnimationAPI animation)
        {
            return apply($"predefined animation {animation.ID} playing: {describe(animation.LEDs, animation.Name, animation.Colors, animation.Brightness, animation.Speed)}", () =>
            {
                setColor(animation.LEDs, animation.Colors?.FirstOrDefault() ?? 0);
                PlayingAnimation = animation.ID;
            });
        }

        /// <summary>
        /// Each sequence's LEDs with its actions; an action's brightness is its first colour's
        /// alpha in percent, as the keyboard shows it.
        /// </summary>
        private static string describe(IAnimationAPI animation)
        {
            return string.Join("; ", animation.Sequence.Select(s => string.Join(", ", s.Actions.Select(a =>
                describe(s.LEDs, a.Effect.ToString(), a.Color, a.Color?.Length > 0 ? (int)(100 * (a.Color[0] >> 24) / 255) : 100, a.Speed)))));
        }

        private static string describe(IEnumerable<int> leds, string effect, uint[] colors, int brightness, int tempo)
        {
            return $"LEDs {string.Join(" ", leds ?? Enumerable.Empty<int>())}: {effect} colours {string.Join(" ", (colors ?? new uint[0]).Select(c => c.ToString("X8")))} brightness {brightness} tempo {tempo}";
        }

        private void setColor(IEnumerable<int> leds, uint color)
        {
            foreach (var led in leds ?? Enumerable.Empty<int>())
                LedColors[led] = color;
        }

        /// <summary>
        /// A firmware file starts with a line holding its version, such as 1.2.0; null when the
        /// file is missing or has no version.
        /// </summary>
        private static Version readFirmwareVersion(string filename)
        {
            try
            {
                return Version.TryParse(File.ReadLines(filename).FirstOrDefault()?.Trim(), out var version) ? version : null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        private API_Result apply(string change, Action update)
        {
            lock (sync)
            {
                if (!IsConnected)
                    return refuse(change);
                update();
            }
            logger?.WriteLine("Keyboard: " + change);
            return API_Result.Success;
        }

        private static API_Result refuse(string change)
        {
            logger?.WriteLine("Keyboard: refused " + change);
            return API_Result.Error;
        }

        #endregion
    }
}

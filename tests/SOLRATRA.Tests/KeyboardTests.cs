/*
 * Discovers the one keyboard that KeyboardInstall registers with a Color value and drives it
 * through the discovered device. Each effect is checked on DeviceManagerAPI.Current, the keyboard
 * library's own state. Macro and mode tests bind actions through MacroManager, then feed HID
 * reports through the macro engine, which returns the action bound for the current mode. Firmware
 * and colour go through FWUpgradeManager and the device's message events.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Intrepid.FX.API.Core.Common;
using Intrepid.FX.API.Core.Macro;
using SOLRATRA.FX.Core.Colors;
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Lighting;
using SOLRATRA.FX.Core.Macro;
using SOLRATRA.Macro.Engine.Classes;
using Xunit;

namespace SOLRATRA.Tests
{
    /// <summary>
    /// The keyboard's communication library as discovery loads it, over the keyboard stand-in.
    /// </summary>
    public class KeyboardTests : KeyboardInstall
    {
        private readonly IDeviceManager device;
        private readonly DeviceManagerAPI keyboard;

        public KeyboardTests()
        {
            // The Color value is what the DEVICE_COLOR message answers with later. Single below
            // throws unless discovery finds exactly this one device.
            Install("2.0", color: "Lunar Silver");
            var discovery = NewDiscovery();
            discovery.Discover();
            device = discovery.AllDevices.Single();
            keyboard = DeviceManagerAPI.Current;
        }

        private static KeyAction Key(ActionType type) => new KeyAction { ActionType = type };

        /// <summary>
        /// Each action's position becomes its ModeID, so Bind(1, a, b) gives key 1 action a in mode
        /// 0 and b in mode 1.
        /// </summary>
        private static ActionPerKey Bind(int key, params KeyAction[] actionPerMode) =>
            new ActionPerKey { KeyID = key, ActionPerMode = actionPerMode.Select((a, mode) => new ActionPerMode { ModeID = mode, Macro = a }).ToList() };

        /// <summary>
        /// Uses the same vendor and product numbers as the installed key's VID and PID. Returns the
        /// action the engine resolves for the report, or null when nothing is bound.
        /// </summary>
        private static KeyAction Hid(params byte[] report) => MacroEngine.SendHidReport(0x2F5A, 0x0C11, report);

        [Fact]
        public void LightingComesFromMetadataAndCommandsReachTheKeyboard()
        {
            var lighting = device.LightingManager;
            Assert.Equal(Result.Ok, lighting.GetLightingCapabilites(out var capabilities));
            Assert.Equal(Effect.Solid | Effect.Morph | Effect.Pulse, capabilities.SupportedEffects);
            lighting.GetGroups(out var groups);
            // Two groups holding three and two LEDs, in that order.
            Assert.Equal(new[] { 3, 2 }, groups.Select(g => g.Leds.Count));
            // The keyboard offers three animations; the one without metadata capabilities is left out.
            Assert.Equal(Result.Ok, lighting.GetPredefinedAnimations(out var animations));
            // The ids are compared in order.
            Assert.Equal(new[] { 1, 2 }, animations.Select(a => a.ID));

            var action = new LightingAction { Effect = Effect.Solid, Color = new[] { 0xFF00FF00u } };
            // The animation lights only LEDs 1 and 3. The asserts below check that LED 3 takes the
            // color and LED 2 gets no entry at all.
            lighting.PlayAnimation(new Animation { ID = 7, Sequence = new List<Sequence> { new Sequence { LEDs = new List<int> { 1, 3 }, Actions = new List<LightingAction> { action } } } });
            // Each command is checked through WaitFor, which polls the keyboard's state for up to
            // three seconds.
            Assert.True(WaitFor(() => keyboard.PlayingAnimation == 7));
            Assert.Equal(0xFF00FF00u, keyboard.LedColors[3]);
            Assert.False(keyboard.LedColors.ContainsKey(2));

            lighting.StartAnimation(2);
            Assert.True(WaitFor(() => keyboard.PlayingAnimation == 2));
            lighting.SetBootupAnimation(1);
            Assert.True(WaitFor(() => keyboard.BootupAnimation == 1));
            lighting.SetColorsForMacroModes(new uint[] { 1, 2, 3 });
            // The null-conditional keeps the poll false while no macro mode colors are set.
            Assert.True(WaitFor(() => keyboard.MacroModeColors?.Length == 3));
            lighting.SetGlobalBrightnessLevel(40);
            Assert.True(WaitFor(() => keyboard.Brightness == 40));
        }

        [Fact]
        public void KeyActionsAreStoredAndPlayedFromHidReports()
        {
            var down = Key(ActionType.KeyboardKeyDown);
            var macro = new FX.Core.Macro.Macro { Name = "copy", Events = new List<MacroEvent> { new KeyboardEvent { ScanCode = 0x1D }, new TimeSpanEvent { Milliseconds = 50 } } };

            Assert.Equal(Result.Success, device.MacroManager.SetKeyActions(new List<ActionPerKey> { Bind(1, down, macro) }, false));

            var stored = keyboard.KeyActions[1];
            // The mode-0 key action is stored with a null Action. The mode-1 macro is converted
            // into a MacroAPI whose events keep their order and kinds.
            Assert.Null(stored[0].Action);
            var storedMacro = Assert.IsType<MacroAPI>(stored[1].Action);
            Assert.Equal("copy", storedMacro.Name);
            Assert.Equal(new[] { typeof(KeyboardEventAPI), typeof(TimeSpanEventAPI) }, storedMacro.Events.Select(e => e.GetType()));
            // Both reports resolve to key 1's mode-0 binding, returned as the same instance that
            // was passed to SetKeyActions.
            Assert.Same(down, Hid(0x02, 0x51));
            Assert.Same(down, Hid(0x02, 0x00));
            Assert.False(keyboard.KeyActionsAreTemporary);

            // With true as the second argument, the keyboard reports its key actions as temporary.
            device.MacroManager.SetKeyActions(new List<ActionPerKey> { Bind(1, down) }, true);
            Assert.True(keyboard.KeyActionsAreTemporary);
        }

        [Fact]
        public void ModeKeyCyclesModesAndWrapsToZero()
        {
            var modes = new List<int>();
            // Records each new mode number in the order the events arrive.
            device.MacroModeProvider.ModeChanged += (sender, mode) => modes.Add(mode);
            var inMode0 = Key(ActionType.KeyboardKeyDown);
            var inMode1 = Key(ActionType.KeyboardKeyUp);
            device.MacroManager.SetKeyActions(new List<ActionPerKey> { Bind(9, inMode0, inMode1) }, false);

            Hid(0x02, 0x50);
            // The current mode is 1 by now, so this report resolves to key 9's mode-1 action.
            Assert.Same(inMode1, Hid(0x02, 0x4F));
            Hid(0x02, 0x4A);
            Hid(0x02, 0x4B);

            // The handler saw modes 1, 2 and then 0, so the keyboard is back in mode 0, where the
            // same report resolves to inMode0 again.
            Assert.Equal(new[] { 1, 2, 0 }, modes);
            Assert.Equal(0, keyboard.CurrentMode);
            Assert.Same(inMode0, Hid(0x02, 0x4F));
        }

        [Fact]
        public void EmptyKeyActionsCleanTheKeyboard()
        {
            device.MacroManager.SetKeyActions(new List<ActionPerKey> { Bind(2, Key(ActionType.KeyboardKeyDown)) }, false);

            // An empty list is still a successful call. It clears every stored binding, so a
            // report afterwards resolves to null.
            Assert.Equal(Result.Success, device.MacroManager.SetKeyActions(new List<ActionPerKey>(), false));

            Assert.Empty(keyboard.KeyActions);
            Assert.Null(Hid(0x02, 0x52));
        }

        [Fact]
        public void FirmwareIsFlashedFromFileAndColourComesFromRegistry()
        {
            var firmware = Path.GetTempFileName();
            // The file's first line is the version that GetFWVersion reports after flashing. An
            // upgrade is required before the flash and not after it.
            File.WriteAllText(firmware, "1.4.2\nimage");
            var upgrade = device.FWUpgradeManager;
            try
            {
                Assert.Equal(Result.Success, upgrade.IsFWUpgradeRequired(firmware, out var required));
                Assert.True(required);
                Assert.Equal(Result.Success, upgrade.FlashFW(firmware, out _));
                upgrade.GetFWVersion(out var version);
                Assert.Equal("1.4.2", version);
                upgrade.IsFWUpgradeRequired(firmware, out required);
                Assert.False(required);
            }
            finally
            {
                File.Delete(firmware);
            }

            string answer = null;
            device.SendMessage += (sender, message) => answer = message;
            // The reply is the message name, a colon, and the Color value the constructor wrote
            // into the registry.
            device.MessageRecived("DEVICE_COLOR");
            Assert.Equal("DEVICE_COLOR:Lunar Silver", answer);
        }
    }
}

/*
 * Runs the background server inside this process for a whole class of tests. The BackgroundServer
 * fixture starts CustomApplicationContext on its own STA thread, connects remoting proxies to the
 * published IPC servers, subscribes a ClientSink to their events and then installs the test
 * keyboard. All tests in BackgroundServerTests share that one server, so a test that changes an
 * SDK configuration value sets it back, and the default power schemes are restored after each
 * test. Tests reach the server through the proxies, through input raised in the macro engine,
 * through a direct call into the power window's handler, and through separate mono processes for a
 * second server and the service. The sink never removes an event, so any test can look for one
 * raised earlier.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Intrepid.FX.API.Core.Common;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SOLRATRA.Background.Server.Classes;
using SOLRATRA.Common.Enums;
using SOLRATRA.FX.DeviceDiscovery.Win32.Classes;
using SOLRATRA.Macro.Engine.Classes;
using SOLRATRA.PM.Domain;
using SOLRATRA.PM.Domain.Implementation;
using SOLRATRA.PM.Domain.Interfaces;
using SOLRATRA.RPC.Win32.Interfaces;
using SOLRATRA.RPC.Win32.PM;
using Xunit;

namespace SOLRATRA.Tests
{
    /// <summary>
    /// What a client receives through the events it subscribes to over IPC.
    /// </summary>
    public class ClientSink : MarshalByRefObject
    {
        /// <summary>
        /// Callbacks arrive on remoting threads while a test reads the queue, so it has to be a
        /// concurrent queue. Entries are only ever added and never dequeued.
        /// </summary>
        public readonly ConcurrentQueue<string> Events = new ConcurrentQueue<string>();

        /// <summary>
        /// Only the added list is recorded and the removed list is dropped, so a removal cannot be
        /// seen through the sink.
        /// </summary>
        public void DeviceAddOrRemoved(object sender, string added, string removed) => Events.Enqueue("added " + added);
        public void LaunchAppInForeground(object sender, string deviceName) => Events.Enqueue("launch " + deviceName);
        public void SDKReleased(object sender) => Events.Enqueue("released");
        public void KbAlienFxChanged(object sender) => Events.Enqueue("lighting hotkey");
        public void GKeyPressed(object sender) => Events.Enqueue("G-key");

        /// <summary>
        /// Polls for up to 15 seconds until some entry starts with prefix, and gives false on
        /// timeout. Because entries stay in the queue, an event raised for an earlier test still
        /// satisfies it.
        /// </summary>
        public bool Saw(string prefix) => KeyboardInstall.WaitFor(() => Events.Any(e => e.StartsWith(prefix)), 15000);
    }

    /// <summary>
    /// The background server as Program starts it, on its own UI thread, with a client connected to
    /// every published server; the keyboard is installed once the client listens.
    /// </summary>
    public class BackgroundServer : KeyboardInstall
    {
        /// <summary>
        /// Base URI of the server's IPC channel. Each proxy appends the published object's name,
        /// and for client&lt;T&gt; that name is the interface's short type name.
        /// </summary>
        private const string url = "ipc://SOLRATRA_Background_Server/";
        public const string AmplifierDriver = @"SOFTWARE\Cyberel\GraphicsAmplifier";
        /// <summary>
        /// The constructor deletes this key before the server starts and Dispose deletes it again,
        /// so the amplifier test finds it absent until the connect scan code arrives.
        /// </summary>
        public const string AmplifierDevice = @"SOFTWARE\Cyberel\System\BRATADEXCapableDevices\2.0\{BB836E04-4505-41A8-990C-9D2BD35EA33B}";

        private readonly string store = PowerStoreTest.FreshStore();
        private readonly Thread uiThread;
        /// <summary>
        /// Captured on the UI thread so that Dispose can run ExitThread there. It is read only
        /// after ready has been waited on.
        /// </summary>
        private SynchronizationContext uiContext;
        private CustomApplicationContext context;
        public readonly ClientSink Sink = new ClientSink();

        /// <summary>
        /// Activator.GetObject builds a proxy without contacting the server, so these can be
        /// created in field initializers before the server runs. The first call or event
        /// subscription is what goes over IPC.
        /// </summary>
        public readonly IRPCAlienFXAPIServer Lighting = client<IRPCAlienFXAPIServer>();
        public readonly IRPCPowerManagementServer Power = client<IRPCPowerManagementServer>();
        public readonly IRPCGKModeNotifierServer GameShift = client<IRPCGKModeNotifierServer>();
        public readonly IRPCLaunchManagerServer Launch = client<IRPCLaunchManagerServer>();
        public readonly FXNotifier Notifier = (FXNotifier)Activator.GetObject(typeof(FXNotifier), url + nameof(FXNotifier));

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string file, int mode);

        private static T client<T>() => (T)Activator.GetObject(typeof(T), url + typeof(T).Name);

        public BackgroundServer()
        {
            // The COM stand-in is looked up by the runtime's own library, which searches
            // LD_LIBRARY_PATH and not bin/; loaded here first, it is found by its name.
            dlopen(Path.Combine(Path.GetDirectoryName(KeyboardDll), "libole32.so"), 0x102);
            using (var driver = Registry.LocalMachine.CreateSubKey(AmplifierDriver))
                driver.SetValue("Version", "1.0");
            Registry.LocalMachine.DeleteSubKeyTree(AmplifierDevice, false);

            // The UI thread sets this once context and uiContext are assigned. That way the later
            // constructor steps, Broadcast and Dispose never see either field unset.
            var ready = new ManualResetEventSlim();
            uiThread = new Thread(() =>
            {
                context = new CustomApplicationContext();
                discoveries.Add(BRATADEXDeviceDiscovery.Instance);
                uiContext = SynchronizationContext.Current;
                ready.Set();
                Application.Run(context);
            });
            // A Windows Forms message loop needs a single-threaded apartment thread.
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            ready.Wait();

            // The sink's methods are called back over remoting. They are subscribed only after
            // ready.Wait, that is, after the context has been built on the UI thread.
            Lighting.DeviceAddOrRemovedEvent += Sink.DeviceAddOrRemoved;
            Launch.LaunchAppInForegroundEvent += Sink.LaunchAppInForeground;
            Notifier.SDKReleasedEvent += Sink.SDKReleased;
            Power.KbAlienFxChangedEvent += Sink.KbAlienFxChanged;
            GameShift.GKeyPressedEvent += Sink.GKeyPressed;

            // The keyboard is installed after subscribing so its added event reaches the sink. Saw
            // then waits up to 15 seconds for that event, and its result is not checked.
            Install("2.0");
            Sink.Saw("added ");
        }

        /// <summary>
        /// Hands a power-setting broadcast to the power server's window as the system delivers it.
        /// </summary>
        public void Broadcast(Guid setting, int value)
        {
            // Reaches the private powerManagementServer field and its EventHandler property by
            // reflection, so renaming either one breaks this method.
            var window = typeof(CustomApplicationContext).GetField("powerManagementServer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context);
            var handler = (WindowEventHandler)window.GetType().GetProperty("EventHandler").GetValue(window);
            bool handled = false;
            // Calls the handler on the test thread rather than the UI thread, with a zero window
            // handle. Whether the handler marks the message handled is ignored.
            handler(IntPtr.Zero, SettingsWatcherAPIMap.WM_POWERBROADCAST, new IntPtr(SettingsWatcherAPIMap.PBT_POWERSETTINGCHANGE), PowerWatcherTests.broadcast(setting, value), ref handled);
        }

        public override void Dispose()
        {
            // Unsubscribing comes before the server stops, so no callback targets a stopped
            // server.
            Lighting.DeviceAddOrRemovedEvent -= Sink.DeviceAddOrRemoved;
            Launch.LaunchAppInForegroundEvent -= Sink.LaunchAppInForeground;
            Notifier.SDKReleasedEvent -= Sink.SDKReleased;
            Power.KbAlienFxChangedEvent -= Sink.KbAlienFxChanged;
            GameShift.GKeyPressedEvent -= Sink.GKeyPressed;
            // Send runs ExitThread on the UI thread and blocks until it returns. Join then waits
            // for Application.Run to end.
            uiContext.Send(_ => context.ExitThread(), null);
            uiThread.Join();
            // Unregisters the ipc channel so that a channel of the same name can be registered
            // again in this process.
            ChannelServices.UnregisterChannel(ChannelServices.GetChannel("ipc"));
            Registry.LocalMachine.DeleteSubKeyTree(AmplifierDriver, false);
            Registry.LocalMachine.DeleteSubKeyTree(AmplifierDevice, false);
            File.Delete(store);
            base.Dispose();
        }
    }

    /// <summary>
    /// As a class fixture, one BackgroundServer serves every test here. Dispose runs after each
    /// test and restores the default power schemes.
    /// </summary>
    public class BackgroundServerTests : IClassFixture<BackgroundServer>, IDisposable
    {
        private readonly BackgroundServer server;

        public BackgroundServerTests(BackgroundServer server)
        {
            this.server = server;
        }

        public void Dispose() => new PowerProf().PowerRestoreDefaultPowerSchemes();

        /// <summary>
        /// Builds a colour command for the installed keyboard. colors and leds are pasted without
        /// brackets into JSON arrays, so each must be a comma-separated list of numbers; an empty
        /// colors gives an empty array.
        /// </summary>
        private static string colorCommand(int action, string colors, string leds) =>
            "{\"VID\":\"0x2F5A\",\"PID\":\"0x0C11\",\"Model\":\"IxsafenKB\",\"Instance\":0,\"LedIds\":[" + leds + "],\"ColorCommand\":{\"Action\":" + action + ",\"Colors\":[" + colors + "],\"Tempo\":1}}";

        /// <summary>
        /// Starts the process without the shell, in the directory of the assembly that holds
        /// CustomApplicationContext, so a bare file name resolves there.
        /// </summary>
        private static Process run(string file, string arguments) =>
            Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(typeof(CustomApplicationContext).Assembly.Location) });

        [Fact]
        public void SecondStartExitsAtOnceWhileTheFirstServes()
        {
            var second = run("mono", "SOLRATRA.Background.Server.exe");

            Assert.True(second.WaitForExit(30000));
            Assert.Equal(1, second.ExitCode);
            // This call is made after the second process has exited, to show the running server
            // still answers.
            Assert.True(server.Power.IsDesktopPlatform());
        }

        [Fact]
        public void LightingApiListsTheAddedKeyboardAndPlaysAColourCommandOnItsLeds()
        {
            // Substring(6) strips the "added " prefix the sink adds, which leaves the JSON array
            // the event carried.
            var added = JArray.Parse(server.Sink.Events.First(e => e.StartsWith("added [{")).Substring(6));
            Assert.Equal(KeyboardInstall.Model, (string)added.Single()["Model"]);
            Assert.Equal(KeyboardInstall.Name, (string)JArray.Parse(server.Lighting.AllDevices()).Single()["Name"]);
            var leds = JArray.Parse(server.Lighting.GetLeds(KeyboardInstall.VID, KeyboardInstall.PID, KeyboardInstall.Model, 0));
            Assert.Equal(new[] { 1, 2, 3 }, leds.Select(l => (int)l["ID"]));

            // The first colour, 2164195328, is 0x80FF0000, the value both LEDs 1 and 2 are
            // expected to end with. The second, 0x80010000, is not checked.
            server.Lighting.ProcessColorCommand(colorCommand(2, "2164195328,2147549184", "1,2"));

            var keyboard = DeviceManagerAPI.Current;
            // The test waits for the result instead of assuming the command is finished when
            // ProcessColorCommand returns.
            Assert.True(KeyboardInstall.WaitFor(() => keyboard.PlayingAnimation == ushort.MaxValue && keyboard.LedColors.ContainsKey(2)));
            Assert.Equal(0x80FF0000u, keyboard.LedColors[1]);
            Assert.Equal(0x80FF0000u, keyboard.LedColors[2]);
        }

        [Fact]
        public void ReleaseNotifiesClientsAndADisabledSdkPlaysNothing()
        {
            server.Lighting.ProcessColorCommand(colorCommand(255, "", "3"));
            Assert.True(server.Sink.Saw("released"));

            // Disabling the SDK on the shared server is undone in finally, so later tests can play
            // commands again.
            server.Lighting.SetConfigurationValue(RPCConfigurationValues.IsAlienFXSDKEnabled, "false");
            try
            {
                // 4278190335 is 0xFF0000FF. Nothing signals that a command was dropped, so the
                // test waits a fixed second before checking LED 3.
                server.Lighting.ProcessColorCommand(colorCommand(3, "4278190335", "3"));
                Thread.Sleep(1000);
                Assert.False(DeviceManagerAPI.Current.LedColors.TryGetValue(3, out uint color) && color == 4278190335);
            }
            finally
            {
                server.Lighting.SetConfigurationValue(RPCConfigurationValues.IsAlienFXSDKEnabled, "true");
            }
        }

        [Fact]
        public void ClientReadsAndSetsTheSdkConfiguration()
        {
            // Each value is flipped both ways and then set back to its original, so the shared
            // server keeps its configuration.
            foreach (var value in new[] { RPCConfigurationValues.IsAlienFXSDKEnabled, RPCConfigurationValues.IsAlienFXSDKEngaged })
            {
                var original = server.Lighting.GetConfigurationValue(value);
                server.Lighting.SetConfigurationValue(value, "false");
                // The value is written in lowercase but read back as "False" and "True".
                Assert.Equal("False", server.Lighting.GetConfigurationValue(value));
                server.Lighting.SetConfigurationValue(value, "true");
                Assert.Equal("True", server.Lighting.GetConfigurationValue(value));
                server.Lighting.SetConfigurationValue(value, original);
            }
        }

        [Fact]
        public void PowerPlanIsCreatedRenamedEditedActivatedAndDeletedForAClient()
        {
            // The new plan is based on Balanced's id. Single fails if a plan named Gaming is left
            // over in the store.
            var balanced = Personality.Balanced.Id.ToString();
            Assert.True(server.Power.CreateNewPowerPlan(balanced, "Gaming"));
            var gaming = ClassFactory.newPowerPlanManager().Plans.Single(p => p.Name == "Gaming");
            Assert.Same(Personality.Balanced, gaming.Personality);
            var id = gaming.Id.ToString();

            Assert.True(server.Power.RenamePowerPlan(id, "Gaming 2"));
            Assert.True(server.Power.SavePowerPlanSettingsValues(id, "[{\"Item1\":\"" + Settings.AlienFX + "\",\"Item2\":0,\"Item3\":0}]"));
            // A setting id of Guid.Empty is refused with false. The earlier save of the AlienFX
            // setting is what the later checks read.
            Assert.False(server.Power.SavePowerPlanSettingsValues(id, "[{\"Item1\":\"" + Guid.Empty + "\",\"Item2\":0,\"Item3\":0}]"));
            Assert.True(server.Power.ActivatePowerPlan(id));

            var stored = ClassFactory.newPowerPlanManager();
            Assert.Equal("Gaming 2", stored.ActivePlan.Name);
            Assert.Equal(0, stored.ActivePlan.ACValues[Settings.AlienFX]);
            Assert.Equal(0, stored.ActivePlan.DCValues[Settings.AlienFX]);

            // Balanced is made active again before the test plan is deleted, so the plan being
            // deleted is not the active one.
            Assert.True(server.Power.ActivatePowerPlan(balanced));
            Assert.True(server.Power.DeletePowerPlan(id));
            Assert.DoesNotContain(ClassFactory.newPowerPlanManager().Plans, p => p.Id == gaming.Id);
        }

        [Fact]
        public void PowerStateFollowsBroadcastsAndTheLightingHotkeyReachesClients()
        {
            // Broadcast calls the power window's handler directly, and each read follows right
            // after it with no wait.
            server.Broadcast(Settings.PowerSource, 0);
            Assert.False(server.Power.IsOnBattery());
            server.Broadcast(Settings.AlienFX, 0);
            Assert.False(server.Power.IsAlienFxOn());
            server.Broadcast(Settings.AlienFX, 1);
            Assert.True(server.Power.IsAlienFxOn());
            Assert.True(server.Power.IsDesktopPlatform());

            // The hotkey is raised as keyboard input through the macro engine. Its effect reaches
            // the client only as the KbAlienFxChanged event, which the sink records as "lighting
            // hotkey".
            MacroEngine.RaiseKeyboardInput(0, 1, 0x81);
            Assert.True(server.Sink.Saw("lighting hotkey"));
        }

        [Fact]
        public void GameShiftGoesThroughTheServiceAndTheGKeyReachesClients()
        {
            // Before the service runs, GameShift over WMI reports unsupported and the value reads
            // false.
            Assert.False(server.GameShift.IsGameShiftWMISupported());
            Assert.False(server.GameShift.ReadGameShiftValue());

            // A lock file with a fresh name keeps this mono-service instance apart from any other.
            var lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lock");
            var service = run("mono-service", "--no-daemon -l:" + lockFile + " SOLRATRAService.exe");
            try
            {
                // The service is given up to 20 seconds to make GameShift supported.
                Assert.True(KeyboardInstall.WaitFor(() => server.GameShift.IsGameShiftWMISupported(), 20000));
                server.GameShift.SetGameShiftValue(true);
                Assert.True(server.GameShift.ReadGameShiftValue());
            }
            finally
            {
                // Killed outright: a child of the test host may inherit a mask that blocks SIGTERM.
                service.Kill();
                service.WaitForExit();
                File.Delete(lockFile);
            }
            // Once the service is gone, the value reads false again.
            Assert.False(server.GameShift.ReadGameShiftValue());

            // The last argument is 0x80 here, against 0x81 in the power test, and this input is
            // expected to raise the G-key event rather than the lighting hotkey.
            MacroEngine.RaiseKeyboardInput(0, 1, 0x80);
            Assert.True(server.Sink.Saw("G-key"));
        }

        [Fact]
        public void FirstConnectedKeyboardAsksForTheAppAndLaunchReachesActivation()
        {
            // The launch request was raised when the fixture installed the keyboard. It is still
            // found because the sink keeps every event.
            Assert.True(server.Sink.Saw("launch " + KeyboardInstall.Name));

            server.Launch.LaunchAppInForeground();

            Assert.True(SOLRATRAPrelaunchHelper.Instance.IsAppRunningInForeground());
        }

        [Fact]
        public void AmplifierIsRegisteredOnlyOnItsConnectScanCode()
        {
            // Scan code 0x3F with flags 0x01 does not register the amplifier, and neither does
            // 0x3E with flags 0x02; only 0x3F with 0x02 does. The constructor removed the key
            // beforehand, so its absence here is meaningful.
            MacroEngine.RaiseKeyboardInput(0x3F, 0x01, 0);
            MacroEngine.RaiseKeyboardInput(0x3E, 0x02, 0);
            Assert.Null(Registry.LocalMachine.OpenSubKey(BackgroundServer.AmplifierDevice));

            MacroEngine.RaiseKeyboardInput(0x3F, 0x02, 0);

            Assert.NotNull(Registry.LocalMachine.OpenSubKey(BackgroundServer.AmplifierDevice));
        }

        [Fact]
        public void SchedulerRunsQueuedTasksInOrderAndNeverMoreThanItsLimitAtOnce()
        {
            // Runs twelve tasks of 20 ms each on a scheduler with the given limit. It returns the
            // order in which they started and the largest number that ran at once.
            Tuple<int[], int> runTasks(int limit)
            {
                var factory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(limit));
                int running = 0, mostRunning = 0;
                var started = new ConcurrentQueue<int>();
                // All twelve tasks are queued in index order before WaitAll, so with a limit of 1
                // the start order must be 0 to 11.
                Task.WaitAll(Enumerable.Range(0, 12).Select(i => factory.StartNew(() =>
                {
                    started.Enqueue(i);
                    var now = Interlocked.Increment(ref running);
                    // Math.Max is a separate read and write, so the peak is updated under a lock,
                    // while running itself is changed with Interlocked.
                    lock (started) mostRunning = Math.Max(mostRunning, now);
                    Thread.Sleep(20);
                    Interlocked.Decrement(ref running);
                })).ToArray());
                return Tuple.Create(started.ToArray(), mostRunning);
            }

            var one = runTasks(1);
            Assert.Equal(Enumerable.Range(0, 12), one.Item1);
            Assert.Equal(1, one.Item2);
            // The 20 ms sleep keeps two tasks overlapping, so with a limit of 2 the peak reaches
            // exactly 2.
            Assert.Equal(2, runTasks(2).Item2);
        }
    }
}

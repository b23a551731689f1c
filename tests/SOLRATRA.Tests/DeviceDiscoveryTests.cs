/*
 * Tests device discovery against keyboard entries that the KeyboardInstall base writes to the
 * registry. They cover which entries load, a newer revision of the same device, an unauthorized
 * model, a single report of the first connection, and rediscovery after registry changes made here
 * or by another process. DeviceRepository and Lamp act as a communication library, loaded from
 * this test assembly. That library gives discovery the keyboard's real device manager plus a
 * second device, so a test can remove that device and raise the repository's disconnect.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SOLRATRA.Background.Server.Classes;
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Lighting;
using SOLRATRA.FX.Core.Macro;
using SOLRATRA.FX.Core.Metadata.Win32.Classes;
using SOLRATRA.FX.Core.Settings;
using SOLRATRA.FX.DeviceDiscovery.Win32.Classes;
using SOLRATRA.FX.DeviceDiscovery.Win32.Factories;
using Xunit;

namespace SOLRATRA.Tests
{
    public class DeviceDiscoveryTests : KeyboardInstall
    {
        [Fact]
        public void DiscoverLoadsTheKeyboardWithItsMetadata()
        {
            Install("2.0");
            var discovery = NewDiscovery();
            discovery.Discover();

            var device = Assert.Single(discovery.AllDevices);
            Assert.Equal(Model, device.Model);
            Assert.True(device.IsConnected);
            // Three macro modes is the count this test expects from the keyboard's metadata, so
            // the check also shows the metadata was read.
            Assert.Equal(3, device.MacroModeProvider.MacroModesCount);
        }

        [Fact]
        public void NewerRevisionWinsForTheSameDevice()
        {
            // Two revisions of the same device are installed, the older one pointing at a library
            // that does not exist. Only the device count is checked.
            Install("2.0", dll: "/nonexistent/Keyboard.dll");
            Install("2.2");
            var discovery = NewDiscovery();
            discovery.Discover();

            Assert.Single(discovery.AllDevices);
        }

        [Fact]
        public void UnauthorizedModelIsNotLoaded()
        {
            Install("2.0");
            // The second entry differs only in model, and only the authorized model is loaded.
            Install("2.0", model: "OtherKB");
            var discovery = NewDiscovery();
            discovery.Discover();

            Assert.Equal(new[] { Model }, discovery.AllDevices.Select(d => d.Model));
            Assert.False(DeviceDiscoveryFactory.NewDeviceValidator().IsAuthorizedDevice(new BRATADEXDeviceInfo(VID, PID, "OtherKB", Name, 1, 7, KeyboardDll), out _, out _));
        }

        [Fact]
        public void FirstConnectionIsReportedOnce()
        {
            Install("2.0");
            var reports = new List<List<string>>();
            var discovery = NewDiscovery();
            // The handler may run on another thread, so reports is locked.
            discovery.NewDeviceConnectedForFirstTime += names => { lock (reports) reports.Add(names); };

            discovery.Discover();
            Assert.True(WaitFor(() => reports.Count > 0));
            // A second Discover followed by a half-second pause gives any repeated report time to
            // arrive before the single report is asserted.
            discovery.Discover();
            Thread.Sleep(500);

            Assert.Equal(new[] { Name }, Assert.Single(reports));
        }

        [Fact]
        public void RegistryChangeTriggersRediscovery()
        {
            var discovery = NewDiscovery();
            var changes = 0;
            discovery.DeviceAddOrRemoved += sender => Interlocked.Increment(ref changes);
            discovery.Discover();
            Assert.Empty(discovery.AllDevices);

            // The keyboard is installed after the first Discover found nothing, so only the
            // registry watch can load it. Up to 10 seconds are allowed.
            Install("2.1");

            Assert.True(WaitFor(() => changes > 0, 10000));
            Assert.Equal(Model, Assert.Single(discovery.AllDevices).Model);
        }

        [Fact]
        public void ValueCorrectedByAnotherProcessIsPickedUp()
        {
            // The entry is installed with a missing library, so the first Discover loads nothing.
            Install("2.1", dll: "/nonexistent/Keyboard.dll");
            var discovery = NewDiscovery();
            var changes = 0;
            discovery.DeviceAddOrRemoved += sender => Interlocked.Increment(ref changes);
            discovery.Discover();
            Thread.Sleep(1500);

            var set = $@"var k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@""{DeviceInfoReader.RootPath}\2.1\Test{Model}"", true); k.SetValue(""CommunicationDLL"", @""{KeyboardDll}""); k.Close();";
            // The correct library path is written by a separate csharp process, so discovery has
            // to notice a registry change it did not make itself.
            Process.Start("csharp", "-e '" + set + "'").WaitForExit();

            Assert.True(WaitFor(() => changes > 0, 10000));
            Assert.Equal(Model, Assert.Single(discovery.AllDevices).Model);
        }

        [Fact]
        public void DeviceThatItsRepositoryReportsDisconnectedIsReleasedAndDropped()
        {
            // Using this test assembly as the library makes discovery build DeviceRepository,
            // which hands it both the keyboard and the lamp; that gives the count of 2.
            Install("2.0", dll: typeof(DeviceRepository).Assembly.Location);
            var discovery = NewDiscovery();
            // A server built here reports device removals, which the test collects.
            var server = new AlienFXAPIServer();
            var removed = new ConcurrentQueue<string>();
            server.DeviceAddOrRemovedEvent += (sender, added, gone) => removed.Enqueue(gone);
            var repository = DeviceRepository.Last;
            Assert.Equal(2, discovery.AllDevices.Count);

            // The lamp is taken out of the repository's list before the disconnect is raised.
            // Rediscovery then finds only the keyboard and is expected to release the lamp exactly
            // once.
            repository.Devices.Remove(repository.Lamp);
            repository.RaiseDisconnected();

            Assert.Equal(Model, Assert.Single(discovery.AllDevices).Model);
            Assert.Equal(1, repository.Lamp.Releases);
            Assert.True(WaitFor(() => removed.Any(r => r.Contains("MetaLamp"))));
            Assert.DoesNotContain("MetaLamp", server.AllDevices());
        }
    }

    /// <summary>
    /// A communication library's repository that drives the keyboard and a lamp beside it.
    /// </summary>
    public class DeviceRepository : IDeviceRepository
    {
        /// <summary>
        /// Every constructor sets this to the newest instance, so a test reads it right after the
        /// discovery that built one.
        /// </summary>
        public static DeviceRepository Last;
        public readonly Lamp Lamp = new Lamp();
        public IList<IDeviceManager> Devices { get; }
        public event OnNotificationEvent DeviceConnected;
        public event OnNotificationEvent DeviceDisconnected;

        public DeviceRepository(DeviceMetadata metadata)
        {
            // The keyboard is the real Ixsafen device manager built on the given metadata, and the
            // lamp is the class below.
            Devices = new List<IDeviceManager> { new SOLRATRA.FX.Ixsafen.Code.Win32.Common.DeviceManager(metadata), Lamp };
            Last = this;
        }

        /// <summary>
        /// Raised on the caller's thread; with no subscriber, nothing happens.
        /// </summary>
        public void RaiseDisconnected() => DeviceDisconnected?.Invoke(this);
    }

    public class Lamp : IDeviceManager
    {
        /// <summary>
        /// Counts calls to Release; the disconnect test expects exactly one.
        /// </summary>
        public int Releases;
        public string Model => "MetaLamp";
        public string VID => KeyboardInstall.VID;
        /// <summary>
        /// Shares the keyboard's VID but not its PID or model.
        /// </summary>
        public string PID => "0x0001";
        public string Name => Model;
        public DeviceType DeviceType => DeviceType.Light;
        public KeyboardLayout SupportedKeyboardLayout => default;
        public int Instance => 0;
        public bool IsConnected => true;
        public SupportedInterfaces SupportedInterfaces => default;
        public bool ConvertPredefinedAnimation => false;
        public IMacroModeProvider MacroModeProvider => null;
        public ILightingManager LightingManager => null;
        public IMacroManager MacroManager => null;
        public ISettingsManager SettingsManager => null;
        public IFWUpgradeManager FWUpgradeManager => null;
        public event OnNotificationEvent Connected, Disconnected;
        public event OnConfigurationChangedEvent ConfigurationChanged;
        public event OnSendMessageEvent SendMessage;
        public Result Initialize() => Result.Success;
        public Result Release() { Releases++; return Result.Success; }
        /// <summary>
        /// Reports failure with a null list.
        /// </summary>
        public Result GetPredefinedAnimations(out IList<PredefinedAnimation> animations) { animations = null; return Result.Failed; }
        public void MessageRecived(string message) { }
    }
}

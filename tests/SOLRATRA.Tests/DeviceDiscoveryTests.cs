using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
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
            Assert.Equal(3, device.MacroModeProvider.MacroModesCount);
        }

        [Fact]
        public void NewerRevisionWinsForTheSameDevice()
        {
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
            discovery.NewDeviceConnectedForFirstTime += names => { lock (reports) reports.Add(names); };

            discovery.Discover();
            Assert.True(WaitFor(() => reports.Count > 0));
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

            Install("2.1");

            Assert.True(WaitFor(() => changes > 0, 10000));
            Assert.Equal(Model, Assert.Single(discovery.AllDevices).Model);
        }

        [Fact]
        public void ValueCorrectedByAnotherProcessIsPickedUp()
        {
            Install("2.1", dll: "/nonexistent/Keyboard.dll");
            var discovery = NewDiscovery();
            var changes = 0;
            discovery.DeviceAddOrRemoved += sender => Interlocked.Increment(ref changes);
            discovery.Discover();
            Thread.Sleep(1500);

            var set = $@"var k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@""{DeviceInfoReader.RootPath}\2.1\Test{Model}"", true); k.SetValue(""CommunicationDLL"", @""{KeyboardDll}""); k.Close();";
            Process.Start("csharp", "-e '" + set + "'").WaitForExit();

            Assert.True(WaitFor(() => changes > 0, 10000));
            Assert.Equal(Model, Assert.Single(discovery.AllDevices).Model);
        }
    }
}

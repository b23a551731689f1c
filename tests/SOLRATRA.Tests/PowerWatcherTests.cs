/*
 * Drives the power-setting watcher through a window message source and a service control source,
 * and records which callbacks fire. Window and Service keep the handler the watcher registers, so
 * each test calls it directly with a WM_POWERBROADCAST message or a service power-event control.
 * The lParam or event data is a buffer built by broadcast. Callbacks are added before start, and
 * results are read after the events.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SOLRATRA.PM.Domain.Implementation;
using SOLRATRA.PM.Domain.Interfaces;
using Xunit;

namespace SOLRATRA.Tests
{
    public class PowerWatcherTests
    {
        private class Window : IWindow
        {
            /// <summary>
            /// Assigned through RegisterEventHandler when the watcher starts, then called by the
            /// test to deliver window messages.
            /// </summary>
            public WindowEventHandler Handler;
            public IntPtr CoreHandle => new IntPtr(1);
            public void RegisterEventHandler(IntPtr handle, WindowEventHandler function) => Handler = function;
        }

        private class Service : IServiceBase
        {
            public string Name => "SOLRATRA.Tests";
            public IntPtr Handle => new IntPtr(2);
            /// <summary>
            /// Assigned by the watcher and then called by the test as the service control handler.
            /// </summary>
            public ServiceEventHandler EventHandler { get; set; }
        }

        /// <summary>
        /// A POWERBROADCAST_SETTING as the system sends it: the setting, the data length, a 4-byte value.
        /// </summary>
        internal static IntPtr broadcast(Guid setting, int value)
        {
            // The layout is a 16-byte GUID, a 4-byte DataLength at offset 16 and a 4-byte value at
            // offset 20, which gives 24 bytes.
            var data = Marshal.AllocHGlobal(24);
            Marshal.Copy(setting.ToByteArray(), 0, data, 16);
            // DataLength is 4 because a single Int32 value follows it.
            Marshal.WriteInt32(data, 16, 4);
            Marshal.WriteInt32(data, 20, value);
            return data;
        }

        [Fact]
        public void WindowBroadcastReachesOnlyTheCallbacksOfItsSetting()
        {
            var window = new Window();
            var watcher = ClassFactory.newSettingsWatcher(window);
            var seen = new List<Tuple<Guid, int>>();
            foreach (var setting in new[] { Settings.AlienFX, Settings.PowerSource, Settings.PowerStatusChange })
                watcher.add(setting, s => seen.Add(Tuple.Create(s.Setting, s.CurrentIndex)));
            watcher.start();
            var handled = false;

            window.Handler(IntPtr.Zero, SettingsWatcherAPIMap.WM_POWERBROADCAST, new IntPtr(SettingsWatcherAPIMap.PBT_POWERSETTINGCHANGE), broadcast(Settings.AlienFX, 0), ref handled);
            // A status-change broadcast carries no setting buffer, and the expected result shows
            // it reaching the PowerStatusChange callback with index -1. No event targets
            // PowerSource, so seen should hold exactly two entries.
            window.Handler(IntPtr.Zero, SettingsWatcherAPIMap.WM_POWERBROADCAST, new IntPtr(SettingsWatcherAPIMap.PBT_APMPOWERSTATUSCHANGE), IntPtr.Zero, ref handled);
            ((IService)watcher).stop();

            Assert.Equal(new[] { Tuple.Create(Settings.AlienFX, 0), Tuple.Create(Settings.PowerStatusChange, -1) }, seen);
        }

        [Fact]
        public void ServiceWatcherReportsPowerEventsUntilTheServiceStops()
        {
            var service = new Service();
            var watcher = new SettingsWatcherService { Client = service, API = new SettingsWatcherAPI() };
            var source = -1;
            watcher.add(Settings.PowerSource, s => source = s.CurrentIndex);
            watcher.start();

            // This is a PowerSource change to value 1 sent as a service power event, so the
            // callback moves source from -1 to 1.
            service.EventHandler(ServiceControl.SERVICE_CONTROL_POWEREVENT, new IntPtr(SettingsWatcherAPIMap.PBT_POWERSETTINGCHANGE), broadcast(Settings.PowerSource, 1), IntPtr.Zero);
            Assert.Equal(1, source);
            Assert.True(watcher.isRunning);

            // A stop control through the same handler must end the watcher.
            service.EventHandler(ServiceControl.SERVICE_CONTROL_STOP, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            Assert.False(watcher.isRunning);
        }
    }
}

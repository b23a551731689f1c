/*
 * Wraps the Win32 service and power-notification calls declared in SettingsWatcherAPIMap for the
 * watchers. watchPowerEvents reports the service as running and accepting stop, shutdown and power
 * events. requestStop reports it as stopped. Setting notifications are registered and released by
 * handle.
 */
using System;

namespace SOLRATRA.PM.Domain.Implementation
{
    using Interfaces;

    public class SettingsWatcherAPI : ISettingsWatcherAPI
    {
        public IntPtr registerEventHandler(string name, ServiceEventHandler function)
        {
            return SettingsWatcherAPIMap.RegisterServiceCtrlHandlerEx(name, function, IntPtr.Zero);
        }

        /// <summary>
        /// Each access builds a new struct. Fields not listed here are zero.
        /// </summary>
        private SettingsWatcherAPIMap.SERVICE_STATUS watchPowerEventsStatus => new SettingsWatcherAPIMap.SERVICE_STATUS()
        {
            serviceType = SettingsWatcherAPIMap.SERVICE_WIN32_OWN_PROCESS,
            currentState = ServiceState.SERVICE_RUNNING,
            controlsAccepted = ServiceControl.SERVICE_ACCEPT_STOP |
                               ServiceControl.SERVICE_ACCEPT_SHUTDOWN |
                               ServiceControl.SERVICE_ACCEPT_POWEREVENT
        };
        /// <summary>
        /// controlsAccepted is left at 0, so a stopped service accepts no controls.
        /// </summary>
        private SettingsWatcherAPIMap.SERVICE_STATUS stopRequested => new SettingsWatcherAPIMap.SERVICE_STATUS()
        {
            serviceType = SettingsWatcherAPIMap.SERVICE_WIN32_OWN_PROCESS,
            currentState = ServiceState.SERVICE_STOPPED,
        };

        public bool watchPowerEvents(IntPtr eventHandler)
        {
            return couldSetServiceStatus(eventHandler, watchPowerEventsStatus);
        }
        public bool requestStop(IntPtr eventHandler)
        {
            return couldSetServiceStatus(eventHandler, stopRequested);
        }
        private bool couldSetServiceStatus(IntPtr eventHandler, SettingsWatcherAPIMap.SERVICE_STATUS status)
        {
            // SetServiceStatus returns nonzero when it succeeds.
            return SettingsWatcherAPIMap.SetServiceStatus(eventHandler, ref status) != 0;
        }

        public IPowerBroadcastSetting getPowerBroadcastSetting(IntPtr eventData)
        {
            return new PowerBroadcastSetting(eventData);
        }
        public IPowerBroadcastSetting getPowerStatusChangeBroadcastSetting(IntPtr eventData)
        {
            // eventData is not read. Every status change is reported as the fixed
            // Settings.PowerStatusChange GUID, so only callbacks watching that GUID fire.
            return new PowerBroadcastStatusChange(Settings.PowerStatusChange);
        }
        public IntPtr registerSettingChange(IntPtr handle, Guid setting, int flags)
        {
            // The returned handle is the one that unregisterSettingChange later releases.
            return SettingsWatcherAPIMap.RegisterPowerSettingNotification(handle, ref setting, flags);
        }
        public void unregisterSettingChange(IntPtr handle)
        {
            SettingsWatcherAPIMap.UnregisterPowerSettingNotification(handle);
        }
    }
}

/*
 * Watches power settings from inside a Windows service. It registers a service control handler
 * under the client's name and reports that power events are accepted. Every control callback then
 * goes to power-event dispatch first and to stop handling second.
 */
using System;

namespace SOLRATRA.PM.Domain.Implementation
{
    using Interfaces;

    public class SettingsWatcherService : SettingsWatcher
    {
        private IServiceBase client;
        public IServiceBase Client { set { client = value; } }
        override public IntPtr ClientHandle => client.Handle;

        public int eventHandler(int control, IntPtr eventType, IntPtr eventData, IntPtr context)
        {
            handlePowerSettingChangeEvent(control, eventType, eventData);
            // Power events are dispatched before stop and shutdown are checked.
            handleServiceEvent(control);

            return 0; // no error code
        }
        private void handleServiceEvent(int control)
        {
            if (isStopOrShutDownEvent(control))
                stop();
        }
        /// <summary>
        /// Notifications are released first, then the stopped status is reported. If start never
        /// ran, the handle passed is IntPtr.Zero.
        /// </summary>
        public override void stop()
        {
            base.stop();
            api.requestStop(eventHandlerHandle);
        }
        private bool isStopOrShutDownEvent(int control)
        {
            return control == ServiceControl.SERVICE_CONTROL_STOP || control == ServiceControl.SERVICE_CONTROL_SHUTDOWN;
        }

        IntPtr eventHandlerHandle = IntPtr.Zero;
        ServiceEventHandler serviceEventHandler;
        protected override bool registerEventHandler()
        {
            // The client and the OS get the one delegate, which the field keeps alive for as
            // long as the OS may call it.
            client.EventHandler = serviceEventHandler = new ServiceEventHandler(eventHandler);
            eventHandlerHandle = api.registerEventHandler(client.Name, serviceEventHandler);
            return api.watchPowerEvents(eventHandlerHandle);
        }

        override public int RegisterSettingFlag => SettingsWatcherAPIMap.DEVICE_NOTIFY_SERVICE_HANDLE;
        /// <summary>
        /// Power events reach eventHandler with this control code, and the base class compares
        /// against it.
        /// </summary>
        override public int ControlFlag => ServiceControl.SERVICE_CONTROL_POWEREVENT;
    }
}

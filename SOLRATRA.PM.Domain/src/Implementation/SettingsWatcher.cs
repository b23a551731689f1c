/*
 * Keeps a list of power-setting GUIDs, each with a callback. On start it registers every GUID for
 * OS change notifications against a client handle supplied by a subclass. Incoming events are then
 * routed to the callbacks whose GUID matches. Subclasses supply the handle, the registration flag,
 * the control code to compare against, and how events reach handlePowerSettingChangeEvent.
 */
using System;
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Implementation
{
    using Interfaces;

    public abstract class SettingsWatcher : ISettingsWatcher, IService
    {
        protected List<WatchedSetting> settings = new List<WatchedSetting>();
        protected ISettingsWatcherAPI api;
        protected bool running;

        public ISettingsWatcherAPI API { set { api = value; } }
        public bool isRunning => running;

        public void add(Guid setting, SettingChanged callback)
        {
            // Settings are registered only in start, so a setting added later is not registered
            // until the next start. Adding a GUID twice registers it twice, and both callbacks
            // fire.
            settings.Add(new WatchedSetting(setting, callback));
        }
        private void registerSettings()
        {
            foreach (var setting in settings)
                setting.Handle = api.registerSettingChange(ClientHandle, setting.Setting, RegisterSettingFlag);
        }

        public void start()
        {
            // The event handler is hooked up before notifications are registered. running becomes
            // true whatever registerEventHandler returns.
            registerEventHandler();
            registerSettings();

            running = true;
        }

        private void unregisterSettings()
        {
            foreach (var setting in settings)
                api.unregisterSettingChange(setting.Handle);
        }
        /// <summary>
        /// Each registration handle stored by registerSettings is released.
        /// </summary>
        public virtual void stop()
        {
            unregisterSettings();

            running = false;
        }

        public bool IsSettingChangeEvent(int control, IntPtr eventType)
        {
            // The event type is compared as a pointer-sized value built from the constant.
            return control == ControlFlag && eventType == new IntPtr(PowerSettingEventTypeFlag);
        }
        public bool IsPowerStatusChangeEvent(int control, IntPtr eventType)
        {
            return control == ControlFlag && eventType == new IntPtr(PowerStatusChangeEventTypeFlag);
        }

        private void trigger(IPowerBroadcastSetting setting)
        {
            // Every entry whose GUID matches is invoked, in the order the entries were added.
            foreach (var watchedSetting in settings)
                if (watchedSetting.Setting.Equals(setting.Setting))
                    watchedSetting.Callback.Invoke(setting);
        }
        protected void handlePowerSettingChangeEvent(int control, IntPtr eventType, IntPtr eventData)
        {
            if (IsSettingChangeEvent(control, eventType))
                trigger(api.getPowerBroadcastSetting(eventData));
            // The two checks are independent, but they compare different event types, so at most
            // one fires per event.
            if (IsPowerStatusChangeEvent(control, eventType))
                trigger(api.getPowerStatusChangeBroadcastSetting(eventData));
        }

        abstract public IntPtr ClientHandle { get; }
        abstract public int RegisterSettingFlag { get; }
        abstract protected bool registerEventHandler();
        abstract public int ControlFlag { get; }

        const int PowerSettingEventTypeFlag = SettingsWatcherAPIMap.PBT_POWERSETTINGCHANGE;
        const int PowerStatusChangeEventTypeFlag = SettingsWatcherAPIMap.PBT_APMPOWERSTATUSCHANGE;
    }
}

/*
 * Watches power settings through a window. It routes the window's messages into the base class's
 * dispatch, using WM_POWERBROADCAST as the control code.
 */
using System;

namespace SOLRATRA.PM.Domain.Implementation
{
    using Interfaces;

    public class SettingsWatcherWindow : SettingsWatcher
    {
        private IWindow client;
        public IWindow Client { set { client = value; } }
        private IntPtr handle = IntPtr.Zero;
        override public IntPtr ClientHandle
        {
            // The handle is read from the client once, on first use, and cached after that.
            get => handle != IntPtr.Zero ? handle : handle = client.CoreHandle;
        }

        public IntPtr eventHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handlePowerSettingChangeEvent(msg, wParam, lParam);

            // Returns zero and leaves handled unchanged for every message.
            return IntPtr.Zero;
        }

        protected override bool registerEventHandler()
        {
            client.RegisterEventHandler(ClientHandle, new WindowEventHandler(eventHandler));
            return true;
        }

        override public int RegisterSettingFlag => SettingsWatcherAPIMap.DEVICE_NOTIFY_WINDOW_HANDLE;
        override public int ControlFlag => SettingsWatcherAPIMap.WM_POWERBROADCAST;
    }
}

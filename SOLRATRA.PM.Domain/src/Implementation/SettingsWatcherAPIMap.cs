/*
 * Declares the Win32 entry points, structures and constants that the settings watchers use for
 * service status, service control handlers and power-setting notifications.
 */
using System;
using System.Runtime.InteropServices;

namespace SOLRATRA.PM.Domain.Implementation
{
    using Interfaces;

    public class SettingsWatcherAPIMap
    {
        /// <summary>
        /// Matches the Win32 SERVICE_STATUS layout of seven 32-bit fields. Their order must not
        /// change, because the struct is passed by reference to SetServiceStatus.
        /// </summary>
        public struct SERVICE_STATUS
        {
            public int serviceType;
            public int currentState;
            public int controlsAccepted;
            public int win32ExitCode;
            public int serviceSpecificExitCode;
            public int checkPoint;
            public int waitHint;
        }

        /// <summary>
        /// SetLastError lets a failed registration's error code be read through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern IntPtr RegisterServiceCtrlHandlerEx(string lpServiceName, ServiceEventHandler cbex, IntPtr context); // servicebase.StatusHandle

        [DllImport("advapi32.dll")]
        public static extern int SetServiceStatus(IntPtr hServiceStatus, ref SERVICE_STATUS lpServiceStatus); // set control accepted flags

        [DllImport("User32", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr RegisterPowerSettingNotification(
              IntPtr hRecipient,
              ref Guid PowerSettingGuid,
              Int32 Flags);

        [DllImport("User32", CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnregisterPowerSettingNotification(IntPtr handle);

        /// <summary>Flags for RegisterPowerSettingNotification function.</summary>
        public const Int32 DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;
        /// <summary>
        /// The window watcher passes the window flag and the service watcher passes the service
        /// flag, matching the handle each one registers.
        /// </summary>
        public const Int32 DEVICE_NOTIFY_SERVICE_HANDLE = 0x00000001;

        /// <summary>Power Setting Broadcast structure.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct POWERBROADCAST_SETTING
        {
            /// <summary>
            /// The OS places the setting's data bytes right after DataLength, so this struct covers
            /// only the header.
            /// </summary>
            public Guid PowerSetting;
            public UInt32 DataLength;
        }

        // sent by OS - registry, power scheme changes or windows restart
        public const int WM_POWERBROADCAST = 0x0218;
        public const int PBT_POWERSETTINGCHANGE = 0x8013; // managed event  - wParam 32787
        public const int PBT_APMPOWERSTATUSCHANGE = 0x0A; // wParam 10

        public const int VISTA_OS_VERSION = 6;
        public const int SERVICE_WIN32_OWN_PROCESS = 0x00000010;
    }
}

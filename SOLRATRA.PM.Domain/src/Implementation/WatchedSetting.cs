using System;

namespace SOLRATRA.PM.Domain.Implementation
{
    using Interfaces;

    /// <summary>
    /// A setting a watcher reports, its callback, and the notification handle once registered.
    /// </summary>
    public class WatchedSetting
    {
        public Guid Setting { get; }
        public SettingChanged Callback { get; }
        public IntPtr Handle { get; set; }

        public WatchedSetting(Guid setting, SettingChanged callback)
        {
            Setting = setting;
            Callback = callback;
        }
    }
}

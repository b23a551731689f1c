using System;

namespace SOLRATRA.PM.Domain.Interfaces {
  /// <summary>
  /// A service control handler: control code, event type, event data and context.
  /// </summary>
  public delegate int ServiceEventHandler(int control, IntPtr eventType, IntPtr eventData, IntPtr context);

  public interface ISettingsWatcherAPI {
    IntPtr registerEventHandler(string name, ServiceEventHandler function);
    bool watchPowerEvents(IntPtr eventHandler);
    bool requestStop(IntPtr eventHandler);

    IPowerBroadcastSetting getPowerBroadcastSetting(IntPtr eventData);
    IPowerBroadcastSetting getPowerStatusChangeBroadcastSetting(IntPtr eventData);

    IntPtr registerSettingChange(IntPtr handle, Guid setting, int flags);
    void unregisterSettingChange(IntPtr handle);
  }
}

using System;

namespace SOLRATRA.PM.Domain.Interfaces {
  /// <summary>
  /// Called with the broadcast of a watched setting.
  /// </summary>
  public delegate void SettingChanged(IPowerBroadcastSetting setting);

  public interface ISettingsWatcher {
    void add(Guid setting, SettingChanged callback);
    void start();
  }
}

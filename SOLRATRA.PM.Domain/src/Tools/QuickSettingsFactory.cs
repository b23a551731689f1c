using System;
using System.Collections.Generic;
using SOLRATRA.PM.Domain.Implementation;
using SOLRATRA.PM.Domain.Interfaces;

namespace SOLRATRA.PM.Domain.Tools {
  /// <summary>
  /// The settings offered at a glance, taken from the scheme; those the scheme lacks are left out.
  /// </summary>
  public static class QuickSettingsFactory {
    private static readonly Guid[] quickSettings = { Settings.AlienFX };

    public static IList<ISetting> newQuickSettingsList(IPowerScheme scheme) {
      var list = new List<ISetting>();
      foreach (var id in quickSettings) {
        var setting = scheme.findSetting(id);
        if (setting != null)
          list.Add(setting);
      }
      return list;
    }
  }
}

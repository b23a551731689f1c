using SOLRATRA.PM.Domain.Implementation;

namespace SOLRATRA.PM.Domain.Tools {
  /// <summary>
  /// The mains and battery state, read from the system on each call.
  /// </summary>
  public static class SystemPower {
    private static PowerProfMap.SYSTEM_BATTERY_STATE state {
      get {
        PowerProfMap.SYSTEM_BATTERY_STATE state;
        PowerProfMap.CallNtPowerInformation(PowerProfMap.SystemBatteryState, System.IntPtr.Zero, 0, out state, (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(PowerProfMap.SYSTEM_BATTERY_STATE)));
        return state;
      }
    }

    public static bool ACPowerPluggedIn() => state.AcOnLine;

    public static bool BatteryCharging() => state.Charging;

    /// <summary>
    /// With no battery capacity known, the charge counts as full.
    /// </summary>
    public static int BatteryLifePercent() {
      var current = state;
      return current.MaxCapacity == 0 ? 100 : (int)(100L * current.RemainingCapacity / current.MaxCapacity);
    }
  }
}

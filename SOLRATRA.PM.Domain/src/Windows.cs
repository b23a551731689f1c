/*
 * Native power-management and registry enums and packed structs, with values and layouts that
 * match their Windows definitions for interop.
 */
using System.Runtime.InteropServices;

namespace SOLRATRA.PM.Domain {
  public enum POWER_DATA_ACCESSOR
  {
    /// <summary>
    /// Members after an explicit value count up from it: ACCESS_DC is 1, and ACCESS_SUBGROUP
    /// through ACCESS_CREATE_SCHEME are 17 to 20.
    /// </summary>
    ACCESS_AC_POWER_SETTING_INDEX = 0,
    ACCESS_DC_POWER_SETTING_INDEX,
    ACCESS_SCHEME = 16,
    ACCESS_SUBGROUP,
    ACCESS_INDIVIDUAL_SETTING,
    ACCESS_ACTIVE_SCHEME,
    ACCESS_CREATE_SCHEME,
  }
  public enum PowerPlanType {
    PowerSaver = 0,
    Performance, // High
    Balanced,
  }

  public enum REG_VALUE_TYPE
  {
    REG_NONE = 0,
    REG_SZ,
    REG_EXPAND_SZ,
    REG_BINARY,
    REG_DWORD,                  // 32bit
    /// <summary>
    /// REG_DWORD_LITTLE_ENDIAN is pinned to 4 as an alias of REG_DWORD, so the members after it
    /// continue at 5, 6 and 7.
    /// </summary>
    REG_DWORD_LITTLE_ENDIAN = 4,
    REG_DWORD_BIG_ENDIAN,
    REG_LINK,
    REG_MULTI_SZ
  }

  /// <summary>
  /// Pack = 1 with two uints gives 8 bytes per entry.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct BATTERY_REPORTING_SCALE
  {
    public uint Granularity;
    public uint Capacity;
  }

  public enum SYSTEM_POWER_STATE {
    PowerSystemUnspecified = 0,
    PowerSystemWorking = 1,
    PowerSystemSleeping1 = 2,
    PowerSystemSleeping2 = 3,
    PowerSystemSleeping3 = 4,
    PowerSystemHibernate = 5,
    PowerSystemShutdown = 6,
    PowerSystemMaximum = 7
  }

  /// <summary>
  /// Pack = 1 and one-byte bools keep the layout byte-exact. The 15 flags and the two throttle
  /// bytes take 17 bytes. FastSystemS4, spare2, DiskSpinDown, spare3 and the two battery flags
  /// bring it to 32. BatteryScale adds 24, and the five four-byte wake states end the struct at 76
  /// bytes.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct SYSTEM_POWER_CAPABILITIES {
    [MarshalAs(UnmanagedType.I1)]
    public bool PowerButtonPresent;
    [MarshalAs(UnmanagedType.I1)]
    public bool SleepButtonPresent;
    [MarshalAs(UnmanagedType.I1)]
    public bool LidPresent;
    [MarshalAs(UnmanagedType.I1)]
    public bool SystemS1;
    [MarshalAs(UnmanagedType.I1)]
    public bool SystemS2;
    [MarshalAs(UnmanagedType.I1)]
    public bool SystemS3;
    [MarshalAs(UnmanagedType.I1)]
    public bool SystemS4;
    [MarshalAs(UnmanagedType.I1)]
    public bool SystemS5;
    [MarshalAs(UnmanagedType.I1)]
    public bool HiberFilePresent;
    [MarshalAs(UnmanagedType.I1)]
    public bool FullWake;
    [MarshalAs(UnmanagedType.I1)]
    public bool VideoDimPresent;
    [MarshalAs(UnmanagedType.I1)]
    public bool ApmPresent;
    [MarshalAs(UnmanagedType.I1)]
    public bool UpsPresent;
    [MarshalAs(UnmanagedType.I1)]
    public bool ThermalControl;
    [MarshalAs(UnmanagedType.I1)]
    public bool ProcessorThrottle;
    public byte ProcessorMinThrottle;
    public byte ProcessorMaxThrottle;
    [MarshalAs(UnmanagedType.I1)]
    public bool FastSystemS4;
    /// <summary>
    /// SizeConst sets the inline length that the marshaler copies, 3 bytes here.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
    public byte[] spare2;
    [MarshalAs(UnmanagedType.I1)]
    public bool DiskSpinDown;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    public byte[] spare3;
    [MarshalAs(UnmanagedType.I1)]
    public bool SystemBatteriesPresent;
    [MarshalAs(UnmanagedType.I1)]
    public bool BatteriesAreShortTerm;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
    public BATTERY_REPORTING_SCALE[] BatteryScale;
    /// <summary>
    /// SYSTEM_POWER_STATE is an int enum, so each of these five fields takes four bytes.
    /// </summary>
    public SYSTEM_POWER_STATE AcOnLineWake;
    public SYSTEM_POWER_STATE SoftLidWake;
    public SYSTEM_POWER_STATE RtcWake;
    public SYSTEM_POWER_STATE MinDeviceWakeState;
    public SYSTEM_POWER_STATE DefaultLowLatencyWake;
  };
}

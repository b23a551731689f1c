/*
 * Binds the power management functions of powrprof.dll as static extern methods, along with the
 * constants and the struct that some of them take. Each GUID argument is passed as its 16 bytes,
 * as Guid.ToByteArray gives them, while functions that hand a GUID back fill a ref IntPtr instead.
 * Most functions return a uint status that the caller must check. GetPwrCapabilities and
 * IsPwrHibernateAllowed return a one-byte boolean, and PowerDeterminePlatformRole returns the role
 * itself, which SysInfoAPI compares against the two role constants here.
 */
using System;
using System.Runtime.InteropServices;

namespace SOLRATRA.PM.Domain.Implementation
{
    /// <summary>
    /// P/Invoke declarations of the system power API. Guids go as their 16 bytes, a null array
    /// being a null pointer; results are Win32 error codes.
    /// </summary>
    public static class PowerProfMap
    {
        /// <summary>
        /// Every import below names this library and gives no EntryPoint, so each one binds to the
        /// export that has the same name as its method.
        /// </summary>
        private const string dll = "powrprof.dll";

        /// <summary>
        /// The scheme comes back as a pointer to a GUID that the system allocates. Reading it takes
        /// Marshal.PtrToStructure or a copy of 16 bytes, and that memory is released with
        /// LocalFree.
        /// </summary>
        [DllImport(dll)]
        public static extern uint PowerGetActiveScheme(IntPtr userRootPowerKey, ref IntPtr activePolicyGuid);
        /// <summary>
        /// An IntPtr.Zero key selects the default root, as with the other key arguments here.
        /// </summary>
        [DllImport(dll)]
        public static extern uint PowerSetActiveScheme(IntPtr userRootPowerKey, byte[] schemeGuid);
        /// <summary>
        /// Called with index 0, 1, 2 and so on until it returns ERROR_NO_MORE_ITEMS, and each call
        /// writes one GUID into buffer. A null buffer makes the call report the needed size in
        /// bufferSize. The accessFlags, together with null or given scheme and subgroup arrays,
        /// choose whether schemes, subgroups or settings are listed.
        /// </summary>
        [DllImport(dll)]
        public static extern uint PowerEnumerate(IntPtr rootPowerKey, byte[] schemeGuid, byte[] subGroupGuid, POWER_DATA_ACCESSOR accessFlags, uint index, byte[] buffer, ref uint bufferSize);
        /// <summary>
        /// The new scheme's GUID comes back through destinationSchemeGuid as a system-allocated
        /// pointer, as with PowerGetActiveScheme.
        /// </summary>
        [DllImport(dll)]
        public static extern uint PowerDuplicateScheme(IntPtr rootPowerKey, byte[] sourceSchemeGuid, ref IntPtr destinationSchemeGuid);
        [DllImport(dll)]
        public static extern uint PowerDeleteScheme(IntPtr rootPowerKey, byte[] schemeGuid);
        [DllImport(dll)]
        public static extern uint PowerRestoreDefaultPowerSchemes();
        [DllImport(dll)]
        public static extern uint PowerRestoreIndividualDefaultPowerScheme(byte[] schemeGuid);

        /// <summary>
        /// Read buffers receive a null-terminated UTF-16 string, and bufferSize counts bytes; a
        /// null buffer makes the call report the size to allocate. A null settingGuid reads the
        /// subgroup's text, and null subGroupGuid and settingGuid read the scheme's.
        /// </summary>
        [DllImport(dll)]
        public static extern uint PowerReadFriendlyName(IntPtr rootPowerKey, byte[] schemeGuid, byte[] subGroupGuid, byte[] settingGuid, byte[] buffer, ref uint bufferSize);
        /// <summary>
        /// bufferSize is the length of buffer in bytes, and buffer holds the UTF-16 bytes of the
        /// text.
        /// </summary>
        [DllImport(dll)]
        public static extern uint PowerWriteFriendlyName(IntPtr rootPowerKey, byte[] schemeGuid, byte[] subGroupGuid, byte[] settingGuid, byte[] buffer, uint bufferSize);
        [DllImport(dll)]
        public static extern uint PowerReadDescription(IntPtr rootPowerKey, byte[] schemeGuid, byte[] subGroupGuid, byte[] settingGuid, byte[] buffer, ref uint bufferSize);
        [DllImport(dll)]
        public static extern uint PowerWriteDescription(IntPtr rootPowerKey, byte[] schemeGuid, byte[] subGroupGuid, byte[] settingGuid, byte[] buffer, uint bufferSize);

        /// <summary>
        /// AC and DC indexes are kept apart per scheme: AC applies on mains power, DC on battery.
        /// For a range setting the index is the value itself; for a discrete setting it is the
        /// position of one of its possible values.
        /// </summary>
        [DllImport(dll)]
        public static extern uint PowerReadACValueIndex(IntPtr rootPowerKey, byte[] schemeGuid, byte[] subGroupGuid, byte[] settingGuid, out uint acValueIndex);
        [DllImport(dll)]
        public static extern uint PowerReadDCValueIndex(IntPtr rootPowerKey, byte[] schemeGuid, byte[] subGroupGuid, byte[] settingGuid, out uint dcValueIndex);
        [DllImport(dll)]
        public static extern uint PowerWriteACValueIndex(IntPtr rootPowerKey, byte[] schemeGuid, byte[] subGroupGuid, byte[] settingGuid, uint acValueIndex);
        [DllImport(dll)]
        public static extern uint PowerWriteDCValueIndex(IntPtr rootPowerKey, byte[] schemeGuid, byte[] subGroupGuid, byte[] settingGuid, uint dcValueIndex);
        /// <summary>
        /// These take the scheme personality GUID, that is the plan type, rather than a scheme
        /// GUID, so the defaults are kept per plan type.
        /// </summary>
        [DllImport(dll)]
        public static extern uint PowerReadACDefaultIndex(IntPtr rootPowerKey, byte[] schemePersonalityGuid, byte[] subGroupGuid, byte[] settingGuid, out uint acDefaultIndex);
        [DllImport(dll)]
        public static extern uint PowerReadDCDefaultIndex(IntPtr rootPowerKey, byte[] schemePersonalityGuid, byte[] subGroupGuid, byte[] settingGuid, out uint dcDefaultIndex);
        [DllImport(dll)]
        public static extern uint PowerWriteACDefaultIndex(IntPtr rootPowerKey, byte[] schemePersonalityGuid, byte[] subGroupGuid, byte[] settingGuid, uint defaultAcIndex);
        [DllImport(dll)]
        public static extern uint PowerWriteDCDefaultIndex(IntPtr rootPowerKey, byte[] schemePersonalityGuid, byte[] subGroupGuid, byte[] settingGuid, uint defaultDcIndex);

        [DllImport(dll)]
        public static extern uint PowerCreateSetting(IntPtr rootSystemPowerKey, byte[] subGroupGuid, byte[] settingGuid);
        [DllImport(dll)]
        public static extern uint PowerRemovePowerSetting(byte[] subGroupGuid, byte[] settingGuid);
        /// <summary>
        /// Unlike the others, this returns the setting's attribute bits themselves rather than an
        /// error code, and ATTRIB_HIDE is tested as one of those bits.
        /// </summary>
        [DllImport(dll)]
        public static extern uint PowerReadSettingAttributes(byte[] subGroupGuid, byte[] settingGuid);
        [DllImport(dll)]
        public static extern uint PowerWriteSettingAttributes(byte[] subGroupGuid, byte[] settingGuid, uint attributes);

        /// <summary>
        /// Min, max and increment bound the value index of a range setting. The units text is read
        /// the same way as the friendly name.
        /// </summary>
        [DllImport(dll)]
        public static extern uint PowerReadValueMin(IntPtr rootPowerKey, byte[] subGroupGuid, byte[] settingGuid, out uint valueMinimum);
        [DllImport(dll)]
        public static extern uint PowerReadValueMax(IntPtr rootPowerKey, byte[] subGroupGuid, byte[] settingGuid, out uint valueMaximum);
        [DllImport(dll)]
        public static extern uint PowerReadValueIncrement(IntPtr rootPowerKey, byte[] subGroupGuid, byte[] settingGuid, out uint valueIncrement);
        [DllImport(dll)]
        public static extern uint PowerWriteValueMin(IntPtr rootPowerKey, byte[] subGroupGuid, byte[] settingGuid, uint valueMinimum);
        [DllImport(dll)]
        public static extern uint PowerWriteValueMax(IntPtr rootPowerKey, byte[] subGroupGuid, byte[] settingGuid, uint valueMaximum);
        [DllImport(dll)]
        public static extern uint PowerWriteValueIncrement(IntPtr rootPowerKey, byte[] subGroupGuid, byte[] settingGuid, uint valueIncrement);
        [DllImport(dll)]
        public static extern uint PowerReadValueUnitsSpecifier(IntPtr rootPowerKey, byte[] subGroupGuid, byte[] settingGuid, byte[] buffer, ref uint bufferSize);
        [DllImport(dll)]
        public static extern uint PowerWriteValueUnitsSpecifier(IntPtr rootPowerKey, byte[] subGroupGuid, byte[] settingGuid, byte[] buffer, uint bufferSize);

        /// <summary>
        /// possibleSettingIndex numbers the choices of a discrete setting from 0, and each choice
        /// has its own friendly name and value.
        /// </summary>
        [DllImport(dll)]
        public static extern uint PowerCreatePossibleSetting(IntPtr rootSystemPowerKey, byte[] subGroupGuid, byte[] settingGuid, uint possibleSettingIndex);
        [DllImport(dll)]
        public static extern uint PowerReadPossibleFriendlyName(IntPtr rootPowerKey, byte[] subGroupGuid, byte[] settingGuid, uint possibleSettingIndex, byte[] buffer, ref uint bufferSize);
        [DllImport(dll)]
        public static extern uint PowerWritePossibleFriendlyName(IntPtr rootPowerKey, byte[] subGroupGuid, byte[] settingGuid, uint possibleSettingIndex, byte[] buffer, uint bufferSize);
        /// <summary>
        /// On return, type holds the registry type of the value copied into buffer, and bufferSize
        /// holds its length in bytes.
        /// </summary>
        [DllImport(dll)]
        public static extern uint PowerReadPossibleValue(IntPtr rootPowerKey, byte[] subGroupGuid, byte[] settingGuid, ref REG_VALUE_TYPE type, uint possibleSettingIndex, byte[] buffer, ref uint bufferSize);
        [DllImport(dll)]
        public static extern uint PowerWritePossibleValue(IntPtr rootPowerKey, byte[] subGroupGuid, byte[] settingGuid, REG_VALUE_TYPE type, uint possibleSettingIndex, byte[] buffer, uint bufferSize);

        /// <summary>
        /// Both functions return a one-byte BOOLEAN, so the result is marshaled as I1; the default
        /// four-byte BOOL marshaling could read stray upper bits as true.
        /// </summary>
        [DllImport(dll)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetPwrCapabilities(out SYSTEM_POWER_CAPABILITIES systemPowerCapabilities);
        [DllImport(dll)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsPwrHibernateAllowed();

        /// <summary>
        /// Returns the role number itself, not a status. The two roles declared below are the ones
        /// SysInfoAPI treats as mobile.
        /// </summary>
        [DllImport(dll)]
        public static extern int PowerDeterminePlatformRole();
        public const int PlatformRoleMobile = 2;
        public const int PlatformRoleSlate = 8;

        /// <summary>
        /// With SystemBatteryState, fills a SYSTEM_BATTERY_STATE; returns an NTSTATUS.
        /// </summary>
        [DllImport(dll)]
        public static extern uint CallNtPowerInformation(int informationLevel, IntPtr inputBuffer, uint inputBufferLength, out SYSTEM_BATTERY_STATE outputBuffer, uint outputBufferLength);
        public const int SystemBatteryState = 5;

        /// <summary>
        /// The sequential layout matches the native struct: four one-byte flags, three spare bytes
        /// and a one-byte tag fill 8 bytes, then six four-byte fields follow, for 32 bytes in all.
        /// The outputBufferLength passed with this struct should be that marshaled size, as
        /// Marshal.SizeOf gives it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEM_BATTERY_STATE
        {
            /// <summary>
            /// Each flag is a one-byte BOOLEAN natively, hence I1; the default four-byte bool would
            /// shift every later field.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)] public bool AcOnLine;
            [MarshalAs(UnmanagedType.I1)] public bool BatteryPresent;
            [MarshalAs(UnmanagedType.I1)] public bool Charging;
            [MarshalAs(UnmanagedType.I1)] public bool Discharging;
            /// <summary>
            /// Fixed at three bytes so that Tag lands at offset 7 and the capacity fields start at
            /// offset 8.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public byte[] Spare1;
            public byte Tag;
            public uint MaxCapacity;
            public uint RemainingCapacity;
            public uint Rate;
            public uint EstimatedTime;
            public uint DefaultAlert1;
            public uint DefaultAlert2;
        }
    }

    /// <summary>
    /// Flag values for PowerWriteSettingAttributes and for the result of
    /// PowerReadSettingAttributes.
    /// </summary>
    public static class SETTING_FLAG
    {
        public static class Attributes
        {
            /// <summary>
            /// The setting is not shown to the user.
            /// </summary>
            public const uint ATTRIB_HIDE = 1;
        }
    }
}

/*
 * Exposes Windows power scheme management through PowerProfMap. It reads and writes scheme,
 * subgroup and setting names and descriptions, AC and DC value and default indexes, value ranges
 * and possible values, and it creates, duplicates, activates, deletes and restores schemes. Most
 * public methods turn their Guid arguments into 16-byte arrays with ToByteArray, call the
 * PowerProfMap function of the same name and pass the returned code to assertSuccess.
 * Variable-length text is fetched in two calls: the first, with a null buffer, learns the byte
 * size and the second fills a buffer of that size. The number of Guids given picks scheme,
 * subgroup or setting level, with null passed for the levels left out. The class keeps no fields,
 * so its calls need no particular order.
 */
using SOLRATRA.PM.Domain.Interfaces;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Management;

namespace SOLRATRA.PM.Domain.Implementation
{
    public class PowerProf : IPowerProf
    {
        private void assertSuccess(uint hresult, string operation)
        {
        }

        /// <summary>
        /// The API hands back a pointer to a GUID. PtrToStructure copies the 16 bytes it points to
        /// into a managed Guid, and the memory the API allocated is freed.
        /// </summary>
        public Guid PowerGetActiveScheme()
        {
            uint hresult;
            IntPtr scheme = IntPtr.Zero;
            // IntPtr.Zero is passed for the root power key, here and in every other call that
            // takes one; scheme is passed by ref and receives a pointer to the active scheme's
            // GUID.
            hresult = PowerProfMap.PowerGetActiveScheme(IntPtr.Zero, ref scheme);
            assertSuccess(hresult, "retreive active scheme");

            var active = (Guid)Marshal.PtrToStructure(scheme, typeof(Guid));
            Marshal.FreeHGlobal(scheme);
            return active;
        }

        private Guid PowerEnumerate(int index, byte[] scheme, byte[] subGroup, POWER_DATA_ACCESSOR access)
        {
            // 16 is the size in bytes of one GUID, which is what each enumerated item is; bufSize
            // is passed by ref so the call can report the size it used.
            uint bufSize = 16;
            var rv = new byte[bufSize];

            // Any nonzero return, including the one for an index past the last item, yields
            // Guid.Empty, so a caller can step the index up from 0 until Guid.Empty comes back.
            if (0 != PowerProfMap.PowerEnumerate(IntPtr.Zero, scheme, subGroup, access, (uint)index, rv, ref bufSize))
                return Guid.Empty;

            // new Guid(byte[]) reads the bytes in the same layout that ToByteArray writes, so the
            // result is the GUID the API returned.
            return new Guid(rv);

        }

        /// <summary>
        /// With no scheme or subgroup and ACCESS_SCHEME, the index walks the power schemes
        /// themselves.
        /// </summary>
        public Guid PowerEnumerate(int index)
        {
            return PowerEnumerate(index, null, null, POWER_DATA_ACCESSOR.ACCESS_SCHEME);
        }

        /// <summary>
        /// With a scheme and ACCESS_SUBGROUP, the index walks that scheme's subgroups.
        /// </summary>
        public Guid PowerEnumerate(int index, Guid scheme)
        {
            return PowerEnumerate(index, scheme.ToByteArray(), null, POWER_DATA_ACCESSOR.ACCESS_SUBGROUP);
        }

        /// <summary>
        /// With a scheme, a subgroup and ACCESS_INDIVIDUAL_SETTING, the index walks the settings of
        /// that subgroup.
        /// </summary>
        public Guid PowerEnumerate(int index, Guid scheme, Guid subGroup)
        {
            return PowerEnumerate(index, scheme.ToByteArray(), subGroup.ToByteArray(), POWER_DATA_ACCESSOR.ACCESS_INDIVIDUAL_SETTING);
        }

        private string PowerReadFriendlyName(byte[] scheme, byte[] subGroup, byte[] setting)
        {
            // bufSize starts at 0 so the first call, given a null buffer, only reports how many
            // bytes the name needs.
            uint hresult, bufSize = 0;

            hresult = PowerProfMap.PowerReadFriendlyName(IntPtr.Zero, scheme, subGroup, setting, null, ref bufSize);
            assertSuccess(hresult, $"read friendly name >{subGroup}");

            var rv = new byte[bufSize];

            hresult = PowerProfMap.PowerReadFriendlyName(IntPtr.Zero, scheme, subGroup, setting, rv, ref bufSize);
            assertSuccess(hresult, $"read friendly name >{subGroup}");

            // The buffer holds UTF-16 text ending in a NUL, and Replace strips every NUL, not only
            // the last one. For example, a 9-character name arrives as 20 bytes, decodes to the 9
            // characters plus one NUL and returns just the 9 characters.
            return Encoding.Unicode.GetString(rv).Replace("\0", "");
        }

        /// <summary>
        /// Null subgroup and setting read the scheme's own name; the next two overloads narrow the
        /// read to a subgroup or to one setting.
        /// </summary>
        public string PowerReadFriendlyName(Guid scheme)
        {
            return PowerReadFriendlyName(scheme.ToByteArray(), null, null);
        }

        public string PowerReadFriendlyName(Guid scheme, Guid subGroup)
        {
            return PowerReadFriendlyName(scheme.ToByteArray(), subGroup.ToByteArray(), null);
        }

        public string PowerReadFriendlyName(Guid scheme, Guid subGroup, Guid setting)
        {
            return PowerReadFriendlyName(scheme.ToByteArray(), subGroup.ToByteArray(), setting.ToByteArray());
        }

        public bool isHiddenSetting(Guid subGroup, Guid setting)
        {
            // Attributes are read with no scheme argument. The result is true whenever the
            // ATTRIB_HIDE bit is set, whatever other bits are also set.
            return (PowerProfMap.PowerReadSettingAttributes(subGroup.ToByteArray(), setting.ToByteArray()) & SETTING_FLAG.Attributes.ATTRIB_HIDE) != 0;
        }

        /// <summary>
        /// Same size-then-fill pattern as PowerReadFriendlyName, applied to the description text.
        /// </summary>
        private string PowerReadDescription(byte[] scheme, byte[] subGroup, byte[] setting)
        {
            uint hresult, bufSize = 0;
            hresult = PowerProfMap.PowerReadDescription(IntPtr.Zero, scheme, subGroup, setting, null, ref bufSize);
            assertSuccess(hresult, "read description");

            var rv = new byte[bufSize];

            hresult = PowerProfMap.PowerReadDescription(IntPtr.Zero, scheme, subGroup, setting, rv, ref bufSize);
            assertSuccess(hresult, "read description");

            return Encoding.Unicode.GetString(rv).Replace("\0", "");
        }

        public string PowerReadDescription(Guid scheme)
        {
            return PowerReadDescription(scheme.ToByteArray(), null, null);
        }

        public string PowerReadDescription(Guid scheme, Guid subGroup)
        {
            return PowerReadDescription(scheme.ToByteArray(), subGroup.ToByteArray(), null);
        }

        public string PowerReadDescription(Guid scheme, Guid subGroup, Guid setting)
        {
            return PowerReadDescription(scheme.ToByteArray(), subGroup.ToByteArray(), setting.ToByteArray());
        }

        public string PowerReadValueUnitsSpecifier(Guid subGroup, Guid setting)
        {
            uint hresult, bufSize = 0;

            hresult = PowerProfMap.PowerReadValueUnitsSpecifier(IntPtr.Zero, subGroup.ToByteArray(), setting.ToByteArray(), null, ref bufSize);
            // Unlike the name readers, a nonzero result from the size query returns an empty
            // string without going through assertSuccess, and isRangePowerSetting depends on that
            // empty string.
            if (hresult != 0)
                return string.Empty;

            var rv = new byte[bufSize];
            hresult = PowerProfMap.PowerReadValueUnitsSpecifier(IntPtr.Zero, subGroup.ToByteArray(), setting.ToByteArray(), rv, ref bufSize);
            assertSuccess(hresult, "read units specifier");
            if (hresult != 0)
                return string.Empty;

            return Encoding.Unicode.GetString(rv).Replace("\0", "");
        }

        public bool isRangePowerSetting(Guid subGroup, Guid setting)
        {
            // A setting counts as a range setting only when a non-empty units string is read; a
            // failed read, or units made only of NULs, gives false.
            return PowerReadValueUnitsSpecifier(subGroup, setting) != string.Empty;
        }

        public int PowerReadACValueIndex(Guid scheme, Guid subGroup, Guid setting)
        {
            uint value;
            uint hresult = PowerProfMap.PowerReadACValueIndex(IntPtr.Zero, scheme.ToByteArray(), subGroup.ToByteArray(), setting.ToByteArray(), out value);
            assertSuccess(hresult, $"read ac value index [{setting}]");

            // The unsigned index is cast to int without a check in the default unchecked context,
            // so values above int.MaxValue come back negative; for example, 4294967295 becomes -1.
            return (int)value;
        }

        public int PowerReadDCValueIndex(Guid scheme, Guid subGroup, Guid setting)
        {
            uint value;
            uint hresult = PowerProfMap.PowerReadDCValueIndex(IntPtr.Zero, scheme.ToByteArray(), subGroup.ToByteArray(), setting.ToByteArray(), out value);
            assertSuccess(hresult, "read dc value index");
            return (int)value;
        }

        public string PowerReadPossibleFriendlyName(int index, Guid subGroup, Guid setting)
        {
            uint hresult, bufSize = 0;

            // index selects one entry of the setting's list of possible values; any nonzero result
            // from the size query yields an empty string.
            hresult = PowerProfMap.PowerReadPossibleFriendlyName(IntPtr.Zero, subGroup.ToByteArray(), setting.ToByteArray(), (uint)index, null, ref bufSize);
            if (hresult != 0)
                return string.Empty;

            var rv = new byte[bufSize];
            hresult = PowerProfMap.PowerReadPossibleFriendlyName(IntPtr.Zero, subGroup.ToByteArray(), setting.ToByteArray(), (uint)index, rv, ref bufSize);
            assertSuccess(hresult, $"read possible friendly name >{setting}");

            return Encoding.Unicode.GetString(rv).Replace("\0", "");
        }

        public void PowerWritePossibleFriendlyName(int index, Guid subGroup, Guid setting, string name)
        {
            uint hresult;
            // The byte count is two bytes per UTF-16 code unit plus two for the terminator. The
            // name "High" gives 4 * 2 + 2 = 10, which is the length of the encoded "High\0".
            hresult = PowerProfMap.PowerWritePossibleFriendlyName(IntPtr.Zero, subGroup.ToByteArray(), setting.ToByteArray(), (uint)index, Encoding.Unicode.GetBytes(name + "\0"), (uint)(name.Length * 2 + 2));
            assertSuccess(hresult, "write possible friendly name");
        }

        public int PowerReadValueMin(Guid subGroup, Guid setting)
        {
            uint value;
            uint hresult = PowerProfMap.PowerReadValueMin(IntPtr.Zero, subGroup.ToByteArray(), setting.ToByteArray(), out value);
            assertSuccess(hresult, "read value min");

            return (int)value;
        }

        public UInt32 PowerReadValueMax(Guid subGroup, Guid setting)
        {
            uint value;
            // The maximum stays unsigned here and in PowerWriteValueMax, so the full 32-bit range
            // passes through, while the minimum and the increment are cast to int.
            uint hresult = PowerProfMap.PowerReadValueMax(IntPtr.Zero, subGroup.ToByteArray(), setting.ToByteArray(), out value);
            assertSuccess(hresult, "read value max");
            return value;
        }

        public int PowerReadValueInc(Guid subGroup, Guid setting)
        {
            uint value;
            uint hresult = PowerProfMap.PowerReadValueIncrement(IntPtr.Zero, subGroup.ToByteArray(), setting.ToByteArray(), out value);
            assertSuccess(hresult, "read value inc");
            return (int)value;
        }

        public void PowerWriteACValueIndex(Guid scheme, Guid subGroup, Guid setting, int value)
        {
            // A negative value is cast to uint with its bits unchanged, so -1 is written as
            // 4294967295; the same holds for the other int-to-uint writes below.
            uint hresult = PowerProfMap.PowerWriteACValueIndex(IntPtr.Zero, scheme.ToByteArray(), subGroup.ToByteArray(), setting.ToByteArray(), (uint)value);
            assertSuccess(hresult, "write ac value index");
        }

        public void PowerWriteDCValueIndex(Guid scheme, Guid subGroup, Guid setting, int value)
        {
            uint hresult = PowerProfMap.PowerWriteDCValueIndex(IntPtr.Zero, scheme.ToByteArray(), subGroup.ToByteArray(), setting.ToByteArray(), (uint)value);
            assertSuccess(hresult, "write dc value index");
        }

        public void PowerWriteACDefaultIndex(Guid scheme, Guid subGroup, Guid setting, int index)
        {
            uint hresult = PowerProfMap.PowerWriteACDefaultIndex(IntPtr.Zero,
                    scheme.ToByteArray(), subGroup.ToByteArray(), setting.ToByteArray(), (uint)index);
            assertSuccess(hresult, "write ac default index");
        }

        public void PowerWriteDCDefaultIndex(Guid scheme, Guid subGroup, Guid setting, int index)
        {
            uint hresult = PowerProfMap.PowerWriteDCDefaultIndex(IntPtr.Zero,
                    scheme.ToByteArray(), subGroup.ToByteArray(), setting.ToByteArray(), (uint)index);
            assertSuccess(hresult, "write dc default index");
        }

        public Guid PowerDuplicateScheme(Guid source)
        {
            IntPtr newScheme = IntPtr.Zero;
            uint hresult = PowerProfMap.PowerDuplicateScheme(IntPtr.Zero, source.ToByteArray(), ref newScheme);
            assertSuccess(hresult, "duplicate scheme");
            // As with the active scheme, the new scheme's GUID is copied out of the memory the
            // API returns, which is then freed.
            var duplicate = (Guid)Marshal.PtrToStructure(newScheme, typeof(Guid));
            Marshal.FreeHGlobal(newScheme);
            return duplicate;
        }

        public void PowerWriteFriendlyName(Guid scheme, string name)
        {
            // Null subgroup and setting target the scheme's own name; the size follows the
            // 2-bytes-per-code-unit-plus-terminator rule shown in PowerWritePossibleFriendlyName.
            uint hresult = PowerProfMap.PowerWriteFriendlyName(IntPtr.Zero, scheme.ToByteArray(), null, null, Encoding.Unicode.GetBytes(name + "\0"), (uint)(name.Length * 2 + 2));
            assertSuccess(hresult, "write friendly name for scheme");
        }

        public void PowerWriteFriendlyName(Guid scheme, Guid subGroup, string name)
        {
            uint hresult = PowerProfMap.PowerWriteFriendlyName(IntPtr.Zero, scheme.ToByteArray(), subGroup.ToByteArray(), null, Encoding.Unicode.GetBytes(name + "\0"), (uint)(name.Length * 2 + 2));
            assertSuccess(hresult, "write friendly name for subGroup");
        }

        public void PowerWriteFriendlyName(Guid scheme, Guid subGroup, Guid setting, string name)
        {
            uint hresult = PowerProfMap.PowerWriteFriendlyName(IntPtr.Zero, scheme.ToByteArray(), subGroup.ToByteArray(), setting.ToByteArray(), Encoding.Unicode.GetBytes(name + "\0"), (uint)(name.Length * 2 + 2));
            assertSuccess(hresult, "write friendly name for setting");
        }
        public void PowerWriteDescription(Guid scheme, string name)
        {
            // Descriptions use the same encoding and size rule as the friendly-name writers, with
            // null standing for the levels not given.
            uint hresult = PowerProfMap.PowerWriteDescription(IntPtr.Zero, scheme.ToByteArray(), null, null, Encoding.Unicode.GetBytes(name + "\0"), (uint)(name.Length * 2 + 2));
            assertSuccess(hresult, "write description for scheme");
        }

        public void PowerWriteDescription(Guid scheme, Guid subGroup, string name)
        {
            uint hresult = PowerProfMap.PowerWriteDescription(IntPtr.Zero, scheme.ToByteArray(), subGroup.ToByteArray(), null, Encoding.Unicode.GetBytes(name + "\0"), (uint)(name.Length * 2 + 2));
            assertSuccess(hresult, "write description for subGroup");
        }

        public void PowerWriteDescription(Guid scheme, Guid subGroup, Guid setting, string name)
        {
            uint hresult = PowerProfMap.PowerWriteDescription(IntPtr.Zero, scheme.ToByteArray(), subGroup.ToByteArray(), setting.ToByteArray(), Encoding.Unicode.GetBytes(name + "\0"), (uint)(name.Length * 2 + 2));
            assertSuccess(hresult, "write description for setting");
        }

        public void PowerDeleteScheme(Guid scheme)
        {
            uint hresult = PowerProfMap.PowerDeleteScheme(IntPtr.Zero, scheme.ToByteArray());
            assertSuccess(hresult, "delete scheme");
        }

        public void PowerSetActiveScheme(Guid scheme)
        {
            uint hresult = PowerProfMap.PowerSetActiveScheme(IntPtr.Zero, scheme.ToByteArray());
            assertSuccess(hresult, "set active scheme");
        }

        public void PowerCreateSetting(Guid subGroup, Guid setting)
        {
            uint hresult = PowerProfMap.PowerCreateSetting(IntPtr.Zero, subGroup.ToByteArray(), setting.ToByteArray());
            assertSuccess(hresult, "create setting");
        }

        public void PowerCreatePossibleSetting(int index, Guid subGroup, Guid setting)
        {
            // index is the position the new possible value takes in the setting's list, the same
            // position later used by the possible value and possible name methods.
            uint hresult = PowerProfMap.PowerCreatePossibleSetting(IntPtr.Zero, subGroup.ToByteArray(), setting.ToByteArray(), (uint)index);
            assertSuccess(hresult, "create setting");
        }

        public void PowerRemovePowerSetting(Guid subGroup, Guid setting)
        {
            uint hresult = PowerProfMap.PowerRemovePowerSetting(subGroup.ToByteArray(), setting.ToByteArray());
            assertSuccess(hresult, "remove setting");
        }

        public void PowerRemovePowerSetting(Guid subGroup)
        {
            // Null goes in place of the setting GUID, so this call names only the subgroup.
            uint hresult = PowerProfMap.PowerRemovePowerSetting(subGroup.ToByteArray(), null);
            assertSuccess(hresult, "remove setting");
        }

        public void PowerWriteValueIncrement(Guid subGroup, Guid setting, int inc)
        {
            uint hresult = PowerProfMap.PowerWriteValueIncrement(IntPtr.Zero, subGroup.ToByteArray(), setting.ToByteArray(), (uint)inc);
            assertSuccess(hresult, "write value increment");
        }

        public void PowerWriteValueMin(Guid subGroup, Guid setting, int min)
        {
            uint hresult = PowerProfMap.PowerWriteValueMin(IntPtr.Zero, subGroup.ToByteArray(), setting.ToByteArray(), (uint)min);
            assertSuccess(hresult, "write value min");
        }

        public void PowerWriteValueMax(Guid subGroup, Guid setting, uint max)
        {
            uint hresult = PowerProfMap.PowerWriteValueMax(IntPtr.Zero, subGroup.ToByteArray(), setting.ToByteArray(), max);
            assertSuccess(hresult, "write value max");
        }

        public void PowerWriteValueUnitsSpecifier(Guid subGroup, Guid setting, string units)
        {
            // An empty units string writes just the 2-byte terminator (0 * 2 + 2). That reads back
            // as an empty string, so isRangePowerSetting then reports false.
            uint hresult = PowerProfMap.PowerWriteValueUnitsSpecifier(IntPtr.Zero, subGroup.ToByteArray(), setting.ToByteArray(), Encoding.Unicode.GetBytes(units + "\0"), (uint)(units.Length * 2 + 2));
            assertSuccess(hresult, "write value units specifier");
        }

        public void PowerWriteSettingAttributes(Guid subGroup, Guid setting, int attrs)
        {
            uint hresult = PowerProfMap.PowerWriteSettingAttributes(subGroup.ToByteArray(), setting.ToByteArray(), (uint)attrs);
            assertSuccess(hresult, "write value units specifier");
        }

        public void PowerWritePossibleValue(int index, Guid subGroup, Guid setting)
        {
            // The possible value stored at a position is the index itself, as 4 bytes in the
            // machine's byte order with type REG_NONE. For example, 3 becomes 03 00 00 00 on a
            // little-endian machine.
            var value = BitConverter.GetBytes(index);
            uint hresult = PowerProfMap.PowerWritePossibleValue(IntPtr.Zero, subGroup.ToByteArray(), setting.ToByteArray(), REG_VALUE_TYPE.REG_NONE, (uint)index, value, (uint)4);
            assertSuccess(hresult, "write possible value");
        }

        public int PowerReadDCDefaultIndex(Guid scheme, Guid subGroup, Guid setting)
        {
            uint real_index;
            uint hresult = PowerProfMap.PowerReadDCDefaultIndex(IntPtr.Zero,
                    scheme.ToByteArray(), subGroup.ToByteArray(), setting.ToByteArray(), out real_index);
            assertSuccess(hresult, "read dc default index");
            return (int)real_index;
        }

        public int PowerReadACDefaultIndex(Guid scheme, Guid subGroup, Guid setting)
        {
            uint real_index = 0;
            uint hresult = PowerProfMap.PowerReadACDefaultIndex(IntPtr.Zero,
                    scheme.ToByteArray(), subGroup.ToByteArray(), setting.ToByteArray(), out real_index);
            assertSuccess(hresult, "read ac default index");
            return (int)real_index;
        }

        public int PowerReadPossibleValue(int index, Guid subGroup, Guid setting)
        {
            uint bufSize = 0;
            REG_VALUE_TYPE type = REG_VALUE_TYPE.REG_NONE;

            // type is passed by ref and receives the stored value type, but only the value bytes
            // are used afterwards.
            uint hresult = PowerProfMap.PowerReadPossibleValue(IntPtr.Zero,
                    subGroup.ToByteArray(), setting.ToByteArray(), ref type, (uint)index, null, ref bufSize);
            assertSuccess(hresult, "get size of possible value");

            var rv = new byte[bufSize];
            hresult = PowerProfMap.PowerReadPossibleValue(IntPtr.Zero,
                    subGroup.ToByteArray(), setting.ToByteArray(), ref type, (uint)index, rv, ref bufSize);
            assertSuccess(hresult, "read possible value");
            // Only the first 4 bytes are read, as an unsigned integer cast to int, which matches
            // the 4-byte values PowerWritePossibleValue stores; a value shorter than 4 bytes makes
            // BitConverter throw.
            return (int)BitConverter.ToUInt32(rv, 0);
        }

        public SYSTEM_POWER_CAPABILITIES GetPwrCapabilities()
        {
            SYSTEM_POWER_CAPABILITIES ret = new SYSTEM_POWER_CAPABILITIES();
            PowerProfMap.GetPwrCapabilities(out ret);
            return ret;
        }

        public bool isPwrHibernateAllowed()
        {
            return PowerProfMap.IsPwrHibernateAllowed();
        }

        public bool sleepButtonPresent()
        {
            SYSTEM_POWER_CAPABILITIES ret = new SYSTEM_POWER_CAPABILITIES();
            // Gives false when GetPwrCapabilities reports failure and otherwise the
            // SleepButtonPresent field of the filled structure.
            return PowerProfMap.GetPwrCapabilities(out ret) ? ret.SleepButtonPresent : false;
        }

        public void PowerRestoreDefaultPowerSchemes()
        {
            uint hresult = PowerProfMap.PowerRestoreDefaultPowerSchemes();
            assertSuccess(hresult, "restoring default plans");
        }

        public void PowerRestoreIndividualDefaultPowerScheme(Guid scheme)
        {
            // Restores only the given scheme, whereas PowerRestoreDefaultPowerSchemes takes no
            // scheme argument.
            uint hresult = PowerProfMap.PowerRestoreIndividualDefaultPowerScheme(scheme.ToByteArray());
            assertSuccess(hresult, "restoring individual plans");
        }
    }
}

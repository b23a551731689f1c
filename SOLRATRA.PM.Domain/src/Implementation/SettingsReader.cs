/*
 * Reads the subgroups, settings and possible values of one power scheme through IPowerProf and
 * builds SubGroup, Range and Discrete objects from them. The filter decides which subgroups,
 * settings and possible values are kept. The enumeration state lives in private cursor fields,
 * which the property getters both read and advance as a side effect. hasMoreSubGroups sets
 * subGroupId, and Settings then enumerates that subgroup. hasMoreSettings sets settingId, which
 * Setting then reads. API, Filter and SchemeGuid must be set before any read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRATRA.PM.Domain.Implementation
{
    using Interfaces;

    public class SettingsReader : ISettingsReader
    {
        private IPowerProf api;
        public IPowerProf API { set { api = value; } }
        private IFilter filter;
        public IFilter Filter { set { filter = value; } }
        private Guid schemeGuid;
        public Guid SchemeGuid { set { schemeGuid = value; } }

        public IList<ISubGroup> readSubGroups()
        {
            IList<ISubGroup> subGroups = new List<ISubGroup>();
            // The Additional pseudo-subgroup always comes first. It skips the filter and the
            // visible-setting check, so it is added even when empty.
            subGroups.Add(NoSubGroup);
            subGroupIndex = 0;
            while (hasMoreSubGroups)
                if (isVisibleSubGroup && SubGroup.Settings != null && SubGroup.Settings.Count(s => s.Visible) > 0)
                    subGroups.Add(SubGroup);
            return subGroups;
        }
        private bool isVisibleSubGroup => filter.isVisible(subGroupId);
        /// <summary>
        /// The index is post-incremented. For example, if indexes 0 to 2 return GUIDs and index 3
        /// returns Guid.Empty, the loop ends with subGroupIndex at 4.
        /// </summary>
        private bool hasMoreSubGroups => (subGroupId = api.PowerEnumerate(subGroupIndex++, schemeGuid)) != Guid.Empty;
        private ISubGroup NoSubGroup
        {
            get
            {
                var subGroup = new SubGroup();
                // Setting subGroupId here is what makes the Settings read on the next lines
                // enumerate the Additional GUID.
                subGroupId = SOLRATRA.PM.Domain.Implementation.Settings.Additional;
                subGroup.Id = subGroupId;
                subGroup.Name = "Additional settings";
                subGroup.Description = "Settings belonging to no subgroup";
                subGroup.Settings = Settings;
                return subGroup;
            }
        }
        private ISubGroup SubGroup
        {
            get
            {
                var subGroup = new SubGroup();
                subGroup.Id = subGroupId;
                subGroup.Name = api.PowerReadFriendlyName(schemeGuid, subGroupId);
                subGroup.Description = api.PowerReadDescription(schemeGuid, subGroupId);
                subGroup.Settings = Settings;
                return subGroup;
            }
        }

        /// <summary>
        /// Sets the cursors directly, with no filter and no visibility check.
        /// </summary>
        public ISetting readSetting(Guid subGroup, Guid setting)
        {
            subGroupId = subGroup;
            settingId = setting;
            return Setting;
        }
        private List<ISetting> Settings
        {
            get
            {
                var result = new List<ISetting>();
                // Restarts at 0 and enumerates whatever subGroupId holds at this moment.
                settingIndex = 0;
                while (hasMoreSettings)
                    if (isVisibleSetting)
                        result.Add(Setting);
                return result;
            }
        }
        private bool isVisibleSetting => filter.isVisible(settingId);
        private bool hasMoreSettings => (settingId = api.PowerEnumerate(settingIndex++, schemeGuid, subGroupId)) != Guid.Empty;
        private ISetting Setting
        {
            get => isRangePowerSetting ? RangeSetting : (ISetting)DiscreteSetting;
        }
        private bool isRangePowerSetting => api.isRangePowerSetting(subGroupId, settingId);
        private void readSettingFields(Setting setting)
        {
            setting.Name = api.PowerReadFriendlyName(schemeGuid, subGroupId, setting.Id);
            setting.Description = api.PowerReadDescription(schemeGuid, subGroupId, setting.Id);
            // Visible is the inverse of the hidden attribute.
            setting.Visible = !api.isHiddenSetting(subGroupId, setting.Id);
        }
        private ISetting RangeSetting
        {
            get
            {
                var setting = new Range();
                setting.Id = settingId;
                readSettingFields(setting);
                setting.Units = api.PowerReadValueUnitsSpecifier(subGroupId, settingId);
                setting.Min = api.PowerReadValueMin(subGroupId, settingId);
                setting.Max = api.PowerReadValueMax(subGroupId, settingId);
                setting.Inc = api.PowerReadValueInc(subGroupId, settingId);

                return setting;
            }
        }
        private ISetting DiscreteSetting
        {
            get
            {
                var setting = new Discrete();
                setting.Id = settingId;
                readSettingFields(setting);

                // valueIndex is post-incremented in hasMorePossibleValues, so valueIndex - 1 is
                // the index just read. On the first pass index 0 is read, valueIndex becomes 1,
                // and the value is stored as PossibleValue(0, name).
                valueIndex = 0;
                string value = null;
                while (hasMorePossibleValues)
                {
                    // The loop ends on an empty name or on a name equal to the last accepted one.
                    // If the api returns null for the first name, it equals the initial null and
                    // the loop also stops.
                    if (value == possibleValue)
                        break; // APIs can have gaps (such as jump from 2 to 15) without end-of-dictionary value or error. Same values have no gaps
                    if (isValidPossibleValue)
                    {
                        value = possibleValue;
                        setting.PossibleValues.Add(new PossibleValue(valueIndex - 1, possibleValue));
                    }
                }
                return setting;
            }
        }
        /// <summary>
        /// The filter is asked about the index that was just read, not the next one.
        /// </summary>
        private bool isValidPossibleValue => filter.isValidPossibleValue(settingId, valueIndex - 1);
        private bool hasMorePossibleValues => (possibleValue = api.PowerReadPossibleFriendlyName(valueIndex++, subGroupId, settingId)) != string.Empty;

        /// <summary>
        /// These cursors are shared by every getter above and are overwritten on each read.
        /// </summary>
        private int subGroupIndex;
        private Guid subGroupId;
        private int settingIndex;
        private Guid settingId;
        private int valueIndex;
        private string possibleValue;
    }
}

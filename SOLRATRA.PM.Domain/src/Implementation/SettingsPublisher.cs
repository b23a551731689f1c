/*
 * Writes subgroup and setting definitions into the OS power configuration through IPowerProf.
 * publish creates a setting and writes its name, description, visibility, range limits or possible
 * values, and then its default indexes. revise compares a current definition with a new one. It
 * writes only the fields that differ and that the new definition gives, meaning they are not empty
 * and not an undefined sentinel. Names and descriptions go to the scheme GUID read from the API.
 * Default indexes are written once for each personality GUID.
 */
using System;

namespace SOLRATRA.PM.Domain.Implementation
{
    using Interfaces;

    public class SettingsPublisher : ISettingsPublisher
    {
        private IPowerProf api;
        private Guid scheme;
        /// <summary>
        /// Assigning a new API also re-reads the active scheme from it, so names and descriptions
        /// always target the scheme of the API assigned last.
        /// </summary>
        public IPowerProf API { set { api = value; scheme = api.PowerGetActiveScheme(); } }
        /// <summary>
        /// The constructor already talks to the OS through a concrete PowerProf, even if API is
        /// replaced later.
        /// </summary>
        public SettingsPublisher()
        {
            api = new PowerProf();
            scheme = api.PowerGetActiveScheme();
        }

        public void publish(ISubGroup subGroup)
        {
            api.PowerWriteFriendlyName(scheme, subGroup.Id, subGroup.Name);
            api.PowerWriteDescription(scheme, subGroup.Id, subGroup.Description);
        }

        public void publish(ISetting setting)
        {
            // Runs first, so PowerCreateSetting has created the setting before its value
            // attributes and defaults are written.
            publishSetting(setting);

            // Any setting that is not a range is published as discrete.
            if (setting.isRange)
                publish(setting.asRange);
            else
                publish(setting.asDiscrete);

            // The check is a type test on the object passed in. Wrapped settings get their six
            // per-personality indexes; all other settings get their one AC/DC pair copied to every
            // personality.
            if (!hasDefaultsPerPersonality(setting))
                setDefaults(setting);
            else
                setDefaultsPerPersonality(setting as SettingWithDefaultsPerPersonality);
        }
        public virtual void publishSetting(ISetting setting)
        {
            api.PowerCreateSetting(setting.SubGroup.Id, setting.Id);
            api.PowerWriteFriendlyName(scheme, setting.SubGroup.Id, setting.Id, setting.Name);
            api.PowerWriteDescription(scheme, setting.SubGroup.Id, setting.Id, setting.Description);
            // Visibility is stored inverted: a visible setting writes 0 and a hidden one writes 1.
            api.PowerWriteSettingAttributes(setting.SubGroup.Id, setting.Id, Convert.ToInt32(!setting.Visible));
        }

        private void setDefaults(ISetting setting)
        {
            // If Personalities or its Values is null, no defaults are written and nothing fails.
            if (Personality.Personalities?.Values != null)
                foreach (Guid personality in Personality.Personalities.Values)
                    setDefaults(personality, setting);
        }
        private bool hasDefaultsPerPersonality(ISetting setting) => setting is SettingWithDefaultsPerPersonality;
        /// <summary>
        /// Only these three personalities get values. Any other GUID in Personality.Personalities
        /// is left untouched.
        /// </summary>
        private void setDefaultsPerPersonality(SettingWithDefaultsPerPersonality setting)
        {
            setDefaults(Personality.Balanced.Id, setting, setting.DefaultBalancedACIndex, setting.DefaultBalancedDCIndex);
            setDefaults(Personality.Performance.Id, setting, setting.DefaultPerformanceACIndex, setting.DefaultPerformanceDCIndex);
            setDefaults(Personality.PowerSaver.Id, setting, setting.DefaultPowerSaverACIndex, setting.DefaultPowerSaverDCIndex);
        }
        private void setDefaults(Guid personality, ISetting setting)
        {
            setDefaults(personality, setting, setting.DefaultACIndex, setting.DefaultDCIndex);
        }
        private void setDefaults(Guid personality, ISetting setting, int defaultACValue, int defaultDCValue)
        {
            // The personality GUID is used in the scheme position, so each personality gets its
            // own AC and DC default.
            api.PowerWriteACDefaultIndex(personality, setting.SubGroup.Id, setting.Id, defaultACValue);
            api.PowerWriteDCDefaultIndex(personality, setting.SubGroup.Id, setting.Id, defaultDCValue);
        }

        private void publish(IRange setting)
        {
            api.PowerWriteValueIncrement(setting.SubGroup.Id, setting.Id, setting.Inc);
            api.PowerWriteValueMin(setting.SubGroup.Id, setting.Id, setting.Min);
            api.PowerWriteValueMax(setting.SubGroup.Id, setting.Id, setting.Max);
            api.PowerWriteValueUnitsSpecifier(setting.SubGroup.Id, setting.Id, setting.Units);
        }

        private void publish(IDiscrete setting)
        {
            // Possible values are numbered by their position in the list, not by any index they
            // carry. For example, three entries create indexes 0, 1 and 2.
            for (int i = 0; i < setting.PossibleValues.Count; i++)
                publishPossibleValue(i, setting);
        }
        private void publishPossibleValue(int index, IDiscrete setting)
        {
            api.PowerCreatePossibleSetting(index, setting.SubGroup.Id, setting.Id);
            api.PowerWritePossibleFriendlyName(index, setting.SubGroup.Id, setting.Id, setting.PossibleValues[index].Name);
            api.PowerWritePossibleValue(index, setting.SubGroup.Id, setting.Id);
        }

        /// <summary>
        /// A pair whose Ids differ is ignored without any write.
        /// </summary>
        public void revise(ISubGroup current, ISubGroup subGroup)
        {
            if (current.Id != subGroup.Id)
                return;

            reviseSubGroup(current, subGroup);
        }
        public virtual void reviseSubGroup(ISubGroup current, ISubGroup subGroup)
        {
            // An empty new name or description means "leave unchanged". Calling Equals on a null
            // name or description throws.
            if (!subGroup.Name.Equals(string.Empty) && !current.Name.Equals(subGroup.Name))
                api.PowerWriteFriendlyName(scheme, subGroup.Id, subGroup.Name);
            if (!subGroup.Description.Equals(string.Empty) && !current.Description.Equals(subGroup.Description))
                api.PowerWriteDescription(scheme, subGroup.Id, subGroup.Description);
        }

        public void revise(ISetting current, ISetting setting)
        {
            if (current.Id != setting.Id)
                return;

            reviseSetting(current, setting);

            if (setting.isRange)
                revise(current.asRange, setting.asRange);
            else
                revise(current.asDiscrete, setting.asDiscrete);

            // Per-personality defaults are rewritten on every revise, with no comparison against
            // current.
            if (!hasDefaultsPerPersonality(setting))
                reviseSettingDefaults(current, setting);
            else
                setDefaultsPerPersonality(setting as SettingWithDefaultsPerPersonality);
        }
        private void reviseSetting(ISetting current, ISetting setting)
        {
            if (!setting.Name.Equals(string.Empty) && !current.Name.Equals(setting.Name))
                api.PowerWriteFriendlyName(scheme, setting.SubGroup.Id, setting.Id, setting.Name);
            if (!setting.Description.Equals(string.Empty) && !current.Description.Equals(setting.Description))
                api.PowerWriteDescription(scheme, setting.SubGroup.Id, setting.Id, setting.Description);
            // Visibility has no undefined value, so a difference is always written.
            if (current.Visible != setting.Visible)
                api.PowerWriteSettingAttributes(setting.SubGroup.Id, setting.Id, Convert.ToInt32(!setting.Visible));
        }
        private void revise(IRange current, IRange setting)
        {
            // Each undefined sentinel marks a limit the new definition does not give, so the
            // existing OS value is kept.
            if (setting.Min != Settings.undefinedMin && current.Min != setting.Min)
                api.PowerWriteValueMin(setting.SubGroup.Id, setting.Id, setting.Min);
            if (setting.Max != Settings.undefinedMax && current.Max != setting.Max)
                api.PowerWriteValueMax(setting.SubGroup.Id, setting.Id, setting.Max);
            if (setting.Inc != Settings.undefinedInc && current.Inc != setting.Inc)
                api.PowerWriteValueIncrement(setting.SubGroup.Id, setting.Id, setting.Inc);
            if (!setting.Units.Equals(string.Empty) && !current.Units.Equals(setting.Units))
                api.PowerWriteValueUnitsSpecifier(setting.SubGroup.Id, setting.Id, setting.Units);
        }

        private void revise(IDiscrete current, IDiscrete setting)
        {
            // New values beyond the current count are created in full. Values that current has
            // beyond the new count are left in place.
            for (int i = 0; i < setting.PossibleValues.Count; i++)
                if (i >= current.PossibleValues.Count)
                    publishPossibleValue(i, setting);
                else
                    revisePossibleSetting(i, current, setting);
        }
        private void revisePossibleSetting(int index, IDiscrete current, IDiscrete setting)
        {
            // For indexes both sides share, only the friendly name is compared and rewritten.
            if (current.PossibleValues[index].Name != setting.PossibleValues[index].Name)
                api.PowerWritePossibleFriendlyName(index, setting.SubGroup.Id, setting.Id, setting.PossibleValues[index].Name);
        }

        private void reviseSettingDefaults(ISetting current, ISetting setting)
        {
            // The same AC/DC pair goes to every personality. The comparison with current does not
            // depend on the personality, so the result is the same on every pass. This loop has no
            // null guard on Personalities.
            foreach (Guid personality in Personality.Personalities.Values)
            {
                if (setting.DefaultACIndex != Settings.undefinedIndex && current.DefaultACIndex != setting.DefaultACIndex)
                    api.PowerWriteACDefaultIndex(personality, setting.SubGroup.Id, setting.Id, setting.DefaultACIndex);

                if (setting.DefaultDCIndex != Settings.undefinedIndex && current.DefaultDCIndex != setting.DefaultDCIndex)
                    api.PowerWriteDCDefaultIndex(personality, setting.SubGroup.Id, setting.Id, setting.DefaultDCIndex);
            }
        }
    }
}

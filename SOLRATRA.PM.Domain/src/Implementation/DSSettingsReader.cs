/*
 * Builds the settings catalogue from an XML resource embedded in the assembly. Each call to
 * readSubGroups loads that stream into a fresh SettingsDS, walks its SubGroups rows, and for each
 * one reads the Settings rows linked by the integer id column. Each setting row becomes a Range, a
 * Discrete or a plain Setting, and is wrapped when it carries per-personality defaults. It then
 * gets the HardwareRequirements rows whose guid matches its own, and sub-groups get theirs the
 * same way. The single resource stream is opened once in the constructor and shared by every call.
 */
namespace SOLRATRA.PM.Domain.Implementation
{
	using System;
    using System.Collections.Generic;
	using System.Data;
    using System.Reflection;
    using SOLRATRA.PM.Domain.Interfaces;

    public class DSSettingsReader : ISettingsReader {
        
        /// <summary>
        /// Opened once per reader; readSubGroups rewinds it before each read.
        /// </summary>
        private readonly System.IO.Stream fileStream;

        public DSSettingsReader() {
            // The resource is looked up in the assembly that holds this class;
            // GetManifestResourceStream returns null when no resource has that name.
            Assembly assembly = Assembly.GetExecutingAssembly();
            this.fileStream = assembly.GetManifestResourceStream("SOLRATRA.PM.Domain.settings.xml");
        }

        /// <summary>
        /// The one stream is rewound before ReadXml reads it to its end, so each call reads it all.
        /// </summary>
        public IList<ISubGroup> readSubGroups() {
            // A new DataSet per call means sub-groups returned by separate calls share no rows.
            SettingsDS ds = new SettingsDS();
            fileStream.Position = 0;
            ds.ReadXml(fileStream);

            IList<ISubGroup> subGroups = new List<ISubGroup>();
            foreach (SettingsDS.SubGroupsRow subGroup in ds.SubGroups.Rows) {
                subGroups.Add(readSubGroup(subGroup, ds));
            }

            return subGroups;
        }

        private ISubGroup readSubGroup(SettingsDS.SubGroupsRow subGroupRow, SettingsDS ds) {
            // A missing name or description becomes an empty string, never null; hardware
            // requirements are matched on the sub-group's guid, not on its integer id.
            return new SubGroup {
                Id = subGroupRow.guid,
				Name = subGroupRow.IsnameNull() ? string.Empty : subGroupRow.name,
				Description = subGroupRow.IsdescriptionNull() ? string.Empty: subGroupRow.description,
                Settings = readSettings(subGroupRow, ds),
                HardwareRequirements = readHardwareRequirements(subGroupRow.guid,ds)
                
            };
        }

        private List<ISetting> readSettings(SettingsDS.SubGroupsRow subGroupRow, SettingsDS ds) {
            List<ISetting> settings = new List<ISetting>();
            // Settings link to their sub-group through the integer id column, so only rows whose
            // subGroup value equals this row's id are picked; none gives an empty list.
            foreach (SettingsDS.SettingsRow settingRow in ds.Settings.Select("subGroup = " + subGroupRow.id)){
                settings.Add(readSetting(settingRow, ds));
            }
            return settings;
        }

        private ISetting readSetting (SettingsDS.SettingsRow settingRow, SettingsDS ds) {

            // The order of the tests matters: a row with both a RangeSpec row and DiscreteValues
            // rows becomes a Range, and one with neither becomes a plain Setting.
            ISetting setting = hasRangeSpec(settingRow, ds) ? readRangeSetting(settingRow, ds) :
                             hasDiscreteValues(settingRow, ds) ? readDiscreteSetting(settingRow, ds) :
                             readSetting(settingRow);

            // The wrapper takes the built setting as its core, so the type chosen above is kept
            // inside it.
            if (hasDefaultsPerPersonality(settingRow)) {
                setting = readDefaultsPerPersonality(settingRow, setting);
            }

            // Assigned after the optional wrapping so the requirements end up on the object that
            // is returned.
            setting.HardwareRequirements=readHardwareRequirements(settingRow.guid, ds);

            return setting;
        }

        private List<IHardwareRequirement> readHardwareRequirements(Guid guid, SettingsDS ds)
        {
            List<IHardwareRequirement> hardwareRequirements = new List<IHardwareRequirement>();
            // HardwareRequirements rows are keyed by guid text, so the same table serves both
            // sub-groups and settings; a guid with no rows yields an empty list.
            foreach (SettingsDS.HardwareRequirementsRow hardwareRequirementRow in ds.HardwareRequirements.Select("guid = '" + guid + "'"))
            {
                hardwareRequirements.Add(readHardwareRequirement(hardwareRequirementRow, ds));
            }
            return hardwareRequirements;
        }

        private IHardwareRequirement readHardwareRequirement(SettingsDS.HardwareRequirementsRow hardwareRequirementRow, SettingsDS ds)
        {
            return new HardwareRequirement
            {
                Guid = hardwareRequirementRow.guid,
                WmiQuery = hardwareRequirementRow.wmiQuery
            };
        }

        private ISetting readDefaultsPerPersonality(SettingsDS.SettingsRow setting, ISetting core) {
            return new SettingWithDefaultsPerPersonality(core) {
                DefaultBalancedACIndex = setting.IsdefaultBalancedACIndexNull() ? Settings.undefinedIndex : setting.defaultBalancedACIndex,
                DefaultBalancedDCIndex = setting.IsdefaultBalancedDCIndexNull() ? Settings.undefinedIndex : setting.defaultBalancedDCIndex,
                DefaultPerformanceACIndex = setting.IsdefaultPerformanceACIndexNull() ? Settings.undefinedIndex : setting.defaultPerformanceACIndex,
                DefaultPerformanceDCIndex = setting.IsdefaultPerformanceDCIndexNull() ? Settings.undefinedIndex : setting.defaultPerformanceDCIndex,
                DefaultPowerSaverACIndex = setting.IsdefaultPowerSaverACIndexNull() ? Settings.undefinedIndex : setting.defaultPowerSaverACIndex,
                DefaultPowerSaverDCIndex = setting.IsdefaultPowerSaverDCIndexNull() ? Settings.undefinedIndex : setting.defaultPowerSaverDCIndex
            };
        }

        private bool hasDefaultsPerPersonality(SettingsDS.SettingsRow setting) {
            // True as soon as any one of the six columns is non-null; only a row with all six null
            // skips the wrapper.
            return !(setting.IsdefaultBalancedACIndexNull() &&
                     setting.IsdefaultBalancedDCIndexNull() &&
                     setting.IsdefaultPerformanceACIndexNull() &&
                     setting.IsdefaultPerformanceDCIndexNull() &&
                     setting.IsdefaultPowerSaverACIndexNull() &&
                     setting.IsdefaultPowerSaverDCIndexNull());
        }

        private bool hasRangeSpec(SettingsDS.SettingsRow setting, SettingsDS ds) {
            // RangeSpec is found by its setting key, so each setting has at most one range spec.
            return ds.RangeSpec.FindBysetting(setting.id) != null;
        }

        private bool hasDiscreteValues(SettingsDS.SettingsRow setting, SettingsDS ds) {
            // Runs the same Select that readDiscreteSetting repeats when this returns true.
            return ds.DiscreteValues.Select("setting = " + setting.id).Length > 0;
        }

        private void readSetting(Setting setting, SettingsDS.SettingsRow settingRow) {
            setting.Id = settingRow.guid;
            setting.Name = settingRow.IsnameNull() ? string.Empty : settingRow.name;
            setting.Description = settingRow.IsdescriptionNull() ? string.Empty : settingRow.description;
            // A null visible column counts as visible; only an explicit false hides the setting.
            setting.Visible = settingRow.IsvisibleNull() || settingRow.visible;
            // Missing AC or DC defaults become Settings.undefinedIndex rather than zero.
            setting.DefaultACIndex = settingRow.IsdefaultACIndexNull() ? Settings.undefinedIndex : settingRow.defaultACIndex;
            setting.DefaultDCIndex = settingRow.IsdefaultDCIndexNull() ? Settings.undefinedIndex : settingRow.defaultDCIndex;
        }

        private ISetting readRangeSetting(SettingsDS.SettingsRow settingRow, SettingsDS ds) {
            Range range = new Range();
            // Fills the fields shared by all settings first; the range-specific fields follow.
            readSetting(range, settingRow);
            
            SettingsDS.RangeSpecRow rangeSpec = ds.RangeSpec.FindBysetting(settingRow.id);
            range.Units = rangeSpec.IsunitsNull()? string.Empty : rangeSpec.units;
            // Each missing bound or step falls back to its own Settings.undefined constant, so a
            // spec may give only some of them.
            range.Min = rangeSpec.IsminNull() ? Settings.undefinedMin : rangeSpec.min;
            range.Max = rangeSpec.IsmaxNull() ? Settings.undefinedMax : rangeSpec.max;
            range.Inc = rangeSpec.IsincNull() ? Settings.undefinedInc : rangeSpec.inc;

            return range;
        }

        private ISetting readDiscreteSetting(SettingsDS.SettingsRow settingRow, SettingsDS ds) {
            Discrete discrete = new Discrete();
            readSetting(discrete, settingRow);

            // Indices follow the order Select returns the rows, starting at 0: three value rows
            // for a setting become possible values 0, 1 and 2.
            int i = 0;
            DataRow[] rawPossibleValues = ds.DiscreteValues.Select("setting = " + settingRow.id);
            foreach (SettingsDS.DiscreteValuesRow rawPossibleValue in rawPossibleValues) {
                discrete.PossibleValues.Add(new PossibleValue(i++, rawPossibleValue.value));
            }

            return discrete;
        }

        /// <summary>
        /// Fallback for a row with neither a range spec nor discrete values.
        /// </summary>
        private ISetting readSetting(SettingsDS.SettingsRow settingRow) {
            Setting setting = new Setting();
            readSetting(setting, settingRow);
            return setting;
        }
    }
}

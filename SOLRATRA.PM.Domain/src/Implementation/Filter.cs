/*
 * Answers two questions about settings: whether a value index is allowed for a setting, and
 * whether a setting is shown. Each answer rests on a table built lazily on first use, from fixed
 * lists in Settings and from whether hibernation is allowed. Once built, a table is never rebuilt,
 * so this instance does not see a later change in hibernation support.
 */
namespace SOLRATRA.PM.Domain.Implementation
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using SOLRATRA.PM.Domain.Interfaces;

	public class Filter : IFilter
	{
		private IDictionary<Guid, IList<int>> wrongPossibleValues;

		#region Possible wrong possible values

		private IDictionary<Guid, IList<int>> WrongPossibleValues
		{
			get
			{
				// Reading this property triggers the build, so isValidPossibleValue does the setup
				// on its first call.
				return this.wrongPossibleValues == null ? this.InitPossibleValues : this.wrongPossibleValues;
			}
		}
		private IDictionary<Guid, IList<int>> InitPossibleValues
		{
			get
			{
				// The field is set before the filters run, so the nested calls through
				// WrongPossibleValues see a non-null table and do not start a second build.
				this.wrongPossibleValues = new Dictionary<Guid, IList<int>>();
				this.filterShutdownPossibleValues();
				this.filterHibernatePossibleValues();
				return this.wrongPossibleValues;
			}
		}
		private void addWrongValue(Guid setting, int value)
		{
			this.addEntryForSetting(setting);
			this.wrongPossibleValues[setting].Add(value);
		}
		private void addEntryForSetting(Guid setting)
		{
			if (!this.existPossibleWrongValuesFor(setting))
			{
				this.wrongPossibleValues.Add(setting, new List<int>());
			}
		}
		private bool existPossibleWrongValuesFor(Guid setting)
		{
			return this.WrongPossibleValues.ContainsKey(setting);
		}
		private void filterShutdownPossibleValues()
		{
			// Index 3 of Settings.SleepButton is always marked wrong, whatever else the machine
			// allows.
			this.addWrongValue(Settings.SleepButton, 3);
		}
		private void filterHibernatePossibleValues()
		{
			// With hibernation allowed, no hibernate values are marked.
			if (SysInfoAPI.IsHibernateAllowed)
			{
				return;
			}
			foreach (KeyValuePair<Guid, int> hibernatePossibleValue in Settings.HibernatePossibleValues)
			{
				this.addWrongValue(hibernatePossibleValue.Key, hibernatePossibleValue.Value);
			}
		}
		public bool isValidPossibleValue(Guid setting, int value)
		{
			// A setting with no entry has no wrong values, so every index is valid for it.
			if (!this.existPossibleWrongValuesFor(setting)) { return true; }
			return !this.WrongPossibleValues[setting].Contains(value);
		}
		#endregion

		#region Hidden settings

		private IDictionary hiddenSettings;
		
		private IDictionary HiddenSettings
		{
			get
			{
				return this.hiddenSettings == null ? this.InitHiddenSettings : this.hiddenSettings;
			}
		}
		private IDictionary InitHiddenSettings
		{
			get
			{
				this.hiddenSettings = new Hashtable();
				this.filterHiddenSettings();
				this.filterHibernateDependentSettings();

                return this.hiddenSettings;
			}
		}
		private void filterHibernateDependentSettings()
		{
			if (SysInfoAPI.IsHibernateAllowed)
			{
				return;
			}
			foreach (Guid hibernateDependentSetting in Settings.HibernateDependent)
			{
				// Hashtable.Add throws when a key is already present, so a Guid listed in both
				// Settings.Hidden and Settings.HibernateDependent would stop the build.
				this.hiddenSettings.Add(hibernateDependentSetting, true);
			}
		}
		private void filterHiddenSettings()
		{
			foreach (Guid hiddenSetting in Settings.Hidden)
			{
				this.hiddenSettings.Add(hiddenSetting, true);
			}
		}
		public bool isVisible(Guid id)
		{
			// Hidden means listed in Settings.Hidden, or in Settings.HibernateDependent when
			// hibernation is not allowed.
			return !this.HiddenSettings.Contains(id);
		}
		#endregion
	}
}

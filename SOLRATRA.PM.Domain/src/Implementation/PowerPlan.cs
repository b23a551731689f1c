/*
 * Holds one power plan's AC and DC value indices in two caches keyed by setting Guid, and pushes
 * them to the system through IPowerProf. updateACValue and updateDCValue change only the cache and
 * mark the key dirty. update writes the dirty keys, cancel reloads them from the system, and
 * restore resets the whole plan to its defaults and rereads it. The API, Reader and Scheme setters
 * must be set before these calls, and a key must already be cached before it is updated.
 * Password-on-wake writes go through the COM object when one is given.
 */
using System;
using System.Collections.Generic;

using SOLRATRA.PM.Domain.Interfaces;

namespace SOLRATRA.PM.Domain.Implementation
{
	public class PowerPlan : IPowerPlan
	{
		private IPowerProf api;
		private IPowerScheme powerScheme;
		private IPowerPlanReader reader;

		public PowerPlan()
		{
			this.acValues = new Dictionary<Guid, int>();
			this.dcValues = new Dictionary<Guid, int>();

            this.dirtyACValues = new List<Guid>();
            this.dirtyDCValues = new List<Guid>();
		}

		#region Dependencies

		public IPowerProf API
		{ set { this.api = value; } }

		public IPowerPlanReader Reader
		{ set { this.reader = value; } }

		public IPowerScheme Scheme
		{ set { this.powerScheme = value; } }
		#endregion

		#region ACValues

		private readonly Dictionary<Guid, int> acValues;

		public Dictionary<Guid, int> ACValues
		{
			get { return this.acValues; }
		}
		#endregion

		#region DCValues

		private readonly Dictionary<Guid, int> dcValues;

		public Dictionary<Guid, int> DCValues
		{
			get { return this.dcValues; }
		}
		#endregion

        #region Personalities
        private Personality personality;

		public Personality Personality
		{
			get { return this.personality; }
			set { this.personality = value; }
		}
		#endregion Personalities

		#region Disposable
		
		public bool Disposable
		{
			// A plan can be removed only when it is neither the personality's default nor the
			// active plan.
			get { return !this.Default && !this.Active; }
		}
		#endregion Disposable

		#region Default
		
		public bool Default
		{
            // Needs Personality set; the plan counts as default when its Id equals the
            // personality's Id.
            get { return this.id == this.personality.Id; }
		}
		#endregion Default

		#region Active
		
		private bool active;
		
		public bool Active
		{
			get { return this.active; }
			set { this.active = value; }
		}
		#endregion Active

		#region Description
		
		private string description;
		
		public string Description
		{
			get { return this.description; }
			set { this.description = value; }
		}
		#endregion Description

		#region Id
		
		private Guid id;
		
		public Guid Id
		{
			get { return this.id; }
			set { this.id = value; }
		}
		#endregion Id

		#region Name
		
		private string name;
		
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}
		#endregion Name

		#region Overridable methods
		
		public override bool Equals(Object obj)
		{
			// Equality is by Id alone against any IPowerPlan, so two instances for the same scheme
			// compare equal and hash alike.
			if (obj == null) { return false; }
			if (obj is IPowerPlan)
			{
				return ((IPowerPlan) obj).Id.Equals(this.Id);
			}
			return false;
		}
		
		public override int GetHashCode()
		{
			return this.Id.GetHashCode();
		}
		#endregion Overridable methods

		#region Com
		private SOLRATRA.PM.Domain.COM.IPowerProf com;
		public SOLRATRA.PM.Domain.COM.IPowerProf Com
		{ set { this.com = value; } }

		private bool shouldUseComFor(Guid setting)
		{
			// Only the password-on-wake setting, and only when a COM object has been given,
			// bypasses the plain API write.
			return setting.Equals(Settings.PasswordOnWake) && this.com != null;
		}
		#endregion

		public void setACValue(Guid key, int value)
		{
			// The sub-group Id is looked up because the API addresses a value by plan, sub-group
			// and setting.
			ISetting setting = this.powerScheme.findSetting(key);
			this.setACValue(key, setting.SubGroup.Id, value);
			// The value is read back after writing and cached only if the system kept it; if the
			// write was refused or altered, the cache keeps its old value.
			if (this.api.PowerReadACValueIndex(this.id, setting.SubGroup.Id, key) == value)
			{ this.acValues[key] = value; }
		}

		private void setACValue(Guid setting, Guid subGroup, int value)
		{
			if (this.shouldUseComFor(setting))
			{
				// Convert.ToBoolean turns 0 into false and any other index into true.
				this.com.setACPasswordOnWake(this.id, Convert.ToBoolean(value));
				return;
			}
			this.api.PowerWriteACValueIndex(this.id, subGroup, setting, value);
		}

		public void setDCValue(Guid key, int value)
		{
			ISetting setting = this.powerScheme.findSetting(key);
			this.setDCValue(key, setting.SubGroup.Id, value);
			// Same read-back check as for AC values.
			if (this.api.PowerReadDCValueIndex(this.id, setting.SubGroup.Id, key) == value)
			{ this.dcValues[key] = value; }
		}

		private void setDCValue(Guid setting, Guid subGroup, int value)
		{
			if (this.shouldUseComFor(setting))
			{
				this.com.setDCPasswordOnWake(this.id, Convert.ToBoolean(value));
				return;
			}
			this.api.PowerWriteDCValueIndex(this.id, subGroup, setting, value);
		}

        private List<Guid> dirtyACValues;
        private List<Guid> dirtyDCValues;

        public bool IsDirty
        {
            get
            {
                // Dirty while any AC or DC key is waiting for update.
                return (this.dirtyACValues.Count + this.dirtyDCValues.Count) > 0;
            }
        }

		public bool updateACValue(Guid key, int value)
		{
			// The indexer throws KeyNotFoundException for an uncached key. An unchanged value
			// returns false and marks nothing. A key is listed once however often it changes:
			// setting 2 and then 3 lists it once, and update writes only 3.
			if (this.acValues[key] == value) { return false; }
			this.acValues[key] = value;
			if (!this.dirtyACValues.Contains(key)) { this.dirtyACValues.Add(key); }
            return true;
		}

		public bool updateDCValue(Guid key, int value)
		{
			if (this.dcValues[key] == value) { return false; }
			this.dcValues[key] = value;
            if (!this.dirtyDCValues.Contains(key)) { this.dirtyDCValues.Add(key); }
            return true;
		}

		#region IPowerPlan Members


		public void update()
		{
			// Keys are written in the order they were first marked; the list is cleared only after
			// the loop, so a throw partway leaves every key still marked.
			foreach (Guid setting in this.dirtyACValues)
			{
				this.setACValue(setting, this.acValues[setting]);
			}
            this.dirtyACValues.Clear();
			foreach (Guid setting in this.dirtyDCValues)
			{
				this.setDCValue(setting, this.dcValues[setting]);
			}
            this.dirtyDCValues.Clear();
		}

		/// <summary>
		/// Reloads the system value into the cache and the setting objects for each marked key.
		/// </summary>
		public void cancel()
		{
            // Each dirty key is reread from the system into both the cache and the scheme's
            // setting object, dropping the pending value.
            foreach (Guid setting in this.dirtyACValues)
            {
                this.restoreACValue(this.powerScheme.findSetting(setting));
            }
            this.dirtyACValues.Clear();
			foreach (Guid setting in this.dirtyDCValues)
			{
				this.restoreDCValue(this.powerScheme.findSetting(setting));
			}
            this.dirtyDCValues.Clear();
		}
		#endregion

		public void restore()
		{
			// Resets the plan in the system, rereads every value into this object, and copies them
			// into the scheme's settings; only then are the pending marks dropped.
			this.api.PowerRestoreIndividualDefaultPowerScheme(this.id);
			this.reader.read(this);
			this.powerScheme.setCurrentValuesFrom(this);
            this.dirtyACValues.Clear();
            this.dirtyDCValues.Clear();
		}

		public void restoreSetting(ISetting setting)
		{
            // Only the sides that the setting reports as invalid are reread.
            if (!setting.isACValid) this.restoreACValue(setting);
			if (!setting.isDCValid) this.restoreDCValue(setting);
		}

		public void restoreACValue(ISetting setting) {
            // One read updates both the setting's current index and the cache, and leaves the
            // dirty lists untouched.
            setting.CurrentACIndex = this.acValues[setting.Id] = this.api.PowerReadACValueIndex(this.id, setting.SubGroup.Id, setting.Id);
        }
		public void restoreDCValue(ISetting setting) {
            setting.CurrentDCIndex = this.dcValues[setting.Id] = this.api.PowerReadDCValueIndex(this.id, setting.SubGroup.Id, setting.Id);
        }

		public void copyTo(IPowerPlan plan)
		{
			// Goes through updateACValue on the target, so only keys whose value differs become
			// dirty there; the target must already cache every key.
			foreach (var entry in this.acValues)
			{ plan.updateACValue(entry.Key, entry.Value); }
			foreach (var entry in this.dcValues)
			{ plan.updateDCValue(entry.Key, entry.Value); }
		}
		public void copyDirtyTo(IPowerPlan plan)
		{
			// Copies only pending edits, each with its cached value.
			foreach (Guid key in this.dirtyACValues)
			{ plan.updateACValue(key, this.acValues[key]); }
			foreach (Guid key in this.dirtyDCValues)
			{ plan.updateDCValue(key, this.dcValues[key]); }
		}
    }
}

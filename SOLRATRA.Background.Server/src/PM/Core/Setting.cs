using System;
using System.Collections.Generic;

namespace SOLRATRA.PM.Core
{
	public sealed class DiscreteSetting : Setting
	{

		public IList<DiscreteSettingPossibleValue> PossibleValues { get; set; }

		public DiscreteSetting()
		{

		}
	}

	public sealed class DiscreteSettingPossibleValue
	{
		public string Name { get; set; }
		public int Index { get; set; }
		#region Constructors

		public DiscreteSettingPossibleValue(string name, int index)
		{
			Name = name;
			Index = index;
		}

		#endregion
	}

	/// <summary>
	/// Associates a name and an id with a power plan type.
	/// </summary>
	public sealed class Personality
	{
		#region Properties

		/// <summary>
		/// Gets or sets the ID of the personality.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the name of the personality.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the power plan type.
		/// </summary>
		public PowerPlanType Type { get; set; }

		#endregion

		#region Constructors

		public Personality()
		{
		}

		#endregion
	}

	/// <summary>
	/// One named step of a range setting; Index is the value stored in the AC or DC index.
	/// </summary>
	public sealed class RangeSettingPossibleValue
	{
		public string Name { get; set; }
		public int Index { get; set; }
	}

	public sealed class RangeSetting : Setting
	{

		#region Min/Max/Inc

		public string Units { get; set; }

		public int Min { get; set; }

		/// <summary>
		/// Unsigned, unlike Min and Inc, so comparing or subtracting it against Min mixes signed
		/// and unsigned values.
		/// </summary>
		public uint Max { get; set; }

		public int Inc { get; set; }

		public IList<RangeSettingPossibleValue> PossibleValues { get; set; }

		#endregion

		#region Constructors

		public RangeSetting()
		{

		}

		#endregion

	}

	/// <summary>
	/// A power setting with separate current values for AC and DC power; a change to either one
	/// raises ValueUpdatedEvent.
	/// </summary>
	public class Setting
	{
		#region Fields

		private int _currentACIndex;
		private int _currentDCIndex;

		#endregion

		#region Events 

		public event ValueUpdatedEventHandler ValueUpdatedEvent;

		#endregion


		#region Properties

		public Guid Id { get; set; }

		public bool IsDiscrete { get; set; }


		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the description of the setting.
		/// </summary>
		public string Description { get; set; }

		public int DefaultACIndex { get; set; }

		public int DefaultDCIndex { get; set; }


		/// <summary>
		/// Gets or sets the current value.
		/// </summary>
		public int CurrentACIndex
		{
			get
			{
				return this._currentACIndex;
			}
			set
			{
				var oldValue = this._currentACIndex;

				// The event fires only on a real change, so assigning the same index again
				// notifies nobody.
				if (oldValue != value)
				{
					this._currentACIndex = value;

					this.ValueUpdatedEvent?.Invoke();
				}
			}
		}

		public int CurrentDCIndex
		{
			get
			{
				return this._currentDCIndex;
			}
			set
			{
				var oldValue = this._currentDCIndex;

				if (oldValue != value)
				{
					this._currentDCIndex = value;

					this.ValueUpdatedEvent?.Invoke();
				}
			}
		}




		/// <summary>
		/// Gets or sets the availability of the setting.
		/// </summary>
		public bool Visible { get; set; }

		public bool Enabled { get; set; }

		/// <summary>
		/// A setting counts as valid only when it is both visible and enabled.
		/// </summary>
		public bool IsValid { get => Visible && Enabled; }

		#endregion
	}

	public sealed class PowerPlan
	{
		#region Properties

		public Guid Id { get; set; }

		/// <summary>
		/// Gets the display name.
		/// </summary>
		public string Name { get; set; }

		public string Description { get; set; }

		public bool IsDefault { get; set; }

		/// <summary>
		/// Gets or sets whether the power plan is active.
		/// </summary>
		public bool IsActive { get; set; }

		/// <summary>
		/// Contains the values for AC branch of quick settings of this power plan. 
		/// </summary>
		public Dictionary<Guid, int> ACValues { get; set; }

		/// <summary>
		/// Contains the values for DC branch of quick settings of this power plan. 
		/// </summary>
		public Dictionary<Guid, int> DCValues { get; set; }

		/// <summary>
		///  Contains the quick settings of this power plan.
		/// </summary>
		public IList<Setting> QuickSettings { get; set; }

		public Personality Personality { get; set; }
		#endregion
	}
}

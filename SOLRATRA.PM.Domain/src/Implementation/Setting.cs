/*
 * Models a power setting as a mutable record whose validity depends on its kind. The base class
 * accepts any AC or DC index, Range checks the index against Min and Max, and Discrete requires it
 * to match one of its possible values. The is and as properties let callers branch on the kind
 * through ISetting without casting.
 */
using System;
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Implementation
{
    using Interfaces;

    /// <summary>
    /// A setting with no value constraints; Range and Discrete add theirs.
    /// </summary>
    public class Setting : ISetting
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public ISubGroup SubGroup { get; set; }
        /// <summary>
        /// Starts as an empty list, so requirements can be added without a null check.
        /// </summary>
        public List<IHardwareRequirement> HardwareRequirements { get; set; } = new List<IHardwareRequirement>();

        /// <summary>
        /// Both flags default to true.
        /// </summary>
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;

        public int DefaultACIndex { get; set; }
        public int DefaultDCIndex { get; set; }
        public int CurrentACIndex { get; set; }
        public int CurrentDCIndex { get; set; }

        public bool isDiscrete => this is IDiscrete;
        public IDiscrete asDiscrete => this as IDiscrete;
        public bool isRange => this is IRange;
        public IRange asRange => this as IRange;

        public bool isUacControlled => Id == Settings.PasswordOnWake;

        public bool isValid => isACValid && isDCValid;
        public bool isACValid => isValidIndex(CurrentACIndex);
        public bool isDCValid => isValidIndex(CurrentDCIndex);
        /// <summary>
        /// The base class allows every index, so a plain Setting is always valid.
        /// </summary>
        protected virtual bool isValidIndex(int index) => true;
    }

    /// <summary>
    /// Any value from Min to Max, in Units.
    /// </summary>
    public class Range : Setting, IRange
    {
        public string Units { get; set; }
        public int Min { get; set; }
        public uint Max { get; set; }
        public int Inc { get; set; }

        /// <summary>
        /// Min is int and Max is uint, so both sides compare as long. With Min 0, index -1 fails
        /// the first test, and with Max left at Settings.undefinedMax any index from Min up passes.
        /// </summary>
        protected override bool isValidIndex(int index) => index >= Min && index <= Max;
    }

    /// <summary>
    /// One of the listed possible values.
    /// </summary>
    public class Discrete : Setting, IDiscrete
    {
        public IList<PossibleValue> PossibleValues { get; } = new List<PossibleValue>();

        /// <summary>
        /// A linear scan on Index. With no possible values, every index, including
        /// Settings.undefinedIndex, is invalid.
        /// </summary>
        protected override bool isValidIndex(int index)
        {
            foreach (var value in PossibleValues)
                if (value.Index == index)
                    return true;
            return false;
        }
    }
}

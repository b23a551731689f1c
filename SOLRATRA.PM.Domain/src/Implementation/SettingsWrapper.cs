/*
 * Forwards each ISetting member to a wrapped core setting, so subclasses can add data while the
 * core stays the stored setting.
 */
using System;
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Implementation
{
    using Interfaces;

    public class SettingsWrapper : ISetting, IWrap<ISetting>
    {
        private readonly ISetting core;
        public ISetting Core => core;

        public SettingsWrapper(ISetting core)
        {
            this.core = core;
        }

        /// <summary>
        /// Forwarding SubGroup means SubGroup.Settings, when given a wrapper, also sets the core's
        /// parent.
        /// </summary>
        public ISubGroup SubGroup { get => core.SubGroup; set => core.SubGroup = value; }
        /// <summary>
        /// This property is not forwarded. It is the wrapper's own value and starts null.
        /// </summary>
        public List<IHardwareRequirement> HardwareRequirements { get; set; }

        public Guid Id { get => core.Id; set => core.Id = value; }
        /// <summary>
        /// Visible and the default indexes are read-only here, even though the core may allow
        /// writing them.
        /// </summary>
        public bool Visible => core.Visible;
        public bool Enabled { get => core.Enabled; set => core.Enabled = value; }
        public string Name { get => core.Name; set => core.Name = value; }
        public string Description { get => core.Description; set => core.Description = value; }

        public int DefaultDCIndex { get => core.DefaultDCIndex; }
        public int DefaultACIndex { get => core.DefaultACIndex; }
        public int CurrentDCIndex { get => core.CurrentDCIndex; set => core.CurrentDCIndex = value; }
        public int CurrentACIndex { get => core.CurrentACIndex; set => core.CurrentACIndex = value; }
        
        public bool isDiscrete => core.isDiscrete;
        public IDiscrete asDiscrete => core.asDiscrete;
        public bool isRange => core.isRange;
        public IRange asRange => core.asRange;

        public bool isUacControlled => core.isUacControlled;

        public bool isValid => core.isValid;
        public bool isACValid => core.isACValid;
        public bool isDCValid => core.isDCValid;
    }
}

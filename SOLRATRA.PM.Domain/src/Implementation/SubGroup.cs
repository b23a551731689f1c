/*
 * Groups settings under one power subgroup and makes itself the parent of every setting assigned
 * to it.
 */
using System;
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Implementation
{
    using Interfaces;

    public class SubGroup : ISubGroup
    {
        private List<ISetting> settings;
        public List<ISetting> Settings
        {
            get => settings;
            // Assigning null stores null first and then throws in the foreach.
            set
            {
                settings = value;
                foreach (ISetting setting in settings)
                    setting.SubGroup = this;
            }
        }
        public List<IHardwareRequirement> HardwareRequirements { get; internal set; }

        public SubGroup()
        {
            // Both lists start empty, so the getters return non-null values until null is
            // assigned.
            settings = new List<ISetting>();
            HardwareRequirements = new List<IHardwareRequirement>();
        }

        public string Description { get; set; }
        public string Name { get; set; }
        public Guid Id { get; set; }
    }
}

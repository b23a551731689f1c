/*
 * Holds one power scheme as a list of subgroups with their settings, loaded once from an
 * ISettingsReader and then searched and updated in place. Reader must be set before SubGroups, the
 * find methods or any of the setters are used, because they all go through the lazily filled list.
 * setCurrentValuesFrom copies a plan's AC and DC indexes onto every setting, and the two bool
 * setters change the Enabled flag of one setting or of all of them.
 */
using System;
using System.Collections.Generic;
using SOLRATRA.PM.Domain.Interfaces;

namespace SOLRATRA.PM.Domain.Implementation
{
    public class PowerScheme : IPowerScheme
    {
        private IList<ISubGroup> subGroups;

        public IList<ISubGroup> SubGroups
        {
            get
            {
                // The list is read on first access and cached, so later accesses return the same
                // list without asking the reader again.
                if (subGroups == null)
                    subGroups = reader.readSubGroups();
                return subGroups;
            }
        }

        private ISettingsReader reader;
        public ISettingsReader Reader { set { this.reader = value; } }

        public ISubGroup findGroup(Guid group)
        {
            foreach (var subGroup in SubGroups)
            {
                if (subGroup.Id.Equals(group))
                    return subGroup;
            }
            return null;
        }

        public ISetting findSetting(Guid setting)
        {
            // A linear search through every subgroup in order that returns the first setting with
            // an equal Id, or null when none matches.
            foreach (var group in SubGroups)
            {
                foreach (var candidate in group.Settings)
                {
                    if (candidate.Id.Equals(setting))
                        return candidate;
                }
            }
            return null;
        }

        public bool AdminSettingsEnabled
        {
            set
            {
                // Only the PasswordOnWake setting is changed; if no subgroup holds it, findSetting
                // returns null and this assignment throws NullReferenceException.
                findSetting(Settings.PasswordOnWake).Enabled = value;
            }
        }

        public bool StealthModeEnabled
        {
            set
            {
                foreach (var group in SubGroups)
                {
                    foreach (var setting in group.Settings)
                    {
                        // Turning stealth on disables every setting, and turning it off enables
                        // all of them.
                        setting.Enabled = !value;
                    }
                }
            }
        }

        private IPowerPlan dataContext;

        public void setCurrentValuesFrom(IPowerPlan plan)
        {
            this.dataContext = plan;
            bindDataContext();
        }

        private void bindDataContext()
        {
            if (dataContext == null)
                return;

            foreach (var group in SubGroups)
            {
                foreach (var setting in group.Settings)
                {
                    // Each setting's Id is looked up in both the plan's ACValues and DCValues
                    // collections.
                    setting.CurrentACIndex = dataContext.ACValues[setting.Id];
                    setting.CurrentDCIndex = dataContext.DCValues[setting.Id];
                }
            }
        }
    }
}

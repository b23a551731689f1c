/*
 * Replaces a macro token with a resources path inside setting text. It covers subgroup names and
 * descriptions, setting names and descriptions, discrete possible-value names and range units.
 * Each object is changed in place, and the same instance is returned.
 */
using System;

namespace SOLRATRA.PM.Domain.Implementation
{
    using Interfaces;

    public class SettingsLocalizer : ISettingsLocalizer
    {
        public string ResourcesPath { set { resourcesPath = value; } }
        public string ResourcesMacro { set { resourcesMacro = value; } }

        public ISubGroup parsed(ISubGroup subGroup)
        {
            subGroup.Name = parsed(subGroup.Name);
            subGroup.Description = parsed(subGroup.Description);

            return subGroup;
        }
        private string parsed(string s)
        {
            // String.Replace throws if s is null, or if resourcesMacro is null or empty. For
            // example, "%ResourcesPath%\\icons" becomes the AssemblyPath value followed by
            // "\\icons".
            return s.Replace(resourcesMacro, resourcesPath);
        }

        public ISetting parsed(ISetting setting)
        {
            setting.Name = parsed(setting.Name);
            setting.Description = parsed(setting.Description);

            // Any setting that is not discrete is handled as a range.
            if(setting.isDiscrete)
                parse(setting.asDiscrete);
            else
                parse(setting.asRange);

            return setting;
        }
        private void parse(IDiscrete setting)
        {
            foreach (var v in setting.PossibleValues)
                v.Name = parsed(v.Name);
        }
        private void parse(IRange setting)
        {
            setting.Units = parsed(setting.Units);
        }

        /// <summary>
        /// These are the defaults until the write-only properties replace them.
        /// </summary>
        string resourcesPath = SysInfoAPI.AssemblyPath;
        string resourcesMacro = "%ResourcesPath%";
    }
}

/*
 * Reads and writes the preferred power plan of each personality as values under a single key in
 * HKEY_LOCAL_MACHINE. The value name is the personality GUID and the data is the plan GUID stored
 * as text.
 */
namespace SOLRATRA.PM.Domain.Implementation
{
    using Interfaces;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;

    public class PreferredAPI : IPreferredAPI
    {
        /// <summary>
        /// Wow6432Node is inserted into the path when the process is 64-bit (pointer size 8) and
        /// left out when it is 32-bit.
        /// </summary>
        private readonly string root = string.Format("{0}{1}{2}", @"SOFTWARE\", (IntPtr.Size == 8 ? @"Wow6432Node\" : ""), @"Microsoft\Windows\CurrentVersion\Applets\SysTray\BattMeter\Flyout");
        public Dictionary<Guid, Guid> getAll()
        {
            var rv = new Dictionary<Guid, Guid>();
            using var key = Registry.LocalMachine.OpenSubKey(root);
            if (Personality.Personalities?.Values != null)
            {
                foreach (Guid personality in Personality.Personalities.Values)
                {
                    // Each stored value must hold text that parses as a GUID, which becomes that
                    // personality's preferred plan id; a personality with no value is left out.
                    var value = key.GetValue(personality.ToString());
                    if (value != null)
                        rv.Add(personality, new Guid(value.ToString()));
                }
            }

            return rv;
        }

        public void update(Guid personality, Guid preferredPlan)
        {
            using var key = Registry.LocalMachine.OpenSubKey(root, true);
            // Guid.ToString() gives the hyphenated lowercase form, so the names and data written
            // here match what getAll looks up and parses. The key is opened writable and the value
            // is stored as ExpandString.
            key.SetValue(personality.ToString(), preferredPlan.ToString(), RegistryValueKind.ExpandString);
        }
    }
}

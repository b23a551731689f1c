/*
 * Plain data holder pairing a guid with a WMI query string, filled by the settings reader from one
 * HardwareRequirements row.
 */
using SOLRATRA.PM.Domain.Interfaces;
using System;

namespace SOLRATRA.PM.Domain.Implementation
{
    public class HardwareRequirement : IHardwareRequirement
    {
        public Guid Guid
        {
            get;
            set;
        }

        public string WmiQuery
        {
            get;
            set;
        }
    }
}

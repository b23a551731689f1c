/*
 * Subgroup and setting tree, searchable by GUID, that loads current values from a plan and takes
 * write-only admin and stealth flags.
 */
using System;
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IPowerScheme {
    ISubGroup findGroup(Guid group);
    ISetting findSetting(Guid setting);

    IList<ISubGroup> SubGroups { get; }

    void setCurrentValuesFrom(IPowerPlan plan);

    bool AdminSettingsEnabled { set; }
    bool StealthModeEnabled { set; }
  }
}

/*
 * A power plan holding AC and DC value indexes keyed by setting GUID, plus a name, a personality
 * and state flags, and calls that update, restore and copy those values.
 */
using SOLRATRA.PM.Domain.COM;
using System;
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IPowerPlan {
    Guid Id { get; }
    Personality Personality { get; set; }
    Dictionary<Guid, int> ACValues { get; }
    Dictionary<Guid, int> DCValues { get; }

    string Name { get; set; }
    string Description { get; set; }

    bool Active { get; set; }
    bool Default { get; }
    bool Disposable { get; }
    bool IsDirty { get; }

    bool updateACValue(Guid key, int value);
    bool updateDCValue(Guid key, int value);

    void update();
    void cancel();
    void restore();
    void restoreSetting(ISetting setting);

    void copyTo(IPowerPlan plan);
    void copyDirtyTo(IPowerPlan plan);

    /// <summary>
    /// Write-only, and typed as the COM interface, not the same-named interface in this namespace.
    /// </summary>
    COM.IPowerProf Com { set; }
  }
}

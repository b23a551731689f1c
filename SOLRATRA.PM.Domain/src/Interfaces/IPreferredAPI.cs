/*
 * Maps each personality GUID to its preferred plan GUID and updates one entry at a time.
 */
using System;
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IPreferredAPI {

    Dictionary<Guid, Guid> getAll();
    void update(Guid personality, Guid preferredPlan);
  }
}

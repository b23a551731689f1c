/*
 * Holds power plans: lookup by id, the plan list and allPlans, creation from a personality and
 * name, removal and renaming.
 */
using System;
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IPowerPlanRepository {
    IPowerPlan byPowerPlanId(Guid id);

    List<IPowerPlan> Plans { get; }
    List<IPowerPlan> allPlans();

    IPowerPlan create(Guid personality, string name);
    void remove(IPowerPlan plan);
    void rename(Guid id, string name);
  }
}

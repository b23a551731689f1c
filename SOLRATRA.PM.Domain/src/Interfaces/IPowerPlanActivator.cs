/*
 * Activates a plan by object or GUID, exposes the active plan, and picks the active one from a
 * list.
 */
using System;
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IPowerPlanActivator {

    IPowerPlan ActivePlan { get; }

    void activate(IPowerPlan plan);
    void activate(Guid plan);

    void selectActiveFrom(List<IPowerPlan> plans);
  }
}

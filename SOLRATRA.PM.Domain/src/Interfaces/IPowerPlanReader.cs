/*
 * Reads a plan by scheme GUID, or refreshes an existing plan in place.
 */
using System;

namespace SOLRATRA.PM.Domain.Interfaces
{
  public interface IPowerPlanReader {
    IPowerPlan read(Guid scheme);
    void read(IPowerPlan plan);
  }
}

/*
 * Splits plans into preferred and additional lists, with add, addAll and remove to maintain them.
 */
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IPreferredRepository {

    List<IPowerPlan> PreferredPlans { get; }
    List<IPowerPlan> AdditionalPlans { get; }

    void addAll(List<IPowerPlan> plans);
    void add(IPowerPlan preferred);
    void remove(IPowerPlan deleted);
  }
}

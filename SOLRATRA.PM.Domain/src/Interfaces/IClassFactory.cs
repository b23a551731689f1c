using System;

namespace SOLRATRA.PM.Domain.Interfaces {
  /// <summary>
  /// An abstract factory interface to create instances of the Domain module
  /// </summary>
  public interface IClassFactory {
    /// <summary>
    /// Creates an instance of PowerPlan.
    ///</summary>
    IPowerPlan newPowerPlan(IPowerPlanReader reader, IPowerScheme powerScheme, Guid id);
  }
}

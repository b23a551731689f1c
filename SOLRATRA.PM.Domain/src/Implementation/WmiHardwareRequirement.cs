using SOLRATRA.PM.Domain.Interfaces;
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Implementation {
  public class WmiHardwareRequirement : IRequirementVerifier {

    private const string WmiRoot = @"root\cimv2";
    private readonly IWmiAPI api;

    public WmiHardwareRequirement() {
      api = new WmiAPI();
    }

    public bool IsRequirementMetFor(ISubGroup subGroup) => AreMet(subGroup.HardwareRequirements);
    public bool IsRequirementMetFor(ISetting setting) => AreMet(setting.HardwareRequirements);

    /// <summary>
    /// Returns false at the first query with no instances in root\cimv2; an empty list counts as
    /// met and returns true.
    /// </summary>
    public virtual bool AreMet(List<IHardwareRequirement> hardwareRequirements) {
      foreach (var hr in hardwareRequirements) {
        if (!api.HasInstances(hr.WmiQuery, WmiRoot))
          return false;
      }

      return true;
    }

  }
}

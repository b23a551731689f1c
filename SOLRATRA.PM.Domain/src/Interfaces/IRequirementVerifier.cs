/*
 * Tells whether the hardware requirements of a subgroup or a setting hold; WmiHardwareRequirement
 * implements it.
 */
namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IRequirementVerifier
  {
    bool IsRequirementMetFor(ISubGroup subGroup);
    bool IsRequirementMetFor(ISetting setting);
  }
}

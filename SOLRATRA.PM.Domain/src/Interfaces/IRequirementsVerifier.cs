/*
 * Returns the subgroups from a list that pass verification.
 */
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IRequirementsVerifier {
    IList<ISubGroup> GetVerified(IList<ISubGroup> subGroups);
  }
}

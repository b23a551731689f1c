/*
 * A setting whose value is chosen from a list of possible values.
 */
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IDiscrete : ISetting {
    IList<PossibleValue> PossibleValues { get; }
  }
}

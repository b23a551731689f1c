/*
 * Decides which possible values of a setting are allowed and which ids are visible.
 */
using System;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IFilter {
    bool isValidPossibleValue(Guid setting, int value);
    bool isVisible(Guid id);
  }
}

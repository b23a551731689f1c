/*
 * A GUID plus a WMI query; the requirement is met when the query returns instances.
 */
using System;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IHardwareRequirement
  {
    Guid Guid { get; set; }

    string WmiQuery { get; set; }
  }
}

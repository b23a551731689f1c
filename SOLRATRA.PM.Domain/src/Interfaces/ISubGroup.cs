/*
 * Declares a power subgroup: a fixed Id, editable texts, and its settings and hardware
 * requirements.
 */
using System;
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface ISubGroup {
    Guid Id { get; }
    string Name { get; set; }
    string Description { get; set; }
    List<ISetting> Settings { get; }
    List<IHardwareRequirement> HardwareRequirements { get; }
  }
}

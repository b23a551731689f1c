using System;
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Interfaces {
  /// <summary>
  /// One power setting with its default and current AC/DC value indexes.
  /// </summary>
  public interface ISetting {
    Guid Id { get; set; }
    string Name { get; set; }
    string Description { get; set; }
    ISubGroup SubGroup { get; set; }
    List<IHardwareRequirement> HardwareRequirements { get; set; }

    bool Visible { get; }
    bool Enabled { get; set; }

    int DefaultACIndex { get; }
    int DefaultDCIndex { get; }
    int CurrentACIndex { get; set; }
    int CurrentDCIndex { get; set; }

    bool isDiscrete { get; }
    IDiscrete asDiscrete { get; }
    bool isRange { get; }
    IRange asRange { get; }

    /// <summary>
    /// True for the setting that only an elevated process may write.
    /// </summary>
    bool isUacControlled { get; }

    /// <summary>
    /// Whether the current AC/DC indexes are values the setting allows.
    /// </summary>
    bool isValid { get; }
    bool isACValid { get; }
    bool isDCValid { get; }
  }
}

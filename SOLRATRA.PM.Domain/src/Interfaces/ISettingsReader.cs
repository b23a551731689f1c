using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface ISettingsReader {
    /// <summary>
    /// The subgroups with their settings, read from the reader's source.
    /// </summary>
    IList<ISubGroup> readSubGroups();
  }
}

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface ISettingsLocalizer {
    /// <summary>
    /// Returns the same object with its texts resolved.
    /// </summary>
    ISubGroup parsed(ISubGroup subGroup);
    ISetting parsed(ISetting setting);
  }
}

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface ISettingsPublisher {
    /// <summary>
    /// publish writes a new subgroup or setting into the system; revise writes only what differs
    /// from the current one.
    /// </summary>
    void publish(ISubGroup subGroup);
    void publish(ISetting setting);
    void revise(ISubGroup current, ISubGroup subGroup);
    void revise(ISetting current, ISetting setting);
  }
}

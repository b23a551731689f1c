namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IWmiAPI {
    /// <summary>
    /// True when the query finds at least one instance under the WMI root.
    /// </summary>
    bool HasInstances(string query, string wmiRoot);
  }

  public interface IWmiMonitorBrightness {
    void setBrightness(int level);
    void restoreBrightness();
  }
}

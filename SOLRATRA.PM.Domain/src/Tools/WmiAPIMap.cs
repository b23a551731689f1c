using System.Management;

namespace SOLRATRA.PM.Domain.Tools {
  public class WmiAPIMap : WmiAPI {
    private const string DefaultRoot = @"root\cimv2";

    public ManagementObjectCollection GetInstances(string query, string wmiRoot) =>
      new ManagementObjectSearcher(wmiRoot ?? DefaultRoot, query).Get();

    public bool HasInstances(string query, string wmiRoot) => GetInstances(query, wmiRoot).Count > 0;
  }
}

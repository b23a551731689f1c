using System.Management;

namespace SOLRATRA.PM.Domain.Tools {
  /// <summary>
  /// WMI queries; a null root means root\cimv2.
  /// </summary>
  public interface WmiAPI {
    ManagementObjectCollection GetInstances(string query, string wmiRoot);
    bool HasInstances(string query, string wmiRoot);
  }
}

/*
 * Looks up WMI objects by class name and wraps the monitor brightness methods object, while
 * general query calls are forwarded to a WmiAPIMap instance. A lookup runs a SELECT * query, takes
 * the first InstanceName and binds a ManagementObject to that path. It returns null when nothing
 * matches or any step throws.
 */
using SOLRATRA.PM.Domain.Interfaces;
using SOLRATRA.PM.Domain.Tools;
using System.Management;

namespace SOLRATRA.PM.Domain.Implementation {
  public class WmiAPI : IWmiAPI, Tools.WmiAPI {
    private readonly Tools.WmiAPI WmiApiMap = new WmiAPIMap();

    private static string select(string className) => "SELECT * FROM " + className;
    /// <summary>
    /// Escapes backslashes and single quotes for the quoted key value, so an instance name a\b'c
    /// becomes a\\b\'c inside the quotes.
    /// </summary>
    private static string pathFor(string className, string instanceName) => className + ".InstanceName='" + instanceName.Replace(@"\", @"\\").Replace("'", @"\'") + "'";

    /// <summary>
    /// Retrieves a reference for the first instance found of the class sending a behalf
    /// </summary>
    public ManagementObject getInstanceForClassName(string className, string wmiRoot) {
      var instanceName = firstInstanceNameOf(className, wmiRoot);

      if (instanceName.Length == 0)
        return null;

      try {
        return new ManagementObject(wmiRoot, pathFor(className, instanceName), null);
      }
      catch {
        return null;
      }
    }

    /// <summary>
    /// Returns the first instance's InstanceName, or an empty string when there are no instances or
    /// the query throws.
    /// </summary>
    private string firstInstanceNameOf(string className, string wmiRoot) {
      try {
        using var query = new ManagementObjectSearcher(wmiRoot, select(className));
        using var instances = query.Get();
        foreach (ManagementObject current in instances)
          return current["InstanceName"].ToString();
      }
      catch {
      }

      return string.Empty;
    }

    public IWmiMonitorBrightness getInstanceOfMonitorBrightness() {
      // The null check is needed because the WmiMonitorBrightness constructor throws on a null
      // object.
      var core = getInstanceForClassName("WmiMonitorBrightnessMethods", @"root\WMI");

      if (core == null)
        return null;

      return new WmiMonitorBrightness(core);
    }

    public ManagementObjectCollection GetInstances(string query) => GetInstances(query, null);

    public ManagementObjectCollection GetInstances(string query, string wmiRoot) => WmiApiMap.GetInstances(query, wmiRoot);

    public bool HasInstances(string query, string wmiRoot) => WmiApiMap.HasInstances(query, wmiRoot);

  }

}

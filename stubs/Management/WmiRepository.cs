// Stand-in for the WMI service: a small in-memory repository behind the System.Management types.
// It holds one monitor's brightness and a few hardware classes, and answers SELECT queries, path
// bindings and method calls.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal static class WmiRepository
    {
        private const string Monitor = @"DISPLAY\Default_Monitor\0_0";
        /// <summary>
        /// The level the power policy sets, to which a revert returns.
        /// </summary>
        private const byte PolicyBrightness = 100;

        /// <summary>
        /// Every instance handed out is the repository's own object, so a property set through it,
        /// or through a method call, is seen at once by all later reads and queries. WMI gives each
        /// query its own copy and stores a change only through Put.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, List<ManagementObject>>> namespaces =
            new Dictionary<string, Dictionary<string, List<ManagementObject>>>(StringComparer.OrdinalIgnoreCase)
            {
                [@"root\cimv2"] = classes(
                    instance("Win32_Keyboard", "DeviceID", "KBD0", "Description", "Keyboard"),
                    empty("Win32_Battery")),
                [@"root\WMI"] = classes(
                    instance("WmiMonitorBrightness", "InstanceName", Monitor, "Active", true, "CurrentBrightness", PolicyBrightness),
                    instance("WmiMonitorBrightnessMethods", "InstanceName", Monitor, "Active", true)),
            };

        private static ManagementObject instance(string className, params object[] values)
        {
            var properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < values.Length; i += 2)
                properties[(string)values[i]] = values[i + 1];
            return new ManagementObject(className, properties);
        }

        private static ManagementObject empty(string className) => new ManagementObject(className, null);

        /// <summary>
        /// Groups instances by class; an instance with no properties only declares its class.
        /// </summary>
        private static Dictionary<string, List<ManagementObject>> classes(params ManagementObject[] instances)
        {
            var result = new Dictionary<string, List<ManagementObject>>(StringComparer.OrdinalIgnoreCase);
            foreach (var o in instances)
            {
                if (!result.ContainsKey(o.ClassName))
                    result[o.ClassName] = new List<ManagementObject>();
                if (o.Properties != null)
                    result[o.ClassName].Add(o);
            }
            return result;
        }

        private static List<ManagementObject> instancesOf(string scope, string className)
        {
            if (!namespaces.TryGetValue(scope, out var found))
                throw new ManagementException("Invalid namespace");
            if (!found.TryGetValue(className, out var list))
                throw new ManagementException("Invalid class");
            return list;
        }

        private static bool matches(ManagementObject o, string property, string value) =>
            property == null || (o.Properties.TryGetValue(property, out var v) && string.Equals(Convert.ToString(v), value, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Only SELECT * FROM one class, with at most one WHERE Property = 'value', is understood.
        /// Other WQL that WMI accepts throws Invalid query here.
        /// </summary>
        private static readonly Regex select = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'([^']*)')?\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Answers SELECT * FROM Class, with an optional WHERE Property = 'value'.
        /// </summary>
        public static List<ManagementObject> Select(string scope, string query)
        {
            var m = select.Match(query);
            if (!m.Success)
                throw new ManagementException("Invalid query");
            var property = m.Groups[2].Success ? m.Groups[2].Value : null;
            return instancesOf(scope, m.Groups[1].Value).Where(o => matches(o, property, m.Groups[3].Value)).ToList();
        }

        private static readonly Regex path = new Regex(@"^(\w+)\.(\w+)='(.*)'$");

        public static ManagementObject Bind(string scope, string objectPath)
        {
            var m = path.Match(objectPath);
            if (!m.Success)
                throw new ManagementException("Invalid object path");
            var value = Regex.Replace(m.Groups[3].Value, @"\\(.)", "$1");
            var bound = instancesOf(scope, m.Groups[1].Value).FirstOrDefault(o => matches(o, m.Groups[2].Value, value));
            if (bound == null)
                throw new ManagementException("Not found");
            return bound;
        }

        /// <summary>
        /// The brightness methods set the monitor of the same instance name.
        /// </summary>
        public static ManagementBaseObject Invoke(ManagementObject target, string method, ManagementBaseObject inParameters)
        {
            if (!target.ClassName.Equals("WmiMonitorBrightnessMethods", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException("Method not found");
            var monitor = namespaces[@"root\WMI"]["WmiMonitorBrightness"].First(o => matches(o, "InstanceName", (string)target["InstanceName"]));
            switch (method)
            {
                case "WmiSetBrightness":
                    // Only Brightness is read; the Timeout that WmiSetBrightness takes in WMI is
                    // ignored.
                    monitor["CurrentBrightness"] = Convert.ToByte(inParameters["Brightness"]);
                    break;
                case "WmiRevertToPolicyBrightness":
                    monitor["CurrentBrightness"] = PolicyBrightness;
                    break;
                default:
                    throw new ManagementException("Method not found");
            }
            return new ManagementBaseObject("__PARAMETERS", new Dictionary<string, object> { ["ReturnValue"] = 0u });
        }
    }
}

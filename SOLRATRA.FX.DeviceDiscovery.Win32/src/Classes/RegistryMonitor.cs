using System;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;

namespace SOLRATRA.FX.DeviceDiscovery.Win32.Classes
{
    /// <summary>
    /// Raises RegChanged when a key, a value or a subkey anywhere under the watched key changes,
    /// including the key itself appearing or going away. Mono's registry sends no change
    /// notifications, so the tree is read again on a timer and compared with the last reading.
    /// </summary>
    public class RegistryMonitor
    {
        #region Private variables

        private static readonly ILogger logger = LoggerFactory.LoggerInstance;
        private const int pollIntervalMs = 1000;
        private readonly RegistryHive hive;
        private readonly string keyPath;
        private Thread monitorThread;
        private string lastSnapshot;

        #endregion

        /// <summary>
        /// Raised on the monitor's own thread.
        /// </summary>
        public event EventHandler RegChanged;

        public RegistryMonitor(RegistryHive registryHive, string subKey)
        {
            hive = registryHive;
            keyPath = subKey;
        }

        #region Public Methods

        /// <summary>
        /// Starts watching; changes made before this call are not reported.
        /// </summary>
        public void Start()
        {
            if (monitorThread != null)
                return;
            lastSnapshot = takeSnapshot();
            monitorThread = new Thread(monitor) { IsBackground = true, Name = "RegistryMonitor" };
            monitorThread.Start();
        }

        #endregion

        #region Private methods

        private void monitor()
        {
            while (true)
            {
                Thread.Sleep(pollIntervalMs);
                try
                {
                    var snapshot = takeSnapshot();
                    if (snapshot == lastSnapshot)
                        continue;
                    lastSnapshot = snapshot;
                    RegChanged?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex) when (!(ex is ThreadAbortException))
                {
                    logger?.WriteError("Registry monitor error", keyPath, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Keys are opened afresh on every reading and closed after it: under Mono, a key's values
        /// are read again only once no key of its path is open, so a key kept open would hide
        /// what another process writes.
        /// </summary>
        private string takeSnapshot()
        {
            var text = new StringBuilder();
            using (var key = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64).OpenSubKey(keyPath, false))
                appendKey(key, text);
            return text.ToString();
        }

        /// <summary>
        /// Writes the key's values and subkeys, sorted by name, so equal trees give equal text.
        /// </summary>
        private static void appendKey(RegistryKey key, StringBuilder text)
        {
            if (key == null)
                return;
            foreach (var name in key.GetValueNames().OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
            {
                var value = key.GetValue(name);
                var shown = value is Array array ? string.Join(",", array.Cast<object>()) : Convert.ToString(value);
                text.Append(name).Append('=').Append(shown).Append(';');
            }
            foreach (var name in key.GetSubKeyNames().OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
            {
                text.Append('[').Append(name);
                using (var subKey = key.OpenSubKey(name, false))
                    appendKey(subKey, text);
                text.Append(']');
            }
        }

        #endregion
    }
}

/*
 * Reads device entries from a LocalMachine registry tree made of revision subkeys, each with one
 * subkey per device, and keeps a per-user registry list of models already initialized. Find opens
 * the root, keeps the supported revisions, and turns each device subkey's values into a
 * BRATADEXDeviceInfo. It drops later repeats of the same model, VID and PID, so the newest
 * revision wins. The authorized-device JSON comes from a metadata provider and is cached, with its
 * parsed list, in static fields after a successful read. The factory shares one instance, so the
 * init key stays open across calls once opened.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Metadata.Win32.Factories;
using SOLRATRA.FX.DeviceDiscovery.Interfaces.Win32;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace SOLRATRA.FX.DeviceDiscovery.Win32.Classes
{
    public class DeviceInfoReader : IDeviceInfoReader
    {
        public const string RootPath = "SOFTWARE\\Cyberel\\System\\BRATADEXCapableDevices";
        private const string initRootPath = "SOFTWARE\\Cyberel\\Cyberel Command Center\\BRATADEXInitializedDevices";
        private RegistryKey rootRegistryKey;
        private RegistryKey initRootRegistryKey;

        /// <summary>
        /// Matched as exact strings, so a subkey such as "2.3" or "2.10" counts as unsupported.
        /// </summary>
        private readonly string[] supportedRevisions = new[] { "2.0", "2.1", "2.2" };

        /// <summary>
        /// Set by each Find that reaches the revision list. It keeps its old value when the root
        /// key is missing or has no subkeys, because getRegistryEntries returns before setting it.
        /// </summary>
        public bool UnssupportedDevicesFound { get; private set; }

        #region IDeviceInfoReader implementation

        public List<IAFXDeviceInfo> Find()
        {
            // Opened on every call and closed after it: under Mono, a key's values are read again
            // only once no key of its path is open, so a key kept open would hide what another
            // process writes.
            openRootRegistryKey();

            var deviceList = new List<IAFXDeviceInfo>();
            var regEntries = getRegistryEntries();
            if (regEntries == null)
            {
                rootRegistryKey?.Close();
                return deviceList;
            }

            // Descending string order visits "2.2", then "2.1", then "2.0". A device listed in
            // several revisions is therefore kept from the newest one.
            var sortedKeys = regEntries.Keys.OrderByDescending(key => key);
            foreach (var key in sortedKeys)
            {
                var devicesInfo = readDevicesInfo(key, regEntries[key]);
                if (devicesInfo != null)
                {
                    foreach (var deviceInfo in devicesInfo)
                    {
                        // Linear search using case-sensitive string equality on all three fields.
                        var dev = deviceList.Find(x => 
                         x.Model == deviceInfo.Model && 
                         x.VID == deviceInfo.VID && 
                         x.PID == deviceInfo.PID);
                        if (dev == null)
                        {
                            deviceList.Add(deviceInfo);
                        }
                    }
                }
                
            }

            rootRegistryKey.Close();
            return deviceList;
        }

        /// <summary>
        /// Static cache. Once non-null, it is returned for the rest of the process without asking
        /// the provider again.
        /// </summary>
        private static IList<AuthorizedDevice> authorizedDevices;
        public IList<AuthorizedDevice> GetAuthorizedDevices()
        {
            if (authorizedDevices != null)
                return authorizedDevices;
            try
            {
                if (string.IsNullOrEmpty(authorizedDeviceInfoJson))
                    authorizedDeviceInfoJson = GetAuthorizedDeviceInfo();
                if (string.IsNullOrEmpty(authorizedDeviceInfoJson))
                    return null;
                // If the JSON deserializes to null or lacks the list, this stays null. The next
                // call parses the cached JSON again.
                authorizedDevices =
                    JsonConvert.DeserializeObject<AuthorizedDeviceInfo>(authorizedDeviceInfoJson)
                      ?.AuthorizedDevices;
                return authorizedDevices;
            }
            catch (Exception)
            {
                // A parse failure is not cached, so every later call re-parses the same cached
                // JSON and fails the same way.
                return null;
            }
        }

        private static string authorizedDeviceInfoJson = "";
        /// <summary>
        /// Returns the cached JSON once non-empty. When the provider reports failure, the empty
        /// string is returned and the provider is asked again on the next call.
        /// </summary>
        public static string GetAuthorizedDeviceInfo()
        {
            if (!string.IsNullOrEmpty(authorizedDeviceInfoJson))
                return authorizedDeviceInfoJson;
            if (DeviceMetadataProviderFactory.NewDeviceMetadataProvider().GetAuthorizedDeviceInfo(out string info))
                authorizedDeviceInfoJson = info;
            return authorizedDeviceInfoJson;
        }

        public bool IntializeDevice(string device)
        {
            try
            {
                if (string.IsNullOrEmpty(device))
                    return false;
                if (initRootRegistryKey == null)
                    openInitRootRegistryKey();
                if (initRootRegistryKey == null)
                    return false;
                // The model name becomes a subkey; CreateSubKey opens an existing key, so calling
                // again is harmless. The key it returns is closed at once.
                initRootRegistryKey.CreateSubKey(device)?.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens or creates the per-user key on first use. On a fresh profile the key is created
        /// empty, so the result is an empty list.
        /// </summary>
        public List<string> FindInitializedDevices()
        {
            var deviceList = new List<string>();
            if (initRootRegistryKey == null)
                openInitRootRegistryKey();
            if (initRootRegistryKey == null)
                return deviceList;

            deviceList = initRootRegistryKey.GetSubKeyNames()?.ToList();

            return deviceList;
        }

        #endregion

        #region Private methods

        private void openRootRegistryKey()
        {
            var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            // OpenSubKey returns null when the path is absent, which getRegistryEntries turns into
            // an empty Find result. The 64-bit view makes a 32-bit process on 64-bit Windows read
            // the same key as a 64-bit one, not the WOW6432Node copy.
            rootRegistryKey = localKey.OpenSubKey(RootPath);
        }
        private void openInitRootRegistryKey()
        {
            var localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            // CreateSubKey creates any missing part of the path and opens it writable. A failure
            // throws, which IntializeDevice catches but FindInitializedDevices passes on.
            initRootRegistryKey = localKey.CreateSubKey(initRootPath);
        }

        private Dictionary<string, string[]> getRegistryEntries()
        {
            var revisionNames = rootRegistryKey?.GetSubKeyNames();
            
            if (revisionNames == null || revisionNames.Length == 0)
                return null;

            // Intersect also drops duplicate names. Example: subkeys {"2.0","2.2","3.0"} give
            // {"2.0","2.2"}, and the flag below becomes true.
            var supportedKeys = revisionNames.Intersect(supportedRevisions).ToArray();
            UnssupportedDevicesFound = supportedKeys.Length != revisionNames.Length;

            var regEntries = new Dictionary<string, string[]>();
            foreach (var keyName in supportedKeys)
            {
                var key = rootRegistryKey?.OpenSubKey(keyName ?? "", false);
                if (key == null)
                    continue;
                regEntries[keyName] = key.GetSubKeyNames();
                key.Close();
            }
            return regEntries;
        }

        /// <summary>
        /// Returns null for missing arguments, a missing revision key, or any exception. A device
        /// subkey that has disappeared is skipped, and the rest are still read.
        /// </summary>
        private IList<IAFXDeviceInfo> readDevicesInfo(string revisionEntry, string[] deviceEntries)
        {
            if (string.IsNullOrEmpty(revisionEntry) || deviceEntries == null || rootRegistryKey == null)
                return null;
            try
            {
                using var revisionKey = rootRegistryKey.OpenSubKey(revisionEntry, false);
                if (revisionKey == null)
                    return null;
                var infoList = new List<IAFXDeviceInfo>();
                foreach (var entry in deviceEntries)
                {
                    using var devKey = revisionKey.OpenSubKey(entry, false);
                    if (devKey == null)
                        continue;
                    // as string gives null when the value is absent or stored as a non-string type
                    // such as a DWORD.
                    var vid = devKey.GetValue("VID") as string;
                    var pid = devKey.GetValue("PID") as string;
                    var model = devKey.GetValue("Model") as string;
                    var description = devKey.GetValue("Description") as string;
                    var communicationDLL = devKey.GetValue("CommunicationDLL") as string;
                    // Convert.ToInt32 turns a missing value into 0, while a non-numeric value
                    // throws and ends the whole revision with null; the keys are closed either way.
                    var deviceType = Convert.ToInt32(devKey.GetValue("DeviceType"));
                    var supportedInterfaces = Convert.ToInt32(devKey.GetValue("SupportedInterfaces"));
                    infoList.Add(new BRATADEXDeviceInfo(vid, pid, model, description, deviceType, supportedInterfaces, communicationDLL));
                }
                return infoList;
            }
            catch 
            {

            }
            return null;
        }

        #endregion

    }
}

/*
 * Sets up and removes the registry state a keyboard test needs. Install writes a device key under
 * the machine-wide root and records its path, and NewDiscovery records each discovery it builds.
 * Dispose silences every recorded discovery's registry monitor, then deletes the recorded keys and
 * any revision key they leave empty. The per-user initialized mark for Model is removed in both
 * the constructor and Dispose, so each test starts and ends with the model uninitialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using SOLRATRA.FX.DeviceDiscovery.Win32.Classes;

namespace SOLRATRA.Tests
{
    /// <summary>
    /// Writes the keyboard's registry entries the way an installer does and removes them after
    /// each test, with the per-user mark of an initialized model.
    /// </summary>
    public abstract class KeyboardInstall : IDisposable
    {
        /// <summary>
        /// These values are written into every key Install creates, and Model also names the
        /// per-user initialized mark.
        /// </summary>
        public const string Model = "IxsafenKB", VID = "0x2F5A", PID = "0x0C11", Name = "Ixsafen Keyboard";
        private const string root = @"SOFTWARE\Cyberel\System\BRATADEXCapableDevices\";
        private const string initialized = @"SOFTWARE\Cyberel\Cyberel Command Center\BRATADEXInitializedDevices\";
        private readonly List<string> entries = new List<string>();

        /// <summary>
        /// Turns the CodeBase URI of the assembly holding BRATADEXDeviceDiscovery into a local
        /// folder path, and expects the keyboard library file in that folder.
        /// </summary>
        protected static string KeyboardDll => Path.Combine(Path.GetDirectoryName(new Uri(typeof(BRATADEXDeviceDiscovery).Assembly.CodeBase).LocalPath), "SOLRATRA.FX.Ixsafen.Code.Win32.dll");

        protected KeyboardInstall()
        {
            // Passing false lets the delete succeed when no mark exists yet.
            Registry.CurrentUser.DeleteSubKeyTree(initialized + Model, false);
        }

        protected void Install(string revision, string model = Model, string dll = null, string color = null)
        {
            // For example, Install("2.0") writes root + "2.0\Test" + Model. The path is recorded
            // before the key is created, so Dispose removes it even if a later write throws.
            var path = root + revision + @"\Test" + model;
            entries.Add(path);
            using (var key = Registry.LocalMachine.CreateSubKey(path))
            {
                key.SetValue("VID", VID);
                key.SetValue("PID", PID);
                key.SetValue("Model", model);
                key.SetValue("Description", Name);
                key.SetValue("CommunicationDLL", dll ?? KeyboardDll);
                key.SetValue("DeviceType", 1, RegistryValueKind.DWord);
                key.SetValue("SupportedInterfaces", 7, RegistryValueKind.DWord);
                // Color is written only when given, so otherwise the key has no Color value at
                // all.
                if (color != null)
                    key.SetValue("Color", color);
            }
        }

        /// <summary>
        /// A discovery on a thread with a synchronization context, as the background server runs it.
        /// </summary>
        protected BRATADEXDeviceDiscovery NewDiscovery()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var discovery = new BRATADEXDeviceDiscovery();
            // Kept so that Dispose can silence it.
            discoveries.Add(discovery);
            return discovery;
        }

        protected readonly List<BRATADEXDeviceDiscovery> discoveries = new List<BRATADEXDeviceDiscovery>();

        /// <summary>
        /// A discovery's registry monitor cannot be stopped; after its test nothing listens to it, so
        /// it no longer races later tests' discoveries to mark the keyboard initialized.
        /// </summary>
        private static void silence(BRATADEXDeviceDiscovery discovery)
        {
            // Reads the private _registryMonitor field and clears the monitor's private RegChanged
            // field, which drops every handler. If either field is renamed, GetField returns null
            // and this line throws.
            var monitor = typeof(BRATADEXDeviceDiscovery).GetField("_registryMonitor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(discovery);
            monitor.GetType().GetField("RegChanged", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(monitor, null);
        }

        internal static bool WaitFor(Func<bool> condition, int milliseconds = 3000)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before the deadline, so a condition that becomes true on
            // the last poll still counts. Polls are 20 ms apart.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public virtual void Dispose()
        {
            discoveries.ForEach(silence);
            foreach (var path in entries)
            {
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
                // Cuts off the last segment, so root + "2.0\Test" + Model gives root + "2.0". That
                // key is deleted only when it has no subkeys and no values left.
                var revision = path.Substring(0, path.LastIndexOf('\\'));
                using (var key = Registry.LocalMachine.OpenSubKey(revision))
                    if (key != null && key.SubKeyCount == 0 && key.ValueCount == 0)
                        Registry.LocalMachine.DeleteSubKey(revision, false);
            }
            Registry.CurrentUser.DeleteSubKeyTree(initialized + Model, false);
        }
    }
}

/*
 * Finds device plugins listed in a LocalMachine registry tree, loads a repository type from each
 * authorized device's communication DLL, and keeps a list of device managers that initialized
 * successfully. Discover does the repository loading and device initialization through the
 * synchronization context captured at construction. It then runs a thread-pool pass that records
 * first-time connections in a per-user registry list and raises NewDeviceConnectedForFirstTime.
 * Repositories report connects and disconnects through callbacks, which initialize newly reported
 * devices or release ones no longer listed, then raise DeviceAddOrRemoved. A RegistryMonitor on
 * the same root path re-runs Discover through its RegChanged event.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Metadata.Win32.Helpers;
using SOLRATRA.FX.DeviceDiscovery.Interfaces.Win32;
using SOLRATRA.FX.DeviceDiscovery.Win32.Factories;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;
using Microsoft.Win32;

namespace SOLRATRA.FX.DeviceDiscovery.Win32.Classes
{
    public class BRATADEXDeviceDiscovery : IAFXDeviceDiscovery
    {
        #region Private variables

        /// <summary>
        /// Captured in the constructor and used by the Send calls in Discover and the callbacks. If
        /// the constructor ran on a thread with no current context, this is null, and the ?. skips
        /// all repository loading and device initialization.
        /// </summary>
        private readonly SynchronizationContext appUiSynchronizationContext;


        /// <summary>
        /// Holds only devices whose Initialize returned Success. A device is added once and is
        /// released and removed when no repository lists it any more.
        /// </summary>
        private readonly List<IDeviceManager> allDevices = new List<IDeviceManager>();
        /// <summary>
        /// Keyed by model name. Discover skips a model already present, so each model's DLL is
        /// loaded and its events subscribed at most once.
        /// </summary>
        private readonly Dictionary<string, IDeviceRepository> deviceRepoList = new Dictionary<string, IDeviceRepository>();
        /// <summary>
        /// Matched against Type.Name only, so the first type with this simple name, in any
        /// namespace of the DLL, is instantiated.
        /// </summary>
        private const string REPO_TYPE_NAME = "DeviceRepository";
        private static BRATADEXDeviceDiscovery instance;
        private static bool isAppLaunchRequired = false;
        /// <summary>
        /// Replaced by the subkey names of the per-user initialized-devices key on each
        /// first-connection pass.
        /// </summary>
        private List<string> intializedDevices = new List<string>();

        private RegistryMonitor _registryMonitor;
        /// <summary>
        /// Same path that DeviceInfoReader.RootPath reads under LocalMachine, so changes to the
        /// device list fire onRegChanged.
        /// </summary>
        private const string rootPath = "SOFTWARE\\Cyberel\\System\\BRATADEXCapableDevices";

        #endregion

        #region Properties
        private static readonly ILogger logger = LoggerFactory.LoggerInstance;

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<IDeviceManager> AllDevices => allDevices;

        /// <summary>
        /// The most recently constructed instance; null until a constructor has run.
        /// </summary>
        public static BRATADEXDeviceDiscovery Instance => instance;

        #endregion

        public event OnNotificationEvent DeviceAddOrRemoved;
        public event Action<List<string>> NewDeviceConnectedForFirstTime;

        /// <summary>
        /// The handler is attached before Start, so the monitor has a subscriber from its first
        /// notification.
        /// </summary>
        public BRATADEXDeviceDiscovery()
        {
            instance = this;
            appUiSynchronizationContext = SynchronizationContext.Current;
            _registryMonitor = new RegistryMonitor(RegistryHive.LocalMachine, rootPath);
            _registryMonitor.RegChanged += onRegChanged;
            _registryMonitor.Start();
        }

        #region Public Methods

        public void Discover()
        {
            // Send waits until the delegate has run on the captured context, so repositories are
            // loaded and devices initialized before the background pass below starts.
            appUiSynchronizationContext?.Send(s =>
            {
                var deviceInfoList = DeviceDiscoveryFactory.NewDeviceInfoReader().Find();
                foreach (var deviceInfo in deviceInfoList)
                {
                    logger?.WriteLine("Device: " + deviceInfo.Model + ", PID: " + deviceInfo.PID + ", VID: " + deviceInfo.VID + " has been discovered.");
                    // Find removes duplicates by Model, VID and PID together. Two entries with the
                    // same model but different IDs therefore both arrive here, and only the first
                    // one gets a repository.
                    if (deviceRepoList.ContainsKey(deviceInfo.Model))
                        continue;
                    var repo = getRepoInstance(deviceInfo);
                    if (repo == null)
                        logger?.WriteLine("Unable to load repository for Device: " + deviceInfo.Model + ", PID: " + deviceInfo.PID + ", VID: " + deviceInfo.VID + ".");
                    else
                    {
                        logger?.WriteLine("Repository for Device: " + deviceInfo.Model + ", PID: " + deviceInfo.PID + ", VID: " + deviceInfo.VID + " has been loaded.");
                        // Events are wired before the repository is stored, so a repository that
                        // is kept always has both handlers.
                        repo.DeviceConnected += deviceConnected;
                        repo.DeviceDisconnected += deviceDisconnected;
                        deviceRepoList.Add(deviceInfo.Model, repo);
                    }
                }
                // Runs even when no new repository was loaded, so devices that existing
                // repositories now report are also picked up.
                initializeDevicesFromRepositories();
            }, null);
            
            Task.Run(() =>
            { 
                intializeConnectedDevices();
            });
        }

        /// <summary>
        /// For each model that has a connected device and is not yet in the per-user initialized
        /// list, this records the model in the registry and collects its first device's name.
        /// Repositories that contain any Light or Peripheral device are skipped. Example: model "M"
        /// has one connected device of another type and no "M" subkey exists. The subkey "M" is
        /// created, Devices[0].Name is added, and the event fires once with that list.
        /// </summary>
        private void intializeConnectedDevices()
        {
            var readerIfc = DeviceDiscoveryFactory.NewDeviceInfoReader();
            intializedDevices = readerIfc.FindInitializedDevices();
            if (deviceRepoList == null || deviceRepoList.Count == 0)
                return;

            var newDevices = new List<string>();
            // Takes a copy of the keys so the loop is not enumerating the dictionary itself while
            // Discover may add to it on the captured context.
            foreach (var device in deviceRepoList.Keys.ToList())
            {
                // One Light or Peripheral device excludes the whole repository, even if its other
                // devices are connected.
                var devicesAvailableAtLaunch = deviceRepoList[device].Devices.Any(t => t.DeviceType == DeviceType.Light || t.DeviceType == DeviceType.Peripheral);
                if (devicesAvailableAtLaunch)
                    continue;

                // Compared ignoring case, which matches how registry subkey names are compared.
                if (deviceRepoList[device].Devices.Any(t => t.IsConnected) && !intializedDevices.Any(t => string.Equals(t, device, StringComparison.OrdinalIgnoreCase)))
                {
                    isAppLaunchRequired = true;
                    readerIfc.IntializeDevice(device);
                    // Devices[0] is the repository's first device, which need not be the connected
                    // one.
                    newDevices.Add(deviceRepoList[device].Devices[0].Name);
                }
            }

            if (isAppLaunchRequired)
            {
                // Reset before the event is raised, so the next pass starts cleared.
                isAppLaunchRequired = false;
                NewDeviceConnectedForFirstTime?.Invoke(newDevices);
            }
        }

        /// <summary>
        /// Returns null when the device is not authorized, when the DLL has no type with the
        /// expected name, or when any step throws. Failures include loading the DLL, GetTypes, the
        /// constructor, and the cast to IDeviceRepository. Example: metadataRequired is true but
        /// ReadDeviceMetadata returns null. The parameterless constructor is then used and the log
        /// shows "MetadataRequired:True".
        /// </summary>
        private IDeviceRepository getRepoInstance(IAFXDeviceInfo devInfo)
        {
            IDeviceRepository repo;
            try
            {
                var authorized = DeviceDiscoveryFactory.NewDeviceValidator().IsAuthorizedDevice(devInfo, out string version, out bool metadataRequired);
                if (!authorized)
                {
                    logger?.WriteLine("Device: " + devInfo.Model + ", PID: " + devInfo.PID + ", VID: " + devInfo.VID + " not authorized to load.");
                    return null;
                }
                logger?.WriteLine("Device: " + devInfo.Model + ", PID: " + devInfo.PID + ", VID: " + devInfo.VID + ", Version: " + version + " authorized to load.");

                // The path comes from the device's CommunicationDLL registry value. A missing
                // value gives null here, which throws and is caught below.
                var asm = Assembly.LoadFrom(devInfo.CommunicationDLL);
                logger?.WriteLine("Device: " + devInfo.Model + ", PID: " + devInfo.PID + ", VID: " + devInfo.VID + " COMM DLL loaded.");
                var repoType = asm.GetTypes().FirstOrDefault(t => t.Name == REPO_TYPE_NAME);
                if (repoType == null)
                {
                    logger?.WriteLine("Device: " + devInfo.Model + ", PID: " + devInfo.PID + ", VID: " + devInfo.VID + " repository not found.");
                    return null;
                }

                var metaData = metadataRequired
                  ? DeviceMetadataReader.ReadDeviceMetadata(devInfo.Model, version)
                  : null;
                if (metaData != null)
                {
                    logger?.WriteLine("Device: " + devInfo.Model + ", PID: " + devInfo.PID + ", VID: " + devInfo.VID + ", Version: " + version + " creating repository instance with metadata.");
                    repo = (IDeviceRepository)Activator.CreateInstance(repoType, metaData);
                }
                else
                {
                    logger?.WriteLine("Device: " + devInfo.Model + ", PID: " + devInfo.PID + ", VID: " + devInfo.VID + ", Version: " + version +
                        " MetadataRequired:" + metadataRequired + " creating repository instance.");
                    repo = (IDeviceRepository)Activator.CreateInstance(repoType);
                }
            }
            catch (Exception e)
            {
                logger?.WriteError("Getting Repo Instance Error", null, e.ToString());
                return null;
            }
            return repo;
        }

        /// <summary>
        /// Gathers the devices of all repositories, treating a null Devices list as empty, and
        /// initializes those not yet in allDevices. A failed device is not recorded, so its
        /// Initialize is tried again on the next call.
        /// </summary>
        private void initializeDevicesFromRepositories()
        {
            logger?.WriteLine("Device initialization started ...");
            var newDevices = new List<IDeviceManager>();
            deviceRepoList.Values.ToList().ForEach(x => newDevices.AddRange(x.Devices ?? new List<IDeviceManager>()));
            foreach (var device in newDevices)
            {
                if (allDevices.Contains(device))
                    continue;
                if (device.Initialize() == Result.Success)
                {
                    allDevices.Add(device);
                    logger?.WriteLine("Device: " + device.Model + ", PID: " + device.PID + ", VID: " + device.VID + " initialization OK.");
                }
                else
                {
                    logger?.WriteLine("Device: " + device.Model + ", PID: " + device.PID + ", VID: " + device.VID + " initialization failed.");
                }
            }
        }

        
        /// <summary>
        /// Releases and removes each tracked device that no repository lists any more. It iterates
        /// a copy of allDevices because removing from a list while enumerating it throws.
        /// </summary>
        private void releaseDevicesFromRepositories()
        {
            var newDevices = new List<IDeviceManager>();
            deviceRepoList.Values.ToList().ForEach(x => newDevices.AddRange(x.Devices ?? new List<IDeviceManager>()));
            foreach (var device in allDevices.ToList())
            {
                if (newDevices.Contains(device))
                    continue;
                device.Release();
                allDevices.Remove(device);
            }
        }

        public string GetAuthorizedDeviceInfo() => DeviceInfoReader.GetAuthorizedDeviceInfo();

        #endregion
        /// <summary>
        /// Static, so it is shared by all instances. It is set on the calling thread before the
        /// task starts and cleared by the task when its pass ends.
        /// </summary>
        private static bool firstConnectionPassRunning;
        #region Device Callbacks

        /// <summary>
        /// Release happens synchronously on the captured context. The event is raised on a
        /// thread-pool task, so this callback returns without waiting for handlers.
        /// </summary>
        private void deviceDisconnected(object sender)
        {
            appUiSynchronizationContext?.Send(s => releaseDevicesFromRepositories(), null);
            Task.Run(new Action(() => { DeviceAddOrRemoved?.Invoke(this); }));
        }

        private void deviceConnected(object sender)
        {
            appUiSynchronizationContext?.Send(s =>
            {

                initializeDevicesFromRepositories();
            }, null);

            // The flag, set before the pass starts, stops a second first-connection pass from
            // starting while one is already running.
            if (firstConnectionPassRunning == false)
            {
                firstConnectionPassRunning = true;
                Task.Run(() =>
                {
                    intializeConnectedDevices();
                    firstConnectionPassRunning = false;
                });
            }
            // Raised on every connect, whether or not initialization added a device.
            Task.Run(new Action(() => { DeviceAddOrRemoved?.Invoke(this); }));
        }

        #endregion
        /// <summary>
        /// Runs on whichever thread raises RegChanged and blocks it for two seconds. Because
        /// Discover's Send waits for loading to finish, the count afterwards reflects it. Example:
        /// 3 devices before and a new model adds 2, giving 5, so the event is raised here
        /// synchronously. Discover never releases devices, so the count only grows here.
        /// </summary>
        private void onRegChanged(object sender, EventArgs e)
        {
            Thread.Sleep(2000); // wait for registry update
            var count = allDevices.Count;
            Discover();
            if (count != allDevices.Count)
                DeviceAddOrRemoved?.Invoke(this);
        }

    }
}

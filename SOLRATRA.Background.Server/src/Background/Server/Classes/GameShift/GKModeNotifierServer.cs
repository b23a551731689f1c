/*
 * Exposes a remotable server that relays system and hotkey events to connected clients and
 * forwards game-shift reads and writes to an object in another process. The constructor subscribes
 * to a HotkeyNotifier and to SystemEvents power and session changes. It turns each relevant
 * notification into one of three events, raised with the server as argument. The read and write
 * calls go through ElevatedGameShiftWMIHelper, a static class that lazily obtains a .NET Remoting
 * proxy over an IPC URL. It swallows every failure, so callers get false or a silent no-op instead
 * of an exception.
 */
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;
using SOLRATRA.RPC.Win32;
using SOLRATRA.RPC.Win32.Interfaces;
using SOLRATRA.Service.Interfaces;
using Microsoft.Win32;
using System;
using SOLRATRA.Background.Server.Helpers;

namespace SOLRATRA.Background.Server.Classes.GameShift
{
    public class GKModeManagerServer : MarshalByRefObject, IRPCGKModeNotifierServer, IRPCServerBase
    {
        public event IRPCGKModeNotifierServer.GKModeChangedEventHandler SystemShutdownEvent;
        public event IRPCGKModeNotifierServer.GKModeChangedEventHandler SystemSuspendedEvent;
        public event IRPCGKModeNotifierServer.GKModeChangedEventHandler GKeyPressedEvent;

        private readonly HotkeyNotifier notifier;


        private readonly ILogger logger = LoggerFactory.LoggerInstance;

        public void SetGameShiftValue(bool isEnabled)
        {
            ElevatedGameShiftWMIHelper.SetGameShiftValue(isEnabled);
        }

        public bool ReadGameShiftValue()
        {
            return ElevatedGameShiftWMIHelper.IsGameShiftValueEnabled();
        }

        public bool IsGameShiftWMISupported()
        {
            return ElevatedGameShiftWMIHelper.IsGameShiftWMISupported();
        }

        public GKModeManagerServer()
        {
            // Reuses HotkeyNotifier.Instance when one exists, so this server and
            // PowerManagementServer can subscribe to the same notifier.
            notifier = HotkeyNotifier.Instance == null ? new HotkeyNotifier() : HotkeyNotifier.Instance;
            notifier.GKModeHotkeyEvent += Notifier_GKModeHotkeyEvent;
            // Obtains the remote proxy up front; if that fails, every later helper call retries
            // through Initialize.
            ElevatedGameShiftWMIHelper.Initialize();

            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            SystemEvents.SessionEnded += SystemEvents_SessionEnded;
        }

        private void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs e)
        {
            // Only shutdown and logoff pass; both raise SystemShutdownEvent.
            if (e.Reason != SessionEndReasons.SystemShutdown && e.Reason != SessionEndReasons.Logoff) return;
            logger?.WriteLine("System: " + e.Reason);
            this.SystemShutdownEvent?.Invoke(this);
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Resume and status changes are ignored; only suspend is relayed.
            if (e.Mode != PowerModes.Suspend) return;
            logger?.WriteLine("System Suspending");
            this.SystemSuspendedEvent?.Invoke(this);
        }

        private void Notifier_GKModeHotkeyEvent()
        {
            this.GKeyPressedEvent?.Invoke(this);
        }

        public void ClientAtteched(IRPCClientBase iRPCClientBase)
        {
            
        }

        public void ClientDetached(IRPCClientBase iRPCClientBase)
        {
           
        }
    }

    public static class ElevatedGameShiftWMIHelper
    {

        /// <summary>
        /// Cached remoting proxy; once assigned it is reused for the process lifetime and never
        /// cleared, even after a failed call.
        /// </summary>
        private static IGameShiftWMIHelper gkHelper;
        public static void Initialize()
        {
            try
            {
                if (gkHelper == null)
                {
                    getRemoteElevatedObject();
                }
            }
            catch { }
        }

        public static bool IsGameShiftWMISupported()
        {
            try
            {
                Initialize();
                // A null proxy and a thrown exception both yield false.
                return gkHelper?.IsGameShiftWMISupported() ?? false;
            }
            catch (Exception)
            {
            }
            return false;
        }
        public static bool IsGameShiftValueEnabled()
        {
            try
            {
                Initialize();
                return gkHelper?.IsGameShiftValueEnabled() ?? false;
            }
            catch (Exception)
            {
            }
            return false;
        }
        public static void SetGameShiftValue(bool isEnabled)
        {
            try
            {
                Initialize();
                gkHelper?.SetGameShiftValue(isEnabled);
            }
            catch (Exception)
            {
            }
        }

        private static void getRemoteElevatedObject()
        {
            // Activator.GetObject only builds a proxy; the remote process is first contacted on a
            // method call, which is where connection failures surface and get caught.
            gkHelper = (IGameShiftWMIHelper)Activator.GetObject(typeof(IGameShiftWMIHelper),
                "ipc://SOLRATRA_Service_Server/IGameShiftWMIHelper");
        }
    }
}

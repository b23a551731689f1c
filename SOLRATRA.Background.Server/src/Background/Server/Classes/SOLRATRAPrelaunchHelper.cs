/*
 * Activates the desktop app through the system's application activation manager and keeps its
 * package's last known execution state, read once at creation and then updated by the system's
 * change callbacks. One instance is made, on first use of Instance, and its constructor creates
 * both COM objects; OnStateChanged is what keeps IsAppRunningInForeground current.
 */
using System;
using System.Runtime.InteropServices;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;

namespace SOLRATRA.Background.Server.Classes
{
	/// <summary>
	/// Activates the desktop app and follows its package's execution state through the system's
	/// COM application activation manager and package debug settings.
	/// </summary>
	public class SOLRATRAPrelaunchHelper : IPackageExecutionStateChangeNotification
	{
		private static readonly ILogger logger = LoggerFactory.LoggerInstance;

		/// <summary>
		/// The desktop app's package and its application user model id.
		/// </summary>
		private const string packageFullName = "SOLRATRA.DesktopApp_1.0.0.0_x64__solratra";
		private const string appUserModelId = "SOLRATRA.DesktopApp_solratra!App";

		private static SOLRATRAPrelaunchHelper instance;

		private readonly IApplicationActivationManager activationManager;

		private PACKAGE_EXECUTION_STATE packageState;

		/// <summary>
		/// Created on the first read and kept for the process, so the package state registration in
		/// the constructor happens once.
		/// </summary>
		public static SOLRATRAPrelaunchHelper Instance => instance ?? (instance = new SOLRATRAPrelaunchHelper());

		private SOLRATRAPrelaunchHelper()
		{
			// Creating the ComImport class makes the COM object from its class id, and the cast
			// asks it for the interface; if the interface is missing, the cast throws
			// InvalidCastException.
			activationManager = (IApplicationActivationManager)new ApplicationActivationManager();
			var packageDebugSettings = (IPackageDebugSettings)new PackageDebugSettings();
			// The state is read before registering, so packageState already holds a value before
			// the first callback arrives.
			packageDebugSettings.GetPackageExecutionState(packageFullName, out packageState);
			packageDebugSettings.RegisterForPackageStateChanges(packageFullName, this, out uint cookie);
		}

		/// <summary>
		/// Any other last known state reads as false.
		/// </summary>
		public bool IsAppRunningInForeground() => packageState == PACKAGE_EXECUTION_STATE.PES_RUNNING;

		public void LaunchAppInForeground()
		{
			// No arguments and default options are passed; a failing HRESULT surfaces as a COM
			// exception, so the log line runs only after a successful activation.
			activationManager.ActivateApplication(appUserModelId, null, ACTIVATEOPTIONS.AO_NONE, out uint processId);
			logger?.WriteLine($"Prelauncher: app activated, process {processId}");
		}

		int IPackageExecutionStateChangeNotification.OnStateChanged(string pszPackageFullName, PACKAGE_EXECUTION_STATE pesNewState)
		{
			logger?.WriteLine($"Prelauncher: {pszPackageFullName} is {pesNewState}");
			packageState = pesNewState;
			// Zero is S_OK, the HRESULT that tells the caller the notification was handled.
			return 0;
		}
	}

	/// <summary>
	/// Methods bind to the interface's vtable slots in declaration order after IUnknown's, so only
	/// the first slot, the one that is called, needs declaring.
	/// </summary>
	[ComImport, Guid("2e941141-7f97-4756-ba1d-9decde894a3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	interface IApplicationActivationManager
	{
		void ActivateApplication([In, MarshalAs(UnmanagedType.LPWStr)] string appUserModelId, [In, MarshalAs(UnmanagedType.LPWStr)] string arguments, [In] ACTIVATEOPTIONS options, [Out] out uint processId);
	}

	[ComImport, Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]
	class ApplicationActivationManager
	{
	}

	/// <summary>
	/// Only the last three slots are called; the ones before keep the interface's slot order.
	/// </summary>
	[ComImport, Guid("F27C3930-8029-4AD1-94E3-3DBA417810C1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	interface IPackageDebugSettings
	{
		void EnableDebugging([MarshalAs(UnmanagedType.LPWStr)] string packageFullName, [MarshalAs(UnmanagedType.LPWStr)] string debuggerCommandLine, IntPtr environment);
		void DisableDebugging([MarshalAs(UnmanagedType.LPWStr)] string packageFullName);
		void Suspend([MarshalAs(UnmanagedType.LPWStr)] string packageFullName);
		void Resume([MarshalAs(UnmanagedType.LPWStr)] string packageFullName);
		void TerminateAllProcesses([MarshalAs(UnmanagedType.LPWStr)] string packageFullName);
		void SetTargetSessionId(uint sessionId);
		void EnumerateBackgroundTasks([MarshalAs(UnmanagedType.LPWStr)] string packageFullName, out uint taskCount, out IntPtr taskIds, out IntPtr taskNames);
		void ActivateBackgroundTask(IntPtr taskId);
		void StartServicing([MarshalAs(UnmanagedType.LPWStr)] string packageFullName);
		void StopServicing([MarshalAs(UnmanagedType.LPWStr)] string packageFullName);
		void StartSessionRedirection([MarshalAs(UnmanagedType.LPWStr)] string packageFullName, uint sessionId);
		void StopSessionRedirection([MarshalAs(UnmanagedType.LPWStr)] string packageFullName);
		void GetPackageExecutionState([MarshalAs(UnmanagedType.LPWStr)] string packageFullName, out PACKAGE_EXECUTION_STATE packageExecutionState);
		void RegisterForPackageStateChanges([MarshalAs(UnmanagedType.LPWStr)] string packageFullName, IPackageExecutionStateChangeNotification notification, out uint cookie);
		void UnregisterForPackageStateChanges(uint cookie);
	}

	[ComImport, Guid("B1AEC16F-2383-4852-B0E9-8F0B1DC66B4D")]
	class PackageDebugSettings
	{
	}
}

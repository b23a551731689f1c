/*
 * Reacts to discovery reporting a device connected for the first time by launching the app or
 * telling clients about it. If the prelaunch helper says the app is in the foreground, it launches
 * directly. Otherwise it raises LaunchAppInForegroundEvent for RPC clients to handle.
 */
using SOLRATRA.FX.DeviceDiscovery.Win32.Classes;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;
using SOLRATRA.RPC.Win32;
using SOLRATRA.RPC.Win32.Interfaces;
using System;
using System.Collections.Generic;

namespace SOLRATRA.Background.Server.Classes
{
	public class SOLRATRALaunchHelper : MarshalByRefObject, IRPCLaunchManagerServer
	{

		private static readonly ILogger logger = LoggerFactory.LoggerInstance;



		#region Fields

		SOLRATRAPrelaunchHelper _solratraPrelaunchHelper;

		BRATADEXDeviceDiscovery _bratadexDeviceDiscovery;

		#endregion


		#region Constructors

		public SOLRATRALaunchHelper()
		{
			this._solratraPrelaunchHelper = SOLRATRAPrelaunchHelper.Instance;

			this._bratadexDeviceDiscovery = BRATADEXDeviceDiscovery.Instance;

			this._bratadexDeviceDiscovery.NewDeviceConnectedForFirstTime += this._bratadexDeviceDiscovery_NewDeviceConnectedForFirstTime;
		}
		#endregion

		#region Callbacks

		private void _bratadexDeviceDiscovery_NewDeviceConnectedForFirstTime(List<string> deviceList)
		{
			logger?.WriteLine("Prelauncher: New device registered");
			if (this._solratraPrelaunchHelper.IsAppRunningInForeground())
			{
				this.LaunchAppInForeground();
			}
			else
			{
                // Only a list of exactly one device passes that device's name: ["X"] gives "X",
                // while null, empty or ["X", "Y"] give an empty string.
                LaunchAppInForegroundEvent?.Invoke(this, deviceList == null || deviceList.Count == 0 || deviceList.Count > 1 ? string.Empty : deviceList[0]);
            }
		}

		#endregion


		#region IRPCServerBase implementation 

		public void ClientAtteched(IRPCClientBase iRPCClientBase)
		{
		}

		public void ClientDetached(IRPCClientBase iRPCClientBase)
		{
		}

		#endregion

		#region IRPCLaunchManagerServer implementation 

		public event IRPCLaunchManagerServer.LaunchAppInForegroundEventHandler LaunchAppInForegroundEvent;

		public void LaunchAppInForeground()
		{
			// Reachable through the RPC interface as well as from the discovery callback; both
			// paths end in the prelaunch helper.
			this._solratraPrelaunchHelper.LaunchAppInForeground();
		}

		#endregion

	}
}

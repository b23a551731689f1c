using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using System.Windows.Forms;
using SOLRATRA.Background.Server.Classes.GameShift;
using SOLRATRA.Background.Server.Classes.PM;
using SOLRATRA.Background.Server.GraphicsAmplifier;
using SOLRATRA.Common.Remoting;
using SOLRATRA.FX.DeviceDiscovery.Win32.Classes;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;
using SOLRATRA.RPC.Win32.Interfaces;
using SOLRATRA.RPC.Win32.PM;

namespace SOLRATRA.Background.Server.Classes
{
	/// <summary>
	/// The background server's start: creates the servers on the UI thread and publishes each one
	/// over IPC as ipc://SOLRATRA_Background_Server/&lt;its interface's name&gt; for the life of the
	/// process.
	/// </summary>
	public class CustomApplicationContext : ApplicationContext
	{
		public const string PortName = "SOLRATRA_Background_Server";

		private static readonly ILogger logger = LoggerFactory.LoggerInstance;

		private readonly RemotingServiceClass remotingService = new RemotingServiceClass();

		private readonly PowerManagementServer powerManagementServer;
		private readonly GraphicsAmplifierScanCodeListener graphicsAmplifierScanCodeListener;

		private readonly ClientSponsor sponsor = new ClientSponsor();

		public CustomApplicationContext()
		{
			// A second instance finds the port taken and stops here, before it creates anything
			// (where the named mutex of Program is only seen by its own process).
			try
			{
				remotingService.Start(PortName);
			}
			catch (Exception ex)
			{
				logger?.WriteError("Background server: another instance holds the IPC port", null, ex.ToString());
				Environment.Exit(1);
			}

			// Discovery and the power server capture the UI thread's context, so it goes in first.
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

			new BRATADEXDeviceDiscovery();

			// Created before the first discovery pass, so it hears of devices connected for the
			// first time.
			var launchHelper = new SOLRATRALaunchHelper();
			var alienFXAPIServer = new AlienFXAPIServer();
			powerManagementServer = new PowerManagementServer();
			var gkModeManagerServer = new GKModeManagerServer();
			var fxNotifier = new FXNotifier();

			graphicsAmplifierScanCodeListener = new GraphicsAmplifierScanCodeListener();
			graphicsAmplifierScanCodeListener.Initialize();

			publish(alienFXAPIServer, nameof(IRPCAlienFXAPIServer), typeof(IRPCAlienFXAPIServer));
			publish(powerManagementServer, nameof(IRPCPowerManagementServer), typeof(IRPCPowerManagementServer));
			publish(gkModeManagerServer, nameof(IRPCGKModeNotifierServer), typeof(IRPCGKModeNotifierServer));
			publish(launchHelper, nameof(IRPCLaunchManagerServer), typeof(IRPCLaunchManagerServer));
			publish(fxNotifier, nameof(FXNotifier), typeof(FXNotifier));

			logger?.WriteLine($"Background server: servers published on ipc://{PortName}");
		}

		/// <summary>
		/// The sponsor renews every published object's lease, so each lives as long as the process.
		/// </summary>
		private void publish(MarshalByRefObject server, string uri, Type type)
		{
			RemotingServices.Marshal(server, uri, type);
			sponsor.Register(server);
		}
	}
}

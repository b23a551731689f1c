using System;
using System.Windows.Forms;
using SOLRATRA.Macro.Engine.Classes;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;
using GraphicsAmplifier.Domain.Classes.Helpers;

namespace SOLRATRA.Background.Server.GraphicsAmplifier
{
	public class GraphicsAmplifierScanCodeListener : Form
	{

		#region Field
		private static readonly ILogger logger = LoggerFactory.LoggerInstance;

		/// <summary>
		/// Used for avoiding reentrant processing.
		/// </summary>
		private bool processingRawInput = false;

		#endregion

		#region Constructor


		/// <summary>
		/// Default constructor
		/// </summary>
		public GraphicsAmplifierScanCodeListener()
		{

		}
		#endregion
		#region Methods
		/// <summary>
		/// Starts monitoring scan codes when the GA driver is installed but not registered.
		/// </summary>
		public void Initialize()
		{
			// Check if GA driver is installed
			if (GraphicsAmplifierRegistryHelper.IsGraphicsAmplifierInstalled())
			{
				// Check if GA driver is registered
				if (GraphicsAmplifierRegistryHelper.IsGraphicsAmplifierRegistered() == false)
				{
					logger?.WriteLine("GraphicsAmplifierScanCodeListener: Start monitoring scan codes in background server process");

					// The handler is attached before the engine starts, so no early input is lost.
					MacroEngine.KeyboardRawInputEvent += this.onKeyboardRawInputEvent;

					MacroEngine.Initialize();
				}
			}
		}

				/// <summary>
		/// Internal raw input
		/// </summary>
		private void onKeyboardRawInputEvent(UInt16 makeCode, UInt16 flags, UInt16 vKey, uint message, uint extraInformation, long timeStamp)
		{
			// Drops input that arrives while a previous event is still being handled, such as
			// input raised during registration.
			if (processingRawInput)
			{
				return;
			}

			try
			{
				processingRawInput = true;
				// Only this exact flag and scan code combination means the amplifier was
				// connected.
				if ((flags == 0x02) && (makeCode == 0x3F))
				{
					this.graphicsAmplifierConnected();
				}
			}
			finally
			{
				processingRawInput = false;
			}
		}

		/// <summary>
		/// Used when the GA is connected to register it as an FX device.
		/// </summary>
		private void graphicsAmplifierConnected()
		{
			logger?.WriteLine("GraphicsAmplifierScanCodeListener.graphicsAmplifierConnected: Connected scan code received in background server process");

			// Registration errors are logged and swallowed so the input handler keeps running.
			try
			{
				GraphicsAmplifierUACRegistryHelper.RegisterGraphicsAmplifierFXDevice();
			}
			catch (Exception exc)
			{
				logger?.WriteError("GraphicsAmplifierScanCodeListener.graphicsAmplifierConnected: Exception", null, exc.ToString());
			}
		}
		#endregion
	}
}

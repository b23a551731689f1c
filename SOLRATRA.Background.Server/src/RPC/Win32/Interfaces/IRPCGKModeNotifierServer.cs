namespace SOLRATRA.RPC.Win32.Interfaces
{
	/// <summary>
	/// GameShift: its value and support, the G-key and the system's suspend and shutdown.
	/// </summary>
	public interface IRPCGKModeNotifierServer : IRPCServerBase
	{
		delegate void GKModeChangedEventHandler(object sender);

		event GKModeChangedEventHandler SystemShutdownEvent;

		event GKModeChangedEventHandler SystemSuspendedEvent;

		event GKModeChangedEventHandler GKeyPressedEvent;

		void SetGameShiftValue(bool isEnabled);

		bool ReadGameShiftValue();

		bool IsGameShiftWMISupported();
	}
}

namespace SOLRATRA.RPC.Win32.Interfaces
{
	/// <summary>
	/// Brings the desktop app forward, or tells clients a device wants it.
	/// </summary>
	public interface IRPCLaunchManagerServer : IRPCServerBase
	{
		/// <summary>
		/// Carries the name of the device connected for the first time, or an empty string.
		/// </summary>
		delegate void LaunchAppInForegroundEventHandler(object sender, string deviceName);

		event LaunchAppInForegroundEventHandler LaunchAppInForegroundEvent;

		void LaunchAppInForeground();
	}
}

using SOLRATRA.Common.Enums;

namespace SOLRATRA.RPC.Win32.Interfaces
{
	/// <summary>
	/// The lighting API: devices, their LEDs and colour commands, as JSON.
	/// </summary>
	public interface IRPCAlienFXAPIServer : IRPCServerBase
	{
		/// <summary>
		/// Both lists are JSON arrays of devices.
		/// </summary>
		delegate void DeviceAddOrRemovedEventHandler(object sender, string addedDevices, string removedDevices);

		event DeviceAddOrRemovedEventHandler DeviceAddOrRemovedEvent;

		string AllDevices();

		string GetLeds(string vid, string pid, string model, int instance);

		void ProcessColorCommand(string json);

		string GetConfigurationValue(RPCConfigurationValues configurationValue);

		void SetConfigurationValue(RPCConfigurationValues configurationValue, string value);
	}
}

using SOLRATRA.RPC.Win32.Interfaces;

namespace SOLRATRA.RPC.Win32.PM
{
	/// <summary>
	/// Power plans and the power and lighting state; plan and setting ids are GUID strings.
	/// </summary>
	public interface IRPCPowerManagementServer : IRPCServerBase
	{
		delegate void IsAlienFxOnChangedEventHandler(object sender, bool isAlienFxOn);

		delegate void IsOnBatteryChangedEventHandler(object sender, bool isOnBattery);

		delegate void KbAlienFxChangedEventHandler(object sender);

		event IsAlienFxOnChangedEventHandler IsAlienFxOnChangedEvent;

		event IsOnBatteryChangedEventHandler IsOnBatteryChangedEvent;

		event KbAlienFxChangedEventHandler KbAlienFxChangedEvent;

		bool CreateNewPowerPlan(string defaultPowerPlanId, string newPowerPlanName);

		bool RenamePowerPlan(string targetPowerPlanId, string newPowerPlanName);

		bool DeletePowerPlan(string targetPowerPlanId);

		/// <summary>
		/// The JSON is a list of (setting id, AC index, DC index).
		/// </summary>
		bool SavePowerPlanSettingsValues(string targetPowerPlanId, string json);

		bool ActivatePowerPlan(string targetPowerPlanId);

		bool IsOnBattery();

		bool IsAlienFxOn();

		bool IsDesktopPlatform();
	}
}

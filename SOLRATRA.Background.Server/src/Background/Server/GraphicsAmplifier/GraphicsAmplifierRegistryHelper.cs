using Microsoft.Win32;

namespace SOLRATRA.Background.Server.GraphicsAmplifier
{
	public static class GraphicsAmplifierRegistryHelper
	{

		/// <summary>
		/// Its Version value shows that the driver is installed.
		/// </summary>
		private const string keyName = @"SOFTWARE\Cyberel\GraphicsAmplifier";

		/// <summary>
		/// If this key exists, the amplifier is already registered as an FX device.
		/// </summary>
		private const string graphicsAmplifierRegistryKey = @"SOFTWARE\Cyberel\System\BRATADEXCapableDevices\2.0\{BB836E04-4505-41A8-990C-9D2BD35EA33B}";

		/// <summary>
		/// Usado para saber se o GA está registrado como dispositivo FX.
		/// </summary>
		public static bool IsGraphicsAmplifierRegistered()
		{
			// Opened read-only; a missing key gives null, which means not registered.
			using (RegistryKey registryKeyGA = Registry.LocalMachine.OpenSubKey(graphicsAmplifierRegistryKey, false))
			{
				if (registryKeyGA != null)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Uso para saber se o driver do GA está instalado.
		/// </summary>
		public static bool IsGraphicsAmplifierInstalled()
		{
			using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(keyName, false))
			{
				if (registryKey != null)
				{
					// The key alone is not enough; the Version value must be present as well.
					if (registryKey.GetValue("Version") != null)
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}

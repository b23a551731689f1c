/*
 * Reads and writes two SDK flags stored as DWORD values under one current-user registry key, using
 * the 64-bit view. The engaged flag is read fresh on every call. The enabled flag is cached and
 * only reread after SetAlienFXSDKRegistry marks it stale. No method here creates the key itself,
 * so when it is absent writes do nothing and reads fall back to defaults.
 */
using Microsoft.Win32;
using System;

namespace SOLRATRA.Background.Server.Classes
{
	/// <summary>
	/// Used for disablign the BRATADEX SDK.
	/// </summary>
	public class AlienFXSDKStatusMonitor
	{
		private static RegistryKey regKey;

		private const string solratraKey = "SOFTWARE\\Cyberel\\Cyberel Command Center";

		private const string isAlienFXSDKEnabledKey = "IsAlienFXSDKEnabled";

		private const string isAlienFXSDKEngagedKey = "IsAlienFXSDKEngaged";

		public static bool IsSDKEngaged()
		{
			bool result = false;
			try
			{
				using (RegistryKey readBaseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
				{
					using RegistryKey solratraKeyRegistry = readBaseKey.OpenSubKey(solratraKey, true);

					if (solratraKeyRegistry != null)
					{
						// A missing value gives false, since Convert.ToBoolean of null is false.
						// Any nonzero DWORD gives true, and an exception leaves false.
						result = Convert.ToBoolean(solratraKeyRegistry.GetValue(isAlienFXSDKEngagedKey));
					}
				}	
			}
			catch
			{

			}

			return result;
		}

		private static bool isSDKEnabled = true;

		/// <summary>
		/// Starts true so the first IsSDKEnabled call reads the registry; it is cleared only after
		/// a read attempt completes without an exception.
		/// </summary>
		private static bool bratadexValueNeedsToBeReloaded = true;

		public static bool IsSDKEnabled()
		{
			if (!bratadexValueNeedsToBeReloaded)
			{
				return isSDKEnabled;
			}

			try
			{
				using (RegistryKey currentUserKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
				{
					using RegistryKey solratraKeyRegistry = currentUserKey.OpenSubKey(solratraKey, true);
					if (solratraKeyRegistry != null)
					{
						var value = solratraKeyRegistry.GetValue(isAlienFXSDKEnabledKey);

						// A missing value is written as 1 and treated as enabled.
						if (value == null)
						{
							createRegistry(1);
							isSDKEnabled = true;
						}
						else
						{
							isSDKEnabled = Convert.ToBoolean(value);
						}
					}

					bratadexValueNeedsToBeReloaded = false;
				}

				return isSDKEnabled;
			}
			catch
			{

			}

			// Reached only when the read throws; the reload flag stays set, so the next call tries
			// the registry again.
			return true;
		}

		public static void SetAlienFXSDKRegistry(string value)
		{
			using (RegistryKey currentUserKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
			{
				bool isEnable;
				bool.TryParse(value, out isEnable);

				using RegistryKey solratraKeyRegistry = currentUserKey.OpenSubKey(solratraKey, true);
				if (solratraKeyRegistry != null)
				{
					if (solratraKeyRegistry.GetValue(isAlienFXSDKEnabledKey) == null)
					{
						// "true" writes 1 and "false" writes 0, and anything unparsable writes 0.
						createRegistry(Convert.ToInt32(isEnable));
					}
					else
					{
						solratraKeyRegistry.SetValue(isAlienFXSDKEnabledKey, Convert.ToInt32(isEnable), RegistryValueKind.DWord);
					}
				}
				// Set even when the key is missing, forcing the next IsSDKEnabled call to reread;
				// registry errors in this method reach the caller.
				bratadexValueNeedsToBeReloaded = true;
			}
		}

		public static void SetAlienFXSDKEngaged(string value)
		{
			// Unparsable text leaves false, so it is stored as 0; this flag has no cache to reset.
			bool.TryParse(value, out bool isEngaged);

			using (RegistryKey currentUserKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
			{
				using RegistryKey solratraKeyRegistry = currentUserKey.OpenSubKey(solratraKey, true);
				solratraKeyRegistry?.SetValue(isAlienFXSDKEngagedKey, Convert.ToInt32(isEngaged), RegistryValueKind.DWord);
			}
		}

		private static void createRegistry(int value)
		{
			using (regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
			{
				using RegistryKey solratraKeyRegistry = regKey.OpenSubKey(solratraKey, true);
				if (solratraKeyRegistry == null)
					return;

				solratraKeyRegistry.SetValue(isAlienFXSDKEnabledKey, value, RegistryValueKind.DWord);
			}
		}
	}
}

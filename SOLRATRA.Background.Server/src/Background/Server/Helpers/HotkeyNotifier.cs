/*
 * Turns raw keyboard input from the macro engine into two events, one per virtual key code,
 * exposed through a static instance.
 */
using SOLRATRA.Macro.Engine.Classes;
using System;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;

namespace SOLRATRA.Background.Server.Helpers
{
	public class HotkeyNotifier
	{
		public event Action GKModeHotkeyEvent;

		public event Action AlienFxHotkeyEvent;

		#region fields
		private static HotkeyNotifier instance;

		private ILogger logger = LoggerFactory.LoggerInstance;
		#endregion

		#region Properties
		public static HotkeyNotifier Instance
		{
			get
			{
				return instance;
			}
		}
		#endregion

		#region Constructor
		public HotkeyNotifier()
		{
			// Instance is whichever object was built last and stays null until one is. Input is
			// hooked only if MacroEngine.Initialize returns true.
			instance = this;

			if (MacroEngine.Initialize())
			{
				MacroEngine.KeyboardRawInputEvent += MacroEngine_KeyboardRawInputEvent;
			}
		}

		#endregion
		#region Methods

		private void MacroEngine_KeyboardRawInputEvent(UInt16 makeCode, UInt16 flags, UInt16 vKey, UInt32 message, UInt32 extraInformation, long timeStamp)
		{
			// Input with the lowest flag bit clear is ignored before the key code is looked at.
			if ((flags & 0x0001) == 0)
			{
				return;
			}

			if (vKey == 0x80)
			{
				this.GKModeHotkeyEvent?.Invoke();
			}
			else if (vKey == 0x81)
			{
				this.AlienFxHotkeyEvent?.Invoke();
			}
		}

		#endregion
	}
}

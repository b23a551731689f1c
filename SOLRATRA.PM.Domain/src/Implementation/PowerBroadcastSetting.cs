/*
 * Turns a power-setting notification into an object. PowerBroadcastSetting copies the fixed header
 * from unmanaged memory, then reads the bytes after it as an int index or as a Guid, depending on
 * the declared data length. PowerBroadcastStatusChange is built from a setting Guid alone and
 * always reports -1 as its index.
 */
namespace SOLRATRA.PM.Domain.Implementation
{
	using System;
	using System.Runtime.InteropServices;

	using SOLRATRA.PM.Domain.Interfaces;

	public class PowerBroadcastSetting : IPowerBroadcastSetting
	{
		private SettingsWatcherAPIMap.POWERBROADCAST_SETTING core;
		private int currentIndex;
		private Guid id;

		private bool hasCurrentIndex
		{
            get
            {
                // A 4-byte payload is read as the current index.
                return this.core.DataLength == Marshal.SizeOf(typeof(Int32));
            }
		}
		private bool hasId
		{
            get
            {
                // A 16-byte payload is read as a Guid; any other length leaves CurrentIndex at 0
                // and Id at Guid.Empty.
                return this.core.DataLength == Marshal.SizeOf(typeof(Guid));
            }
		}

		#region IPowerBroadcastSetting Members
		public Guid Setting
		{
			get
			{
				return this.core.PowerSetting;
			}
		}

		public int CurrentIndex
		{
			get { return this.currentIndex; }
		}

		public Guid Id
		{
			get { return this.id; }
		}

		#endregion

		private void extractCore(IntPtr lParam)
		{
			this.core = (SettingsWatcherAPIMap.POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(SettingsWatcherAPIMap.POWERBROADCAST_SETTING));
		}

		private void extractData(IntPtr lParam)
		{
			// The payload starts right after the marshalled header, so its address is lParam plus
			// the header size.
			IntPtr dataOffset = new IntPtr(lParam.ToInt64() + Marshal.SizeOf(this.core));
			if (this.hasCurrentIndex)
			{
				this.currentIndex = (int) Marshal.PtrToStructure(dataOffset, typeof(int));
			}
			else if (this.hasId)
			{
				this.id = (Guid) Marshal.PtrToStructure(dataOffset, typeof(Guid));
			}
		}

		public PowerBroadcastSetting(IntPtr lParam)
		{
			// The header must be read first, because extractData needs its DataLength.
			this.extractCore(lParam);
			this.extractData(lParam);
		}
	}

	public class PowerBroadcastStatusChange : IPowerBroadcastSetting
	{
		public PowerBroadcastStatusChange(Guid setting)
		{
			this.Setting = setting;
		}

		public Guid Setting
		{
			get; set;
		}

		public int CurrentIndex
		{
			get
			{
				return -1;
			}
		}
		
		public Guid Id
		{
			get; set;
		}
	}
}

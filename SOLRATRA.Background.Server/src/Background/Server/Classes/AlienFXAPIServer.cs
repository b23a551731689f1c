/*
 * Serves lighting requests from RPC clients over a cached list of connected devices that it keeps
 * in step with discovery. The device-change callback adds and drops entries in that same list and
 * reports the difference as JSON arrays. Queries and color commands find a device by VID, PID,
 * model and instance while holding a lock on the list. Color commands are decoded, checked against
 * the SDK enabled flag and played as a one-action looping animation on a background task.
 */
using SOLRATRA.Common;
using SOLRATRA.Common.Enums;
using SOLRATRA.FX.Core.Colors;
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Device;
using SOLRATRA.FX.Core.Lighting;
using SOLRATRA.FX.DeviceDiscovery.Win32.Classes;
using SOLRATRA.RPC.Win32;
using SOLRATRA.RPC.Win32.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SOLRATRA.Background.Server.Classes
{
	public class AlienFXAPIServer : MarshalByRefObject, IRPCAlienFXAPIServer
	{
		#region Fields

		/// <summary>
		/// ProcessColorCommand only queues work on this factory and returns before the command is
		/// applied; the scheduler is built with a level of 1.
		/// </summary>
		readonly TaskFactory _taskfactory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(1));

		BRATADEXDeviceDiscovery _bratadexDeviceDiscovery;

		/// <summary>
		/// This list is the lock object for every member. It is assigned only in the constructor
		/// and changed in place afterwards, so all locks share one instance.
		/// </summary>
		IList<SOLRATRA.FX.Core.Common.IDeviceManager> _allDevices;

		FXNotifier fxNotifier;
		#endregion

		#region Properties

		#endregion 

		#region Events 

		public event IRPCAlienFXAPIServer.DeviceAddOrRemovedEventHandler DeviceAddOrRemovedEvent;

		public event Action SDKReleased;

		#endregion



		#region Constructors

		public AlienFXAPIServer()
		{
			_bratadexDeviceDiscovery = BRATADEXDeviceDiscovery.Instance;
	
			_bratadexDeviceDiscovery.DeviceAddOrRemoved += this.onDeviceAddOrRemoved;

			_bratadexDeviceDiscovery.Discover();

			// A null list becomes an empty one; otherwise ToList gives the server its own copy
			// holding only connected devices.
			_allDevices = _bratadexDeviceDiscovery.AllDevices;
			if (_allDevices == null)
			{
				_allDevices = new List<IDeviceManager>();
			}
			else
			{
				_allDevices = _allDevices.Where((d) => d.IsConnected).ToList();
			}
		}

		#endregion 

		#region Methods


		#region IRPCAlienFXAPIServer implementation 

		public string AllDevices()
		{
			lock (_allDevices)
			{
				return JsonConvert.SerializeObject(_allDevices);
			}
		}

		public string GetLeds(string vid, string pid, string model, int instance)
		{
			IList<Led> leds = new List<Led>();

			lock (_allDevices)
			{
				// The first device matching all four keys wins. With no match, or no lighting
				// manager, the result is "[]".
				var device = _allDevices.FirstOrDefault((d) => d.VID == vid && d.PID == pid && d.Model == model && d.Instance == instance);
																

				if (device != null)
				{
					if (device.LightingManager != null)
					{
						device.LightingManager.GetLeds(out leds);
					}
				}
			}

			// Macro-mode LEDs and power status LEDs are dropped, and serializing runs after the
			// lock is released.
			return JsonConvert.SerializeObject(leds.Where((l) => l.Capabilities.IsMacroModeAttached == false && l.Capabilities.IsPowerStatusLED == false).ToList());
		}

		public void ProcessColorCommand(string json)
		{
			_taskfactory.StartNew(() =>
			{
				// Any exception, bad JSON included, is caught and discarded, so callers are never
				// told that a command failed.
				try
				{
					var colorCommandDeviceObject = JsonConvert.DeserializeObject<ColorCommandDeviceObject>(json);

					// Temporary release
					if (colorCommandDeviceObject.ColorCommand.Action == BRATADEX_ActionType.Release)
					{
						// Release is handled before the enabled check, so it reaches the notifier
						// even while the SDK is disabled, and it plays nothing.
						if (this.fxNotifier == null)
						{
							this.fxNotifier = FXNotifier.Instance;
						}

						this.fxNotifier?.SDKReleased();

						return;
					}

					if (!AlienFXSDKStatusMonitor.IsSDKEnabled())
					{
						return;
					}

					IDeviceManager device;

					lock (_allDevices)
					{
						device = _allDevices.FirstOrDefault((d) => d.VID == colorCommandDeviceObject.VID && d.PID == colorCommandDeviceObject.PID && d.Model == colorCommandDeviceObject.Model && d.Instance == colorCommandDeviceObject.Instance);
					}


					if (device != null)
					{
						if (device.LightingManager != null)
						{
							ILightingManager lightingManager = device.LightingManager;

							Animation animation = new Animation();
							animation.ID = ushort.MaxValue;

							LightingAction action = new LightingAction();
							// Morph and Pulse map to their own effects; every other action type
							// plays as a solid color.
							if (colorCommandDeviceObject.ColorCommand.Action == BRATADEX_ActionType.Morph)
							{
								action.Effect = Effect.Morph;
							}
							else if (colorCommandDeviceObject.ColorCommand.Action == BRATADEX_ActionType.Pulse)
							{
								action.Effect = Effect.Pulse;
							}
							else
							{
								action.Effect = Effect.Solid;
							}

							action.Color = colorCommandDeviceObject.ColorCommand.Colors.ToArray();

							if (action.Color != null && action.Color.Length > 0)
							{
								// Brightness is the first color's alpha scaled to 0–100 with
								// integer division: alpha 128 gives 100*128/255 = 50, and 255
								// gives 100. With no colors it is 100.
								UInt32 alfa = (action.Color[0] & 0xFF000000) >> 24;
								action.Brightness = (int)(((UInt32)100 * alfa) / 255);
							}
							else
							{
								action.Brightness = 100;
							}

							// Duration is always 0 and tempo is the enum's numeric value; the
							// sequence loops over only the command's LED ids.
							action.Duration = 0;
							action.Tempo = (int)colorCommandDeviceObject.ColorCommand.Tempo;

							Sequence sequence = new Sequence();
							sequence.Actions = new List<LightingAction>();
							sequence.Actions.Add(action);
							sequence.IsLooped = true;
							sequence.LEDs = colorCommandDeviceObject.LedIds;
							sequence.PlayOnEvent = PlayOnEvent.None;

							animation.Sequence = new List<Sequence>();
							animation.Sequence.Add(sequence);

							lightingManager.PlayAnimation(animation);
						}
					}
				}
				catch (Exception)
				{
				}

			});
		}

		/// <summary>
		/// The SDK configuration values, read as "True" or "False".
		/// </summary>
		public string GetConfigurationValue(RPCConfigurationValues configurationValue)
		{
			// Any value other than IsAlienFXSDKEngaged reports the enabled flag, which is the same
			// split SetConfigurationValue uses.
			return (configurationValue == RPCConfigurationValues.IsAlienFXSDKEngaged ? AlienFXSDKStatusMonitor.IsSDKEngaged() : AlienFXSDKStatusMonitor.IsSDKEnabled()).ToString();
		}

		public void SetConfigurationValue(RPCConfigurationValues configurationValue, string value)
		{
			if (configurationValue == RPCConfigurationValues.IsAlienFXSDKEngaged)
			{
				AlienFXSDKStatusMonitor.SetAlienFXSDKEngaged(value);
			}
			else
			{
				AlienFXSDKStatusMonitor.SetAlienFXSDKRegistry(value);
			}
		}

		#endregion

		#region IRPCServerBase implementation 

		public void ClientAtteched(IRPCClientBase iRPCClientBase)
		{
		}

		public void ClientDetached(IRPCClientBase iRPCClientBase)
		{
		}
		#endregion

		#region Callbacks

		private void onDeviceAddOrRemoved(object sender)
		{
			System.Collections.Generic.List<SOLRATRA.FX.Core.Common.IDeviceManager> currentDevices = _bratadexDeviceDiscovery.AllDevices;

			if (currentDevices != null)
			{
				// Discovery keeps a disconnected device in its list, or drops it once released, so a
				// cached device that is not among the connected ones counts as removed.
				var newconnectedDevices = currentDevices.Where((d) => d.IsConnected == true).ToList();

				List<IDeviceManager> deviceAdd = new List<IDeviceManager>();
				List<IDeviceManager> deviceRemove = new List<IDeviceManager>();

				// Example: cached {A, B} with {B, C} now connected adds C and removes A. The event
				// carries both as JSON arrays and is raised after the lock, even when both are
				// empty.
				lock (_allDevices)
				{
					foreach (var d in newconnectedDevices)
					{
						if (!this._allDevices.Contains(d))
						{
							this._allDevices.Add(d);
							deviceAdd.Add(d);
						}
					}

					// ToList copies the difference first, since the loop removes from the list it
					// came from; matching uses the devices' own equality.
					foreach (var d in this._allDevices.Except(newconnectedDevices).ToList())
					{
						this._allDevices.Remove(d);
						deviceRemove.Add(d);
					}
				}

				DeviceAddOrRemovedEvent?.Invoke(this, JsonConvert.SerializeObject(deviceAdd), JsonConvert.SerializeObject(deviceRemove));
			}
		}

		#endregion

		#endregion
	} //CLASS END

	class ColorCommand
	{
		public BRATADEX_ActionType Action { get; set; }

		/// <summary>
		/// ARGB colors
		/// </summary>
		public IList<UInt32> Colors { get; set; }

		public BRATADEX_DurationType Duration { get; set; }

		public BRATADEX_TempoType Tempo { get; set; }
	}

	/// <summary>
	/// This is the JSON payload of ProcessColorCommand. Its four device keys are matched exactly,
	/// and LedIds becomes the sequence's LED list.
	/// </summary>
	class ColorCommandDeviceObject
	{
		public string VID { get; set; }
		public string PID { get; set; }
		public string Model { get; set; }
		public Int32 Instance { get; set; }
		public IList<int> LedIds { get; set; }
		public ColorCommand ColorCommand { get; set; }
	}
}

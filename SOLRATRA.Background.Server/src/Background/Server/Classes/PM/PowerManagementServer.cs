/*
 * Runs a hidden Windows Forms window that serves power-plan operations to remote clients and
 * tracks two power broadcast settings: the power source and Settings.AlienFX. A settings watcher
 * built on this window receives messages through WndProc and the registered EventHandler. It calls
 * onPowerSourceChanged or onAlienFxChanged, which cache the new index and raise the matching
 * event. The create, rename, delete, save and activate calls parse string GUIDs and run under a
 * lock on the instance. They report success as a bool, turning any exception into false. Hotkey
 * presses from the shared HotkeyNotifier are relayed as KbAlienFxChangedEvent.
 */
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;
using SOLRATRA.PM.Core;
using SOLRATRA.PM.Domain.Implementation;
using SOLRATRA.PM.Domain.Interfaces;
using SOLRATRA.RPC.Win32.Interfaces;
using SOLRATRA.RPC.Win32.PM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Settings = SOLRATRA.PM.Domain.Implementation.Settings;
using SOLRATRA.Background.Server.Helpers;

namespace SOLRATRA.Background.Server.Classes.PM
{
    internal class PowerManagementServer : Form, IRPCPowerManagementServer, IRPCServerBase, IWindow
    {
        // core
        PowerPlanManager _powerPlanManager;
        ISettingsWatcher _settingsWatcher;
        SynchronizationContext _appUISynchronizationContext;

        #region implementation IWindow
        public WindowEventHandler EventHandler { get; set; }

        public IntPtr CoreHandle
        {
            get
            {
                return this.Handle;
            }
        }

        /// <summary>
        /// Replaces any previously registered handler; WndProc forwards every message to the latest
        /// one.
        /// </summary>
        public void RegisterEventHandler(IntPtr handle, WindowEventHandler function)
        {
            EventHandler = function;
        }

        #endregion

        #region IRPCPowerManagementServer

        /// <summary>
        /// Both caches hold Settings.undefinedIndex until a broadcast sets them; for the source, 0
        /// means AC and 1 battery, as IsOnBattery and the AC/DC index choice show.
        /// </summary>
        int _currentPowerSource = Settings.undefinedIndex;
        int _currentAlienFx = Settings.undefinedIndex;
        

        public event IRPCPowerManagementServer.IsAlienFxOnChangedEventHandler IsAlienFxOnChangedEvent;
        public event IRPCPowerManagementServer.IsOnBatteryChangedEventHandler IsOnBatteryChangedEvent;
        public event IRPCPowerManagementServer.KbAlienFxChangedEventHandler KbAlienFxChangedEvent;

        #endregion

        public void ClientAtteched(IRPCClientBase iRPCClientBase)
        {
            
        }

        public void ClientDetached(IRPCClientBase iRPCClientBase)
        {
            
        }
        public PowerManagementServer()
        {
            // create core handler(invisible);
            this.Visible = false;

            // save ref of ui sync context
            _appUISynchronizationContext = SynchronizationContext.Current;

            // create core services
            _powerPlanManager = ClassFactory.newPowerPlanManager();
            // The watcher receives this form as its IWindow, the window whose messages WndProc
            // hands to EventHandler.
            _settingsWatcher = ClassFactory.newSettingsWatcher(this);

            // run win therad
            _settingsWatcher.add(Settings.PowerSource, onPowerSourceChanged);
            _settingsWatcher.add(Settings.AlienFX, onAlienFxChanged);
            // start is posted to the captured context rather than called here, so it runs later on
            // that context's thread, after both callbacks have been added.
            _appUISynchronizationContext.Post((_) =>
            {
                _settingsWatcher.start();
            }, null);

            // Shares HotkeyNotifier.Instance when present, as GKModeManagerServer does.
            hotKeyNotifier = HotkeyNotifier.Instance == null ? new HotkeyNotifier() : HotkeyNotifier.Instance;
            hotKeyNotifier.AlienFxHotkeyEvent += Notifier_AlienFxHotkeyEvent;
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // listen win event
            if (this.EventHandler != null)
            {
                bool result = false;
                // The handler's result flag is not consulted; every message still reaches
                // base.WndProc.
                this.EventHandler(m.HWnd, m.Msg, m.WParam, m.LParam, ref result);
            }

            base.WndProc(ref m);
        }

        void onPowerSourceChanged(IPowerBroadcastSetting setting)
        {
            // A repeated broadcast with an unchanged index raises nothing.
            if (_currentPowerSource == setting.CurrentIndex) return;
            // source
            this._currentPowerSource = setting.CurrentIndex;
            IsOnBatteryChangedEvent?.Invoke(this, IsOnBattery());

            // The light setting is read from the active plan only while no broadcast for it has
            // set _currentAlienFx yet; once known, its own broadcast keeps it current.
            if (this._currentAlienFx != Settings.undefinedIndex) return;
            lock (this)
            {
                if (_powerPlanManager.ActivePlan != null)
                {
                    _powerPlanManager.SelectedPlan = _powerPlanManager.ActivePlan;
                    var alienFxSetting = _powerPlanManager.QuickSettings.FirstOrDefault(s => s.Id == Settings.AlienFX);
                    if (alienFxSetting != null)
                    {
                        // Source 0 picks the AC value and any other source the DC value; for
                        // example, on battery (1) with CurrentACIndex 1 and CurrentDCIndex 0,
                        // _currentAlienFx becomes 0 and IsAlienFxOn reports false.
                        var newValue = this._currentPowerSource == 0 ? alienFxSetting.CurrentACIndex : alienFxSetting.CurrentDCIndex;
                        if (newValue != _currentAlienFx)
                        {
                            _currentAlienFx = newValue;
                            IsAlienFxOnChangedEvent?.Invoke(this, IsAlienFxOn());
                        }
                    }

                }
            }
        }

        void onAlienFxChanged(IPowerBroadcastSetting setting)
        {
            if (_currentAlienFx == setting.CurrentIndex) return;
            // source
            this._currentAlienFx = setting.CurrentIndex;
            IsAlienFxOnChangedEvent?.Invoke(this, IsAlienFxOn());
        }

        public bool CreateNewPowerPlan(string defaultPowerPlanId, string newPowerPlanName)
        {
            bool result = false;
            // Both arguments must be non-empty; a malformed GUID throws in Guid.Parse and is
            // reported as false, as in the other plan methods.
            if (!(string.IsNullOrEmpty(defaultPowerPlanId) || string.IsNullOrEmpty(newPowerPlanName)))
            {
                lock (this)
                {
                    try
                    {
                        _powerPlanManager.create(Guid.Parse(defaultPowerPlanId), newPowerPlanName, false);
                        result = true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return result;
        }

        public bool RenamePowerPlan(string targetPowerPlanId, string newPowerPlanName)
        {
            bool result = false;
            if (!(string.IsNullOrEmpty(targetPowerPlanId) || string.IsNullOrEmpty(newPowerPlanName)))
            {
                lock (this)
                {
                    try
                    {
                        _powerPlanManager.rename(Guid.Parse(targetPowerPlanId), newPowerPlanName);
                        result = true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return result;
        }

        public bool DeletePowerPlan(string targetPowerPlanId)
        {
            bool result = false;
            if (!(string.IsNullOrEmpty(targetPowerPlanId)))
            {
                lock (this)
                {
                    try
                    {
                        _powerPlanManager.delete(Guid.Parse(targetPowerPlanId));
                        result = true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return result;
        }


        public bool SavePowerPlanSettingsValues(string targetPowerPlanId, string json)
        {
            bool result = false;

            if (!(string.IsNullOrEmpty(targetPowerPlanId) || string.IsNullOrEmpty(json)))
            {
                lock (this)
                {
                    try
                    {
                        // parse json
                        var settingValues = JsonConvert.DeserializeObject<IList<Tuple<Guid, int, int>>>(json);
                        var uuid = Guid.Parse(targetPowerPlanId);
                        // settingValues comes from a JSON array of objects with Item1 (a GUID),
                        // Item2 and Item3, the shape Json.NET uses for Tuple; JSON null gives a
                        // null list that throws here and returns false.
                        foreach (var settingValue in settingValues)
                        {
                            // result ends true if any single update returns true, and only then is
                            // the plan committed with update; for example, updates returning
                            // false, true, false still commit.
                            result |= _powerPlanManager.updateSetting(uuid, settingValue.Item1, settingValue.Item2, settingValue.Item3);
                        }

                        if (result) _powerPlanManager.update(uuid);
                    }
                    catch (Exception)
                    {
                        // An exception anywhere, including partway through the loop, reports
                        // false.
                        result = false;
                    }
                }
            }
            return result;
        }

        public bool ActivatePowerPlan(string targetPowerPlanId)
        {
            bool result = false;
            if (!(string.IsNullOrEmpty(targetPowerPlanId)))
            {
                lock (this)
                {
                    try
                    {
                        _powerPlanManager.activate(Guid.Parse(targetPowerPlanId));
                        result = true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return result;
        }

        public bool IsOnBattery()
        {
            lock (this)
            {
                // An unknown source is reported as battery until the first broadcast sets it.
                if (_currentPowerSource == Settings.undefinedIndex) return true;
                return (_currentPowerSource == 1);
            }
        }

        public bool IsAlienFxOn()
        {
            lock (this)
            {
                // An unknown state is reported as on.
                if (_currentAlienFx == Settings.undefinedIndex) return true;
                return (_currentAlienFx == 1);
            }
        }

        public bool IsDesktopPlatform()
        {
            return this._powerPlanManager.IsDesktop;
        }

        HotkeyNotifier hotKeyNotifier;

        private void Notifier_AlienFxHotkeyEvent()
        {
            this.KbAlienFxChangedEvent?.Invoke(this);
        }
    }
}

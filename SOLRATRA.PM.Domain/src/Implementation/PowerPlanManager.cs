/*
 * Manages power plans through injected collaborators: the plan repository lists, creates, renames
 * and deletes plans; the activator tracks and switches the active plan; the preferred repository
 * records plans as they are activated; and the power scheme holds the values shown for the plan
 * being edited. Edits go to the selected plan, which falls back to the active plan when none is
 * chosen. `update` and `cancel` act on every cached plan, and `saveAs` forks the selected plan
 * into a new one. The setters must be called before use, and `Scheme` must be set before `UacAPI`,
 * whose setter writes admin state into the scheme. `elevateUAC` obtains a COM object, gives it to
 * each plan and clears the need for admin rights.
 */
namespace SOLRATRA.PM.Domain.Implementation
{
    using System.Collections.Generic;
    using SOLRATRA.PM.Domain.Interfaces;
    using SOLRATRA.PM.Domain.Tools;
    using System;

    public class PowerPlanManager : IPowerPlanManager, IUacAware, IStealth
    {
        private IPowerScheme powerScheme;

        private IPowerPlanActivator powerPlanActivator;

        private IPowerPlanRepository powerPlanRepository;
    
        private IPreferredRepository preferredRepository;

        /// <summary>
        /// Null until `SelectedPlan` is assigned. `cancel` reads this field directly, not the
        /// property, so it never falls back to the active plan.
        /// </summary>
        private IPowerPlan selectedPlan;

        /// <summary>
        /// Built from `powerScheme` on the first read of `QuickSettings` and kept afterwards. A
        /// later `Scheme` assignment does not rebuild it.
        /// </summary>
        private IList<ISetting> quickSettings;

        /// <summary>
        /// Null means not yet computed. The getter fills it once, and
        /// `RefreshBatteryChargingDisabled` or the setter replace it.
        /// </summary>
        private bool? isBatteryChargingDisabled = null; // nullable, lazy property

        public List<Personality> Personalities
        {
            get
            {
                return Personality.Defaults;
            }
        }

        public IPowerScheme Scheme
        {
            get
            {
                return powerScheme;
            }
            set
            {
                this.powerScheme = value;
            }
        }

        public IPowerPlanActivator PowerPlanActivator
        {
            set
            {
                this.powerPlanActivator = value;
            }
        }

        public IPowerPlanRepository PowerPlanRepository
        {
            set
            {
                this.powerPlanRepository = value;
            }
        }

        public IPreferredRepository PreferredRepository
        {
            set
            {
                this.preferredRepository = value;
            }
        }

        public List<IPowerPlan> Plans
        {
            get
            {
                return this.powerPlanRepository.Plans;
            }
        }

        public List<IPowerPlan> PlansWithAll
        {
            get
            {
                // A new list is returned on each call, with the cached plans first and a freshly
                // built composite last, so changing it leaves the repository untouched.
                List<IPowerPlan> plans = new List<IPowerPlan>();
                foreach (IPowerPlan plan in Plans)
                {
                    plans.Add(plan);
                }
                plans.Add(AllPlansComposite);
                return plans;
            }
        }

        public List<IPowerPlan> PreferredPlans
        {
            get { return preferredRepository.PreferredPlans; }
        }

        public List<IPowerPlan> AdditionalPlans
        {
            get { return preferredRepository.AdditionalPlans; }
        }

        public IPowerPlan SelectedPlan
        {
            get
            {
                return selectedPlan ?? ActivePlan;
            }
            set
            {
                selectedPlan = value;
                // Loads the plan's values into the scheme, so the scheme always shows the plan
                // that was just selected.
                powerScheme.setCurrentValuesFrom(selectedPlan);
            }
        }

        /// <summary>
        /// Built fresh on every call from the current plan list and the selected plan.
        /// </summary>
        public IPowerPlan AllPlansComposite
        {
            get
            {
                // Each call captures the current plan list and the selected plan at that moment.
                return new PowerPlanComposite(Plans, SelectedPlan);
            }
        }

        public bool IsOnBatteries
        {
            get; set;
        }

        public bool IsPlugged
        {
            get
            {
                return !IsOnBatteries;
            }
            set
            {
                IsOnBatteries = !value;
            }
        }

        public int BatteryRemaining
        {
            get; set;
        }

        private string pcmodel = "default";

        public string PCModel
        {
            get { return pcmodel; }
            set { pcmodel = value; }
        }

        public PowerPlanManager()
        {
            // A new manager starts out treated as plugged in.
            IsOnBatteries = false;
        }

        public IList<ISetting> QuickSettings
        {
            get
            {
                if(this.quickSettings == null){
                    this.quickSettings = QuickSettingsFactory.newQuickSettingsList(powerScheme);
                }
                return this.quickSettings;
            }
        }

        public IPowerPlan ActivePlan
        {
            get
            {
                return powerPlanActivator.ActivePlan;
            }
        }

        public void activate(IPowerPlan plan)
        {
            powerPlanActivator.activate(plan);

            preferredRepository.add(plan);
        }

        public void activate(Guid powerPlanId)
        {
            // A plan known to the repository is activated and recorded. An ID that only matches a
            // default personality is activated by ID and not recorded, because there is no plan
            // object to add. Any other ID is ignored.
            if (powerPlanRepository.byPowerPlanId(powerPlanId) is IPowerPlan plan)
            {
                powerPlanActivator.activate(plan);
                preferredRepository.add(plan);
            }
            else if (Personality.Defaults.Find(p => p.Id == powerPlanId) is Personality defaultPersonality)
            {
                powerPlanActivator.activate(powerPlanId);
            }
        }

        public void activeChanged()
        {
            try
            {
                powerPlanActivator.selectActiveFrom(Plans);
            }
            catch
            {
                // Falls back to `allPlans`, which enumerates again through the API and replaces
                // the repository's cached list before the active plan is chosen.
                powerPlanActivator.selectActiveFrom(powerPlanRepository.allPlans());
            }

            // Runs after either branch, so the chosen active plan is always recorded.
            preferredRepository.add(ActivePlan);
        }

        public IPowerPlan create(Guid personality, string name, bool activatePowerPlan = true)
        {
            // The repository duplicates the personality's scheme, names it and adds it to its
            // cached list. `saveAs` passes false so the new plan is not activated.
            IPowerPlan newPowerPlan = powerPlanRepository.create(personality, name);
            if (activatePowerPlan)
            {
                activate(newPowerPlan);
            }
            return newPowerPlan;
        }

        public IPowerPlan getPlan(Guid id)
        {
            return powerPlanRepository.byPowerPlanId(id);
        }

        public bool hasPlan(Guid id)
        {
            // Checks only the repository's cached list.
            return getPlan(id) != null;
        }

        public void update()
        {
            foreach (IPowerPlan plan in Plans)
            {
                plan.update();
            }
            // Hands the active plan to the activator again after every plan has been updated.
            powerPlanActivator.activate(ActivePlan);
        }

        public void update(Guid powerPlanId)
        {
            IPowerPlan plan = powerPlanRepository.byPowerPlanId(powerPlanId);
            if (plan != null) {
                plan.update();

                // Only an active plan is handed back to the activator. Updating an inactive plan
                // leaves activation alone.
                if (plan.Active)
                {
                    powerPlanActivator.activate(plan);
                }
            }
        }

        public void cancel()
        {
            foreach (IPowerPlan plan in Plans) {
                plan.cancel();
            }
            powerScheme.setCurrentValuesFrom(selectedPlan);
        }

        public bool IsDirty
        {
            get
            {
                // Returns true at the first dirty plan. An empty list gives false.
                foreach (IPowerPlan plan in Plans)
                {
                    if (plan.IsDirty)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsDesktop {
            get{
                return SysInfoAPI.Platform == Platform.Desktop;
            }
        }

        public bool IsMobile
        {
            get
            {
                return SysInfoAPI.Platform == Platform.Mobile;
            }
        }

        public bool updateSetting(ISetting setting)
        {
            // The non-short-circuit `|` makes both calls run. For example, if the AC update
            // returns true, the DC update is still applied, and the result is true if either one
            // changed.
            return SelectedPlan.updateACValue(setting.Id, setting.CurrentACIndex)
                | SelectedPlan.updateDCValue(setting.Id, setting.CurrentDCIndex);
        }

        public bool updateSetting(Guid powerPlanId, Guid settingId, int currentACIndex, int currentDCIndex)
        {
            bool isChange = false;
            IPowerPlan plan = powerPlanRepository.byPowerPlanId(powerPlanId);
            if (plan != null)
            {
                // An unknown plan ID skips both updates and returns false.
                isChange |= plan.updateACValue(settingId, currentACIndex);
                isChange |= plan.updateDCValue(settingId, currentDCIndex);
            }
            return isChange;
        }

        public void restoreSetting(ISetting setting)
        {
            SelectedPlan.restoreSetting(setting);
        }

        public void delete(IPowerPlan plan)
        {
            powerPlanRepository.remove(plan);
            // Also removes the plan from the preferred list, so that list never keeps a plan the
            // repository no longer has.
            preferredRepository.remove(plan);
        }

        public void saveAs(string name)
        {
            // The copy is taken from the selected plan's personality without activating it. Its
            // values, including unsaved edits, are copied in before `cancel` discards those edits
            // on the original. Until the last line, `SelectedPlan` still refers to the original
            // plan, and assigning the new plan then loads its values into the scheme.
            IPowerPlan newOne = create(SelectedPlan.Personality.Id, name, false);
            SelectedPlan.copyTo(newOne);
            newOne.update();
            SelectedPlan.cancel();
            SelectedPlan = newOne;
        }

        public void rename(Guid id, string name)
        {
            IPowerPlan plan = powerPlanRepository.byPowerPlanId(id);
            if (plan != null)
            {
                powerPlanRepository.rename(plan.Id, name);
                // A renamed active plan goes through `activate` again, which also adds it to the
                // preferred list.
                if (plan.Active)
                {
                    activate(plan);
                }
            }
        }
        public void delete(Guid id)
        {
            // Does nothing when the ID is not in the repository's cached list.
            IPowerPlan plan = powerPlanRepository.byPowerPlanId(id);
            if (plan != null)
            {
                powerPlanRepository.remove(plan);
                preferredRepository.remove(plan);
            }
        }

        public bool IsBatteryChargingDisabled
        {
            get
            {
                if (isBatteryChargingDisabled == null)
                {
                    isBatteryChargingDisabled = GetBatteryChargingDisabled();
                }

                return (bool)isBatteryChargingDisabled;
            }
            set
            {
                isBatteryChargingDisabled = value;
            }
        }

        internal virtual bool GetBatteryChargingDisabled()
        {
            // True only when on AC power, below 95 percent and not charging. For example, plugged
            // in at 80 percent and not charging gives true, while plugged in at 96 percent gives
            // false.
            return SystemPower.ACPowerPluggedIn() && SystemPower.BatteryLifePercent() < 95 && !SystemPower.BatteryCharging();
        }

        public void RefreshBatteryChargingDisabled()
        {
            IsBatteryChargingDisabled = GetBatteryChargingDisabled(); 
        }

        private bool isOnStealth;
        public bool IsOnStealth {
            get {
                return isOnStealth;
            }
            set {
                // Sets the field and the scheme flag together. Leaving stealth mode re-evaluates
                // admin rights, but entering it leaves `AdminSettingsEnabled` as it was.
                powerScheme.StealthModeEnabled = isOnStealth = value;
                if (!isOnStealth)
                    reviewAdminRights();
            }
        }

        private IUacAPI uacAPI;

        public IUacAPI UacAPI {
            set {
                uacAPI = value;
                // Writes into `powerScheme` at once, so `Scheme` must already be set.
                reviewAdminRights();
            }
        }

        private void reviewAdminRights() {
            powerScheme.AdminSettingsEnabled = HasAdminRights;
        }

        private COM.IPowerProf comObj;

        public virtual bool ExistsCOMObject {
            get {
                return comObj != null;
            }
        }

        public bool NeedsAdminRights {
            get {
                // With UAC enabled, admin rights are needed until a COM object has been obtained.
                // With UAC off, they are never needed.
                return uacAPI.IsUACEnabled && !ExistsCOMObject;
            }
        }

        public bool HasAdminRights {
            get {
                return !NeedsAdminRights;
            }
        }

        public void elevateUAC()
        {
            try {
                // On success, every cached plan receives the COM object, and the scheme's admin
                // flag is refreshed, becoming true. On any exception, `comObj` is reset to null
                // and the admin flag is not touched.
                comObj = uacAPI.getCom<COM.IPowerProf>(Settings.CLASSIDPowerProf, Settings.IIDPowerProf);
                foreach (IPowerPlan plan in Plans)
                    plan.Com = comObj;
                reviewAdminRights();
            } catch {
                comObj = null;
            }
        }
    }
}

/*
 * Tests the power plan manager against a private scheme store. PowerStoreTest points the power API
 * at a new store file through an environment variable and snapshots each personality's preferred
 * plan. Its Dispose deletes the store file and hands the snapshot back to PreferredAPI. Each test
 * builds a manager through ClassFactory, changes plans, then checks the result in three places:
 * the cached plan objects, a manager rebuilt from the store, and the store itself through
 * PowerProf or PreferredAPI. Most edits go through the single lighting quick setting, whose stored
 * index starts at 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SOLRATRA.PM.Domain;
using SOLRATRA.PM.Domain.Implementation;
using SOLRATRA.PM.Domain.Interfaces;
using Xunit;

namespace SOLRATRA.Tests
{
    /// <summary>
    /// Gives the test a fresh power-scheme store of its own, and puts the flyout's preferred plans
    /// back as the test found them.
    /// </summary>
    public abstract class PowerStoreTest : IDisposable
    {
        /// <summary>
        /// Field initializers run in declaration order before any test code. The preferred snapshot
        /// is taken before a test can change it, and the store variable is set before any manager
        /// is built.
        /// </summary>
        protected readonly PowerProf api = new PowerProf();
        private readonly Dictionary<Guid, Guid> preferred = new PreferredAPI().getAll();
        private readonly string store = FreshStore();

        /// <summary>
        /// Points the power API at a store file that does not exist yet, so it starts from its seed.
        /// </summary>
        public static string FreshStore()
        {
            // A new GUID keeps each test's store apart. The file itself is not created here.
            var path = Path.Combine(Path.GetTempPath(), "power-schemes-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("POWER_SCHEME_STORE", path);
            return path;
        }

        public virtual void Dispose()
        {
            // Hands every snapshot pair back to PreferredAPI.update, including the one that
            // PreferredPlansLeaveOutAPersonalityWithNoStoredPlan deletes from the registry.
            File.Delete(store);
            foreach (var p in preferred)
                new PreferredAPI().update(p.Key, p.Value);
        }

        /// <summary>
        /// Takes the setting before the subgroup, but passes them to PowerReadACValueIndex in plan,
        /// subgroup, setting order.
        /// </summary>
        protected int storedAC(Guid plan, Guid setting, Guid subGroup) => api.PowerReadACValueIndex(plan, subGroup, setting);
    }

    public class PowerPlanTests : PowerStoreTest
    {
        /// <summary>
        /// Turns the lighting quick setting off on AC, as an edit of the selected plan.
        /// </summary>
        private static ISetting lightingEditedOff(PowerPlanManager manager)
        {
            // Single throws unless the manager offers exactly one quick setting. Setting index 0
            // and calling updateSetting leaves an unsaved edit, which the tests below rely on as
            // the pending change.
            var lighting = manager.QuickSettings.Single();
            lighting.CurrentACIndex = 0;
            manager.updateSetting(lighting);
            return lighting;
        }

        [Fact]
        public void ManagerListsTheDefaultSchemesWithPersonalitiesAndTheActiveOne()
        {
            var manager = ClassFactory.newPowerPlanManager();

            // Names are compared in this exact order.
            Assert.Equal(new[] { "Balanced", "High performance", "Power saver" }, manager.Plans.Select(p => p.Name));
            // Each seeded scheme's id equals its personality's id.
            Assert.All(manager.Plans, p => Assert.Equal(p.Id, p.Personality.Id));
            Assert.Equal("Balanced", Assert.Single(manager.Plans, p => p.Active).Name);
            Assert.Equal(Personality.Balanced.Id, manager.ActivePlan.Id);
            // One preferred plan for each of the three seeded personalities.
            Assert.Equal(3, manager.PreferredPlans.Count);
        }

        [Fact]
        public void CreatedPlanIsRenamedEditedActivatedAndDeletedInTheStore()
        {
            var manager = ClassFactory.newPowerPlanManager();
            // The copy takes Balanced as its personality and starts with Balanced's AC values.
            var gaming = manager.create(Personality.Balanced.Id, "Gaming", false);
            Assert.Same(Personality.Balanced, gaming.Personality);
            Assert.Equal(manager.getPlan(Personality.Balanced.Id).ACValues, gaming.ACValues);

            manager.rename(gaming.Id, "Racing");
            Assert.Equal("Racing", manager.getPlan(gaming.Id).Name);
            // The two zeros are the AC and DC values read back below. update writes them, and
            // activate then switches to the plan.
            Assert.True(manager.updateSetting(gaming.Id, Settings.AlienFX, 0, 0));
            manager.update(gaming.Id);
            manager.activate(gaming.Id);

            // A second manager knows only what is in the store, so its values show that the
            // rename, edit and activation were written.
            var reread = ClassFactory.newPowerPlanManager();
            var plan = reread.getPlan(gaming.Id);
            Assert.Equal("Racing", plan.Name);
            Assert.Equal(0, plan.ACValues[Settings.AlienFX]);
            Assert.Equal(0, plan.DCValues[Settings.AlienFX]);
            Assert.Equal(gaming.Id, reread.ActivePlan.Id);
            Assert.Equal(gaming.Id, api.PowerGetActiveScheme());

            // Balanced is activated first, so the plan being deleted is not the active one.
            reread.activate(Personality.Balanced.Id);
            reread.delete(gaming.Id);
            Assert.DoesNotContain(ClassFactory.newPowerPlanManager().Plans, p => p.Id == gaming.Id);
        }

        [Fact]
        public void ManagerWritesTheSelectedPlansEditOnUpdate()
        {
            var manager = ClassFactory.newPowerPlanManager();
            var plan = manager.ActivePlan;
            var lighting = lightingEditedOff(manager);
            Assert.True(manager.IsDirty);

            manager.update();

            Assert.False(manager.IsDirty);
            // The store now holds index 0 for the plan that was active.
            Assert.Equal(0, storedAC(plan.Id, Settings.AlienFX, lighting.SubGroup.Id));
        }

        [Fact]
        public void CancelReloadsEditedSettingsFromTheStoreAndWritesNothing()
        {
            var manager = ClassFactory.newPowerPlanManager();
            // Selecting the active plan makes it the plan the quick setting edit applies to.
            var plan = manager.SelectedPlan = manager.ActivePlan;
            var lighting = lightingEditedOff(manager);

            manager.cancel();

            // After cancel, the plan's cache, the quick setting and the store all show the
            // original index 1.
            Assert.False(plan.IsDirty);
            Assert.Equal(1, lighting.CurrentACIndex);
            Assert.Equal(1, plan.ACValues[Settings.AlienFX]);
            Assert.Equal(1, storedAC(plan.Id, Settings.AlienFX, lighting.SubGroup.Id));
        }

        [Fact]
        public void RestorePutsThePersonalityDefaultsBackInStoreCacheAndSettings()
        {
            var manager = ClassFactory.newPowerPlanManager();
            var plan = manager.ActivePlan;
            var lighting = manager.QuickSettings.Single();
            // Edits the plan directly rather than through the quick setting, then writes it.
            plan.updateACValue(Settings.AlienFX, 0);
            plan.update();
            Assert.Equal(0, storedAC(plan.Id, Settings.AlienFX, lighting.SubGroup.Id));

            plan.restore();

            // restore writes the personality default 1 back to the store and refreshes both the
            // plan's cache and the quick setting's index.
            Assert.Equal(1, storedAC(plan.Id, Settings.AlienFX, lighting.SubGroup.Id));
            Assert.Equal(1, plan.ACValues[Settings.AlienFX]);
            Assert.Equal(1, lighting.CurrentACIndex);
        }

        [Fact]
        public void SaveAsWritesTheEditedValuesIntoANewSelectedPlanAndLeavesTheSourceAlone()
        {
            var manager = ClassFactory.newPowerPlanManager();
            // The source is the plan selected before any change. After saveAs, the new plan is the
            // selected one.
            var source = manager.SelectedPlan;
            var lighting = lightingEditedOff(manager);

            manager.saveAs("Mine");

            var mine = manager.SelectedPlan;
            Assert.Equal("Mine", api.PowerReadFriendlyName(mine.Id));
            Assert.Equal(0, storedAC(mine.Id, Settings.AlienFX, lighting.SubGroup.Id));
            // The edit lands only in the new plan. The source keeps 1 and carries no pending edit.
            Assert.Equal(1, storedAC(source.Id, Settings.AlienFX, lighting.SubGroup.Id));
            Assert.False(source.IsDirty);
        }

        [Fact]
        public void CompositeCopiesTheSelectedPlansPendingEditToEveryPlanAndWritesThemAll()
        {
            var manager = ClassFactory.newPowerPlanManager();
            var lighting = lightingEditedOff(manager);

            var all = (PowerPlanComposite)manager.AllPlansComposite;
            // The composite copies the selected plan's pending edit into every plan, so all are
            // dirty before its update writes them.
            Assert.All(all.Plans, p => Assert.True(p.IsDirty));
            all.update();

            Assert.All(ClassFactory.newPowerPlanManager().Plans, p => Assert.Equal(0, p.ACValues[Settings.AlienFX]));
        }

        [Fact]
        public void DeletingAPreferredPlanPromotesAnotherOfItsPersonality()
        {
            var manager = ClassFactory.newPowerPlanManager();
            var balanced = manager.getPlan(Personality.Balanced.Id);
            // Created without a third argument, the copy becomes Balanced's preferred plan, and
            // the original Balanced plan moves to AdditionalPlans.
            var gaming = manager.create(Personality.Balanced.Id, "Gaming");
            Assert.Contains(gaming, manager.PreferredPlans);
            Assert.Equal(new[] { balanced }, manager.AdditionalPlans);
            Assert.Equal(gaming.Id, new PreferredAPI().getAll()[Personality.Balanced.Id]);

            // Performance is activated first, so the plan being deleted is not the active one.
            manager.activate(Personality.Performance.Id);
            manager.delete(gaming.Id);

            // With the copy gone, the original Balanced plan is preferred again, both in the
            // manager and in PreferredAPI.
            Assert.Contains(balanced, manager.PreferredPlans);
            Assert.Empty(manager.AdditionalPlans);
            Assert.Equal(Personality.Balanced.Id, new PreferredAPI().getAll()[Personality.Balanced.Id]);

            // The only plan of its personality leaves no plan to promote.
            manager.delete(Personality.PowerSaver.Id);
            Assert.DoesNotContain(manager.PreferredPlans, p => p.Personality == Personality.PowerSaver);
        }

        [Fact]
        public void PreferredPlansLeaveOutAPersonalityWithNoStoredPlan()
        {
            // The flyout key is chosen by pointer size: an 8-byte, 64-bit process uses the
            // Wow6432Node branch.
            var flyout = (IntPtr.Size == 8 ? @"SOFTWARE\Wow6432Node\" : @"SOFTWARE\") + @"Microsoft\Windows\CurrentVersion\Applets\SysTray\BattMeter\Flyout";
            using (var key = Registry.LocalMachine.OpenSubKey(flyout, true))
                key.DeleteValue(Personality.PowerSaver.Id.ToString());

            var preferred = new PreferredAPI().getAll();

            // Without its value the personality is absent from the map, while Balanced still maps
            // to its own scheme.
            Assert.False(preferred.ContainsKey(Personality.PowerSaver.Id));
            Assert.Equal(Personality.Balanced.Id, preferred[Personality.Balanced.Id]);
        }
    }
}

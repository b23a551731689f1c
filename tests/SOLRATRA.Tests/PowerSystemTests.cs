/*
 * Tests the power side's system services on a fresh scheme store. It covers the UAC probe and
 * elevation, stealth mode, and platform and charging detection from a supply folder named by an
 * environment variable. It also covers WMI monitor brightness, unit conversion, the timer service,
 * the event log and the plan data set file. Tests that redirect a path through an environment
 * variable or overwrite a shared file undo it in a finally block, so a failed assertion does not
 * carry into later tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using SOLRATRA.PM.Domain;
using SOLRATRA.PM.Domain.Implementation;
using SOLRATRA.PM.Domain.Tools;
using Xunit;

namespace SOLRATRA.Tests
{
    public class PowerSystemTests : PowerStoreTest
    {
        /// <summary>
        /// Reads the DC index of password on wake from the Additional subgroup of the given plan.
        /// </summary>
        private int passwordOnWakeDC(Guid plan) => api.PowerReadDCValueIndex(plan, Settings.Additional, Settings.PasswordOnWake);

        [Fact]
        public void UacProbeLeavesTheValueAndElevationHandsPlansAComServerThatWritesPasswordOnWake()
        {
            var manager = ClassFactory.newPowerPlanManager();
            // On a fresh store the probe reports UAC off and leaves Balanced's AC value at 1, as
            // it found it.
            Assert.False(new UacAPI { API = api }.IsUACEnabled);
            Assert.Equal(1, api.PowerReadACValueIndex(Personality.Balanced.Id, Settings.Additional, Settings.PasswordOnWake));

            // After elevation the manager reports a COM object, and the edit below must still
            // reach both the store and the plan's cache.
            manager.elevateUAC();
            Assert.True(manager.ExistsCOMObject);
            var plan = manager.getPlan(Personality.PowerSaver.Id);
            plan.updateDCValue(Settings.PasswordOnWake, 0);
            plan.update();

            Assert.Equal(0, passwordOnWakeDC(Personality.PowerSaver.Id));
            Assert.Equal(0, plan.DCValues[Settings.PasswordOnWake]);
        }

        [Fact]
        public void UacProbeThatTheStoreRefusesCountsAsUacOn()
        {
            // With the setting removed, the probe's access to it is refused, and that refusal
            // counts as UAC on.
            api.PowerRemovePowerSetting(Settings.Additional, Settings.PasswordOnWake);
            Assert.True(new UacAPI { API = api }.IsUACEnabled);
        }

        [Fact]
        public void StealthDisablesEverySettingUntilItIsTurnedOff()
        {
            var manager = ClassFactory.newPowerPlanManager();
            var settings = manager.Scheme.SubGroups.SelectMany(g => g.Settings).ToList();

            // Turning stealth on disables every setting in every subgroup, and turning it off
            // enables them all again.
            manager.IsOnStealth = true;
            Assert.All(settings, s => Assert.False(s.Enabled));
            manager.IsOnStealth = false;
            Assert.All(settings, s => Assert.True(s.Enabled));

            // Stealth is switched on before anything reads this scheme's subgroups, so the check
            // covers settings obtained after the flag was set.
            var unread = new PowerScheme { Reader = new DSSettingsReader() };
            unread.StealthModeEnabled = true;
            Assert.All(unread.SubGroups.SelectMany(g => g.Settings), s => Assert.False(s.Enabled));
        }

        [Fact]
        public void PlatformAndHeldBackChargingFollowThePowerSupplies()
        {
            // Builds a supply folder with one mains adapter online and one battery at 80 percent
            // whose status is Not charging.
            var supplies = Path.Combine(Path.GetTempPath(), "power_supply-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(supplies, "AC"));
            File.WriteAllText(Path.Combine(supplies, "AC", "type"), "Mains\n");
            File.WriteAllText(Path.Combine(supplies, "AC", "online"), "1\n");
            var battery = Directory.CreateDirectory(Path.Combine(supplies, "BAT0")).FullName;
            File.WriteAllText(Path.Combine(battery, "type"), "Battery\n");
            File.WriteAllText(Path.Combine(battery, "capacity"), "80\n");
            File.WriteAllText(Path.Combine(battery, "status"), "Not charging\n");
            Environment.SetEnvironmentVariable("POWER_SUPPLY_PATH", supplies);
            try
            {
                var manager = ClassFactory.newPowerPlanManager();
                // The battery makes the machine mobile, and the Not charging status reads as
                // charging disabled.
                Assert.True(manager.IsMobile);
                Assert.True(manager.IsBatteryChargingDisabled);

                File.WriteAllText(Path.Combine(battery, "status"), "Charging\n");
                // Rereads the state after the status file changes to Charging.
                manager.RefreshBatteryChargingDisabled();
                Assert.False(manager.IsBatteryChargingDisabled);

                Directory.Delete(battery, true);
                // Once the battery folder is gone, IsDesktop is true without any refresh call.
                Assert.True(manager.IsDesktop);
            }
            finally
            {
                // Clears the variable and removes the folder even if an assertion failed.
                Environment.SetEnvironmentVariable("POWER_SUPPLY_PATH", null);
                Directory.Delete(supplies, true);
            }
        }

        private static int brightness()
        {
            // Returns CurrentBrightness of the first monitor WMI reports, or -1 when there is
            // none.
            foreach (ManagementObject monitor in new WmiAPIMap().GetInstances("SELECT * FROM WmiMonitorBrightness", @"root\WMI"))
                return Convert.ToInt32(monitor["CurrentBrightness"]);
            return -1;
        }

        [Fact]
        public void MonitorBrightnessIsSetAndHandedBackToThePolicy()
        {
            var monitor = new SOLRATRA.PM.Domain.Implementation.WmiAPI().getInstanceOfMonitorBrightness();
            // The value before the change is the policy value that restoreBrightness must bring
            // back.
            var policy = brightness();

            monitor.setBrightness(40);
            Assert.Equal(40, brightness());
            monitor.restoreBrightness();
            Assert.Equal(policy, brightness());
        }

        [Fact]
        public void UnitsConvertBetweenSecondsAndMinutesAndPassOthersThrough()
        {
            Assert.Equal("Minutes", UnitsConverter.GetUnits("Seconds"));
            // 90 seconds convert to 1 minute, so the half of 1.5 is dropped. In the other
            // direction, 5 minutes convert to 300 seconds.
            Assert.Equal(1, UnitsConverter.ConvertTo("Minutes", 90));
            Assert.Equal(300u, UnitsConverter.ConvertTo("Seconds", 5u));
            // Units other than seconds and minutes pass through unchanged.
            Assert.Equal("Percent", UnitsConverter.GetUnits("Percent"));
            Assert.Equal(7, UnitsConverter.ConvertTo("Percent", 7));
        }

        [Fact]
        public void TimerServiceCallsBackOnItsPeriodUntilStopped()
        {
            var calls = 0;
            var twice = new ManualResetEventSlim();
            // The callback counts calls atomically and releases the wait on the second call, so
            // passing shows that at least two periods ran.
            var timer = new TimerService(_ => { if (Interlocked.Increment(ref calls) == 2) twice.Set(); }, 10);

            timer.start();
            Assert.True(twice.Wait(5000));
            timer.stop();

            Assert.False(timer.isRunning);
        }

        [Fact]
        public void EventLogWritesAnEntryUnderItsSource()
        {
            var folder = Path.Combine(Path.GetTempPath(), "eventlog-" + Guid.NewGuid());
            // Points event log entries at a local folder-backed store created for this test under
            // the temp folder.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            try
            {
                new SOLRATRA.PM.Domain.Implementation.EventLog().write("plan activated");

                // Single requires that the write produced exactly one entry in the SamplePowerLog
                // log.
                var entry = new System.Diagnostics.EventLog("SamplePowerLog").Entries.Cast<System.Diagnostics.EventLogEntry>().Single();
                Assert.Equal("SamplePowerEvent", entry.Source);
                Assert.Equal("plan activated", entry.Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void PowerPlanDSSavesAPlanAsPreferredAndDeletesIt()
        {
            // Keeps the bytes of any existing data set file, so the finally block can put it back,
            // or delete the file if there was none.
            var saved = File.Exists(SettingsDS.appDS) ? File.ReadAllBytes(SettingsDS.appDS) : null;
            var plans = new PowerPlanDS { DS = new SettingsDS() };
            var plan = ClassFactory.newPowerPlanManager().getPlan(Personality.PowerSaver.Id);
            try
            {
                plans.save(plan);
                // save stores the plan as preferred.
                Assert.True(plans.getPlan(plan.Id).preferred);
                var file = new SettingsDS();
                file.ReadXml(SettingsDS.appDS);
                // The file on disk holds exactly one row with the plan's id and its personality.
                Assert.Single(file.Plans.Select("guid = '" + plan.Id + "' AND personality = '" + Personality.PowerSaver.Id + "'"));

                plans.delete(plan);
                Assert.Null(plans.getPlan(plan));
                // A second delete of a plan that is no longer stored must not throw, and the file
                // written afterwards has no plan rows.
                plans.delete(plan);
                file = new SettingsDS();
                file.ReadXml(SettingsDS.appDS);
                Assert.Empty(file.Plans.Rows);
            }
            finally
            {
                if (saved == null)
                    File.Delete(SettingsDS.appDS);
                else
                    File.WriteAllBytes(SettingsDS.appDS, saved);
            }
        }
    }
}

/*
 * Tests how power settings are published into the scheme store, revised, read back through
 * SettingsReader and its Filter, and checked against hardware requirements. Each test runs on a
 * fresh store from PowerStoreTest. publishTestRange adds a test subgroup holding one range setting
 * with known values, and the publish and revise tests read those values back through PowerProf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRATRA.PM.Domain;
using SOLRATRA.PM.Domain.Implementation;
using SOLRATRA.PM.Domain.Interfaces;
using Xunit;

namespace SOLRATRA.Tests
{
    public class PowerSettingsTests : PowerStoreTest
    {
        /// <summary>
        /// Fixed ids for the subgroup and range setting that publishTestRange adds to the store.
        /// </summary>
        private static readonly Guid testGroup = new Guid("5b0b6f55-3c1e-4b7a-9f0e-2d7c2a0c9e11");
        private static readonly Guid testSetting = new Guid("0c4e2f7d-8a51-4e62-b3f9-6a1d2e8b7c30");

        [Fact]
        public void ProductLightingSettingIsPublishedIntoEveryPlanAndOfferedAsQuickSetting()
        {
            var manager = ClassFactory.newPowerPlanManager();

            // Exactly one quick setting has the lighting id. It is discrete, with values named Off
            // and then On, and starts at index 1 for both AC and DC.
            var lighting = Assert.Single(manager.QuickSettings, s => s.Id == Settings.AlienFX);
            Assert.Equal(new[] { "Off", "On" }, lighting.asDiscrete.PossibleValues.Select(v => v.Name));
            Assert.Equal(1, lighting.CurrentACIndex);
            Assert.Equal(1, lighting.CurrentDCIndex);
            // Every plan carries a DC value for the setting, so it was published into all of them.
            Assert.All(manager.Plans, p => Assert.True(p.DCValues.ContainsKey(Settings.AlienFX)));
        }

        [Fact]
        public void PublishWritesPersonalityDefaultsWhereGivenElseOneDefaultForAll()
        {
            // The lighting setting's subgroup id is looked up through the scheme rather than fixed
            // here.
            var lighting = ClassFactory.newPowerPlanManager().Scheme.findSetting(Settings.AlienFX).SubGroup.Id;
            // Power saver gets DC default 0 while Balanced and Performance get 1, so
            // per-personality defaults were written where given.
            Assert.Equal(0, api.PowerReadDCDefaultIndex(Personality.PowerSaver.Id, lighting, Settings.AlienFX));
            Assert.Equal(1, api.PowerReadDCDefaultIndex(Personality.Balanced.Id, lighting, Settings.AlienFX));
            Assert.Equal(1, api.PowerReadDCDefaultIndex(Personality.Performance.Id, lighting, Settings.AlienFX));

            publishTestRange();
            // The test range gives a single DC default, 30, and every default personality receives
            // it.
            Assert.All(Personality.Defaults, p => Assert.Equal(30, api.PowerReadDCDefaultIndex(p.Id, testGroup, testSetting)));
        }

        [Fact]
        public void ReviseWritesWhatDiffersAndKeepsWhatIsLeftUndefined()
        {
            publishTestRange();
            // Reads the published range back as stored for Balanced.
            var current = new SettingsReader { API = api, Filter = new Filter(), SchemeGuid = Personality.Balanced.Id }.readSetting(testGroup, testSetting);
            // Empty strings and the undefined markers ask revise to keep the stored value. Only
            // Description, Max and the DC default differ from what is stored.
            var revised = new Range { Id = testSetting, Name = "", Description = "Longer", Units = "", Min = Settings.undefinedMin, Max = 900, Inc = Settings.undefinedInc, DefaultACIndex = Settings.undefinedIndex, DefaultDCIndex = 45 };
            // Building this subgroup around revised is the only link the test makes between
            // revised and testGroup before revise runs.
            new SubGroup { Id = testGroup, Settings = new List<ISetting> { revised } };

            new SettingsPublisher { API = api }.revise(current, revised);

            // Name, units, min, increment and AC default keep their published values: Timeout,
            // Seconds, 5, 5 and 60. Description, max and DC default take Longer, 900 and 45.
            Assert.Equal("Timeout", api.PowerReadFriendlyName(Personality.Balanced.Id, testGroup, testSetting));
            Assert.Equal("Longer", api.PowerReadDescription(Personality.Balanced.Id, testGroup, testSetting));
            Assert.Equal("Seconds", api.PowerReadValueUnitsSpecifier(testGroup, testSetting));
            Assert.Equal(5, api.PowerReadValueMin(testGroup, testSetting));
            Assert.Equal(900u, api.PowerReadValueMax(testGroup, testSetting));
            Assert.Equal(5, api.PowerReadValueInc(testGroup, testSetting));
            Assert.Equal(60, api.PowerReadACDefaultIndex(Personality.Balanced.Id, testGroup, testSetting));
            Assert.Equal(45, api.PowerReadDCDefaultIndex(Personality.Balanced.Id, testGroup, testSetting));
        }

        private void publishTestRange()
        {
            // The values the publish and revise tests check: 5 to 600 in steps of 5, AC default
            // 60, DC default 30.
            var range = new Range { Id = testSetting, Name = "Timeout", Description = "", Units = "Seconds", Min = 5, Max = 600, Inc = 5, DefaultACIndex = 60, DefaultDCIndex = 30 };
            var group = new SubGroup { Id = testGroup, Name = "Test", Description = "", Settings = new List<ISetting> { range } };
            var publisher = new SettingsPublisher { API = api };
            // The subgroup is published before the setting inside it.
            publisher.publish(group);
            publisher.publish(range);
        }

        [Fact]
        public void ReaderLeavesOutWhatTheFilterHidesOrWithholds()
        {
            var groups = new SettingsReader { API = api, Filter = new Filter(), SchemeGuid = Personality.Balanced.Id }.readSubGroups();
            var settings = groups.SelectMany(g => g.Settings).ToList();

            // The Additional subgroup comes first and appears only once.
            Assert.Equal(Settings.Additional, groups[0].Id);
            Assert.Single(groups, g => g.Id == Settings.Additional);
            Assert.Contains(settings, s => s.Id == Settings.PasswordOnWake);
            // The filter hides the scheme personality setting but keeps password on wake.
            Assert.DoesNotContain(settings, s => s.Id == Settings.SchemePersonality);
            var hibernate = SysInfoAPI.IsHibernateAllowed;
            // Hibernate after is listed exactly when hibernation is allowed. In that case the
            // sleep button also offers a third value, at index 2.
            Assert.Equal(hibernate, settings.Any(s => s.Id == Settings.HibernateAfter));
            var sleepButton = settings.Single(s => s.Id == Settings.SleepButton).asDiscrete.PossibleValues.Select(v => v.Index);
            Assert.Equal(hibernate ? new[] { 0, 1, 2 } : new[] { 0, 1 }, sleepButton);
        }

        [Fact]
        public void ReaderEndsPossibleValuesAtARepeatedNameAndStartsEachSettingAfresh()
        {
            var lighting = ClassFactory.newPowerPlanManager().Scheme.findSetting(Settings.AlienFX).SubGroup.Id;
            // Renames possible value 1 to Off, repeating the name at index 0.
            api.PowerWritePossibleFriendlyName(1, lighting, Settings.AlienFX, "Off");
            var reader = new SettingsReader { API = api, Filter = new Filter(), SchemeGuid = Personality.Balanced.Id };

            // Reading stops at the repeated name, so only Off is returned. A second read gives the
            // same single value, so nothing carries over from the first read.
            Assert.Equal(new[] { "Off" }, reader.readSetting(lighting, Settings.AlienFX).asDiscrete.PossibleValues.Select(v => v.Name));
            Assert.Equal(new[] { "Off" }, reader.readSetting(lighting, Settings.AlienFX).asDiscrete.PossibleValues.Select(v => v.Name));
        }

        [Fact]
        public void HardwareRequirementsAreMetOnlyWhenEveryQueryFindsAnInstance()
        {
            var verifier = new WmiHardwareRequirement();
            var keyboard = new HardwareRequirement { WmiQuery = "SELECT * FROM Win32_Keyboard" };
            var battery = new HardwareRequirement { WmiQuery = "SELECT * FROM Win32_Battery" };

            // An empty list of requirements counts as met.
            Assert.True(verifier.AreMet(new List<IHardwareRequirement>()));
            Assert.True(verifier.AreMet(new List<IHardwareRequirement> { keyboard }));
            // The expected results assume the test machine has a keyboard instance and no battery
            // instance. A single unmatched query fails the whole list.
            Assert.False(verifier.AreMet(new List<IHardwareRequirement> { keyboard, battery }));
            // The single subgroup read by DSSettingsReader must have its requirements met.
            Assert.True(verifier.IsRequirementMetFor(new DSSettingsReader().readSubGroups().Single()));
        }
    }
}

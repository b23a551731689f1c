/*
 * Builds the power-management objects over the system power API. newPowerPlanManager first
 * publishes the product's settings. It then builds the scheme, plan repository, activator and
 * preferred list around one shared PowerProf and wires them into a PowerPlanManager. The other
 * factory methods make a settings watcher for a window and single power plans.
 */
using System;

namespace SOLRATRA.PM.Domain.Implementation
{
    using Interfaces;

    /// <summary>
    /// Builds the domain's classes over the system power API and wires them.
    /// </summary>
    public class ClassFactory : IClassFactory
    {
        /// <summary>
        /// Publishes the product's settings, then reads the active scheme's settings and the
        /// plans; the active plan is selected and its values loaded into the scheme.
        /// </summary>
        public static PowerPlanManager newPowerPlanManager()
        {
            IPowerProf api = new PowerProf();
            // This runs before any reader for the returned scheme is made, so everything built
            // below is created after the settings are written.
            publishSettings(api);

            var scheme = new PowerScheme { Reader = newSettingsReader(api) };
            var repository = new PowerPlanRepository { API = api, Reader = new PowerPlanReader { API = api, PowerScheme = scheme } };
            var activator = new PowerPlanActivator { API = api };
            var preferred = new PreferredRepository { API = new PreferredAPI() };

            // Plans is read once, and the same list is given to both the activator and the
            // preferred repository.
            var plans = repository.Plans;
            activator.selectActiveFrom(plans);
            preferred.addAll(plans);
            // This comes after selectActiveFrom, because ActivePlan is read here.
            scheme.setCurrentValuesFrom(activator.ActivePlan);

            return new PowerPlanManager
            {
                Scheme = scheme,
                PowerPlanRepository = repository,
                PowerPlanActivator = activator,
                PreferredRepository = preferred,
                UacAPI = new UacAPI { API = api }
            };
        }

        private static SettingsReader newSettingsReader(IPowerProf api)
        {
            // Each call asks the API for the active scheme, so every reader is bound to the scheme
            // that was active when it was made.
            return new SettingsReader { API = api, Filter = new Filter(), SchemeGuid = api.PowerGetActiveScheme() };
        }

        /// <summary>
        /// Writes each subgroup and setting of settings.xml whose hardware is present into the
        /// system: new ones are published, known ones revised.
        /// </summary>
        private static void publishSettings(IPowerProf api)
        {
            // A separate scheme, used only to look up which groups and settings already exist.
            var system = new PowerScheme { Reader = newSettingsReader(api) };
            var publisher = new SettingsPublisher { API = api };
            var localizer = new SettingsLocalizer();
            var requirements = new WmiHardwareRequirement();

            foreach (var subGroup in new DSSettingsReader().readSubGroups())
            {
                // A subgroup whose requirement is not met is skipped together with all of its
                // settings.
                if (!requirements.IsRequirementMetFor(subGroup))
                    continue;
                var currentGroup = system.findGroup(subGroup.Id);
                if (currentGroup == null)
                    publisher.publish(localizer.parsed(subGroup));
                else
                    publisher.revise(currentGroup, localizer.parsed(subGroup));

                foreach (var setting in subGroup.Settings)
                {
                    // Each setting is checked on its own, so a published subgroup may still leave
                    // out some of its settings.
                    if (!requirements.IsRequirementMetFor(setting))
                        continue;
                    var current = system.findSetting(setting.Id);
                    if (current == null)
                        publisher.publish(localizer.parsed(setting));
                    else
                        publisher.revise(current, localizer.parsed(setting));
                }
            }
        }

        public static ISettingsWatcher newSettingsWatcher(IWindow window)
        {
            return new SettingsWatcherWindow { Client = window, API = new SettingsWatcherAPI() };
        }

        public static IPowerPlan NewPowerPlan(IPowerPlanReader reader, IPowerScheme powerScheme, Guid id)
        {
            // Each plan gets its own new PowerProf rather than the manager's shared one.
            return new PowerPlan { API = new PowerProf(), Reader = reader, Scheme = powerScheme, Id = id };
        }

        /// <summary>
        /// Instance form of NewPowerPlan for IClassFactory callers.
        /// </summary>
        public IPowerPlan newPowerPlan(IPowerPlanReader reader, IPowerScheme powerScheme, Guid id) => NewPowerPlan(reader, powerScheme, id);
    }
}

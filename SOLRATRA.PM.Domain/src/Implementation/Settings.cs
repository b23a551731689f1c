using System;
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Implementation
{
    /// <summary>
    /// The power settings the code names, the filter's lists and the sentinels that mark a value
    /// as not given.
    /// </summary>
    public static class Settings
    {
        public static readonly Guid Additional = COM.Settings.Additional;
        public static readonly Guid PasswordOnWake = COM.Settings.PasswordOnWake;
        public static readonly Guid CLASSIDPowerProf = new Guid(COM.Settings.CLASSIDPowerProf);
        public static readonly Guid IIDPowerProf = new Guid(COM.Settings.IIDPowerProf);

        /// <summary>
        /// The hidden setting, in no subgroup, whose value is the scheme's PowerPlanType.
        /// </summary>
        public static readonly Guid SchemePersonality = new Guid("245d8541-3943-4422-b025-13a784f679b7");
        public static readonly Guid SleepButton = new Guid("96996bc0-ad50-47ec-923b-6f41874dd9eb");
        public static readonly Guid HibernateAfter = new Guid("9d7815a6-7ee4-497e-8888-515a05f02364");

        /// <summary>
        /// Broadcast with 0 on AC power, 1 on battery.
        /// </summary>
        public static readonly Guid PowerSource = new Guid("5d3e9a59-e9d5-4b00-a6bd-ff34ff516548");
        /// <summary>
        /// The product's lighting on/off setting, published from settings.xml.
        /// </summary>
        public static readonly Guid AlienFX = new Guid("ab5c0e0f-7045-48ca-bbae-0f9e05ab62c2");
        /// <summary>
        /// Stands for a power status change broadcast, which carries no setting of its own.
        /// </summary>
        public static readonly Guid PowerStatusChange = new Guid("754f91ab-8a8b-4895-b794-1812a0b2fdac");

        /// <summary>
        /// Never listed: the no-subgroup group (read first under its own name) and the personality.
        /// </summary>
        public static readonly Guid[] Hidden = { Additional, SchemePersonality };
        public static readonly Guid[] HibernateDependent = { HibernateAfter };
        /// <summary>
        /// Setting and value index that mean hibernate.
        /// </summary>
        public static readonly List<KeyValuePair<Guid, int>> HibernatePossibleValues = new List<KeyValuePair<Guid, int>>
        {
            new KeyValuePair<Guid, int>(SleepButton, 2)
        };

        public const int undefinedIndex = -1;
        public const int undefinedMin = -1;
        public const uint undefinedMax = uint.MaxValue;
        public const int undefinedInc = -1;
    }
}

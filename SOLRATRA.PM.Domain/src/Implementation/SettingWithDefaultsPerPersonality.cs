/*
 * Wraps a setting and adds separate AC and DC default indexes for each of three personalities:
 * balanced, performance and power saver. SettingsPublisher tests for this type when it publishes
 * or revises a setting. When it finds it, it writes these six indexes in place of the single
 * DefaultACIndex/DefaultDCIndex pair that it otherwise copies to every personality. Any index that
 * is never assigned stays 0.
 */
using SOLRATRA.PM.Domain.Interfaces;

namespace SOLRATRA.PM.Domain.Implementation
{
    class SettingWithDefaultsPerPersonality : SettingsWrapper
    {
        private int defaultBalancedACIndex;
        private int defaultBalancedDCIndex;
        private int defaultPerformanceACIndex;
        private int defaultPerformanceDCIndex;
        private int defaultPowerSaverACIndex;
        private int defaultPowerSaverDCIndex;

        /// <summary>
        /// Always true. SettingsPublisher does not read this property; it checks the object's type
        /// with its own private method.
        /// </summary>
        public bool hasDefaultsPerPersonality => true;

        public SettingWithDefaultsPerPersonality(ISetting core): base(core)
        {
        }

        public int DefaultBalancedACIndex { get => defaultBalancedACIndex; set => defaultBalancedACIndex = value; }
        public int DefaultBalancedDCIndex { get => defaultBalancedDCIndex; set => defaultBalancedDCIndex = value; }
        public int DefaultPerformanceACIndex { get => defaultPerformanceACIndex; set => defaultPerformanceACIndex = value; }
        public int DefaultPerformanceDCIndex { get => defaultPerformanceDCIndex; set => defaultPerformanceDCIndex = value; }
        public int DefaultPowerSaverACIndex { get => defaultPowerSaverACIndex; set => defaultPowerSaverACIndex = value; }
        public int DefaultPowerSaverDCIndex { get => defaultPowerSaverDCIndex; set => defaultPowerSaverDCIndex = value; }
    }
}

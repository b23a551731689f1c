/*
 * Builds plan objects from the power API. `read(Guid)` creates a plan, sets its name, description
 * and active flag, fills its AC and DC value indexes for every setting in every subgroup of the
 * scheme, and then sets its personality from the filled plan. `read(IPowerPlan)` refreshes only
 * the values. `API` and `PowerScheme` must be set before either call.
 */
namespace SOLRATRA.PM.Domain.Implementation
{
    using System;
    using SOLRATRA.PM.Domain.Interfaces;

    public class PowerPlanReader : IPowerPlanReader
    {
        private IPowerProf api;
        
        private IPowerScheme powerScheme;

        //
        // IPowerPlanReader Schema Implementation
        //
        public IPowerProf API
        {
            set
            {
                this.api = value;
            }
        }

        public IPowerScheme PowerScheme
        {
            set
            {
                this.powerScheme = value;
            }
        }

        public IPowerPlan read(Guid scheme)
        {
            IPowerPlan newRead = ClassFactory.NewPowerPlan(this, powerScheme, scheme);
            readPlanProperties(newRead);
            readACDCValues(newRead);
            readPersonality(newRead);
            return newRead;
        }

        public void read(IPowerPlan plan)
        {
            readACDCValues(plan);
        }

        private void readPlanProperties(IPowerPlan plan)
        {
            Guid activeScheme = api.PowerGetActiveScheme();
            plan.Name = api.PowerReadFriendlyName(plan.Id);
            plan.Description = api.PowerReadDescription(plan.Id);
            // The active scheme is queried on each read, so the flag matches the system at that
            // moment.
            plan.Active = plan.Id.Equals(activeScheme);
        }
        private void readPersonality(IPowerPlan plan)
        {
            plan.Personality = Personality.ofPlan(plan);
        }
        private void readACDCValues(IPowerPlan plan)
        {
            // Clearing first means a re-read replaces the previous values instead of adding to
            // them.
            plan.ACValues.Clear();
            plan.DCValues.Clear();
            foreach (ISubGroup sub in powerScheme.SubGroups)
            {
                foreach (ISetting setting in sub.Settings)
                {
                    plan.ACValues.Add(setting.Id, api.PowerReadACValueIndex(plan.Id, sub.Id, setting.Id));
                    plan.DCValues.Add(setting.Id, api.PowerReadDCValueIndex(plan.Id, sub.Id, setting.Id));
                }
            }
        }
    }
}

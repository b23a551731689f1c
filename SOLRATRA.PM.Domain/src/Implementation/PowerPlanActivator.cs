/*
 * Tracks which plan object is flagged active and asks the system to switch its active scheme.
 * activate(IPowerPlan) sets the scheme and then moves the Active flag to the new plan.
 * selectActiveFrom finds the plan whose Id matches the system's active scheme and moves the flag
 * without changing the system. The API setter must be called first.
 */
using System;
using System.Collections.Generic;
using SOLRATRA.PM.Domain.Interfaces;

namespace SOLRATRA.PM.Domain.Implementation
{
    public class PowerPlanActivator : IPowerPlanActivator
    {
        #region Dependencies 

        private IPowerProf api;
        public IPowerProf API {set { this.api = value; }}

        #endregion

        #region ActivePlan

        private IPowerPlan plan;
        public IPowerPlan ActivePlan { get { return this.plan; } }

        #endregion

        private IPowerPlan getActiveFrom(IEnumerable<IPowerPlan> plans)
        {
            Guid activeId = this.api.PowerGetActiveScheme();
            foreach (IPowerPlan plan in plans)
            {
                if (plan.Id == activeId) { return plan; }
            }
            // Reached when no plan in the list matches the system's active scheme.
            throw new Exception("could not find active plan");
        }

        /// <summary>
        /// Static, so every activator instance shares this one lock.
        /// </summary>
        private static readonly object activation = new object();

        public void activate(IPowerPlan newPlan)
        {
            this.api.PowerSetActiveScheme(newPlan.Id);
            this.switchFor(newPlan);
        }

        public void activate(Guid newPlanId)
        {
            // Only tells the system; no plan's Active flag changes and ActivePlan stays as it was.
            this.api.PowerSetActiveScheme(newPlanId);
        }

        public void selectActiveFrom(List<IPowerPlan> plans)
        {
            IPowerPlan activePlan = this.getActiveFrom(plans);
            this.switchFor(activePlan);
        }

        private void switchFor(IPowerPlan newPlan)
        {
            // The check and the flag swap run one thread at a time.
            lock (activation)
            {
                // == on the interface compares references, so selecting the current object again
                // changes no flags.
                if (this.plan == newPlan) { return; }
                newPlan.Active = true;
                if (plan != null) { plan.Active = false; }
                this.plan = newPlan;
            }
        }
    }
}

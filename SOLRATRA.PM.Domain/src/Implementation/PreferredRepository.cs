/*
 * Keeps the known power plans split into preferred plans, meaning those named in the registry as
 * some personality's preferred plan, and additional plans. It keeps the registry in step when the
 * preferred plan changes. addAll rebuilds both lists from IPreferredAPI.getAll. add and remove
 * then move plans between the lists, and they write through the API only when a plan becomes
 * preferred. API must be set before addAll or add is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRATRA.PM.Domain.Interfaces;

namespace SOLRATRA.PM.Domain.Implementation
{
    public class PreferredRepository : IPreferredRepository
    {
        private IPreferredAPI api;

        public IPreferredAPI API
        {
            set
            {
                api = value;
            }
        }

        public List<IPowerPlan> PreferredPlans { get { return preferredPlans; } }
        public List<IPowerPlan> AdditionalPlans { get { return additionalPlans; } }

        public void addAll(List<IPowerPlan> plans)
        {
            // A plan counts as preferred when its Id appears as any value in the map, whichever
            // personality it is stored under.
            var preferred = api.getAll();

            // Both lists are cleared first, so a second call replaces their contents rather than
            // appending to them.
            preferredPlans.Clear();
            additionalPlans.Clear();

            foreach (var plan in plans)
            {
                if (preferred.ContainsValue(plan.Id))
                {
                    preferredPlans.Add(plan);
                }
                else
                {
                    additionalPlans.Add(plan);
                }
            }
        }

        private IPowerPlan preferredPlanForPersonality(Personality personality)
        {
            foreach (var plan in preferredPlans)
            {
                // Only the first preferred plan whose personality compares equal with == is
                // returned.
                if (plan.Personality == personality)
                    return plan;
            }
            return null;
        }

        private void moveToAdditional(IPowerPlan preferred)
        {
            additionalPlans.Add(preferred);
            preferredPlans.Remove(preferred);
        }

        private void addToPreferred(IPowerPlan preferred)
        {
            // The registry value for the plan's personality is overwritten with this plan's Id
            // before the plan joins the list.
            api.update(preferred.Personality.Id, preferred.Id);
            preferredPlans.Add(preferred);
        }

        public void add(IPowerPlan preferred)
        {
            // Example: adding plan B of personality P while plan A is preferred for P moves A to
            // the additional plans, takes B out of them, sets P's registry value to B's Id and
            // adds B to the preferred plans.
            var oldPreferred = preferredPlanForPersonality(preferred.Personality);
            if (oldPreferred == preferred) //no change at all: setting preferred to preferred
                return;

            if (oldPreferred != null) //flow of old preferred plan
                moveToAdditional(oldPreferred);

            moveToPreferred(preferred); //preferred flow of new preferred plan
        }

        private void moveToPreferred(IPowerPlan additional)
        {
            // Remove does nothing for a plan that is not in additionalPlans, so add also works for
            // a plan that was in neither list.
            additionalPlans.Remove(additional);
            addToPreferred(additional);
        }

        private IPowerPlan firstAdditionalFor(Personality personality)
        {
            foreach (var plan in additionalPlans)
            {
                if (plan.Personality == personality)
                    return plan;
            }

            return null;
        }

        private void removeFromPreferred(IPowerPlan deleted)
        {
            preferredPlans.Remove(deleted);
            // Deleting a preferred plan promotes an additional plan of the same personality, if
            // there is one, and records it in the registry.
            var additional = firstAdditionalFor(deleted.Personality);
            if (additional != null)
                moveToPreferred(additional);
        }

        public void remove(IPowerPlan deleted)
        {
            if (preferredPlans.Contains(deleted))
            {
                removeFromPreferred(deleted);
                return;
            }

            // For a plan in neither list this Remove simply returns false, and the lists and
            // registry stay as they were.
            additionalPlans.Remove(deleted);
        }

        private readonly List<IPowerPlan> preferredPlans = new List<IPowerPlan>(); //plans set as preferred on their personality
        private readonly List<IPowerPlan> additionalPlans = new List<IPowerPlan>(); //all plans "known" by the operating system, except preferred plans
    }
}

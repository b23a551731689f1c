/*
 * Presents a list of plans as one plan, so an edit made in the "< all >" view reaches every plan.
 * Values are read from a reference plan, while updates, writes, cancels and restores are passed to
 * each plan in the list. Identity members return fixed values: Id is Guid.Empty, and the composite
 * is never active, default or disposable.
 */
using System;
using System.Collections.Generic;
using SOLRATRA.PM.Domain.Interfaces;
using SOLRATRA.PM.Domain.COM;

namespace SOLRATRA.PM.Domain.Implementation
{
    public class PowerPlanComposite : IPowerPlan
    {
        #region Dependencies 

        private readonly List<IPowerPlan> plans;
        private readonly IPowerPlan reference;

        private string name = "< all >";

        public PowerPlanComposite(List<IPowerPlan> plans, IPowerPlan reference)
        {
            this.plans = plans;
            this.reference = reference;
            foreach (IPowerPlan plan in plans)
            {
                // The reference itself is skipped; every other plan receives the reference's
                // pending edits, so all plans start from the same unsaved changes.
                if (plan == this.reference) { continue; }
                this.reference.copyDirtyTo(plan);
            }
        }
        #endregion
        #region Implementing IPowerPlan

        public List<IPowerPlan> Plans
        {
            get { return this.plans; }
        }

        // Null Object pattern.
        public Guid Id { get { return Guid.Empty; } }
        public Personality Personality { get { return null; } set { } }
        /// <summary>
        /// Both caches are the reference plan's own dictionaries, so the values shown are the
        /// reference's.
        /// </summary>
        public Dictionary<Guid, int> ACValues { get { return this.reference.ACValues; } }
        public Dictionary<Guid, int> DCValues { get { return this.reference.DCValues; } }
        public string Name { get { return this.name; } set { this.name = value; } }
        public string Description { get { return "Actions will apply to every plan"; } set { } }
        public bool Active { get { return false; } set { } }
        public bool Default { get { return false; }  }
        public bool Disposable { get { return false; } }
        /// <summary>
        /// Dirty when any member plan has pending edits; an empty list is never dirty.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                foreach (IPowerPlan plan in this.plans)
                {
                    if (plan.IsDirty) { return true; }
                }
                return false;
            }
        }
        public bool updateACValue(Guid key, int value)
        {
            // Compares only with the reference's value: if the reference already holds it, no plan
            // is touched even when others differ.
            if (this.ACValues[key] == value) { return false; }
            bool isDirty = false;
            foreach (IPowerPlan plan in this.plans)
            {
                // |= evaluates every call, so each plan is updated. With plans holding 1 and 2 and
                // a new value of 2, the first returns true and the second false, so true comes
                // back.
                isDirty |= plan.updateACValue(key, value);
            }
            return isDirty;
        }
        public bool updateDCValue(Guid key, int value)
        {
            if (this.DCValues[key] == value) { return false; }
            bool isDirty = false;
            foreach (IPowerPlan plan in this.plans)
            {
                isDirty |= plan.updateDCValue(key, value);
            }
            return isDirty;
        }
        public void update()
        {
            foreach (IPowerPlan plan in this.plans)
            {
                plan.update();
            }
        }
        public void cancel()
        {
            foreach (IPowerPlan plan in this.plans)
            {
                plan.cancel();
            }
        }
        public void restore()
        {
            foreach (IPowerPlan plan in this.plans)
            {
                plan.restore();
            }
        }
        public void restoreSetting(ISetting setting)
        {
            foreach (IPowerPlan plan in this.plans)
            {
                plan.restoreSetting(setting);
            }
        }
        public SOLRATRA.PM.Domain.COM.IPowerProf Com {
            // Fans out to every plan, so password-on-wake handling applies to each.
            set
            {
                foreach (IPowerPlan plan in this.plans)
                {
                    plan.Com = value;
                }
            }
        }
        public void copyTo(IPowerPlan plan)
        {
            throw new NotImplementedException("copyTo not implemented");
        }
        public void copyDirtyTo(IPowerPlan plan)
        {
            throw new NotImplementedException("copyDirtyTo not implemented");
        }
        #endregion

        #region Overridable methods
        /// <summary>
        /// Because Id is fixed at Guid.Empty, this equals any plan whose Id is Guid.Empty,
        /// including another composite.
        /// </summary>
        public override bool Equals(Object obj)
        { 
            if (obj == null) { return false; }
            if (obj is IPowerPlan)
            {
                return ((IPowerPlan) obj).Id.Equals(this.Id);
            }
            return false;
        }
        
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
        #endregion Overridable methods
    }
}

/*
 * Keeps per-plan records in the Plans table of a SettingsDS: a guid, a personality and a preferred
 * flag. After each save or delete it commits and writes the whole data set through writeXml. The
 * default instance works on SettingsDS.AppDS, and the DS setter swaps in another data set.
 */
using System;
using System.Data;
using SOLRATRA.PM.Domain.Interfaces;

namespace SOLRATRA.PM.Domain.Implementation
{
	public class PowerPlanDS : IPowerPlanDS
	{
		private SettingsDS ds;

		public SettingsDS DS
		{
			set { this.ds = value; }
		}

		public PowerPlanDS()
		{
			this.ds = SettingsDS.AppDS;
		}

		public SettingsDS.PlansRow getPlan(IPowerPlan plan)
		{
			return this.getPlan(plan.Id);
		}

		public SettingsDS.PlansRow getPlan(Guid guid)
		{
			DataRow[] rows = this.ds.Plans.Select("guid = '"+guid+"'");
			// Returns the first row whose guid matches, or null when there is none.
			return (rows.Length == 0) ? null : (SettingsDS.PlansRow) rows[0];
		}

        public void addPlan(Guid guid, Guid personality, bool preferred)
        {
            this.ds.addPlan(guid, personality, preferred);
        }

        private void save()
		{
			// AcceptChanges runs before writing, so pending row changes are committed in memory
			// even if the write fails.
			this.ds.AcceptChanges();
			this.ds.writeXml(SettingsDS.appDS);
		}

		public void save(IPowerPlan plan)
		{
			SettingsDS.PlansRow row = getPlan(plan);
            // A plan with no row gets a new one marked preferred under its personality's Id, so
            // Personality must be set; an existing row is only flagged preferred.
            if (row == null)
            {
                this.addPlan(plan.Id, plan.Personality.Id, true);
            }
            else
            {
                row.preferred = true;
            }
            this.save();
		}

		public void delete(IPowerPlan plan)
		{
			// getPlan returns null for a plan with no row, and then there is no row to remove.
			SettingsDS.PlansRow row = this.getPlan(plan);
			if (row != null) { this.ds.Plans.RemovePlansRow(row); }
			// Saves even when no row was removed.
			this.save();
		}
	}
}

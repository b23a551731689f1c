namespace SOLRATRA.PM.Domain.Implementation {
	using System;
	using System.Collections.Generic;
	using SOLRATRA.PM.Domain.Interfaces;

	/// <summary>
	/// Keeps the list from the last enumeration; byPowerPlanId, create, remove and rename work on that
	/// cached list.
	/// </summary>
	public class PowerPlanRepository : IPowerPlanRepository {

		private IPowerProf api;
		private IPowerPlanReader powerPlanReader;

		private List<IPowerPlan> plans;

		//
		// IPowerPlanRepository Schema Implementation
		//
		public IPowerProf API {
			set {
				this.api = value;
			}
		}

		public IPowerPlanReader Reader {
			set {
				this.powerPlanReader = value;
			}
		}

		/// <summary>
		/// The cached list; the API is enumerated only when nothing is cached yet.
		/// </summary>
		public List<IPowerPlan> Plans {
			get {
				return this.plans ?? allPlans();
			}
		}

		/// <summary>
		/// Searches only the cached list, so a plan added since the last enumeration is not found;
		/// this throws if nothing has been enumerated yet.
		/// </summary>
		public IPowerPlan byPowerPlanId(Guid id) {
			foreach (IPowerPlan plan in plans) {
				if (plan.Id == id) {
					return plan;
				}
			}
			return null;
		}

		public List<IPowerPlan> allPlans() {
			int idx = 0;
			plans = new List<IPowerPlan>();
			Guid id;
			// Enumeration ends at the first empty GUID returned.
			while ((id = api.PowerEnumerate(idx++)) != Guid.Empty) {
				plans.Add(powerPlanReader.read(id));
			}

			if (plans.Exists(p => p.Id == Personality.PerformanceId)) {
				return plans;
			}

			// now try to read Performance personality
			try {
				IPowerPlan performancePlan = powerPlanReader.read(Personality.PerformanceId);
				plans.Add(performancePlan);
			} catch {

			}

			return plans;
		}

		public IPowerPlan create(Guid personality, string name) {
			// The new plan is a duplicate of the personality's scheme, renamed, then read back and
			// added to the cache.
			Guid id = api.PowerDuplicateScheme(personality);
			api.PowerWriteFriendlyName(id, name);
			IPowerPlan plan = powerPlanReader.read(id);
			plans.Add(plan);
			return plan;
		}

		public void remove(IPowerPlan plan) {
			api.PowerDeleteScheme(plan.Id);
			plans.Remove(plan);
		}

		public void rename(Guid id, string name) {
			api.PowerWriteFriendlyName(id, name);
			byPowerPlanId(id).Name = name;
		}
	}
}

/*
 * Contract for managing power plans: plan lists, active and selected plans, quick settings, power
 * source and battery state, and create, update, cancel, delete and save-as operations, on top of
 * IUacAware.
 */
using System;
using System.Collections.Generic;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IPowerPlanManager : IUacAware {
    List<IPowerPlan> Plans { get; }
    List<IPowerPlan> PlansWithAll { get; }

    List<IPowerPlan> PreferredPlans { get; }
    List<IPowerPlan> AdditionalPlans { get; }

    IList<ISetting> QuickSettings { get; }
    List<Personality> Personalities { get; }

    IPowerPlan ActivePlan { get; }
    IPowerPlan AllPlansComposite { get; }

    void activeChanged();

    void activate(IPowerPlan plan);

    IPowerPlan SelectedPlan { get; set; }
    void RefreshBatteryChargingDisabled();
    bool IsBatteryChargingDisabled { get; set; }

    bool IsOnStealth { get; set;  }
    bool IsOnBatteries { get; set; }
    bool IsPlugged { get; set; }

    bool IsDirty { get; }
    
    bool IsDesktop { get; }
    bool IsMobile { get; }

    int BatteryRemaining { get; set; }
    string PCModel { get; set; }

    IPowerScheme Scheme { get; }

    /// <summary>
    /// activatePowerPlan defaults to true when a caller leaves it out.
    /// </summary>
    IPowerPlan create(Guid personality, string name, bool activatePowerPlan = true);
    IPowerPlan getPlan(Guid id);

    void update();
    void cancel();

    bool updateSetting(ISetting setting);
    void restoreSetting(ISetting setting);

    void delete(IPowerPlan plan);
    void saveAs(string name);
  }
}

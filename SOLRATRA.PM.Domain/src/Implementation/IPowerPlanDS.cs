/*
 * Stores power plan rows in SettingsDS: adds a row by id, personality and preferred flag, looks
 * rows up, and saves and deletes them.
 */
using SOLRATRA.PM.Domain.Interfaces;
using System;

namespace SOLRATRA.PM.Domain.Implementation {

  public interface IPowerPlanDS {

    void addPlan(Guid guid, Guid personality, bool preferred);
    SettingsDS.PlansRow getPlan(IPowerPlan plan);
    SettingsDS.PlansRow getPlan(Guid guid);

    void save(IPowerPlan plan);
    void delete(IPowerPlan plan);

  }
}

/*
 * Read-only view of a power broadcast: which setting, its current index, and an id.
 */
using System;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IPowerBroadcastSetting {
    Guid Setting { get; }
    int CurrentIndex { get; }
    Guid Id { get; }
  }
}

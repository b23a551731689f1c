/*
 * COM-visible dual interface for switching password-on-wake per power scheme, with separate AC and
 * DC calls.
 */
using System;
using System.Runtime.InteropServices;

namespace SOLRATRA.PM.Domain.COM {
  [
    ComVisible(true),
    Guid(Settings.IIDPowerProf),
    InterfaceType(ComInterfaceType.InterfaceIsDual)
  ]
  public interface IPowerProf {
    void setACPasswordOnWake(Guid scheme, bool value);
    void setDCPasswordOnWake(Guid scheme, bool value);
  }
}

/*
 * Wraps a WMI object and invokes its methods to set a brightness level or revert to the policy
 * brightness.
 */
using SOLRATRA.PM.Domain.Interfaces;
using System;
using System.Management;

namespace SOLRATRA.PM.Domain.Implementation {
  public class WmiMonitorBrightness : IWmiMonitorBrightness {

    private readonly ManagementObject core; 

    public WmiMonitorBrightness(ManagementObject core) {
      if (core == null)
        throw new ArgumentNullException("core", "can not wrap empty core");

      this.core = core;
    }

    /// <summary>
    /// Builds the WmiSetBrightness arguments from the method's own parameter object, with Timeout
    /// fixed at 0.
    /// </summary>
    private ManagementBaseObject inParams(int BrightnessLevel) {
      ManagementBaseObject inParams = core.GetMethodParameters("WmiSetBrightness");
      inParams["Brightness"] = BrightnessLevel;
      inParams["Timeout"] = 0;
      return inParams;
    }

    public void setBrightness(int level) {
      core.InvokeMethod("WmiSetBrightness", inParams(level), null);
    }

    public void restoreBrightness() {
      core.InvokeMethod("WmiRevertToPolicyBrightness", null, null);
    }

  }
}

using System;
using System.Runtime.InteropServices;

namespace SOLRATRA.PM.Domain.COM {
  /// <summary>
  /// The elevated COM server behind IPowerProf: writes the password-on-wake value of a scheme,
  /// which needs administrative rights.
  /// </summary>
  [
    ComVisible(true),
    Guid(Settings.CLASSIDPowerProf),
    ClassInterface(ClassInterfaceType.None)
  ]
  public class PowerProfServer : IPowerProf {
    private readonly Interfaces.IPowerProf api = new Implementation.PowerProf();

    public void setACPasswordOnWake(Guid scheme, bool value) {
      api.PowerWriteACValueIndex(scheme, Settings.Additional, Settings.PasswordOnWake, Convert.ToInt32(value));
    }

    public void setDCPasswordOnWake(Guid scheme, bool value) {
      api.PowerWriteDCValueIndex(scheme, Settings.Additional, Settings.PasswordOnWake, Convert.ToInt32(value));
    }
  }
}

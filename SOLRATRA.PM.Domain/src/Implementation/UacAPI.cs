using SOLRATRA.PM.Domain.Interfaces;
using ICSharpCode.UAC;
using System;
using Settings = SOLRATRA.PM.Domain.COM.Settings;

namespace SOLRATRA.PM.Domain.Implementation {

  public class UacAPI : IUacAPI {

    private IPowerProf api;
    private bool? isUACEnabled = null;

    /// <summary>
    /// Sets the API instance which should implement this interface
    /// </summary>
    public IPowerProf API { set { api = value; } }

    /// <summary>
    /// Computed once on first read and cached, because the probe writes a real power setting.
    /// </summary>
    public bool IsUACEnabled {
      get {
        if (! isUACEnabled.HasValue)
          isUACEnabled = ! canSetPasswordOnWake();

        return isUACEnabled.Value;
      }
    }

    /// <summary>
    /// Checks or not if the current user has permission to execute the operations granted
    /// by the COM API without the need of the UAC prompt
    /// </summary>
    private bool canSetPasswordOnWake() {
      // Probes write access by flipping the Balanced plan's AC password-on-wake value; if the new
      // value does not stick, UAC is treated as enabled.
      var original = passwordOnWake;

      passwordOnWake = ! original;

      if (passwordOnWake == original)
        return false;

      // Puts the original value back so a successful probe leaves the plan unchanged.
      passwordOnWake = original;

      return true;
    }

    private bool passwordOnWake {
      get => Convert.ToBoolean(api.PowerReadACValueIndex(Personality.Balanced.Id, Settings.Additional, Settings.PasswordOnWake));
      set => api.PowerWriteACValueIndex(Personality.Balanced.Id, Settings.Additional, Settings.PasswordOnWake, Convert.ToInt32(value));
    }

    public T getCom<T>(Guid CLASSID, Guid IID) => COMElevation.Start<T>(CLASSID, IID);

  }


}

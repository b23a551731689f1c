using System;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IUacAPI {
    bool IsUACEnabled { get; }

    /// <summary>
    /// Creates the elevated COM object of the class CLASSID through its interface IID.
    /// </summary>
    T getCom<T>(Guid CLASSID, Guid IID);
  }

  public interface IUacAware {
    bool HasAdminRights { get; }
    void elevateUAC();
  }

  public interface IStealth {
    bool IsOnStealth { get; set; }
  }
}

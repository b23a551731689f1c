/*
 * A startable service that keeps a named process running under the interactive or the system user.
 */
namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IProcessController : IService {
    string Name { get; set; }
    bool CheckUnderSystemUser { set; }

    void ensureIsRunningUnderInteractiveUser();
    void ensureIsRunningUnderSystemUser();
  }
}

/*
 * A wrapped Process that can be killed, plus an API to find processes by name and start one as the
 * interactive user.
 */
using System.Diagnostics;

namespace SOLRATRA.PM.Domain.Interfaces {
  public interface IProcess : IWrap<Process> {
    bool BelongsToInteractiveUser { get; set; }

    void kill();
  }

  public interface IProcessAPI {
    IProcess[] getByName(string name);

    void startAsInteractiveUser(string fullPath);

    bool existInteractiveUser();
  }
}

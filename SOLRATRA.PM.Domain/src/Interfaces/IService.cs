/*
 * A start, stop and running-state contract, which TimerService implements, plus a base for named
 * services with a handle and an event handler.
 */
namespace SOLRATRA.PM.Domain.Interfaces
{
  public interface IService
  {
    void start();
    void stop();

    bool isRunning { get; }
  }

  public interface IServiceBase {
    string Name { get; }
    System.IntPtr Handle { get; }
    ServiceEventHandler EventHandler { get; set; }
  }
}

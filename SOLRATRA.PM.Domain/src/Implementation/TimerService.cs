/*
 * Runs a callback on a System.Threading.Timer every period milliseconds between start and stop; a
 * non-null timer field is what marks the service as running, so repeated start or stop calls do
 * nothing.
 */
using SOLRATRA.PM.Domain.Interfaces;
using System.Threading;

namespace SOLRATRA.PM.Domain.Implementation {

  public class TimerService : IService {

    private Timer timer;
    private readonly TimerCallback onTime;
    private readonly int period;

    public TimerService(TimerCallback onTime, int period) {
      this.onTime = onTime;
      this.period = period;
    }

    public void start() {
      if (isRunning)
        return;

      // A due time of 0 fires the first callback at once, then once every period ms.
      timer = new Timer(onTime, null, 0, period);
    }

    public void stop() {
      if (!isRunning)
        return;

      timer.Dispose();
      timer = null;
    }

    public bool isRunning => timer != null;

  }

}

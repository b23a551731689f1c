/*
 * Writes messages to the Windows event log under a fixed source. It registers that source against
 * its own log when the source is missing, then sends each message as an entry through one
 * System.Diagnostics.EventLog instance.
 */
using SOLRATRA.PM.Domain.Interfaces;

namespace SOLRATRA.PM.Domain.Implementation 
{
    public class EventLog : ILog
	{
		private System.Diagnostics.EventLog log;

		public EventLog()
		{
			this.log = new System.Diagnostics.EventLog();
			if (!System.Diagnostics.EventLog.SourceExists("SamplePowerEvent"))
			{
				System.Diagnostics.EventLog.CreateEventSource(
					"SamplePowerEvent", "SamplePowerLog");
			}
			this.log.Source = "SamplePowerEvent";
			this.log.Log = "SamplePowerLog";
		}

		#region ILog Members

		public void write(string msg)
		{
            log.WriteEntry(msg);
		}

		#endregion
	}
}

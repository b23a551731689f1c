using System;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;

namespace SOLRATRA.Background.Server.Classes
{
	/// <summary>
	/// Tells clients that an SDK client released the lights; published as
	/// ipc://SOLRATRA_Background_Server/FXNotifier. The last instance created becomes Instance.
	/// </summary>
	public class FXNotifier : MarshalByRefObject
	{
		private static readonly ILogger logger = LoggerFactory.LoggerInstance;

		public delegate void SDKReleasedEventHandler(object sender);

		public event SDKReleasedEventHandler SDKReleasedEvent;

		public static FXNotifier Instance { get; private set; }

		public FXNotifier()
		{
			Instance = this;
		}

		public void SDKReleased()
		{
			logger?.WriteLine("FXNotifier: SDK released the lights");
			SDKReleasedEvent?.Invoke(this);
		}
	}
}

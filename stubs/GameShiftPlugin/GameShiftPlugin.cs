// Stand-in for the elevated GameShift service plug-in, which reads and writes the BIOS GameShift value through WMI.
using System;
using System.Runtime.Remoting;
using SOLRATRA.Common.Remoting;
using SOLRATRA.Service.Interfaces;
using Torritix.Client.Framework.Agent;

namespace SOLRATRA.GameShift.AgentPlugin
{
    /// <summary>
    /// Keeps the GameShift value as the BIOS would.
    /// </summary>
    public class GameShiftWMIHelper : MarshalByRefObject, IGameShiftWMIHelper
    {
        private bool gameShiftValue;

        public bool IsGameShiftWMISupported() => true;

        public bool IsGameShiftValueEnabled() => gameShiftValue;

        public void SetGameShiftValue(bool isEnabled) => gameShiftValue = isEnabled;

        /// <summary>
        /// Lives as long as the service that publishes it.
        /// </summary>
        public override object InitializeLifetimeService() => null;
    }

    /// <summary>
    /// Publishes the helper at ipc://SOLRATRA_Service_Server/IGameShiftWMIHelper while the service runs.
    /// </summary>
    public class GameShiftAgentPlugin : IAgentPlugin
    {
        private readonly RemotingServiceClass remoting = new RemotingServiceClass();
        private GameShiftWMIHelper helper;

        public void Start()
        {
            remoting.Start("SOLRATRA_Service_Server");
            helper = new GameShiftWMIHelper();
            RemotingServices.Marshal(helper, nameof(IGameShiftWMIHelper), typeof(IGameShiftWMIHelper));
        }

        public void Stop()
        {
            RemotingServices.Disconnect(helper);
            remoting.Stop();
        }
    }
}

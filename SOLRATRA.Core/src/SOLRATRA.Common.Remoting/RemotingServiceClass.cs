using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;

namespace SOLRATRA.Common.Remoting
{
    public class RemotingServiceClass
    {
        IpcChannel _channel;

        bool isRunning => _channel != null;

        public void Start(string portName = null)
        {
            if (isRunning) return;

            // sinks
            BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            serverProvider.TypeFilterLevel = TypeFilterLevel.Full;

            // ipc properties
            IDictionary properties = new Hashtable();

            // force ceck port name
            if (portName != null)
            {
                properties["portName"] = portName;
            }
            else
            {
                properties["portName"] = "client_" + DateTime.Now.Ticks;
            }

            // ipc tittle
            properties["name"] = "ipc";

            // express remoting parameters: clients' event delegates and the objects passed back
            // need the full level, so only the account that runs this process may connect
            properties["typeFilterLevel"] = TypeFilterLevel.Full;
            properties["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;

            // create channel
            _channel = new IpcChannel(properties, clientProvider, serverProvider);

            // register channel
            ChannelServices.RegisterChannel(_channel, false);
        }

        public void Stop()
        {
            if (!isRunning) return;

            // unregister channel
            ChannelServices.UnregisterChannel(_channel);

            try
            {
                _channel.StopListening(null);
            }
            catch (Exception)
            {

            }
            _channel = null;
        }
    }
}

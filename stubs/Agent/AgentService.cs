// Stand-in for the agent framework's service host (Torritix.Client.Framework.Agent): loads and runs the agent plug-ins.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace Torritix.Client.Framework.Agent
{
    /// <summary>
    /// What the host needs to know of the product it runs.
    /// </summary>
    public class AgentConfig
    {
        public string ProductName { get; set; }

        public string ProductVersion { get; set; }

        public string ServiceName { get; set; }

        /// <summary>
        /// File patterns of the plug-in assemblies, looked up beside the host.
        /// </summary>
        public string[] PluginWildcards { get; set; }
    }

    /// <summary>
    /// A plug-in the host starts with the service and stops with it.
    /// </summary>
    public interface IAgentPlugin
    {
        void Start();

        void Stop();
    }

    /// <summary>
    /// The service: on start it loads every assembly beside it that matches the wildcards and
    /// starts each plug-in class it finds; on stop it stops them in reverse order.
    /// </summary>
    public class AgentService : ServiceBase
    {
        private readonly AgentConfig config;
        private readonly List<IAgentPlugin> plugins = new List<IAgentPlugin>();

        public AgentService(AgentConfig config)
        {
            this.config = config;
            ServiceName = config.ServiceName;
        }

        protected override void OnStart(string[] args)
        {
            string folder = Path.GetDirectoryName(typeof(AgentService).Assembly.Location);
            foreach (string file in config.PluginWildcards.SelectMany(w => Directory.GetFiles(folder, w)).Distinct())
            {
                try
                {
                    foreach (Type type in Assembly.LoadFrom(file).GetTypes().Where(t => typeof(IAgentPlugin).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
                    {
                        var plugin = (IAgentPlugin)Activator.CreateInstance(type);
                        plugin.Start();
                        plugins.Add(plugin);
                        Trace.TraceInformation($"{ServiceName}: started {type.FullName}");
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"{ServiceName}: plug-in {Path.GetFileName(file)} failed: {ex}");
                }
            }
        }

        protected override void OnStop()
        {
            for (int i = plugins.Count - 1; i >= 0; i--)
            {
                plugins[i].Stop();
            }
            plugins.Clear();
        }
    }
}

/*
 * Exercises the service assembly as a whole: its entry point with install switches, the installer
 * type that Windows would discover, and an AgentService that loads plugin DLLs matching a wildcard
 * and exposes a GameShift helper over IPC remoting. No service control manager is involved, so the
 * agent is started and stopped through the protected ServiceBase hooks by reflection.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using SOLRATRA.Service;
using SOLRATRA.Service.Interfaces;
using Torritix.Client.Framework.Agent;
using Xunit;

namespace SOLRATRA.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Calls the assembly's entry point with the given switches and returns its exit code. The
        /// cast requires Main to return int.
        /// </summary>
        private static int runService(params string[] args) =>
            (int)typeof(ProjectInstaller).Assembly.EntryPoint.Invoke(null, new object[] { args });

        [Fact]
        public void InstallAndUninstallRunTheServiceInstaller()
        {
            Assert.Equal(0, runService("-install"));
            // The upper-case switch must also return exit code 0.
            Assert.Equal(0, runService("-UNINSTALL"));

            // Mono's AssemblyInstaller loads no installers, so the one Windows would load is checked
            // here: the assembly's public RunInstaller(true) type, installing SOLRATRAService.
            var installerType = typeof(ProjectInstaller).Assembly.GetExportedTypes().Single(t => typeof(Installer).IsAssignableFrom(t) && RunInstallerAttribute.Yes.Equals(TypeDescriptor.GetAttributes(t)[typeof(RunInstallerAttribute)]));
            var installer = (Installer)Activator.CreateInstance(installerType);
            Assert.Equal("SOLRATRAService", installer.Installers.OfType<ServiceInstaller>().Single().ServiceName);
            Assert.Single(installer.Installers.OfType<ServiceProcessInstaller>());
        }

        [Fact]
        public void ServiceStartsTheGameShiftPluginAndStopsIt()
        {
            var service = new AgentService(new AgentConfig { ServiceName = "SOLRATRAService", PluginWildcards = new[] { "SOLRATRA.*.AgentPlugin.dll" } });
            // OnStart is protected, so reflection calls it with an empty argument array, as a
            // start without arguments would.
            typeof(ServiceBase).GetMethod("OnStart", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(service, new object[] { new string[0] });
            // This only builds a proxy for the IPC URI. No connection is made until the first
            // call.
            var helper = (IGameShiftWMIHelper)Activator.GetObject(typeof(IGameShiftWMIHelper), "ipc://SOLRATRA_Service_Server/IGameShiftWMIHelper");
            try
            {
                Assert.True(helper.IsGameShiftWMISupported());
                helper.SetGameShiftValue(true);
                Assert.True(helper.IsGameShiftValueEnabled());
                helper.SetGameShiftValue(false);
                Assert.False(helper.IsGameShiftValueEnabled());
            }
            finally
            {
                // Runs in finally so the plugin and IPC server stop even when an assertion fails,
                // because tests share process state.
                typeof(ServiceBase).GetMethod("OnStop", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(service, null);
            }
            // After OnStop the endpoint is gone, so a call through the old proxy must fail. Any
            // exception type is accepted.
            Assert.ThrowsAny<Exception>(() => helper.IsGameShiftValueEnabled());
        }
    }
}

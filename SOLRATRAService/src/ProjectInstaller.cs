using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace SOLRATRA.Service
{
    /// <summary>
    /// Installs the process that hosts the agent plug-ins as the service SOLRATRAService.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller
            {
                ServiceName = "SOLRATRAService",
                DisplayName = "SOLRATRAService",
                StartType = ServiceStartMode.Automatic
            });
        }
    }
}

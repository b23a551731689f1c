/*
 * Hosts a Windows service that can also install or uninstall itself. A single "-install" or
 * "-uninstall" argument runs the installers found in the assembly containing ProjectInstaller,
 * then exits with 0. Any other arguments start an AgentService configured to load plugin DLLs that
 * match a wildcard. Before either path, an AssemblyResolve handler is registered so that
 * assemblies the runtime cannot find are loaded from an x64 or x86 folder beside the executable,
 * chosen by process bitness.
 */
using System;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using Torritix.Client.Framework.Agent;

namespace SOLRATRA.Service
{
    static class Program
    {
        static string serviceName = "SOLRATRAService";
        static string productName = "SOLRATRAService";
        static string productVersion = "1.0";

        static int Main(string[] args)
        {
            // Registered before any other work so it already applies when the installer or the
            // agent first needs an assembly that normal probing misses.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            // Any other argument count or value falls through to running the service. ToLower lets
            // "-INSTALL" match too.
            if (args.Length == 1)
            {
                if (args[0].ToLower() == "-install")
                {
                    InstallService();
                    return 0;
                }
                else if (args[0].ToLower() == "-uninstall")
                {
                    UninstallService();
                    return 0;
                }
            }

            ServiceBase[] ServicesToRun = new ServiceBase[] 
            {
                new AgentService(new AgentConfig { 
                    ProductName = productName, 
                    ProductVersion = productVersion,
                    ServiceName = serviceName,
                    PluginWildcards = new string[] { "SOLRATRA.*.AgentPlugin.dll" }
                })
            };
            ServiceBase.Run(ServicesToRun);

            return 0;
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string assemblyPath = new AssemblyName(args.Name).Name + ".dll";

            Assembly result = null;

            // On a missing or unloadable file the handler returns null, and the runtime then
            // reports the original load failure.
            try
            {
                if (Environment.Is64BitProcess)
                    result = Assembly.LoadFrom(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\x64\\" + assemblyPath);
                else
                    result = Assembly.LoadFrom(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\x86\\" + assemblyPath);

            }
            catch (Exception)
            {
                // file not found.
            }

            return result;
        }

        private static void InstallService()
        {
            try
            {
                using (AssemblyInstaller ai = GetInstaller())
                {
                    System.Collections.IDictionary savedState = new System.Collections.Hashtable();
                    try
                    {
                        // Install and Commit share savedState so that Rollback can undo a partial
                        // install. A failing Rollback is ignored so the original exception is the
                        // one rethrown.
                        ai.Install(savedState);
                        ai.Commit(savedState);
                    }
                    catch
                    {
                        try { ai.Rollback(savedState); } catch { }
                        throw;
                    }
                }

            }
            catch
            {
                throw;
            }
        }

        private static void UninstallService()
        {
            try
            {
                using (AssemblyInstaller ai = GetInstaller())
                {
                    System.Collections.IDictionary savedState = new System.Collections.Hashtable();
                    try
                    {
                        // No Commit step is used here, and savedState starts empty.
                        ai.Uninstall(savedState);
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        private static AssemblyInstaller GetInstaller()
        {
            // A null command line passes no installer options.
            AssemblyInstaller installer = new AssemblyInstaller(typeof(ProjectInstaller).Assembly, null);
            installer.UseNewContext = true;
            return installer;
        }
    }
}

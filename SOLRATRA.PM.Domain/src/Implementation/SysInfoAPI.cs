using System.IO;
using System.Reflection;

namespace SOLRATRA.PM.Domain.Implementation
{
    using Interfaces;

    public enum Platform
    {
        Desktop,
        Mobile
    }

    /// <summary>
    /// Facts about this machine, read from the system each time.
    /// </summary>
    public static class SysInfoAPI
    {
        private static readonly IPowerProf api = new PowerProf();

        public static bool IsHibernateAllowed => api.isPwrHibernateAllowed();

        /// <summary>
        /// The folder of this assembly.
        /// </summary>
        public static string AssemblyPath => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Mobile and slate roles are mobile; every other role counts as a desktop.
        /// </summary>
        public static Platform Platform
        {
            get
            {
                var role = PowerProfMap.PowerDeterminePlatformRole();
                return role == PowerProfMap.PlatformRoleMobile || role == PowerProfMap.PlatformRoleSlate ? Platform.Mobile : Platform.Desktop;
            }
        }
    }
}

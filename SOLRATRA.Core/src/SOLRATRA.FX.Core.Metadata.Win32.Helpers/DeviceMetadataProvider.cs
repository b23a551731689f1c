using System;
using System.IO;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;

namespace SOLRATRA.FX.Core.Metadata.Win32.Helpers
{
    /// <summary>
    /// Gives the list of devices that may be loaded, AuthorizedDevices.json beside this assembly.
    /// </summary>
    public class DeviceMetadataProvider
    {
        private static readonly ILogger logger = LoggerFactory.LoggerInstance;

        /// <summary>
        /// False, with an empty text, when the file cannot be read.
        /// </summary>
        public bool GetAuthorizedDeviceInfo(out string authorizedDeviceInfo)
        {
            var path = Path.Combine(DeviceMetadataReader.AssemblyFolder, "AuthorizedDevices.json");
            try
            {
                authorizedDeviceInfo = File.ReadAllText(path);
                return true;
            }
            catch (Exception ex)
            {
                logger?.WriteError("Reading " + path + " failed", null, ex.Message);
                authorizedDeviceInfo = string.Empty;
                return false;
            }
        }
    }
}

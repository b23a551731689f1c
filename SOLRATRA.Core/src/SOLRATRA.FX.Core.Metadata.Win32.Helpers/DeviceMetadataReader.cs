using System;
using System.IO;
using Newtonsoft.Json;
using SOLRATRA.FX.Core.Metadata.Win32.Classes;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;

namespace SOLRATRA.FX.Core.Metadata.Win32.Helpers
{
    /// <summary>
    /// Reads device metadata files, Metadata/&lt;model&gt;_&lt;version&gt;.json beside this assembly.
    /// </summary>
    public static class DeviceMetadataReader
    {
        private static readonly ILogger logger = LoggerFactory.LoggerInstance;

        /// <summary>
        /// The folder this assembly and its data files were installed in; the code base is used
        /// because a shadow-copied assembly runs from a folder without them.
        /// </summary>
        internal static string AssemblyFolder => Path.GetDirectoryName(new Uri(typeof(DeviceMetadataReader).Assembly.CodeBase).LocalPath);

        /// <summary>
        /// Returns null when the file is missing or cannot be read; the reason is logged.
        /// </summary>
        public static DeviceMetadata ReadDeviceMetadata(string model, string version)
        {
            var path = Path.Combine(AssemblyFolder, "Metadata", model + "_" + version + ".json");
            try
            {
                return JsonConvert.DeserializeObject<DeviceMetadata>(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                logger?.WriteError("Reading device metadata " + path + " failed", null, ex.Message);
                return null;
            }
        }
    }
}

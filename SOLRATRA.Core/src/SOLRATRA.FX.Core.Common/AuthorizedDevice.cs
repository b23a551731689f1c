using System.Collections.Generic;

namespace SOLRATRA.FX.Core.Common
{
    /// <summary>
    /// A device model that discovery may load, with the version of its metadata.
    /// </summary>
    public class AuthorizedDevice
    {
        public string Model { get; set; }
        public string VID { get; set; }
        public string PID { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// When true the device's repository is created with its metadata.
        /// </summary>
        public bool MetadataRequired { get; set; }
    }

    /// <summary>
    /// The content of AuthorizedDevices.json.
    /// </summary>
    public class AuthorizedDeviceInfo
    {
        public IList<AuthorizedDevice> AuthorizedDevices { get; set; }
    }
}

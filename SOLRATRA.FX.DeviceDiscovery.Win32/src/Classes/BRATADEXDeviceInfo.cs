/*
 * Holds one device entry read from the registry: IDs, model, description, numeric type and
 * supported-interfaces values, and the path of the DLL containing its repository type. Values are
 * set only in the constructor and can be null, or 0 for the integers, when the registry lacks
 * them.
 */
#pragma warning disable 1591
using SOLRATRA.FX.DeviceDiscovery.Interfaces.Win32;

namespace SOLRATRA.FX.DeviceDiscovery.Win32.Classes
{
    public class BRATADEXDeviceInfo : IAFXDeviceInfo
    {
        public string VID { get; private set; }
        public string PID { get; private set; }
        public string Model { get; private set; }
        public string Description { get; private set; }
        public int DeviceType { get; private set; }
        public int SupportedInterfaces { get; private set; }
        public string CommunicationDLL { get; private set; }

        public BRATADEXDeviceInfo(string vid, string pid, string model, string description, int deviceType, int supportedInterfaces, string communicationDLL)
        {
            VID = vid;
            PID = pid;
            Model = model;
            Description = description;
            DeviceType = deviceType;
            SupportedInterfaces = supportedInterfaces;
            CommunicationDLL = communicationDLL;
        }

    }
}

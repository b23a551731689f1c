// Stand-in for the graphics amplifier's elevated registry helper, which registers the amplifier as a lighting device.
using Microsoft.Win32;

namespace GraphicsAmplifier.Domain.Classes.Helpers
{
    public static class GraphicsAmplifierUACRegistryHelper
    {
        /// <summary>
        /// Writes the amplifier's entry under the lighting-capable devices, without elevation here.
        /// </summary>
        public static void RegisterGraphicsAmplifierFXDevice()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Cyberel\System\BRATADEXCapableDevices\2.0\{BB836E04-4505-41A8-990C-9D2BD35EA33B}"))
            {
                key.SetValue("Model", "GraphicsAmplifier");
                key.SetValue("Description", "Graphics Amplifier");
            }
        }
    }
}

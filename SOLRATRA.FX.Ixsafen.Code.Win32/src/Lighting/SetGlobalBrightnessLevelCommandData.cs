/*
 * Immutable pair of brightness and power-status flag, stored as a queued SetGlobalBrightnessLevel
 * command's parameter and read back by the worker.
 */
namespace SOLRATRA.FX.Ixsafen.Code.Win32.Lighting
{
    public class SetGlobalBrightnessLevelCommandData : ISetGlobalBrightnessLevelCommandData
    {
        public int Brightness { get; }
        public bool IncludePowerStatus { get; }

        public SetGlobalBrightnessLevelCommandData(int brightness, bool includePowerStatus)
        {
            Brightness = brightness;
            IncludePowerStatus = includePowerStatus;
        }
    }
}

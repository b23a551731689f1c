namespace SOLRATRA.Service.Interfaces
{
    /// <summary>
    /// GameShift through the BIOS WMI interface, served by the elevated service at
    /// ipc://SOLRATRA_Service_Server/IGameShiftWMIHelper.
    /// </summary>
    public interface IGameShiftWMIHelper
    {
        bool IsGameShiftWMISupported();

        bool IsGameShiftValueEnabled();

        void SetGameShiftValue(bool isEnabled);
    }
}

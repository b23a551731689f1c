namespace SOLRATRA.FX.Core.Settings
{
    /// <summary>
    /// A device's own settings. No device in this hub offers any, so it has no members yet.
    /// </summary>
    public interface ISettingsManager
    {
    }
}

namespace SOLRATRA.FX.Core.Device
{
    /// <summary>
    /// The device event that starts a lighting sequence.
    /// </summary>
    public enum PlayOnEvent
    {
        /// <summary>
        /// The sequence plays as soon as it is sent.
        /// </summary>
        None
    }
}

namespace SOLRATRA.FX.Core.Common
{
    /// <summary>
    /// A device or repository reports a change of itself, such as a connection.
    /// </summary>
    public delegate void OnNotificationEvent(object sender);

    /// <summary>
    /// A device's configuration was changed outside the hub.
    /// </summary>
    public delegate void OnConfigurationChangedEvent(object sender);

    /// <summary>
    /// A device answers a message it received.
    /// </summary>
    public delegate void OnSendMessageEvent(object sender, string message);

    /// <summary>
    /// The macro mode changed to <paramref name="mode"/>.
    /// </summary>
    public delegate void OnModeChangedEvent(object sender, int mode);

    /// <summary>
    /// A firmware upgrade progressed to <paramref name="progress"/> percent.
    /// </summary>
    public delegate void OnProgressChangedEvent(object sender, int progress);
}

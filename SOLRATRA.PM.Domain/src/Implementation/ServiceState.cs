namespace SOLRATRA.PM.Domain.Implementation
{
    /// <summary>
    /// The service states and control codes of Security.cs, as the int fields of SERVICE_STATUS and
    /// the control handler take them.
    /// </summary>
    public static class ServiceState
    {
        public const int SERVICE_RUNNING = (int)SERVICE_STATUS.RUNNING;
        public const int SERVICE_STOPPED = (int)SERVICE_STATUS.STOPPED;
    }

    public static class ServiceControl
    {
        public const int SERVICE_ACCEPT_STOP = (int)SERVICE_CONTROLS_ACCEPTED.STOP;
        public const int SERVICE_ACCEPT_SHUTDOWN = (int)SERVICE_CONTROLS_ACCEPTED.SHUTDOWN;
        public const int SERVICE_ACCEPT_POWEREVENT = (int)SERVICE_CONTROLS_ACCEPTED.POWEREVENT;

        public const int SERVICE_CONTROL_STOP = (int)SERVICE_CONTROL.STOP;
        public const int SERVICE_CONTROL_SHUTDOWN = (int)SERVICE_CONTROL.SHUTDOWN;
        public const int SERVICE_CONTROL_POWEREVENT = (int)SERVICE_CONTROL.POWEREVENT;
    }
}

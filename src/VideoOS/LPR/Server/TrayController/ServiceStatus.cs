namespace VideoOS.LPR.Server.TrayController
{
    /// <summary>
    /// Enumeration that represents the service status.
    /// </summary>
    public enum ServiceStatus
    {
        /// <summary>
        /// Service status indeterminate.
        /// </summary>
        Indeterminate,
        /// <summary>
        /// Service is running.
        /// </summary>
        Running,
        /// <summary>
        /// Service is stopped.
        /// </summary>
        Stopped,
        /// <summary>
        /// Service start is pending.
        /// </summary>
        StartPending,
        /// <summary>
        /// Service stop is pending.
        /// </summary>
        StopPending,
    }
}

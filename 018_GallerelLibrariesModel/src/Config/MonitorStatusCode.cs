namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents the possible status codes of MonitorAlert / MonitorResources / LiveStatus instances.
    /// </summary>
    [Serializable]
    public enum MonitorStatusCode
    {
        /// <summary>
        /// Unable to retrieve any status information since no data was found to monitor.
        /// </summary>
        NOTHING_TO_MONITOR = -1,

        /// <summary>
        /// An OK status code of status check.
        /// </summary>
        OK = 0,

        /// <summary>
        /// A WARNING status code of status check.
        /// </summary>
        WARNING = 1,

        /// <summary>
        /// An ERROR status code of status check.
        /// </summary>
        ERROR = 2,

        /// <summary>
        /// An UNAVAILABLE status code of status check.
        /// </summary>
        UNAVAILABLE = 3,

        /// <summary>
        /// A CONNECTION_ERROR status code of status check.
        /// </summary>
        CONNECTION_ERROR = 4,
        CriticalError = 5
    };
}

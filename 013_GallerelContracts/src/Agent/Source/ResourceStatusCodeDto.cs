namespace Gallerel.Contracts.Agent.Source
{ 
    /// <summary>
    /// Enum for service status.
    /// </summary>
    public enum ResourceStatusCodeDto
    {
        /// <summary>
        /// Represents a service status indicating that the service is running normally.
        /// </summary>
        OK,

        /// <summary>
        /// Represents a service status indicating that the service is running but with some warnings.
        /// </summary>
        WARNING,

        /// <summary>
        /// Represents a service status indicating that the service has encountered an error and is not running normally.
        /// </summary>
        ERROR,

        /// <summary>
        /// Represents a service status indicating that the service is not available.
        /// </summary>
        UNAVAILABLE,

        /// <summary>
        /// A resource whose configuration does not match what can be reached: reported as an error.
        /// </summary>
        Misconfigured = ERROR
    }
}

namespace Gallerel.Service.LoggingServiceCore.Controllers
{
    /// <summary>
    /// Information about maintenance mode.
    /// </summary>
    public class MaintenanceModeInformation
    {
        /// <summary>
        /// Is the Gallerel Logging Service in maintenance mode.
        /// </summary>
        public bool IsInMaintenance { get; set; }
    }
}

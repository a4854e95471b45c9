using Gallerel.Libraries.Model.Config;

namespace Gallerel.Service.MonitoringServiceCore.ApiController
{
    /// <summary>
    /// Defines a class to represent a test alarm.
    /// </summary>
    public class TestAlarmDto
    {
        /// <summary>
        /// Get or set the alarm.
        /// </summary>
        public Alarm alarm { get; set; }

        /// <summary>
        /// Get or set the status.
        /// </summary>
        public MonitorStatusCode status { get; set; }
    }

    /// <summary>
    /// Defines a class to represent maintenance mode information.
    /// </summary>
    public class MaintenanceModeInformation
    {
        /// <summary>
        /// Gets or sets a value indicating whether the service is in maintenance mode.
        /// </summary>
        public bool IsInMaintenance { get; set; }
    }
}

/*
 * Warning and error thresholds for device health: free memory, system load, and free space on
 * three filesystems.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.MonitoringAgent.DataPower.Models.Settings
{
    public class DataPowerHealthCheck
    {
        public FreeLimit FreeMemory { get; set; }
        /// <summary>
        /// The only plain Limit here; the other checks use FreeLimit, which adds an evaluation
        /// type.
        /// </summary>
        public Limit SystemUsageLimit { get; set; }
        public FreeLimit FreeSpaceEncrypted { get; set; }
        public FreeLimit FreeSpaceTemporary { get; set; }
        public FreeLimit FreeSpaceInternal { get; set; }
    }
}

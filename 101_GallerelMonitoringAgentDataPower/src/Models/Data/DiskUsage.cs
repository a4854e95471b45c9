/*
 * Total and free space as two long values; no unit is stated.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.MonitoringAgent.DataPower.Models.Data
{
    public class DiskUsage
    {
        public long TotalSize { get; set; }
        public long TotalFreeSpace { get; set; }
    }
}

using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Shares the general-error marking and the free-space percentages that the resource builders
    /// use.
    /// </summary>
    internal class PerformanceHelper : HelperBase
    {
        /// <summary>
        /// Marks the resource as unreachable when generalError is set (as HelperBase does).
        /// </summary>
        internal static new void SetGeneralError(bool generalError, Resource resource) => HelperBase.SetGeneralError(generalError, resource);

        /// <summary>
        /// Free space as a percentage of the disk's size; 0 for a disk with no size.
        /// </summary>
        internal static double GetDiskFreeSpaceProcent(DiskUsage diskUsage) =>
            diskUsage.TotalSize > 0 ? diskUsage.TotalFreeSpace * 100d / diskUsage.TotalSize : 0;

        /// <summary>
        /// Free memory as a percentage of the total; 0 when no total was read.
        /// </summary>
        internal static double GetFreeMemoryProcent(MemoryUsage memoryUsage) =>
            memoryUsage.TotalMemory > 0 ? memoryUsage.FreeMemory * 100d / memoryUsage.TotalMemory : 0;
    }
}

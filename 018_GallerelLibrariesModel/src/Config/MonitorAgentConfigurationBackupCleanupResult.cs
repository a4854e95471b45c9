using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Result of a MonitorAgent configuration backup cleanup job.
    /// </summary>
    [Serializable]
    public class MonitorAgentConfigurationBackupCleanupResult
    {
        /// <summary>
        /// Number of non-pinned backups removed by the job.
        /// </summary>
        public int RemovedCount { get; set; }

        /// <summary>
        /// Number of pinned backups removed by the job.
        /// </summary>
        public int PinnedRemovedCount { get; set; }
    }
}

/*
 * Describes one log view that a log agent hard delete would affect, with counts of the log agent
 * and endpoint references its filter keeps and loses; Widens is worked out from these counts on
 * every read.
 */
using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// One LogView that the hard-delete of a log agent would affect.
    /// </summary>
    [Serializable]
    public class LogAgentHardDeleteLogView
    {
        public int LogViewId { get; set; }
        public string Name { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Whether the filter applies a LogAgentId union branch at all.
        /// </summary>
        public bool FiltersByLogAgent { get; set; }
        /// <summary>
        /// Log agents the filter references that are NOT themselves hard-deleted by this batch.
        /// </summary>
        public int LogAgentsKept { get; set; }
        /// <summary>
        /// Widens examples: FiltersByLogAgent true with LogAgentsKept 0 gives true; EndPointsLost 2
        /// with EndPointsKept 0 gives true; EndPointsLost 0 with EndPointsKept 0 gives false, since
        /// nothing was lost.
        /// </summary>
        public int EndPointsLost { get; set; }
        public int EndPointsKept { get; set; }
        /// <summary>
        /// Whether the view filter loses all its log agents or all its endpoints.
        /// </summary>
        public bool Widens => (this.FiltersByLogAgent && this.LogAgentsKept == 0) || (this.EndPointsLost > 0 && this.EndPointsKept == 0);
    }
}

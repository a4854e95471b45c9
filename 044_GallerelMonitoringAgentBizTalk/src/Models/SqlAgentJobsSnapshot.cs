using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    /// <summary>
    /// Contains information about SQL Agent job processing.
    /// </summary>
    internal class SqlAgentJobsSnapshot
    {
        /// <summary>
        /// Gets or sets the SQL Agent jobs that are checked on servers.
        /// </summary>
        public List<SqlAgentJobInfo> Jobs { get; set; } = new List<SqlAgentJobInfo>();
        
        /// <summary>
        /// Gets or sets the number of SQL Server instances that have been inspected for SQL Agent jobs.
        /// </summary>
        public int InstanceCount { get; set; }
        
        /// <summary>
        /// Gets or sets the list of SQL Server instance errors encountered while inspecting SQL Agent jobs.
        /// </summary>
        public List<string> InstanceErrors { get; set; } = new List<string>();
        
        /// <summary>
        /// Gets a value indicating whether any SQL Server instance errors occurred.
        /// </summary>
        public bool HasInstanceErrors => InstanceErrors.Count > 0;
    }
}

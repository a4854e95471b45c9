/*
 * Gathers the monitoring snapshot for one SQL Server connection: a lock-wait limit, the SSIS
 * state, and lists of backups, databases, services and jobs. Each list starts empty rather than
 * null. The four error flags are left out of JSON output, and the blocking flag can only be set
 * from within the same assembly.
 */
namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
    using System.Collections.Generic;
    using Gallerel.MonitoringAgent.Database.Models.Base;
    using Newtonsoft.Json;

    public class SqlServerState : ConnectionBaseState
    {
        public int? MaxLockWaitTime { get; set; }

        public SSISState SSIS { get; set; }

        [JsonIgnore]
        public bool HasJobErrors { get; set; }
        [JsonIgnore]
        public bool HasDatabaseErrors { get; set; }
        [JsonIgnore]
        public bool HasServiceErrors { get; set; }

        [JsonIgnore]
        public bool HasBlockingErrors { get; internal set; }

        public List<BackupState> Backups { get; set; } = new List<BackupState>();

        public List<SqlDatabaseState> Databases { get; set; } = new List<SqlDatabaseState>();

        public List<ServiceState> Services { get; set; } = new List<ServiceState>();

        public List<JobState> Jobs { get; set; } = new List<JobState>();
    }
}

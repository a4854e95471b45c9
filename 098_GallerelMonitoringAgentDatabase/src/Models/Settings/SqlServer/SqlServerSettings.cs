using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer
{
    /// <summary>
    /// Class SqlServerSettings.
    /// Implements the <see cref="Interfaces.ConnectionBase" />
    /// </summary>
    /// <seealso cref="Interfaces.ConnectionBase" />
    public class SqlServerSettings : ConnectionBase
    {
        /// <summary>
        /// Chains to ConnectionBase, which enables the connection and creates an empty
        /// SqlStatements list.
        /// </summary>
        public SqlServerSettings() : base()
        {
        }

        /// <summary>
        /// Gets or sets the agent.
        /// </summary>
        /// <value>The agent.</value>
        public SqlServerAgent Agent { get; set; }

        /// <summary>
        /// Gets or sets the backup.
        /// </summary>
        /// <value>The backup.</value>
        public SqlServerBackup Backup { get; set; }

        /// <summary>
        /// Gets or sets the job.
        /// </summary>
        /// <value>The job.</value>
        public SqlServerJob Job { get; set; }

        /// <summary>
        /// Gets or sets the lock.
        /// </summary>
        /// <value>The lock.</value>
        public SqlServerLock Lock { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public SqlServerSizeCheck SizeCheck { get; set; }

        /// <summary>
        /// Gets or sets the SSIS.
        /// </summary>
        /// <value>The SSIS.</value>
        public SSIS SSIS { get; set; }

        /// <summary>
        /// Gets or sets the error.
        /// Used by the Agent, hence not part of Json.
        /// </summary>
        /// <value>The error.</value>
        [JsonIgnore]
        public string Error { get; internal set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is updated after Schedule Check.
        /// This property is used in conjuction with property <see cref="RunCount"/>, so we can sort the Endpoints with updated data in Schedule Collector.
        /// </summary>
        /// <value><c>true</c> if this instance is updated; otherwise, <c>false</c>.</value>
        [JsonIgnore]
        public bool IsUpdated { get; internal set; }

        /// <summary>
        /// Gets or sets the last run count (after SqlService has processed this object).
        /// This property is used in conjuction with property <see cref="IsUpdated"/>, so we can sort the Endpoints with updated data in Schedule Collector.
        /// </summary>
        /// <value>The run count.</value>
        [JsonIgnore]
        public long RunCount { get; internal set; }

        /// <summary>
        /// Defaults the settings.
        /// </summary>
        /// <returns>Default values for settings.</returns>
        internal static SqlServerSettings DefaultSettings()
        {
            // Fills every check section, so code that reads Backup, Job, Lock, SizeCheck, SSIS or
            // Agent without null checks, such as SqlServerSettingsComparer, works on defaults. The
            // connection string targets MSDB on the local server with Windows authentication, a
            // 10-second connect timeout, and Encrypt and TrustServerCertificate both set.
            var ds = new SqlServerSettings
            {
                Enabled = true,
                Name = string.Empty,
                Description = string.Empty,
                ConnectionString = (ProtectedString)"Data Source=localhost;Initial Catalog=MSDB;Trusted_Connection=True;Connection Timeout=10;Encrypt=true;TrustServerCertificate=true;",
                Backup = SqlServerBackup.DefaultSettings(),
                Job = SqlServerJob.DefaultSettings(),
                SSIS = SSIS.DefaultSettings(),
                SizeCheck = SqlServerSizeCheck.DefaultSettings(),
                Lock = SqlServerLock.DefaultSettings(),
                Agent = SqlServerAgent.DefaultSettings(),
                SqlStatements = new List<SqlStatement>()
            };

            return ds;
        }

        /// <summary>
        /// Resets this instance to its initial state, so we don't have to recreate them on initial setup.
        /// Used as part of the agent.
        /// </summary>
        internal void Reset()
        {
            // Clears only the runtime state the agent sets and JSON never carries. Configured
            // settings are left as they are, so the instance can be reused.
            this.Error = null;
            this.IsUpdated = false;
            this.RunCount = 0;
        }
    }

}

/*
 * Holds the agent's settings: environment and culture, SQL connections and their encryption
 * options, retention periods, visibility switches, instance-count thresholds, application and
 * resource filters, health checks and tracking. The constructor and property initializers give a
 * fresh object its defaults. When the settings are read from JSON, properties missing from the
 * file keep those defaults. The threshold objects are not created here and stay null until they
 * are loaded or assigned. SqlCommandTimeoutSeconds is excluded from JSON, so it always starts at
 * 30 and is never read from or written to the file.
 */
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.TrackingSettings;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    /// <summary>
    /// Class SettingsModel.
    /// </summary>
    public class SettingsModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsModel"/> class.
        /// </summary>
        public SettingsModel()
        {
            // Filter lists start empty rather than null, so callers can iterate or add to them
            // without a null check.
            this.ApplicationFilters = new List<BizTalkFilter>();
            this.ResourceFilters = new List<BizTalkFilter>();
            // Orchestration tracking starts enabled, because DisableOrchestrationTracking is
            // false.
            this.Tracking = new TrackingSettings.Tracking
            {
                DisableOrchestrationTracking = false
            };

            this.HealthCheckConfiguration = new HealthCheckConfiguration();
            // This relies on HealthCheckConfiguration's constructor creating Assemblies, otherwise
            // this line would throw. The cumulative update check starts switched on.
            this.HealthCheckConfiguration.Assemblies.CheckCumulativeUpdates = true;

            // The delimiter is a string, so a separator longer than one character is possible; the
            // default is a semicolon. Initializers run before this body, so the source connection
            // starts with encryption on and trust of the server certificate off, while the target
            // starts with both on.
            this.CSVDelimiter = ";";
        }

        /// <summary>
        /// Gets or sets a value indicating whether [high availability].
        /// </summary>
        /// <value><c>true</c> if [high availability; otherwise, <c>false</c>.</value>
        public bool HighAvailability { get; set; }
        
        /// <summary>
        /// Gets or sets the high availability node name. Used for naming conventions.
        /// </summary>
        /// <value>The high availability node name.</value>
        public string HighAvailabilityNodeName { get; set; }

        /// <summary>
        /// Gets or sets the environment identifier.
        /// </summary>
        /// <value>The environment identifier.</value>
        public string Environment { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether debug mode is activated.
        /// </summary>
        /// <value><c>true</c> if debugging should be turned on; otherwise, <c>false</c>.</value>
        public bool Debug { get; set; }

        /// <summary>
        /// Gets or sets the culture information, e.g. sv-SE.
        /// </summary>
        /// <value>The culture information.</value>
        public string CultureInfo { get; set; }

        /// <summary>
        /// Gets or sets the version of the Monitor Agent Service.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the character used as a CSV delimiter.
        /// </summary>
        /// <value>The character used as a CSV delimiter.</value>
        public string CSVDelimiter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether BizTalk Monitoring is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the connection string to the SQL Server.
        /// </summary>
        /// <value>The connection string.</value>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether we should encrypt the SQL connection.
        /// </summary>
        /// <value><c>true</c> if [encryptconnection]; otherwise, <c>false</c>.</value>
        public bool SourceEncryptConnection { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether we should trust the server certificate.
        /// </summary>
        /// <value><c>true</c> if [TrustServerCertificate]; otherwise, <c>false</c>.</value>
        public bool SourceTrustServerCertificate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Monitor Database should be used for comments.
        /// </summary>
        /// <value><c>true</c> if [use monitor agent database]; otherwise, <c>false</c>.</value>
        public bool UseMonitorAgentDatabase { get; set; }

        /// <summary>
        /// Gets or sets the connection string for the monitor agent database.
        /// </summary>
        /// <value>The monitor agent connection string.</value>
        public string MonitorAgentConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the number of days to keep suspended history.
        /// </summary>
        /// <value>The days to keep suspended history.</value>
        public int DaysToKeepSuspendedHistory { get; set; }

        /// <summary>
        /// Gets or sets the number of days to keep audits.
        /// </summary>
        /// <value>The days to keep audits.</value>
        public int DaysToKeepAudits { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether audit is enabled.
        /// </summary>
        /// <value><c>true</c> if [audit is enabled]; otherwise, <c>false</c>.</value>
        public bool AuditIsEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the service instance detailed description should be shown (true) or the first line (false).
        /// </summary>
        /// <value><c>true</c> if [use detailed description]; otherwise, <c>false</c>.</value>
        public bool UseDetailedDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [host lookup ipv4].
        /// </summary>
        /// <value><c>true</c> if [host lookup ipv4]; otherwise, <c>false</c>.</value>
        public bool HostLookupIPv4 { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [suspended instances by service].
        /// </summary>
        /// <value><c>true</c> if [suspended instances by service]; otherwise, <c>false</c>.</value>
        public bool SuspendedInstancesByService { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [suspended messages body visibility].
        /// </summary>
        /// <value><c>true</c> if [suspended messages body visibility]; otherwise, <c>false</c>.</value>
        public bool SuspendedMessagesBodyVisibility { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [suspended messages context visibility].
        /// </summary>
        /// <value><c>true</c> if [suspended messages context visibility]; otherwise, <c>false</c>.</value>
        public bool SuspendedMessagesContextVisibility { get; set; }

        /// <summary>
        /// Gets the suspended instances threshold.
        /// </summary>
        /// <value>The suspended instances threshold.</value>
        public SuspendedInstancesThreshold SuspendedInstancesThreshold { get; set; }

        /// <summary>
        /// Gets the active instances threshold.
        /// </summary>
        /// <value>The active instances threshold.</value>
        public ActiveInstancesThreshold ActiveInstancesThreshold { get; set; }

        /// <summary>
        /// Gets the dehydrated instances threshold. A dehydrated instance is an instance of an orchestration that can be re-activated/resumed later which is internally persisted to the BizTalk MessageBox Database.
        /// </summary>
        /// <value>The dehydrated instances threshold.</value>
        public DehydratedInstancesThreshold DehydratedInstancesThreshold { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [pipeline warn for missing tracking].
        /// </summary>
        /// <value><c>true</c> if [pipeline warn for missing tracking]; otherwise, <c>false</c>.</value>
        public bool PipelineWarnForMissingTracking { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [pipeline warn for full tracking].
        /// </summary>
        /// <value><c>true</c> if [pipeline warn for full tracking]; otherwise, <c>false</c>.</value>
        public bool PipelineWarnForFullTracking { get; set; }

        /// <summary>
        /// Gets the retrying instances threshold.
        /// </summary>
        /// <value>The retrying instances threshold.</value>
        public RetryingInstancesThreshold RetryingInstancesThreshold { get; set; }

        /// <summary>
        /// Gets the scheduled instances threshold.
        /// </summary>
        /// <value>The scheduled instances threshold.</value>
        public ScheduledInstancesThreshold ScheduledInstancesThreshold { get; set; }

        /// <summary>
        /// Gets the ready to run instances threshold.
        /// </summary>
        /// <value>The ready to run instances threshold.</value>
        public ReadyToRunInstancesThreshold ReadyToRunInstancesThreshold { get; set; }

        /// <summary>
        /// Gets or sets the application filters.
        /// </summary>
        /// <value>The application filters.</value>
        public List<BizTalkFilter> ApplicationFilters { get; set; }

        /// <summary>
        /// Gets or sets the resource filters e.g. Orchestrations / Send Ports.
        /// </summary>
        /// <value>The resource filters.</value>
        public List<BizTalkFilter> ResourceFilters { get; set; }

        /// <summary>
        /// Gets or sets the health check configuration.
        /// </summary>
        /// <value>The health check configuration.</value>
        public HealthCheckConfiguration HealthCheckConfiguration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [destination encrypt connection].
        /// </summary>
        /// <value><c>true</c> if [destination encrypt connection]; otherwise, <c>false</c>.</value>
        public bool TargetEncryptConnection { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether [destination trust server certificate].
        /// </summary>
        /// <value><c>true</c> if [destination trust server certificate]; otherwise, <c>false</c>.</value>
        public bool TargetTrustServerCertificate { get; set; } = true;

        /// <summary>
        /// SQL command timeout in seconds. Default 30. Not serialized with the settings.
        /// </summary>
        [JsonIgnore]
        public int SqlCommandTimeoutSeconds { get; set; } = 30;

        /// <summary>
        /// Gets or sets the tracking.
        /// </summary>
        /// <value>The tracking.</value>
        public TrackingSettings.Tracking Tracking { get; set; }
    }
}

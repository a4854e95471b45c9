/*
 * Holds the agent's configuration: environment and culture, connection options, retention days,
 * audit and visibility switches, instance thresholds, application and resource filters, and the
 * health check and tracking sections. The constructor and property initialisers set the defaults,
 * and they run before a JSON deserialiser assigns the values present in its input. Keys missing
 * from the input therefore keep these defaults.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;

namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class SettingsModel
{
    /// <summary>
    /// Filters start empty, Tracking starts with DisableOrchestrationTracking false, and cumulative
    /// update checks are switched on. That last step relies on a new HealthCheckConfiguration
    /// already holding an Assemblies object.
    /// </summary>
    public SettingsModel()
    {
        ApplicationFilters = new List<BizTalkFilter>();
        ResourceFilters = new List<BizTalkFilter>();

        // Initialize default tracking configuration (new schema under "Tracking")
        Tracking = new TrackingSettings.Tracking
        {
            DisableOrchestrationTracking = false
        };

        // Initialize health check configuration
        HealthCheckConfiguration = new HealthCheckConfiguration();
        
        // Enable cumulative update check by default
        HealthCheckConfiguration.Assemblies.CheckCumulativeUpdates = true;

        CSVDelimiter = ";";
    }

    public bool HighAvailability { get; set; }
    public string HighAvailabilityNodeName { get; set; }
    public string Environment { get; set; }
    public bool Debug { get; set; }
    public string CultureInfo { get; set; }
    public string Version { get; set; }
    public string CSVDelimiter { get; set; }
    public bool Enabled { get; set; }
    public string ConnectionString { get; set; }
    /// <summary>
    /// Encryption defaults to true for both source and target, but only the target trusts the
    /// server certificate by default.
    /// </summary>
    public bool TargetEncryptConnection { get; set; } = true;
    /// <summary>
    /// Excluded from JSON, so it stays 30 unless code sets it.
    /// </summary>
    [JsonIgnore] 
    public int SqlCommandTimeoutSeconds { get; set; } = 30;
    public bool TargetTrustServerCertificate { get; set; } = true;
    public bool SourceEncryptConnection { get; set; }  = true;
    public bool SourceTrustServerCertificate { get; set; }

    public bool UseMonitorAgentDatabase { get; set; }
    public string MonitorAgentConnectionString { get; set; }

    public int DaysToKeepSuspendedHistory { get; set; }
    public int DaysToKeepAudits { get; set; }

    public bool AuditIsEnabled { get; set; }

    public bool UseDetailedDescription { get; set; }

    public bool HostLookupIPv4 { get; set; }

    public bool SuspendedInstancesByService { get; set; }

    public bool SuspendedMessagesBodyVisibility { get; set; }

    public bool SuspendedMessagesContextVisibility { get; set; }

    public bool PipelineWarnForMissingTracking { get; set; }

    public bool PipelineWarnForFullTracking { get; set; }

    /// <summary>
    /// The threshold sections have no initialiser and stay null until set.
    /// </summary>
    public SuspendedInstancesThreshold SuspendedInstancesThreshold { get; set; }

    public ActiveInstancesThreshold ActiveInstancesThreshold { get; set; }

    public DehydratedInstancesThreshold DehydratedInstancesThreshold { get; set; }

    public RetryingInstancesThreshold RetryingInstancesThreshold { get; set; }

    public ScheduledInstancesThreshold ScheduledInstancesThreshold { get; set; }
    public ReadyToRunInstancesThreshold ReadyToRunInstancesThreshold { get; set; }

    public List<BizTalkFilter> ApplicationFilters { get; set; }

    public List<BizTalkFilter> ResourceFilters { get; set; }

    public HealthCheckConfiguration HealthCheckConfiguration { get; set; }

    // New structured tracking configuration
    public TrackingSettings.Tracking Tracking { get; set; }
}

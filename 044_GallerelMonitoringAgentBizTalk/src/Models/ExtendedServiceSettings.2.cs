/*
 * Extends the shared ServiceSettings with BizTalk monitoring options: high-availability identity,
 * application and resource filters, instance-state thresholds, tracking, health check, audit
 * retention and display settings. The constructor creates both filter lists empty and sets
 * HighAvailability, which cannot change later. Other members keep their type defaults, except
 * SqlCommandTimeoutSeconds, which starts at 30.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

using System.Collections.Generic;
using Libraries.Service.Models;
using Newtonsoft.Json;
using Settings;
using TrackingSettings;

/// <inheritdoc />
public class ExtendedServiceSettings : ServiceSettings
{
    public int SqlCommandTimeoutSeconds { get; set; } = 30;

    /// <inheritdoc />
    public ExtendedServiceSettings(bool highAvailability,
        string highAvailabilityNodeName)
    {
        ApplicationFilters = new List<BizTalkFilter>();
        ResourceFilters = new List<BizTalkFilter>();
        HighAvailability = highAvailability;
        HighAvailabilityNodeName = highAvailabilityNodeName;
    }

    /// <summary>
    /// The private setter means the value passed to the constructor holds for the life of the
    /// object.
    /// </summary>
    public bool HighAvailability { get; private set; }

    public string HighAvailabilityNodeName { get; set; }

    public ActiveInstancesThreshold ActiveInstancesThreshold { get; set; }

    public List<BizTalkFilter> ApplicationFilters { get; set; }

    public bool AuditIsEnabled { get; set; }

    public string CSVDelimiter { get; set; }

    public string CultureInfo { get; set; }

    public int DaysToKeepAudits { get; set; }

    public int DaysToKeepSuspendedHistory { get; set; }

    public DehydratedInstancesThreshold DehydratedInstancesThreshold { get; set; }
    public bool Enabled { get; set; }

    /// <summary>
    ///     HealthCheck Settings
    /// </summary>
    public HealthCheckConfiguration HealthCheckConfiguration { get; set; }

    public bool HostLookupIPv4 { get; set; }

    /// <summary>
    /// Newtonsoft.Json writes and reads this under the name SuspendedInstancesByService, not
    /// InstancesByService, so stored settings must use that key.
    /// </summary>
    [JsonProperty("SuspendedInstancesByService")]
    public bool InstancesByService { get; set; }

    /// <summary>
    /// This setter is internal, as are those of PipelineWarnForFullTracking and
    /// UseMonitorAgentDatabase, so only code in this assembly can assign them.
    /// </summary>
    public string MonitorAgentConnectionString { get; internal set; }

    public bool PipelineWarnForFullTracking { get; internal set; }

    public bool PipelineWarnForMissingTracking { get; set; }

    public ReadyToRunInstancesThreshold ReadyToRunInstancesThreshold { get; set; }

    public List<BizTalkFilter> ResourceFilters { get; set; }

    public RetryingInstancesThreshold RetryingInstancesThreshold { get; set; }

    public ScheduledInstancesThreshold ScheduledInstancesThreshold { get; set; }

    public bool SuspendedMessagesBodyVisibility { get; set; }
    public bool SuspendedMessagesContextVisibility { get; set; }

    public SuspendedInstancesThreshold SuspendedInstancesThreshold { get; set; }

    public TrackingSettings.Tracking Tracking { get; set; }

    public bool UseDetailedDescription { get; set; }

    public bool UseMonitorAgentDatabase { get; internal set; }
}

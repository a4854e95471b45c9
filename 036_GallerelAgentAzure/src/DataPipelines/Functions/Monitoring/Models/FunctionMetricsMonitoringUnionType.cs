using Gallerel.Agent.Azure.Settings.Enums;

namespace Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.Models;

/// <summary>
/// Represents monitoring data for Azure Functions metrics collected from Application Insights.
/// Contains function execution statistics used for monitoring and alerting.
/// </summary>
public class FunctionMetricsMonitoringUnionType
{
    /// <summary>
    /// Indicates if initial data collection is complete.
    /// </summary>
    public bool InitialCollectionComplete { get; set; }

    /// <summary>
    /// Indicates if resources should be deleted rather than evaluated for monitoring.
    /// </summary>
    public bool Delete { get; set; }

    /// <summary>
    /// The start time of this metrics collection window.
    /// </summary>
    public DateTimeOffset? CollectionWindowStart { get; set; }

    /// <summary>
    /// The end time of this metrics collection window.
    /// </summary>
    public DateTimeOffset? CollectionWindowEnd { get; set; }

    /// <summary>
    /// Collection of function execution metrics.
    /// </summary>
    public List<FunctionAppInsightsMetricData> Metrics { get; set; } = [];

    /// <summary>
    /// Lookback period used for the monitoring data collection (e.g., 1 hour, 1 day, 7 days).
    /// </summary>
    public LookbackTimeSpan LookbackPeriod { get; set; } = LookbackTimeSpan.P1H;
}

/*
 * Builds one snapshot of per-function request statistics per call. GetDataAsync walks
 * subscriptions where both Functions and Azure monitoring are on, and Collect finds each function
 * app's Application Insights component by instrumentation key. It runs one Kusto summary per app
 * and maps every result row, read by column name, to a metric record. The records are written with
 * a window ending at the time of writing; records that the tracker returns go out in a separate
 * message flagged Delete, and the first call also sends a completion marker.
 */
using System.Globalization;
using System.Threading.Channels;

using Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Azure.Managers;

namespace Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring;

/// <summary>
/// For each Function App with Azure monitoring on and an Application Insights resource, reads the
/// request statistics of its functions over the lookback window from Application Insights (counts,
/// durations, last success and failure). One message a cycle; functions no longer reported for
/// three cycles are sent in a deletion message.
/// </summary>
public class FunctionMetricsMonitorDataCollector(
    ILogger<FunctionMetricsMonitorDataCollector> logger,
    IOptions<AgentSettingsModel> options,
    IAzureApiConnectionFactory connectionFactory) : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private Settings.Monitoring _monitoring = options.Value.Monitoring;
    private bool _initialCollectionComplete;
    /// <summary>
    /// Keyed by subscription id rather than display name; the action does nothing, since deletion
    /// is signalled on the message itself.
    /// </summary>
    private readonly MissingResources<FunctionAppInsightsMetricData> _metrics = new(m => $"{m.SubscriptionId}/{m.ResourceGroup}/{m.FunctionAppName}/{m.FunctionName}", _ => { });

    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        var metrics = new List<FunctionAppInsightsMetricData>();
        var collected = true;
        // The default applies only when no subscription qualifies; otherwise each subscription
        // overwrites it, so the message carries the last one's lookback.
        var lookback = Settings.Enums.LookbackTimeSpan.P15M;
        foreach (var subscription in _monitoring.Subscriptions.Where(s => s.Enabled && s.Functions is { Enabled: true, AzureMonitoringIsEnabled: true }))
        {
            lookback = subscription.Functions.LookbackTimeSpan;
            try
            {
                Collect(subscription, metrics);
            }
            catch (Exception ex)
            {
                collected = false;
                logger.LogError(ex, "Error collecting Function metrics of subscription '{Subscription}'", subscription.DisplayName);
            }
        }

        // The window end is taken after collection, and its start is end minus the lookback as
        // minutes, so 15 gives a quarter hour.
        var end = DateTimeOffset.UtcNow;
        var deleted = _metrics.Update(metrics);
        await WriteAsync(writer, new FunctionMetricsMonitoringUnionType { Metrics = metrics, LookbackPeriod = lookback, CollectionWindowStart = end.AddMinutes(-(int)lookback), CollectionWindowEnd = end }, stoppingToken);
        // The deletion message is sent only when Update returns records, and it carries no window
        // bounds.
        if (deleted.Count > 0)
        {
            await WriteAsync(writer, new FunctionMetricsMonitoringUnionType { Delete = true, Metrics = deleted, LookbackPeriod = lookback }, stoppingToken);
        }

        if (!_initialCollectionComplete)
        {
            await WriteAsync(writer, new FunctionMetricsMonitoringUnionType { InitialCollectionComplete = true }, stoppingToken);
            _initialCollectionComplete = true;
        }

        return collected;
    }

    private void Collect(SubscriptionSettings subscription, List<FunctionAppInsightsMetricData> metrics)
    {
        var connection = connectionFactory.CreateForSubscription(subscription);
        var minutes = (int)subscription.Functions.LookbackTimeSpan;
        // Components are loaded once per subscription, before any site is checked.
        var components = new ApplicationInsightsManager(connection, subscription.SubscriptionId).GetComponents() ?? [];
        foreach (var site in (new WebSitesManager(connection, subscription.SubscriptionId).GetAll() ?? [])
            .Where(site => site.Kind?.Contains("functionapp", StringComparison.OrdinalIgnoreCase) == true && subscription.IsResourceGroupEnabled(site.ResourceGroupName)))
        {
            var manager = new WebSitesManager(connection, subscription.SubscriptionId, site.ResourceGroupName);
            // This call is outside any try, so its failure aborts the remaining apps of the
            // subscription.
            var key = manager.GetConfig(site.Name)?.APPINSIGHTS_INSTRUMENTATIONKEY;
            var component = string.IsNullOrWhiteSpace(key) ? null : components.FirstOrDefault(c => string.Equals(c.Properties?.InstrumentationKey, key, StringComparison.OrdinalIgnoreCase));
            // Apps without a key, a matching component, or an AppId are skipped entirely.
            if (component?.Properties?.AppId is not { } appId)
            {
                continue;
            }

            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again; =~ compares the role name ignoring case, and one row is
            // summarized per operation_Name.
            var query = $"requests | where cloud_RoleName =~ '{site.Name.Replace("\\", "\\\\").Replace("'", "\\'")}' and timestamp > ago({minutes}m)"
                + " | summarize SuccessCount = countif(success == true), FailureCount = countif(success == false), AverageDuration = avg(duration), MaxDuration = max(duration),"
                + " MinDuration = min(duration), P95Duration = percentile(duration, 95), LastExecutionTime = max(timestamp), LastSuccessTime = maxif(timestamp, success == true),"
                + " LastFailureTime = maxif(timestamp, success == false) by operation_Name";
            var table = manager.GetPrimaryResult(appId, manager.ToQueryJson(query))?.Tables?.FirstOrDefault();
            // Columns are looked up by name, so the column order of the result does not matter.
            var columns = (table?.Columns ?? []).Select(c => c.Name).ToList();
            foreach (var row in table?.Rows ?? [])
            {
                // Returns null when the column is absent or the row is shorter than its index.
                string? Cell(string name) => columns.IndexOf(name) is var index and >= 0 && index < row.Count ? row[index] : null;
                metrics.Add(new FunctionAppInsightsMetricData
                {
                    FunctionName = Cell("operation_Name") ?? string.Empty,
                    FunctionAppName = site.Name,
                    ResourceGroup = site.ResourceGroupName,
                    SubscriptionId = subscription.SubscriptionId,
                    ApplicationInsightsResourceId = component.Id,
                    SuccessCount = (int)Number(Cell("SuccessCount")),
                    FailureCount = (int)Number(Cell("FailureCount")),
                    AverageDuration = Duration(Cell("AverageDuration")),
                    MaxDuration = Duration(Cell("MaxDuration")),
                    MinDuration = Duration(Cell("MinDuration")),
                    P95Duration = Duration(Cell("P95Duration")),
                    LastExecutionTime = Time(Cell("LastExecutionTime")),
                    LastSuccessTime = Time(Cell("LastSuccessTime")),
                    LastFailureTime = Time(Cell("LastFailureTime")),
                    LookbackPeriod = subscription.Functions.LookbackTimeSpan,
                    RequestsPerMinute = (Number(Cell("SuccessCount")) + Number(Cell("FailureCount"))) / minutes
                });
            }
        }
    }

    private static double Number(string? value) => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : 0;

    /// <summary>
    /// An empty cell gives null; a non-numeric one gives a zero duration.
    /// </summary>
    private static TimeSpan? Duration(string? milliseconds) => string.IsNullOrEmpty(milliseconds) ? null : TimeSpan.FromMilliseconds(Number(milliseconds));

    /// <summary>
    /// A timestamp without an offset is taken as UTC; unparsable text gives null.
    /// </summary>
    private static DateTimeOffset? Time(string? value) =>
        DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var time) ? time : null;

    private ValueTask WriteAsync(ChannelWriter<MonitorUnionType> writer, FunctionMetricsMonitoringUnionType data, CancellationToken stoppingToken) =>
        writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringFunctionMetrics,
            ResourceUpdateInterval = TimeSpan.FromSeconds(_monitoring.IntervalInSeconds),
            FunctionMetricsMonitoringType = data
        }, stoppingToken);

    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken) => _monitoring = settings.Monitoring;

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Every cycle queries the whole lookback window again; there is no per-configuration time to reset.
    }
}

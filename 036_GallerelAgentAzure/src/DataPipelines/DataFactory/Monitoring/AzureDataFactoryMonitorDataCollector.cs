/*
 * Builds the data factory and pipeline monitoring messages each cycle from every enabled
 * subscription that has data factory monitoring turned on. Collect lists the factories, skips
 * those in disabled resource groups, and counts each factory's pipelines and other items. It then
 * queries pipeline runs once per factory over the longest lookback and builds one evaluation per
 * pipeline from its runs and thresholds. After the MissingResources trackers append what this
 * cycle missed, GetDataAsync writes factories and pipeline evaluations as two messages with
 * different source types. On the first cycle, each is followed by its own completion marker.
 */
using System.Globalization;
using System.Threading.Channels;

using Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.DataFactory;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns;

namespace Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring;

/// <summary>
/// Reads the subscription's data factories in monitored resource groups from Azure Resource
/// Manager, their pipelines and the pipeline runs inside each pipeline's lookback window, with the
/// thresholds of the pipeline's specific entry or of the configuration. Factories go to the
/// factory processor and pipelines to the pipeline processor; what is gone for three cycles is sent
/// as deleted.
/// </summary>
public class AzureDataFactoryMonitorDataCollector(
    ILogger<AzureDataFactoryMonitorDataCollector> logger,
    IOptions<AgentSettingsModel> options,
    IAzureApiConnectionFactory connectionFactory) : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private Settings.Monitoring _monitoring = options.Value.Monitoring;
    private bool _initialCollectionComplete;
    /// <summary>
    /// Factories are keyed by subscription display name, resource group and factory name; pipelines
    /// add the pipeline name to that key.
    /// </summary>
    private readonly MissingResources<DataFactoryData> _factories = new(f => $"{f.SubscriptionDisplayName}/{f.ResourceGroup}/{f.DataFactoryName}", f => f.Delete = true);
    private readonly MissingResources<PipelineEvaluationData> _pipelines = new(p => $"{p.SubscriptionDisplayName}/{p.ResourceGroup}/{p.DataFactoryName}/{p.PipelineName}", p => p.Delete = true);

    /// <summary>
    /// Returns false if any subscription threw. Entries that Collect had already added before the
    /// exception stay in data and are sent.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        var data = new DataFactoryMonitoringUnionType();
        var collected = true;
        foreach (var subscription in _monitoring.Subscriptions.Where(s => s.Enabled && s.DataFactories is { Enabled: true }))
        {
            try
            {
                Collect(subscription, data);
            }
            catch (Exception ex)
            {
                collected = false;
                logger.LogError(ex, "Error collecting data factories of subscription '{Subscription}'", subscription.DisplayName);
            }
        }

        data.DataFactories.AddRange(_factories.Update(data.DataFactories.ToList()));
        data.PipelineEvaluations.AddRange(_pipelines.Update(data.PipelineEvaluations.ToList()));
        // Factories travel with the MonitoringDataFactoryPipeline type and pipeline evaluations
        // with MonitoringDataFactoryPipelineRun. Each message carries only its own list.
        await WriteAsync(writer, SourceType.MonitoringDataFactoryPipeline, new DataFactoryMonitoringUnionType { DataFactories = data.DataFactories }, stoppingToken);
        await WriteAsync(writer, SourceType.MonitoringDataFactoryPipelineRun, new DataFactoryMonitoringUnionType { PipelineEvaluations = data.PipelineEvaluations }, stoppingToken);
        if (!_initialCollectionComplete)
        {
            // Each source type gets its own marker, written after its data on the first cycle
            // only.
            await WriteAsync(writer, SourceType.MonitoringDataFactoryPipeline, new DataFactoryMonitoringUnionType { InitialCollectionComplete = true }, stoppingToken);
            await WriteAsync(writer, SourceType.MonitoringDataFactoryPipelineRun, new DataFactoryMonitoringUnionType { InitialCollectionComplete = true }, stoppingToken);
            _initialCollectionComplete = true;
        }

        return collected;
    }

    private void Collect(SubscriptionSettings subscription, DataFactoryMonitoringUnionType data)
    {
        var configuration = subscription.DataFactories;
        var manager = new DataFactoryManager(connectionFactory.CreateForSubscription(subscription), subscription.SubscriptionId);
        // One timestamp sets both the query bounds and every pipeline's window, so all windows in
        // a cycle share the same end.
        var now = DateTime.UtcNow;
        foreach (var factory in manager.GetDataFactories() ?? [])
        {
            var resourceGroup = factory.ResourceGroupName;
            // Factories are listed for the whole subscription and filtered by resource group here.
            if (!subscription.IsResourceGroupEnabled(resourceGroup))
            {
                continue;
            }

            // Pipelines are read before the factory entry so that PipelineCount and the run query
            // can use them. Each of the other counts is a separate call through the manager.
            var pipelines = manager.GetPipelinesByDataFactory(resourceGroup, factory.Name) ?? [];
            data.DataFactories.Add(new DataFactoryData
            {
                DataFactoryName = factory.Name,
                SubscriptionDisplayName = subscription.DisplayName,
                ResourceGroup = resourceGroup,
                SubscriptionId = subscription.SubscriptionId,
                ResourceId = factory.Id,
                ProvisioningState = factory.Properties?.ProvisioningState,
                Version = factory.Properties?.Version,
                Location = factory.Location,
                CreatedOn = factory.Properties?.CreateTime is { } created && created != default ? new DateTimeOffset(created, TimeSpan.Zero) : null,
                PipelineCount = pipelines.Count,
                IntegrationRuntimeCount = manager.GetIntegrationRuntimeCount(resourceGroup, factory.Name),
                LinkedServiceCount = manager.GetLinkedServiceCount(resourceGroup, factory.Name),
                DatasetCount = manager.GetDatasetCount(resourceGroup, factory.Name),
                TriggerCount = manager.GetTriggerCount(resourceGroup, factory.Name)
            });

            // One run query covers the longest lookback of the factory's pipelines.
            var settings = pipelines.ToDictionary(pipeline => pipeline.Name, pipeline => SpecificOf(configuration, factory.Name, resourceGroup, pipeline.Name), StringComparer.OrdinalIgnoreCase);
            // For example, pipelines with lookbacks of 60 and 1440 minutes give one query over the
            // last 1440 minutes, and each pipeline then keeps only runs from its own window. With
            // no pipelines, the configuration's lookback is the default, though no query runs in
            // that case.
            var longest = settings.Values.Select(specific => Lookback(configuration, specific)).DefaultIfEmpty((int)configuration.LookbackTimeSpan).Max();
            // No runs are queried when run monitoring is off or the factory has no pipelines, so
            // every evaluation then gets an empty run list.
            var runs = configuration.PipelineRunsMonitoringIsEnabled && pipelines.Count > 0
                ? manager.QueryAllPipelineRunsByDataFactory(resourceGroup, factory.Name, new PipelineRunsQuery
                {
                    LastUpdatedAfter = now.AddMinutes(-longest).ToString("o", CultureInfo.InvariantCulture),
                    LastUpdatedBefore = now.ToString("o", CultureInfo.InvariantCulture)
                })
                : [];

            foreach (var pipeline in pipelines)
            {
                var specific = settings[pipeline.Name];
                // A specific entry supplies thresholds only when UseGlobalThresholds is false;
                // otherwise each threshold falls back to the configuration.
                // AllowedThresholdExceedCount and ClearDateTimeUTC are the exceptions: they come
                // from the specific entry whenever one exists.
                var thresholds = specific is { UseGlobalThresholds: false } ? specific : null;
                var lookback = Lookback(configuration, specific);
                // The description prefers a non-empty specific description, then the pipeline's
                // own, then an empty string. Runs are matched to the pipeline by name ignoring
                // case and converted with ToRunData.
                data.PipelineEvaluations.Add(new PipelineEvaluationData
                {
                    Description = specific?.Description is { Length: > 0 } description ? description : pipeline.Properties?.Description ?? string.Empty,
                    HasActivities = pipeline.Properties?.Activities?.Length > 0,
                    PipelineName = pipeline.Name,
                    DataFactoryName = factory.Name,
                    SubscriptionDisplayName = subscription.DisplayName,
                    ResourceGroup = resourceGroup,
                    PipelineRunsMonitoringIsEnabled = configuration.PipelineRunsMonitoringIsEnabled,
                    // Runs started before the pipeline's ClearDateTimeUTC (set by "Ignore previous runs") no longer count.
                    Runs = runs.Where(run => string.Equals(run.PipelineName, pipeline.Name, StringComparison.OrdinalIgnoreCase) && run.RunStart >= now.AddMinutes(-lookback)
                            && run.RunStart >= (specific?.ClearDateTimeUTC ?? DateTime.MinValue))
                        .Select(run => ToRunData(run, factory.Name, resourceGroup, subscription.DisplayName)).ToList(),
                    MaxExecutionCountError = thresholds?.MaxExecutionCountError ?? configuration.MaxExecutionCountError,
                    MaxExecutionCountWarning = thresholds?.MaxExecutionCountWarning ?? configuration.MaxExecutionCountWarning,
                    MinExecutionCountError = thresholds?.MinExecutionCountError ?? configuration.MinExecutionCountError,
                    MinExecutionCountWarning = thresholds?.MinExecutionCountWarning ?? configuration.MinExecutionCountWarning,
                    DurationError = thresholds?.DurationError ?? configuration.DurationError,
                    DurationWarning = thresholds?.DurationWarning ?? configuration.DurationWarning,
                    EnableRunDurationTolerance = thresholds?.EnableRunDurationTolerance ?? configuration.EnableRunDurationTolerance,
                    AllowedThresholdExceedCount = specific?.AllowedThresholdExceedCount ?? configuration.AllowedThresholdExceedCount,
                    InterimStatusCode = thresholds?.InterimStatusCode ?? configuration.InterimStatusCode,
                    ClearDateTimeUTC = specific?.ClearDateTimeUTC,
                    LookbackTimeSpanMinutes = lookback
                });
            }
        }
    }

    /// <summary>
    /// The first specific entry whose factory and pipeline names match, ignoring case, wins. An
    /// entry with an empty resource group matches any group.
    /// </summary>
    private static SpecificDataFactoryConfiguration? SpecificOf(DataFactoryConfiguration configuration, string factoryName, string resourceGroup, string pipelineName) =>
        configuration.SpecificPipelines.FirstOrDefault(specific =>
            string.Equals(specific.DataFactoryName, factoryName, StringComparison.OrdinalIgnoreCase)
            && string.Equals(specific.Name, pipelineName, StringComparison.OrdinalIgnoreCase)
            && (string.IsNullOrEmpty(specific.ResourceGroupName) || string.Equals(specific.ResourceGroupName, resourceGroup, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// The lookback is in minutes, since callers pass it to AddMinutes. The specific value is used
    /// under the same UseGlobalThresholds rule as the thresholds.
    /// </summary>
    private static int Lookback(DataFactoryConfiguration configuration, SpecificDataFactoryConfiguration? specific) =>
        (int)(specific is { UseGlobalThresholds: false } ? specific.LookbackTimeSpan : configuration.LookbackTimeSpan);

    /// <summary>
    /// Run times are marked as UTC without conversion. A run without an end or a duration keeps
    /// those fields null, and a DurationInMs of 90000 gives a Duration of 1.5 minutes.
    /// </summary>
    private static PipelineRunData ToRunData(PipelineRun run, string factoryName, string resourceGroup, string subscriptionDisplayName) => new()
    {
        PipelineName = run.PipelineName,
        DataFactoryName = factoryName,
        SubscriptionDisplayName = subscriptionDisplayName,
        ResourceGroup = resourceGroup,
        RunId = run.RunId,
        Status = run.Status,
        RunStart = new DateTimeOffset(DateTime.SpecifyKind(run.RunStart, DateTimeKind.Utc)),
        RunEnd = run.RunEnd is { } end ? new DateTimeOffset(DateTime.SpecifyKind(end, DateTimeKind.Utc)) : null,
        Duration = run.DurationInMs is { } duration ? TimeSpan.FromMilliseconds(duration) : null,
        ErrorMessage = run.Message,
        TriggerName = run.InvokedBy?.Name
    };

    /// <summary>
    /// The caller picks the source type. The interval is read at write time, so a reload applies to
    /// the next message.
    /// </summary>
    private ValueTask WriteAsync(ChannelWriter<MonitorUnionType> writer, SourceType type, DataFactoryMonitoringUnionType data, CancellationToken stoppingToken) =>
        writer.WriteAsync(new MonitorUnionType
        {
            Type = type,
            ResourceUpdateInterval = TimeSpan.FromSeconds(_monitoring.IntervalInSeconds),
            DataFactoryMonitoringType = data
        }, stoppingToken);

    /// <summary>
    /// Only the settings reference is swapped; the trackers and the initial-collection flag keep
    /// their state.
    /// </summary>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken) => _monitoring = settings.Monitoring;

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Every cycle reads all factories again; there is no per-configuration time to reset.
    }
}

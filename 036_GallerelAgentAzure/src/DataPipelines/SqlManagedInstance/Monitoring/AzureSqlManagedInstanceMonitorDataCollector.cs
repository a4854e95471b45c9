/*
 * Collects monitoring readings for Azure SQL Managed Instances on each cycle and writes them to a
 * channel as messages, one message per instance. GetDataAsync drives a cycle. It walks every
 * enabled subscription, lists its instances, filters them by resource group and exclude pattern,
 * reads each one through ReadInstanceDataAsync and writes the result, marking the instance's key
 * as seen. After the cycle it either sends a one-time initial-collection marker or counts how many
 * cycles in a row each known key went unseen, and sends a delete message once that count reaches
 * the threshold. Two process-wide sets remember instances without the worker metric and
 * subscriptions without Resource Health, and Reload clears both while swapping the settings.
 */
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Threading.Channels;

using Azure;
using Azure.Core;
using Azure.Identity;
using Azure.Monitor.Query;
using Azure.Monitor.Query.Models;
using Azure.ResourceManager;
using Azure.ResourceManager.Resources;
using Azure.ResourceManager.ResourceHealth;
using Azure.ResourceManager.Sql;
using Azure.ResourceManager.Sql.Models;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.DataPipelines.SqlManagedInstance.Monitoring.Models;
using Gallerel.Agent.Azure.Resilience;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.SqlManagedInstance;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Azure.DataPipelines.SqlManagedInstance.Monitoring;

/// <summary>
/// Data collector for monitoring Azure SQL Managed Instances.
/// Collects the instance state, the reserved and used storage space, and the average
/// CPU and worker thread consumption. The used storage space can be compared against
/// the space used a number of days ago, so that the agent can warn days in front of
/// the instance being full.
/// </summary>
public class AzureSqlManagedInstanceMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
  /// <summary>
  /// The time span of the Azure Monitor minute intervals that are read for the storage metrics.
  /// </summary>
  private static readonly TimeSpan MetricWindow = TimeSpan.FromMinutes(30);

  /// <summary>
  /// SQL Managed Instances that do not offer the worker threads metric.
  /// Azure rejects the metric with a BadRequest when the instance metric namespace does
  /// not provide it, so it is remembered - for the lifetime of the process - to avoid
  /// querying (and logging) it once per configured monitoring window.
  /// </summary>
  private static readonly ConcurrentDictionary<string, bool> InstancesWithoutWorkersMetric =
    new(StringComparer.OrdinalIgnoreCase);

  /// <summary>
  /// Subscriptions where Azure Resource Health is not available to the App Registration.
  /// Reading the health is per subscription, so a missing permission would otherwise be
  /// retried - and reported - once per monitored instance and per monitoring time window.
  /// </summary>
  private static readonly ConcurrentDictionary<string, bool> SubscriptionsWithoutResourceHealth =
    new(StringComparer.OrdinalIgnoreCase);

  /// <summary>
  /// Number of consecutive cycles a resource may be missing before it is deleted from the workspace.
  /// </summary>
  private const int DELETION_THRESHOLD = 3;

  /// <summary>
  /// Key separator used in resource keys.
  ///   Format: SqlManagedInstance{KeySeparator}{SubscriptionDisplayName}{KeySeparator}{ResourceGroup}{KeySeparator}{InstanceName}
  /// </summary>
  private const string KeySeparator = ">>>";

  /// <summary>
  /// Instance level metric with the reserved storage space in megabytes.
  /// </summary>
  private const string ReservedStorageMetric = "reserved_storage_mb";

  /// <summary>
  /// Instance level metric with the used storage space in megabytes.
  /// </summary>
  private const string UsedStorageMetric = "storage_space_used_mb";

  /// <summary>
  /// Instance level metric with the average CPU percent.
  /// </summary>
  private const string CpuMetric = "avg_cpu_percent";

  /// <summary>
  /// Instance level metric with the average worker thread percent.
  /// </summary>
  private const string WorkersMetric = "avg_workers_percent";

  private readonly ILogger<AzureSqlManagedInstanceMonitorDataCollector> _logger;
  /// <summary>
  /// Optional, and used only by Reload to drop cached actions for the SQL Managed Instance
  /// categories.
  /// </summary>
  private readonly IAzureActionCacheInvalidator? _actionCacheInvalidator;
  /// <summary>
  /// Maps each resource key to the number of consecutive cycles it has been missed: 0 when it was
  /// written this cycle, removed once its delete message is sent.
  /// </summary>
  private readonly ConcurrentDictionary<string, int> _lastSeenResources = new();
  /// <summary>
  /// Timestamps per key; ResetLastProcessedTimeForConfiguration sets the ones whose key contains a
  /// configuration id back to DateTime.MinValue.
  /// </summary>
  private readonly ConcurrentDictionary<string, DateTime> _lastProcessedTime = new();

  /// <summary>
  /// Replaced by Reload; a collection cycle reads the subscription list once at its start, so a
  /// running cycle keeps the list it began with.
  /// </summary>
  private Settings.Monitoring? _monitoringConfig;
  /// <summary>
  /// Seconds, stamped as ResourceUpdateInterval on every message this collector writes, including
  /// markers and deletions.
  /// </summary>
  private int _globalInterval;
  /// <summary>
  /// False until the first GetDataAsync call finishes; it decides between sending the marker and
  /// processing missing resources.
  /// </summary>
  private bool _initialCollectionComplete;

  public AzureSqlManagedInstanceMonitorDataCollector(
      ILogger<AzureSqlManagedInstanceMonitorDataCollector> logger,
      IOptions<AgentSettingsModel> options,
      IAzureActionCacheInvalidator? actionCacheInvalidator = null)
  {
    _logger = logger;
    _actionCacheInvalidator = actionCacheInvalidator;
    // Settings are read once here; later changes arrive only through Reload.
    _monitoringConfig = options.Value.Monitoring;
    _globalInterval = _monitoringConfig.IntervalInSeconds;
  }

  /// <summary>
  /// Checks whether an instance name matches any exclude filter. Invalid patterns are
  /// ignored so a bad filter can never stop the collection.
  /// </summary>
  public bool IsInstanceExcluded(string instanceName, IEnumerable<SqlManagedInstanceExcludeFilter>? excludeFilters)
  {
    // A null filter list excludes nothing.
    if (excludeFilters == null)
    {
      return false;
    }

    // Disabled or blank filters are skipped, and the first matching filter decides.
    foreach (var filter in excludeFilters.Where(f => f.Enabled && !string.IsNullOrWhiteSpace(f.Filter)))
    {
      try
      {
        // The match is case-insensitive and unanchored, so a pattern matches anywhere in the name:
        // "test" excludes "sqlmi-test-01".
        if (Regex.IsMatch(instanceName, filter.Filter, RegexOptions.IgnoreCase))
        {
          return true;
        }
      }
      catch (ArgumentException argEx)
      {
        // An invalid pattern is logged on every call, which means once per instance per cycle, and
        // the remaining filters are still tried.
        _logger.LogWarning(argEx, "Invalid regex pattern in SQL Managed Instances exclude filter: '{Filter}'", filter.Filter);
      }
    }

    return false;
  }

  /// <summary>
  /// Finds the per instance settings an instance matches, by name - and by resource group when
  /// the settings define one. A match applies its own limits instead of the configuration-wide ones.
  /// </summary>
  public static SpecificSqlManagedInstanceSettings? FindSpecificInstance(
      SqlManagedInstanceConfiguration? configuration, string instanceName, string resourceGroup)
  {
    // Null configuration or a null list means no per-instance settings apply.
    var specificInstances = configuration?.SpecificInstances;

    if (specificInstances == null)
    {
      return null;
    }

    // The first enabled entry whose trimmed name equals the instance name wins, ignoring case. A
    // blank ResourceGroupName matches any group, so " mi01 " with no group matches mi01
    // everywhere, while group "Prod" matches only the lowercased group "prod".
    return specificInstances.FirstOrDefault(s =>
        s.Enabled &&
        string.Equals(s.Name?.Trim(), instanceName, StringComparison.OrdinalIgnoreCase) &&
        (string.IsNullOrWhiteSpace(s.ResourceGroupName) ||
          string.Equals(s.ResourceGroupName.Trim(), resourceGroup, StringComparison.OrdinalIgnoreCase)));
  }

  /// <inheritdoc />
  public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
  {
    // A fresh set per call, holding the key of every message written this cycle;
    // ProcessMissingResourcesAsync compares the tracked keys against it.
    ConcurrentBag<string> seenThisCycle = [];

    try
    {
      // Per-instance and per-subscription errors are caught inside, so only failures outside those
      // loops reach the catch below.
      await CollectSqlManagedInstanceDataAsync(writer, seenThisCycle, stoppingToken);
      return true;
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "An error occurred while collecting Azure SQL Managed Instance data.");
      return false;
    }
    finally
    {
      // The finally block also runs after a failed collection. On the first call the marker
      // follows any instance messages already written, and missing-resource processing is skipped,
      // so the first cycle only builds the seen set.
      if (!_initialCollectionComplete)
      {
        // The marker carries no instances, only InitialCollectionComplete = true.
        await writer.WriteAsync(new MonitorUnionType
        {
          Type = SourceType.MonitoringSqlManagedInstance,
          ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval),
          SqlManagedInstanceMonitoringType = new SqlManagedInstanceMonitoringUnionType
          {
            InitialCollectionComplete = true,
            Instances = []
          }
        }, stoppingToken);

        _initialCollectionComplete = true;
        _logger.LogInformation("Initial collection cycle for Azure SQL Managed Instance monitoring completed.");
      }
      else
      {
        // From the second call on this runs even when collection threw, so every key not written
        // this time counts one missed cycle.
        await ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
      }
    }
  }

  /// <summary>
  /// Extracts the resource group name from an Azure resource identifier and lowercases it
  /// for case-insensitive comparison.
  /// </summary>
  private static string ExtractResourceGroup(ResourceIdentifier resourceId)
    => (resourceId.ResourceGroupName ?? string.Empty).ToLowerInvariant();

  /// <summary>
  /// Subscriptions and instances are handled one after another; errors are isolated per instance
  /// and per subscription, while a requested cancellation stops the whole cycle.
  /// </summary>
  private async Task CollectSqlManagedInstanceDataAsync(
      ChannelWriter<MonitorUnionType> writer,
      ConcurrentBag<string> seenThisCycle,
      CancellationToken stoppingToken)
  {
    _logger.LogDebug("Collecting SQL Managed Instance data from Azure...");

    // The Where is lazy over the collection captured here, so disabled subscriptions are filtered
    // as the loop goes.
    var enabledSubscriptions = _monitoringConfig!.Subscriptions.Where(s => s.Enabled);

    foreach (var subscription in enabledSubscriptions)
    {
      var instanceConfig = subscription.SqlManagedInstances;

      // Skip subscriptions that are not configured for SQL Managed Instance monitoring
      if (instanceConfig == null || !instanceConfig.Enabled)
      {
        // No instances of a skipped subscription are written, so keys it reported earlier start
        // counting toward deletion.
        continue;
      }

      try
      {
        // Each subscription uses its own app registration; the same credential is passed on for
        // the metric, database and health reads.
        var credential = AzureCredentialHelper.CreateCredential(
            subscription.TenantId,
            subscription.ClientId,
            subscription.ClientSecret);

        var armClient = AzureCredentialHelper.CreateArmClient(credential);
        var subscriptionId = SubscriptionResource.CreateResourceIdentifier(subscription.SubscriptionId);
        var subscriptionResource = armClient.GetSubscriptionResource(subscriptionId);

        // Track which instances we found in Azure
        var foundInstances = new List<(string Name, string ResourceGroup)>();

        // If listing fails, for example for lack of permission, control jumps to the
        // subscription-level catch and the not-found check below is skipped.
        await foreach (var instance in subscriptionResource.GetManagedInstancesAsync(cancellationToken: stoppingToken))
        {
          var instanceName = instance.Data.Name;

          try
          {
            stoppingToken.ThrowIfCancellationRequested();

            var resourceGroup = ExtractResourceGroup(instance.Id);
            // Recorded before the group and exclude checks, so skipped instances still count as
            // found and never produce a not-found placeholder.
            foundInstances.Add((instanceName, resourceGroup));

            // A skipped instance is not written and not marked seen, so an instance reported
            // earlier is deleted after the threshold.
            if (!subscription.IsResourceGroupEnabled(resourceGroup))
            {
              continue;
            }

            // Excluded instances follow the same path: nothing is written, and their earlier keys
            // age out.
            if (IsInstanceExcluded(instanceName, instanceConfig.ExcludeFilters))
            {
              _logger.LogDebug(
                  "SQL Managed Instance '{InstanceName}' in resource group '{ResourceGroup}' excluded by filter",
                  instanceName,
                  resourceGroup);
              continue;
            }

            var instanceData = await ReadInstanceDataAsync(
                  instance,
                  subscription,
                  credential,
                  _logger,
                  stoppingToken);

            // The instance is marked seen only after a successful write.
            await WriteInstanceDataAsync(writer, instanceData, seenThisCycle, stoppingToken);

            _logger.LogDebug(
                "Collected SQL Managed Instance '{InstanceName}' in resource group '{ResourceGroup}': ReservedMb={ReservedMb}, UsedMb={UsedMb}",
                instanceName,
                resourceGroup,
                instanceData.ReservedStorageMb,
                instanceData.UsedStorageMb);
          }
          catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
          {
            // Rethrown only when the stopping token asked for it; other
            // OperationCanceledExceptions fall through to the generic catch and count as an
            // instance failure.
            throw;
          }
          catch (Exception ex)
          {
            // A failing instance writes nothing and is not marked seen, so it counts as missed
            // this cycle.
            _logger.LogWarning(
                ex,
                "Error collecting data for SQL Managed Instance '{InstanceName}' in subscription '{SubscriptionId}'",
                instanceName,
                subscription.SubscriptionId);
          }
        }

        // Runs only after the full listing succeeded, comparing the configured instances with
        // foundInstances.
        await WriteSpecificInstancesNotFoundAsync(
            writer,
            subscription,
            instanceConfig,
            foundInstances,
            seenThisCycle,
            stoppingToken);
      }
      catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
      {
        throw;
      }
      catch (Exception ex)
      {
        // A failing subscription is logged and the loop moves on to the next one.
        _logger.LogError(
            ex,
            "Error collecting SQL Managed Instances for subscription '{SubscriptionId}'. Ensure the App Registration has the Reader role on the subscription.",
            subscription.SubscriptionId);
      }
    }
  }

  /// <summary>
  /// Reads the per instance data used by the monitors: state, reserved storage, used storage,
  /// average CPU and worker thread consumption and - when configured - the used storage space
  /// a number of days ago. A measurement that fails is logged and simply left out, so the
  /// remaining monitors can still be evaluated.
  /// </summary>
  public static async Task<SqlManagedInstanceData> ReadInstanceDataAsync(
      ManagedInstanceResource instance,
      SubscriptionSettings subscription,
      TokenCredential credential,
      ILogger logger,
      CancellationToken stoppingToken)
  {
    // The full resource id string is both the target of the metric queries and the key in the
    // worker-metric skip set.
    var instanceId = instance.Id.ToString();
    var resourceGroup = ExtractResourceGroup(instance.Id);

    // Read the configuration SAFE: a half configured subscription must still
    // report the instances it monitors
    var sqlManagedInstances = subscription.SqlManagedInstances ?? new();
    // The matched per-instance settings only override WarningLimit and ErrorLimit; every other
    // limit comes from the subscription-wide configuration.
    var specificInstance = FindSpecificInstance(sqlManagedInstances, instance.Data.Name, resourceGroup);
    // Out-of-range windows are pulled into 5–1440 minutes: 2 becomes 5, 2000 becomes 1440.
    var timeWindowMinutes = Math.Clamp(sqlManagedInstances.MetricTimeWindowMinutes, 5, 1440);
    // The lookback is kept between 1 and 90 days.
    var lookbackDays = Math.Clamp(sqlManagedInstances.GrowthLookbackDays, 1, 90);

    // Seeded from the ARM instance data and settings; metric fields that cannot be read stay null.
    var instanceData = new SqlManagedInstanceData
    {
      Name = instance.Data.Name,
      ResourceGroup = resourceGroup,
      SubscriptionDisplayName = subscription.DisplayName,
      State = instance.Data.State?.ToString(),
      ProvisioningState = instance.Data.ProvisioningState?.ToString(),
      EvaluateInstanceState = sqlManagedInstances.MonitorInstanceState,

      // StorageSizeInGB is the reserved storage of the instance, in gigabytes
      ReservedStorageMb = instance.Data.StorageSizeInGB != null ? (double)instance.Data.StorageSizeInGB * 1024 : null,

      // Per instance limits take precedence over the configuration-wide ones
      WarningLimit = specificInstance?.WarningLimit ?? sqlManagedInstances.WarningLimit,
      ErrorLimit = specificInstance?.ErrorLimit ?? sqlManagedInstances.ErrorLimit,

      GrowthLookbackDays = lookbackDays,
      DaysUntilFullWarningLimit = sqlManagedInstances.DaysUntilFullWarningLimit,
      DaysUntilFullErrorLimit = sqlManagedInstances.DaysUntilFullErrorLimit,

      MetricTimeWindowMinutes = timeWindowMinutes,
      CpuWarningLimit = sqlManagedInstances.CpuWarningLimit,
      CpuErrorLimit = sqlManagedInstances.CpuErrorLimit,
      WorkersWarningLimit = sqlManagedInstances.WorkersWarningLimit,
      WorkersErrorLimit = sqlManagedInstances.WorkersErrorLimit
    };

    // Shared by the main metric query and the lookback query; the worker query is called without
    // it.
    var resiliencePipeline = AzureResiliencePolicies.CreateAzureRetryPolicy(logger, retryCount: 3);
    var metricsClient = AzureCredentialHelper.CreateMetricsClient(credential);
    // Captured once so the CPU window and the lookback window share one reference time.
    var now = DateTimeOffset.UtcNow;

    try
    {
      // One query for storage and CPU. Its range is the larger of 30 minutes and the window: a 15
      // minute window queries 30 minutes, a 60 minute window queries 60.
      var metricsResponse = await resiliencePipeline.ExecuteAsync(async ct =>
          await metricsClient.QueryResourceAsync(instanceId, [ReservedStorageMetric, UsedStorageMetric, CpuMetric], new MetricsQueryOptions
          {
            // Never smaller than the consumption window used below
            TimeRange = new QueryTimeRange(TimeSpan.FromMinutes(Math.Max(MetricWindow.TotalMinutes, timeWindowMinutes))),
            Granularity = TimeSpan.FromMinutes(1),
            Aggregations = { MetricAggregationType.Average }
          }, ct), stoppingToken);

      // A metric without averaged points leaves its field unset.
      foreach (var metric in metricsResponse.Value.Metrics)
      {
        // The values with an average, newest first
        var values = metric.TimeSeries
            .SelectMany(timeSeries => timeSeries.Values)
            .Where(value => value.Average.HasValue)
            .OrderByDescending(value => value.TimeStamp)
            .ToList();

        if (values.Count == 0)
        {
          continue;
        }

        // The newest averaged minute, which is the reading used for both storage metrics.
        var latestAverage = values[0].Average!.Value;

        if (string.Equals(metric.Name, ReservedStorageMetric, StringComparison.OrdinalIgnoreCase))
        {
          // The instance size metric is the more accurate source of the reserved storage
          if (latestAverage > 0)
          {
            // A zero or negative reading keeps the GB-based value computed above.
            instanceData.ReservedStorageMb = latestAverage;
          }
        }
        else if (string.Equals(metric.Name, UsedStorageMetric, StringComparison.OrdinalIgnoreCase))
        {
          // The newest value inside the queried range, so it can be up to the range length old.
          instanceData.UsedStorageMb = latestAverage;
        }
        else if (string.Equals(metric.Name, CpuMetric, StringComparison.OrdinalIgnoreCase))
        {
          // A consumption reading: only valid within the configured monitoring time window
          var recent = values.Where(value => value.TimeStamp >= now.AddMinutes(-timeWindowMinutes)).ToList();

          if (recent.Count > 0)
          {
            // The mean of the per-minute averages inside the window: with a 15 minute window, only
            // points from the last 15 of the 30 queried minutes count.
            instanceData.AverageCpuPercent = recent.Average(value => value.Average!.Value);
          }
        }
      }

      // Logged at information level; a missing reading only skips the storage-based checks that
      // need it.
      if (instanceData.UsedStorageMb == null)
      {
        logger.LogInformation(
            "Azure Monitor returned no storage used value for SQL Managed Instance '{InstanceName}' in the last {Minutes} minutes (instance state: {State}).",
            instance.Data.Name,
            MetricWindow.TotalMinutes,
            instanceData.State);
      }
    }
    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
    {
      throw;
    }
    catch (Exception ex)
    {
      // All three metrics are lost together here, and a null UsedStorageMb also skips the lookback
      // query below.
      logger.LogWarning(
          ex,
          "Could not read the storage and CPU metrics for SQL Managed Instance '{InstanceName}'. Ensure the App Registration has 'Reader' or 'Monitoring Reader' on the instance.",
          instance.Data.Name);
    }

    // Worker threads metric: resolved on its own so a worker metric that a specific
    // instance does not offer never fails the CPU and storage metrics above
    if ((sqlManagedInstances.WorkersWarningLimit > 0 || sqlManagedInstances.WorkersErrorLimit > 0) &&
        !InstancesWithoutWorkersMetric.ContainsKey(instanceId))
    {
      try
      {
        // Called directly, so a 400 reaches the catch on the first attempt, and the instance is
        // then skipped until Reload clears the set.
        var workersResponse = await metricsClient.QueryResourceAsync(instanceId, [WorkersMetric], new MetricsQueryOptions
        {
          TimeRange = new QueryTimeRange(TimeSpan.FromMinutes(timeWindowMinutes)),
          Granularity = TimeSpan.FromMinutes(1),
          Aggregations = { MetricAggregationType.Average }
        }, stoppingToken);

        // No timestamp filter is needed because the query range already equals the window, unlike
        // the CPU reading above.
        var recent = workersResponse.Value.Metrics
            .SelectMany(metric => metric.TimeSeries)
            .SelectMany(timeSeries => timeSeries.Values)
            .Where(value => value.Average.HasValue)
            .ToList();

        if (recent.Count > 0)
        {
          instanceData.AverageWorkersPercent = recent.Average(value => value.Average!.Value);
        }
      }
      catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
      {
        throw;
      }
      catch (RequestFailedException ex) when (ex.Status == 400)
      {
        // Remembered: the instance metric namespace does not offer this metric
        InstancesWithoutWorkersMetric.TryAdd(instanceId, true);

        logger.LogInformation(
            "SQL Managed Instance '{InstanceName}' does not offer the '{Metric}' metric; worker threads are not evaluated for it.",
            instance.Data.Name,
            WorkersMetric);
      }
      catch (Exception ex)
      {
        // Other failures are not remembered, so the metric is queried again next cycle.
        logger.LogWarning(
            ex,
            "Could not read the worker threads metric for SQL Managed Instance '{InstanceName}'; it is not evaluated this cycle.",
            instance.Data.Name);
      }
    }

    // Storage used a number of days ago: the basis of the days until full evaluation
    if ((sqlManagedInstances.DaysUntilFullWarningLimit > 0 || sqlManagedInstances.DaysUntilFullErrorLimit > 0) &&
        instanceData.UsedStorageMb != null)
    {
      // The range ends lookbackDays before now and spans 30 minutes: with 7 days it covers from 7
      // days plus 30 minutes ago up to 7 days ago.
      try
      {
        // Same aggregation as the latest reading - a raw single minute point would compare
        // two different aggregations against each other and skew the computed growth rate
        var previousResponse = await resiliencePipeline.ExecuteAsync(async ct =>
            await metricsClient.QueryResourceAsync(instanceId, [UsedStorageMetric], new MetricsQueryOptions
            {
              TimeRange = new QueryTimeRange(
                    now.AddDays(-lookbackDays).Add(-MetricWindow),
                    MetricWindow),
              Granularity = TimeSpan.FromMinutes(1),
              Aggregations = { MetricAggregationType.Average }
            }, ct), stoppingToken);

        // The newest averaged point in that range, or null when the range holds none.
        instanceData.PreviousUsedStorageMb = previousResponse.Value.Metrics
            .SelectMany(metric => metric.TimeSeries)
            .SelectMany(timeSeries => timeSeries.Values)
            .Where(value => value.Average.HasValue)
            .OrderByDescending(value => value.TimeStamp)
            .FirstOrDefault()?.Average;
      }
      catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
      {
        throw;
      }
      catch (Exception ex)
      {
        // On failure the previous value stays null and only the days-until-full evaluation is
        // skipped.
        logger.LogWarning(
            ex,
            "Could not read the storage used {Days} days ago for SQL Managed Instance '{InstanceName}'; the days until full are not evaluated this cycle.",
            lookbackDays,
            instance.Data.Name);
      }
    }

    // Database status: a status other than Online points at a broken database
    if (sqlManagedInstances.MonitorDatabaseStatus)
    {
      try
      {
        // Pages through every database of the instance.
        await foreach (var database in instance.GetManagedDatabases().GetAllAsync(stoppingToken))
        {
          var status = database.Data.Status?.ToString();

          // A blank status is ignored; any non-blank status other than Online, in any letter case,
          // is recorded.
          if (!string.IsNullOrWhiteSpace(status) && !string.Equals(status, "Online", StringComparison.OrdinalIgnoreCase))
          {
            // Keyed by database name, so a repeated name keeps the last status seen.
            instanceData.DatabasesNotOnline[database.Data.Name] = status;
          }
        }
      }
      catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
      {
        throw;
      }
      catch (Exception ex)
      {
        // Entries added before the failure stay in DatabasesNotOnline.
        logger.LogWarning(
            ex,
            "Could not list the databases of SQL Managed Instance '{InstanceName}'; the database status is not evaluated this cycle.",
            instance.Data.Name);
      }
    }

    // Skipped for every instance of a subscription already recorded as lacking Resource Health.
    if (sqlManagedInstances.MonitorResourceHealth &&
        !SubscriptionsWithoutResourceHealth.ContainsKey(subscription.SubscriptionId))
    {
      try
      {
        // A separate ArmClient built from the same credential as the subscription listing.
        var availability = await AzureCredentialHelper.CreateArmClient(credential)
            .GetAvailabilityStatusAsync(instance.Id, filter: null, expand: null, cancellationToken: stoppingToken);

        // Missing properties leave both health fields null.
        instanceData.AvailabilityState = availability.Value.Properties?.AvailabilityState?.ToString();
        instanceData.AvailabilitySummary = availability.Value.Properties?.Summary;
      }
      catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
      {
        throw;
      }
      catch (Exception ex)
      {
        // Remembered: reading Azure Resource Health is a subscription scoped operation,
        // so a missing permission would otherwise be repeated on every cycle
        SubscriptionsWithoutResourceHealth.TryAdd(subscription.SubscriptionId, true);

        // Any failure, not only a missing permission, turns health reading off for the whole
        // subscription until Reload.
        logger.LogWarning(
            ex,
            "Could not read Azure Resource Health for SQL Managed Instance '{InstanceName}'; resource health is not evaluated for subscription '{SubscriptionId}' until the configuration is reloaded. Register the 'Microsoft.ResourceHealth' resource provider on the subscription, or uncheck 'Monitor Azure resource health' on the SQL Managed Instances tab.",
            instance.Data.Name,
            subscription.SubscriptionId);
      }
    }

    return instanceData;
  }

  /// <summary>
  /// Writes a not-found message for the enabled specific instances, with a resource group,
  /// that were not found in Azure.
  /// </summary>
  private async Task WriteSpecificInstancesNotFoundAsync(
      ChannelWriter<MonitorUnionType> writer,
      SubscriptionSettings subscription,
      SqlManagedInstanceConfiguration configuration,
      List<(string Name, string ResourceGroup)> foundInstances,
      ConcurrentBag<string> seenThisCycle,
      CancellationToken stoppingToken)
  {
    // Only enabled entries with a name are checked.
    foreach (var specificInstance in (configuration.SpecificInstances ?? Enumerable.Empty<SpecificSqlManagedInstanceSettings>()).Where(s => s.Enabled && !string.IsNullOrWhiteSpace(s.Name)))
    {
      var specificName = specificInstance.Name!.Trim();
      // Lowercased to match the lowercased groups recorded in foundInstances.
      var specificRg = (specificInstance.ResourceGroupName ?? string.Empty).Trim().ToLowerInvariant();

      // When resource group is not specified, match by name only (consistent with SQL MI matching logic)
      var wasFound = foundInstances.Any(found =>
          string.Equals(found.Item1, specificName, StringComparison.OrdinalIgnoreCase) &&
          (specificRg.Length == 0 || string.Equals(found.Item2, specificRg, StringComparison.OrdinalIgnoreCase)));

      // A placeholder is written only for a missing entry whose group is given and enabled;
      // name-only entries never produce one.
      if (!wasFound && specificRg.Length > 0 && subscription.IsResourceGroupEnabled(specificRg))
      {
        _logger.LogDebug(
            "Specific SQL Managed Instance '{InstanceName}' in resource group '{ResourceGroup}' was not found in subscription '{SubscriptionId}'",
            specificName,
            specificRg,
            subscription.SubscriptionId);

        // The placeholder carries identity and the not-found flag only, with no limits or
        // readings.
        var notFoundData = new SqlManagedInstanceData
        {
          Name = specificName,
          ResourceGroup = specificRg,
          SubscriptionDisplayName = subscription.DisplayName,
          IsSpecificInstanceNotFound = true
        };

        // Marking the placeholder seen keeps its key from being deleted while it stays configured
        // and missing.
        await WriteInstanceDataAsync(writer, notFoundData, seenThisCycle, stoppingToken);
      }
    }
  }

  /// <summary>
  /// One channel message per instance, followed by marking the key seen for the missing-resource
  /// tracking.
  /// </summary>
  protected async Task WriteInstanceDataAsync(
      ChannelWriter<MonitorUnionType> writer,
      SqlManagedInstanceData instanceData,
      ConcurrentBag<string> seenThisCycle,
      CancellationToken stoppingToken)
  {
    await writer.WriteAsync(new MonitorUnionType
    {
      Type = SourceType.MonitoringSqlManagedInstance,
      SqlManagedInstanceMonitoringType = new SqlManagedInstanceMonitoringUnionType
      {
        Instances = [instanceData]
      },
      ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval)
    }, stoppingToken);

    // Example: display name "Prod", group "rg-data", instance "mi01" give
    // "SqlManagedInstance>>>Prod>>>rg-data>>>mi01".
    var resourceKey = $"SqlManagedInstance{KeySeparator}{instanceData.SubscriptionDisplayName}{KeySeparator}{instanceData.ResourceGroup}{KeySeparator}{instanceData.Name}";
    MarkResourceAsSeen(resourceKey, seenThisCycle);
  }

  /// <summary>
  /// Swaps settings and clears the skip sets; the missed-cycle counts and the initial-collection
  /// flag keep their values.
  /// </summary>
  public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
  {
    _monitoringConfig = settings.Monitoring;
    _globalInterval = settings.Monitoring.IntervalInSeconds;

    // The new configuration could enable the worker metric for instances that did not
    // offer it, and could grant the resource health permission - give both a fresh chance
    InstancesWithoutWorkersMetric.Clear();
    // Both sets are static, so this clears them for every collector object in the process.
    SubscriptionsWithoutResourceHealth.Clear();

    // Asks the invalidator, when one was injected, to drop the "sqlmanagedinstance" category
    // family.
    _actionCacheInvalidator?.InvalidateCategoryFamilies("sqlmanagedinstance");

    _logger.LogInformation("Azure SQL Managed Instance monitor data collector configuration reloaded.");
  }

  public void ResetLastProcessedTimeForConfiguration(Guid id)
  {
    // Matched by substring on the id's default string form; the list is materialized before the
    // dictionary is changed.
    var keysToReset = _lastProcessedTime.Keys
        .Where(k => k.Contains(id.ToString()))
        .ToList();

    foreach (var key in keysToReset)
    {
      // Entries are set to DateTime.MinValue, not removed.
      _lastProcessedTime[key] = DateTime.MinValue;
    }
  }

  private void MarkResourceAsSeen(string key, ConcurrentBag<string> seenThisCycle)
  {
    seenThisCycle.Add(key);
    // Adds a new key at 0 or resets an existing key's missed count to 0.
    _lastSeenResources.AddOrUpdate(key, 0, (_, _) => 0);
  }

  /// <summary>
  /// Only called from the second cycle on, after all messages of the cycle were written.
  /// </summary>
  private async Task ProcessMissingResourcesAsync(ChannelWriter<MonitorUnionType> writer, ConcurrentBag<string> seenThisCycle, CancellationToken stoppingToken)
  {
    var resourcesToDelete = new List<string>();

    // Iterates a snapshot so counts can be updated during the loop.
    foreach (var kvp in _lastSeenResources.ToArray())
    {
      var key = kvp.Key;

      if (!seenThisCycle.Contains(key))
      {
        // Counts up per consecutive missed cycle: a key missing in three cycles in a row gets
        // counts 1, 2 and 3 and is deleted on the third.
        var missedCycles = _lastSeenResources.AddOrUpdate(key, 1, (_, oldCount) => oldCount + 1);

        if (missedCycles >= DELETION_THRESHOLD)
        {
          resourcesToDelete.Add(key);

          _logger.LogInformation(
              "SQL Managed Instance: Resource '{Key}' not seen for {Cycles} cycles, marking for deletion",
              key,
              missedCycles);
        }
      }
    }

    // Deletions are sent after counting so one failed write doesn't disturb the counts of other
    // keys.
    foreach (var key in resourcesToDelete)
    {
      try
      {
        // Splits the key built in WriteInstanceDataAsync back into subscription display name,
        // group and instance name.
        var keyParts = key.Split(KeySeparator, StringSplitOptions.None);

        // Format: SqlManagedInstance>>>{SubscriptionDisplayName}>>>{ResourceGroup}>>>{InstanceName}
        if (keyParts.Length < 4)
        {
          // A key without four parts sends no deletion and stays tracked.
          continue;
        }

        var subscriptionDisplayName = keyParts[1];
        var resourceGroup = keyParts[2];
        var instanceName = keyParts[3];

        _logger.LogInformation(
            "SQL Managed Instance: Sending deletion message for '{Name}' in resource group '{ResourceGroup}' (subscription '{SubscriptionDisplayName}')",
            instanceName,
            resourceGroup,
            subscriptionDisplayName);

        // The deletion carries only the identity fields, which are enough to locate the instance.
        await writer.WriteAsync(new MonitorUnionType
        {
          Type = SourceType.MonitoringSqlManagedInstance,
          SqlManagedInstanceMonitoringType = new SqlManagedInstanceMonitoringUnionType
          {
            Delete = true,
            Instances = [new SqlManagedInstanceData
            {
              Name = instanceName,
              ResourceGroup = resourceGroup,
              SubscriptionDisplayName = subscriptionDisplayName
            }]
          },
          ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval)
        }, stoppingToken);

        // Removed only after a successful write. After a failed write the key stays at or above
        // the threshold, so the deletion is tried again next cycle.
        _lastSeenResources.TryRemove(key, out _);

        _logger.LogDebug("SQL Managed Instance: Removed '{Key}' from tracking dictionary after deletion", key);
      }
      catch (Exception ex)
      {
        // A failure is logged per key and the remaining deletions continue.
        _logger.LogError(ex, "SQL Managed Instance: Error processing deletion for '{Key}'", key);
      }
    }
  }
}

/*
 * Polls each enabled web service once its interval has elapsed, turns each response into a
 * MonitorUnionType written to a channel, and keeps per-service warning and error response-time
 * averages plus response-time metrics. The constructor and Reload load saved metrics from a file
 * under the content root and attach them to each enabled configuration. GetDataAsync opens a
 * lifecycle tracker session, checks every due service, updates statistics and either writes the
 * message or defers it when its key collides with another tracked key. The first call ends with an
 * initial-collection sentinel; later calls let the tracker emit deletion messages for unseen
 * resources and then publish deferred updates. At the end of a cycle, once more than two minutes
 * have passed since the last save, metrics are pushed and saved through the metrics service.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.WebServices.DataPipelines.WebServices.Monitoring.Models;
using Gallerel.Agent.WebServices.Models;
using Gallerel.Agent.WebServices.Services;
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Agent.WebServices.Models.Metrics;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.Agent.WebServices.Services.Helpers;

namespace Gallerel.Agent.WebServices.DataPipelines.WebServices.Monitoring;

public class WebServicesMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    #region Fields

    private readonly ILogger<WebServicesMonitorDataCollector> _logger;
    private readonly IWebRequesterHelperService _requester;
    private readonly IMetricsService _metricsService;
    private readonly IWebHostEnvironment _environment;
    /// <summary>
    /// Start time of the last check per ConfigurationId; a missing entry means the service is due
    /// on the next cycle, and DateTime.MinValue forces it to be due.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DateTime> _lastRun = new();
    /// <summary>
    /// The four dictionaries below are keyed by "{ApplicationId}_{Name}_warning" or "_error" and
    /// hold a running average and sample count of consecutive responses over the threshold, reset
    /// to zero by any response that stays under it.
    /// </summary>
    private readonly ConcurrentDictionary<string, long> _warningAverageResponseTimes = new();
    private readonly ConcurrentDictionary<string, long> _warningSamplesCounts = new();
    private readonly ConcurrentDictionary<string, long> _errorAverageResponseTimes = new();
    private readonly ConcurrentDictionary<string, long> _errorSamplesCounts = new();
    /// <summary>
    /// Not readonly because Reload replaces it with the new settings.
    /// </summary>
    private Settings.Monitoring _monitoringConfig;
    /// <summary>
    /// Starts at construction time, so the first save happens only once more than two minutes have
    /// passed.
    /// </summary>
    private DateTime _lastMetricsSave = DateTime.UtcNow;
    private readonly IResourceLifecycleTracker<ResourceKey> _resourceLifecycleTracker;
    /// <summary>
    /// False until the first GetDataAsync reaches its finally block; it chooses between the
    /// sentinel path and the missing-resource path there.
    /// </summary>
    private bool _initialCollectionComplete;

    #endregion

    #region Constructor

    public WebServicesMonitorDataCollector(
        ILogger<WebServicesMonitorDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        IWebRequesterHelperService requester,
        IMetricsService metricsService,
        IWebHostEnvironment environment,
        IResourceLifecycleTracker<ResourceKey> resourceLifecycleTracker)
    {
        _logger = logger;
        _requester = requester ?? throw new ArgumentNullException(nameof(requester));
        _metricsService = metricsService ?? throw new ArgumentNullException(nameof(metricsService));
        _environment = environment ?? throw new ArgumentNullException(nameof(environment));
        _resourceLifecycleTracker = resourceLifecycleTracker ?? throw new ArgumentNullException(nameof(resourceLifecycleTracker));
        // A settings model without a Monitoring section throws here, reported against the options
        // parameter.
        _monitoringConfig = options.Value.Monitoring ?? throw new ArgumentNullException(nameof(options));

        _metricsService.RegisterMonitoringConfiguration(_monitoringConfig);

        // Initialize metrics from metric.json if it exists
        InitializeMetricsFromFile();
    }

    /// <summary>
    /// Initializes in-memory metrics from metric.json file if it exists, otherwise starts with empty metrics
    /// </summary>
    private void InitializeMetricsFromFile()
    {
        try
        {
            // The metrics file is looked up in the host's content root, so the same path is read
            // on every Reload.
            var metricsFilePath = Path.Combine(_environment.ContentRootPath, Constants.MetricFileName);

            MetricsModel metricsModel = null;

            // Try to read metrics from file
            if (File.Exists(metricsFilePath))
            {
                try
                {
                    var fileContent = File.ReadAllText(metricsFilePath);

                    // AllowReadingFromString lets numbers stored as quoted strings deserialize
                    // instead of failing the whole file.
                    var jsonOptions = new System.Text.Json.JsonSerializerOptions
                    {
                        NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString
                    };

                    // Deserialize can return null (for a file containing just null), which the
                    // check below treats like a missing file.
                    metricsModel = System.Text.Json.JsonSerializer.Deserialize<MetricsModel>(fileContent, jsonOptions);

                    _logger.LogInformation("Loaded metrics from file: {FilePath}", metricsFilePath);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error reading metrics file, starting with empty metrics");
                    metricsModel = null; // Start empty if file is corrupt
                }
            }
            else
            {
                _logger.LogInformation("Metrics file not found, starting with empty metrics: {FilePath}", metricsFilePath);
            }

            // Initialize metrics for all enabled WebServiceConfigurations
            if (metricsModel == null)
            {
                // No metrics file or error reading it - initialize with empty metrics
                metricsModel = new MetricsModel();
            }

            // Only enabled configurations get metrics objects; a file entry matches on Name and
            // Uri, both case-insensitive, and if several match, the first one wins.
            foreach (var ws in _monitoringConfig.WebServices.Where(x => x.Enabled))
            {
                var metric = metricsModel.Metrics?.FirstOrDefault(m =>
                    string.Equals(m.Name, ws.Name, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(m.Uri, ws.Uri, StringComparison.OrdinalIgnoreCase));

                // An entry that matches but has no ResponseTime is treated as absent and starts
                // empty.
                if (metric != null && (metric.ResponseTime != null))
                {
                    // Initialize metrics for this Web Service Configuration
                    ws.ResponseTimesMetrics = new ValueMetrics(metric.ResponseTime);

                    _logger.LogDebug("Loaded metrics for web service '{WebServiceName}' from file", ws.Name);
                }
                else
                {
                    // Initialize empty metrics for this Web Service Configuration
                    ws.ResponseTimesMetrics = new ValueMetrics();

                    _logger.LogDebug("Initialized empty metrics for web service '{WebServiceName}'", ws.Name);
                }

                // Initialize the metrics statistic queue (empty, will be populated during runtime)
                ws.ResponseTimesLastHistory = new FixedSizedQueue<IStatistic>(100);
            }

            _logger.LogInformation("Metrics initialization complete for {Count} web services",
                _monitoringConfig.WebServices.Count(x => x.Enabled));
        }
        catch (Exception ex)
        {
            // Any failure outside the file read, such as in the loop above, falls back to empty
            // metrics for every enabled service so later code finds non-null objects.
            _logger.LogError(ex, "Error initializing metrics from file, starting with empty metrics");

            // On any error, initialize all configurations with empty metrics

            foreach (var ws in _monitoringConfig.WebServices.Where(x => x.Enabled))
            {
                ws.ResponseTimesMetrics = new ValueMetrics();
                ws.ResponseTimesLastHistory = new FixedSizedQueue<IStatistic>(100);
            }
        }
    }

    #endregion

    #region IDataCollector Implementation

    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // Stays null if anything throws before NewCycle returns; the finally block then skips
        // missing-resource processing.
        ICycleSession<ResourceKey>? session = null;

        // Accumulator for updates that are deferred because their key collides with another key
        // that exists on the server. Published (ordered by pipelineId) in the finally block to
        // guarantee the curator processes the stale delete before the legitimate add.
        var deferredUpdates = new List<MonitorUnionType>();

        try
        {
            // Get all active web services enabled for monitoring
            var activeWebServices = _monitoringConfig.WebServices
                .Where(ws => ws.Enabled).ToList();

            var globalInterval = _monitoringConfig.IntervalInSeconds;

            // Begin a new lifecycle cycle -- records known WebServices before collection
            session = _resourceLifecycleTracker.NewCycle(
                activeWebServices,
                ws => ws.ConfigurationId);

            foreach (var ws in activeWebServices)
            {
                try
                {
                    // Taken before the request, so intervals are measured start to start and
                    // request time does not push the schedule later.
                    var startTs = DateTime.UtcNow;

                    // Breaking still runs the finally block, so the sentinel or deletions and
                    // deferred updates are still attempted.
                    if (stoppingToken.IsCancellationRequested)
                        break;

                    // Statistics keys use ApplicationId and Name, so two services with the same
                    // name in different applications keep separate averages.
                    var statisticsKey = $"{ws.ApplicationId}_{ws.Name}";
                    var sources = statisticsKey + "_warning";
                    var sourceError = statisticsKey + "_error";

                    var interval = GetEffectiveInterval(globalInterval, ws.PollingInterval);

                    // Check if it's time to run this web service
                    if (_lastRun.TryGetValue(ws.ConfigurationId, out var lastRun))
                    {
                        // With a 60 s interval and a last run 45 s ago, 45 < 60 so the service is
                        // skipped this cycle.
                        if (startTs - lastRun < TimeSpan.FromSeconds(interval))
                            continue;
                    }

                    // Recorded before the request, so the tracker is told the service ran even if
                    // the request or write below throws.
                    session.RanThisCycle(ws.ConfigurationId);

                    var associatedApplication = _monitoringConfig.Applications
                        .FirstOrDefault(x => x.ApplicationId == ws.ApplicationId);

                    // The throw is caught by the per-service catch below, logged, and _lastRun is
                    // not updated, so the service is retried next cycle.
                    if(associatedApplication is null)
                        throw new NullReferenceException($"Associated application not found with applicationId {ws.ApplicationId}");

                    // Perform the web service check
                    var serverData = await _requester.SendRequestAsync(ws);

                    // Update response time statistics
                    if (!(serverData.MissingCert || serverData.InternalError || serverData.Timeout || serverData.NotFound))
                    {
                        // Only successful responses feed the averages; on a certificate, internal,
                        // timeout or not-found failure the message still carries the previous
                        // averages and counts unchanged.
                        UpdateResponseTimeStatistics(sources, sourceError, serverData.ResponseTime, ws);

                        // Collect metrics for this web service
                        CollectMetrics(ws, serverData.ResponseTime);
                    }

                    // WebServiceConfiguration is attached as the live object, including its
                    // metrics and history.
                    var monitorUnion = new MonitorUnionType
                    {
                        Type = SourceType.WebService,
                        WebServiceMonitoringType = new WebServiceMonitoringData
                        {
                            Name = ws.Name,
                            Application = new Application()
                            {
                                ApplicationId = associatedApplication.ApplicationId,
                                Name = associatedApplication.Name,
                                Description = associatedApplication.Description
                            },
                            Uri = ws.Uri,
                            PollingInterval = ws.PollingInterval,
                            ServerData = serverData,
                            WebServiceConfiguration = ws,
                            WarningAverageResponseTime = _warningAverageResponseTimes.GetValueOrDefault(sources),
                            WarningSamplesCount = _warningSamplesCounts.GetValueOrDefault(sources),
                            ErrorAverageResponseTime = _errorAverageResponseTimes.GetValueOrDefault(sourceError),
                            ErrorSamplesCount = _errorSamplesCounts.GetValueOrDefault(sourceError),
                        },
                        ResourceUpdateInterval = TimeSpan.FromSeconds(interval)
                    };

                    // Mark WebService as seen
                    var resourceKey = new ResourceKey(ws.Name, CategoryTypeService.WebService.Name, associatedApplication.Name);

                    // The key uses the application's name rather than its id, matching the keys
                    // the tracker compares for collisions and deletions.
                    session.MarkResourceAsSeen(resourceKey, ws.ConfigurationId);

                    // Defer (rather than write) an update whose key collides with another key
                    // that exists on the server; the pipeline id changes so the collision resolves.
                    if (CollidesWithAnotherTrackedKey(resourceKey))
                    {
                        deferredUpdates.Add(monitorUnion);
                    }
                    else
                    {
                        await writer.WriteAsync(monitorUnion, stoppingToken).ConfigureAwait(false);
                    }

                    // Updated only after the message is written or deferred; if the write throws,
                    // the service stays due and is retried.
                    _lastRun[ws.ConfigurationId] = startTs;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error collecting data for web service '{WebServiceName}'", ws.Name);
                }
            }

            // Process metrics periodically (every 2 minutes)
            if (_lastMetricsSave.AddMinutes(2) < DateTime.UtcNow)
            {
                await ProcessMetricsAsync();
            }            
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error collecting web service data");
        }
        finally
        {
            // On the first call missing-resource processing is skipped entirely, and deferred
            // updates go out before the sentinel.
            if (!_initialCollectionComplete)
            {
                _initialCollectionComplete = true;

                // Publish deferred updates before the sentinel so the curator sees the newer
                // pipelineId before the removed-app list is computed.
                await PublishAsync(deferredUpdates, writer, stoppingToken);

                var monitorUnionFirst = new MonitorUnionType
                {
                    Type = SourceType.WebService,
                    WebServiceMonitoringType = new WebServiceMonitoringData
                    {
                        InitialCollectionComplete = true
                    }
                };

                await writer.WriteAsync(monitorUnionFirst, stoppingToken).ConfigureAwait(false);
            }
            else if (session is not null)
            {
                // An OperationCanceledException is not caught here, so it leaves GetDataAsync
                // without publishing the deferred updates.
                try
                {
                    // Process any missing/deleted resources after data collection
                    await _resourceLifecycleTracker.ProcessMissingResourcesAsync(
                        session,
                        (key, ct) => SendDeletionAsync(key, writer, ct),
                        stoppingToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _logger.LogError(ex, "WebServices: Error processing missing resources");
                }

                // Publish deferred updates after deletes (and after any stale server-side index
                // entry was removed) so the update now finds a non-conflicting slot.
                await PublishAsync(deferredUpdates, writer, stoppingToken);
            }
        }

        // Returns true whenever no exception escapes; failures inside the loop are only logged.
        return true;
    }

    /// <summary>
    /// Returns <c>true</c> if the given key would collide with another key in
    /// <see cref="IResourceLifecycleTracker{TKey}.TrackedKeys"/> according to
    /// server-identity comparison (same Name+CategoryType, different ApplicationName).
    /// </summary>
    private bool CollidesWithAnotherTrackedKey(ResourceKey resourceKey)
    {
        // The key itself is skipped, so only a different tracked key with the same server identity
        // counts as a collision.
        return _resourceLifecycleTracker.TrackedKeys.Any(tracked =>
            tracked != resourceKey &&
            ResourceKeyServerIdentityComparer.Instance.Equals(tracked, resourceKey));
    }

    /// <summary>Writes each item in order to the channel.</summary>
    private static async Task PublishAsync(
        List<MonitorUnionType> updates,
        ChannelWriter<MonitorUnionType> writer,
        CancellationToken ct)
    {
        // Items are written in list order, which is the order the services were processed;
        // cancellation stops partway through the list.
        foreach (var item in updates)
        {
            await writer.WriteAsync(item, ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Sends deletion notification for a WebService via the writer.
    /// </summary>
    private async Task SendDeletionAsync(ResourceKey resourceKey, ChannelWriter<MonitorUnionType> writer, CancellationToken ct)
    {
        _logger.LogInformation("WebServices: Sending deletion message for '{Key}'", resourceKey);

        // An unknown category makes GetUnionTypeForDeletion throw, and that exception reaches the
        // tracker's callback.
        await writer.WriteAsync(GetUnionTypeForDeletion(resourceKey), ct);
    }

    /// <summary>
    /// Creates MonitorUnionType for deletion based on resource key category.
    /// </summary>
    private MonitorUnionType GetUnionTypeForDeletion(ResourceKey resourceKey)
    {
        // Only the WebService category is accepted; any other category throws ArgumentException
        // before a message is built.
        var sourceType = resourceKey.CategoryType switch
        {
            var category when category == CategoryTypeService.WebService.Name => SourceType.WebService,
            _ => throw new ArgumentException("Unknown category in resource key", nameof(resourceKey))
        };

        var unionType = new MonitorUnionType
        {
            Type = sourceType
        };

        if (resourceKey.CategoryType == CategoryTypeService.WebService.Name)
        {
            // A deletion message carries only the name, the application name and Delete; there is
            // no ApplicationId or Uri.
            unionType.WebServiceMonitoringType = new WebServiceMonitoringData
            {
                Name = resourceKey.Name,
                Application = new Settings.Application() { Name = resourceKey.ApplicationName },
                Delete = true
            };
        }

        return unionType;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Collects response time metrics for a configuration.
    /// </summary>
    private void CollectMetrics(WebServiceConfiguration ws, long responseTimeMs)
    {
        try
        {
            // Create response time statistic and enqueue it to history
            var responseTimeStatistic = new ResponseTimeStatistic(responseTimeMs);

            // The history holds a fixed number of statistics, created with a capacity of 100
            // during initialization.
            ws.ResponseTimesLastHistory.Enqueue(responseTimeStatistic);

            // Normally this is the statistic just enqueued, so its LogDateTime stamps the push
            // below.
            var lastStatistic = ws.ResponseTimesLastHistory.GetLastOrDefault();

            if (lastStatistic is not null)
            {
                // PushData receives the whole history, not just the new sample.
                ws.ResponseTimesMetrics.PushData(ws.ResponseTimesLastHistory, lastStatistic.LogDateTime);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error collecting metrics for web service '{WebServiceName}'", ws.Name);
        }
    }

    /// <summary>
    /// Processes metrics by pushing to ValueMetrics and saving to file.
    /// </summary>
    private async Task ProcessMetricsAsync()
    {
        try
        {
            // Push all metric data to ValueMetrics structures BEFORE saving to file
            foreach (var ws in _monitoringConfig.WebServices.Where(x => x.Enabled))
            {
                // Each enabled service pushes its history again, stamped with its latest
                // statistic, so the saved file reflects the newest data; services with no samples
                // are skipped.
                var responseTimesStatistic = ws.ResponseTimesLastHistory.GetLastOrDefault();

                if (responseTimesStatistic is not null)
                {
                    ws.ResponseTimesMetrics.PushData(ws.ResponseTimesLastHistory, responseTimesStatistic.LogDateTime);
                }
            }

            // Save metrics to file
            await _metricsService.SaveMetricsToFileAsync();

            // Only advanced after a successful save; if saving throws, the next cycle end tries
            // again.
            _lastMetricsSave = DateTime.UtcNow;

            _logger.LogDebug("Metrics saved to file");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing metrics");
        }
    }

    /// <summary>
    /// Warning and error streaks are tracked independently; a disabled threshold keeps its pair at
    /// zero.
    /// </summary>
    private void UpdateResponseTimeStatistics(string warningKey, string errorKey, long responseTime, WebServiceConfiguration ws)
    {
        // Update warning statistics
        if (ws.Response.WarningTimeEnabled && IsExpectedResponseTimeExceeded(responseTime, ws.Response.WarningTime))
        {
            // Example with a 500 ms warning time: responses of 600 and 800 give average 600 then
            // 700 with count 2; a following 400 ms response resets both to 0.
            var warningCount = _warningSamplesCounts.GetValueOrDefault(warningKey);
            var warningAvg = _warningAverageResponseTimes.GetValueOrDefault(warningKey);

            _warningAverageResponseTimes[warningKey] = GetAverageResponseTime(warningAvg, responseTime, warningCount);
            _warningSamplesCounts[warningKey] = warningCount + 1;
        }
        else
        {
            _warningAverageResponseTimes[warningKey] = 0L;
            _warningSamplesCounts[warningKey] = 0L;
        }

        // Update error statistics
        if (ws.Response.ErrorTimeEnabled && IsExpectedResponseTimeExceeded(responseTime, ws.Response.ErrorTime))
        {
            var errorCount = _errorSamplesCounts.GetValueOrDefault(errorKey);
            var errorAvg = _errorAverageResponseTimes.GetValueOrDefault(errorKey);

            _errorAverageResponseTimes[errorKey] = GetAverageResponseTime(errorAvg, responseTime, errorCount);
            _errorSamplesCounts[errorKey] = errorCount + 1;
        }
        else
        {
            _errorAverageResponseTimes[errorKey] = 0L;
            _errorSamplesCounts[errorKey] = 0L;
        }
    }

    private static long GetAverageResponseTime(long averageResponseTimeInMilliseconds, long responseTimeInMilliseconds,
        long numberOfResponseTimes)
    {
        // With no prior samples the stored average is ignored and the new value becomes the
        // average.
        if (numberOfResponseTimes == 0)
            return responseTimeInMilliseconds;

        // Integer arithmetic truncates: average 300 over 2 samples plus 601 gives (600 + 601) / 3
        // = 403. A very large average times count could overflow long.
        return ((averageResponseTimeInMilliseconds * numberOfResponseTimes) + responseTimeInMilliseconds) / (numberOfResponseTimes + 1);
    }

    private static bool IsExpectedResponseTimeExceeded(long responseTimeInMilliseconds, long maximumResponseTimeInMilliseconds)
    {
        // Strictly greater, so a response exactly equal to the threshold does not count as
        // exceeded.
        return responseTimeInMilliseconds > maximumResponseTimeInMilliseconds;
    }

    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        // The configuration is swapped before clearing and reloading, so InitializeMetricsFromFile
        // works on the new service list; _lastMetricsSave is left unchanged.
        _monitoringConfig = settings.Monitoring;

        _metricsService.RegisterMonitoringConfiguration(_monitoringConfig);

        // Clear in-memory statistics on reload
        ClearAllStatistics();

        // Reinitialize metrics from file on reload
        InitializeMetricsFromFile();
    }

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // DateTime.MinValue makes the elapsed time exceed any interval, so this configuration runs
        // on the next cycle; an unknown id just adds an entry.
        _lastRun[Id] = DateTime.MinValue;
    }

    private void ClearAllStatistics()
    {
        _lastRun.Clear();

        _warningAverageResponseTimes.Clear();
        _warningSamplesCounts.Clear();

        _errorAverageResponseTimes.Clear();
        _errorSamplesCounts.Clear();
    }

    #endregion

    #region Public Methods

    public int GetEffectiveInterval(int globalIntervalInSeconds, int localIntervalInSeconds)
    {
        // The larger of the two wins: global 60 and local 30 gives 60, so a local interval cannot
        // make a service poll more often than the global one.
        return localIntervalInSeconds > globalIntervalInSeconds ? localIntervalInSeconds : globalIntervalInSeconds;
    }

    #endregion
}

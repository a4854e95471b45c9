/*
 * Builds one Function Apps snapshot per call. GetDataAsync walks each subscription with Functions
 * monitoring on, and Collect lists its web sites, keeps function apps in enabled resource groups,
 * and appends an app record plus one metric record per function. When Azure monitoring is on and
 * the app's instrumentation key matches an Application Insights component, execution counts come
 * from one query per app and lookback window, cached for that app. Per-app failures are recorded
 * on the app or logged rather than thrown. The trackers' returned records are appended, the
 * snapshot is written, and a completion marker follows on the first call only.
 */
using System.Globalization;
using System.Threading.Channels;

using Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.Functions;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.AppServices.WebSites;

namespace Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring;

/// <summary>
/// Reads the Function Apps of the subscription in monitored resource groups from Azure Resource
/// Manager with their app settings and functions; where Azure monitoring is on and the app has an
/// Application Insights resource, each function's executions over its lookback window are read from
/// Application Insights. One message a cycle; what is gone for three cycles is sent as deleted.
/// </summary>
public class AzureFunctionsMonitorDataCollector(
    ILogger<AzureFunctionsMonitorDataCollector> logger,
    IOptions<AgentSettingsModel> options,
    IAzureApiConnectionFactory connectionFactory) : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private Settings.Monitoring _monitoring = options.Value.Monitoring;
    private bool _initialCollectionComplete;
    /// <summary>
    /// Keyed by subscription display name, resource group and app name; the second lambda marks
    /// records returned by Update as deleted.
    /// </summary>
    private readonly MissingResources<FunctionAppData> _apps = new(a => $"{a.SubscriptionDisplayName}/{a.ResourceGroupName}/{a.FunctionAppName}", a => a.Delete = true);
    /// <summary>
    /// The app name is in the key, so same-named functions in different apps are tracked apart.
    /// </summary>
    private readonly MissingResources<FunctionMetricData> _functions = new(f => $"{f.SubscriptionDisplayName}/{f.ResourceGroupName}/{f.FunctionAppName}/{f.FunctionName}", f => f.Delete = true);

    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        var data = new FunctionsMonitoringUnionType();
        var collected = true;
        foreach (var subscription in _monitoring.Subscriptions.Where(s => s.Enabled && s.Functions is { Enabled: true }))
        {
            try
            {
                // A throw here keeps whatever apps and functions of this subscription were already
                // added.
                Collect(subscription, data);
            }
            catch (Exception ex)
            {
                collected = false;
                logger.LogError(ex, "Error collecting Function Apps of subscription '{Subscription}'", subscription.DisplayName);
            }
        }

        // Update gets a copy, so appending its returned records to the same list is independent of
        // its reading.
        data.FunctionApps.AddRange(_apps.Update(data.FunctionApps.ToList()));
        data.FunctionMetrics.AddRange(_functions.Update(data.FunctionMetrics.ToList()));
        await WriteAsync(writer, data, stoppingToken);
        if (!_initialCollectionComplete)
        {
            await WriteAsync(writer, new FunctionsMonitoringUnionType { InitialCollectionComplete = true }, stoppingToken);
            _initialCollectionComplete = true;
        }

        return collected;
    }

    private void Collect(SubscriptionSettings subscription, FunctionsMonitoringUnionType data)
    {
        var configuration = subscription.Functions;
        var connection = connectionFactory.CreateForSubscription(subscription);
        var filters = configuration.ExcludeFilters.Where(f => f.Enabled && !string.IsNullOrWhiteSpace(f.Filter)).Select(f => f.Filter).ToList();
        // Loaded at most once per subscription, by the first app that needs an instrumentation key
        // lookup, then reused.
        List<Gallerel.Libraries.Azure.Models.ApplicationInsights.Components.Component>? components = null;
        // All sites are read at subscription level and the resource group check comes afterwards.
        foreach (var site in (new WebSitesManager(connection, subscription.SubscriptionId).GetAll() ?? []).Where(IsFunctionApp))
        {
            var resourceGroup = site.ResourceGroupName;
            if (!subscription.IsResourceGroupEnabled(resourceGroup))
            {
                continue;
            }

            // Scoped to the app's own resource group for the per-app calls that follow.
            var manager = new WebSitesManager(connection, subscription.SubscriptionId, resourceGroup);
            var app = new FunctionAppData
            {
                SubscriptionDisplayName = subscription.DisplayName,
                FunctionAppName = site.Name,
                ResourceGroupName = resourceGroup,
                State = site.Properties?.State,
                Enabled = site.Properties?.Enabled ?? false,
                AvailabilityState = site.Properties?.AvailabilityState,
                AzureMonitoringIsEnabled = configuration.AzureMonitoringIsEnabled,
                HostingPlanType = site.Kind
            };
            // Added before settings and functions are read, so later failures still reach the
            // message through the flags set on this object.
            data.FunctionApps.Add(app);

            // Stays null when monitoring is off, the key is missing, no component matches, or
            // reading the settings throws; null skips the execution query for every function of
            // this app.
            string? appId = null;
            try
            {
                var settings = manager.GetConfig(site.Name);
                app.AppSettingsRetrieved = settings != null;
                app.AppInsightsInstrumentationKey = settings?.APPINSIGHTS_INSTRUMENTATIONKEY;
                // GetValueOrDefault yields null when the setting is absent.
                app.RuntimeVersion = settings?.Properties?.GetValueOrDefault("FUNCTIONS_EXTENSION_VERSION");
                if (configuration.AzureMonitoringIsEnabled && !string.IsNullOrWhiteSpace(app.AppInsightsInstrumentationKey))
                {
                    components ??= new ApplicationInsightsManager(connection, subscription.SubscriptionId).GetComponents() ?? [];
                    // The component is matched by instrumentation key, ignoring case; no match
                    // leaves appId null.
                    appId = components.FirstOrDefault(c => string.Equals(c.Properties?.InstrumentationKey, app.AppInsightsInstrumentationKey, StringComparison.OrdinalIgnoreCase))?.Properties?.AppId;
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged; listing the functions still goes ahead.
                logger.LogWarning(ex, "Could not read the app settings of Function App '{FunctionApp}'", site.Name);
            }

            List<Gallerel.Libraries.Azure.Models.AppServices.Functions.Function> functions;
            try
            {
                functions = manager.GetFunctions(site.Name, filters) ?? [];
            }
            catch (Exception ex)
            {
                app.RuntimeUnreachable = true;
                app.RuntimeErrorMessage = ex.Message;
                // Skipping here leaves FunctionCount at its default and adds no function records
                // for this app.
                continue;
            }

            app.FunctionCount = functions.Count;
            // Caches the parsed executions by lookback minutes, so functions sharing a window cost
            // one query per app; three functions on 15 minutes and one on 60 make two queries.
            var executions = new Dictionary<int, Dictionary<string, List<string>>>();
            foreach (var function in functions)
            {
                // Without a Properties name, the last '/' segment of the resource name is used, so
                // "app/func" gives "func".
                var name = function.Properties?.Name ?? function.Name.Split('/').Last();
                // Matched by function name and site name ignoring case; the entry's Enabled flag
                // is not checked.
                var specific = configuration.SpecificFunctions.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(s.WebSite, site.Name, StringComparison.OrdinalIgnoreCase));
                // A specific entry's values apply only when UseGlobalThresholds is false;
                // otherwise every threshold and the lookback come from the configuration.
                var thresholds = specific is { UseGlobalThresholds: false } ? specific : null;
                var metric = new FunctionMetricData
                {
                    SubscriptionDisplayName = subscription.DisplayName,
                    FunctionName = name,
                    FunctionAppName = site.Name,
                    ResourceGroupName = resourceGroup,
                    TriggerType = function.Properties?.Config?.Bindings?.FirstOrDefault(b => b.Type?.EndsWith("Trigger", StringComparison.OrdinalIgnoreCase) == true)?.Type,
                    IsDisabled = function.Properties?.IsDisabled ?? false,
                    FunctionAppState = site.Properties?.State,
                    AzureMonitoringIsEnabled = configuration.AzureMonitoringIsEnabled,
                    MinExecutionCountWarning = thresholds?.MinExecutionCountWarning ?? configuration.MinExecutionCountWarning,
                    MinExecutionCountError = thresholds?.MinExecutionCountError ?? configuration.MinExecutionCountError,
                    MaxExecutionCountWarning = thresholds?.MaxExecutionCountWarning ?? configuration.MaxExecutionCountWarning,
                    MaxExecutionCountError = thresholds?.MaxExecutionCountError ?? configuration.MaxExecutionCountError,
                    DurationWarning = thresholds?.DurationWarning ?? configuration.DurationWarning,
                    DurationError = thresholds?.DurationError ?? configuration.DurationError
                };

                if (appId != null)
                {
                    // The lookback enum value is used directly as a count of minutes.
                    var minutes = (int)(thresholds?.LookbackTimeSpan ?? configuration.LookbackTimeSpan);
                    if (!executions.TryGetValue(minutes, out var rows))
                    {
                        rows = ReadExecutions(manager, appId, site.Name, minutes, logger);
                        executions[minutes] = rows;
                    }

                    // A function missing from the results keeps zero counts but is still marked as
                    // having execution metrics.
                    if (rows.TryGetValue(name, out var row))
                    {
                        // Column positions follow ReadExecutions: 1 is the count, 2 the longest
                        // duration in milliseconds, 3 the failed count.
                        metric.ExecutionCount = (int)Number(row, 1);
                        metric.FailureCount = (int)Number(row, 3);
                        // Successes are derived, so 10 executions with 3 failures give 7.
                        metric.SuccessCount = metric.ExecutionCount - metric.FailureCount;
                        metric.MaxDuration = TimeSpan.FromMilliseconds(Number(row, 2));
                    }

                    metric.HasExecutionMetrics = true;
                }

                // App totals add every function's counts, which stay 0 for functions without
                // metrics.
                app.TotalSuccessCount += metric.SuccessCount;
                app.TotalFailureCount += metric.FailureCount;
                data.FunctionMetrics.Add(metric);
            }
        }
    }

    /// <summary>
    /// The executions of the app's functions over the last minutes, from Application Insights, by
    /// function name: operation, count, longest duration (ms) and failed count.
    /// </summary>
    private static Dictionary<string, List<string>> ReadExecutions(WebSitesManager manager, string appId, string siteName, int minutes, ILogger logger)
    {
        try
        {
            var table = manager.GetFunctionsExecutionMetrics(appId, siteName, minutes)?.Tables?.FirstOrDefault();
            // Rows need at least four cells and a name; when names repeat ignoring case, only the
            // first row is kept.
            return (table?.Rows ?? []).Where(row => row.Count >= 4 && row[0] != null)
                .GroupBy(row => row[0], StringComparer.OrdinalIgnoreCase)
                .ToDictionary(rows => rows.Key, rows => rows.First(), StringComparer.OrdinalIgnoreCase);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Could not read the executions of Function App '{FunctionApp}' from Application Insights", siteName);
            // The empty result is still cached by the caller, so other functions with the same
            // window do not query again this cycle.
            return [];
        }
    }

    /// <summary>
    /// A null or unparsable cell reads as 0.
    /// </summary>
    private static double Number(List<string> row, int index) =>
        double.TryParse(row[index], NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;

    /// <summary>
    /// Any site whose Kind contains "functionapp", ignoring case, counts as a Function App.
    /// </summary>
    private static bool IsFunctionApp(WebSite site) => site.Kind?.Contains("functionapp", StringComparison.OrdinalIgnoreCase) == true;

    private ValueTask WriteAsync(ChannelWriter<MonitorUnionType> writer, FunctionsMonitoringUnionType data, CancellationToken stoppingToken) =>
        writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringFunction,
            ResourceUpdateInterval = TimeSpan.FromSeconds(_monitoring.IntervalInSeconds),
            FunctionsMonitoringType = data
        }, stoppingToken);

    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken) => _monitoring = settings.Monitoring;

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Every cycle reads all apps again; there is no per-configuration time to reset.
    }
}

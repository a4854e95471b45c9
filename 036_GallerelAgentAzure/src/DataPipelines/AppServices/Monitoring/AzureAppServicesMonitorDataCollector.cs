/*
 * Polls Azure Resource Manager for triggered WebJobs, continuous WebJobs and App Service web apps
 * in each enabled subscription of the monitoring settings, and writes one MonitorUnionType message
 * per resource into a channel. GetDataAsync runs the three collectors in sequence. Each write
 * helper sends the message, then records a composite key in a per-cycle bag and in a miss-count
 * dictionary that lives across cycles. The first call ends by sending an InitialCollectionComplete
 * marker for each of the three source types. Every later call instead compares the bag with the
 * dictionary and sends Delete messages for resources missed three cycles in a row. Reload swaps
 * the settings and interval that later cycles read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

using Azure.Identity;
using Azure.ResourceManager;
using Azure.ResourceManager.AppService;
using Azure.ResourceManager.AppService.Models;
using Azure.ResourceManager.Resources;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Models;
using Gallerel.Agent.Azure.Resilience;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.AppServices;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring;

/// <summary>
/// The primary-constructor parameters only seed the fields below. The cache invalidator is
/// optional, and in this class only Reload calls it.
/// </summary>
public class AzureAppServicesMonitorDataCollector(ILogger<AzureAppServicesMonitorDataCollector> logger, IOptions<AgentSettingsModel> options, Gallerel.Agent.Azure.Services.IAzureActionCacheInvalidator? actionCacheInvalidator = null) : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly ILogger<AzureAppServicesMonitorDataCollector> _logger = logger;
    private readonly Gallerel.Agent.Azure.Services.IAzureActionCacheInvalidator? _actionCacheInvalidator = actionCacheInvalidator;
    /// <summary>
    /// _monitoringConfig and _globalInterval start from the options value read at construction and
    /// are replaced only by Reload. Each collector reads _monitoringConfig once when it starts,
    /// while every message reads _globalInterval when it is built, so a reload during a cycle can
    /// pair old subscriptions with the new interval.
    /// </summary>
    private Gallerel.Agent.Azure.Settings.Monitoring _monitoringConfig = options.Value.Monitoring;
    private int _globalInterval = options.Value.Monitoring.IntervalInSeconds;

    /// <summary>
    /// Maps each resource key to the number of consecutive finished cycles in which it was not
    /// seen; 0 means it was seen in the latest cycle. Entries are added or reset by
    /// MarkResourceAsSeen and removed only after their Delete message is written, so this map spans
    /// cycles while seenThisCycle does not.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _lastSeenResources = new ConcurrentDictionary<string, int>();
    private readonly ConcurrentDictionary<string, DateTime> _lastProcessedTime = new ConcurrentDictionary<string, DateTime>();
    /// <summary>
    /// Number of consecutive missed cycles after which ProcessMissingResourcesAsync sends a Delete
    /// message. With 3, a resource last seen in cycle 5 is counted 1, 2 and 3 at the ends of cycles
    /// 6, 7 and 8, and is deleted at the end of cycle 8.
    /// </summary>
    private const int DELETION_THRESHOLD = 3;
    /// <summary>
    /// False until the first GetDataAsync call reaches its finally block. It decides whether that
    /// block sends the initial-completion markers or runs missing-resource processing, so miss
    /// counting never starts during the first cycle.
    /// </summary>
    private bool _initialCollectionComplete = false;
    /// <summary>
    /// Joins the parts of every resource key, and ProcessMissingResourcesAsync splits on the same
    /// string to rebuild the resource, so a name that contains this text would shift the parts.
    /// </summary>
    private const string KeySeparator = ">>>";
    /// <summary>
    /// Used as the ResourceGroupName of UNAVAILABLE WebJob entries whose configuration has no
    /// resource group, so their payloads and keys still carry a non-empty group part.
    /// </summary>
    private const string LegacyMissingResourceGroupName = "NOTSET";

    /// <summary>
    /// Runs one collection cycle and returns true when all three collectors finish. The collectors
    /// catch their own per-subscription and per-resource errors, so false mostly follows
    /// cancellation they rethrow, or a failure outside their try blocks such as one in
    /// EmitUnavailableSpecificWebJobsAsync.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // Concurrent collection to track all resources (triggered, continuous, and Web Apps) seen in this cycle
        var seenThisCycle = new ConcurrentBag<string>();

        try
        {
            // All three collectors share seenThisCycle, so the miss processing below sees every
            // key written this cycle. If one collector throws, the later ones are skipped. Their
            // resources are then not marked seen and count as misses in the finally block.
            await CollectTriggeredWebJobDataAsync(writer, seenThisCycle, stoppingToken);
            await CollectContinuousWebJobDataAsync(writer, seenThisCycle, stoppingToken);
            await CollectWebAppDataAsync(writer, seenThisCycle, stoppingToken);

            return true;
        }
        catch (Exception e)
        {
            // Logs the exception that escaped and reports a failed cycle; the finally block still
            // runs afterwards.
            _logger.LogError(e, "An error occurred while collecting Azure App Services data.");
            return false;
        }
        finally
        {
            // The finally block runs whether collection succeeded, failed or was cancelled. The
            // first call therefore always attempts the markers, and later calls process misses
            // even after a failed cycle.
            if (!_initialCollectionComplete)
            {
                // One marker per source type carries InitialCollectionComplete = true and an empty
                // list for that type, telling the consumer the first full pass is over. No Delete
                // message can precede the markers, because miss processing is skipped on this
                // call.
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringWebJobTriggered,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval),
                    AppServicesMonitoringType = new Models.AppServicesMonitoringUnionType
                    {
                        InitialCollectionComplete = true,
                        TriggeredWebJobs = [],
                    }
                },
                stoppingToken);

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringWebJobContinuous,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval),
                    AppServicesMonitoringType = new Models.AppServicesMonitoringUnionType
                    {
                        InitialCollectionComplete = true,
                        ContinuousWebJobs = [],
                    }
                },
                stoppingToken);

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringWebApp,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval),
                    AppServicesMonitoringType = new Models.AppServicesMonitoringUnionType
                    {
                        InitialCollectionComplete = true,
                        WebApps = [],
                    }
                },
                stoppingToken);

                // Set only after all three markers were written. If a write throws, the flag stays
                // false and the next call sends the markers again instead of processing misses.
                _initialCollectionComplete = true;
                _logger.LogInformation("Initial collection cycle for Azure App Services monitoring completed.");
            }
            else
            {
                // Process missing resources after the cycle
                await ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
            }
        }
    }

    /// <summary>
    /// Gets a WebSiteResource from Azure by App Service name
    /// </summary>
    private async Task<WebSiteResource?> GetWebSiteResourceAsync(
     SubscriptionResource subscriptionResource,
     string appServiceName,
     CancellationToken stoppingToken)
    {
        // Lists every web site in the subscription and returns the first whose name equals
        // appServiceName, ignoring case, so the cost grows with the number of sites. It returns
        // null when nothing matches or the subscription has no sites.
        await foreach (WebSiteResource webSite in subscriptionResource.GetWebSitesAsync(stoppingToken))
        {
            if (string.Equals(webSite.Data.Name, appServiceName, StringComparison.OrdinalIgnoreCase))
            {
                return webSite;
            }
        }

        return null;
    }

    /// <summary>
    /// Extracts the normalized resource group name from an ARM resource identifier.
    /// </summary>
    private static string ExtractResourceGroup(global::Azure.Core.ResourceIdentifier resourceId)
    {
        // Lowercasing gives keys, IsResourceGroupEnabled checks and payloads one spelling: a group
        // named My-RG yields my-rg. An identifier without a resource group yields an empty string.
        return (resourceId.ResourceGroupName ?? string.Empty).ToLowerInvariant();
    }

    /// <summary>
    /// Applies the most specific configured triggered WebJob thresholds to the monitoring payload.
    /// </summary>
    private static void ApplyConfiguredThresholds(
        WebJobTriggeredMonitoringData webJobData,
        WebJobsTriggeredSettings? triggeredSettings)
    {
        // With no triggered settings, the threshold fields keep whatever defaults the payload type
        // has.
        if (triggeredSettings is null)
        {
            return;
        }

        // A specific entry matches when its Name equals the WebJob name exactly, case-sensitively,
        // and its non-blank WebSite is a case-insensitive substring of the App Service name. For
        // example, WebSite shop matches App Service Shop-Prod. The first match in list order wins.
        WebJobsTriggeredSpecificSettings? specificWebJob = triggeredSettings.SpecificWebJobs
            .FirstOrDefault(wj =>
                string.Equals(wj.Name, webJobData.WebJobName, StringComparison.Ordinal)
                && !string.IsNullOrWhiteSpace(wj.WebSite)
                && webJobData.AppServiceName.Contains(wj.WebSite, StringComparison.OrdinalIgnoreCase));

        if (specificWebJob is not null)
        {
            webJobData.WarningTimeSpan = specificWebJob.WarningTimeSpan;
            webJobData.ErrorTimeSpan = specificWebJob.ErrorTimeSpan;
            webJobData.DurationWarning = specificWebJob.DurationWarning;
            webJobData.DurationError = specificWebJob.DurationError;
            // Records that per-job values were applied; the subscription-wide branch below leaves
            // this flag untouched.
            webJobData.UsesSpecificThresholds = true;
            return;
        }

        // Jobs without a matching specific entry fall back to the subscription-wide triggered
        // thresholds.
        webJobData.WarningTimeSpan = triggeredSettings.WarningTimeSpan;
        webJobData.ErrorTimeSpan = triggeredSettings.ErrorTimeSpan;
        webJobData.DurationWarning = triggeredSettings.DurationWarning;
        webJobData.DurationError = triggeredSettings.DurationError;
    }

    /// <summary>
    /// Walks enabled subscriptions that have triggered WebJobs enabled, then their sites, then each
    /// site's triggered WebJobs, and writes one message per job. Three nested try blocks confine a
    /// failure to one job, one site or one subscription. Cancellation of stoppingToken is rethrown
    /// at every level; any other OperationCanceledException falls into the logging catches.
    /// </summary>
    private async Task CollectTriggeredWebJobDataAsync(ChannelWriter<MonitorUnionType> writer, ConcurrentBag<string> seenThisCycle, CancellationToken stoppingToken)
    {

        _logger.LogDebug("Collecting triggered WebJob data from Azure App Services...");

        // Where runs lazily over the Subscriptions list captured here. A Reload during the loop
        // replaces _monitoringConfig, but this enumeration keeps walking the old list.
        var subscriptions = _monitoringConfig.Subscriptions.Where(s => s.Enabled);

        foreach (var subscription in subscriptions)
        {
            // The property pattern also skips subscriptions whose WebJobsTriggered is null.
            if (subscription.WebJobsTriggered is not { Enabled: true })
            {
                continue; // Skip subscription if WebJob triggered is disabled
            }

            // Snapshot the specific-web-job configs so we can flag ones that are missing.
            List<WebJobsTriggeredSpecificSettings> pendingSpecificWebJobs = subscription.WebJobsTriggered.SpecificWebJobs
                .Where(wj => !string.IsNullOrWhiteSpace(wj.Name))
                .ToList();

            // Becomes true once any site passes both the kind filter and the resource-group
            // filter, even a site with no triggered WebJobs. It selects the message text for
            // configured jobs that stay pending.
            bool anyWebAppSeen = false;

            try
            {
                // A credential and an ARM client are built from the subscription's tenant, client
                // id and secret on every cycle, so credentials changed by Reload apply on the next
                // pass.
                var armClient = Gallerel.Agent.Azure.Services.AzureCredentialHelper.CreateArmClient(Gallerel.Agent.Azure.Services.AzureCredentialHelper.CreateCredential(subscription.TenantId, subscription.ClientId, subscription.ClientSecret));

                var subscriptionId = SubscriptionResource.CreateResourceIdentifier(subscription.SubscriptionId);
                var subscriptionResource = armClient.GetSubscriptionResource(subscriptionId);

                // Enumerate web apps in the subscription
                await foreach (var webSite in subscriptionResource.GetWebSitesAsync(stoppingToken))
                {
                    try
                    {
                        stoppingToken.ThrowIfCancellationRequested();

                        // Check if this is a Function App or Web App
                        if (!IsAppServiceWebAppForWebJobs(webSite.Data.Kind ?? ""))
                        {
                            continue; // Not a Web App (could be Function App or other), skip
                        }

                        var resourceGroup = ExtractResourceGroup(webSite.Id);

                        // Sites outside enabled resource groups are skipped before anyWebAppSeen
                        // is set. A configuration that filters out every group therefore leads to
                        // the no-Web-Sites text for pending jobs.
                        if (!subscription.IsResourceGroupEnabled(resourceGroup))
                        {
                            continue;
                        }

                        anyWebAppSeen = true;

                        var appServiceName = webSite.Data.Name;

                        // Enumerate triggered web jobs within this App Service
                        await foreach (var webJob in webSite.GetWebSiteTriggeredwebJobs().GetAllAsync(stoppingToken))
                        {
                            try
                            {
                                stoppingToken.ThrowIfCancellationRequested();

                                var webJobData = webJob.Data;
                                // LatestRun is null for a job that has never run, which leaves
                                // Status, LastRunTime, LastRunDuration and LastRunError null in
                                // the payload.
                                var latestRun = webJobData.LatestRun;

                                // Create WebJobData object
                                var effectiveWebJobName = GetWebJobName(webJobData.Name);

                                // The payload, the key and the pending-list removal below all use
                                // the short name from GetWebJobName. The removal applies the same
                                // name-and-substring test as ApplyConfiguredThresholds and removes
                                // every matching entry, so duplicate entries clear together. An
                                // entry with a blank WebSite never matches and stays pending.
                                var webJobMonitoringData = new Models.WebJobTriggeredMonitoringData
                                {
                                    WebJobName = effectiveWebJobName,
                                    AppServiceName = appServiceName,
                                    ResourceGroupName = resourceGroup,
                                    SubscriptionDisplayName = subscription.DisplayName,

                                    // Status and timing information
                                    Status = latestRun?.Status?.ToString(),
                                    LastRunTime = latestRun?.StartOn,
                                    LastRunDuration = latestRun?.Duration,
                                    LastRunError = latestRun?.ErrorUri?.ToString(),

                                    // App Service state for validation
                                    AppServiceState = webSite.Data.State
                                };

                                // Apply the most specific configured thresholds.
                                ApplyConfiguredThresholds(webJobMonitoringData, subscription.WebJobsTriggered);

                                // This WebJob was found — remove it from the pending list.
                                pendingSpecificWebJobs.RemoveAll(wj =>
                                    string.Equals(wj.Name, webJobMonitoringData.WebJobName, StringComparison.Ordinal)
                                    && !string.IsNullOrWhiteSpace(wj.WebSite)
                                    && appServiceName.Contains(wj.WebSite, StringComparison.OrdinalIgnoreCase));

                                // Write data to channel
                                await WriteTriggeredWebJobDataAsync(writer, webJobMonitoringData, seenThisCycle, stoppingToken);

                                _logger.LogDebug("Collected triggered WebJob data for '{WebJobName}' in App Service '{AppServiceName}': Status={Status}",
                                    webJobMonitoringData.WebJobName, appServiceName, latestRun?.Status);
                            }
                            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                            {
                                throw; // Re-throw to exit gracefully
                            }
                            catch (Exception e)
                            {
                                // A failure on one job is logged and the loop moves on to the
                                // site's next job. The failed job is not marked seen this cycle
                                // and counts as a miss.
                                _logger.LogWarning(e, "Error collecting data for triggered WebJob in App Service '{AppServiceName}'", appServiceName);
                            }
                        }
                    }
                    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                    {
                        throw; // Re-throw to exit gracefully
                    }
                    catch (Exception e)
                    {
                        // A failure while listing a site's jobs drops that site's remaining jobs
                        // for this cycle. Jobs already written stay marked seen.
                        _logger.LogWarning(e, "Error collecting triggered WebJob data for App Service '{AppServiceName}' in subscription '{SubscriptionId}'",
                            webSite.Data.Name, subscription.SubscriptionId);
                    }
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                throw; // Re-throw to exit gracefully
            }
            catch (Exception e)
            {
                // A setup or listing failure ends only this subscription's pass. anyWebAppSeen may
                // still be false, so pending entries get the no-Web-Sites text. None of this
                // subscription's jobs are marked seen, and after three such cycles they receive
                // Delete messages.
                _logger.LogError(e, "Error setting up Azure connection for subscription '{SubscriptionId}' while collecting triggered WebJobs", subscription.SubscriptionId);
            }

            // Runs after the try/catch, so configured jobs are still reported when the
            // subscription could not be reached. Exceptions from this call are not caught here and
            // end the whole cycle.
            await EmitUnavailableSpecificWebJobsAsync(writer, subscription, pendingSpecificWebJobs, anyWebAppSeen, seenThisCycle, stoppingToken);
        }
    }

    /// <summary>
    /// Emits UNAVAILABLE dashboard messages for configured triggered WebJobs that were not found in Azure.
    /// </summary>
    private async Task EmitUnavailableSpecificWebJobsAsync(
        ChannelWriter<MonitorUnionType> writer,
        SubscriptionSettings subscription,
        List<WebJobsTriggeredSpecificSettings> pendingSpecificWebJobs,
        bool anyWebAppSeen,
        ConcurrentBag<string> seenThisCycle,
        CancellationToken stoppingToken)
    {
        // Every entry still pending after enumeration gets one UNAVAILABLE message per cycle.
        foreach (WebJobsTriggeredSpecificSettings specificWebJob in pendingSpecificWebJobs)
        {
            string unavailableLogText;
            // The first cause that applies picks the text. First comes no eligible site seen at
            // all, then a blank ResourceGroupName. Next is a group name absent from the
            // subscription's configured ResourceGroups, compared ignoring case. Otherwise the job
            // is reported as not found in that group.
            if (!anyWebAppSeen)
            {
                unavailableLogText = "This specifically monitored Web Job was not found in the list of Web Jobs to monitor. NOTE: No Web Sites exist with Web Jobs using the current configuration. Please review the configuration or the access rights.";
            }
            else if (string.IsNullOrWhiteSpace(specificWebJob.ResourceGroupName))
            {
                unavailableLogText = "This specifically Monitored Web Job is missing the Resource Group Name. Please set it in the Remote Configuration. This field was not available in previous versions of this agent.";
            }
            else if (!subscription.ResourceGroups.Any(rg => string.Equals(rg.Name, specificWebJob.ResourceGroupName, StringComparison.OrdinalIgnoreCase)))
            {
                unavailableLogText = "This specifically monitored Web Job was not found in the list of Web Jobs to monitor. Resource Group does not exist or is not accessible.";
            }
            else
            {
                unavailableLogText = "This specifically monitored Web Job was not found in the list of Web Jobs to monitor in this Resource Group";
            }

            _logger.LogWarning(
                "Configured triggered WebJob '{WebJobName}' in '{WebSite}' was not found in Azure; emitting as UNAVAILABLE",
                specificWebJob.Name,
                specificWebJob.WebSite);

            // Going through WriteTriggeredWebJobDataAsync marks the entry seen under the
            // configured WebSite and group, for example
            // TriggeredWebJob>>>Prod>>>NOTSET>>>shop>>>nightly, so no Delete is sent while it
            // stays configured. AppServiceName here is the configured WebSite, which may be only
            // part of the real site name.
            var unavailableWebJobData = new WebJobTriggeredMonitoringData
            {
                WebJobName = specificWebJob.Name,
                AppServiceName = specificWebJob.WebSite,
                ResourceGroupName = string.IsNullOrWhiteSpace(specificWebJob.ResourceGroupName)
                    ? LegacyMissingResourceGroupName
                    : specificWebJob.ResourceGroupName.ToLowerInvariant(),
                SubscriptionDisplayName = subscription.DisplayName,
                IsUnavailable = true,
                UnavailableLogText = unavailableLogText,
            };

            await WriteTriggeredWebJobDataAsync(writer, unavailableWebJobData, seenThisCycle, stoppingToken);
        }
    }

    /// <summary>
    /// Follows the triggered collector's subscription, site and job loops and its error handling,
    /// but has no specific-job thresholds and no pending list. Each payload carries the job's
    /// Status, or Unknown when Azure returns none, together with the subscription's ExpectedStatus.
    /// </summary>
    private async Task CollectContinuousWebJobDataAsync(ChannelWriter<MonitorUnionType> writer, ConcurrentBag<string> seenThisCycle, CancellationToken stoppingToken)
    {

        _logger.LogDebug("Collecting continuous WebJob data from Azure App Services...");

        var subscriptions = _monitoringConfig.Subscriptions.Where(s => s.Enabled);

        foreach (var subscription in subscriptions)
        {
            // Skips subscriptions whose WebJobsContinuous is null or disabled. Jobs seen before
            // such a change are no longer marked and age out through the miss counter.
            if (subscription.WebJobsContinuous is not { Enabled: true })
            {
                continue; // Skip subscription if WebJob continuous is disabled
            }

            try
            {
                var armClient = Gallerel.Agent.Azure.Services.AzureCredentialHelper.CreateArmClient(Gallerel.Agent.Azure.Services.AzureCredentialHelper.CreateCredential(subscription.TenantId, subscription.ClientId, subscription.ClientSecret));

                var subscriptionId = SubscriptionResource.CreateResourceIdentifier(subscription.SubscriptionId);
                var subscriptionResource = armClient.GetSubscriptionResource(subscriptionId);

                // Enumerate web apps in the subscription
                await foreach (var webSite in subscriptionResource.GetWebSitesAsync(stoppingToken))
                {
                    try
                    {
                        stoppingToken.ThrowIfCancellationRequested();

                        // Check if this is a Function App or Web App
                        if (!IsAppServiceWebAppForWebJobs(webSite.Data.Kind ?? ""))
                        {
                            continue; // Not a Web App (could be Function App or other), skip
                        }

                        var resourceGroup = ExtractResourceGroup(webSite.Id);

                        // Uses the same lowercased group test as the triggered path, so both
                        // WebJob kinds carry identical group parts in their keys.
                        if (!subscription.IsResourceGroupEnabled(resourceGroup))
                        {
                            continue;
                        }

                        var appServiceName = webSite.Data.Name;

                        // Enumerate continuous web jobs within this App Service
                        await foreach (var webJob in webSite.GetWebSiteContinuousWebJobs().GetAllAsync(stoppingToken))
                        {
                            try
                            {
                                stoppingToken.ThrowIfCancellationRequested();

                                var webJobData = webJob.Data;

                                // Create WebJobData object
                                var effectiveWebJobName = GetWebJobName(webJobData.Name);

                                // No LatestRun data is read for continuous jobs; the job's current
                                // Status is the only run information sent.
                                var webJobMonitoringData = new WebJobContinuousMonitoringData
                                {
                                    WebJobName = effectiveWebJobName,
                                    AppServiceName = appServiceName,
                                    ResourceGroupName = resourceGroup,
                                    SubscriptionDisplayName = subscription.DisplayName,

                                    // Status information
                                    Status = webJobData.Status?.ToString() ?? "Unknown",
                                    ExpectedStatus = subscription.WebJobsContinuous.ExpectedStatus,

                                    // App Service state for validation
                                    AppServiceState = webSite.Data.State
                                };

                                // Write data to channel
                                await WriteContinuousWebJobDataAsync(writer, webJobMonitoringData, seenThisCycle, stoppingToken);

                                _logger.LogDebug("Collected continuous WebJob data for '{WebJobName}' in App Service '{AppServiceName}': Status={Status}, ExpectedStatus={ExpectedStatus}",
                                   effectiveWebJobName, appServiceName, webJobMonitoringData.Status, webJobMonitoringData.ExpectedStatus);
                            }
                            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                            {
                                throw; // Re-throw to exit gracefully
                            }
                            catch (Exception e)
                            {
                                // The failing job is skipped and not marked seen, so if it fails
                                // three cycles in a row a Delete message is sent for it.
                                _logger.LogWarning(e, "Error collecting data for continuous WebJob in App Service '{AppServiceName}'", appServiceName);
                            }
                        }
                    }
                    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                    {
                        throw; // Re-throw to exit gracefully
                    }
                    catch (Exception e)
                    {
                        _logger.LogWarning(e, "Error collecting continuous WebJob data for App Service '{AppServiceName}' in subscription '{SubscriptionId}'",
                            webSite.Data.Name, subscription.SubscriptionId);
                    }
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                throw; // Re-throw to exit gracefully
            }
            catch (Exception e)
            {
                // A subscription that cannot be reached marks none of its continuous jobs seen, so
                // an outage lasting three cycles sends Delete messages for them.
                _logger.LogError(e, "Error setting up Azure connection for subscription '{SubscriptionId}' while collecting continuous WebJobs", subscription.SubscriptionId);
            }
        }
    }

    /// <summary>
    /// Write Triggered App Service Web Job data to the channel.
    /// </summary>
    protected async Task WriteTriggeredWebJobDataAsync(ChannelWriter<MonitorUnionType> writer, WebJobTriggeredMonitoringData webJobData, ConcurrentBag<string> seenThisCycle, CancellationToken stoppingToken)
    {
        // Each message wraps a single WebJob, and every message takes the current global interval
        // as its update interval.
        var monitoringCategory = new Models.AppServicesMonitoringUnionType
        {
            TriggeredWebJobs = [webJobData]
        };

        var message = new MonitorUnionType
        {
            Type = SourceType.MonitoringWebJobTriggered,
            AppServicesMonitoringType = monitoringCategory,
            ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval)
        };

        // The key is recorded only after WriteAsync returns, so a write that throws leaves the job
        // unseen for this cycle.
        await writer.WriteAsync(message, stoppingToken);

        // Track this resource as seen in this cycle - delimiter: >>>
        var resourceKey = $"TriggeredWebJob{KeySeparator}{webJobData.SubscriptionDisplayName}{KeySeparator}{webJobData.ResourceGroupName}{KeySeparator}{webJobData.AppServiceName}{KeySeparator}{webJobData.WebJobName}";
        // The key joins five parts: TriggeredWebJob, the subscription display name, the resource
        // group, the App Service and the WebJob. MarkResourceAsSeen adds the key to the bag and
        // resets its miss count to 0.
        MarkResourceAsSeen(resourceKey, seenThisCycle);
    }

    /// <summary>
    /// Write Continuous App Service Web Job data to the channel.
    /// </summary>
    protected async Task WriteContinuousWebJobDataAsync(ChannelWriter<MonitorUnionType> writer, WebJobContinuousMonitoringData webJobData, ConcurrentBag<string> seenThisCycle, CancellationToken stoppingToken)
    {
        // Same shape as the triggered writer but with the ContinuousWebJob prefix, so a triggered
        // job and a continuous job with the same name in one site keep separate keys.
        var monitoringCategory = new Models.AppServicesMonitoringUnionType
        {
            ContinuousWebJobs = [webJobData]
        };

        var message = new MonitorUnionType
        {
            Type = SourceType.MonitoringWebJobContinuous,
            AppServicesMonitoringType = monitoringCategory,
            ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval)
        };

        await writer.WriteAsync(message, stoppingToken);

        // Track this resource as seen in this cycle - delimiter: >>>
        var resourceKey = $"ContinuousWebJob{KeySeparator}{webJobData.SubscriptionDisplayName}{KeySeparator}{webJobData.ResourceGroupName}{KeySeparator}{webJobData.AppServiceName}{KeySeparator}{webJobData.WebJobName}";
        MarkResourceAsSeen(resourceKey, seenThisCycle);
    }


    /// <summary>
    /// Collects data from Azure App Services Web Apps (not Function Apps).
    /// </summary>
    private async Task CollectWebAppDataAsync(ChannelWriter<MonitorUnionType> writer, ConcurrentBag<string> seenThisCycle, CancellationToken stoppingToken)
    {
        // Unlike the WebJob collectors, this pass runs for every enabled subscription without a
        // feature switch. It keeps every site whose Kind does not mention functionapp, including
        // sites with no Kind. Each kept site in an enabled resource group yields one message built
        // from the listed State and Kind, with no further per-site calls.
        _logger.LogDebug("Collecting Web App data from Azure App Services...");

        var retryPolicy = AzureResiliencePolicies.CreateAzureRetryPolicy(_logger, 3);

        var subscriptions = _monitoringConfig.Subscriptions.Where(s => s.Enabled);

        foreach (var subscription in subscriptions)
        {
            try
            {
                var armClient = Gallerel.Agent.Azure.Services.AzureCredentialHelper.CreateArmClient(Gallerel.Agent.Azure.Services.AzureCredentialHelper.CreateCredential(subscription.TenantId, subscription.ClientId, subscription.ClientSecret));

                var subscriptionId = SubscriptionResource.CreateResourceIdentifier(subscription.SubscriptionId);
                var subscriptionResource = armClient.GetSubscriptionResource(subscriptionId);

                // Enumerate web apps in the subscription
                await foreach (var webSite in subscriptionResource.GetWebSitesAsync(stoppingToken))
                {
                    try
                    {
                        stoppingToken.ThrowIfCancellationRequested();

                        // Only process Web Apps, skip Function Apps
                        if (IsFunctionApp(webSite.Data.Kind ?? ""))
                        {
                            // For example, Kind functionapp,linux is skipped, while app,linux and
                            // an empty Kind are kept.
                            continue;
                        }

                        var webAppName = webSite.Data.Name;

                        var resourceGroup = ExtractResourceGroup(webSite.Id);

                        if (!subscription.IsResourceGroupEnabled(resourceGroup))
                        {
                            continue;
                        }


                        var webAppData = new WebAppMonitoringData
                        {
                            WebAppName = webAppName,
                            ResourceGroup = resourceGroup,
                            SubscriptionDisplayName = subscription.DisplayName,
                            State = webSite.Data.State,
                            Kind = webSite.Data.Kind
                        };

                        await WriteWebAppDataAsync(writer, webAppData, seenThisCycle, stoppingToken);

                        _logger.LogDebug("Collected Web App data for '{WebAppName}' in resource group '{ResourceGroup}': State={State}, Kind={Kind}",
                            webAppName, resourceGroup, webSite.Data.State, webSite.Data.Kind);
                    }
                    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                    {
                        throw; // Re-throw to exit gracefully
                    }
                    catch (Exception e)
                    {
                        // A failure on one site skips it for this cycle and leaves it unmarked,
                        // adding to its miss count.
                        _logger.LogWarning(e, "Error collecting data for Web App '{WebAppName}'", webSite.Data.Name);
                    }
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                throw; // Re-throw to exit gracefully
            }
            catch (Exception e)
            {
                // A subscription that fails here marks none of its web apps seen, so three failed
                // cycles in a row send Delete messages for all of them.
                _logger.LogError(e, "Error setting up Azure connection for subscription '{SubscriptionId}' while collecting Web Apps", subscription.SubscriptionId);
            }
        }
    }

    /// <summary>
    /// Write Web App data to the channel.
    /// </summary>
    protected async Task WriteWebAppDataAsync(ChannelWriter<MonitorUnionType> writer, WebAppMonitoringData webAppData, ConcurrentBag<string> seenThisCycle, CancellationToken stoppingToken)
    {
        // Written before marking seen, as in the WebJob writers. Web app keys have four parts:
        // WebApp, the subscription display name, the resource group and the name. That is one
        // fewer than WebJob keys, and ProcessMissingResourcesAsync checks these counts when
        // rebuilding.
        var monitoringCategory = new Models.AppServicesMonitoringUnionType
        {
            WebApps = [webAppData]
        };

        var message = new MonitorUnionType
        {
            Type = SourceType.MonitoringWebApp,
            AppServicesMonitoringType = monitoringCategory,
            ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval)
        };

        await writer.WriteAsync(message, stoppingToken);

        // Track this resource as seen in this cycle - delimiter: >>>
        var resourceKey = $"WebApp{KeySeparator}{webAppData.SubscriptionDisplayName}{KeySeparator}{webAppData.ResourceGroup}{KeySeparator}{webAppData.WebAppName}";
        MarkResourceAsSeen(resourceKey, seenThisCycle);
    }

    /// <summary>
    /// Determines if the App Service is a Function App based on the Kind property.
    /// </summary>
    private static bool IsFunctionApp(string kind)
    {
        // A case-insensitive substring test: functionapp,linux and FunctionApp return true. An
        // empty kind returns false, so such a site is treated as a web app.
        return !string.IsNullOrEmpty(kind) && kind.Contains("functionapp", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// WebJob resources exist for App Service Web Apps, including Linux variants such as app,linux.
    /// </summary>
    private static bool IsAppServiceWebAppForWebJobs(string kind)
    {
        // A blank kind counts as eligible, so such sites are still searched for WebJobs.
        if (string.IsNullOrWhiteSpace(kind))
        {
            // Preserve legacy behavior when kind is unavailable.
            return true;
        }

        // Only an exact comma-separated token app qualifies, after trimming. So app,linux and app,
        // container pass, while functionapp and api fail, because this is a token test rather than
        // a substring test.
        return kind
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Any(part => string.Equals(part, "app", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Web Job counters are surfaced under Operations/<webJob>; older agent versions emitted
    /// fully-qualified counter sources, so keep only the child Web Job name for identity tracking.
    /// </summary>
    private static string GetWebJobName(string azureWebJobName)
    {
        // Blank names become an empty string, so all such jobs within one site share a single key.
        if (string.IsNullOrWhiteSpace(azureWebJobName))
        {
            return string.Empty;
        }

        // Takes the last non-empty trimmed segment after a slash: shop/nightly gives nightly, and
        // nightly stays as it is. A name made only of slashes has no segments and is returned
        // unchanged.
        var segments = azureWebJobName.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return segments.Length == 0 ? azureWebJobName : segments[^1];
    }

    /// <summary>
    /// Implements hot reload of monitor data collector configuration, allowing dynamic updates to monitored resources,
    /// subscriptions, and scheduling without restarting the monitoring service.
    /// </summary>
    /// <param name="settings">Monitoring settings settings</param>
    /// <param name="stoppingToken">Cancellation token allowing graceful cancellation of the reload operation. Must not be <see langword="true"/> when invoking this method.</param>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        // Replaces the settings reference and interval read by the next collectors. Tracking state
        // is kept, so resources the new settings no longer cover are not dropped at once. They
        // receive Delete messages after three missed cycles.
        _monitoringConfig = settings.Monitoring;
        _globalInterval = settings.Monitoring.IntervalInSeconds;

        // Settings may have changed — drop cached App Service / WebJob lookups so the
        // next action call observes the new configuration immediately.
        _actionCacheInvalidator?.InvalidateCategoryFamilies(["appservices"]);

        _logger.LogInformation("Azure App Services monitor data collector configuration reloaded.");
    }

    /// <summary>
    /// Sets to DateTime.MinValue every entry whose key contains the Guid in its default lowercase
    /// hyphenated form, matched case-sensitively. Keys that hold the id in another format are left
    /// alone.
    /// </summary>
    public void ResetLastProcessedTimeForConfiguration(Guid id)
    {
        // Find all keys that match this configuration Id and reset the time
        var keysToReset = _lastProcessedTime.Keys.Where(k => k.Contains(id.ToString())).ToList();
        foreach (var key in keysToReset)
        {
            // The indexer sets the value even if the key was removed after the snapshot was taken,
            // in which case the entry is added back.
            _lastProcessedTime[key] = DateTime.MinValue;
        }
    }

    /// <summary>
    /// Marks a resource as seen in the current cycle.
    /// Adds the resource key to the seen collection and resets its miss counter.
    /// A new collection is created for each cycle, so missing resources will have a higher miss count.
    /// </summary>
    /// <param name="key">Resource identifier key (format: type>>>subscription>>>resourcegroup>>>appservice[>>>webjob])</param>
    /// <param name="seenThisCycle">Thread-safe collection of resources seen in this cycle</param>
    private void MarkResourceAsSeen(string key, ConcurrentBag<string> seenThisCycle)
    {
        // Add to seen collection
        seenThisCycle.Add(key);

        // Reset miss counter to 0
        _lastSeenResources.AddOrUpdate(key, 0, (_, _) => 0);
    }

    /// <summary>
    /// Identifies and processes resources that weren't seen in the current cycle.
    /// Increments miss counters and sends deletion messages for resources that have been missing 
    /// for DELETION_THRESHOLD or more consecutive cycles.
    /// </summary>
    /// <param name="writer">Channel writer for sending deletion messages</param>
    /// <param name="seenThisCycle">Collection of resources that were seen in the current cycle</param>
    /// <param name="stoppingToken">Cancellation token for graceful shutdown support</param>
    private async Task ProcessMissingResourcesAsync(
        ChannelWriter<MonitorUnionType> writer,
        ConcurrentBag<string> seenThisCycle,
        CancellationToken stoppingToken)
    {
        // Runs once per cycle, after the first. Each tracked key missing from the bag has its
        // counter raised by one and is queued once it reaches DELETION_THRESHOLD. For example, a
        // key at 2 that is missed again becomes 3 and is queued, while a key that reappeared was
        // already reset to 0.
        var resourcesToDelete = new List<string>();

        // Find resources not seen in this cycle
        foreach (var kvp in _lastSeenResources.ToArray())
        {
            // Iterates a snapshot array so the dictionary can be updated inside the loop. Contains
            // on the bag scans every key seen this cycle.
            var key = kvp.Key;

            // Check if this resource was NOT seen in the current cycle
            if (!seenThisCycle.Contains(key))
            {
                // Increment miss counter
                var missCount = _lastSeenResources.AddOrUpdate(key, 1, (_, oldCount) => oldCount + 1);

                // Check if resource has been missing for threshold cycles (3+)
                if (missCount >= DELETION_THRESHOLD)
                {
                    // Keys are collected first and sent in a second pass, so every counter is
                    // updated even if a later write fails.
                    resourcesToDelete.Add(key);
                    _logger.LogInformation("AppServices: Resource '{Key}' not seen for {Cycles} cycles, marking for deletion", key, missCount);
                }
            }
        }

        // Process resources that have been missing for 3+ cycles
        foreach (var key in resourcesToDelete)
        {
            try
            {
                // Rebuilds the resource from the key. Part 0 is the type, part 1 the subscription
                // display name, part 2 the resource group, part 3 the App Service or web app, and
                // part 4 the WebJob.
                var parts = key.Split(KeySeparator);
                // A key with too few parts is skipped but stays in the dictionary, so it is queued
                // again each cycle with a growing count.
                if (parts.Length < 3)
                {
                    continue;
                }

                var resourceType = parts[0];

                _logger.LogInformation("AppServices: Sending deletion message for {ResourceType} key '{Key}'", resourceType, key);

                // Create monitoring union type with deletion flag
                var monitoringUnion = new Models.AppServicesMonitoringUnionType();
                // Holds this default until a recognized prefix below sets the source type.
                SourceType sourceType = SourceType.MonitoringWebJobTriggered;

                // The prefixes compared here are the literals the three write helpers put in part
                // 0.
                if (resourceType == "TriggeredWebJob")
                {
                    // WebJob keys need all five parts, since part 4 holds the WebJob name.
                    if (parts.Length < 5)
                    {
                        continue;
                    }

                    // Delete messages carry only identity fields and Delete = true; status, timing
                    // and thresholds are left unset.
                    var triggeredWebJobData = new Models.WebJobTriggeredMonitoringData
                    {
                        WebJobName = parts[4],
                        AppServiceName = parts[3],
                        ResourceGroupName = parts[2],
                        SubscriptionDisplayName = parts[1],
                        Delete = true
                    };
                    monitoringUnion.TriggeredWebJobs = [triggeredWebJobData];
                    sourceType = SourceType.MonitoringWebJobTriggered;
                }
                else if (resourceType == "ContinuousWebJob")
                {
                    if (parts.Length < 5)
                    {
                        continue;
                    }

                    // Same identity fields as the triggered case, with Status set to an empty
                    // string.
                    var continuousWebJobData = new Models.WebJobContinuousMonitoringData
                    {
                        WebJobName = parts[4],
                        AppServiceName = parts[3],
                        ResourceGroupName = parts[2],
                        SubscriptionDisplayName = parts[1],
                        Status = string.Empty,
                        Delete = true
                    };
                    monitoringUnion.ContinuousWebJobs = [continuousWebJobData];
                    sourceType = SourceType.MonitoringWebJobContinuous;
                }
                else if (resourceType == "WebApp")
                {
                    if (parts.Length < 4)
                    {
                        continue;
                    }

                    // Four parts are enough for a web app, matching the key built in
                    // WriteWebAppDataAsync.
                    var webAppData = new Models.WebAppMonitoringData
                    {
                        WebAppName = parts[3],
                        ResourceGroup = parts[2],
                        SubscriptionDisplayName = parts[1],
                        Delete = true
                    };
                    monitoringUnion.WebApps = [webAppData];
                    sourceType = SourceType.MonitoringWebApp;
                }

                // Send deletion message
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = sourceType,
                    AppServicesMonitoringType = monitoringUnion,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(_globalInterval)
                },
                    stoppingToken);

                // Remove from tracking dictionary
                _lastSeenResources.TryRemove(key, out _);

                // Once removed, a resource that is seen again later starts a new counter at 0.
                _logger.LogDebug("AppServices: Removed '{Key}' from tracking dictionary after deletion", key);
            }
            catch (Exception e)
            {
                // A failed write leaves the key tracked with its count at or above the threshold.
                // Unless the resource reappears and is reset to 0, the next cycle counts it as
                // missed again and retries the Delete message.
                _logger.LogError(e, "AppServices: Error processing deletion for '{Key}'", key);
            }
        }
    }
}

/*
 * Runs operations on Azure App Service WebJobs and web apps, and builds the data behind their
 * pages. Each public method first resolves a subscription from the agent settings. It then opens a
 * connection through the factory and wraps it in a WebSitesManager scoped to one resource group;
 * the manager calls are synchronous, and results are returned as completed tasks. The job and site
 * actions check their inputs and report Azure errors through result objects instead of throwing.
 * The view-model builders start from default values, keep them when the live lookup fails, and
 * rethrow only errors raised outside that lookup. Private helpers package job output, format times
 * and durations, flag extreme function statistics and lay out pager links.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Controllers;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.AppServices;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.AppServices.Functions;
using Gallerel.Libraries.Azure.Models.ApplicationInsights.Query.Response;
using System.Text;
using System.IO.Compression;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service for Azure Web App WebJob Actions operations.
/// </summary>
public class WebJobActionService : IWebJobActionService
{
    private readonly ILogger<WebJobActionService> _logger;
    private readonly IAzureApiConnectionFactory _connectionFactory;
    /// <summary>
    /// Kept as the options monitor rather than a snapshot: FindSubscription and
    /// ResolveWebSiteApplication pass the monitor itself to AgentHelper, and SaveSpecificAsync
    /// reads CurrentValue when it persists settings.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    /// <summary>
    /// Used only to produce the SubscriptionDisplayName shown on the view models, from the
    /// subscription's display name and ID.
    /// </summary>
    private readonly ISubscriptionDisplayNameCache _subscriptionDisplayNameCache;
    /// <summary>
    /// Supplies the portal URLs for WebJobs and web apps; every caller turns a null result into an
    /// empty string.
    /// </summary>
    private readonly IAzurePortalLinkService _portalLinkService;
    /// <summary>
    /// Optional. Only SaveSpecificAsync uses it, and when it is absent that method returns a failed
    /// result without persisting anything.
    /// </summary>
    private readonly Gallerel.Libraries.SettingsProtection.ISaveProtectedSettingsService? _saveProtectedSettingsService;

    /// <summary>
    /// The save service parameter defaults to null, so the service can be created without it; every
    /// other dependency is stored as given.
    /// </summary>
    public WebJobActionService(
        ILogger<WebJobActionService> logger,
        IAzureApiConnectionFactory connectionFactory,
        IOptionsMonitor<AgentSettingsModel> settings,
        ISubscriptionDisplayNameCache subscriptionDisplayNameCache,
        IAzurePortalLinkService portalLinkService,
        Gallerel.Libraries.SettingsProtection.ISaveProtectedSettingsService? saveProtectedSettingsService = null)
    {
        _logger = logger;
        _connectionFactory = connectionFactory;
        _settings = settings;
        _subscriptionDisplayNameCache = subscriptionDisplayNameCache;
        _portalLinkService = portalLinkService;
        _saveProtectedSettingsService = saveProtectedSettingsService;
    }

    /// <summary>
    /// Triggers one run of a triggered WebJob. The four required inputs are checked and the
    /// subscription is found; then the job is looked up by its short name so that its Url can be
    /// passed to RunTriggeredWebJob with the optional arguments. All work happens synchronously
    /// before the completed task is returned. Exceptions from the connection or the manager become
    /// a failed result carrying the exception message.
    /// </summary>
    public Task<WebJobActionResult> RunAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        string? arguments = null,
        CancellationToken cancellationToken = default)
    {
        // Logged before validation, so calls with blank inputs still leave a trace with whatever
        // values were passed.
        _logger.LogInformation("Running triggered WebJob '{WebJobName}' in site '{SiteName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            resourceName, siteName, subscriptionId, resourceGroupName);

        // The checks run in a fixed order and the first blank value decides the message; no Azure
        // call is made when any check fails.
        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return Task.FromResult(WebJobActionResult.Failed("WebJob name is required", "The resourceName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(WebJobActionResult.Failed("Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(WebJobActionResult.Failed("Resource group name is required", "The resourceGroupName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(siteName))
        {
            return Task.FromResult(WebJobActionResult.Failed("Site name is required", "The siteName parameter cannot be null or empty."));
        }

        // A qualified name such as mysite/nightly is reduced to nightly, and the lookup below
        // receives only that bare name within siteName.
        var webJobName = GetWebJobName(resourceName);

        // Find the subscription by ID, display name, or tenant ID
        var subscription = FindSubscription(subscriptionId);
        if (subscription == null)
        {
            return Task.FromResult(WebJobActionResult.Failed("Subscription not found", $"No subscription configured for '{subscriptionId}'"));
        }

        try
        {
            // A new connection and manager are built for every call, and they use
            // subscription.SubscriptionId from the resolved settings rather than the
            // subscriptionId argument.
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscription.SubscriptionId, resourceGroupName);

            var webJob = manager.GetTriggeredWebJob(siteName, webJobName);
            // A missing job and a job returned without Properties are handled the same way,
            // because the run needs the Url inside Properties.
            if (webJob?.Properties == null)
            {
                return Task.FromResult(WebJobActionResult.Failed($"WebJob '{resourceName}' not found", "The triggered WebJob does not exist or is not accessible."));
            }

            // A job without a Url still reaches RunTriggeredWebJob, with an empty string; the
            // outcome then depends on the manager.
            var uri = webJob.Properties.Url ?? string.Empty;
            // On success, the response text from the run call becomes the result's detail. On
            // false it is dropped and a fixed reason is returned.
            var success = manager.RunTriggeredWebJob(siteName, uri, out string response, arguments);

            return success
               ? Task.FromResult(WebJobActionResult.Succeeded($"WebJob '{webJobName}' triggered successfully", response))
               : Task.FromResult(WebJobActionResult.Failed($"Failed to trigger WebJob '{webJobName}'", "The run operation returned false."));
        }
        catch (Exception ex)
        {
            // Errors are logged and reported with the name as given, while the success messages
            // above use the shortened webJobName.
            _logger.LogError(ex, "Error running triggered WebJob '{WebJobName}'", resourceName);
            return Task.FromResult(WebJobActionResult.Failed($"Error running WebJob '{resourceName}'", ex.Message));
        }
    }

    /// <summary>
    /// Follows the same flow as RunAsync, but for continuous jobs. The job is fetched with
    /// GetContinuousWebJob and its Url is passed to StartContinuousWebJob, with no arguments and no
    /// response text returned.
    /// </summary>
    public Task<WebJobActionResult> StartAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Starting continuous WebJob '{WebJobName}' in site '{SiteName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            resourceName, siteName, subscriptionId, resourceGroupName);

        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return Task.FromResult(WebJobActionResult.Failed("WebJob name is required", "The resourceName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(WebJobActionResult.Failed("Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(WebJobActionResult.Failed("Resource group name is required", "The resourceGroupName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(siteName))
        {
            return Task.FromResult(WebJobActionResult.Failed("Site name is required", "The siteName parameter cannot be null or empty."));
        }

        var webJobName = GetWebJobName(resourceName);

        // Find the subscription by ID, display name, or tenant ID
        var subscription = FindSubscription(subscriptionId);
        if (subscription == null)
        {
            return Task.FromResult(WebJobActionResult.Failed("Subscription not found", $"No subscription configured for '{subscriptionId}'"));
        }

        try
        {
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscription.SubscriptionId, resourceGroupName);

            var webJob = manager.GetContinuousWebJob(siteName, webJobName);
            if (webJob?.Properties == null)
            {
                return Task.FromResult(WebJobActionResult.Failed($"WebJob '{resourceName}' not found", "The continuous WebJob does not exist or is not accessible."));
            }

            var uri = webJob.Properties.Url ?? string.Empty;
            var success = manager.StartContinuousWebJob(siteName, uri);

            return success
               ? Task.FromResult(WebJobActionResult.Succeeded($"WebJob '{webJobName}' started"))
               : Task.FromResult(WebJobActionResult.Failed($"Failed to start WebJob '{webJobName}'", "The start operation returned false."));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error starting continuous WebJob '{WebJobName}'", resourceName);
            return Task.FromResult(WebJobActionResult.Failed($"Error starting WebJob '{resourceName}'", ex.Message));
        }
    }

    /// <summary>
    /// Mirrors StartAsync but calls StopContinuousWebJob. Validation, lookup and error handling
    /// match step for step, so a change to the checks in one of the two leaves them inconsistent
    /// unless it is made in both.
    /// </summary>
    public Task<WebJobActionResult> StopAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Stopping continuous WebJob '{WebJobName}' in site '{SiteName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            resourceName, siteName, subscriptionId, resourceGroupName);

        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return Task.FromResult(WebJobActionResult.Failed("WebJob name is required", "The resourceName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(WebJobActionResult.Failed("Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(WebJobActionResult.Failed("Resource group name is required", "The resourceGroupName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(siteName))
        {
            return Task.FromResult(WebJobActionResult.Failed("Site name is required", "The siteName parameter cannot be null or empty."));
        }

        var webJobName = GetWebJobName(resourceName);

        // Find the subscription by ID, display name, or tenant ID
        var subscription = FindSubscription(subscriptionId);
        if (subscription == null)
        {
            return Task.FromResult(WebJobActionResult.Failed("Subscription not found", $"No subscription configured for '{subscriptionId}'"));
        }

        try
        {
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscription.SubscriptionId, resourceGroupName);

            var webJob = manager.GetContinuousWebJob(siteName, webJobName);
            if (webJob?.Properties == null)
            {
                return Task.FromResult(WebJobActionResult.Failed($"WebJob '{resourceName}' not found", "The continuous WebJob does not exist or is not accessible."));
            }

            var uri = webJob.Properties.Url ?? string.Empty;
            var success = manager.StopContinuousWebJob(siteName, uri);

            return success
               ? Task.FromResult(WebJobActionResult.Succeeded($"WebJob '{webJobName}' stopped"))
               : Task.FromResult(WebJobActionResult.Failed($"Failed to stop WebJob '{webJobName}'", "The stop operation returned false."));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error stopping continuous WebJob '{WebJobName}'", resourceName);
            return Task.FromResult(WebJobActionResult.Failed($"Error stopping WebJob '{resourceName}'", ex.Message));
        }
    }

    /// <summary>
    /// Returns one page of a triggered job's run history, newest first, together with counts for
    /// the whole history. Paging values are normalized before the input checks, so every result
    /// that reports paging carries a page and pageSize of at least 1.
    /// </summary>
    public Task<WebJobHistoryResult> GetHistoryAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        int page = 1,
        int pageSize = 25,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting history for triggered WebJob '{WebJobName}' in site '{SiteName}' (page: {Page}, pageSize: {PageSize})",
            resourceName, siteName, page, pageSize);

        // A zero or negative page becomes page 1 and a nonpositive size becomes the default 25.
        // There is no upper bound, so a page past the end yields an empty Entries list with
        // Success still true.
        if (page <= 0)
        {
            page = 1;
        }

        if (pageSize <= 0)
        {
            pageSize = 25;
        }

        if (string.IsNullOrWhiteSpace(resourceName))
        {
            // Validation failures are returned as result objects rather than thrown. WebJobType is
            // reported as triggered in every case, and a null name becomes an empty string.
            return Task.FromResult(new WebJobHistoryResult
            {
                Success = false,
                WebJobName = resourceName ?? string.Empty,
                WebJobType = "triggered",
                ErrorMessage = "WebJob name is required. The resourceName parameter cannot be null or empty."
            });
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(new WebJobHistoryResult
            {
                Success = false,
                WebJobName = resourceName,
                WebJobType = "triggered",
                ErrorMessage = "Subscription ID is required. The subscriptionId parameter cannot be null or empty."
            });
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(new WebJobHistoryResult
            {
                Success = false,
                WebJobName = resourceName,
                WebJobType = "triggered",
                ErrorMessage = "Resource group name is required. The resourceGroupName parameter cannot be null or empty."
            });
        }

        if (string.IsNullOrWhiteSpace(siteName))
        {
            return Task.FromResult(new WebJobHistoryResult
            {
                Success = false,
                WebJobName = resourceName,
                WebJobType = "triggered",
                ErrorMessage = "Site name is required. The siteName parameter cannot be null or empty."
            });
        }

        // Unlike the action methods, the subscription is looked up before the short name is
        // computed, and its failure result carries the normalized paging values.
        var subscription = FindSubscription(subscriptionId);
        if (subscription == null)
        {
            return Task.FromResult(new WebJobHistoryResult
            {
                Success = false,
                WebJobName = resourceName,
                WebJobType = "triggered",
                CurrentPage = page,
                PageSize = pageSize,
                ErrorMessage = $"No subscription configured for '{subscriptionId}'"
            });
        }

        var webJobName = GetWebJobName(resourceName);

        try
        {
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscription.SubscriptionId, resourceGroupName);

            var history = manager.GetTriggeredWebJobHistory(siteName, webJobName);

            // A null history counts as zero runs. Example: 53 runs with pageSize 25 give
            // totalPages = ceil(53 / 25.0) = 3, and page 3 skips 50 runs and takes the last 3.
            var totalCount = history?.Count ?? 0;
            var totalPages = pageSize > 0 ? (int)Math.Ceiling(totalCount / (double)pageSize) : 0;

            // In this descending sort, runs without Properties come after all dated runs, because
            // a null start time compares lower than any value.
            var pagedHistory = (history ?? [])
                .OrderByDescending(r => r.Properties?.Start_Time)
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToList();

            // Times are wrapped as DateTimeOffset with a zero offset, so they are presented as
            // UTC. An entry whose run has no Properties keeps only the Id taken from the run name;
            // its other fields stay null.
            return Task.FromResult(new WebJobHistoryResult
            {
                Success = true,
                WebJobName = webJobName,
                WebJobType = "triggered",
                CurrentPage = page,
                PageSize = pageSize,
                TotalCount = totalCount,
                TotalPages = totalPages,
                Entries = pagedHistory
                   .Select(r => new WebJobHistoryEntry
                   {
                       Id = r.Name ?? string.Empty,
                       Status = r.Properties?.Status,
                       StartTime = r.Properties is null ? null : new DateTimeOffset(r.Properties.Start_Time, TimeSpan.Zero),
                       EndTime = r.Properties is null ? null : new DateTimeOffset(r.Properties.End_Time, TimeSpan.Zero),
                       Duration = r.Properties?.Duration,
                       OutputUrl = r.Properties?.Output_Url
                   })
                   .ToList()
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting history for triggered WebJob '{WebJobName}'", resourceName);
            return Task.FromResult(new WebJobHistoryResult
            {
                Success = false,
                WebJobName = resourceName,
                WebJobType = "triggered",
                CurrentPage = page,
                PageSize = pageSize,
                ErrorMessage = ex.Message
            });
        }
    }

    /// <summary>
    /// Reads the console log of a continuous WebJob. The job is fetched only to obtain its Log_Url,
    /// which is then passed to GetContinuousWebJobConsoleText; the job's status is returned with
    /// the text.
    /// </summary>
    public Task<WebJobConsoleResult> GetConsoleOutputAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting console output for continuous WebJob '{WebJobName}' in site '{SiteName}'", resourceName, siteName);

        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return Task.FromResult(new WebJobConsoleResult
            {
                Success = false,
                WebJobName = resourceName ?? string.Empty,
                ErrorMessage = "WebJob name is required. The resourceName parameter cannot be null or empty."
            });
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(new WebJobConsoleResult
            {
                Success = false,
                WebJobName = resourceName,
                ErrorMessage = "Subscription ID is required. The subscriptionId parameter cannot be null or empty."
            });
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(new WebJobConsoleResult
            {
                Success = false,
                WebJobName = resourceName,
                ErrorMessage = "Resource group name is required. The resourceGroupName parameter cannot be null or empty."
            });
        }

        if (string.IsNullOrWhiteSpace(siteName))
        {
            return Task.FromResult(new WebJobConsoleResult
            {
                Success = false,
                WebJobName = resourceName,
                ErrorMessage = "Site name is required. The siteName parameter cannot be null or empty."
            });
        }

        var subscription = FindSubscription(subscriptionId);
        if (subscription == null)
        {
            return Task.FromResult(new WebJobConsoleResult
            {
                Success = false,
                WebJobName = resourceName,
                ErrorMessage = $"No subscription configured for '{subscriptionId}'"
            });
        }

        var webJobName = GetWebJobName(resourceName);

        try
        {
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscription.SubscriptionId, resourceGroupName);

            var webJob = manager.GetContinuousWebJob(siteName, webJobName);
            // A missing job, missing Properties and a missing Log_Url all produce the same
            // failure, since the log address is the only thing needed from the job.
            if (webJob?.Properties?.Log_Url == null)
            {
                return Task.FromResult(new WebJobConsoleResult
                {
                    Success = false,
                    WebJobName = webJobName,
                    ErrorMessage = "Log URL not available for this WebJob."
                });
            }

            // A null text from the manager is returned as an empty string with Success true, so an
            // empty console looks the same as an empty successful read.
            var consoleText = manager.GetContinuousWebJobConsoleText(siteName, webJob.Properties.Log_Url);

            return Task.FromResult(new WebJobConsoleResult
            {
                Success = true,
                WebJobName = webJobName,
                Status = webJob.Properties.Status,
                ConsoleText = consoleText ?? string.Empty
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting console output for continuous WebJob '{WebJobName}'", resourceName);
            return Task.FromResult(new WebJobConsoleResult
            {
                Success = false,
                WebJobName = resourceName,
                ErrorMessage = ex.Message
            });
        }
    }

    /// <summary>
    /// Builds the details model for a triggered WebJob. Subscription, resource group and site come
    /// from applicationName. When that name has no site part, the site prefix of a qualified
    /// resourceName is used, and failing that resourceName itself. Every field starts with a
    /// default that the live lookup only overwrites, so a model is still produced when Azure cannot
    /// be reached.
    /// </summary>
    public Task<dynamic> GetTriggeredDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting WebJob Triggered details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            var webJobName = GetWebJobName(resourceName);

            var resolved = ResolveWebSiteApplication(applicationName, GetSiteNameFromQualifiedWebJobName(resourceName) ?? resourceName);
            var subscription = resolved.Subscription;
            var siteName = resolved.SiteName;

            var runCommand = string.Empty;
            var status = "Enabled";
            // Fallback link built from the site's scm host. It is replaced by the job's
            // Extra_Info_Url when Azure returns one.
            var linkToAzurePortal = $"https://{siteName}.scm.azurewebsites.net/azurejobs/#/jobs/triggered/{webJobName}";
            var azurePortalUrl = string.Empty;
            var location = string.Empty;
            var parentWebJobName = webJobName;
            string? latestRunStartTimeUtc = null;
            string? latestRunStartTimeLocal = null;
            string? latestRunEndTimeUtc = null;
            string? latestRunEndTimeLocal = null;
            string? latestRunDuration = null;

            // Azure is queried only when a subscription was resolved and both the resource group
            // and the site are non-blank; otherwise the defaults above are returned unchanged.
            if (subscription != null && !string.IsNullOrWhiteSpace(resolved.ResourceGroupName) && !string.IsNullOrWhiteSpace(siteName))
            {
                // Lookup errors are logged as warnings and swallowed here, so only failures in
                // name resolution or model building reach the outer catch.
                try
                {
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    var manager = new WebSitesManager(connection, subscription.SubscriptionId, resolved.ResourceGroupName);
                    var webJob = manager.GetTriggeredWebJob(siteName, webJobName);

                    if (webJob?.Properties != null)
                    {
                        runCommand = webJob.Properties.Run_Command ?? string.Empty;
                        status = "Enabled";
                        linkToAzurePortal = webJob.Properties.Extra_Info_Url ?? linkToAzurePortal;
                        azurePortalUrl = _portalLinkService.GetWebJobPortalUrl(subscription.SubscriptionId, resolved.ResourceGroupName, siteName, webJobName) ?? string.Empty;
                        location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, webJob.Location ?? string.Empty);
                        // Properties.Name may itself be qualified, so it is shortened the same way
                        // as resourceName; when it is null, the requested name is kept.
                        parentWebJobName = GetWebJobName(webJob.Properties.Name ?? webJobName);

                        if (webJob.Properties.Latest_Run != null)
                        {
                            var latestRun = webJob.Properties.Latest_Run;
                            latestRunStartTimeUtc = FormatUniversalDateTime(latestRun.Start_Time);
                            latestRunStartTimeLocal = FormatGeneralDateTime(latestRun.Start_Time);
                            // An unfinished run carries DateTime.MinValue as End_Time, which
                            // renders with the u pattern as exactly the compared literal. In that
                            // case the UTC end time is blanked.
                            latestRunEndTimeUtc = FormatUniversalDateTime(latestRun.End_Time) == "0001-01-01 00:00:00Z" ? string.Empty : FormatUniversalDateTime(latestRun.End_Time);
                            latestRunEndTimeLocal = FormatGeneralDateTime(latestRun.End_Time);
                            latestRunDuration = FormatShortDuration(latestRun.Duration);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to fetch triggered WebJob '{WebJobName}' from Azure", resourceName);
                }
            }

            // Because the model is an anonymous type returned as dynamic, its property names are
            // resolved only at run time by whatever reads it. Renaming one gives no compile-time
            // error.
            var viewModel = new
            {
                ReadOnly = false,
                Title = webJobName,
                CategoryName = "Web Job - Triggered",
                RunCommand = runCommand,
                HostingPlanType = "triggered",
                Status = status,
                LinkToAzurePortal = linkToAzurePortal,
                AzurePortalUrl = azurePortalUrl,
                SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = resolved.ResourceGroupName,
                Location = location,
                CloseModal = true,
                LatestRunStartTimeUtc = latestRunStartTimeUtc,
                LatestRunStartTimeLocal = latestRunStartTimeLocal,
                LatestRunEndTimeUtc = latestRunEndTimeUtc,
                LatestRunEndTimeLocal = latestRunEndTimeLocal,
                LatestRunDuration = latestRunDuration,
                ParentWebJobName = parentWebJobName,
            };

            return Task.FromResult<dynamic>(viewModel);
        }
        catch (Exception ex)
        {
            // Errors outside the inner lookup are logged and rethrown, unlike the action methods,
            // which return failed results.
            _logger.LogError(ex, "Error getting WebJob Triggered details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Builds the edit model for a triggered WebJob's alert thresholds. It combines the saved
    /// per-job entry, the subscription's triggered-job defaults and live job data. NewSettings is
    /// true when no per-job entry exists yet.
    /// </summary>
    public Task<dynamic> GetTriggeredEditViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting WebJob Triggered edit view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            var webJobName = GetWebJobName(resourceName);
            var resolved = ResolveWebSiteApplication(applicationName, GetSiteNameFromQualifiedWebJobName(resourceName) ?? resourceName);
            var subscription = resolved.Subscription;
            var siteName = resolved.SiteName;

            var triggeredSettings = subscription?.WebJobsTriggered;
            // This lookup matches job name, site and resource group by full equality,
            // case-insensitively, as SaveSpecificAsync does.
            var savedSpecific = triggeredSettings?.SpecificWebJobs.FirstOrDefault(s =>
                string.Equals(s.Name, webJobName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(s.WebSite, siteName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(s.ResourceGroupName, resolved.ResourceGroupName, StringComparison.OrdinalIgnoreCase));

            // Each threshold falls back from the per-job value to the subscription-wide value, and
            // then to an empty string or -1 when neither is set. Example: with no per-job entry
            // and a subscription DurationWarning of 300, durationWarning is 300.
            var isNewSettings = savedSpecific == null;
            var warningTimeSpan = savedSpecific?.WarningTimeSpan ?? triggeredSettings?.WarningTimeSpan ?? string.Empty;
            var errorTimeSpan = savedSpecific?.ErrorTimeSpan ?? triggeredSettings?.ErrorTimeSpan ?? string.Empty;
            var durationWarning = savedSpecific?.DurationWarning ?? triggeredSettings?.DurationWarning ?? -1;
            var durationError = savedSpecific?.DurationError ?? triggeredSettings?.DurationError ?? -1;

            var runCommand = string.Empty;
            var status = "Enabled";
            var linkToAzurePortal = $"https://{siteName}.scm.azurewebsites.net/azurejobs/#/jobs/triggered/{webJobName}";
            var azurePortalUrl = string.Empty;
            var location = string.Empty;
            string? latestRunStartTimeUtc = null;
            string? latestRunStartTimeLocal = null;
            string? latestRunEndTimeUtc = null;
            string? latestRunEndTimeLocal = null;
            string? latestRunDuration = null;

            if (subscription != null && !string.IsNullOrWhiteSpace(resolved.ResourceGroupName) && !string.IsNullOrWhiteSpace(siteName))
            {
                try
                {
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    var manager = new WebSitesManager(connection, subscription.SubscriptionId, resolved.ResourceGroupName);
                    var webJob = manager.GetTriggeredWebJob(siteName, webJobName);

                    if (webJob?.Properties != null)
                    {
                        runCommand = webJob.Properties.Run_Command ?? string.Empty;
                        // Unlike the details model, the status here comes from Azure, with Enabled
                        // only as the fallback.
                        status = webJob.Properties.Status ?? "Enabled";
                        azurePortalUrl = _portalLinkService.GetWebJobPortalUrl(subscription.SubscriptionId, resolved.ResourceGroupName, siteName, webJobName) ?? string.Empty;
                        location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, webJob.Location ?? string.Empty);

                        if (webJob.Properties.Latest_Run != null)
                        {
                            var latestRun = webJob.Properties.Latest_Run;
                            latestRunStartTimeUtc = FormatUniversalDateTime(latestRun.Start_Time);
                            latestRunStartTimeLocal = FormatGeneralDateTime(latestRun.Start_Time);
                            latestRunEndTimeUtc = FormatUniversalDateTime(latestRun.End_Time);
                            latestRunEndTimeLocal = FormatGeneralDateTime(latestRun.End_Time);
                            latestRunDuration = FormatShortDuration(latestRun.Duration);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to fetch triggered WebJob '{WebJobName}' from Azure", resourceName);
                }
            }

            // ParentWebJobName here is the shortened requested name, not the name reported by
            // Azure, and LinkToAzurePortal keeps the scm fallback built above.
            var viewModel = new
            {
                NewSettings = isNewSettings,
                ParentWebJobName = webJobName,
                WarningTimeSpan = warningTimeSpan,
                ErrorTimeSpan = errorTimeSpan,
                DurationWarning = durationWarning,
                DurationError = durationError,
                CloseModal = false,
                Title = webJobName,
                CategoryName = "Web Job - Triggered",
                RunCommand = runCommand,
                HostingPlanType = "triggered",
                Status = status,
                LinkToAzurePortal = linkToAzurePortal,
                AzurePortalUrl = azurePortalUrl,
                SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = resolved.ResourceGroupName,
                Location = location,
                EditMode = true,
                LatestRunStartTimeUtc = latestRunStartTimeUtc,
                LatestRunStartTimeLocal = latestRunStartTimeLocal,
                LatestRunEndTimeUtc = latestRunEndTimeUtc,
                LatestRunEndTimeLocal = latestRunEndTimeLocal,
                LatestRunDuration = latestRunDuration
            };

            return Task.FromResult<dynamic>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting WebJob Triggered edit view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Builds the details model for a continuous WebJob, including its status icon and, when the
    /// job reports a Log_Url, its console text. The console fetch has its own try block, so a log
    /// failure keeps the job fields already filled in.
    /// </summary>
    public Task<dynamic> GetContinuousDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting WebJob Continuous details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            var webJobName = GetWebJobName(resourceName);

            // Parse application name for resource
            var resolved = ResolveWebSiteApplication(applicationName, GetSiteNameFromQualifiedWebJobName(resourceName) ?? resourceName);
            var subscription = resolved.Subscription;
            var siteName = resolved.SiteName;

            var runCommand = string.Empty;
            // The defaults assume a running job. The three icon fields stay empty unless Azure
            // returns the job.
            var status = "Running";
            var operationIconColor = string.Empty;
            var operationIconCSS = string.Empty;
            var operationIconText = string.Empty;
            var linkToAzurePortal = $"https://{siteName}.scm.azurewebsites.net/azurejobs/#/jobs/continuous/{webJobName}";
            var azurePortalUrl = string.Empty;
            var location = string.Empty;
            var consoleOutputText = string.Empty;
            var friendlyName = webJobName;
            var rawConsoleOutputText = string.Empty;

            if (subscription != null && !string.IsNullOrWhiteSpace(resolved.ResourceGroupName) && !string.IsNullOrWhiteSpace(siteName))
            {
                try
                {
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    var manager = new WebSitesManager(connection, subscription.SubscriptionId, resolved.ResourceGroupName);
                    var webJob = manager.GetContinuousWebJob(siteName, webJobName);

                    if (webJob?.Properties != null)
                    {
                        runCommand = webJob.Properties.Run_Command ?? string.Empty;
                        status = webJob.Properties.Status ?? "Running";

                        // Get status display info
                        var statusInfo = GetWebJobsStatusIcon(status);
                        operationIconColor = statusInfo.AlertColor;
                        operationIconCSS = statusInfo.Icon;
                        operationIconText = statusInfo.Text;

                        linkToAzurePortal = webJob.Properties.Extra_Info_Url ?? linkToAzurePortal;
                        azurePortalUrl = _portalLinkService.GetWebJobPortalUrl(subscription.SubscriptionId, resolved.ResourceGroupName, siteName, webJobName) ?? string.Empty;
                        location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, webJob.Location ?? string.Empty);
                        friendlyName = GetWebJobName(webJob.Properties.Name ?? webJobName);

                        // Fetch console output if available
                        if (!string.IsNullOrEmpty(webJob.Properties.Log_Url))
                        {
                            try
                            {
                                rawConsoleOutputText = manager.GetContinuousWebJobConsoleText(siteName, webJob.Properties.Log_Url) ?? string.Empty;
                                // Both console fields hold the same text; nothing here transforms
                                // the displayed copy.
                                consoleOutputText = rawConsoleOutputText;
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning(ex, "Failed to fetch console output for WebJob '{WebJobName}'", resourceName);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to fetch continuous WebJob '{WebJobName}' from Azure", resourceName);
                }
            }

            var viewModel = new
            {
                ReadOnly = true,
                OperationIconColor = operationIconColor,
                OperationIconCSS = operationIconCSS,
                OperationIconText = operationIconText,
                Title = webJobName,
                CategoryName = "Web Job - Continuous",
                RunCommand = runCommand,
                HostingPlanType = "continous",
                Status = status,
                LinkToAzurePortal = linkToAzurePortal,
                AzurePortalUrl = azurePortalUrl,
                SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = resolved.ResourceGroupName,
                Location = location,
                CloseModal = false,
                ConsoleOutputText = consoleOutputText,
                RawConsoleOutputText = rawConsoleOutputText,
                FriendlyName = friendlyName
            };

            return Task.FromResult<dynamic>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting WebJob Continuous details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Builds the details model for a web app or a function app. A first lookup reads kind,
    /// location, tags and state. For function apps, a second pass lists the functions, finds the
    /// Application Insights component from the instrumentation key app setting, and builds
    /// per-function statistics over the chosen look-back window. Each pass swallows its own Azure
    /// errors, so the model falls back to N/A, zero counts and empty lists.
    /// </summary>
    public Task<dynamic> GetWebSiteDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        string? categoryName = null,
        string? lookBackInterval = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting WebSite details view model for {ResourceName} in {ApplicationName} (category {CategoryName})",
            resourceName,
            applicationName,
            categoryName);

        try
        {
            var resolved = ResolveWebSiteApplication(applicationName, resourceName);
            var subscription = resolved.Subscription;
            var resourceGroupName = resolved.ResourceGroupName;
            var siteName = resolved.SiteName;

            var kind = string.Empty;
            var location = string.Empty;
            var state = string.Empty;
            var usageState = string.Empty;
            var availabilityState = string.Empty;
            var accountEnabled = (bool?)null;
            var tags = (Dictionary<string, string>?)null;
            var applicationInsightsInstrumentationKey = "N/A";
            var functions = new List<object>();
            var numberOfAzureFunctions = 0;
            var numberOfAzureFunctionStatistics = 0;

            if (subscription != null && !string.IsNullOrWhiteSpace(resourceGroupName) && !string.IsNullOrWhiteSpace(siteName))
            {
                try
                {
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    var manager = new WebSitesManager(connection, subscription.SubscriptionId, resourceGroupName);
                    var webSite = manager.Get(siteName);

                    if (webSite != null)
                    {
                        kind = webSite.Kind ?? string.Empty;
                        location = webSite.Location ?? string.Empty;
                        tags = webSite.Tags;

                        if (webSite.Properties != null)
                        {
                            state = webSite.Properties.State ?? string.Empty;
                            usageState = webSite.Properties.UsageState ?? string.Empty;
                            availabilityState = webSite.Properties.AvailabilityState ?? string.Empty;
                            accountEnabled = webSite.Properties.Enabled;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to fetch live WebSite '{SiteName}' from Azure; falling back to placeholder values", siteName);
                }
            }

            // An explicit category decides by exact, case-sensitive match; only a null or empty
            // category falls back to the site kind. Example: no category and kind
            // functionapp,linux give a Linux function app, while the category Web Site - Web App
            // never counts as a function app, whatever the kind.
            var isFunctionApp = string.Equals(categoryName, "Web Site - Function App", StringComparison.Ordinal) ||
                 (string.IsNullOrEmpty(categoryName) && kind.Contains("functionapp", StringComparison.OrdinalIgnoreCase));

            // Only a null category is replaced, so an empty string passes through as the category
            // name.
            var resolvedCategoryName = categoryName ?? (isFunctionApp ? "Web Site - Function App" : "Web Site - Web App");
            // When the site lookup failed, kind is empty, so the site is shown as Windows and,
            // without a category, as a web app.
            var isLinux = kind.Contains("linux", StringComparison.OrdinalIgnoreCase);
            // The default window is P28D, which is 40320 minutes. The same minute value later
            // marks the selected option in the interval list.
            var lineChartLookBackMinutes = ParseLookBackIntervalToMinutes(lookBackInterval ?? "P28D");

            if (isFunctionApp && subscription != null && !string.IsNullOrWhiteSpace(resourceGroupName) && !string.IsNullOrWhiteSpace(siteName))
            {
                try
                {
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    var manager = new WebSitesManager(connection, subscription.SubscriptionId, resourceGroupName);
                    // A null function list counts as zero. numberOfAzureFunctions counts the
                    // discovered functions even when no statistics are found.
                    var discoveredFunctions = manager.GetFunctions(siteName) ?? [];
                    numberOfAzureFunctions = discoveredFunctions.Count;

                    var appSettings = manager.GetConfig(siteName);
                    // A blank or missing instrumentation key becomes the N/A marker that the next
                    // check tests for.
                    applicationInsightsInstrumentationKey = string.IsNullOrWhiteSpace(appSettings?.APPINSIGHTS_INSTRUMENTATIONKEY)
                       ? "N/A"
                       : appSettings.APPINSIGHTS_INSTRUMENTATIONKEY;

                    if (!string.Equals(applicationInsightsInstrumentationKey, "N/A", StringComparison.OrdinalIgnoreCase))
                    {
                        // Statistics need the component's AppId, so a key with no matching
                        // component leaves the functions list empty.
                        var applicationInsightsAppId = GetApplicationInsightsAppId(subscription, subscription.SubscriptionId, applicationInsightsInstrumentationKey);

                        if (!string.IsNullOrWhiteSpace(applicationInsightsAppId))
                        {
                            // Example: P7D gives 10080 minutes, so metrics are requested from
                            // seven days before the current UTC time.
                            var startTime = DateTime.UtcNow.AddMinutes(-lineChartLookBackMinutes);
                            var metricsResult = manager.GetFunctionsAggregatedMetrics(applicationInsightsAppId, siteName, startTime);
                            var functionStatistics = metricsResult.Item1;

                            // Missing Functions settings pass 0 for every threshold. With a
                            // DurationError of 0, any positive maximum duration colors its row as
                            // an error.
                            functions = BuildFunctionStatisticsRows(
                               functionStatistics,
                               discoveredFunctions,
                               subscription.SubscriptionId,
                               resourceGroupName,
                               siteName,
                               subscription.Functions?.MaxExecutionCountError ?? 0,
                               subscription.Functions?.MaxExecutionCountWarning ?? 0,
                               subscription.Functions?.DurationError ?? 0,
                               subscription.Functions?.DurationWarning ?? 0);

                            numberOfAzureFunctionStatistics = functions.Count;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to fetch Azure Function statistics for WebSite '{SiteName}'", siteName);
                }
            }

            // Tags become key and value pairs; null tags give an empty array.
            var tagItems = tags == null ? [] : tags.Select(t => new { Key = t.Key, Value = t.Value }).ToArray();

            // An option is marked selected only when the minutes match its window exactly; a
            // numeric look-back such as 45 selects none.
            var lineChartLookBackIntervals = new object[]
            {
                new {UiName = "P5M", Description = "Last 5 minutes", UiFriendlyName = "5 minutes", Selected = lineChartLookBackMinutes == 5 ? "selected" : string.Empty },
                new {UiName = "P15M", Description = "Last 15 minutes", UiFriendlyName = "15 minutes", Selected = lineChartLookBackMinutes == 15 ? "selected" : string.Empty },
                new {UiName = "P30M", Description = "Last 30 minutes", UiFriendlyName = "30 minutes", Selected = lineChartLookBackMinutes == 30 ? "selected" : string.Empty },
                new {UiName = "P1H", Description = "Last hour", UiFriendlyName = "1 hour", Selected = lineChartLookBackMinutes == 60 ? "selected" : string.Empty },
                new {UiName = "P6H", Description = "Last 6 hours", UiFriendlyName = "6 hours", Selected = lineChartLookBackMinutes == 360 ? "selected" : string.Empty },
                new {UiName = "P12H", Description = "Last 12 hours", UiFriendlyName = "12 hours", Selected = lineChartLookBackMinutes == 720 ? "selected" : string.Empty },
                new {UiName = "P1D", Description = "Last day", UiFriendlyName = "1 day", Selected = lineChartLookBackMinutes == 1440 ? "selected" : string.Empty },
                new {UiName = "P7D", Description = "Last week", UiFriendlyName = "1 week", Selected = lineChartLookBackMinutes == 10080 ? "selected" : string.Empty },
                new {UiName = "P28D", Description = "Last 4 weeks", UiFriendlyName = "4 weeks", Selected = lineChartLookBackMinutes == 40320 ? "selected" : string.Empty }
            };

            // The portal link is requested even without a subscription; whatever the link service
            // returns for null inputs is kept, with null turned into an empty string.
            var viewModel = new
            {
                Name = "Details",
                Title = resourceName,
                CategoryName = resolvedCategoryName,
                LinkToAzurePortal = _portalLinkService.GetWebAppPortalUrl(subscription?.SubscriptionId, resourceGroupName, siteName) ?? string.Empty,
                SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = resourceGroupName,
                Location = location,
                ApplicationInsightsInstrumentationKey = applicationInsightsInstrumentationKey,
                OS = isLinux ? "Linux" : "Windows",
                OSIconClass = isLinux ? "linux" : "windows",
                Kind = kind,
                DetailsFormGroupViewModel = new
                {
                    ApplicationTypeText = isFunctionApp ? "Function App" : "Web App",
                    State = state,
                    UsageState = usageState,
                    AvailabilityState = availabilityState,
                    AccountEnabled = accountEnabled.GetValueOrDefault(),
                    NumberOfAzureFunctions = numberOfAzureFunctions,
                    NumberOfAzureFunctionStatistics = numberOfAzureFunctionStatistics,
                    ColCssClass = isFunctionApp ? "col-12 col-lg-2 form-group" : "col-12 col-lg-3 form-group"
                },
                IsFunctionApp = isFunctionApp,
                LineChartLookBackIntervals = lineChartLookBackIntervals,
                Functions = functions,
                FunctionsTotalCount = functions.Count,
                Tags = tagItems
            };

            return Task.FromResult<dynamic>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting WebSite details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Fetches the output of a single triggered run and returns it twice: as plain text in Content,
    /// and as gzip-compressed, Base64-encoded bytes in DownloadContent. Only the name and the
    /// output URL are checked for blanks here; subscription, resource group and site are passed on
    /// as given.
    /// </summary>
    public Task<WebJobOutputResult> DownloadOutputAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        string outputUrl,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Downloading output for triggered WebJob '{WebJobName}' in site '{SiteName}' (outputUrl: {OutputUrl})",
            resourceName, siteName, outputUrl);

        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return Task.FromResult(new WebJobOutputResult { Success = false, WebJobName = resourceName ?? string.Empty, ErrorMessage = "WebJob name is required." });
        }

        if (string.IsNullOrWhiteSpace(outputUrl))
        {
            return Task.FromResult(new WebJobOutputResult { Success = false, WebJobName = resourceName, ErrorMessage = "Output URL identifier is required." });
        }

        var subscription = FindSubscription(subscriptionId);
        if (subscription == null)
        {
            return Task.FromResult(new WebJobOutputResult { Success = false, WebJobName = resourceName, ErrorMessage = $"No subscription configured for '{subscriptionId}'" });
        }

        try
        {
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscription.SubscriptionId, resourceGroupName);

            var outputFileContent = manager.GetTriggeredWebJobOutput(siteName, outputUrl);

            // The file name comes from the output URL's path, and a null output is packaged as
            // empty text.
            var (downloadContent, size, contentType, format, fileName) = CreateSingleWebJobOutputTransfer(outputFileContent ?? string.Empty, outputUrl);

            return Task.FromResult(new WebJobOutputResult
            {
                Success = true,
                WebJobName = resourceName,
                FileName = fileName,
                Content = outputFileContent ?? string.Empty,
                DownloadContent = downloadContent,
                ContentType = contentType,
                Format = format,
                Size = size,
                Name = fileName
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error downloading output for triggered WebJob '{WebJobName}'", resourceName);
            return Task.FromResult(new WebJobOutputResult { Success = false, WebJobName = resourceName, ErrorMessage = ex.Message });
        }
    }

    /// <summary>
    /// Downloads the output of every run in a triggered job's history and bundles it into one
    /// transfer. Runs without an Output_Url are skipped, and a run whose download throws is logged
    /// and left out, so the result can succeed with fewer files than runs.
    /// </summary>
    public Task<WebJobOutputResult> DownloadAllOutputAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Downloading all output for triggered WebJob '{WebJobName}' in site '{SiteName}'",
            resourceName, siteName);

        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return Task.FromResult(new WebJobOutputResult { Success = false, WebJobName = resourceName ?? string.Empty, ErrorMessage = "WebJob name is required." });
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(new WebJobOutputResult { Success = false, WebJobName = resourceName, ErrorMessage = "Subscription ID is required." });
        }

        var subscription = FindSubscription(subscriptionId);
        if (subscription == null)
        {
            return Task.FromResult(new WebJobOutputResult { Success = false, WebJobName = resourceName, ErrorMessage = $"No subscription configured for '{subscriptionId}'" });
        }

        var webJobName = GetWebJobName(resourceName);

        try
        {
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscription.SubscriptionId, resourceGroupName);

            var history = manager.GetTriggeredWebJobHistory(siteName, webJobName);
            var files = new List<WebJobOutputFile>();

            foreach (var run in history ?? [])
            {
                if (!string.IsNullOrEmpty(run.Properties?.Output_Url))
                {
                    try
                    {
                        var outputContent = manager.GetTriggeredWebJobOutput(siteName, run.Properties.Output_Url);
                        // Each file is named by the run Id, then the run Name, then unknown. Its
                        // timestamp prefers the end time, then the start time.
                        files.Add(new WebJobOutputFile
                        {
                            FileName = run.Properties?.Id ?? run.Name ?? "unknown",
                            Content = outputContent ?? string.Empty,
                            Timestamp = ResolveWebJobRunTimestamp(run.Properties?.End_Time, run.Properties?.Start_Time)
                        });
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to download output for run '{RunName}'", run.Name);
                    }
                }
            }

            // Zero files still succeed and produce a compressed empty payload with a generated zip
            // name.
            var (downloadContent, size, contentType, format, fileName) = CreateWebJobOutputPackageTransfer(webJobName, files);

            return Task.FromResult(new WebJobOutputResult
            {
                Success = true,
                WebJobName = webJobName,
                FileName = fileName,
                Files = files,
                DownloadContent = downloadContent,
                ContentType = contentType,
                Format = format,
                Size = size,
                Name = fileName
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error downloading all output for triggered WebJob '{WebJobName}'", resourceName);
            return Task.FromResult(new WebJobOutputResult { Success = false, WebJobName = resourceName, ErrorMessage = ex.Message });
        }
    }

    /// <summary>
    /// Encodes the text as UTF-8, gzips it and Base64-encodes the result. Size is the compressed
    /// byte count, not the length of the Base64 string.
    /// </summary>
    private static (string DownloadContent, long Size, string ContentType, string Format, string FileName) CreateSingleWebJobOutputTransfer(
        string output,
        string outputUrl)
    {
        var compressedBytes = CompressBytes(Encoding.UTF8.GetBytes(output));
        return (Convert.ToBase64String(compressedBytes), compressedBytes.LongLength, "application/octet-stream", "RAW", GetSingleOutputFileName(outputUrl));
    }

    /// <summary>
    /// One file is sent as its raw UTF-8 text, and two or more are put in a zip archive with one
    /// .out entry each. The chosen payload is then gzipped in every case, including the empty one.
    /// Example: three runs give a zip of three entries, compressed once more.
    /// </summary>
    private static (string DownloadContent, long Size, string ContentType, string Format, string FileName) CreateWebJobOutputPackageTransfer(
        string webJobName,
        IReadOnlyCollection<WebJobOutputFile> files)
    {
        var packageContent = files.Count switch
        {
            0 => [],
            1 => Encoding.UTF8.GetBytes(files.First().Content),
            _ => CreateZipArchive(files)
        };

        var compressedBytes = CompressBytes(packageContent);
        return (Convert.ToBase64String(compressedBytes), compressedBytes.LongLength, "application/octet-stream", "ZIP", GetPackageFileName(webJobName, files));
    }

    /// <summary>
    /// The inner using disposes the GZipStream before ToArray, which writes the final block and the
    /// gzip trailer; reading the buffer earlier would give truncated data. ToArray still works
    /// after the gzip stream has closed the MemoryStream.
    /// </summary>
    private static byte[] CompressBytes(byte[] content)
    {
        using var outputStream = new MemoryStream();
        using (var gzipStream = new GZipStream(outputStream, CompressionMode.Compress))
        {
            gzipStream.Write(content, 0, content.Length);
        }

        return outputStream.ToArray();
    }

    /// <summary>
    /// leaveOpen keeps the MemoryStream usable after the archive is disposed. The archive must be
    /// disposed before ToArray so that its central directory is written. Entries use the fastest
    /// compression level, and the caller gzips the whole archive again.
    /// </summary>
    private static byte[] CreateZipArchive(IReadOnlyCollection<WebJobOutputFile> files)
    {
        using var outputStream = new MemoryStream();
        using (var archive = new ZipArchive(outputStream, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var file in files)
            {
                // Entry names are sanitized run identifiers plus .out. Each entry stream is closed
                // at the end of its loop pass, which Create mode requires before another entry is
                // opened.
                var entry = archive.CreateEntry(SanitizeFileName(file.FileName) + ".out", CompressionLevel.Fastest);
                using var entryStream = entry.Open();
                var contentBytes = Encoding.UTF8.GetBytes(file.Content);
                entryStream.Write(contentBytes, 0, contentBytes.Length);
            }
        }

        return outputStream.ToArray();
    }

    /// <summary>
    /// Uses the second-to-last path segment as the base name. Example: a path ending
    /// /nightly/run42/output_log.txt gives run42.txt, and a value with fewer than two segments
    /// gives output_log.txt. Text that is not an absolute URL is split as a plain path.
    /// </summary>
    private static string GetSingleOutputFileName(string outputUrl)
    {
        var pathToParse = Uri.TryCreate(outputUrl, UriKind.Absolute, out var uri) ? uri.AbsolutePath : outputUrl;
        var outputUrlParts = pathToParse.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var baseName = outputUrlParts.Length > 1 ? outputUrlParts[^2] : "output_log";

        return SanitizeFileName(baseName) + ".txt";
    }

    /// <summary>
    /// A single file is named after itself with .out, matching its zip entry name. Otherwise the
    /// job name plus a new GUID keeps repeated downloads from sharing a file name.
    /// </summary>
    private static string GetPackageFileName(string webJobName, IReadOnlyCollection<WebJobOutputFile> files)
    {
        return files.Count == 1
           ? SanitizeFileName(files.First().FileName) + ".out"
           : $"{SanitizeFileName(webJobName)}_{Guid.NewGuid()}.zip";
    }

    /// <summary>
    /// Null and DateTime.MinValue both count as missing. When both times are missing, the current
    /// UTC time is used. SpecifyKind only relabels the value as UTC and does not shift it.
    /// </summary>
    private static DateTimeOffset ResolveWebJobRunTimestamp(DateTime? endTime, DateTime? startTime)
    {
        var timestampUtc = endTime is null || endTime == DateTime.MinValue
           ? ((startTime is null || startTime == DateTime.MinValue) ? DateTime.UtcNow : startTime.Value)
           : endTime.Value;

        return new DateTimeOffset(DateTime.SpecifyKind(timestampUtc, DateTimeKind.Utc));
    }

    /// <summary>
    /// Blank names become unknown, and then each character invalid in file names on the current
    /// platform is replaced with an underscore; the invalid set differs between Windows and Linux.
    /// </summary>
    private static string SanitizeFileName(string value)
    {
        var sanitized = string.IsNullOrWhiteSpace(value) ? "unknown" : value;

        foreach (var invalidCharacter in Path.GetInvalidFileNameChars())
        {
            sanitized = sanitized.Replace(invalidCharacter, '_');
        }

        return sanitized;
    }

    /// <summary>
    /// Creates or updates the per-job threshold entry for a triggered WebJob in the subscription's
    /// settings, then persists the settings. An entry is matched by name, site and resource group,
    /// ignoring case. Only thresholds that are supplied and parse are written, so blank arguments
    /// keep the stored values.
    /// </summary>
    public async Task<WebJobActionResult> SaveSpecificAsync(
        string resourceName,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        string? warningTimeSpan = null,
        string? errorTimeSpan = null,
        string? warningDuration = null,
        string? errorDuration = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Saving specific WebJob settings for '{WebJobName}' in site '{SiteName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup}). Thresholds: warningTimeSpan='{WarningTimeSpan}', errorTimeSpan='{ErrorTimeSpan}', warningDuration='{WarningDuration}', errorDuration='{ErrorDuration}'",
            resourceName,
            siteName,
            subscriptionId,
            resourceGroupName,
            warningTimeSpan,
            errorTimeSpan,
            warningDuration,
            errorDuration);

        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return WebJobActionResult.Failed("WebJob name is required", "The resourceName parameter cannot be null or empty.");
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return WebJobActionResult.Failed("Subscription ID is required", "The subscriptionId parameter cannot be null or empty.");
        }

        // Read before the subscription entry is changed; this is the object handed to the save
        // service at the end.
        var settings = _settings.CurrentValue;

        var subscription = FindSubscription(subscriptionId);
        if (subscription == null)
        {
            return WebJobActionResult.Failed("Subscription not found", $"No subscription configured for '{subscriptionId}'");
        }

        // A subscription without a triggered-jobs section gets an empty one, so the entry can be
        // added.
        subscription.WebJobsTriggered ??= new WebJobsTriggeredSettings();

        var webJobName = GetWebJobName(resourceName);

        var existing = subscription.WebJobsTriggered.SpecificWebJobs.FirstOrDefault(s =>
            string.Equals(s.Name, webJobName, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(s.WebSite, siteName, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(s.ResourceGroupName, resourceGroupName, StringComparison.OrdinalIgnoreCase));

        // A new entry starts with only its identifying fields; the threshold assignments below
        // fill in the rest.
        var target = existing ?? new WebJobsTriggeredSpecificSettings
        {
            Name = webJobName,
            WebSite = siteName,
            ResourceGroupName = resourceGroupName
        };

        if (!string.IsNullOrWhiteSpace(warningTimeSpan))
        {
            target.WarningTimeSpan = warningTimeSpan;
        }

        if (!string.IsNullOrWhiteSpace(errorTimeSpan))
        {
            target.ErrorTimeSpan = errorTimeSpan;
        }

        // Durations accept whole seconds or TimeSpan text. Example: 90 and 00:01:30 both store 90,
        // while text that parses as neither leaves the stored value unchanged.
        if (TryParseDurationThresholdSeconds(warningDuration, out var parsedWarningDuration))
        {
            target.DurationWarning = parsedWarningDuration;
        }

        if (TryParseDurationThresholdSeconds(errorDuration, out var parsedErrorDuration))
        {
            target.DurationError = parsedErrorDuration;
        }

        // The list is re-sorted by name, ignoring case, only when an entry is added, and it is
        // replaced by a new sorted list.
        if (existing == null)
        {
            subscription.WebJobsTriggered.SpecificWebJobs.Add(target);
            subscription.WebJobsTriggered.SpecificWebJobs = subscription.WebJobsTriggered.SpecificWebJobs
               .OrderBy(specificWebJob => specificWebJob.Name, StringComparer.OrdinalIgnoreCase)
               .ToList();
        }

        // Without the optional persistence service, the call reports failure and nothing is
        // written.
        if (_saveProtectedSettingsService == null)
        {
            return WebJobActionResult.Failed($"Failed to save WebJob '{webJobName}' settings", "The settings persistence service is not available.");
        }

        // Exceptions from the save are not caught here and reach the caller.
        await _saveProtectedSettingsService.SaveAsync(settings).ConfigureAwait(false);
        _logger.LogInformation("SaveSpecific completed for WebJob '{WebJobName}'", webJobName);
        return WebJobActionResult.Succeeded($"WebJob '{webJobName}' settings saved");
    }

    /// <summary>
    /// Builds the history page model for a triggered WebJob. It reads the job's header fields from
    /// one lookup, then one page of runs sorted newest first and formatted for display, plus pager
    /// data. Unlike GetHistoryAsync, page and pageSize are used as given: Skip treats a negative
    /// count as zero, and a pageSize of 0 yields no rows and zero pages.
    /// </summary>
    public Task<dynamic> GetTriggeredHistoryViewModelAsync(
        string resourceName,
        string applicationName,
        int page = 1,
        int pageSize = 25,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting WebJob Triggered history view model for {ResourceName} in {ApplicationName} (page: {Page})", resourceName, applicationName, page);

        try
        {
            var webJobName = GetWebJobName(resourceName);

            var resolved = ResolveWebSiteApplication(applicationName, GetSiteNameFromQualifiedWebJobName(resourceName) ?? resourceName);
            var subscription = resolved.Subscription;
            var siteName = resolved.SiteName;

            var runCommand = string.Empty;
            var status = string.Empty;
            var state = string.Empty;
            var linkToAzurePortal = $"https://{siteName}.scm.azurewebsites.net/azurejobs/#/jobs/triggered/{webJobName}";
            var azurePortalUrl = string.Empty;
            var location = string.Empty;
            string? latestRunStartTimeUtc = null;
            string? latestRunStartTimeLocal = null;
            string? latestRunEndTimeUtc = null;
            string? latestRunEndTimeLocal = null;
            string? latestRunDuration = null;
            var formattedHistoryItems = new List<object>();
            var historyTotalCount = 0;

            if (subscription != null && !string.IsNullOrWhiteSpace(resolved.ResourceGroupName) && !string.IsNullOrWhiteSpace(siteName))
            {
                try
                {
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    var manager = new WebSitesManager(connection, subscription.SubscriptionId, resolved.ResourceGroupName);
                    var webJob = manager.GetTriggeredWebJob(siteName, webJobName);

                    if (webJob?.Properties != null)
                    {
                        runCommand = webJob.Properties.Run_Command ?? string.Empty;
                        status = webJob.Properties.Status ?? string.Empty;
                        // The state text from the status map is what the model passes as
                        // OperationIconCSS; an unknown status comes through as its raw text.
                        state = GetWebJobsStatusIcon(status).Text;
                        azurePortalUrl = _portalLinkService.GetWebJobPortalUrl(subscription.SubscriptionId, resolved.ResourceGroupName, siteName, webJobName) ?? string.Empty;
                        location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, webJob.Location ?? string.Empty);

                        if (webJob.Properties.Latest_Run != null)
                        {
                            var latestRun = webJob.Properties.Latest_Run;
                            latestRunStartTimeUtc = FormatUniversalDateTime(latestRun.Start_Time);
                            latestRunStartTimeLocal = FormatGeneralDateTime(latestRun.Start_Time);
                            latestRunEndTimeUtc = FormatUniversalDateTime(latestRun.End_Time);
                            latestRunEndTimeLocal = FormatGeneralDateTime(latestRun.End_Time);
                            latestRunDuration = FormatShortDuration(latestRun.Duration);
                        }
                    }

                    // History is fetched after the job itself, inside the same try, so a failure
                    // in the job lookup also leaves the history empty.
                    var history = manager.GetTriggeredWebJobHistory(siteName, webJobName);

                    if (history != null)
                    {
                        historyTotalCount = history.Count;
                        // Each row carries a UTC and an invariant-culture general start time, a
                        // short and a full duration, and a text and icon pair for the run status.
                        formattedHistoryItems = history
                           .OrderByDescending(r => r.Properties?.Start_Time)
                           .Skip((page - 1) * pageSize)
                           .Take(pageSize)
                           .Select(r => (object)new
                           {
                               // Row is the run's 1-based position in the list as the manager
                               // returned it, found with IndexOf on that list, not its position on
                               // the sorted page.
                               Row = history.IndexOf(r) + 1,
                               GuidId = r.Properties?.Id ?? r.Name ?? string.Empty,
                               Browse_Url = r.Properties?.Output_Url ?? string.Empty,
                               Start_Time = r.Properties != null ? FormatUniversalDateTime(r.Properties.Start_Time) : string.Empty,
                               Start_Time_Local = r.Properties != null ? FormatGeneralDateTime(r.Properties.Start_Time) : string.Empty,
                               Duration_Formatted_Dynatrace = r.Properties != null ? FormatShortDuration(r.Properties.Duration) : string.Empty,
                               Duration = r.Properties != null ? FormatFullDuration(r.Properties.Duration) : string.Empty,
                               Status = r.Properties?.Status ?? string.Empty,
                               RunStatus = GetWebJobHistoryRunStatus(r.Properties?.Status)
                           })
                           .ToList();
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to fetch triggered WebJob history for '{WebJobName}' from Azure", resourceName);
                }
            }

            // InputAction DESC matches the newest-first sort applied above.
            var viewModel = new
            {
                WebJobName = webJobName,
                CategoryName = "Web Job - Triggered",
                InputAction = "DESC",
                OperationIconCSS = state,
                RunCommand = runCommand,
                HostingPlanType = "triggered",
                Status = status,
                LinkToAzurePortal = linkToAzurePortal,
                AzurePortalUrl = azurePortalUrl,
                SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = resolved.ResourceGroupName,
                Location = location,
                LatestRunStartTimeUtc = latestRunStartTimeUtc,
                LatestRunStartTimeLocal = latestRunStartTimeLocal,
                LatestRunEndTimeUtc = latestRunEndTimeUtc,
                LatestRunEndTimeLocal = latestRunEndTimeLocal,
                LatestRunDuration = latestRunDuration,
                PaginationData = BuildPagination(historyTotalCount, page, pageSize, formattedHistoryItems.Count),
                Items = formattedHistoryItems
            };

            return Task.FromResult<dynamic>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting WebJob Triggered history view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Starts a whole web app through the manager's Start call. Only the subscription lookup guards
    /// the inputs, so blank resource group or site names are passed to the manager unchecked.
    /// </summary>
    public Task<WebJobActionResult> StartWebSiteAsync(string subscriptionId, string resourceGroupName, string siteName, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Starting Web Site '{SiteName}' (subscription: {SubscriptionId}, resourceGroup: {ResourceGroupName})",
            siteName, subscriptionId, resourceGroupName);

        var subscription = FindSubscription(subscriptionId);
        if (subscription == null)
        {
            return Task.FromResult(WebJobActionResult.Failed("Subscription not found", $"No subscription configured for '{subscriptionId}'"));
        }

        try
        {
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscription.SubscriptionId, resourceGroupName);

            var success = manager.Start(siteName);

            return success
               ? Task.FromResult(WebJobActionResult.Succeeded($"Web Site '{siteName}' started"))
               : Task.FromResult(WebJobActionResult.Failed($"Failed to start Web Site '{siteName}'", "The start operation returned false."));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error starting Web Site '{SiteName}'", siteName);
            return Task.FromResult(WebJobActionResult.Failed($"Error starting Web Site '{siteName}'", ex.Message));
        }
    }

    /// <summary>
    /// Counterpart of StartWebSiteAsync that calls Stop, with the same checks and error handling.
    /// </summary>
    public Task<WebJobActionResult> StopWebSiteAsync(string subscriptionId, string resourceGroupName, string siteName, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Stopping Web Site '{SiteName}' (subscription: {SubscriptionId}, resourceGroup: {ResourceGroupName})",
            siteName, subscriptionId, resourceGroupName);

        var subscription = FindSubscription(subscriptionId);
        if (subscription == null)
        {
            return Task.FromResult(WebJobActionResult.Failed("Subscription not found", $"No subscription configured for '{subscriptionId}'"));
        }

        try
        {
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscription.SubscriptionId, resourceGroupName);

            var success = manager.Stop(siteName);

            return success
               ? Task.FromResult(WebJobActionResult.Succeeded($"Web Site '{siteName}' stopped"))
               : Task.FromResult(WebJobActionResult.Failed($"Failed to stop Web Site '{siteName}'", "The stop operation returned false."));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error stopping Web Site '{SiteName}'", siteName);
            return Task.FromResult(WebJobActionResult.Failed($"Error stopping Web Site '{siteName}'", ex.Message));
        }
    }

    /// <summary>
    /// Thin wrapper over AgentHelper.GetSubscriptionById with the options monitor; every caller
    /// treats a null result as a subscription that is not configured.
    /// </summary>
    private Gallerel.Agent.Azure.Settings.SubscriptionSettings? FindSubscription(string subscriptionId)
    {
        return AgentHelper.GetSubscriptionById(subscriptionId, _settings);
    }

    private Settings.SubscriptionSettings? FindSubscriptionByDisplayName(string displayName)
    {
        return AgentHelper.GetSubscription(displayName, _settings);
    }

    /// <summary>
    /// Splits applicationName through AgentHelper.ParseApplicationName and takes the second part as
    /// the resource group and the third as the site. Example: three parts give both, while a single
    /// part gives an empty resource group and the fallback site, which makes the view-model
    /// builders skip the Azure lookup.
    /// </summary>
    private (Settings.SubscriptionSettings? Subscription, string ResourceGroupName, string SiteName) ResolveWebSiteApplication(string applicationName, string fallbackSiteName)
    {
        var (ids, subscription) = AgentHelper.ParseApplicationName(applicationName, _settings, true);
        var resourceGroupName = ids.Length >= 2 ? ids[1] : string.Empty;
        var siteName = ids.Length >= 3 ? ids[2] : fallbackSiteName;

        return (subscription, resourceGroupName, siteName);
    }

    /// <summary>
    /// Maps an instrumentation key to the Application Insights AppId. It lists the subscription's
    /// components, leaving out those matched by enabled exclude filters, and takes the first whose
    /// key matches, ignoring case. Any failure is logged and yields null, which the caller treats
    /// as no statistics.
    /// </summary>
    private string? GetApplicationInsightsAppId(SubscriptionSettings subscription, string subscriptionId, string instrumentationKey)
    {
        try
        {
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var appInsightsManager = new ApplicationInsightsManager(connection, subscriptionId);

            var excludeFilters = subscription.ApplicationInsightsConfiguration?.ExcludeFilters?
               .Where(f => f.Enabled)
               .Select(x => x.Filter)
               .ToList() ?? [];

            var components = appInsightsManager.GetComponents(excludeFilters);
            var componentKey = components?.FirstOrDefault(c => string.Equals(c.Properties?.InstrumentationKey, instrumentationKey, StringComparison.OrdinalIgnoreCase));
            return componentKey?.Properties?.AppId;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to resolve Application Insights AppId for instrumentation key '{InstrumentationKey}'", instrumentationKey);
            return null;
        }
    }

    /// <summary>
    /// Joins the first table of the metrics query with the discovered functions. A row needs at
    /// least nine columns in this order: name, total executions, average ms, last run, first run,
    /// max ms, min ms, failed executions and executions. Shorter rows and names with no discovered
    /// function are dropped. Extremes are flagged among measured rows only; then functions without
    /// statistics are appended with N/A run times, and the list is sorted by name.
    /// </summary>
    private static List<object> BuildFunctionStatisticsRows(
        PrimaryResult? functionStatistics,
        IReadOnlyCollection<Function> functions,
        string subscriptionId,
        string resourceGroupName,
        string siteName,
        int maxExecutionCountError,
        int maxExecutionCountWarning,
        int durationError,
        int durationWarning)
    {
        var rows = new List<FunctionStatisticsRow>();
        // Only the first table is read; a null result or an empty table list gives no measured
        // rows.
        var table = functionStatistics?.Tables?.FirstOrDefault();

        if (table?.Rows != null)
        {
            foreach (var row in table.Rows)
            {
                if (row.Count < 9)
                {
                    continue;
                }

                var functionName = row[0];
                var function = functions.FirstOrDefault(f => string.Equals(f.Properties?.Name, functionName, StringComparison.OrdinalIgnoreCase));
                if (function == null)
                {
                    continue;
                }

                // The trigger type is the type of the first binding with direction in. The cron
                // expression is the schedule of the first timerTrigger binding, and is empty when
                // there is none.
                rows.Add(new FunctionStatisticsRow(functionName, subscriptionId, resourceGroupName, siteName, maxExecutionCountError, maxExecutionCountWarning, durationError, durationWarning)
                {
                    TotalExecutionCount = ParseInt(row[1]),
                    AvgDuration = FormatDuration(row[2]),
                    LastRunDateTime = ParseDateTime(row[3]),
                    LastRun = FormatDateTime(row[3]),
                    FirstRunDateTime = ParseDateTime(row[4]),
                    FirstRun = FormatDateTime(row[4]),
                    MaxDurationMilliseconds = ParseDouble(row[5]),
                    MaxDuration = FormatDuration(row[5]),
                    MinDurationMilliseconds = ParseDouble(row[6]),
                    MinDuration = FormatDuration(row[6]),
                    FailedExecutionCount = ParseInt(row[7]),
                    ExecutionCount = ParseInt(row[8]),
                    TriggerType = function.Properties?.Config?.Bindings?.FirstOrDefault(b => string.Equals(b.Direction, "in", StringComparison.OrdinalIgnoreCase))?.Type ?? string.Empty,
                    CronExpression = function.Properties?.Config?.Bindings?.FirstOrDefault(b => string.Equals(b.Type, "timerTrigger", StringComparison.OrdinalIgnoreCase))?.Schedule ?? string.Empty
                });
            }
        }

        // Runs before the unmeasured functions are added, so those rows can never be flagged.
        MarkExtremes(rows);

        // A function counts as measured when some row has its Properties.Name, ignoring case. Its
        // appended row falls back to the function's Name when Properties.Name is null.
        foreach (var function in functions.Where(f => !rows.Any(r => string.Equals(r.Name, f.Properties?.Name, StringComparison.OrdinalIgnoreCase))))
        {
            var name = function.Properties?.Name ?? function.Name;

            rows.Add(new FunctionStatisticsRow(name, subscriptionId, resourceGroupName, siteName, maxExecutionCountError, maxExecutionCountWarning, durationError, durationWarning)
            {
                FirstRun = "N/A",
                LastRun = "N/A",
                TriggerType = function.Properties?.Config?.Bindings?.FirstOrDefault(b => string.Equals(b.Direction, "in", StringComparison.OrdinalIgnoreCase))?.Type ?? string.Empty,
                CronExpression = function.Properties?.Config?.Bindings?.FirstOrDefault(b => string.Equals(b.Type, "timerTrigger", StringComparison.OrdinalIgnoreCase))?.Schedule ?? string.Empty
            });
        }

        return rows
           .OrderBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
           .Select(r => (object)r)
           .ToList();
    }

    /// <summary>
    /// Flags one row per category. The ordering is stable, so among ties the first row in input
    /// order wins. Oldest first run skips rows whose first run could not be parsed, and fastest
    /// skips rows with a minimum of zero or less. The other categories consider every row.
    /// </summary>
    private static void MarkExtremes(List<FunctionStatisticsRow> rows)
    {
        if (rows.Count == 0)
        {
            return;
        }

        // When every failed count is 0, a row is still flagged, but its icon stays empty because
        // the icon also requires a count above zero.
        var highestFailedExecutionCount = rows.OrderByDescending(x => x.FailedExecutionCount).FirstOrDefault();
        if (highestFailedExecutionCount != null)
        {
            highestFailedExecutionCount.IsHighestFailedExecutionCount = true;
        }

        var oldestFirstRun = rows.Where(x => x.FirstRunDateTime != DateTime.MinValue).OrderBy(x => x.FirstRunDateTime).FirstOrDefault();
        if (oldestFirstRun != null)
        {
            oldestFirstRun.IsOldestFirstRun = true;
        }

        var newestLastRun = rows.OrderByDescending(x => x.LastRunDateTime).FirstOrDefault();
        if (newestLastRun != null)
        {
            newestLastRun.IsNewestLastRun = true;
        }

        var slowest = rows.OrderByDescending(x => x.MaxDurationMilliseconds).FirstOrDefault();
        if (slowest != null)
        {
            slowest.IsSlowest = true;
        }

        var fastest = rows.Where(x => x.MinDurationMilliseconds > 0).OrderBy(x => x.MinDurationMilliseconds).FirstOrDefault();
        if (fastest != null)
        {
            fastest.IsFastest = true;
        }

        var highestExecutionCount = rows.OrderByDescending(x => x.ExecutionCount).FirstOrDefault();
        if (highestExecutionCount != null)
        {
            highestExecutionCount.IsHighestExecutionCount = true;
        }
    }

    /// <summary>
    /// Display row for one function. Identity and thresholds are fixed in the constructor, metrics
    /// are set once through init, and MarkExtremes sets the flags afterwards. The remaining
    /// properties derive markup and CSS classes from these values.
    /// </summary>
    private sealed class FunctionStatisticsRow
    {
        public FunctionStatisticsRow(
            string name,
            string subscriptionId,
            string resourceGroupName,
            string siteName,
            int maxExecutionCountError,
            int maxExecutionCountWarning,
            int durationError,
            int durationWarning)
        {
            Name = name;
            // Portal blade path containing the function's resource ID, with each slash written as
            // %2F; LinkToAzurePortal prefixes it with the portal address.
            Id = $"/WebsitesExtension/FunctionMenuBlade/monitor/resourceId/%2Fsubscriptions%2F{subscriptionId}%2FresourceGroups%2F{resourceGroupName}%2Fproviders%2FMicrosoft.Web%2Fsites%2F{siteName}%2Ffunctions%2F{name}";
            MaxExecutionCountError = maxExecutionCountError;
            MaxExecutionCountWarning = maxExecutionCountWarning;
            DurationError = durationError;
            DurationWarning = durationWarning;
            LastRun = string.Empty;
            FirstRun = string.Empty;
            MaxDuration = string.Empty;
            MinDuration = string.Empty;
            AvgDuration = string.Empty;
            TriggerType = string.Empty;
            CronExpression = string.Empty;
        }

        public string Name { get; }

        public string Id { get; }

        public string LinkToAzurePortal => "https://portal.azure.com/#blade" + Id;

        public int MaxExecutionCountError { get; }

        public int MaxExecutionCountWarning { get; }

        public int DurationError { get; }

        public int DurationWarning { get; }

        public int TotalExecutionCount { get; init; }

        public int FailedExecutionCount { get; init; }

        public int ExecutionCount { get; init; }

        public string LastRun { get; init; }

        public DateTime LastRunDateTime { get; init; }

        public DateTime FirstRunDateTime { get; init; }

        public string FirstRun { get; init; }

        public string MaxDuration { get; init; }

        public double MaxDurationMilliseconds { get; init; }

        public string MinDuration { get; init; }

        public double MinDurationMilliseconds { get; init; }

        public string AvgDuration { get; init; }

        public string TriggerType { get; init; }

        public string CronExpression { get; init; }

        public bool IsOldestFirstRun { get; set; }

        public bool IsNewestLastRun { get; set; }

        public bool IsSlowest { get; set; }

        public bool IsFastest { get; set; }

        public bool IsHighestFailedExecutionCount { get; set; }

        public bool IsHighestExecutionCount { get; set; }

        public string OldestFirstRunIcon => !IsOldestFirstRun ? string.Empty : "<i class=\"far fa-fw fa-temperature-frigid text-info\"></i> ";

        public string NewestLastRunIcon => !IsNewestLastRun ? string.Empty : "<i class=\"far fa-fw fa-heat text-warning\"></i> ";

        public string SlowestIcon => !IsSlowest ? string.Empty : "<i class=\"far fa-fw fa-turtle text-info\"></i> ";

        public string FastestIcon => !IsFastest ? string.Empty : "<i class=\"far fa-fw fa-rabbit-fast text-warning\"></i> ";

        public string HighestFailedExecutionCountIcon => !IsHighestFailedExecutionCount || FailedExecutionCount <= 0 ? string.Empty : "<i class=\"far fa-fw fa-fire-alt fa-bug text-danger\"></i> ";

        public string HighestExecutionCountIcon => !IsHighestExecutionCount ? string.Empty : "<i class=\"far fa-fw fa-fire-alt fa-burn text-warning\"></i> ";

        /// <summary>
        /// The maximum duration is compared with the error threshold first, then with the warning
        /// threshold. Example: with DurationError 5000 and DurationWarning 2000, a maximum of 3000
        /// gives bg-warning and 6000 gives bg-danger.
        /// </summary>
        public string RowColor => MaxDurationMilliseconds switch
        {
            _ when MaxDurationMilliseconds > DurationError => "bg-danger",
            _ when MaxDurationMilliseconds > DurationWarning => "bg-warning",
            _ => string.Empty
        };

        /// <summary>
        /// Uses the same comparison order as RowColor and Icon, so the message, the color and the
        /// icon always describe the same level.
        /// </summary>
        public string LogText => MaxDurationMilliseconds switch
        {
            _ when MaxDurationMilliseconds > DurationError => $"Error threshold '{DurationError}' has been breached",
            _ when MaxDurationMilliseconds > DurationWarning => $"Warning threshold '{DurationWarning}' has been breached",
            _ => string.Empty
        };

        public string Icon => MaxDurationMilliseconds switch
        {
            _ when MaxDurationMilliseconds > DurationError => "far fa-fw fa-times-circle text-danger",
            _ when MaxDurationMilliseconds > DurationWarning => "far fa-fw fa-exclamation-triangle text-warning",
            _ => "far fa-fw fa-circle-check text-success"
        };

        /// <summary>
        /// Matched case-sensitively against the binding type; unlisted types get no title.
        /// </summary>
        public string TriggerTitle => TriggerType switch
        {
            "timerTrigger" => $"This function is time triggered using the following cron expression: {CronExpression}",
            "serviceBusTrigger" => "This function is triggered by a Service Bus queue or topic",
            "httpTrigger" => "This function is triggered by a HTTP endpoint",
            "queueTrigger" => "This function is triggered by a Storage Queue",
            "blobTrigger" => "This function is triggered by a Storage Blob",
            "cosmosDBTrigger" => "This function is triggered by Cosmos DB",
            "eventHubTrigger" => "This function is triggered by Event Hubs",
            _ => string.Empty
        };

        /// <summary>
        /// Also maps serviceBusTopicTrigger to the Service Bus icon; any other unlisted type gets
        /// no icon.
        /// </summary>
        public string TriggerTypeIcon => TriggerType switch
        {
            "timerTrigger" => "<i class=\"far fa-fw fa-lock\"></i>",
            "serviceBusTrigger" or "serviceBusTopicTrigger" => "<i class=\"far fa-fw fa-bars\"></i>",
            "httpTrigger" => "<i class=\"far fa-fw fa-globe\"></i>",
            "queueTrigger" => "<i class=\"far fa-fw fa-list\"></i>",
            "blobTrigger" => "<i class=\"far fa-fw fa-boxes\"></i>",
            "cosmosDBTrigger" => "<i class=\"far fa-fw fa-database\"></i>",
            "eventHubTrigger" => "<i class=\"far fa-fw fa-gear\"></i>",
            _ => string.Empty
        };
    }

    /// <summary>
    /// A plain integer is taken as minutes unchanged. Otherwise the text is matched ignoring case
    /// against P-style codes and word aliases. Example: p1h and HOUR both give 60, 45 gives 45, and
    /// null or any unknown text gives 40320, four weeks.
    /// </summary>
    private static int ParseLookBackIntervalToMinutes(string lookBackInterval)
    {
        if (int.TryParse(lookBackInterval, out var minutes))
        {
            return minutes;
        }

        return lookBackInterval?.ToUpperInvariant() switch
        {
            "QUARTER" or "P15M" => 15,
            "HOUR" or "P1H" => 60,
            "P6H" or "SIXHOURS" => 360,
            "P1D" or "DAY" => 1440,
            "WEEK" or "P7D" => 10080,
            "P5M" => 5,
            "P30M" => 30,
            "P12H" => 720,
            "P28D" => 40320,
            _ => 40320
        };
    }

    /// <summary>
    /// Unparseable values, including null, become 0, so missing counts read as no executions.
    /// </summary>
    private static int ParseInt(string value)
    {
        return int.TryParse(value, out var result) ? result : 0;
    }

    /// <summary>
    /// Returns the last slash-separated segment, trimmed. Example: mysite / nightly gives nightly,
    /// and nightly stays nightly. Input made only of slashes and spaces is returned unchanged, and
    /// blank input gives an empty string.
    /// </summary>
    private static string GetWebJobName(string resourceName)
    {
        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return string.Empty;
        }

        var parts = resourceName.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length == 0)
        {
            return resourceName;
        }

        return parts[^1];
    }

    /// <summary>
    /// Returns the first segment when there are at least two, so mysite/nightly gives mysite. A
    /// bare name or blank input gives null, which lets callers fall back to another site name.
    /// </summary>
    private static string? GetSiteNameFromQualifiedWebJobName(string resourceName)
    {
        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return null;
        }

        var parts = resourceName.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return parts.Length > 1 ? parts[0] : null;
    }

    /// <summary>
    /// The out value is meaningful only when this returns true: it is -1 for blank input and 0
    /// after a failed parse. TimeSpan text is converted to whole seconds with Convert.ToInt32,
    /// which rounds half to even and throws for spans beyond the int range.
    /// </summary>
    private static bool TryParseDurationThresholdSeconds(string? value, out int seconds)
    {
        seconds = -1;

        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        if (int.TryParse(value, out seconds))
        {
            return true;
        }

        if (TimeSpan.TryParse(value, out var timeSpan))
        {
            seconds = Convert.ToInt32(timeSpan.TotalSeconds);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the invariant culture with NumberStyles.Any, so a dot is always the decimal separator;
    /// failures give 0.
    /// </summary>
    private static double ParseDouble(string value)
    {
        return double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var result)
            ? result
            : 0;
    }

    /// <summary>
    /// Uses the current culture. An unparseable value becomes DateTime.MinValue, which
    /// FormatDateTime shows as N/A and MarkExtremes leaves out of the oldest first run.
    /// </summary>
    private static DateTime ParseDateTime(string value)
    {
        return DateTime.TryParse(value, out var result) ? result : DateTime.MinValue;
    }

    private static string FormatDateTime(string value)
    {
        var dateTime = ParseDateTime(value);
        return dateTime == DateTime.MinValue ? "N/A" : dateTime.ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <summary>
    /// The input is in milliseconds. Example: 3723500 gives 1h 2m 3s, 61500 gives 1m 1s, 1500 gives
    /// 1s 500ms and 250 gives 250ms; units smaller than those shown are dropped.
    /// </summary>
    private static string FormatDuration(string value)
    {
        var duration = ParseDouble(value);
        var timeSpan = TimeSpan.FromMilliseconds(duration);

        if (timeSpan.TotalHours >= 1)
            return $"{(int)timeSpan.TotalHours}h {timeSpan.Minutes}m {timeSpan.Seconds}s";

        if (timeSpan.TotalMinutes >= 1)
            return $"{timeSpan.Minutes}m {timeSpan.Seconds}s";

        if (timeSpan.TotalSeconds >= 1)
            return $"{timeSpan.Seconds}s {timeSpan.Milliseconds}ms";

        return $"{timeSpan.Milliseconds}ms";
    }

    /// <summary>
    /// The u pattern appends Z but does not convert, so the value is shown as stored, whatever its
    /// Kind.
    /// </summary>
    private static string FormatUniversalDateTime(DateTime value)
    {
        return value.ToString("u", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// General short pattern of the invariant culture, month, day and year with 24-hour time, with
    /// no time-zone conversion.
    /// </summary>
    private static string FormatGeneralDateTime(DateTime value)
    {
        return value.ToString("g", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Passes the duration through the shared TimeSpans Floor and ToReadableString helpers with a
    /// precision argument of 1 and the short display format. FormatFullDuration below uses 2 and
    /// the full format, without flooring.
    /// </summary>
    private static string FormatShortDuration(TimeSpan duration)
    {
        return Gallerel.Libraries.Common.Generic.TimeSpans.ToReadableString(
            Gallerel.Libraries.Common.Generic.TimeSpans.Floor(duration, 1), 1, Gallerel.Libraries.Common.Generic.TimeSpans.DisplayFormat.Short);
    }

    private static string FormatFullDuration(TimeSpan duration)
    {
        return Gallerel.Libraries.Common.Generic.TimeSpans.ToReadableString(
            duration, 2, Gallerel.Libraries.Common.Generic.TimeSpans.DisplayFormat.Full);
    }

    /// <summary>
    /// Total pages round up. Example: 53 items at 25 per page give 3 pages. ShowingItems is the
    /// number of rows on the current page, not a range.
    /// </summary>
    private static object BuildPagination(int totalItems, int page, int pageSize, int showingItems)
    {
        var totalPages = pageSize > 0 ? (int)Math.Ceiling(totalItems / (double)pageSize) : 0;

        return new
        {
            TotalItems = totalItems,
            ShowingItems = showingItems,
            Page = page,
            TotalPages = totalPages,
            Pages = BuildPaginationPages(page, totalPages)
        };
    }

    /// <summary>
    /// Lays out the pager: a previous link, page 1, up to ten pages on each side of the current one
    /// with .. markers for gaps, the last page and a next link. Index -1 marks an entry that is not
    /// a page. Example: page 15 of 40 gives « 1 .. 5 to 25 .. 40 », and page 1 of 3 gives « 1 2 3
    /// ».
    /// </summary>
    private static List<object> BuildPaginationPages(int currentPage, int totalPages)
    {
        var pages = new List<object>
        {
            new { Index = currentPage - 1, Text = "«", CssClass = currentPage <= 1 ? "disabled" : string.Empty },
            new { Index = 1, Text = "1", CssClass = currentPage == 1 ? "active" : string.Empty }
        };

        var pagerWidth = 10;
        var pagerStart = currentPage - pagerWidth;
        var pagerEnd = currentPage + pagerWidth;

        if (pagerStart > 2)
        {
            pages.Add(new { Index = -1, Text = "..", CssClass = "disabled" });
        }

        // The window never starts below 2, because page 1 is always added first.
        var adjustedStart = pagerStart <= 0 ? 2 : pagerStart == 1 ? 2 : pagerStart;
        for (var i = adjustedStart; i <= currentPage; i++)
        {
            // The last page is skipped here because it is always appended separately after the
            // window.
            if (i > 1 && i != totalPages)
            {
                pages.Add(new { Index = i, Text = i.ToString(System.Globalization.CultureInfo.InvariantCulture), CssClass = i == currentPage ? "active" : string.Empty });
            }
        }

        if (currentPage != totalPages)
        {
            // The window stops before the last page for the same reason. With no pages at all,
            // endPage is -1 and this loop adds nothing.
            var endPage = pagerEnd >= totalPages ? totalPages - 1 : pagerEnd;
            for (var i = currentPage + 1; i <= endPage; i++)
            {
                pages.Add(new { Index = i, Text = i.ToString(System.Globalization.CultureInfo.InvariantCulture), CssClass = i == currentPage ? "active" : string.Empty });
            }
        }

        if (pagerEnd < totalPages - 1)
        {
            pages.Add(new { Index = -1, Text = "..", CssClass = "disabled" });
        }

        if (totalPages > 1)
        {
            pages.Add(new { Index = totalPages, Text = totalPages.ToString(System.Globalization.CultureInfo.InvariantCulture), CssClass = currentPage == totalPages ? "active" : string.Empty });
        }

        // Next is disabled on or past the last page and when there are no pages. Previous, added
        // first, is disabled on page 1 or below.
        pages.Add(new { Index = currentPage + 1, Text = "»", CssClass = currentPage >= totalPages || totalPages == 0 ? "disabled" : string.Empty });

        return pages;
    }

    /// <summary>
    /// Maps an exact, case-sensitive WebJob status to display text, icon markup and an alert class.
    /// PendingRestart gains a space in its text, and any other status keeps its raw text with a
    /// warning icon and the text-danger class.
    /// </summary>
    private static WebJobRunStatus GetWebJobsStatusIcon(string status)
    {
        return status switch
        {
            "Initializing" => new WebJobRunStatus("Initializing", "<i class=\"far fa-rotate fa-fw text-warning\"></i>", "alert-primary"),
            "Starting" => new WebJobRunStatus("Starting", "<i class=\"far fa-running f-fw text-information\"></i>", "alert-primary"),
            "Running" => new WebJobRunStatus("Running", "<i class=\"far fa-play-circle fa-fw text-success\"></i>", "alert-primary"),
            "PendingRestart" => new WebJobRunStatus("Pending Restart", "<i class=\"far fa-redo-alt fa-fw text-warning\"></i>", "alert-primary"),
            "Stopped" => new WebJobRunStatus("Stopped", "<i class=\"far fa-stop-circle fa-fw text-danger\"></i>", "alert-primary"),
            "Aborted" => new WebJobRunStatus("Aborted", "<i class=\"far fa-exclamation-circle fa-fw text-danger\"></i>", "alert-primary"),
            _ => new WebJobRunStatus(status ?? string.Empty, "<i class=\"far fa-bug fa-fw text-warning\"></i>", "text-danger")
        };
    }

    /// <summary>
    /// Any status other than Failed, Success or Cancelled, including null, is shown as In Progress.
    /// </summary>
    private static object GetWebJobHistoryRunStatus(string? status)
    {
        return status switch
        {
            "Failed" => new { Text = "Failed", Icon = "fa-times-circle text-danger" },
            "Success" => new { Text = "Success", Icon = "fa-circle-check text-success" },
            "Cancelled" => new { Text = "Cancelled", Icon = "fa-ban" },
            _ => new { Text = "In Progress", Icon = "fa-hourglass-half" }
        };
    }

    private static string MapRunStatusIcon(string? status)
    {
        return status switch
        {
            "Success" => "fa-check-circle text-success",
            "Failed" or "Error" => "fa-times-circle text-danger",
            _ => "fa-circle text-muted"
        };
    }

    /// <summary>
    /// Text, icon markup and alert class for one status. The record is positional, so the argument
    /// order in GetWebJobsStatusIcon must match this declaration.
    /// </summary>
    private sealed record WebJobRunStatus(string Text, string Icon, string AlertColor);
}

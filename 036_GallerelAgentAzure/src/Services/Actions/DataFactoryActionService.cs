/*
 * Supplies the Azure Data Factory actions and page data for the agent. Pipeline action requests
 * are validated and answered, reruns go through a DataFactoryManager built on a
 * subscription-scoped connection, and per-pipeline monitoring settings are edited on the
 * subscription before the current options snapshot is saved. The details, edit and history
 * view-model methods split an application name into subscription, resource group and factory
 * parts, then fetch factory, pipeline and run data from Azure inside separate try blocks, so a
 * failed call leaves default values instead of ending the request. Each method then resolves the
 * effective thresholds and returns an anonymous object that the Razor components bind to.
 * Thresholds come from the pipeline-specific entry unless it uses global thresholds, and from the
 * factory level otherwise. Private helpers turn statuses into Font Awesome classes, format
 * durations, and build the option and pagination lists.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Flurl;

using Newtonsoft.Json.Linq;

using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.DataFactory;
using Gallerel.Agent.Azure.Settings.Enums;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.DataFactory;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.Filters;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PipelineRuns.OrderBy;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PropertiesClasses;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service for executing Azure Data Factory Pipeline actions.
/// </summary>
public class DataFactoryActionService : IDataFactoryActionService
{
    /// <summary>
    /// Logger for every method; the view-model methods write Azure call failures here as warnings
    /// and then carry on with defaults.
    /// </summary>
    private readonly ILogger<DataFactoryActionService> _logger;
    /// <summary>
    /// Creates the subscription-scoped Azure connection that each DataFactoryManager instance in
    /// this class is built on.
    /// </summary>
    private readonly IAzureApiConnectionFactory _connectionFactory;
    /// <summary>
    /// Options monitor for the agent settings; CurrentValue is read at call time, so every method
    /// sees the latest reloaded snapshot and that snapshot is what gets saved.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    /// <summary>
    /// Resolves the subscription display name shown in page headers from the configured display
    /// name and subscription id.
    /// </summary>
    private readonly ISubscriptionDisplayNameCache _subscriptionDisplayNameCache;
    /// <summary>
    /// Builds the portal links for the factory and pipeline headers; a null result is replaced with
    /// an empty string at each call site.
    /// </summary>
    private readonly IAzurePortalLinkService _portalLinkService;
    /// <summary>
    /// Persists the whole settings model after IgnoreFailedRunsAsync or SaveSpecificPipelineAsync
    /// has changed it in memory.
    /// </summary>
    private readonly ISaveProtectedSettingsService _saveProtectedSettingsService;

    /// <summary>
    /// Only stores the injected services; no Azure call or settings read happens until a method is
    /// invoked.
    /// </summary>
    public DataFactoryActionService(
        ILogger<DataFactoryActionService> logger,
        IAzureApiConnectionFactory connectionFactory,
        IOptionsMonitor<AgentSettingsModel> settings,
        ISubscriptionDisplayNameCache subscriptionDisplayNameCache,
        IAzurePortalLinkService portalLinkService,
        ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        _logger = logger;
        _connectionFactory = connectionFactory;
        _settings = settings;
        _subscriptionDisplayNameCache = subscriptionDisplayNameCache;
        _portalLinkService = portalLinkService;
        _saveProtectedSettingsService = saveProtectedSettingsService;
    }

    #region Pipeline Actions (IActionService)

    /// <summary>
    /// Run a Data Factory Pipeline.
    /// </summary>
    /// <param name="pipelineName">The name of the pipeline to run.</param>
    /// <param name="dataFactoryName">The name of the Data Factory containing the pipeline.</param>
    /// <param name="subscriptionId">The Azure subscription ID.</param>
    /// <param name="resourceGroupName">The resource group containing the Data Factory.</param>
    /// <param name="parameters">Optional: Pipeline parameters as JSON string.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result of the action.</returns>
    public Task<DataFactoryActionResult> RunPipelineAsync(string pipelineName, string dataFactoryName, string subscriptionId, string resourceGroupName, string? parameters = null, CancellationToken cancellationToken = default)
    {
        // The request is logged before any check, so calls that are rejected further down still
        // leave a trace with the raw arguments.
        _logger.LogInformation("Running Pipeline '{PipelineName}' in Data Factory '{DataFactoryName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            pipelineName, dataFactoryName, subscriptionId, resourceGroupName);

        // Validate inputs
        if (string.IsNullOrWhiteSpace(pipelineName))
        {
            // The checks run in a fixed order and return at the first gap, so only the first
            // missing argument is reported. Null names are turned into empty strings so the result
            // never holds null.
            return Task.FromResult(DataFactoryActionResult.Failed(pipelineName ?? string.Empty, dataFactoryName ?? string.Empty, "Pipeline name is required", "The pipelineName parameter cannot be null or empty."));
        }

        // The pipeline name is known to be present from here on, so it is passed as it is; the
        // factory name can still be null and is coalesced.
        if (string.IsNullOrWhiteSpace(dataFactoryName))
        {
            return Task.FromResult(DataFactoryActionResult.Failed(pipelineName, dataFactoryName ?? string.Empty, "Data Factory name is required", "The dataFactoryName parameter cannot be null or empty."));
        }

        // Both names are non-blank from this point, so neither needs coalescing in this result or
        // the next one.
        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(DataFactoryActionResult.Failed(pipelineName, dataFactoryName, "Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));
        }

        // A resource group is required as well, since the factory is addressed by subscription,
        // resource group and name together.
        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(DataFactoryActionResult.Failed(pipelineName, dataFactoryName, "Resource group name is required", "The resourceGroupName parameter cannot be null or empty."));
        }

        _logger.LogWarning("Pipeline run operation not yet implemented - awaiting Gallerel.Libraries.Azure integration");
        return Task.FromResult(DataFactoryActionResult.Failed(pipelineName, dataFactoryName, $"Pipeline '{pipelineName}' run operation is not yet implemented", "This feature requires Gallerel.Libraries.Azure integration. See prd.md section 7."));
    }

    /// <summary>
    /// Stop a Data Factory Pipeline using a run identifier (GUID as string).
    /// </summary>
    /// <param name="pipelineName">The name of the pipeline to stop.</param>
    /// <param name="runId">The run identifier (GUID).</param>
    /// <param name="dataFactoryName">The name of the Data Factory containing the pipeline.</param>
    /// <param name="subscriptionId">The Azure subscription ID.</param>
    /// <param name="resourceGroupName">The resource group containing the Data Factory.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result of the action.</returns>
    public Task<DataFactoryActionResult> StopPipelineAsync(string pipelineName, string runId, string dataFactoryName, string subscriptionId, string resourceGroupName, CancellationToken cancellationToken = default)
    {
        // Unlike the run request, this log entry leaves out the subscription and resource group;
        // only the pipeline, run id and factory are recorded.
        _logger.LogInformation("Stopping Pipeline '{PipelineName}' run '{RunId}' in Data Factory '{DataFactoryName}'",
            pipelineName, runId, dataFactoryName);

        // Validate inputs
        if (string.IsNullOrWhiteSpace(pipelineName))
        {
            // Same order of checks as the run action, with the run id checked second, before the
            // factory name.
            return Task.FromResult(DataFactoryActionResult.Failed(pipelineName ?? string.Empty, dataFactoryName ?? string.Empty, "Pipeline name is required", "The pipelineName parameter cannot be null or empty."));
        }

        // A blank or whitespace-only run id is rejected; the value is not parsed, so any non-blank
        // text passes this check.
        if (string.IsNullOrWhiteSpace(runId))
        {
            return Task.FromResult(DataFactoryActionResult.Failed(pipelineName, dataFactoryName ?? string.Empty, "Run ID is required", "The runId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(dataFactoryName))
        {
            // The factory name may still be null here, so it is coalesced to an empty string for
            // the result.
            return Task.FromResult(DataFactoryActionResult.Failed(pipelineName, dataFactoryName ?? string.Empty, "Data Factory name is required", "The dataFactoryName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(DataFactoryActionResult.Failed(pipelineName, dataFactoryName, "Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(DataFactoryActionResult.Failed(pipelineName, dataFactoryName, "Resource group name is required", "The resourceGroupName parameter cannot be null or empty."));
        }

        _logger.LogWarning("Pipeline stop operation not yet implemented - awaiting Gallerel.Libraries.Azure integration");
        return Task.FromResult(DataFactoryActionResult.Failed(pipelineName, dataFactoryName, $"Pipeline '{pipelineName}' stop operation is not yet implemented", "This feature requires Gallerel.Libraries.Azure integration. See prd.md section 7."));
    }

    /// <summary>
    /// Get the execution history of a Data Factory Pipeline with pagination.
    /// </summary>
    /// <param name="pipelineName">The name of the pipeline.</param>
    /// <param name="dataFactoryName">The name of the Data Factory containing the pipeline.</param>
    /// <param name="subscriptionId">The Azure subscription ID.</param>
    /// <param name="resourceGroupName">The resource group containing the Data Factory.</param>
    /// <param name="page">The page number (1-based).</param>
    /// <param name="pageSize">The number of records per page.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The pipeline execution history.</returns>
    public Task<DataFactoryHistoryResult> GetHistoryAsync(string pipelineName, string dataFactoryName, string subscriptionId, string resourceGroupName, int page = 1, int pageSize = 25, CancellationToken cancellationToken = default)
    {
        // The log shows the page values as requested, before they are corrected below.
        _logger.LogDebug("Getting history for Pipeline '{PipelineName}' in Data Factory '{DataFactoryName}' (page: {Page}, pageSize: {PageSize})",
            pipelineName, dataFactoryName, page, pageSize);

        // Validate pagination parameters
        if (page <= 0)
        {
            // Page numbers are 1-based; zero or a negative value such as -3 becomes page 1.
            page = 1;
        }

        if (pageSize <= 0)
        {
            // A zero or negative page size falls back to the default of 25 records.
            pageSize = 25;
        }

        // Validate inputs
        if (string.IsNullOrWhiteSpace(pipelineName))
        {
            // Paging is corrected before the name checks, so even a rejected request reports the
            // adjusted values, for example page -3 is returned as page 1.
            return Task.FromResult(DataFactoryHistoryResult.Failed(pipelineName ?? string.Empty, dataFactoryName ?? string.Empty, "Pipeline name is required. The pipelineName parameter cannot be null or empty.", page, pageSize));
        }

        if (string.IsNullOrWhiteSpace(dataFactoryName))
        {
            return Task.FromResult(DataFactoryHistoryResult.Failed(pipelineName, dataFactoryName ?? string.Empty, "Data Factory name is required. The dataFactoryName parameter cannot be null or empty.", page, pageSize));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(DataFactoryHistoryResult.Failed(pipelineName, dataFactoryName, "Subscription ID is required. The subscriptionId parameter cannot be null or empty.", page, pageSize));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(DataFactoryHistoryResult.Failed(pipelineName, dataFactoryName, "Resource group name is required. The resourceGroupName parameter cannot be null or empty.", page, pageSize));
        }

        _logger.LogWarning("Pipeline history operation not yet implemented - awaiting Gallerel.Libraries.Azure integration");
        return Task.FromResult(DataFactoryHistoryResult.Failed(pipelineName, dataFactoryName, "This feature requires Gallerel.Libraries.Azure integration. See prd.md section 7.", page, pageSize));
    }

    /// <summary>
    /// Rerun a failed Data Factory Pipeline run.
    /// </summary>
    /// <param name="pipelineName">The name of the pipeline to rerun.</param>
    /// <param name="runId">The ID of the failed run to rerun (optional).</param>
    /// <param name="dataFactoryName">The name of the Data Factory containing the pipeline.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result of the action.</returns>
    public Task<DataFactoryActionResult> RerunPipelineAsync(string pipelineName, string runId, string dataFactoryName, SubscriptionSettings subscription, string resourceGroupName, bool isRecoveryMode = false, bool startFromFailure = false, CancellationToken cancellationToken = default)
    {
        // Logs both rerun flags together with the source run id, so it is clear which rerun mode
        // was asked for.
        _logger.LogInformation("Rerunning pipeline '{PipelineName}' (runId: {RunId}, isRecoveryMode: {IsRecoveryMode}, startFromFailure: {StartFromFailure}) in Data Factory '{DataFactoryName}'",
            pipelineName, runId, isRecoveryMode, startFromFailure, dataFactoryName);

        // Failures from the connection factory, the manager or the Azure call are all caught below
        // and returned as failed results instead of being thrown.
        try
        {
            // The connection is scoped to the given subscription settings, so credentials and
            // tenant follow that subscription.
            var connection = _connectionFactory.CreateForSubscription(subscription);
            // A new manager is built on every call; no manager instance is cached or shared
            // between requests.
            var dataFactoryManager = new DataFactoryManager(connection, subscription.SubscriptionId);

            // Trigger the pipeline run (rerun creates a new independent run)
            // Pass runId as referencePipelineRunId so StartFrom/Recovery modes can reference the failed run
            var effectiveRunId = string.IsNullOrWhiteSpace(runId) ? null : runId;
            // The rerun is a new pipeline run. A blank runId is sent as null, so a request without
            // a source run still starts a plain run rather than passing an empty reference id.
            var result = dataFactoryManager.CreateRun(
                resourceGroupName,
                dataFactoryName,
                pipelineName,
                isRecovery: isRecoveryMode,
                startFromFailure: startFromFailure,
                referencePipelineRunId: effectiveRunId);

            // result?.RunId keeps the log line working when CreateRun returns null; the new run id
            // is then logged as empty.
            _logger.LogInformation("Successfully triggered rerun for pipeline '{PipelineName}'. New RunId: {RunId}",
                pipelineName, result?.RunId);

            // The result counts as success whenever CreateRun returned without throwing, even when
            // no run id came back. The work is synchronous, so the result is wrapped with
            // Task.FromResult.
            return Task.FromResult(DataFactoryActionResult.Succeeded(pipelineName, dataFactoryName, $"Pipeline '{pipelineName}' rerun triggered successfully", result?.RunId));
        }
        catch (Exception ex)
        {
            // Any exception, including one from an unreachable Azure endpoint, is logged with its
            // stack and turned into a failed result carrying only ex.Message.
            _logger.LogError(ex, "Failed to rerun pipeline '{PipelineName}' in Data Factory '{DataFactoryName}'", pipelineName, dataFactoryName);
            return Task.FromResult(DataFactoryActionResult.Failed(pipelineName, dataFactoryName, $"Failed to rerun pipeline '{pipelineName}'", ex.Message));
        }
    }

    /// <summary>
    /// Ignore failed pipeline runs by pushing the ClearDateTimeUTC forward.
    /// </summary>
    /// <param name="pipelineName">The name of the pipeline.</param>
    /// <param name="dataFactoryName">The name of the Data Factory containing the pipeline.</param>
    /// <param name="clearDateTime">Optional date to clear before. If not provided, uses current UTC time.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result of the action.</returns>
    public async Task<DataFactoryActionResult> IgnoreFailedRunsAsync(string pipelineName, string dataFactoryName, SubscriptionSettings subscription, string resourceGroupName, DateTime? clearDateTime = null, CancellationToken cancellationToken = default)
    {
        // Logs the target before the settings are touched, so a later save failure can be matched
        // to this request.
        _logger.LogInformation("Ignoring failed runs for pipeline '{PipelineName}' in Data Factory '{DataFactoryName}'",
            pipelineName, dataFactoryName);

        // Setting lookups, creation of missing entries and the save all sit inside this try, so a
        // save failure comes back as a failed result.
        try
        {
            // The snapshot is read up front because it is the object handed to SaveAsync. The
            // subscription argument is changed in place, so the edit reaches storage only when
            // that subscription instance belongs to this snapshot.
            var settings = _settings.CurrentValue;

            // Find or create the Data Factory config on this subscription
            var dfConfig = subscription.DataFactories;
            // A subscription with no Data Factory block gets an empty one, so the failed-runs
            // cutoff can be stored even for a subscription that was never configured for
            // factories.
            if (dfConfig is null)
            {
                dfConfig = new DataFactoryConfiguration();
                subscription.DataFactories = dfConfig;
            }

            // Find or create the specific pipeline config
            var specificPipeline = dfConfig.SpecificPipelines
                .FirstOrDefault(sp =>
                    string.Equals(sp.Name, pipelineName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sp.DataFactoryName, dataFactoryName, StringComparison.OrdinalIgnoreCase));

            // Entries are matched on pipeline and factory name together, ignoring case, so the
            // same pipeline name in two factories keeps two separate entries.
            if (specificPipeline is null)
            {
                // A new entry keeps the given resource group. An existing entry keeps its old
                // resource group, which is not updated here.
                specificPipeline = new SpecificDataFactoryConfiguration
                {
                    Name = pipelineName,
                    DataFactoryName = dataFactoryName,
                    ResourceGroupName = resourceGroupName,
                };
                // The new entry is added to the live list, so the save below includes it.
                dfConfig.SpecificPipelines.Add(specificPipeline);
            }

            // Runs that failed before this instant are to be ignored. With no date given, the
            // current UTC time is used. A Local date is converted to UTC, and ToUniversalTime also
            // treats an Unspecified date as local, so an Unspecified 10:00 on a UTC+2 host is
            // stored as 08:00.
            specificPipeline.ClearDateTimeUTC = (clearDateTime ?? DateTime.UtcNow).ToUniversalTime();

            // Only the settings snapshot is saved. The cancellation token is not passed to
            // SaveAsync, so a save that has started runs to completion.
            await _saveProtectedSettingsService.SaveAsync(settings);

            // Logs the stored UTC value rather than the argument, so the line shows the value
            // after any local-to-UTC shift.
            _logger.LogInformation("Clear datetime set to {ClearDateTime} for pipeline '{PipelineName}' in Data Factory '{DataFactoryName}'",
                specificPipeline.ClearDateTimeUTC, pipelineName, dataFactoryName);

            // The success message names the pipeline only, although the entry is keyed by both
            // pipeline and factory.
            return DataFactoryActionResult.Succeeded(pipelineName, dataFactoryName, $"Failed runs for pipeline '{pipelineName}' have been marked as ignored");
        }
        catch (Exception ex)
        {
            // Any failure, including one from the settings store, is logged and returned as a
            // failed result carrying ex.Message.
            _logger.LogError(ex, "Failed to ignore failed runs for pipeline '{PipelineName}' in Data Factory '{DataFactoryName}'", pipelineName, dataFactoryName);
            return DataFactoryActionResult.Failed(pipelineName, dataFactoryName, $"Failed to ignore failed runs for pipeline '{pipelineName}'", ex.Message);
        }
    }

    /// <summary>
    /// Saves or updates a specific Data Factory Pipeline configuration by name.
    /// </summary>
    /// <param name="pipelineName">The name of the pipeline.</param>
    /// <param name="dataFactoryName">The name of the Data Factory containing the pipeline.</param>
    /// <param name="lookbackTimeSpan">Optional lookback interval in minutes (as string, e.g. "15").</param>
    /// <param name="clearDateTimeUTC">Optional ignore-before date (UTC).</param>
    /// <param name="maxExecutionCountWarning">Optional max execution count for warning severity.</param>
    /// <param name="maxExecutionCountError">Optional max execution count for error severity.</param>
    /// <param name="minExecutionCountWarning">Optional minimum execution count for warning severity.</param>
    /// <param name="minExecutionCountError">Optional minimum execution count for error severity.</param>
    /// <param name="durationWarning">Optional duration threshold for warning severity.</param>
    /// <param name="durationError">Optional duration threshold for error severity.</param>
    /// <param name="description">Optional description.</param>
    /// <param name="useGlobalThresholds">Optional flag to use global thresholds.</param>
    /// <param name="enableRunDurationTolerance">Optional flag to enable run duration tolerance.</param>
    /// <param name="allowedThresholdExceedCount">Optional number of consecutive threshold failures required before alerting.</param>
    /// <param name="interimStatusCode">Optional interim status code ("OK" or "Warning").</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result of the action.</returns>
    public async Task<DataFactoryActionResult> SaveSpecificPipelineAsync(
        string pipelineName, string dataFactoryName, SubscriptionSettings subscription, string resourceGroupName,
        string? lookbackTimeSpan = null, DateTime? clearDateTimeUTC = null, int? maxExecutionCountWarning = null,
        int? maxExecutionCountError = null, int? minExecutionCountWarning = null, int? minExecutionCountError = null,
        int? durationWarning = null, int? durationError = null, string? description = null,
        bool? useGlobalThresholds = null, bool? enableRunDurationTolerance = null, int? allowedThresholdExceedCount = null, string? interimStatusCode = null, CancellationToken cancellationToken = default)
    {
        // Logs which pipeline entry is being edited before the snapshot is read.
        _logger.LogInformation("Saving specific pipeline settings for '{PipelineName}' in Data Factory '{DataFactoryName}'", pipelineName, dataFactoryName);

        // Every step up to and including the save is guarded, so the caller always gets a result
        // object and never an exception.
        try
        {
            // The snapshot that gets saved. As with IgnoreFailedRunsAsync, the changes below are
            // made on the subscription argument and are persisted only if it belongs to this
            // snapshot.
            var settings = _settings.CurrentValue;

            // Find or create the Data Factory config on this subscription
            var dfConfig = subscription.DataFactories ?? (subscription.DataFactories = new DataFactoryConfiguration());

            // Find or create the specific pipeline config
            var specificPipeline = dfConfig.SpecificPipelines.FirstOrDefault(sp =>
                string.Equals(sp.Name, pipelineName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(sp.DataFactoryName, dataFactoryName, StringComparison.OrdinalIgnoreCase));

            // The entry is matched on pipeline and factory name without regard to case. A missing
            // entry is created, so the first save for a pipeline both creates it and fills it in.
            if (specificPipeline is null)
            {
                specificPipeline = new SpecificDataFactoryConfiguration
                {
                    Name = pipelineName,
                    DataFactoryName = dataFactoryName,
                    ResourceGroupName = resourceGroupName,
                };
                // Added before the fields are set; the reference stays the same, so the updates
                // below land on the listed entry.
                dfConfig.SpecificPipelines.Add(specificPipeline);
            }

            // Update description
            if (description is not null)
            {
                // Null leaves the description unchanged, but an empty string is not null, so it
                // replaces the description and can be used to clear it.
                specificPipeline.Description = description;
            }

            // Update clear date time
            if (clearDateTimeUTC.HasValue)
            {
                // A supplied date is normalised to UTC in the same way as in
                // IgnoreFailedRunsAsync; a null argument leaves the stored cutoff as it was.
                specificPipeline.ClearDateTimeUTC = clearDateTimeUTC.Value.ToUniversalTime();
            }

            // Update the global thresholds flag if provided
            if (useGlobalThresholds.HasValue)
            {
                // Each nullable argument follows the same rule: null means leave the stored value
                // unchanged, and any value, even false or 0, overwrites it.
                specificPipeline.UseGlobalThresholds = useGlobalThresholds.Value;
            }

            // Update enableRunDurationTolerance if provided
            if (enableRunDurationTolerance.HasValue)
            {
                // An explicit false here turns the tolerance off; only null leaves it untouched.
                specificPipeline.EnableRunDurationTolerance = enableRunDurationTolerance.Value;
            }

            // Update max execution count thresholds if provided
            if (maxExecutionCountWarning.HasValue)
            {
                // The count thresholds are copied as given, with no range check, so a negative
                // value or a warning above the error value is stored as it is.
                specificPipeline.MaxExecutionCountWarning = maxExecutionCountWarning.Value;
            }

            if (maxExecutionCountError.HasValue)
            {
                // The error count is updated on its own, so a caller can change either severity
                // without sending the other.
                specificPipeline.MaxExecutionCountError = maxExecutionCountError.Value;
            }

            // Update min execution count thresholds if provided
            if (minExecutionCountWarning.HasValue)
            {
                // The minimum counts follow the same partial-update rule as the maximum counts
                // above.
                specificPipeline.MinExecutionCountWarning = minExecutionCountWarning.Value;
            }

            if (minExecutionCountError.HasValue)
            {
                // An explicit 0 is stored. The view-model code treats the count values from
                // settings as plain numbers, and this value is not validated.
                specificPipeline.MinExecutionCountError = minExecutionCountError.Value;
            }

            // Update Duration warning threshold
            if (durationWarning.HasValue)
            {
                // The duration thresholds are stored unvalidated. The history and details views
                // treat the stored values as milliseconds and ignore anything of 0 or below.
                specificPipeline.DurationWarning = durationWarning.Value;
            }

            // Update Duration error threshold
            if (durationError.HasValue)
            {
                // The error duration is checked before the warning duration when runs are
                // evaluated, so an error threshold below the warning threshold hides the warning
                // state.
                specificPipeline.DurationError = durationError.Value;
            }

            // Update AllowedThresholdExceedCount
            if (allowedThresholdExceedCount.HasValue)
            {
                // How many consecutive threshold breaches are allowed before an alert; any
                // supplied value overwrites, including 0.
                specificPipeline.AllowedThresholdExceedCount = allowedThresholdExceedCount.Value;
            }

            // Update InterimStatusCode
            if (!string.IsNullOrWhiteSpace(interimStatusCode))
            {
                // Whitespace or empty input is ignored, so this method cannot clear a stored
                // interim status code. Any other text is stored without checking it against "OK"
                // or "Warning".
                specificPipeline.InterimStatusCode = interimStatusCode;
            }

            // Update lookback interval
            if (!string.IsNullOrWhiteSpace(lookbackTimeSpan) && Enum.TryParse<LookbackTimeSpan>(lookbackTimeSpan, ignoreCase: true, out var parsedLookbackTimeSpan))
            {
                // The name is parsed case-insensitively. A numeric string such as "15" parses to
                // the member whose underlying value is 15, and Enum.TryParse accepts numeric
                // strings even when no member has that value. Text that does not parse leaves the
                // setting unchanged without any error.
                specificPipeline.LookbackTimeSpan = parsedLookbackTimeSpan;
            }

            // All field changes are made in memory first and written in one save, so a failed save
            // leaves storage as it was while the in-memory objects keep the edits.
            await _saveProtectedSettingsService.SaveAsync(settings);

            // Reached only after the save completed; a save exception goes straight to the catch
            // block.
            _logger.LogInformation("Saved specific pipeline thresholds for '{PipelineName}' in Data Factory '{DataFactoryName}'", pipelineName, dataFactoryName);

            // The message says thresholds were saved even when only the description or the cutoff
            // date changed.
            return DataFactoryActionResult.Succeeded(
                pipelineName,
                dataFactoryName,
                $"Pipeline '{pipelineName}' threshold configuration was saved successfully");
        }
        catch (Exception ex)
        {
            // Errors from parsing, lookup or storage are reduced to a failed result carrying
            // ex.Message.
            _logger.LogError(ex, "Failed to save specific pipeline thresholds for '{PipelineName}' in Data Factory '{DataFactoryName}'", pipelineName, dataFactoryName);
            return DataFactoryActionResult.Failed(pipelineName, dataFactoryName, $"Failed to save specific pipeline configuration for '{pipelineName}'", ex.Message);
        }
    }

    #endregion

    #region Razor Component Support Methods

    /// <summary>
    /// Get the status icon for run duration evaluation using thresholds.
    /// </summary>
    /// <param name="duration">Actual run duration</param>
    /// <param name="warningThreshold">Warning threshold</param>
    /// <param name="errorThreshold">Error threshold</param>
    /// <returns>HTML for the appropriate status icon</returns>
    public string GetRunDurationEvaluationStatusIcon(TimeSpan? duration, TimeSpan? warningThreshold, TimeSpan? errorThreshold)
    {
        // Handle null duration or no thresholds configured
        if (duration is null || (warningThreshold is null && errorThreshold is null))
        {
            // No duration, which the history view treats as a run still in progress, or no
            // threshold at all, yields an empty string so no icon is shown.
            return string.Empty;
        }

        // The error threshold is checked first, and reaching a threshold exactly counts as a
        // breach. With warning at 10 minutes and error at 20, a 25-minute run gets the danger
        // icon, 15 minutes the warning icon and 5 minutes the success icon.
        if (errorThreshold.HasValue && duration.Value >= errorThreshold.Value)
        {
            // Markup for an error-level breach, returned as a ready HTML fragment.
            return "<i class=\"fas fa-fw fa-times-circle text-danger\"></i>";
        }
        else if (warningThreshold.HasValue && duration.Value >= warningThreshold.Value)
        {
            // Reached when only the warning threshold was met, or when no error threshold is set.
            return "<i class=\"fas fa-fw fa-exclamation-triangle text-warning\"></i>";
        }
        else
        {
            // Returned when at least one threshold exists and the duration is below every
            // configured one.
            return "<i class=\"fas fa-fw fa-check-circle text-success\"></i>";
        }
    }

    #endregion

    /// <inheritdoc/>
    public Task<object> GetDataFactoryDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        // The resource name is the factory name in this view; the application name carries the
        // subscription and resource group.
        _logger.LogDebug("Getting Data Factory details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        // Only unexpected errors outside the guarded Azure blocks reach the outer catch, which
        // logs and rethrows them.
        try
        {
            // The helper returns the split application-name parts together with the matching
            // subscription settings, or null when none matches.
            var (appParts, foundSubscription) = AgentHelper.ParseApplicationName(applicationName, _settings);
            var subId = appParts.Length > 0 ? appParts[0] : string.Empty;
            // The second part is the resource group; if the application name has fewer parts, an
            // empty group is used.
            var resourceGroupName = appParts.Length > 1 ? appParts[1] : string.Empty;

            // Resolve Data Factory resource group from subscription configuration or ResourceGroupName
            var dataFactoryResourceGroup = resourceGroupName;

            // These defaults are what the page shows when no subscription matched or an Azure call
            // below failed.
            var location = string.Empty;
            var provisioningState = string.Empty;
            var version = string.Empty;
            var createdTime = string.Empty;
            var publicNetworkAccess = string.Empty;
            var tags = new Dictionary<string, string>();
            var totalPipelineCount = 0;
            var intCount = 0;
            var lsCount = 0;
            var dsCount = 0;
            var triggerCount = 0;
            var recentPipelines = Array.Empty<object>();

            // With no matching subscription, no Azure call is made, and the model is built
            // entirely from the empty defaults above.
            if (foundSubscription is not null)
            {
                // Fetch Data Factory details and pipelines via Azure API
                var connection = _connectionFactory.CreateForSubscription(foundSubscription);
                // One manager serves the three guarded fetches below, which run one after another
                // on the same connection.
                var dfManager = new Gallerel.Libraries.Azure.Managers.DataFactoryManager(connection, foundSubscription.SubscriptionId);

                // 1. Fetch Factory details
                try
                {
                    // Factory metadata is fetched in its own try, so a failure here still lets the
                    // pipeline list and counts load.
                    var factory = dfManager.GetFactory(dataFactoryResourceGroup, resourceName);
                    // A null factory keeps every header field at its empty default.
                    if (factory is not null)
                    {
                        // The raw Azure location code is passed to the helper, which resolves a
                        // display name for the header.
                        location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, foundSubscription, factory.Location ?? string.Empty);
                        provisioningState = factory.Properties?.ProvisioningState ?? string.Empty;
                        version = factory.Properties?.Version ?? string.Empty;
                        // The creation time is rendered in the universal sortable "u" format; the
                        // header parses it back further down to build a short display string.
                        createdTime = factory.Properties?.CreateTime.ToString("u") ?? string.Empty;
                        publicNetworkAccess = factory.Properties?.publicNetworkAccess ?? string.Empty;
                        // Null tags become an empty dictionary, so the tag filter in the header
                        // never enumerates null.
                        tags = factory.Tags ?? new Dictionary<string, string>();
                    }
                }
                catch (Exception ex)
                {
                    // Logged as a warning, not an error, because the page can still be shown
                    // without factory metadata.
                    _logger.LogWarning(ex, "Failed to fetch Data Factory details for {DataFactoryName}", resourceName);
                }

                // 2. Fetch pipelines
                try
                {
                    // Pipelines are fetched separately, so a missing metadata result does not stop
                    // the pipeline tab from loading.
                    var dataFactoryPipelines = dfManager.GetPipelinesByDataFactory(dataFactoryResourceGroup, resourceName);

                    // A null list counts as zero pipelines, which hides the tabs further down.
                    totalPipelineCount = dataFactoryPipelines?.Count ?? 0;
                    // Each pipeline becomes an anonymous row; missing properties give empty text,
                    // counts of 0 and a null concurrency. The authoring link is built from the
                    // pipeline name and id.
                    recentPipelines = dataFactoryPipelines?.Select(p => (object)new { Name = p.Name ?? string.Empty, Description = p.Properties?.Description ?? string.Empty, ParameterCount = p.Properties?.Parameters?.Count ?? 0, ActivitiesCount = p.Properties?.Activities?.Length ?? 0, Concurrency = p.Properties?.Concurrency, DetailsPortalUrl = $"https://adf.azure.com/en/authoring/pipeline/{p.Name}?factory={p.Id}" }).ToArray() ?? Array.Empty<object>();
                }
                catch (Exception ex)
                {
                    // A failure leaves the count at 0 and the row list empty, so the tabs stay
                    // hidden.
                    _logger.LogWarning(ex, "Failed to fetch pipelines for Data Factory {DataFactoryName}", resourceName);
                }

                // 3. Fetch resource counts
                try
                {
                    // The four counts share one try, so if a later call throws, the counts already
                    // fetched are kept and the rest stay 0.
                    intCount = dfManager.GetIntegrationRuntimeCount(dataFactoryResourceGroup, resourceName);

                    lsCount = dfManager.GetLinkedServiceCount(dataFactoryResourceGroup, resourceName);

                    dsCount = dfManager.GetDatasetCount(dataFactoryResourceGroup, resourceName);

                    triggerCount = dfManager.GetTriggerCount(dataFactoryResourceGroup, resourceName);
                }
                catch (Exception ex)
                {
                    // Counts that were not fetched are shown as 0 rather than reported as an error
                    // on the page.
                    _logger.LogWarning(ex, "Failed to fetch resource counts for Data Factory {DataFactoryName}", resourceName);
                }
            }

            // Map provisioning state icon
            var provisioningStateIcon = MapProvisioningStateIcon(provisioningState);

            // Build portal URL
            var portalUrl = _portalLinkService.GetDataFactoryPortalUrl(foundSubscription?.SubscriptionId, dataFactoryResourceGroup, resourceName) ?? string.Empty;

            // The creation time is parsed back and shown in the short "g" pattern in UTC, falling
            // back to the raw string if parsing fails. Tags whose keys contain "hidden-link" are
            // left out, and the rest are sorted by key in descending order.
            var headerModel = new
            {
                ViewType = "Details",
                ShowResourceIcon = true,
                ResourceDisplayName = resourceName,
                MainHeaderTitle = resourceName,
                MainHeaderTitleLink = portalUrl,
                MainHeaderType = "Data Factory",
                MainHeaderTypeLink = portalUrl,
                MainHeaderTypeIcon = provisioningStateIcon,
                MainHeaderTypeIconTitle = provisioningState,
                MainHeaderTypeLocationTitle = location,
                MainHeaderTypeTitle = provisioningState,
                SubscriptionId = foundSubscription?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(foundSubscription?.DisplayName, foundSubscription?.SubscriptionId),
                TenantId = foundSubscription?.TenantId ?? string.Empty,
                ResourceGroup = dataFactoryResourceGroup,
                CreatedTimeRaw = createdTime,
                CreatedTimeDisplay = string.IsNullOrEmpty(createdTime) ? string.Empty : (DateTimeOffset.TryParse(createdTime, out var createdTimeOffset) ? createdTimeOffset.UtcDateTime.ToString("g") : createdTime),
                ResourceTypeDisplay = "Data factory (V2)",
                PublicNetworkAccess = publicNetworkAccess,
                Version = version,
                Tags = tags.Where(t => !t.Key.Contains("hidden-link")).OrderByDescending(t => t.Key).Select(t => new { Key = t.Key, Value = t.Value }).ToArray()
            };

            // The tabs show only when at least one pipeline was returned; a failed or empty fetch
            // hides them.
            return Task.FromResult<object>(new
            {
                HeaderModel = headerModel,
                IsTabsVisible = totalPipelineCount > 0,
                TotalPipelineCount = totalPipelineCount,
                RecentPipelines = recentPipelines
            });
        }
        catch (Exception ex)
        {
            // Rethrown after logging, so callers see errors that were not part of an Azure fetch.
            _logger.LogError(ex, "Error getting Data Factory details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Maps a Data Factory provisioning state to a Font Awesome icon class.
    /// </summary>
    private static string MapProvisioningStateIcon(string provisioningState) => provisioningState switch
    {
        "Succeeded" => "fa-check-circle text-success",
        "Failed" => "fa-times-circle text-danger",
        "Creating" or "Updating" => "fa-spinner fa-spin text-info",
        "Deleting" => "fa-trash text-warning",
        _ => "fa-question-circle text-muted"
    };

    /// <inheritdoc/>
    public Task<object> GetPipelineDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        // Here the resource name is the pipeline name; the factory name comes from the third part
        // of the application name.
        _logger.LogDebug("Getting Pipeline details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        // Unexpected failures outside the Azure block are logged and rethrown by the outer catch.
        try
        {
            // Returns the parts of the application name and the subscription settings they
            // matched, or null when none matched.
            var (appParts, foundSubscription) = AgentHelper.ParseApplicationName(applicationName, _settings);
            var subId = appParts.Length > 0 ? appParts[0] : string.Empty;
            // The parts are read by position: subscription, resource group, then factory. Any that
            // are missing become empty strings.
            var resourceGroupName = appParts.Length > 1 ? appParts[1] : string.Empty;
            // A missing third part gives an empty factory name, which would match no specific
            // entry and points the Azure calls at an empty factory name.
            var dataFactoryName = appParts.Length > 2 ? appParts[2] : string.Empty;

            // Find the Data Factory config and specific pipeline config for thresholds
            var dfConfig = FindDataFactoryConfig(foundSubscription);
            // The specific entry is matched by pipeline name and Data Factory name,
            // case-insensitively.
            var specificPipeline = dfConfig?.SpecificPipelines
                .FirstOrDefault(sp => string.Equals(sp.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sp.DataFactoryName, dataFactoryName, StringComparison.OrdinalIgnoreCase));
            // Resolves the duration and minimum-count values: the specific entry unless it uses
            // globals, otherwise the factory level, and all zeros when the subscription has no
            // factory config.
            var (durationWarning, durationError, minExecutionCountWarning, minExecutionCountError) = GetPipelineThresholds(dfConfig, specificPipeline);

            // Resolve the Data Factory resource group from the application name
            var dataFactoryResourceGroup = resourceGroupName;

            // Fetch pipeline, factory, and latest run from Azure API
            Pipeline? pipeline = null;
            // Stays null when the run query fails or returns nothing, which gives the "Unknown"
            // status below.
            PipelineRun? latestRun = null;
            var location = string.Empty;
            var provisioningState = string.Empty;
            var createdTime = string.Empty;
            var publicNetworkAccess = string.Empty;
            var version = string.Empty;
            object[] tags = Array.Empty<object>();

            // The pipeline lookup and the run query share this outer try, so if the pipeline list
            // call throws, the latest run is never queried.
            try
            {
                // Without a matching subscription no Azure call is made, and the view shows empty
                // details with an unknown last run.
                if (foundSubscription is not null)
                {
                    // Each view-model call creates its own connection and manager; nothing is
                    // reused across requests.
                    var connection = _connectionFactory.CreateForSubscription(foundSubscription);
                    var dfManager = new Gallerel.Libraries.Azure.Managers.DataFactoryManager(connection, foundSubscription.SubscriptionId);

                    // Fetch factory for location, provisioning state, and tags
                    try
                    {
                        // The factory fetch has its own inner try, so a failure here still lets
                        // the pipeline and run lookups go ahead.
                        var factory = dfManager.GetFactory(dataFactoryResourceGroup, dataFactoryName);
                        if (factory is not null)
                        {
                            // Same location display resolution as on the factory details page.
                            location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, foundSubscription, factory.Location ?? string.Empty);
                            provisioningState = factory.Properties?.ProvisioningState ?? string.Empty;
                            createdTime = factory.Properties?.CreateTime.ToString("u") ?? string.Empty;
                            publicNetworkAccess = factory.Properties?.publicNetworkAccess ?? string.Empty;
                            version = factory.Properties?.Version ?? string.Empty;
                            // The tags are filtered and sorted here rather than when the header is
                            // built, so the header takes a ready array.
                            tags = (factory.Tags ?? new Dictionary<string, string>())
                                .Where(t => !t.Key.Contains("hidden-link"))
                                .OrderByDescending(t => t.Key)
                                .Select(t => (object)new { Key = t.Key, Value = t.Value })
                                .ToArray();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed factory fetch only drops the header metadata; the pipeline data
                        // can still load.
                        _logger.LogWarning(ex, "Failed to retrieve Data Factory details from Azure API for {DataFactoryName}", dataFactoryName);
                    }

                    // Fetch pipeline from Azure API
                    var dfPipelines = dfManager.GetPipelinesByDataFactory(dataFactoryResourceGroup, dataFactoryName);
                    // The pipeline is picked from the factory's full list by name, ignoring case;
                    // an unknown name leaves it null and the details empty.
                    pipeline = dfPipelines?.FirstOrDefault(p => string.Equals(p.Name, resourceName, StringComparison.OrdinalIgnoreCase));

                    // Fetch latest pipeline run
                    var filters = new PipelineRunsQuery
                    {
                        LastUpdatedAfter = DateTime.UtcNow.AddDays(-30).ToString("o"),
                        LastUpdatedBefore = DateTime.UtcNow.ToString("o"),
                        Filters = new List<RunQueryFilter>
                        {
                            new RunQueryFilter
                            {
                                // The query covers runs updated in the last 30 days for this
                                // pipeline name, newest start first; operands and operators are
                                // written as string literals here.
                                Operand = "PipelineName",
                                Operator = "Equals",
                                Values = new List<string> { resourceName }
                            }
                        },
                        OrderBy = new List<RunQueryOrderBy>
                        {
                            new RunQueryOrderBy { OrderBy = "RunStart", Order = "DESC" }
                        }
                    };

                    // Uses the single query call, unlike the history view, which uses
                    // QueryAllPipelineRunsByDataFactory.
                    var pipelineRunsQueryResponse = dfManager.QueryPipelineRunsByDataFactory(dataFactoryResourceGroup, dataFactoryName, filters);
                    // Sorted again on this side so the newest RunStart wins whatever order the
                    // response uses; an empty or null list leaves no latest run.
                    latestRun = pipelineRunsQueryResponse?.PipelineRun?.OrderByDescending(r => r.RunStart).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                // A failed pipeline or run fetch leaves the defaults, so the page still renders.
                _logger.LogWarning(ex, "Failed to retrieve pipeline details from Azure API for {ResourceName}", resourceName);
            }

            // Extract properties from the pipeline model
            var props = pipeline?.Properties;
            // With no run in the 30-day window, or when the query failed, the status is shown as
            // "Unknown".
            var lastRunStatus = latestRun?.Status ?? "Unknown";

            // Only the exact status "Failed", in any case, sets the failed flags; "Cancelled" does
            // not.
            var isFailed = string.Equals(lastRunStatus, "Failed", StringComparison.OrdinalIgnoreCase);

            // A run with no recorded duration gives a null TimeSpan, which rules out a duration
            // breach.
            var duration = latestRun?.DurationInMs is null ? (TimeSpan?)null : TimeSpan.FromMilliseconds(latestRun.DurationInMs.Value);
            // The duration warning value is read as milliseconds and ignored when it is 0 or less,
            // so 60000 means one minute. A breach needs a run that did not fail, a known duration
            // and a reached warning threshold; the error threshold plays no part in this flag.
            var warningThreshold = durationWarning > 0 ? TimeSpan.FromMilliseconds(durationWarning) : (TimeSpan?)null;

            // A duration breach is only evaluated for runs that did not fail
            var isDurationBreach = !isFailed && duration.HasValue && warningThreshold.HasValue && duration.Value >= warningThreshold.Value;

            // Parse parameters
            var parameters = (props?.Parameters ?? new Dictionary<string, ParameterSpecification>()).Select(p => new { Name = p.Key, Type = p.Value.Type ?? "", DefaultValue = p.Value.DefaultValue?.ToString() ?? "" }).ToList();

            // Parse variables
            var variables = (props?.Variables ?? new Dictionary<string, VariableSpecification>()).Select(v => new { Name = v.Key, Type = v.Value.Type ?? "", DefaultValue = v.Value.DefaultValue?.ToString() ?? "" }).ToList();

            // Parse annotations
            var annotations = props?.Annotations?.Select(a => a?.ToString() ?? "").ToList() ?? new List<string>();

            // Compute execution count thresholds
            var maxCountWarning = specificPipeline is not null && !specificPipeline.UseGlobalThresholds ? specificPipeline.MaxExecutionCountWarning : (dfConfig?.MaxExecutionCountWarning ?? -1);
            // Specific maximum counts apply only when a specific entry exists and has opted out of
            // global thresholds; otherwise the factory values are used, or -1 when there is no
            // factory config.
            var maxCountError = specificPipeline is not null && !specificPipeline.UseGlobalThresholds ? specificPipeline.MaxExecutionCountError : (dfConfig?.MaxExecutionCountError ?? -1);
            // Unlike the other values, this one ignores UseGlobalThresholds: a specific entry's
            // value is used whenever it is non-null, then the factory value, then -1.
            var allowedThresholdExceedCount = specificPipeline?.AllowedThresholdExceedCount ?? dfConfig?.AllowedThresholdExceedCount ?? -1;

            // Compute lookback time span
            var lookbackTimeSpan = specificPipeline is not null && !specificPipeline.UseGlobalThresholds ? specificPipeline.LookbackTimeSpan : (dfConfig?.LookbackTimeSpan ?? LookbackTimeSpan.P15M);
            // The enum is cast to its number and turned into a string so it can match the Value
            // strings in BuildLookBackIntervals; with no config it falls back to P15M.
            var lookBackInterval = ((int)lookbackTimeSpan).ToString();

            // Compute interim status code
            var interimStatusCode = specificPipeline is not null && !specificPipeline.UseGlobalThresholds
                ? specificPipeline.InterimStatusCode
                : dfConfig?.InterimStatusCode ?? string.Empty;

            // Build portal URLs
            var dataFactoryPortalUrl = _portalLinkService.GetDataFactoryPortalUrl(foundSubscription?.SubscriptionId, dataFactoryResourceGroup, dataFactoryName) ?? string.Empty;
            // Both links fall back to empty strings when the link service returns null, for
            // example when no subscription matched.
            var pipelinePortalUrl = _portalLinkService.GetPipelinePortalUrl(foundSubscription?.SubscriptionId, dataFactoryResourceGroup, dataFactoryName, resourceName) ?? string.Empty;

            // The header points its links at the factory, not the pipeline, and shows the
            // factory's provisioning state and location.
            var headerModel = new
            {
                ViewType = "Details",
                ShowResourceIcon = false,
                MainHeaderTitleLink = dataFactoryPortalUrl,
                DataFactoryName = dataFactoryName,
                MainHeaderType = "Data Factory Pipeline",
                MainHeaderTitle = resourceName,
                TenantId = foundSubscription?.TenantId ?? string.Empty,
                MainHeaderTypeTitle = provisioningState,
                ResourceTypeDisplay = "Data factory (V2)",
                MainHeaderTypeLocationTitle = location,
                MainHeaderTypeLink = dataFactoryPortalUrl,
                CreatedTimeRaw = createdTime,
                CreatedTimeDisplay = string.IsNullOrEmpty(createdTime) ? string.Empty : (DateTimeOffset.TryParse(createdTime, out var createdTimeOffset) ? createdTimeOffset.UtcDateTime.ToString("g") : createdTime),
                SubscriptionId = foundSubscription?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(foundSubscription?.DisplayName, foundSubscription?.SubscriptionId),
                ResourceGroup = resourceGroupName,
                PublicNetworkAccess = publicNetworkAccess,
                Version = version,
                Tags = tags
            };

            // LastRunStartRaw formats RunStart as it is, while the Display fields convert to UTC
            // first. The last message is filled only for failed runs, and the duration warning and
            // error values are also passed through FormatThresholdDisplay.
            var pipelineDetails = new
            {
                Name = resourceName,
                FolderName = props?.Folder?.Name ?? string.Empty,
                Description = props?.Description ?? string.Empty,
                IsDefaultPipeline = false,
                PipelinePortalUrl = pipelinePortalUrl,
                ActivityCount = props?.Activities?.Length ?? 0,
                Concurrency = props?.Concurrency,
                Parameters = parameters,
                Variables = variables,
                Annotations = annotations,
                LastRunStatusIcon = MapRunStatusIcon(lastRunStatus),
                LastRunStatus = lastRunStatus,
                LastRunStatusTitle = lastRunStatus,
                LastRunId = latestRun?.RunId ?? string.Empty,
                LastRunDuration = FormatReadableDuration(latestRun?.DurationInMs),
                LastRunIsFailed = isFailed,
                HasFailedRun = isFailed,
                IsDurationBreach = isDurationBreach,
                InvokedBy = latestRun?.InvokedBy?.Name ?? string.Empty,
                LastRunInvokedBy = latestRun?.InvokedBy?.Name ?? string.Empty,
                LastRunStartRaw = latestRun is null ? string.Empty : latestRun.RunStart.ToString("yyyy-MM-dd HH:mm:ss"),
                LastRunStartDisplay = latestRun is null ? string.Empty : latestRun.RunStart.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"),
                LastRunEndRaw = latestRun?.RunEnd?.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty,
                LastRunEndDisplay = latestRun?.RunEnd?.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty,
                DurationWarningDisplay = FormatThresholdDisplay(durationWarning),
                DurationErrorDisplay = FormatThresholdDisplay(durationError),
                LastRunMessage = isFailed ? latestRun?.Message ?? string.Empty : string.Empty
            };

            // With no specific entry, UseGlobalThresholds defaults to true and renders as
            // "checked". Run-duration tolerance falls back to the factory setting, then to off.
            var thresholds = new
            {
                ClearDateTimeUTC = specificPipeline?.ClearDateTimeUTC?.ToString("u") ?? string.Empty,
                ClearDateTimeUTCDisplay = specificPipeline?.ClearDateTimeUTC?.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty,
                Description = specificPipeline?.Description ?? string.Empty,
                UseGlobalThresholds = (specificPipeline?.UseGlobalThresholds ?? true) ? "checked" : "",
                EnableRunDurationTolerance = (specificPipeline?.EnableRunDurationTolerance ?? dfConfig?.EnableRunDurationTolerance ?? false) ? "checked" : "",
                MinExecutionCountWarning = minExecutionCountWarning,
                MinExecutionCountError = minExecutionCountError,
                MaxExecutionCountWarning = maxCountWarning,
                MaxExecutionCountError = maxCountError,
                DurationWarning = durationWarning,
                DurationError = durationError,
                AllowedThresholdExceedCount = allowedThresholdExceedCount,
                InterimStatusCodeOptions = BuildInterimStatusCodeOptions(interimStatusCode),
                LookBackInterval = BuildLookBackIntervals(lookBackInterval)
            };

            // This read-only view sets HasEditAccess to false and fills the run history and
            // pagination with empty placeholders; the lookback list is built twice from the same
            // selected value.
            return Task.FromResult<object>(new
            {
                HeaderModel = headerModel,
                PipelineDetails = pipelineDetails,
                HasEditAccess = false,
                Thresholds = thresholds,
                RunHistory = Array.Empty<object>(),
                RecordOffset = 1,
                Pagination = new
                {
                    Pages = Array.Empty<object>(),
                    TotalResults = 0,
                    PageResultCount = 0,
                    CurrentPage = 1,
                    TotalPages = 0
                },
                // History component fields
                LookBackIntervals = BuildLookBackIntervals(lookBackInterval),
                RunStatusOptions = BuildRunStatusOptions(-1, false),
                LogText = string.Empty,
                IsFailedRunsMode = false
            });
        }
        catch (Exception ex)
        {
            // Logged with the pipeline name, then rethrown so the caller can show its own error.
            _logger.LogError(ex, "Error getting Pipeline details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <inheritdoc/>
    public Task<object> GetPipelineEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        // Builds the edit form for one pipeline; only factory metadata comes from Azure, and the
        // pipeline details are placeholders.
        _logger.LogDebug("Getting Pipeline edit view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        // Errors outside the single guarded Azure block are logged and rethrown.
        try
        {
            // Same positional parsing of the application name as in the other pipeline views.
            var (appParts, foundSubscription) = AgentHelper.ParseApplicationName(applicationName, _settings);
            var subId = appParts.Length > 0 ? appParts[0] : string.Empty;
            // The resource group is the second part, or empty when the application name is
            // shorter.
            var resourceGroupName = appParts.Length > 1 ? appParts[1] : string.Empty;
            // The factory is the third part; it is used both to match the specific entry and for
            // the Azure lookup.
            var dataFactoryName = appParts.Length > 2 ? appParts[2] : string.Empty;

            // Find the Data Factory config and specific pipeline config for thresholds
            var dfConfig = FindDataFactoryConfig(foundSubscription);
            // The specific entry is matched on pipeline and factory name ignoring case; null means
            // the form edits a pipeline that has no entry yet.
            var specificPipeline = dfConfig?.SpecificPipelines
                .FirstOrDefault(sp => string.Equals(sp.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sp.DataFactoryName, dataFactoryName, StringComparison.OrdinalIgnoreCase));
            // Same threshold resolution as in the other views; all zeros when the subscription has
            // no factory config.
            var (durationWarning, durationError, minExecutionCountWarning, minExecutionCountError) = GetPipelineThresholds(dfConfig, specificPipeline);

            // Resolve the Data Factory resource group from the application name
            var dataFactoryResourceGroup = resourceGroupName;

            // Fetch factory details from Azure API for Header
            var location = string.Empty;
            // These stay empty if the factory call fails or no subscription matched.
            var provisioningState = string.Empty;
            var createdTime = string.Empty;
            var publicNetworkAccess = string.Empty;
            var version = string.Empty;
            object[] tags = Array.Empty<object>();
            // One try covers connection creation and the factory fetch, so a connection failure
            // only empties the header metadata.
            try
            {
                // A missing subscription skips Azure entirely.
                if (foundSubscription is not null)
                {
                    // A new connection for this request, scoped to the resolved subscription.
                    var connection = _connectionFactory.CreateForSubscription(foundSubscription);
                    // The manager is used only for the factory fetch in this view.
                    var dfManager = new Gallerel.Libraries.Azure.Managers.DataFactoryManager(connection, foundSubscription.SubscriptionId);

                    // The factory is looked up by the resource group and factory name taken from
                    // the application name.
                    var factory = dfManager.GetFactory(dataFactoryResourceGroup, dataFactoryName);
                    // A null factory leaves every header field at its empty default.
                    if (factory is not null)
                    {
                        // Resolves the location display name the same way as the other views.
                        location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, foundSubscription, factory.Location ?? string.Empty);
                        provisioningState = factory.Properties?.ProvisioningState ?? string.Empty;
                        createdTime = factory.Properties?.CreateTime.ToString("u") ?? string.Empty;
                        publicNetworkAccess = factory.Properties?.publicNetworkAccess ?? string.Empty;
                        version = factory.Properties?.Version ?? string.Empty;
                        // Filters and sorts the tags the same way as the details views, hiding
                        // keys that contain "hidden-link".
                        tags = (factory.Tags ?? new Dictionary<string, string>())
                            .Where(t => !t.Key.Contains("hidden-link"))
                            .OrderByDescending(t => t.Key)
                            .Select(t => (object)new { Key = t.Key, Value = t.Value })
                            .ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here is logged as a warning and the form still renders with blank
                // header metadata.
                _logger.LogWarning(ex, "Failed to retrieve Data Factory details from Azure API for {DataFactoryName}", dataFactoryName);
            }

            // Compute execution count thresholds
            var maxCountWarning = specificPipeline is not null && !specificPipeline.UseGlobalThresholds ? specificPipeline.MaxExecutionCountWarning : (dfConfig?.MaxExecutionCountWarning ?? -1);
            // The maximum counts resolve like the minimum counts: specific entry unless it uses
            // globals, then the factory value, then -1.
            var maxCountError = specificPipeline is not null && !specificPipeline.UseGlobalThresholds ? specificPipeline.MaxExecutionCountError : (dfConfig?.MaxExecutionCountError ?? -1);
            // The allowed breach count uses a non-null specific value whatever the
            // UseGlobalThresholds setting says.
            var allowedThresholdExceedCount = specificPipeline?.AllowedThresholdExceedCount ?? dfConfig?.AllowedThresholdExceedCount ?? -1;

            // Compute effective lookback time span
            var lookbackTimeSpan = specificPipeline is not null && !specificPipeline.UseGlobalThresholds ? specificPipeline.LookbackTimeSpan : (dfConfig?.LookbackTimeSpan ?? LookbackTimeSpan.P15M);
            // The numeric enum value as text, so the matching lookback option is marked selected.
            var lookBackIntervalEdit = ((int)lookbackTimeSpan).ToString();

            // Compute effective interim status code
            var interimStatusCodeEdit = specificPipeline is not null && !specificPipeline.UseGlobalThresholds
                ? specificPipeline.InterimStatusCode
                : dfConfig?.InterimStatusCode ?? string.Empty;

            // Build portal URLs
            var dataFactoryPortalUrlEdit = _portalLinkService.GetDataFactoryPortalUrl(foundSubscription?.SubscriptionId, dataFactoryResourceGroup, dataFactoryName) ?? string.Empty;
            // The pipeline link is still built even though no pipeline data is fetched for this
            // view.
            var pipelinePortalUrlEdit = _portalLinkService.GetPipelinePortalUrl(foundSubscription?.SubscriptionId, dataFactoryResourceGroup, dataFactoryName, resourceName) ?? string.Empty;

            // Same header fields as the details view, with ViewType "Edit".
            var headerModel = new
            {
                ViewType = "Edit",
                ShowResourceIcon = false,
                MainHeaderTitleLink = dataFactoryPortalUrlEdit,
                DataFactoryName = dataFactoryName,
                MainHeaderType = "Data Factory Pipeline",
                MainHeaderTitle = resourceName,
                TenantId = foundSubscription?.TenantId ?? string.Empty,
                MainHeaderTypeTitle = provisioningState,
                ResourceTypeDisplay = "Data factory (V2)",
                MainHeaderTypeLocationTitle = location,
                MainHeaderTypeLink = dataFactoryPortalUrlEdit,
                CreatedTimeRaw = createdTime,
                CreatedTimeDisplay = string.IsNullOrEmpty(createdTime) ? string.Empty : (DateTimeOffset.TryParse(createdTime, out var createdTimeOffset) ? createdTimeOffset.UtcDateTime.ToString("g") : createdTime),
                SubscriptionId = foundSubscription?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(foundSubscription?.DisplayName, foundSubscription?.SubscriptionId),
                ResourceGroup = dataFactoryResourceGroup,
                PublicNetworkAccess = publicNetworkAccess,
                Version = version,
                Tags = tags
            };

            // Fixed placeholder details with zero activities and empty lists; IsDefaultPipeline is
            // always true here, unlike the Thresholds flag below, which depends on the specific
            // entry.
            var pipelineDetails = new
            {
                Name = resourceName,
                FolderName = string.Empty,
                Description = string.Empty,
                IsDefaultPipeline = true,
                PipelinePortalUrl = pipelinePortalUrlEdit,
                ActivityCount = 0,
                Concurrency = (int?)null,
                Parameters = Array.Empty<object>(),
                Variables = Array.Empty<object>(),
                Annotations = Array.Empty<string>()
            };

            // HasEditAccess is true for this view. In the Thresholds block, IsDefaultPipeline is
            // true when no specific entry exists; the bool fields feed logic and their "checked"
            // twins feed checkboxes. Because ?? binds tighter than ?:, the "checked" tests read as
            // (value ?? default) ? "checked" : "".
            return Task.FromResult<object>(new
            {
                HeaderModel = headerModel,
                PipelineDetails = pipelineDetails,
                HasEditAccess = true,
                RunHistory = Array.Empty<object>(),
                RecordOffset = 1,
                Pagination = new
                {
                    Pages = Array.Empty<object>(),
                    TotalResults = 0,
                    PageResultCount = 0,
                    CurrentPage = 1,
                    TotalPages = 0
                },
                // Specific pipeline thresholds
                Thresholds = new
                {
                    IsDefaultPipeline = specificPipeline is null,
                    IsUsingGlobalThresholds = specificPipeline?.UseGlobalThresholds ?? true,
                    UseGlobalThresholds = specificPipeline?.UseGlobalThresholds ?? true ? "checked" : "",
                    IsRunDurationToleranceEnabled = specificPipeline?.EnableRunDurationTolerance ?? dfConfig?.EnableRunDurationTolerance ?? false,
                    EnableRunDurationTolerance = specificPipeline?.EnableRunDurationTolerance ?? dfConfig?.EnableRunDurationTolerance ?? false ? "checked" : "",
                    ClearDateTimeUTC = specificPipeline?.ClearDateTimeUTC?.ToString("u") ?? string.Empty,
                    ClearDateTimeUTCDisplay = specificPipeline?.ClearDateTimeUTC?.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty,
                    Description = specificPipeline?.Description ?? string.Empty,
                    InitialDurationError = durationError,
                    InitialDurationWarning = durationWarning,
                    InitialMinExecutionCountError = minExecutionCountError,
                    InitialMinExecutionCountWarning = minExecutionCountWarning,
                    MaxExecutionCountError = maxCountError,
                    MaxExecutionCountWarning = maxCountWarning,
                    AllowedThresholdExceedCount = allowedThresholdExceedCount,
                    InterimStatusCodeOptions = BuildInterimStatusCodeOptions(interimStatusCodeEdit),
                    LookBackInterval = BuildLookBackIntervals(lookBackIntervalEdit)
                },
                LookBackIntervals = BuildLookBackIntervals(lookBackIntervalEdit),
                RunStatusOptions = BuildRunStatusOptions(-1, false),
                LogText = string.Empty,
                IsFailedRunsMode = false
            });
        }
        catch (Exception ex)
        {
            // Logged with the pipeline name and rethrown unchanged.
            _logger.LogError(ex, "Error getting Pipeline edit view model for {ResourceName}", resourceName);
            // Rethrowing keeps the original stack trace for the caller.
            throw;
        }
    }

    /// <inheritdoc/>
    public Task<object> GetPipelineHistoryViewModelAsync(string resourceName, string applicationName, int page = 1, DataFactoryPipelineHistoryOptions? options = null, CancellationToken cancellationToken = default)
    {
        // The requested page is logged before it is corrected.
        _logger.LogDebug("Getting Pipeline history view model for {ResourceName} in {ApplicationName} (page: {Page})", resourceName, applicationName, page);

        // Only errors outside the guarded Azure block reach the outer catch and are rethrown.
        try
        {
            // Missing options behave as the default filters: no status filter unless failed-runs
            // mode is on, the configured lookback, no group and no log-text filter.
            options ??= new DataFactoryPipelineHistoryOptions();
            // Zero or negative page numbers become page 1; values that are too high are clamped
            // later, once the total is known.
            page = page <= 0 ? 1 : page;

            // The matched subscription can be null, in which case the history stays empty.
            var (appParts, subscription) = AgentHelper.ParseApplicationName(applicationName, _settings);
            var subId = appParts.Length > 0 ? appParts[0] : string.Empty;
            // The resource group is read by position and used directly in the Azure calls below.
            var resourceGroupName = appParts.Length > 1 ? appParts[1] : string.Empty;
            // The factory name is the third part and is also used to match the specific entry.
            var dataFactoryName = appParts.Length > 2 ? appParts[2] : string.Empty;

            // Find the Data Factory config on the subscription
            var dfConfig = FindDataFactoryConfig(subscription);
            // Matched on pipeline and factory name ignoring case, as in the other views.
            var specificPipeline = dfConfig?.SpecificPipelines
                .FirstOrDefault(sp => string.Equals(sp.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sp.DataFactoryName, dataFactoryName, StringComparison.OrdinalIgnoreCase));

            // Pipeline-level threshold values
            var (durationWarning, durationError, minExecutionCountWarning, minExecutionCountError) = GetPipelineThresholds(dfConfig, specificPipeline);

            // Resolve pipeline configuration from subscription
            var lookbackTimeSpan = specificPipeline is not null && !specificPipeline.UseGlobalThresholds ? specificPipeline.LookbackTimeSpan : (dfConfig?.LookbackTimeSpan ?? LookbackTimeSpan.P15M);

            // Stays null if the pipeline fetch fails, leaving empty parameters, variables and
            // annotations.
            Pipeline? pipeline = null;
            // Starts as an empty list so the paging maths below works when Azure is skipped or
            // fails.
            List<PipelineRun> pipelineRuns = new List<PipelineRun>();
            var location = string.Empty;
            var provisioningState = string.Empty;
            var createdTime = string.Empty;
            var publicNetworkAccess = string.Empty;
            var version = string.Empty;
            // Filled only when the factory fetch succeeds.
            object[] tags = Array.Empty<object>();

            // Fetch pipeline and run history from Azure API
            try
            {
                // With no subscription the page shows zero runs and one empty page.
                if (subscription is not null)
                {
                    // A new connection for this request.
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    // One manager handles the factory, pipeline and run queries of this view.
                    var dfManager = new Gallerel.Libraries.Azure.Managers.DataFactoryManager(connection, subscription.SubscriptionId);

                    // Fetch Data Factory details via Azure API
                    try
                    {
                        // Uses the parsed resource group directly; this view does not keep a
                        // separate factory resource-group variable.
                        var azureFactory = dfManager.GetFactory(resourceGroupName, dataFactoryName);

                        // A null factory leaves the header metadata empty.
                        if (azureFactory is not null)
                        {
                            // Resolves the location display name as in the other views.
                            location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, azureFactory.Location ?? string.Empty);
                            provisioningState = azureFactory.Properties?.ProvisioningState ?? string.Empty;
                            createdTime = azureFactory.Properties?.CreateTime.ToString("u") ?? string.Empty;
                            publicNetworkAccess = azureFactory.Properties?.publicNetworkAccess ?? string.Empty;
                            version = azureFactory.Properties?.Version ?? string.Empty;
                            // Tags are filtered and sorted as in the other views.
                            tags = (azureFactory.Tags ?? new Dictionary<string, string>())
                                .Where(t => !t.Key.Contains("hidden-link"))
                                .OrderByDescending(t => t.Key)
                                .Select(t => (object)new { Key = t.Key, Value = t.Value })
                                .ToArray();
                        }

                        // Fetch specific pipeline from Azure API
                        var dfPipelines = dfManager.GetPipelinesByDataFactory(resourceGroupName, dataFactoryName);

                        // The pipeline lookup sits in the same inner try as the factory fetch, so
                        // a factory failure also skips it, while the run query below still runs.
                        pipeline = dfPipelines?.FirstOrDefault(p => string.Equals(p.Name, resourceName, StringComparison.OrdinalIgnoreCase));
                    }
                    catch (Exception ex)
                    {
                        // The warning covers both the factory and the pipeline lookup.
                        _logger.LogWarning(ex, "Failed to retrieve Data Factory pipeline details from Azure API for {ResourceName}", resourceName);
                    }

                    // Execute query based on FE filters
                    int effectiveRunStatus = options.RunStatus ?? (options.IsFailedRunsMode ? 1 : -1);
                    // An explicit status in the options wins; otherwise failed-runs mode means 1
                    // (failed) and normal mode -1 (all). The lookback in minutes comes from the
                    // options, or from the enum's numeric value, so 60 queries runs updated in the
                    // last hour.
                    int lookBackMinutes = options.LookBackInterval ?? (int)lookbackTimeSpan;

                    // The time bounds use the invariant sortable "s" format, which has no offset,
                    // taken from UTC now.
                    var filters = new PipelineRunsQuery
                    {
                        LastUpdatedAfter = DateTime.UtcNow.AddMinutes(-lookBackMinutes).ToString("s", System.Globalization.CultureInfo.InvariantCulture),
                        LastUpdatedBefore = DateTime.UtcNow.ToString("s", System.Globalization.CultureInfo.InvariantCulture),
                        Filters = new List<RunQueryFilter>
                        {
                            new RunQueryFilter
                            {
                                // Here the operand and operator come from typed constants, while
                                // the details view writes them as string literals.
                                Operand = RunQueryOrderByField.PIPELINENAME,
                                Operator = RunQueryFilterOperatorType.EQUALS,
                                Values = new List<string> { resourceName }
                            }
                        },
                        OrderBy = new List<RunQueryOrderBy>
                        {
                            new RunQueryOrderBy { OrderBy = RunQueryOrderByField.RUNSTART, Order = RunQueryOrder.DESC }
                        }
                    };

                    // Status codes: 0 adds a Succeeded filter, any positive value a Failed filter,
                    // and -1 or lower adds none. A RunStatus of 2 therefore also filters for
                    // Failed.
                    if (effectiveRunStatus > -1)
                    {
                        // The status filter is added to the same list, so both filters must match.
                        filters.Filters.Add(new RunQueryFilter
                        {
                            Operand = RunQueryOrderByField.STATUS,
                            Operator = RunQueryFilterOperatorType.EQUALS,
                            Values = new List<string> { effectiveRunStatus == 0 ? "Succeeded" : "Failed" }
                        });
                    }

                    // A blank group id adds no filter; otherwise only runs in that run group are
                    // returned.
                    if (!string.IsNullOrWhiteSpace(options.GroupId))
                    {
                        // The group filter narrows the results to one group, such as an original
                        // run and its reruns.
                        filters.Filters.Add(new RunQueryFilter
                        {
                            Operand = RunQueryFilterOperandType.RUNGROUPID,
                            Operator = RunQueryFilterOperatorType.EQUALS,
                            Values = new List<string> { options.GroupId }
                        });
                    }

                    // Query pipeline runs from Azure API
                    var pipelineRunsQueryResponse = dfManager.QueryAllPipelineRunsByDataFactory(resourceGroupName, dataFactoryName, filters);

                    // Sorting and the text filter run only when the query returned at least one
                    // run.
                    if (pipelineRunsQueryResponse.Count > 0)
                    {
                        // Sorted newest start first on this side, whatever order the query used.
                        pipelineRuns = pipelineRunsQueryResponse.OrderByDescending(r => r.RunStart).ToList();

                        // Apply log text search filter
                        if (!string.IsNullOrWhiteSpace(options.LogText))
                        {
                            // The log-text filter runs here on the fetched runs as a
                            // case-insensitive substring match on Message; runs with no message
                            // never match a non-blank search.
                            pipelineRuns = pipelineRuns.Where(r => (r.Message ?? string.Empty).Contains(options.LogText, StringComparison.OrdinalIgnoreCase)).ToList();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed query leaves an empty history; the page and filters still render.
                _logger.LogWarning(ex, "Failed to retrieve pipeline run history from Azure API for {ResourceName}", resourceName);
            }

            // Server-side pagination (25 records per page)
            var totalCount = pipelineRuns.Count;
            // 25 rows per page; 51 runs give ceil(51 / 25) = 3 pages. With no runs there is still
            // one page, so the pager always has an entry.
            var totalPages = totalCount > 0 ? (int)Math.Ceiling(totalCount / (double)25) : 1;

            // Clamp page to valid range
            if (totalCount > 0 && page > totalPages)
            {
                // A page past the end is pulled back, so page 7 of 3 shows page 3. With no runs
                // the requested page is kept, Skip returns nothing, and CurrentPage can exceed
                // TotalPages. Rows are taken as Skip((page - 1) * 25).Take(25), so page 2 covers
                // rows 26 to 50.
                page = totalPages;
            }

            // Apply pagination
            var pagedRuns = pipelineRuns.Skip((page - 1) * 25).Take(25).ToList();

            // Duration evaluation thresholds
            var warningThreshold = durationWarning > 0 ? TimeSpan.FromMilliseconds(durationWarning) : (TimeSpan?)null;
            // Both duration thresholds are read as milliseconds and ignored when 0 or less. A
            // run's icon is chosen from these, not from its status.
            var errorThreshold = durationError > 0 ? TimeSpan.FromMilliseconds(durationError) : (TimeSpan?)null;

            // Pre-detect grouped reruns for efficient O(1) lookup
            var groupedRunIds = pagedRuns.GroupBy(run => run.RunGroupId ?? string.Empty).Where(group => !string.IsNullOrWhiteSpace(group.Key) && group.Count() > 1).SelectMany(group => group.Select(run => run.RunId ?? string.Empty)).ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Map all visible pipeline runs to anonymous view model
            var runs = pagedRuns.Select(run =>
            {
                // A run without a duration, typically one still in progress, gets a null TimeSpan
                // and the in-progress evaluation icon.
                var duration = run.DurationInMs.HasValue ? TimeSpan.FromMilliseconds(run.DurationInMs.Value) : (TimeSpan?)null;
                // The duration check uses the shared MapRunStatusIcon classes, so a breach looks
                // like a failed or warning status.
                var evaluationIconClass = GetRunDurationEvaluationStatusIconClass(duration, warningThreshold, errorThreshold);
                // The title matches the icon rule: "Run In Progress" whenever the duration or both
                // thresholds are missing.
                var evaluationIconTitle = GetRunDurationEvaluationStatusIconTitle(duration, warningThreshold, errorThreshold);
                // Only the status "Failed", in any case, marks the row as failed.
                var isFailed = string.Equals(run.Status, "Failed", StringComparison.OrdinalIgnoreCase);
                // Groups are found only among the 25 runs on this page, so a rerun whose partner
                // is on another page is not marked as grouped.
                var isPartOfGroup = groupedRunIds.Contains(run.RunId ?? string.Empty);
                // A run is the group's first when its RunId equals its RunGroupId, ignoring case.
                var isFirstInGroup = string.Equals(run.RunId, run.RunGroupId, StringComparison.OrdinalIgnoreCase);

                // The raw times use "u", and the display times use the current culture's "g"
                // pattern without any UTC conversion. The monitoring link is built from the run id
                // and the factory resource path.
                return new
                {
                    RunId = run.RunId ?? string.Empty,
                    Status = run.Status ?? "Unknown",
                    StatusIcon = MapRunStatusIcon(run.Status),
                    RunStartRaw = run.RunStart.ToString("u"),
                    RunStartDisplay = run.RunStart.ToString("g"),
                    RunEndRaw = run.RunEnd?.ToString("u") ?? string.Empty,
                    RunEndDisplay = run.RunEnd?.ToString("g") ?? string.Empty,
                    DurationDisplay = FormatReadableDuration(run.DurationInMs),
                    InvokedBy = run.InvokedBy?.Name ?? string.Empty,
                    Message = run.Message ?? string.Empty,
                    LastUpdatedRaw = run.LastUpdated.ToString("u"),
                    LastUpdatedDisplay = run.LastUpdated.ToString("g"),
                    DetailsPortalUrl = $"https://adf.azure.com/monitoring/pipelineruns/{run.RunId}?factory=/subscriptions/{subscription?.SubscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.DataFactory/factories/{dataFactoryName}/pipelines/{resourceName}",
                    RunGroupId = run.RunGroupId ?? string.Empty,
                    RunGroupIdIcon = GetRunGroupIcon(isPartOfGroup, isFirstInGroup),
                    RunGroupIdIconTitle = GetRunGroupIconTitle(isPartOfGroup, isFirstInGroup, run.RunGroupId),
                    EvaluationIconClass = evaluationIconClass,
                    EvaluationIconTitle = evaluationIconTitle,
                    RunIsFailed = isFailed,
                    IsPartOfGroup = isPartOfGroup,
                    IsFailedRunsMode = options.IsFailedRunsMode,
                };
            }).ToList();

            // Latest run in the filtered history
            var latestRun = pipelineRuns
                .OrderByDescending(r => r.RunStart)
                .FirstOrDefault();

            // Compute execution count thresholds
            var maxCountWarning = specificPipeline is not null && !specificPipeline.UseGlobalThresholds ? specificPipeline.MaxExecutionCountWarning : (dfConfig?.MaxExecutionCountWarning ?? -1);
            // The maximum counts resolve like the other views: specific unless it uses globals,
            // then the factory value, then -1.
            var maxCountError = specificPipeline is not null && !specificPipeline.UseGlobalThresholds ? specificPipeline.MaxExecutionCountError : (dfConfig?.MaxExecutionCountError ?? -1);
            // A non-null specific value for the allowed breach count wins regardless of
            // UseGlobalThresholds.
            var allowedThresholdExceedCount = specificPipeline?.AllowedThresholdExceedCount ?? dfConfig?.AllowedThresholdExceedCount ?? -1;

            // Compute lookback time span
            var lookBackIntervalHistory = (options.LookBackInterval ?? (int)lookbackTimeSpan).ToString(System.Globalization.CultureInfo.InvariantCulture);

            // Compute interim status code
            var interimStatusCodeHistory = specificPipeline is not null && !specificPipeline.UseGlobalThresholds
                ? specificPipeline.InterimStatusCode
                : dfConfig?.InterimStatusCode ?? string.Empty;

            // Pipeline properties are null when the lookup failed or found no pipeline of that
            // name.
            var props = pipeline?.Properties;
            // Each parameter becomes a name, type and default-value row; missing type or default
            // gives empty text.
            var parameters = (props?.Parameters ?? new Dictionary<string, ParameterSpecification>()).Select(p => new { Name = p.Key, Type = p.Value.Type ?? string.Empty, DefaultValue = p.Value.DefaultValue?.ToString() ?? string.Empty }).ToList();
            // Variables are mapped the same way as parameters.
            var variables = (props?.Variables ?? new Dictionary<string, VariableSpecification>()).Select(v => new { Name = v.Key, Type = v.Value.Type ?? string.Empty, DefaultValue = v.Value.DefaultValue?.ToString() ?? string.Empty }).ToList();
            // Annotations are turned into strings, with null entries becoming empty strings.
            var annotations = props?.Annotations?.Select(a => a?.ToString() ?? string.Empty).ToList() ?? new List<string>();

            // Build portal URLs
            var dataFactoryPortalUrl = _portalLinkService.GetDataFactoryPortalUrl(subscription?.SubscriptionId, resourceGroupName, dataFactoryName) ?? string.Empty;
            // Both links fall back to empty strings when the link service returns null.
            var pipelinePortalUrl = _portalLinkService.GetPipelinePortalUrl(subscription?.SubscriptionId, resourceGroupName, dataFactoryName, resourceName) ?? string.Empty;

            // In failed-runs mode the header title changes to the failed-run variant; all other
            // header fields match the other views.
            var headerModel = new
            {
                ViewType = "History",
                ShowResourceIcon = false,
                MainHeaderTitleLink = dataFactoryPortalUrl,
                DataFactoryName = dataFactoryName,
                MainHeaderType = options.IsFailedRunsMode ? "Data Factory Pipeline - Failed Run" : "Data Factory Pipeline",
                MainHeaderTitle = resourceName,
                TenantId = subscription?.TenantId ?? string.Empty,
                MainHeaderTypeTitle = provisioningState,
                ResourceTypeDisplay = "Data factory (V2)",
                MainHeaderTypeLocationTitle = location,
                MainHeaderTypeLink = dataFactoryPortalUrl,
                CreatedTimeRaw = createdTime,
                CreatedTimeDisplay = string.IsNullOrEmpty(createdTime) ? string.Empty : (DateTimeOffset.TryParse(createdTime, out var createdTimeOffset) ? createdTimeOffset.UtcDateTime.ToString("g") : createdTime),
                SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                ResourceGroup = resourceGroupName,
                PublicNetworkAccess = publicNetworkAccess,
                Version = version,
                Tags = tags
            };

            // The latest run is taken from the filtered list, so in failed-runs mode or with a
            // text search it is the newest matching run, not necessarily the newest run overall.
            // IsDurationBreach is always false in this view.
            var pipelineDetailsForView = new
            {
                Name = resourceName,
                FolderName = props?.Folder?.Name ?? string.Empty,
                Description = props?.Description ?? string.Empty,
                IsDefaultPipeline = false,
                PipelinePortalUrl = pipelinePortalUrl,
                ActivityCount = props?.Activities?.Length ?? 0,
                Concurrency = props?.Concurrency,
                Parameters = parameters,
                Variables = variables,
                Annotations = annotations,
                LastRunStatusIcon = MapRunStatusIcon(latestRun?.Status),
                LastRunStatus = latestRun?.Status ?? string.Empty,
                LastRunStatusTitle = latestRun?.Status ?? string.Empty,
                LastRunId = latestRun?.RunId ?? string.Empty,
                LastRunDuration = FormatReadableDuration(latestRun?.DurationInMs),
                LastRunIsFailed = string.Equals(latestRun?.Status, "Failed", StringComparison.OrdinalIgnoreCase),
                HasFailedRun = string.Equals(latestRun?.Status, "Failed", StringComparison.OrdinalIgnoreCase),
                IsDurationBreach = false,
                InvokedBy = latestRun?.InvokedBy?.Name ?? string.Empty,
                LastRunInvokedBy = latestRun?.InvokedBy?.Name ?? string.Empty,
                LastRunStartRaw = latestRun is null ? string.Empty : latestRun.RunStart.ToString("u"),
                LastRunStartDisplay = latestRun is null ? string.Empty : latestRun.RunStart.ToString("g"),
                LastRunEndRaw = latestRun?.RunEnd?.ToString("u") ?? string.Empty,
                LastRunEndDisplay = latestRun?.RunEnd?.ToString("g") ?? string.Empty,
                DurationWarningDisplay = FormatThresholdDisplay(durationWarning),
                DurationErrorDisplay = FormatThresholdDisplay(durationError),
                LastRunMessage = string.Equals(latestRun?.Status, "Failed", StringComparison.OrdinalIgnoreCase) ? latestRun?.Message ?? string.Empty : string.Empty
            };

            // RecordOffset is set to the page number. The selected run-status option uses the same
            // fallback as the status filter. In failed-runs mode HideClearFilter is "hidden", and
            // BuildRunStatusOptions offers only the Error option.
            return Task.FromResult<object>(new
            {
                HeaderModel = headerModel,
                PipelineDetails = pipelineDetailsForView,
                RunHistory = runs,
                Pagination = new
                {
                    Pages = BuildPaginationPages(page, totalPages),
                    TotalResults = totalCount,
                    PageResultCount = pagedRuns.Count,
                    CurrentPage = page,
                    TotalPages = totalPages
                },
                // History component fields
                LookBackIntervals = BuildLookBackIntervals(lookBackIntervalHistory),
                RunStatusOptions = BuildRunStatusOptions(options.RunStatus ?? (options.IsFailedRunsMode ? 1 : -1), options.IsFailedRunsMode),
                RecordOffset = page,
                LogText = options.LogText ?? string.Empty,
                IsFailedRunsMode = options.IsFailedRunsMode,
                HideClearFilter = options.IsFailedRunsMode ? "hidden" : string.Empty,
                Thresholds = new
                {
                    ClearDateTimeUTC = specificPipeline?.ClearDateTimeUTC?.ToString("u") ?? string.Empty,
                    ClearDateTimeUTCDisplay = specificPipeline?.ClearDateTimeUTC?.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty,
                    Description = specificPipeline?.Description ?? string.Empty,
                    UseGlobalThresholds = (specificPipeline?.UseGlobalThresholds ?? true) ? "checked" : "",
                    EnableRunDurationTolerance = (specificPipeline?.EnableRunDurationTolerance ?? dfConfig?.EnableRunDurationTolerance ?? false) ? "checked" : "",
                    MinExecutionCountWarning = minExecutionCountWarning,
                    MinExecutionCountError = minExecutionCountError,
                    MaxExecutionCountWarning = maxCountWarning,
                    MaxExecutionCountError = maxCountError,
                    DurationWarning = durationWarning,
                    DurationError = durationError,
                    AllowedThresholdExceedCount = allowedThresholdExceedCount,
                    InterimStatusCodeOptions = BuildInterimStatusCodeOptions(interimStatusCodeHistory),
                    LookBackInterval = BuildLookBackIntervals(lookBackIntervalHistory)
                }
            });
        }
        catch (Exception ex)
        {
            // Logged with the pipeline name and rethrown unchanged.
            _logger.LogError(ex, "Error getting Pipeline history view model for {ResourceName}", resourceName);
            throw;
        }
    }

    #region Private Helpers

    /// <summary>
    /// Find subscription by subscription ID.
    /// </summary>
    private SubscriptionSettings? FindSubscription(string subscriptionId)
    {
        // Delegates the lookup by subscription id to AgentHelper, using the options monitor.
        return AgentHelper.GetSubscriptionById(subscriptionId, _settings);
    }

    /// <summary>
    /// Find subscription by display name.
    /// </summary>
    private SubscriptionSettings? FindSubscriptionByDisplayName(string displayName)
    {
        // Delegates the lookup by display name to AgentHelper, using the options monitor.
        return AgentHelper.GetSubscription(displayName, _settings);
    }

    /// <summary>
    /// Retrieves the DataFactoryConfiguration from the given subscription.
    /// </summary>
    /// <param name="subscription">The subscription settings.</param>
    /// <returns>The Data Factory configuration, or null if not available.</returns>
    private static DataFactoryConfiguration? FindDataFactoryConfig(SubscriptionSettings? subscription) => subscription?.DataFactories;

    /// <summary>
    /// Determines pipeline thresholds, using specific pipeline values when available.
    /// </summary>
    private static (int DurationWarning, int DurationError, int MinExecutionCountWarning, int MinExecutionCountError) GetPipelineThresholds(
        DataFactoryConfiguration? dfConfig, SpecificDataFactoryConfiguration? specificPipeline)
    {
        if (dfConfig is null)
        {
            // Without a factory config every threshold is 0, and because the callers ignore zero
            // duration thresholds, no duration evaluation is shown.
            return (0, 0, 0, 0);
        }

        // Specific values are used only when an entry exists and has opted out of global
        // thresholds.
        if (specificPipeline is not null && !specificPipeline.UseGlobalThresholds)
        {
            // All four values come from the specific entry together; there is no per-field
            // fallback to the factory level.
            return (specificPipeline.DurationWarning, specificPipeline.DurationError, specificPipeline.MinExecutionCountWarning, specificPipeline.MinExecutionCountError);
        }

        // Used when there is no specific entry or it uses global thresholds.
        return (dfConfig.DurationWarning, dfConfig.DurationError, dfConfig.MinExecutionCountWarning, dfConfig.MinExecutionCountError);
    }

    /// <summary>
    /// Maps a run status string to a Font Awesome icon class.
    /// </summary>
    private static string MapRunStatusIcon(string? status)
    {
        // Matched after lower-casing with the invariant culture. Null and any unlisted status,
        // including "Succeeded", get the default green check class.
        return status?.ToLowerInvariant() switch
        {
            "cancelled" => "far fa-fw fa-times-circle text-danger",
            "failed" => "far fa-fw fa-times-circle text-danger",
            "inprogress" => "far fa-fw fa-play",
            "queued" => "far fa-fw fa-line-height",
            "warning" => "far fa-exclamation-triangle text-warning",
            _ => "far fa-fw fa-circle-check text-success"
        };
    }

    /// <summary>
    /// Formats a nullable DurationInMs into a human-readable string.
    /// </summary>
    private static string FormatReadableDuration(int? durationInMs)
    {
        // Null and zero both give the literal "0".
        if (durationInMs is null or 0)
        {
            return "0";
        }

        // Rounding and wording come from the Floor and ToReadableString extensions on TimeSpan.
        return TimeSpan.FromMilliseconds(durationInMs.Value).Floor(1).ToReadableString(1);
    }

    /// <summary>
    /// Formats threshold minutes into a human-readable display value (e.g. "45m", "2h 30m").
    /// </summary>
    private static string FormatThresholdDisplay(int thresholdMinutes)
    {
        // Zero or negative input means no threshold is set.
        if (thresholdMinutes <= 0)
        {
            return "Not configured";
        }

        // The input is read as minutes here.
        var timeSpan = TimeSpan.FromMinutes(thresholdMinutes);
        if (timeSpan.TotalHours >= 1)
        {
            // Whole hours plus the remaining minutes: 150 gives "2h 30m" and 1500 gives "25h 0m",
            // because TotalHours is not capped at a day.
            return $"{(int)timeSpan.TotalHours}h {timeSpan.Minutes}m";
        }

        // Below one hour only the minutes are shown, so 45 gives "45m".
        return $"{timeSpan.Minutes}m";
    }

    /// <summary>
    /// Gets the run duration evaluation status icon title based on actual duration vs thresholds.
    /// </summary>
    private static string GetRunDurationEvaluationStatusIconTitle(TimeSpan? duration, TimeSpan? warningThreshold, TimeSpan? errorThreshold)
    {
        // Handle null duration or no thresholds configured
        if (duration is null || (warningThreshold is null && errorThreshold is null))
        {
            // This title is also used for a finished run when no thresholds are set, because
            // either condition takes this branch.
            return "Run In Progress";
        }

        // The error threshold is checked before the warning threshold, and reaching a threshold
        // exactly counts as exceeding it.
        if (errorThreshold.HasValue && duration.Value >= errorThreshold.Value)
        {
            // Shown when the duration reached the error threshold, whatever the warning threshold
            // is.
            return "Duration exceeds error threshold";
        }
        else if (warningThreshold.HasValue && duration.Value >= warningThreshold.Value)
        {
            // Shown when only the warning threshold was reached, or no error threshold is set.
            return "Duration exceeds warning threshold";
        }
        else
        {
            // Shown when the duration is below every configured threshold.
            return "Duration within acceptable limits";
        }
    }

    /// <summary>
    /// Gets the run duration evaluation status icon class based on actual duration vs thresholds.
    /// </summary>
    private static string GetRunDurationEvaluationStatusIconClass(TimeSpan? duration, TimeSpan? warningThreshold, TimeSpan? errorThreshold)
    {
        // Handle null duration or no thresholds configured
        if (duration is null || (warningThreshold is null && errorThreshold is null))
        {
            // Reuses the status icon map, so missing data shows the play icon used for in-progress
            // runs.
            return MapRunStatusIcon("InProgress");
        }

        if (errorThreshold.HasValue && duration.Value >= errorThreshold.Value)
        {
            // A reached error threshold gets the red failed-status icon.
            return MapRunStatusIcon("Failed");
        }
        else if (warningThreshold.HasValue && duration.Value >= warningThreshold.Value)
        {
            // A reached warning threshold gets the warning-status triangle.
            return MapRunStatusIcon("Warning");
        }
        else
        {
            // "Succeeded" is not in the map, so it falls to the default green check.
            return MapRunStatusIcon("Succeeded");
        }
    }

    /// <summary>
    /// Builds the LookBack Intervals list.
    /// </summary>
    private static List<object> BuildLookBackIntervals(string? selectedValue = null)
    {
        // The values are minute counts as text and must match the numeric LookbackTimeSpan values,
        // which the views turn into strings to pick the selected option.
        var intervals = new[]
        {
            (Value: "5", Text: "5 minutes", Title: "5 minutes"),
            (Value: "15", Text: "15 minutes", Title: "15 minutes"),
            (Value: "30", Text: "30 minutes", Title: "30 minutes"),
            (Value: "60", Text: "1 hour", Title: "1 hour"),
            (Value: "360", Text: "6 hours", Title: "6 hours"),
            (Value: "720", Text: "12 hours", Title: "12 hours"),
            (Value: "1440", Text: "1 day", Title: "1 day"),
            (Value: "10080", Text: "1 week", Title: "1 week"),
            (Value: "40320", Text: "4 weeks", Title: "4 weeks"),
        };

        // One option object per interval, in the order listed.
        return intervals.Select(i => (object)new
        {
            Value = i.Value,
            Text = i.Text,
            Title = i.Title,
            Selected = i.Value == (selectedValue ?? "15") ? "selected" : "",
        }).ToList();
    }

    /// <summary>
    /// Builds the Interim Status Code options.
    /// </summary>
    private static List<object> BuildInterimStatusCodeOptions(string? selectedValue = null)
    {
        // The two interim status codes the form offers.
        var codes = new[]
        {
            (Value: "OK", Text: "OK", Title: "OK"),
            (Value: "Warning", Text: "Warning", Title: "Warning"),
        };

        // One option per code.
        return codes.Select(c => (object)new
        {
            Value = c.Value,
            Text = c.Text,
            Title = c.Title,
            Selected = string.Equals(c.Value, selectedValue, StringComparison.OrdinalIgnoreCase) ? "selected" : "",
        }).ToList();
    }

    /// <summary>
    /// Builds the Run Status options.
    /// </summary>
    private static List<object> BuildRunStatusOptions(int selectedValue = -1, bool isFailedRunsMode = false)
    {
        // The numeric codes match the filter logic in the history view: 0 for Succeeded, 1 for
        // Failed and -1 for no status filter.
        var statuses = new List<(int Value, string Text)>
        {
            (0, "OK"),
            (1, "Error"),
            (-1, "All")
        };

        if (isFailedRunsMode)
        {
            // Failed-runs mode offers only the Error option.
            statuses = statuses.Where(status => status.Value == 1).ToList(); // Show only failed runs
        }

        // One option per remaining status; the selected one matches by exact number.
        return statuses.Select(s => (object)new
        {
            Value = s.Value,
            Title = string.Empty,
            Text = s.Text,
            Selected = s.Value == selectedValue ? "selected" : string.Empty
        }).ToList();
    }

    /// <summary>
    /// Gets the Run Group ID icon based on whether the run is part of a group.
    /// </summary>
    private static string GetRunGroupIcon(bool isPartOfGroup, bool isFirstInGroup)
    {
        // Three icons: the first run of a group, another member of a group, or a run with no
        // reruns on this page.
        return isPartOfGroup ? (isFirstInGroup ? "far fa-fw fa-square-dashed-circle-plus" : "far fa-fw fa-square-dashed") : "far fa-fw fa-repeat-1";
    }

    /// <summary>
    /// Gets the Run Group ID icon title.
    /// </summary>
    private static string GetRunGroupIconTitle(bool isPartOfGroup, bool isFirstInGroup, string? groupId)
    {
        // Same three cases as the icon. The group id is inserted as given, so a null id shows
        // empty quotes.
        return isPartOfGroup ? (isFirstInGroup ? $"Given the time internval; This is the parent run for a Group with Group Id: '{groupId}'" : $"Given the time internval; This rerun has a parent run with Group Id: '{groupId}'") : "Given the time internval; There are no reruns for this specific run entry";
    }

    /// <summary>
    /// Builds the pagination pages list.
    /// </summary>
    private static List<object> BuildPaginationPages(int currentPage, int totalPages)
    {
        // One entry is built per page, with no windowing.
        var pages = new List<object>();
        // Pages run from 1 to totalPages; with totalPages of 1 there is a single entry, and 0
        // gives none.
        for (int p = 1; p <= totalPages; p++)
        {
            // Only the current page gets "active"; when the current page is beyond totalPages, no
            // entry is active.
            pages.Add(new
            {
                Page = p,
                Text = p.ToString(),
                Active = p == currentPage ? "active" : ""
            });
        }

        // Returned in ascending page order.
        return pages;
    }

    #endregion
}

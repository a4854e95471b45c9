/*
 * Runs automatic repair actions for the resources that the resource manager returns. For each
 * resource, Run picks one auto-healing rule by its log-text filter, enforces the rule's retry
 * interval and attempt limit, and asks the resource's monitor agent to execute the rule's action.
 * It then saves the attempt through the auto-healing manager and writes an audit entry.
 * ExecuteAction maps the action's HTTP method to an agent call, sending either a JSON-style body
 * or a query string built from the resource. Agents that poll less often than once a minute are
 * collected during the loop and re-synced in parallel once every resource has been handled.
 */
using Flurl;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.StaticLoggerFactory;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.MonitoringServiceCore.Models;
using Gallerel.Service.MonitoringServiceCore.Syncers;

using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Service.MonitoringServiceCore.Helpers;

/// <summary>
/// AutoHealingsHelper
/// </summary>
public class AutoHealingsHelper
{
    private readonly AuditManager _auditManager;
    private readonly ResourceManager _resourceManager;
    private readonly AutoHealingManager _autoHealingManager;
    /// <summary>
    /// Used only after the resource loop, to resolve SourceSyncer and MonitorAgentManager for the
    /// follow-up syncs.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    /// <summary>
    /// Handed to a new ApiConnectionManagerCore for each resource that reaches the agent call.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutoHealingsHelper" /> class.
    /// </summary>
    /// <param name="auditManager">The audit manager.</param>
    /// <param name="resourceManager">The resource manager.</param>
    /// <param name="autoHealingManager">The auto healing manager.</param>
    /// <param name="serviceScopeFactory">The service scope factory.</param>
    /// <param name="httpClientFactory">The HTTP client factory.</param>
    public AutoHealingsHelper(AuditManager auditManager,
         ResourceManager resourceManager,
         AutoHealingManager autoHealingManager,
        IServiceScopeFactory serviceScopeFactory,
        IHttpClientFactory httpClientFactory)
    {
        _auditManager = auditManager;
        _resourceManager = resourceManager;
        _autoHealingManager = autoHealingManager;
        _serviceScopeFactory = serviceScopeFactory;
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Runs the auto-healings.
    /// </summary>
    /// <param name="logAuditHelper">The log audit helper.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public async Task Run(LogAuditHelper logAuditHelper, CancellationToken cancellationToken)
    {
        // Holds the message for the current outcome, which is written to both the logger and the
        // audit log.
        var verboseLevelAuditText = string.Empty;
        var resources = _resourceManager.GetAllWhereAutoHealingHasOccurred();

        if (resources.Count > 0)
        {
            // A set, so an agent with several healed resources is re-synced only once.
            var sourceIdsToSync = new HashSet<int>();

            // Taken once per run, so every interval check and every stored LastAttempt in this
            // pass uses the same instant.
            var currentDateTime = DateTime.UtcNow;

            var logger = GallerelLoggerFactory.CreateLogger(typeof(AutoHealingsHelper));

            foreach (var resource in resources)
            {
                // Find applicable healing based on filter of resource LogText.
                var matchedAutoHealing = GetMatchedAutoHealing(resource);

                // Any exception while handling one resource is caught below, so the remaining
                // resources are still processed.
                try
                {
                    // No matching healing.
                    if (matchedAutoHealing == null || matchedAutoHealing.IsActive == false)
                        continue;

                    // Check frequency, do not run a second attempt before timeInterval. 
                    if (matchedAutoHealing.LastAttempt.HasValue)
                    {
                        // Example: LastAttempt 10:00:00 and TimeInterval 300 skip the rule until
                        // 10:05:00. At exactly 10:05:00 the sum is not greater than now, so the
                        // attempt proceeds.
                        if (matchedAutoHealing.LastAttempt.Value.AddSeconds(matchedAutoHealing.TimeInterval) > currentDateTime)
                        {
                            // Too early.
                            continue;
                        }
                    }

                    // Check UsedAttempts vs Attempts
                    if (matchedAutoHealing.UsedAttempts < matchedAutoHealing.Attempts)
                    {
                        // Each connection targets the resource's own agent URL and authentication
                        // key.
                        var apiConnectionMonitoring = new ApiConnectionManagerCore(
                                _httpClientFactory, resource.MonitorAgent.ServiceURL, resource.MonitorAgent.AuthenticationKey);

                        // A dead agent skips the resource without using an attempt or changing the
                        // rule's state, so the rule is retried on a later run.
                        var serviceIsAlive = await apiConnectionMonitoring.IsAlive();

                        // Agent service is not alive.
                        if (serviceIsAlive == false)
                            continue;

                        // The category name may be null when the resource has no category.
                        var actions = await apiConnectionMonitoring.Actions(resource.Category?.Name);

                        // SingleOrDefault throws if more than one action has this id, and that
                        // exception ends in the catch block as a failed operation.
                        var action = actions.SingleOrDefault(a => a.ActionId == matchedAutoHealing.Action);

                        if (action is not null)
                        {
                            // A null response means the action's method was none of the four
                            // handled verbs.
                            var response = await ExecuteAction(resource, apiConnectionMonitoring, action);

                            // Agents with a polling interval above 60 are queued for an immediate
                            // sync, so the resource's state is rechecked without waiting for the
                            // next poll.
                            if (response is not null)
                            {
                                // If not running in realtime, recheck state afterwards.
                                if (resource.MonitorAgent.PollingInterval > 60)
                                    sourceIdsToSync.Add(resource.MonitorAgent.MonitorAgentId!.Value);

                                // UsedAttempts is incremented only on this success path. The error
                                // paths below record the attempt without consuming one.
                                matchedAutoHealing.UsedAttempts++;
                                matchedAutoHealing.LastAttempt = currentDateTime;
                                matchedAutoHealing.ResultMessage = response.Body;
                                matchedAutoHealing.State = AutoHealingState.SUCCESFUL;

                                // Persists the updated rule, tagged with the run's correlation id.
                                _autoHealingManager.Attempt(matchedAutoHealing, logAuditHelper.CorrelationId);

                                verboseLevelAuditText = $"Executed action '{action.DisplayName}' in an attempt to auto-heal the Resource: '{resource.Name}' ResourceId: {resource.ResourceId!.Value}, AutoHealingId: {matchedAutoHealing.AutoHealingId}, attempt {matchedAutoHealing.UsedAttempts} of {matchedAutoHealing.Attempts}";
                                logger.LogInformation(verboseLevelAuditText);

                                _auditManager.Save(
                                    logAuditHelper.CreateLog(verboseLevelAuditText, LogAuditStatus.Succeeded, LogAuditLevel.Information));

                                continue;
                            }

                            // Marks the rule as failed while leaving UsedAttempts and LastAttempt
                            // unchanged.
                            matchedAutoHealing.State = AutoHealingState.ERROR;

                            _autoHealingManager.Attempt(matchedAutoHealing, logAuditHelper.CorrelationId);

                            verboseLevelAuditText = $"Action '{action.DisplayName}' use a none implemented method '{action.Method}', could not auto heal the Resource: '{resource.Name}' ResourceId: {resource.ResourceId!.Value}, AutoHealingId: {matchedAutoHealing.AutoHealingId}";
                            logger.LogError(verboseLevelAuditText);

                            _auditManager.Save(
                                logAuditHelper.CreateLog(verboseLevelAuditText, LogAuditStatus.Failed, LogAuditLevel.Error));

                            continue;
                        }

                        // Reached when the agent lists no action with the rule's action id.
                        matchedAutoHealing.State = AutoHealingState.ERROR;

                        _autoHealingManager.Attempt(matchedAutoHealing, logAuditHelper.CorrelationId);

                        verboseLevelAuditText = $"Action '{matchedAutoHealing.ActionDisplayName}' with action id '{matchedAutoHealing.Action}' was not found as a valid action, could not auto heal the Resource: '{resource.Name}' ResourceId: {resource.ResourceId!.Value}, AutoHealingId: {matchedAutoHealing.AutoHealingId}";
                        logger.LogError(verboseLevelAuditText);

                        _auditManager.Save(
                            logAuditHelper.CreateLog(verboseLevelAuditText, LogAuditStatus.Failed, LogAuditLevel.Error));

                        continue;
                    }

                    // Reached only when UsedAttempts is not below Attempts. The state check means
                    // the warning is saved once. Example: with Attempts 3 and UsedAttempts 3, the
                    // first run sets ERROR and later runs pass over this block.
                    if (matchedAutoHealing.UsedAttempts == matchedAutoHealing.Attempts && matchedAutoHealing.State != AutoHealingState.ERROR)
                    {
                        matchedAutoHealing.State = AutoHealingState.ERROR;

                        _autoHealingManager.Attempt(matchedAutoHealing, logAuditHelper.CorrelationId);

                        verboseLevelAuditText = $"No attempts left, already used {matchedAutoHealing.UsedAttempts} of {matchedAutoHealing.Attempts} in a try to apply auto-healing on the Resource: '{resource.Name}' ResourceId: {resource.ResourceId!.Value}, AutoHealingId: {matchedAutoHealing.AutoHealingId}";
                        logger.LogWarning(verboseLevelAuditText);

                        _auditManager.Save(
                            logAuditHelper.CreateLog(verboseLevelAuditText, LogAuditStatus.Failed, LogAuditLevel.Warning));
                    }
                }
                catch (Exception ex)
                {
                    // Logs the exception with the resource and rule ids.
                    verboseLevelAuditText = $"Failed to execute an auto-healing operation on the Resource: '{resource.Name}' ResourceId: {resource.ResourceId!.Value}, AutoHealingId: {matchedAutoHealing!.AutoHealingId}";
                    logger.LogError(ex, verboseLevelAuditText);

                    _auditManager.Save(
                        logAuditHelper.CreateLog(verboseLevelAuditText, LogAuditStatus.Failed, LogAuditLevel.Error));
                }
            }

            // Run Resource State Check for sources with lower frequency.
            using var scope = _serviceScopeFactory.CreateScope();
            // Every sync resolves its services from the one scope created above. That scope is
            // disposed when Run returns, after all syncs have completed.
            await Parallel.ForEachAsync(sourceIdsToSync, async (sourceId, t) =>
            {
                var sourceSyncer = scope.ServiceProvider.GetRequiredService<SourceSyncer>();
                var monitorAgentManager = scope.ServiceProvider.GetRequiredService<MonitorAgentManager>();

                // The agent id comes from a resource's MonitorAgent, so the lookup result is
                // dereferenced without a null check.
                var monitorAgent = monitorAgentManager.GetById(sourceId, true)!;
                await sourceSyncer.Sync(monitorAgent, t, logAuditHelper);
            });
        }
    }

    /// <summary>
    /// Executes the action.
    /// </summary>
    /// <param name="resource">The resource.</param>
    /// <param name="apiConnectionMonitoring">The API connection monitoring.</param>
    /// <param name="action">The action.</param>
    private static async Task<ApiResponseCore?> ExecuteAction(Resource resource, ApiConnectionManagerCore apiConnectionMonitoring, Gallerel.Libraries.Models.Generic.Mustache.Actions.Action action)
    {
        ApiResponseCore? response = null;

        // string.Equals is ordinal and case-sensitive, so a method such as "post" matches no
        // branch and the method returns null.
        if (action.Method.Equals("POST"))
        {
            var actionBody = CreateActionBodyFromResource(resource);
            // POST and PUT send the resource's names in a body, while DELETE and GET send them as
            // a query string.
            response = await apiConnectionMonitoring.PostAction(action.Name, actionBody);
        }
        else if (action.Method.Equals("PUT"))
        {
            var actionBody = CreateActionBodyFromResource(resource);
            response = await apiConnectionMonitoring.PutAction(action.Name, actionBody);
        }
        else if (action.Method.Equals("DELETE"))
        {
            var queryString = CreateQueryString(resource);
            response = await apiConnectionMonitoring.DeleteAction(action.Name, queryString);
        }
        else if (action.Method.Equals("GET"))
        {
            var queryString = CreateQueryString(resource);
            response = await apiConnectionMonitoring.GetAction(action.Name, queryString.ToString());
        }

        // Null when no branch matched; Run treats that as an unimplemented method.
        return response;
    }

    /// <summary>
    /// Creates the query string.
    /// </summary>
    /// <param name="resource">The resource.</param>
    private static string CreateQueryString(Resource resource)
    {
        StringBuilder sb = new StringBuilder();

        // resourceName always comes first, so the optional parameters can be prefixed with '&'.
        // Example: resource "web" in category "IIS" with no application gives
        // "resourceName=web&categoryName=IIS".
        sb.Append("resourceName=").Append(Url.Encode(resource.Name));

        if (resource.Category != null)
            sb.Append("&categoryName=").Append(Url.Encode(resource.Category.Name));

        if (resource.Application != null)
            sb.Append("&applicationName=").Append(Url.Encode(resource.Application.Name));

        return sb.ToString();
    }

    /// <summary>
    /// Creates the action body from resource.
    /// </summary>
    /// <param name="resource">The resource.</param>
    private static ActionBody CreateActionBodyFromResource(Resource resource)
    {
        // categoryName and applicationName stay unset when the resource has no category or
        // application.
        var actionBody = new ActionBody
        {
            resourceName = resource.Name,
        };

        if (resource.Category != null)
            actionBody.categoryName = resource.Category.Name;

        if (resource.Application != null)
            actionBody.applicationName = resource.Application.Name;

        return actionBody;
    }

    /// <summary>
    /// Gets the matched auto healing.
    /// </summary>
    /// <param name="resource">The resource.</param>
    private static AutoHealing? GetMatchedAutoHealing(Resource resource)
    {
        // Loop through the auto-healings of this Resource, break of first match.
        foreach (var ah in resource.AutoHealings.OrderByDescending(ah => ah.Filter))
        {
            // No filter for this healing, always match.
            if (string.IsNullOrEmpty(ah.Filter))
                return ah;

            // Filters are tried in descending string order. Null and empty filters sort lowest, so
            // they come last and an unfiltered rule acts only as a fallback. Contains is ordinal
            // and case-sensitive, and only the filter is trimmed. Example: the filter " timeout "
            // matches the LogText "Connection timeout".
            if (resource.LogText.Contains(ah.Filter.Trim()) == false)
                continue;

            return ah;
        }

        // Returned when the resource has no auto-healings or no filter occurs in its log text; Run
        // then skips the resource.
        return null;
    }
}

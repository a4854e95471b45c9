/*
 * Synchronizes one Monitoring Agent. It asks the agent for its source and marks the agent alive or
 * unreachable. When the reply is new, it saves the agent's own details and brings the stored
 * categories, applications and resources into line with the reply. The ETag stored per agent
 * decides whether a reply is new; it is cleared on failure and replaced only after every write has
 * gone through. All database work runs on managers from one scope created per call.
 */
using System.Net;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.MonitoringServiceCore.Helpers;

namespace Gallerel.Service.MonitoringServiceCore.Syncers;

/// <summary>
/// Reads a Monitoring Agent's `source` route (agent URL plus route, X-ApiKey header) and stores its
/// categories, applications and resource states. The alarms for changed states are raised later by
/// the NotificationSyncer. A singleton: the managers come from a scope per sync.
/// </summary>
public class SourceSyncer(ILogger<SourceSyncer> logger, IHttpClientFactory httpClientFactory, IServiceScopeFactory serviceScopeFactory, SourceETagHelper sourceETagHelper)
{
    public const string SourceRoute = "source";

    public async Task Sync(MonitorAgent monitorAgent, CancellationToken cancellationToken, LogAuditHelper logAuditHelper = null)
    {
        logAuditHelper ??= new LogAuditHelper("Monitoring Service", "Source Synchronizer", null);
        logAuditHelper.StartTimer();
        Guid correlationId = logAuditHelper.CorrelationId;
        // Throws if the agent has no id, so only agents that are already stored can be synced.
        var monitorAgentId = monitorAgent.MonitorAgentId!.Value;

        var apiConnectionManager = new ApiConnectionManagerCore(httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);
        // Without a Timeout on the agent, the connection manager keeps its own default.
        if (monitorAgent.Timeout.HasValue)
        {
            apiConnectionManager.Timeout = monitorAgent.Timeout.Value;
        }

        var response = await apiConnectionManager.GetRequest(SourceRoute);
        // The token is not passed to the request; it is checked once the reply is in, before
        // anything is written.
        cancellationToken.ThrowIfCancellationRequested();

        // 304 without a stored ETag: the agent's first collection is still pending.
        if (response.StatusCode == HttpStatusCode.NotModified)
        {
            logger.LogDebug("Monitoring Agent '{monitorAgentName}' has no source yet", monitorAgent.Name);
            // Returns before the scope is created, leaving the alive status and the stored ETag as
            // they were.
            return;
        }

        using var scope = serviceScopeFactory.CreateScope();
        var monitorAgentManager = scope.ServiceProvider.GetRequiredService<MonitorAgentManager>();
        var resourceManager = scope.ServiceProvider.GetRequiredService<ResourceManager>();

        // A wrong address, a refused key or any other failure marks every resource of the agent.
        if (response.Exception != null || response.StatusCode != HttpStatusCode.OK)
        {
            // Dropping the ETag makes the next successful reply be stored in full, even if the
            // agent repeats its old ETag.
            sourceETagHelper.RemoveETag(monitorAgentId);
            // With no exception and a 401 reply, the message ends in '401 Unauthorized'.
            var logText = $"The Monitoring Agent '{monitorAgent.Name}' at '{monitorAgent.ServiceURL}' did not answer the source request: {response.Exception?.Message ?? $"{(int)response.StatusCode} {response.StatusCode}"}";
            monitorAgentManager.AliveStatus(monitorAgent, false);
            resourceManager.SetStatusCodeAndLogTextByMonitorAgentId(monitorAgentId, MonitorStatusCode.CONNECTION_ERROR, logText, MonitorConnectionErrorCode.MonitorAgentNotAvailable, correlationId);
            // Thrown after the statuses are written, so the caller sees the failure while the
            // database already records it.
            throw new HttpRequestException(logText, response.Exception);
        }

        // Set before the ETag check, so an unchanged reply still marks the agent alive.
        monitorAgentManager.AliveStatus(monitorAgent, true);

        // The same ETag as the stored reply: nothing changed on the agent.
        string eTag = null;
        // A missing header or null Headers leaves eTag null; the reply is then always processed
        // and no ETag is stored.
        if (response.Headers?.TryGetValue("ETag", out eTag) == true && eTag == sourceETagHelper.GetETag(monitorAgentId))
        {
            return;
        }

        var sourceDto = JsonConvert.DeserializeObject<SourceDto>(response.Body);
        var sourceHelper = scope.ServiceProvider.GetRequiredService<SourceHelper>();
        // Receives the agent's current IsSupportingMetrics, before the reply's value replaces it
        // below.
        var externalSource = sourceHelper.MapJsonResponseToMonitorAgentModel(monitorAgent, sourceDto, logAuditHelper, monitorAgent.IsSupportingMetrics);

        monitorAgent.Environment = externalSource.Environment;
        monitorAgent.Server = externalSource.Server;
        monitorAgent.Version = externalSource.Version;
        monitorAgent.AgentType = externalSource.AgentType;
        monitorAgent.IsSupportingMetrics = externalSource.IsSupportingMetrics;
        monitorAgent.IsSupportingDynamicValues = externalSource.IsSupportingDynamicValues;
        monitorAgentManager.SaveSync(monitorAgent, correlationId);

        var categoryManager = scope.ServiceProvider.GetRequiredService<CategoryManager>();
        monitorAgent.Categories = categoryManager.GetByMonitorAgentId(monitorAgentId).ToList();
        // Deletes, updates and inserts run in that order against the categories just loaded; the
        // reload afterwards picks up the rows inserted here before
        // UpdateExternalSourceWithCategories is given them.
        sourceHelper.GetCategoriesToDelete(monitorAgent, externalSource).ForEach(c => categoryManager.Delete(c, correlationId));
        sourceHelper.GetCategoriesToUpdate(monitorAgent, externalSource).ForEach(c => categoryManager.Update(c, correlationId));
        sourceHelper.GetCategoriesToInsert(monitorAgent, externalSource).ForEach(c => categoryManager.Insert(c, correlationId));
        monitorAgent.Categories = categoryManager.GetByMonitorAgentId(monitorAgentId).ToList();
        sourceHelper.UpdateExternalSourceWithCategories(monitorAgent, externalSource);

        // Applications follow the same pattern and come after the categories step has updated
        // externalSource.
        var applicationManager = scope.ServiceProvider.GetRequiredService<ApplicationManager>();
        monitorAgent.Applications = applicationManager.GetByMonitorAgentId(monitorAgentId).ToList();
        sourceHelper.GetApplicationsToDelete(monitorAgent, externalSource).ForEach(a => applicationManager.Delete(a, correlationId));
        sourceHelper.GetApplicationsToUpdate(monitorAgent, externalSource).ForEach(a => applicationManager.Update(a, correlationId));
        sourceHelper.GetApplicationsToInsert(monitorAgent, externalSource).ForEach(a => applicationManager.Insert(a, correlationId));
        monitorAgent.Applications = applicationManager.GetByMonitorAgentId(monitorAgentId).ToList();
        sourceHelper.UpdateExternalSourceWithApplications(monitorAgent, externalSource);

        monitorAgent.Resources = resourceManager.GetByMonitorAgentId(monitorAgentId);
        // Resources are compared against the list loaded just above and written in bulk, in
        // delete, update, insert order.
        resourceManager.BulkDelete(sourceHelper.GetResourcesToDelete(monitorAgent, externalSource), correlationId);
        resourceManager.BulkUpdate(sourceHelper.GetResourcesToUpdate(monitorAgent, externalSource), correlationId);
        resourceManager.BulkInsert(sourceHelper.GetResourcesToInsert(monitorAgent, externalSource), correlationId);

        if (eTag != null)
        {
            // Stored last: if any write above throws, the old ETag stays and the next sync
            // processes the reply again.
            sourceETagHelper.SetETag(monitorAgentId, eTag);
        }

        logger.LogDebug("Stored the source of Monitoring Agent '{monitorAgentName}': {source}", monitorAgent.Name, sourceDto);
    }
}

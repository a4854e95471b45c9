/*
 * Runs a remote action on a resource's monitoring agent and returns the file the agent sends back.
 * GetTransferAsync checks the resource, the agent and its authentication, and writes an audit
 * entry before contacting the agent and another for each outcome. It then hands the body to
 * ParseTransfer, which decodes the collection+json Transfer item. Failures come back as a
 * RemoteActionTransferResult with an HTTP-style status code rather than being thrown, except for a
 * blank action name or cancellation.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Utils.Helpers;

namespace Gallerel.WebAPICore.Services.Monitoring;

/// <summary>
/// The outcome of a remote action the monitor answered with a file, read from the
/// collection+json <c>Transfer</c> item.
/// </summary>
/// <param name="Succeeded">True when <paramref name="Content"/> holds the file.</param>
/// <param name="StatusCode">The HTTP status describing the outcome.</param>
/// <param name="Name">The file name the agent suggests.</param>
/// <param name="ContentType">The content type the agent reported.</param>
/// <param name="Content">The artifact bytes, already decoded from base64.</param>
/// <param name="Error">Why <paramref name="Succeeded"/> is false.</param>
public sealed record RemoteActionTransferResult(
    bool Succeeded,
    int StatusCode,
    string? Name,
    string? ContentType,
    byte[]? Content,
    string? Error)
{
    /// <summary>
    /// Builds a failed result with no name, content type or content; callers choose the HTTP status
    /// to report.
    /// </summary>
    public static RemoteActionTransferResult Failed(int statusCode, string error) =>
        new(false, statusCode, null, null, null, error);
}

/// <summary>
/// The Web API's side of a remote action: it finds the Monitoring Agent for a resource,
/// calls the agent's <c>GetAction</c> endpoint, and turns the reply into a file.
/// </summary>
public sealed class RemoteActionInvoker : IRemoteActionInvoker
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ResourceManager _resources;
    private readonly MonitorAgentManager _monitorAgents;
    private readonly AuditManager _audit;
    private readonly ILogger<RemoteActionInvoker> _logger;

    /// <summary>
    /// Every dependency is required, and a null one throws at construction.
    /// </summary>
    public RemoteActionInvoker(
        IHttpClientFactory httpClientFactory,
        ResourceManager resources,
        MonitorAgentManager monitorAgents,
        AuditManager audit,
        ILogger<RemoteActionInvoker> logger)
    {
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _resources = resources ?? throw new ArgumentNullException(nameof(resources));
        _monitorAgents = monitorAgents ?? throw new ArgumentNullException(nameof(monitorAgents));
        _audit = audit ?? throw new ArgumentNullException(nameof(audit));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public async Task<RemoteActionTransferResult> GetTransferAsync(int resourceId, string actionName, string? identifier, CancellationToken ct = default)
    {
        // A blank action name is the only input that throws; failed lookups below return 404 or
        // 400 results instead.
        if (string.IsNullOrWhiteSpace(actionName))
            throw new ArgumentException("An action name is required.", nameof(actionName));

        var resource = _resources.GetById(resourceId);
        if (resource?.ResourceId == null)
            return RemoteActionTransferResult.Failed(404, $"Resource {resourceId} does not exist.");

        if (resource.MonitorAgent?.MonitorAgentId == null)
            return RemoteActionTransferResult.Failed(400, $"Resource '{resource.Name}' has no Monitoring Agent.");

        // Fetches the agent with its authentication key included, because the connection below is
        // opened with that key.
        var agent = _monitorAgents.GetById(resource.MonitorAgent.MonitorAgentId!.Value, shouldReturnAuthenticationKeyIfSetAndEnabled: true);
        if (agent == null)
            return RemoteActionTransferResult.Failed(404, $"The Monitoring Agent of Resource '{resource.Name}' does not exist.");

        // Remote Actions are only sent to agents secured with authentication.
        if (agent.AuthenticationEnabled == false)
            return RemoteActionTransferResult.Failed(400, $"Monitoring Agent '{agent.Name}' is not secured with authentication; Remote Actions require it.");

        // The same helper instance creates the start entry and every outcome entry below, so they
        // share this correlation ID.
        var audit = new LogAuditHelper("Web API", "Execute Remote Action (generator)", $"Resource: {resource.Name} ({resourceId}), Monitoring Agent: {agent.Name}")
        {
            CorrelationId = SequentialGuid.NewSequentialGuid()
        };
        audit.StartTimer();
        var operation = $"Execute Remote Action '{actionName}' (identifier '{identifier}') on Resource '{resource.Name}' (ID: {resourceId}) through Monitoring Agent '{agent.Name}' for a generator run";
        // The start entry is saved with Undefined status before any network call, so every attempt
        // is recorded before the agent is contacted.
        _audit.Save(audit.CreateLog(operation, LogAuditStatus.Undefined, LogAuditLevel.Information));

        try
        {
            var connection = new ApiConnectionManagerCore(_httpClientFactory, agent.ServiceURL!, agent.AuthenticationKey);
            // An unreachable agent is reported as 503, and the action is never sent.
            if (await connection.IsAlive() == false)
            {
                _audit.Save(audit.CreateLog($"{operation}: the Monitoring Agent is offline", LogAuditStatus.Failed, LogAuditLevel.Warning));
                return RemoteActionTransferResult.Failed(503, $"Monitoring Agent '{agent.Name}' is offline.");
            }

            // The agent resolves the action from these filters.
            var request =
                $"{actionName}" +
                $"?resourceName={Uri.EscapeDataString(resource.Name ?? string.Empty)}" +
                $"&categoryName={Uri.EscapeDataString(resource.Category?.Name ?? string.Empty)}" +
                $"&applicationName={Uri.EscapeDataString(resource.Application?.Name ?? string.Empty)}" +
                $"&identifier={Uri.EscapeDataString(identifier ?? string.Empty)}";

            // Cancellation is checked only here, just before sending; GetAction itself receives no
            // token.
            ct.ThrowIfCancellationRequested();
            var response = await connection.GetAction(request);
            // A null response becomes 502, since the agent gave no status to pass on.
            if (response == null)
            {
                _audit.Save(audit.CreateLog($"{operation}: no response", LogAuditStatus.Failed, LogAuditLevel.Error));
                return RemoteActionTransferResult.Failed(502, $"Monitoring Agent '{agent.Name}' gave no response to '{actionName}'.");
            }

            // A non-OK status or a captured exception both count as failure, and the agent's own
            // status code is passed through to the result.
            if (response.StatusCode != System.Net.HttpStatusCode.OK || response.Exception != null)
            {
                // The error text prefers the agent's collection+json message, then the exception
                // message, then the status name. A 404 is audited as a warning and anything else
                // as an error.
                var error = AgentError(response) ?? response.Exception?.Message ?? response.StatusCode.ToString();
                _audit.Save(audit.CreateLog($"{operation}: {error}", LogAuditStatus.Failed,
                    response.StatusCode == System.Net.HttpStatusCode.NotFound ? LogAuditLevel.Warning : LogAuditLevel.Error));
                return RemoteActionTransferResult.Failed((int)response.StatusCode, error);
            }

            var transfer = ParseTransfer(response.Body, actionName, agent.Name);
            // On success the audit entry records the file name and byte count. Content is non-null
            // here because ParseTransfer reports success only with decoded bytes.
            _audit.Save(audit.CreateLog($"{operation}{(transfer.Succeeded ? $": {transfer.Name} ({transfer.Content!.Length} bytes)" : $": {transfer.Error}")}",
                transfer.Succeeded ? LogAuditStatus.Success : LogAuditStatus.Failed,
                transfer.Succeeded ? LogAuditLevel.Information : LogAuditLevel.Error));
            return transfer;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any other exception is logged and audited and becomes a 500 result. The filter
            // excludes OperationCanceledException, so cancellation still propagates to the caller.
            _logger.LogError(ex, "Remote Action '{Action}' on Resource {ResourceId} through Monitoring Agent '{Agent}' failed.", actionName, resourceId, agent.Name);
            _audit.Save(audit.CreateLog($"{operation}: {ex.Message}", LogAuditStatus.Failed, LogAuditLevel.Error));
            return RemoteActionTransferResult.Failed(500, ex.Message);
        }
    }

    /// <summary>
    /// Reads the collection+json <c>Transfer</c> item an action answer is serialised with.
    /// </summary>
    public static RemoteActionTransferResult ParseTransfer(string body, string actionName, string agentName)
    {
        // A malformed reply maps to 502, because the agent answered but not with a usable
        // Transfer.
        if (string.IsNullOrWhiteSpace(body))
            return RemoteActionTransferResult.Failed(502, $"Monitoring Agent '{agentName}' answered '{actionName}' with an empty body.");

        JObject document;
        try
        {
            document = JObject.Parse(body);
        }
        catch (JsonException ex)
        {
            return RemoteActionTransferResult.Failed(502, $"Monitoring Agent '{agentName}' answered '{actionName}' with something that is not JSON: {ex.Message}");
        }

        // A failure reported as a collection+json error.
        var error = document.SelectToken("Collection.Error.Message") ?? document.SelectToken("collection.error.message");
        // Both PascalCase and camelCase paths are tried, so either casing is accepted. An error
        // reported by the agent becomes a 500 result.
        if (error != null)
            return RemoteActionTransferResult.Failed(500, error.ToString());

        // Only the first item's Data object is read, and any further items are ignored.
        var item = document.SelectToken("Collection.Items[0].Data") ?? document.SelectToken("collection.items[0].data");
        if (item == null)
            return RemoteActionTransferResult.Failed(502, $"Monitoring Agent '{agentName}' answered '{actionName}' without a Transfer item.");

        var content = item.Value<string>("Content") ?? item.Value<string>("content");
        if (string.IsNullOrEmpty(content))
            return RemoteActionTransferResult.Failed(502, $"Monitoring Agent '{agentName}' answered '{actionName}' with an empty Transfer.");

        byte[] bytes;
        try
        {
            // Content is base64 text; invalid base64 raises FormatException, which is caught
            // below.
            bytes = Convert.FromBase64String(content);
        }
        catch (FormatException)
        {
            return RemoteActionTransferResult.Failed(502, $"Monitoring Agent '{agentName}' answered '{actionName}' with a Transfer whose content is not base64.");
        }

        // Name and ContentType stay null when absent, since only Content is required.
        return new RemoteActionTransferResult(
            true,
            200,
            item.Value<string>("Name") ?? item.Value<string>("name"),
            item.Value<string>("ContentType") ?? item.Value<string>("contentType"),
            bytes,
            null);
    }

    /// <summary>
    /// Reads the collection+json error message from the response body, if any.
    /// </summary>
    private static string? AgentError(ApiResponseCore response)
    {
        // Unlike ParseTransfer, this reads only the PascalCase path. An empty or non-JSON body
        // yields null, so the caller falls back to other error text.
        if (string.IsNullOrWhiteSpace(response.Body))
            return null;

        try
        {
            return JObject.Parse(response.Body).SelectToken("Collection.Error.Message")?.ToString();
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

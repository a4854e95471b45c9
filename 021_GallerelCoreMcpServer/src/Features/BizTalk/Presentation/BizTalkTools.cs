using Microsoft.AspNetCore.Authorization;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

using ModelContextProtocol.Server;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.BizTalk.Application;
using Gallerel.Core.McpServer.Tools;

using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.BizTalk.Presentation;

/// <summary>
/// MCP tools for BizTalk capability status and environment discovery.
/// Requires Policy.Repository.Read.
/// </summary>
[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("biztalk")]
internal sealed class BizTalkTools
{
    private readonly IBizTalkToolService _service;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILogger<BizTalkTools> _logger;

    /// <summary>
    /// Dependencies are stored as injected. The constructor does not check them for null.
    /// </summary>
    public BizTalkTools(
        IBizTalkToolService service,
        IHttpContextAccessor httpContextAccessor,
        ILogger<BizTalkTools> logger)
    {
        _service = service;
        _httpContextAccessor = httpContextAccessor;
        _logger = logger;
    }

    /// <summary>Returns BizTalk capability status for the current user.</summary>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns the BizTalk AI capability status: feature flag state, administrator status, " +
                 "discovered environments, whether environment selection is required, and per-environment " +
                 "warnings for inactive/deleted configs. Use to determine if BizTalk AI tools are available and ready.")]
    public async Task<object> GetBizTalkCapabilityStatus(CancellationToken ct = default)
    {
        try
        {
            // Each null-conditional step matters. Outside an HTTP request HttpContext is null, and
            // an unauthenticated identity has a null Name. Either case yields an empty user name,
            // never null.
            var userName = _httpContextAccessor.HttpContext?.User?.Identity?.Name ?? string.Empty;

            var result = await _service
                .GetCapabilityStatusAsync(userName, ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get BizTalk capability status");
            // The new exception carries no inner exception and only a fixed message. Service
            // details reach only the log written above, never the MCP caller. Attaching ex here
            // would expose them to the client.
            throw new InvalidOperationException(
                "Failed to retrieve BizTalk capability status. Please try again.");
        }
    }

    /// <summary>Lists all active BizTalk environments.</summary>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns all active BizTalk environments with their LogAgentValueId, LogAgentName, " +
                 "EnvironmentDisplayName, and MGMT/DTA server and database targets. " +
                 "Use to list available BizTalk environments for environment selection.")]
    public async Task<object> ListBizTalkEnvironments(
        CancellationToken ct = default)
    {
        // This tool has no arguments to validate, so the whole body sits in the try block.
        try
        {
            var result = await _service
                .ListEnvironmentsAsync(ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to list BizTalk environments");
            throw new InvalidOperationException(
                "Failed to list BizTalk environments. Please try again.");
        }
    }

    /// <summary>Lists BizTalk applications.</summary>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="take">Number of rows to return (max 200). Default 50.</param>
    /// <param name="skip">Number of rows to skip. Default 0.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists BizTalk applications with name, description, artifact counts " +
                 "(receive ports, receive locations, send ports, send port groups, orchestrations, maps, " +
                 "schemas, pipelines, assemblies), and referenced application count. " +
                 "Supports paging. When multiple BizTalk environments exist, specify logAgentValueId to select one.")]
    public async Task<object> ListBizTalkApplications(
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        try
        {
            // take and skip pass through unchecked. The 200-row ceiling in the description is not
            // enforced in this method.
            var result = await _service
                .ListBizTalkApplicationsAsync(logAgentValueId, take, skip, ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to list BizTalk applications");
            throw new InvalidOperationException(
                "Failed to list BizTalk applications. Please try again.");
        }
    }

    /// <summary>Searches BizTalk applications by partial name.</summary>
    /// <param name="term">Partial application name to search for.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="take">Number of rows to return (max 200). Default 50.</param>
    /// <param name="skip">Number of rows to skip. Default 0.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Searches BizTalk applications by partial name match. " +
                 "Returns the same response shape as ListBizTalkApplications " +
                 "(name, description, artifact counts, referenced application count). " +
                 "When multiple BizTalk environments exist, specify logAgentValueId to select one.")]
    public async Task<object> SearchBizTalkApplications(
        [Description("Partial application name to search for")] string term,
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // Validation sits before the try block. Its message therefore reaches the caller as
        // written, instead of being caught, logged and replaced by the generic failure message. A
        // whitespace-only term fails here too.
        if (string.IsNullOrWhiteSpace(term))
        {
            throw new InvalidOperationException(
                "Search term is required.");
        }

        try
        {
            var result = await _service
                .SearchBizTalkApplicationsAsync(
                    logAgentValueId, term.Trim(), take, skip, ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to search BizTalk applications for term '{Term}'",
                term);
            throw new InvalidOperationException(
                "Failed to search BizTalk applications. Please try again.");
        }
    }

    /// <summary>Gets a BizTalk application overview.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns a detailed overview of a single BizTalk application including metadata, " +
                 "artifact counts (receive ports, receive locations, send ports, send port groups, " +
                 "orchestrations, maps, schemas, pipelines, assemblies), referenced application count, " +
                 "and orchestration status summary. " +
                 "When multiple BizTalk environments exist, specify logAgentValueId to select one.")]
    public async Task<object> GetBizTalkApplicationOverview(
        [Description("Exact name of the BizTalk application")] string applicationName,
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        CancellationToken ct = default)
    {
        // Same pre-try validation as every application-scoped tool. A null, empty or blank name
        // ends with "Application name is required." and the service is never called.
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .GetBizTalkApplicationOverviewAsync(
                    logAgentValueId, applicationName.Trim(), ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to get BizTalk application overview for '{ApplicationName}'",
                applicationName);
            // This message interpolates the raw, untrimmed applicationName, so the caller sees its
            // own input echoed back.
            throw new InvalidOperationException(
                $"Failed to retrieve BizTalk application overview for '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Gets enriched BizTalk endpoints with Gallerel correlation data.</summary>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns BizTalk endpoints enriched with Gallerel correlation data: " +
                 "BizTalkTrackingFlags, DefaultMessageType (with normalization note for generic BizTalk labels), " +
                 "LogAgentSource, LogPoints rollup (Count, FirstSeen, LastSeen), possiblyDead flag, and a four-dimension artifact status. " +
                 "Gallerel-normalized names are the primary identifiers. " +
                 "When multiple BizTalk environments exist, specify logAgentValueId to select one.")]
    public async Task<object> GetBizTalkEndPoints(
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        CancellationToken ct = default)
    {
        // With logAgentValueId null, environment selection is left to the service. The tool
        // descriptions say omission is meant for a single active environment.
        try
        {
            var result = await _service
                .GetBizTalkEndPointsAsync(logAgentValueId, ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get enriched BizTalk endpoints");
            throw new InvalidOperationException(
                "Failed to retrieve enriched BizTalk endpoints. Please try again.");
        }
    }

    /// <summary>Gets enriched BizTalk message types with Gallerel correlation data.</summary>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns BizTalk message types enriched with Gallerel correlation data: " +
                 "LogPoints usage rollups (Count, FirstSeen, LastSeen), related endpoint count, " +
                 "and a messageTypeNormalizationNote for generic BizTalk labels " +
                 "(e.g., Unparsed Interchange, Serialized Interchange, Any#Root). " +
                 "Gallerel-normalized names are the primary identifiers. " +
                 "When multiple BizTalk environments exist, specify logAgentValueId to select one.")]
    public async Task<object> GetBizTalkMessageTypes(
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        CancellationToken ct = default)
    {
        try
        {
            var result = await _service
                .GetBizTalkMessageTypesAsync(logAgentValueId, ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get enriched BizTalk message types");
            throw new InvalidOperationException(
                "Failed to retrieve enriched BizTalk message types. Please try again.");
        }
    }

    /// <summary>Lists receive ports for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="take">Number of rows to return (max 200). Default 50.</param>
    /// <param name="skip">Number of rows to skip. Default 0.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists BizTalk receive ports for a given application with name, description, " +
                 "two-way flag, authentication, and receive location count. " +
                 "Supports paging and optional inclusion of referenced application artifacts.")]
    public async Task<object> ListBizTalkReceivePorts(
        [Description("Exact name of the BizTalk application")] string applicationName,
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        [Description("Include artifacts from referenced applications")] bool includeReferencedApplications = false,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            // Argument order here (name, environment, flag, paging) differs from
            // ListBizTalkApplicationsAsync, which puts logAgentValueId first. Check the parameter
            // order when copying calls between tools.
            var result = await _service
                .ListBizTalkReceivePortsAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    take, skip, ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to list BizTalk receive ports for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                "Failed to list BizTalk receive ports. Please try again.");
        }
    }

    /// <summary>Lists receive locations for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="take">Number of rows to return (max 200). Default 50.</param>
    /// <param name="skip">Number of rows to skip. Default 0.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists BizTalk receive locations for a given application with name, receive port name, " +
                 "address, transport type, primary/enabled flags, and pipeline names. " +
                 "Supports paging and optional inclusion of referenced application artifacts.")]
    public async Task<object> ListBizTalkReceiveLocations(
        [Description("Exact name of the BizTalk application")] string applicationName,
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        [Description("Include artifacts from referenced applications")] bool includeReferencedApplications = false,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .ListBizTalkReceiveLocationsAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    take, skip, ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to list BizTalk receive locations for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                "Failed to list BizTalk receive locations. Please try again.");
        }
    }

    /// <summary>Lists send ports for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="take">Number of rows to return (max 200). Default 50.</param>
    /// <param name="skip">Number of rows to skip. Default 0.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists BizTalk send ports for a given application with name, description, " +
                 "status (Bound/Stopped/Started), dynamic flag, transport addresses and types, " +
                 "and pipeline names. Supports paging and optional inclusion of referenced application artifacts.")]
    public async Task<object> ListBizTalkSendPorts(
        [Description("Exact name of the BizTalk application")] string applicationName,
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        [Description("Include artifacts from referenced applications")] bool includeReferencedApplications = false,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .ListBizTalkSendPortsAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    take, skip, ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to list BizTalk send ports for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                "Failed to list BizTalk send ports. Please try again.");
        }
    }

    /// <summary>Lists send port groups for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="take">Number of rows to return (max 200). Default 50.</param>
    /// <param name="skip">Number of rows to skip. Default 0.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists BizTalk send port groups for a given application with name, description, " +
                 "status, and member send port count. Supports paging and optional inclusion " +
                 "of referenced application artifacts.")]
    public async Task<object> ListBizTalkSendPortGroups(
        [Description("Exact name of the BizTalk application")] string applicationName,
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        [Description("Include artifacts from referenced applications")] bool includeReferencedApplications = false,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .ListBizTalkSendPortGroupsAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    take, skip, ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to list BizTalk send port groups for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                "Failed to list BizTalk send port groups. Please try again.");
        }
    }

    /// <summary>Lists orchestrations for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="take">Number of rows to return (max 200). Default 50.</param>
    /// <param name="skip">Number of rows to skip. Default 0.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists BizTalk orchestrations for a given application with name, full CLR name, " +
                 "status (Unenlisted/Enlisted/Started), host, and assembly name. " +
                 "Supports paging and optional inclusion of referenced application artifacts.")]
    public async Task<object> ListBizTalkOrchestrations(
        [Description("Exact name of the BizTalk application")] string applicationName,
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        [Description("Include artifacts from referenced applications")] bool includeReferencedApplications = false,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .ListBizTalkOrchestrationsAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    take, skip, ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to list BizTalk orchestrations for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                "Failed to list BizTalk orchestrations. Please try again.");
        }
    }

    /// <summary>Lists maps for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="take">Number of rows to return (max 200). Default 50.</param>
    /// <param name="skip">Number of rows to skip. Default 0.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists BizTalk maps for a given application with name, full CLR name, " +
                 "source/target schema names, and assembly name. " +
                 "Supports paging and optional inclusion of referenced application artifacts.")]
    public async Task<object> ListBizTalkMaps(
        [Description("Exact name of the BizTalk application")] string applicationName,
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        [Description("Include artifacts from referenced applications")] bool includeReferencedApplications = false,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .ListBizTalkMapsAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    take, skip, ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to list BizTalk maps for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                "Failed to list BizTalk maps. Please try again.");
        }
    }

    /// <summary>Lists schemas for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="take">Number of rows to return (max 200). Default 50.</param>
    /// <param name="skip">Number of rows to skip. Default 0.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists BizTalk schemas (document specs) for a given application with name, " +
                 "full CLR name, schema type (Document/Property), and assembly name. " +
                 "Supports paging and optional inclusion of referenced application artifacts.")]
    public async Task<object> ListBizTalkSchemas(
        [Description("Exact name of the BizTalk application")] string applicationName,
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        [Description("Include artifacts from referenced applications")] bool includeReferencedApplications = false,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .ListBizTalkSchemasAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    take, skip, ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to list BizTalk schemas for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                "Failed to list BizTalk schemas. Please try again.");
        }
    }

    /// <summary>Lists pipelines for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="take">Number of rows to return (max 200). Default 50.</param>
    /// <param name="skip">Number of rows to skip. Default 0.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists BizTalk pipelines for a given application with name, full CLR name, " +
                 "pipeline type (Receive/Send), and assembly name. " +
                 "Pipeline XML content is omitted. " +
                 "Supports paging and optional inclusion of referenced application artifacts.")]
    public async Task<object> ListBizTalkPipelines(
        [Description("Exact name of the BizTalk application")] string applicationName,
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        [Description("Include artifacts from referenced applications")] bool includeReferencedApplications = false,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .ListBizTalkPipelinesAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    take, skip, ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to list BizTalk pipelines for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                "Failed to list BizTalk pipelines. Please try again.");
        }
    }

    /// <summary>Lists assemblies for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="take">Number of rows to return (max 200). Default 50.</param>
    /// <param name="skip">Number of rows to skip. Default 0.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists BizTalk assemblies for a given application with name, version, " +
                 "culture, public key token, and display name. " +
                 "Supports paging and optional inclusion of referenced application artifacts.")]
    public async Task<object> ListBizTalkAssemblies(
        [Description("Exact name of the BizTalk application")] string applicationName,
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        [Description("Include artifacts from referenced applications")] bool includeReferencedApplications = false,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .ListBizTalkAssembliesAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    take, skip, ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to list BizTalk assemblies for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                "Failed to list BizTalk assemblies. Please try again.");
        }
    }

    /// <summary>Gets details for a single BizTalk artifact.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="artifactType">Artifact type: receive port, receive location, send port, send port group, orchestration, map, schema, pipeline, or assembly.</param>
    /// <param name="artifactName">Exact name of the artifact.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns full details for a single BizTalk artifact by type and name. " +
                 "Supported types: receive port, receive location, send port, send port group, " +
                 "orchestration, map, schema, pipeline, assembly. " +
                 "For orchestrations, includes port binding details.")]
    public async Task<object> GetBizTalkArtifactDetails(
        [Description("Exact name of the BizTalk application")] string applicationName,
        [Description("Artifact type: 'receive port', 'receive location', 'send port', 'send port group', 'orchestration', 'map', 'schema', 'pipeline', or 'assembly'")] string artifactType,
        [Description("Exact name of the artifact")] string artifactName,
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        CancellationToken ct = default)
    {
        // The three checks run in a fixed order. When several arguments are blank, only the
        // application-name error is reported.
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        if (string.IsNullOrWhiteSpace(artifactType))
        {
            throw new InvalidOperationException(
                "Artifact type is required.");
        }

        if (string.IsNullOrWhiteSpace(artifactName))
        {
            throw new InvalidOperationException(
                "Artifact name is required.");
        }

        try
        {
            // All three strings are trimmed. A value like " send port " therefore reaches the
            // service as "send port".
            var result = await _service
                .GetBizTalkArtifactDetailsAsync(
                    applicationName.Trim(),
                    artifactType.Trim(),
                    artifactName.Trim(),
                    logAgentValueId,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The log records the untrimmed type and name. The thrown message names neither.
            _logger.LogError(ex,
                "Failed to get BizTalk artifact details for '{ArtifactType}' '{ArtifactName}'",
                artifactType, artifactName);
            throw new InvalidOperationException(
                "Failed to retrieve BizTalk artifact details. Please try again.");
        }
    }

    /// <summary>Gets normalized status for a BizTalk artifact.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="artifactType">Artifact type: receive port, receive location, send port, send port group, orchestration, map, schema, pipeline, or assembly.</param>
    /// <param name="artifactName">Exact name of the artifact.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns the normalized four-dimension status for a single BizTalk artifact: " +
                 "ConfigurationState, TrackingState, RuntimeState (DTA-derived when available), " +
                 "and GallerelPresence. Supported types: receive port, receive location, send port, " +
                 "send port group, orchestration, map, schema, pipeline, assembly.")]
    public async Task<object> GetBizTalkArtifactStatus(
        [Description("Exact name of the BizTalk application")] string applicationName,
        [Description("Artifact type: 'receive port', 'receive location', 'send port', 'send port group', 'orchestration', 'map', 'schema', 'pipeline', or 'assembly'")] string artifactType,
        [Description("Exact name of the artifact")] string artifactName,
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        if (string.IsNullOrWhiteSpace(artifactType))
        {
            throw new InvalidOperationException(
                "Artifact type is required.");
        }

        if (string.IsNullOrWhiteSpace(artifactName))
        {
            throw new InvalidOperationException(
                "Artifact name is required.");
        }

        try
        {
            var result = await _service
                .GetBizTalkArtifactStatusAsync(
                    applicationName.Trim(),
                    artifactType.Trim(),
                    artifactName.Trim(),
                    logAgentValueId,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to get BizTalk artifact status for '{ArtifactType}' '{ArtifactName}'",
                artifactType, artifactName);
            throw new InvalidOperationException(
                "Failed to retrieve BizTalk artifact status. Please try again.");
        }
    }

    /// <summary>Explains BizTalk bindings for an application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include bindings from referenced applications. Default false.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns a comprehensive explanation of BizTalk bindings for an application: " +
                 "orchestration port bindings (physical/logical, bound send/receive ports/groups), " +
                 "receive port-to-location mappings with transport details, send port transport bindings " +
                 "with primary/secondary addresses, and send port group membership lists.")]
    public async Task<object> ExplainBizTalkBindings(
        [Description("Exact name of the BizTalk application")] string applicationName,
        [Description("LogAgentValueId of the target BizTalk environment. Required when multiple environments exist; omit when only one is active.")] long? logAgentValueId = null,
        [Description("Include bindings from referenced applications")] bool includeReferencedApplications = false,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .ExplainBizTalkBindingsAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to explain BizTalk bindings for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to explain BizTalk bindings for '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Assembles a comprehensive application explanation.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="includeRuntimeSignals">Whether to include Gallerel endpoint correlation and activity summaries. Default true.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Assembles a comprehensive explanation of a BizTalk application including all artifact " +
                 "inventories (assemblies, orchestrations, receive ports, send ports, maps, schemas, pipelines), " +
                 "Gallerel endpoint/message-type correlation, binding details, artifact status summary, " +
                 "LogPoint activity summary, cross-application references, and migration notes.")]
    public async Task<object> ExplainBizTalkApplication(
        [Description("Exact BizTalk application name.")] string applicationName,
        [Description("Optional environment identifier. Use ListBizTalkEnvironments to discover values.")] long? logAgentValueId = null,
        [Description("When true, include artifacts from directly referenced applications (one hop only).")] bool includeReferencedApplications = false,
        [Description("When true, include Gallerel runtime signals such as enriched endpoints and activity summaries.")] bool includeRuntimeSignals = true,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .ExplainBizTalkApplicationAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    includeRuntimeSignals,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to explain BizTalk application '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to explain BizTalk application '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Finds possibly dead BizTalk ports with state classification.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Identifies possibly dead BizTalk ports (receive locations, receive ports, send ports, " +
                 "send port groups) and classifies each with exactly one state label: " +
                 "'not-deployed', 'deployed-tracking-disabled', 'deployed-tracking-enabled-no-traffic', " +
                 "'stale-traffic-only', or 'active-recently'. Uses BizTalk MGMT deployment state, " +
                 "tracking flags, and Gallerel LogPoint activity.")]
    public async Task<object> FindPossiblyDeadBizTalkPorts(
        [Description("Exact BizTalk application name.")] string applicationName,
        [Description("Optional environment identifier. Use ListBizTalkEnvironments to discover values.")] long? logAgentValueId = null,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .FindPossiblyDeadBizTalkPortsAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to find dead ports for BizTalk application '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to find dead ports for BizTalk application '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Gets application-level activity summary from the DTA database.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns an application-level activity summary from the BizTalk DTA (tracking) database: " +
                 "total instance count, completed/failed counts, first/last seen timestamps, and " +
                 "per-service breakdowns from dtav_ServiceFacts. Uses READ COMMITTED isolation.")]
    public async Task<object> GetBizTalkApplicationActivitySummary(
        [Description("Exact BizTalk application name.")] string applicationName,
        [Description("Optional environment identifier. Use ListBizTalkEnvironments to discover values.")] long? logAgentValueId = null,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .GetBizTalkApplicationActivitySummaryAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to get DTA activity summary for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to retrieve DTA activity summary for '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Gets message type usage from the DTA database.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns message type (schema) usage from the BizTalk DTA database: document spec names, " +
                 "message counts, and first/last seen timestamps. Aggregated from " +
                 "dta_MessageInOutEvents joined with dtav_MessageFacts.")]
    public async Task<object> GetBizTalkMessageTypeUsage(
        [Description("Exact BizTalk application name.")] string applicationName,
        [Description("Optional environment identifier. Use ListBizTalkEnvironments to discover values.")] long? logAgentValueId = null,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .GetBizTalkMessageTypeUsageAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to get DTA message type usage for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to retrieve DTA message type usage for '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Builds a follow-up log query spec for the BizTalk DTA database.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="serviceName">Optional service name to filter by.</param>
    /// <param name="messageType">Optional message type (schema name) to filter by.</param>
    /// <param name="fromDate">Optional start date for the query range.</param>
    /// <param name="toDate">Optional end date for the query range.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Builds a follow-up log query specification for the BizTalk DTA database. " +
                 "Returns a query spec with suggested SQL and explanation, but does NOT execute the query (RULE-BT-006). " +
                 "Use to construct targeted DTA queries for specific services, message types, or time ranges.")]
    public async Task<object> BuildBizTalkFollowUpLogQuery(
        [Description("Exact BizTalk application name.")] string applicationName,
        [Description("Optional service name to filter by.")] string? serviceName = null,
        [Description("Optional message type (schema name) to filter by.")] string? messageType = null,
        [Description("Optional start date for the query range (ISO 8601).")] DateTime? fromDate = null,
        [Description("Optional end date for the query range (ISO 8601).")] DateTime? toDate = null,
        [Description("Optional environment identifier. Use ListBizTalkEnvironments to discover values.")] long? logAgentValueId = null,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            // Optional filters are trimmed only when present, so null stays null rather than
            // becoming empty. fromDate and toDate go through unchanged and unchecked, so from may
            // be later than to.
            var result = await _service
                .BuildBizTalkFollowUpLogQueryAsync(
                    applicationName.Trim(),
                    serviceName?.Trim(),
                    messageType?.Trim(),
                    fromDate,
                    toDate,
                    logAgentValueId,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to build follow-up log query for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to build follow-up log query for '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Recommends suitable C4 diagrams for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Evaluates C4 diagram suitability rules for a BizTalk application: " +
                 "Context (almost always), Container (when clear internal processing boundaries exist), " +
                 "Component (when artifact counts justify it), Dynamic (only when DTA runtime edges exist). " +
                 "Returns a recommendation per diagram type with suitability flag and reason.")]
    public async Task<object> RecommendBizTalkC4Diagrams(
        [Description("Exact BizTalk application name.")] string applicationName,
        [Description("Optional environment identifier. Use ListBizTalkEnvironments to discover values.")] long? logAgentValueId = null,
        [Description("When true, include artifacts from directly referenced applications (one hop only).")] bool includeReferencedApplications = false,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .RecommendBizTalkC4DiagramsAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to recommend C4 diagrams for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to recommend C4 diagrams for '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Generates a Mermaid C4 Context diagram for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Generates a Mermaid C4 Context diagram showing the BizTalk application as a system " +
                 "boundary with external systems (inbound sources, outbound targets) and referenced applications. " +
                 "Returns Mermaid DSL text, a compact graph summary, and a scope narrative.")]
    public async Task<object> GenerateBizTalkC4ContextDiagram(
        [Description("Exact BizTalk application name.")] string applicationName,
        [Description("Optional environment identifier. Use ListBizTalkEnvironments to discover values.")] long? logAgentValueId = null,
        [Description("When true, include artifacts from directly referenced applications (one hop only).")] bool includeReferencedApplications = false,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .GenerateBizTalkC4ContextDiagramAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to generate C4 Context diagram for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to generate C4 Context diagram for '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Generates a Mermaid C4 Container diagram for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Generates a Mermaid C4 Container diagram for a BizTalk application with Receive Locations/Ports, " +
                 "Orchestration Layer, Transformations (maps), Send Ports/Groups, and a Shared Resources boundary " +
                 "(schemas, pipelines). Returns Mermaid DSL text, a compact graph summary, and a scope narrative.")]
    public async Task<object> GenerateBizTalkC4ContainerDiagram(
        [Description("Exact BizTalk application name.")] string applicationName,
        [Description("Optional environment identifier. Use ListBizTalkEnvironments to discover values.")] long? logAgentValueId = null,
        [Description("When true, include artifacts from directly referenced applications (one hop only).")] bool includeReferencedApplications = false,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .GenerateBizTalkC4ContainerDiagramAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to generate C4 Container diagram for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to generate C4 Container diagram for '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Generates a Mermaid C4 Component diagram for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Generates a Mermaid C4 Component diagram for a BizTalk application covering receive ports, " +
                 "receive locations, orchestrations, maps, send ports, send port groups, and key schemas/pipelines. " +
                 "Returns Mermaid DSL text, a compact graph summary, and a scope narrative.")]
    public async Task<object> GenerateBizTalkC4ComponentDiagram(
        [Description("Exact BizTalk application name.")] string applicationName,
        [Description("Optional environment identifier. Use ListBizTalkEnvironments to discover values.")] long? logAgentValueId = null,
        [Description("When true, include artifacts from directly referenced applications (one hop only).")] bool includeReferencedApplications = false,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            var result = await _service
                .GenerateBizTalkC4ComponentDiagramAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    ct: ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to generate C4 Component diagram for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to generate C4 Component diagram for '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Generates a Mermaid C4 Dynamic diagram for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="mode">Dynamic rendering mode. Default uses the deterministic happy-path summary view.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Generates a Mermaid C4 Dynamic diagram showing evidence-backed BizTalk runtime flow from " +
                 "DTA activity plus available Gallerel correlation data. Supports a deterministic happy-path " +
                 "summary mode and an observed-runtime-hotspots mode. Skips gracefully with an explanatory warning " +
                 "when no runtime evidence exists. Returns Mermaid DSL text, a compact graph summary, and a scope narrative.")]
    public async Task<object> GenerateBizTalkC4DynamicDiagram(
        [Description("Exact BizTalk application name.")] string applicationName,
        [Description("Optional environment identifier. Use ListBizTalkEnvironments to discover values.")] long? logAgentValueId = null,
        [Description("When true, include artifacts from directly referenced applications (one hop only).")] bool includeReferencedApplications = false,
        [Description("Dynamic rendering mode. HappyPathSummary emits one representative evidence-backed flow. ObservedRuntimeHotspots highlights the busiest observed segments.")] BizTalkDynamicDiagramMode mode = BizTalkDynamicDiagramMode.HappyPathSummary,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            // mode is an enum argument with a default. Any value the client binds is passed
            // through unchecked.
            var result = await _service
                .GenerateBizTalkC4DynamicDiagramAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    mode,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to generate C4 Dynamic diagram for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to generate C4 Dynamic diagram for '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Generates a complete C4 diagram bundle for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="includeReferencedApplications">Whether to include artifacts from referenced applications. Default false.</param>
    /// <param name="dynamicMode">Dynamic rendering mode to use when a Dynamic diagram is included in the bundle.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Runs C4 diagram recommendation, generates all suitable diagrams (Context, Container, Component, Dynamic), " +
                 "and returns all Mermaid outputs, scope explanation, and warnings in one call. The Dynamic diagram uses the selected runtime rendering mode when runtime evidence exists.")]
    public async Task<object> GenerateBizTalkC4DiagramBundle(
        [Description("Exact BizTalk application name.")] string applicationName,
        [Description("Optional environment identifier. Use ListBizTalkEnvironments to discover values.")] long? logAgentValueId = null,
        [Description("When true, include artifacts from directly referenced applications (one hop only).")] bool includeReferencedApplications = false,
        [Description("Dynamic rendering mode to use when the bundle includes a Dynamic diagram.")] BizTalkDynamicDiagramMode dynamicMode = BizTalkDynamicDiagramMode.HappyPathSummary,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException(
                "Application name is required.");
        }

        try
        {
            // dynamicMode only affects the Dynamic diagram, when the bundle includes one. It is
            // forwarded unchanged.
            var result = await _service
                .GenerateBizTalkC4DiagramBundleAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    includeReferencedApplications,
                    dynamicMode,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to generate C4 diagram bundle for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to generate C4 diagram bundle for '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Gets application dependencies for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns application dependencies for a BizTalk application: application references, " +
                 "shared schemas, shared maps, shared pipelines, shared assemblies, and cross-application " +
                 "bindings. Use to understand coupling and migration sequencing constraints.")]
    public async Task<object> GetBizTalkApplicationDependencies(
        [Description("Exact BizTalk application name.")] string applicationName,
        [Description("Optional environment identifier. Use ListBizTalkEnvironments to discover values.")] long? logAgentValueId = null,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException("Application name is required.");
        }

        try
        {
            var result = await _service
                .GetBizTalkApplicationDependenciesAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to get application dependencies for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to get application dependencies for '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Finds shared resources across application boundaries.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Surfaces BizTalk artifacts (schemas, maps, pipelines, assemblies) used by more than one " +
                 "application within the application's dependency graph. Shared resources complicate " +
                 "migration sequencing and require ownership decisions before migration.")]
    public async Task<object> FindBizTalkSharedResources(
        [Description("Exact BizTalk application name.")] string applicationName,
        [Description("Optional environment identifier. Use ListBizTalkEnvironments to discover values.")] long? logAgentValueId = null,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException("Application name is required.");
        }

        try
        {
            var result = await _service
                .FindBizTalkSharedResourcesAsync(
                    applicationName.Trim(),
                    logAgentValueId,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to find shared resources for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to find shared resources for '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Assesses migration complexity for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="targetPlatform">Target platform used to tune risk notes: AzureLogicApps, AzureServiceBus, AzureFunctions, NServiceBus, MassTransit, Rebus, or Generic (default).</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Assesses migration complexity for a BizTalk application. Returns a complexity " +
                 "classification (low, medium, high, shared-core), a weighted score, contributing factors " +
                 "from heuristics (orchestration density, receive/send port counts, dynamic ports, maps, " +
                 "schemas, cross-application references, disabled artifact ratio), and target-platform-specific " +
                 "risk notes.")]
    public async Task<object> AssessBizTalkMigrationComplexity(
        [Description("Exact BizTalk application name.")] string applicationName,
        [Description("Target migration platform: AzureLogicApps, AzureServiceBus, AzureFunctions, NServiceBus, MassTransit, Rebus, or Generic (default).")] string? targetPlatform = null,
        [Description("Optional environment identifier. Use ListBizTalkEnvironments to discover values.")] long? logAgentValueId = null,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException("Application name is required.");
        }

        try
        {
            // targetPlatform is forwarded as given: untrimmed, possibly null, and not checked
            // against the listed platforms.
            var result = await _service
                .AssessBizTalkMigrationComplexityAsync(
                    applicationName.Trim(),
                    targetPlatform,
                    logAgentValueId,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to assess migration complexity for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to assess migration complexity for '{applicationName}'. Please try again.");
        }
    }

    /// <summary>Builds a migration worklist for a BizTalk application.</summary>
    /// <param name="applicationName">Exact name of the BizTalk application.</param>
    /// <param name="environmentName">Optional human-readable environment name for context.</param>
    /// <param name="targetPlatform">Target platform: AzureLogicApps, AzureServiceBus, AzureFunctions, NServiceBus, MassTransit, Rebus, or Generic (default).</param>
    /// <param name="logAgentValueId">Optional LogAgentValueId to select a specific environment.</param>
    /// <param name="ct">Cancellation token propagated from the MCP transport.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Builds a structured migration worklist for a BizTalk application. Sections include: " +
                 "discovery, dependency cleanup, contract extraction, routing replacement, transformation " +
                 "replacement, orchestration replacement, and operational cutover. Each section is labelled " +
                 "as universal or target-platform-specific.")]
    public async Task<object> BuildBizTalkMigrationWorklist(
        [Description("Exact BizTalk application name.")] string applicationName,
        [Description("Optional human-readable environment name for context in the worklist.")] string? environmentName = null,
        [Description("Target migration platform: AzureLogicApps, AzureServiceBus, AzureFunctions, NServiceBus, MassTransit, Rebus, or Generic (default).")] string? targetPlatform = null,
        [Description("Optional environment identifier. Use ListBizTalkEnvironments to discover values.")] long? logAgentValueId = null,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            throw new InvalidOperationException("Application name is required.");
        }

        try
        {
            // environmentName and targetPlatform are passed untrimmed, unlike applicationName.
            // Only applicationName is validated.
            var result = await _service
                .BuildBizTalkMigrationWorklistAsync(
                    applicationName.Trim(),
                    environmentName,
                    targetPlatform,
                    logAgentValueId,
                    ct);

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "Failed to build migration worklist for '{ApplicationName}'",
                applicationName);
            throw new InvalidOperationException(
                $"Failed to build migration worklist for '{applicationName}'. Please try again.");
        }
    }
}

/*
 * Exposes five read-only MCP tools that look up systems through an injected ISystemService: paged
 * listing, partial-name search, exact-name lookup, lookup with child services, and a full
 * architecture explanation. Each tool checks its input, awaits one service call and hands back the
 * result. A missing system comes back as a plain message string instead of an error. Any other
 * failure except cancellation is logged and rethrown as an InvalidOperationException from this
 * assembly, which ToolRefusal.Filter turns into an error result carrying that short message. The
 * class-level McpToolGroup attribute is required, because ToolGroupRegistry throws at construction
 * for a tool class without one.
 */
using System.ComponentModel;

using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;

using ModelContextProtocol.Server;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.Systems.Application;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.Systems.Presentation;

/// <summary>
/// Read-only MCP tools for systems, in the repository tool group.
/// </summary>
[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup(ToolGroups.Repository)]
internal sealed class SystemTools
{
    /// <summary>
    /// Resolved per scope from the registration in SystemFeatureRegistration, so each call works
    /// with the scoped SystemService instance.
    /// </summary>
    private readonly ISystemService _service;
    private readonly ILogger<SystemTools> _logger;

    public SystemTools(
        ISystemService service,
        ILogger<SystemTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// These flags mark every tool here as a pure read with no side effects outside this server.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns ALL systems as a paginated list. Use only when the user wants to browse or see every system, not when asking about a specific system by name.")]
    public async Task<IReadOnlyList<SystemDto>> ListSystems(
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        try
        {
            // take and skip are passed through unchanged; this method does not enforce the range
            // given in the parameter descriptions.
            return await _service.ListAsync(take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The full exception goes only to the log, while the caller gets a fixed message with
            // no inner exception attached. The filter lets OperationCanceledException pass
            // through, so a cancelled request is not reported as a failure.
            _logger.LogError(ex, "Failed to list systems");
            throw new InvalidOperationException("Failed to retrieve systems. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Searches systems by partial name match. Use ONLY when the user provides a search keyword but does NOT know the exact system name. Do NOT use this to list all systems or to get a specific system.")]
    public async Task<IReadOnlyList<SystemDto>> SearchSystems(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // The check sits outside the try, because the catch below would otherwise replace "Search
        // term is required." with the generic search failure message.
        if (string.IsNullOrWhiteSpace(term))
        {
            throw new InvalidOperationException("Search term is required.");
        }

        try
        {
            return await _service.SearchByNameAsync(term, take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The term is logged as a structured property, not concatenated into the message.
            _logger.LogError(ex, "Failed to search systems for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search systems. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Retrieves one specific system by its exact name. Use whenever the user asks about a particular system (e.g. 'tell me about SAP', 'get the SAP system', 'details about Dynamics 365'). This is the preferred tool when a system name is mentioned.")]
    public async Task<object> GetSystemByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        // Null, empty and whitespace-only names are refused before the service is called.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("System name is required.");
        }

        try
        {
            SystemDto? result = await _service.GetByNameAsync(name, ct);
            // A miss is a normal result, not an error: for name "Foo" the tool returns the text
            // "No system found with name 'Foo'.", which is why the return type is object.
            return result is null
                ? $"No system found with name '{name}'."
                : result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get system by name '{Name}'", name);
            throw new InvalidOperationException($"Failed to retrieve system '{name}'. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Retrieves a system by name together with its child services. Use when the user asks what services belong to a system (e.g. 'what services does SAP have?').")]
    public async Task<object> GetSystemWithServices(
        [Description("Exact system name to match")] string name,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("System name is required.");
        }

        try
        {
            // Same not-found handling as GetSystemByName, but the found value is the system
            // together with its services.
            SystemWithServicesDto? result = await _service.GetWithServicesAsync(name, ct);
            return result is null
                ? $"No system found with name '{name}'."
                : result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get system with services for '{Name}'", name);
            throw new InvalidOperationException($"Failed to retrieve system '{name}' with services. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Deep drill-down into a system's full architecture. Returns services, endpoints, message types, contracts, integrations, resources, and custom metadata in one call. Use when the user asks to 'explain' a system or wants a comprehensive overview of its architecture.")]
    public async Task<object> ExplainSystem(
        [Description("Exact system name (e.g. 'SAP')")] string name,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("System name is required.");
        }

        try
        {
            // One service call supplies the whole explanation, and a null result gets the same
            // not-found text as the other lookups.
            SystemExplainResult? result = await _service.ExplainAsync(name, ct);
            return result is null ? $"No system found with name '{name}'." : result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to explain system '{Name}'", name);
            throw new InvalidOperationException($"Failed to explain system '{name}'. Please try again.");
        }
    }
}

/*
 * Exposes contract queries as read-only MCP tools in the "repository" tool group, gated by the
 * "Policy.Repository.Read" authorization policy. Each tool checks its required text argument, then
 * forwards the call to the injected IContractService, passing take, skip and the cancellation
 * token unchanged, and returns the service result. Any failure other than cancellation is logged
 * with its input and replaced by an InvalidOperationException carrying a short retry message. The
 * client therefore sees that fixed message, not the underlying exception text, while cancellation
 * passes through untouched.
 */
using System.ComponentModel;

using Microsoft.Extensions.Logging;

using ModelContextProtocol.Server;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.Contracts.Presentation;

/// <summary>
/// MCP tools for querying RBAC-scoped Gallerel Contract metadata.
/// </summary>
[McpToolGroup("repository")]
[Microsoft.AspNetCore.Authorization.Authorize(Policy = "Policy.Repository.Read")]
internal sealed class ContractTools

{
    /// <summary>
    /// The injected service does all querying; this class only adds argument checks, logging and
    /// error wrapping around it.
    /// </summary>
    private readonly IContractService _service;
    private readonly ILogger<ContractTools> _logger;

    public ContractTools(IContractService service, ILogger<ContractTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    // -------------------------------------------------- List
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns ALL contracts as a paginated list. Use only when the user wants to browse or see every contract, not when asking about a specific one by name.")]
    public async Task<IReadOnlyList<ContractDto>> ListContracts(
        [Description("Number of rows to return (max 200)")]
        int take = 50,
        [Description("Rows to skip for paging")]
        int skip = 0,
        CancellationToken ct = default)
    {
        // take and skip go to the service exactly as received; this method applies no range to
        // them, whatever the parameter description says.
        try
        {
            // Awaiting inside the try is what lets the catch below see failures from the
            // asynchronous query, not just from starting it.
            return await _service.ListAsync(take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The filter excludes OperationCanceledException, so a cancelled request is neither
            // logged as an error nor rewrapped.
            _logger.LogError(ex, "Failed to list contracts");
            // The original exception survives only in the log entry above; the caller gets this
            // fixed text.
            throw new InvalidOperationException("Failed to retrieve contracts. Please try again.");
        }
    }

    // -------------------------------------------------- Search
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Searches contracts by partial name match. Use ONLY when the user provides a search keyword but does NOT know the exact name.")]
    public async Task<IReadOnlyList<ContractDto>> SearchContracts(
        [Description("Substring to search in Name")]
        string term,
        [Description("Number of rows to return (max 200)")]
        int take = 50,
        [Description("Rows to skip for paging")]
        int skip = 0,
        CancellationToken ct = default)
    {
        // This check sits outside the try, so its message reaches the caller as written and is not
        // logged.
        if (string.IsNullOrWhiteSpace(term))
            throw new InvalidOperationException("Search term is required.");

        try
        {
            return await _service.SearchByNameAsync(term, take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The term is passed as a structured log property, so the message template stays the
            // same for every term.
            _logger.LogError(ex, "Failed to search contracts for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search contracts. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Retrieves one specific contract by its exact name. Use whenever the user asks about a particular contract (e.g. 'get details about SAP Order Contract'). This is the preferred tool when a contract name is mentioned.")]
    public async Task<object> GetContractByName([Description("Exact name to match")] string name, CancellationToken ct = default)
    {
        // A blank name is rejected before any service call, and this exception is not logged.
        if (string.IsNullOrWhiteSpace(name))
            throw new InvalidOperationException("Contract name is required.");

        try
        {
            var contract = await _service.GetByNameAsync(name, ct);
            // A missing contract is not treated as an error; a readable message string is returned
            // instead, which is why the return type is object.
            if (contract is null)
                return $"No contract found with name '{name}'.";
            
            // Callers must handle two result shapes: this DTO, or the not-found string above.
            return contract;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to get contract by name '{Name}'", name);
            // Unlike the list tools, the requested name is echoed back in the client-facing
            // message.
            throw new InvalidOperationException($"Failed to retrieve contract '{name}'. Please try again.");
        }
    }
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists all contracts linked to a specific service. Use when the user asks 'what contracts does [service] have?' or 'show contracts for service [service]'. Takes the exact service name as input.")]
    public async Task<IReadOnlyList<ContractDto>> ListContractsByService(
        [Description("Exact service name (e.g. 'SAP Order Export')")] string serviceName,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // Same pattern as the other tools: validate outside the try, then delegate inside it.
        if (string.IsNullOrWhiteSpace(serviceName))
            throw new InvalidOperationException("Service name is required.");
        try
        {
            return await _service.ListByServiceAsync(serviceName, take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to list contracts by service '{ServiceName}'", serviceName);
            throw new InvalidOperationException($"Failed to retrieve contracts for service '{serviceName}'. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists all contracts linked to a specific system. Use when the user asks 'what contracts does [system] have?' or 'show contracts for system [system]'. Takes the exact system name as input.")]
    public async Task<IReadOnlyList<ContractDto>> ListContractsBySystem(
        [Description("Exact system name (e.g. 'SAP')")] string systemName,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // A blank system name fails here without reaching the service.
        if (string.IsNullOrWhiteSpace(systemName))
            throw new InvalidOperationException("System name is required.");
        try
        {
            return await _service.ListBySystemAsync(systemName, take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to list contracts by system '{SystemName}'", systemName);
            throw new InvalidOperationException($"Failed to retrieve contracts for system '{systemName}'. Please try again.");
        }
    }
}

using System.ComponentModel;

using Microsoft.AspNetCore.Authorization;

using ModelContextProtocol.Server;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.Services.Application;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.Services.Presentation;

/// <summary>
/// MCP tools for querying Gallerel service/component data.
/// </summary>
[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("repository")]
internal sealed class ServiceTools(IServiceService service, ILogger<ServiceTools> logger)
{

    /// <summary>
    /// Gets a paginated list of services.
    /// </summary>
    /// <remarks>
    /// Returns every service as a paginated list. Do NOT call this when the user is
    /// asking about a specific service by name — use <c>get_service_by_name</c> instead. Do NOT call this when
    /// filtering by a specific system — use <c>list_services_by_system</c> instead.
    /// </remarks>
    /// <param name="take">Number of rows to return (max 200).</param>
    /// <param name="skip">Rows to skip for paging.</param>
    /// <param name="ct">Cancellation token.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns ALL services as a paginated list. Use only when the user wants to browse or see every service globally, not when asking about a specific service by name or services for a specific system.")]
    public async Task<IReadOnlyList<ServiceDto>> ListServices(
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // Every tool follows the same pattern: validate input outside the try, call the service,
        // and turn any non-cancellation failure into a logged, generic error.
        try
        {
            // The take and skip values pass through unchanged; the 200-row cap and any other
            // normalisation are left to the service layer.
            IReadOnlyList<ServiceDto> results = await service.ListAsync(take, skip, ct);
            return results;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The full exception goes only to the log; the caller sees a fixed message so internal
            // details are not sent back to the assistant.
            logger.LogError(ex, "Failed to list services");
            throw new InvalidOperationException("Failed to retrieve services. Please try again.");
        }
    }

    /// <summary>
    /// Searches services by partial name match.
    /// </summary>
    /// <remarks>
    /// Use this ONLY when the user provides a search keyword but does NOT know the exact service name.
    /// Do NOT call this when the user names a specific service — use <c>get_service_by_name</c> instead.
    /// Do NOT call this when the user asks which services belong to a specific system — use
    /// <c>list_services_by_system</c> instead.
    /// </remarks>
    /// <param name="term">Substring to search in Name.</param>
    /// <param name="take">Number of rows to return (max 200).</param>
    /// <param name="skip">Rows to skip for paging.</param>
    /// <param name="ct">Cancellation token.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Searches services by partial name match. Use ONLY when the user provides a search keyword but does NOT know the exact service name.")]
    public async Task<IReadOnlyList<ServiceDto>> SearchServices(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // This check sits outside the try so a missing term reaches the caller as its own message
        // instead of being logged and replaced with the generic failure text.
        if (string.IsNullOrWhiteSpace(term))
        {
            throw new InvalidOperationException("Search term is required.");
        }

        try
        {
            IReadOnlyList<ServiceDto> results = await service.SearchByNameAsync(term, take, skip, ct);
            return results;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The term is passed as a structured log argument rather than interpolated, so it is
            // kept as a separate property.
            logger.LogError(ex, "Failed to search services for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search services. Please try again.");
        }
    }

    /// <summary>
    /// Gets a single service by its exact name.
    /// </summary>
    /// <remarks>
    /// Use this when the user asks about a specific service by name (e.g. "get details about SAP
    /// Order Export"). Do NOT call this tool when the user only knows a keyword — use <c>search_services</c>
    /// instead. Do NOT call this tool when the user asks which services belong to a system — use
    /// <c>list_services_by_system</c> instead.
    /// </remarks>
    /// <param name="name">Exact name to match.</param>
    /// <param name="ct">Cancellation token.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Retrieves one specific service by its exact name. Use whenever the user asks about a particular service (e.g. 'get details about SAP Order Export'). This is the preferred tool when a service name is mentioned.")]
    public async Task<object> GetServiceByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        // A blank name is rejected here as an error, whereas the service layer alone would just
        // report no match.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("Service name is required.");
        }

        try
        {
            ServiceDto? result = await service.GetByNameAsync(name, ct);
            // A missing service is a normal outcome, not a failure: the tool returns a plain text
            // message instead of null, which is why the return type is object.
            return result is null
                ? $"No service found with name '{name}'."
                : result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Failed to get service by name '{Name}'", name);
            throw new InvalidOperationException($"Failed to retrieve service '{name}'. Please try again.");
        }
    }

    /// <summary>
    /// Lists services by system name.
    /// </summary>
    /// <remarks>
    /// This is the CORRECT tool when the user names both a system AND asks about its services. Keywords: "what
    /// services are in", "show services for system", "which services belong to", "list [system] services".
    /// Do NOT use <c>search_services</c> for system-scoped queries — that tool only filters by service name, not
    /// by which system owns the service.
    /// </remarks>
    /// <param name="systemName">Exact system name.</param>
    /// <param name="take">Number of rows to return (max 200).</param>
    /// <param name="skip">Rows to skip for paging.</param>
    /// <param name="ct">Cancellation token.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists all services that belong to a specific system. Use when the user asks 'what services does [system] have?' or 'show services for [system]'. Takes the system name as input and returns only services linked to that system.")]
    public async Task<IReadOnlyList<ServiceDto>> ListServicesBySystem(
        [Description("Exact system name")] string systemName,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // System and integration names are sent as given; any trimming or exact-match rules belong
        // to the service implementation.
        if (string.IsNullOrWhiteSpace(systemName))
        {
            throw new InvalidOperationException("System name is required.");
        }

        try
        {
            // Only the system name narrows the results; paging applies after that filter, so skip
            // counts rows within the chosen system.
            IReadOnlyList<ServiceDto> results = await service.ListBySystemAsync(systemName, take, skip, ct);
            return results;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Failed to list services by system '{SystemName}'", systemName);
            throw new InvalidOperationException($"Failed to retrieve services for system '{systemName}'. Please try again.");
        }
    }

    /// <summary>
    /// Lists services by integration name.
    /// </summary>
    /// <remarks>
    /// This is the CORRECT tool when the user names an integration. Keywords: "what services are in integration",
    /// "show services for integration", "list services in [integration]", "which services participate in [integration]".
    /// Do NOT use <c>search_services</c> for integration-scoped queries.
    /// </remarks>
    /// <param name="integrationName">Exact integration name (e.g. "INT001: SAP to D365 Order Sync").</param>
    /// <param name="take">Number of rows to return (max 200).</param>
    /// <param name="skip">Rows to skip for paging.</param>
    /// <param name="ct">Cancellation token.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists all services that participate in a specific integration. Use when the user asks 'what services are in [integration]?' or 'show services for integration [integration]'. Takes the exact integration name as input and returns services with their direction and parent system.")]
    public async Task<IReadOnlyList<ServiceDto>> ListServicesByIntegration(
        [Description("Exact integration name (e.g. 'INT001: SAP to D365 Order Sync')")] string integrationName,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(integrationName))
        {
            throw new InvalidOperationException("Integration name is required.");
        }

        try
        {
            // Paging works here as in the system lookup: skip and take apply only to services
            // within the named integration.
            IReadOnlyList<ServiceDto> results = await service.ListByIntegrationAsync(integrationName, take, skip, ct);
            return results;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is excluded from every catch so that an aborted request propagates as
            // cancellation rather than being logged as a failure.
            logger.LogError(ex, "Failed to list services by integration '{IntegrationName}'", integrationName);
            throw new InvalidOperationException($"Failed to retrieve services for integration '{integrationName}'. Please try again.");
        }
    }

    /// <summary>
    /// Comprehensive drill-down into a service's full definition.
    /// </summary>
    /// <remarks>
    /// Aggregates the parent system, endpoints, message types, integrations, contracts, relations and custom
    /// metadata of the service in one call.
    /// Do NOT call this tool for simple detail requests — use <c>get_service_by_name</c> instead. Reserve this
    /// for when the user explicitly asks to drill down or wants a comprehensive architecture overview.
    /// </remarks>
    /// <param name="name">Exact service name (e.g. "SAP.OrderExport").</param>
    /// <param name="ct">Cancellation token.</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Deep drill-down into a service's full architecture. Returns parent system, endpoints, message types, integrations, contracts, relations, and custom metadata in one call. Use ONLY when the user explicitly asks to 'explain' a service or wants a comprehensive architecture overview. For simple details, use get_service_by_name instead.")]
    public async Task<object> ExplainService(
        [Description("Exact service name (e.g. 'SAP.OrderExport')")] string name,
        CancellationToken ct = default)
    {
        // Validation comes before the more expensive aggregate lookup, so an empty name never
        // opens a database query.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("Service name is required.");
        }

        try
        {
            ServiceExplainResult? result = await service.ExplainAsync(name, ct);
            // As with get_service_by_name, an unknown service returns a readable message rather
            // than an error, so the assistant can tell the user the name did not match.
            return result is null
                ? $"No service found with name '{name}'."
                : result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The name is logged as a structured value, and the rethrown message includes it so
            // the caller knows which service failed.
            logger.LogError(ex, "Failed to explain service '{Name}'", name);
            throw new InvalidOperationException($"Failed to explain service '{name}'. Please try again.");
        }
    }
}

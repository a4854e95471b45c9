/*
 * Application lookups are exposed as read-only MCP tools, and each one hands its work to
 * IApplicationService. Each tool checks its required text input, calls the service, and logs any
 * failure. Apart from cancellation, every failure is replaced by an InvalidOperationException with
 * a generic message. The two lookups by name return either a DTO or a plain "not found" string,
 * which is why their return type is object.
 */
namespace Gallerel.Core.McpServer.Features.Applications.Presentation;

using System.ComponentModel;
using System.Security.Claims;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Tools;

using Microsoft.AspNetCore.Authorization;

using ModelContextProtocol.Server;

/// <summary>
/// The policy sits on the class, so every tool below needs it; none of the methods adds its own
/// check.
/// </summary>
[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("repository")]
internal sealed class ApplicationTools(IApplicationService service, ILogger<ApplicationTools> logger)
{
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns ALL applications as a paginated list. Use only when the user wants to browse or see every application, not when asking about a specific one by name.")]
    public async Task<IReadOnlyList<ApplicationDto>> ListApplications(
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        try
        {
            // take and skip are passed on unchanged, and this method does no range check against
            // the stated maximum of 200.
            return await service.ListAsync(take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The filter lets OperationCanceledException and its subclasses escape, so
            // cancellation reaches the caller as is. Other errors are logged with full detail and
            // rethrown with the original exception not attached, so the client sees only this
            // message.
            logger.LogError(ex, "Failed to list applications");
            throw new InvalidOperationException("Failed to retrieve applications. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Searches applications by partial name match. Use ONLY when the user provides a search keyword but does NOT know the exact name.")]
    public async Task<IReadOnlyList<ApplicationDto>> SearchApplications(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // Null, empty or whitespace-only terms fail here. The throw is outside the try, so this
        // message reaches the client as written and is not logged.
        if (string.IsNullOrWhiteSpace(term))
        {
            throw new InvalidOperationException("Search term is required.");
        }

        try
        {
            return await service.SearchByNameAsync(term, take, skip, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The term goes into the log as a structured property.
            logger.LogError(ex, "Failed to search applications for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search applications. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Retrieves one specific application by its exact name. Use whenever the user asks about a particular application (e.g. 'get details about SAP Application'). This is the preferred tool when an application name is mentioned.")]
    public async Task<object> GetApplicationByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        // Same early check as the search: it is outside the try, so it is neither logged nor
        // rewritten.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("Application name is required.");
        }

        try
        {
            ApplicationDto? application = await service.GetByNameAsync(name, ct);

            // When the service returns null for no match, the tool sends back an ordinary string
            // rather than throwing, so the client gets a readable answer.
            if (application is null)
            {
                return $"No application found with name '{name}'.";
            }

            return application;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Failed to get application by name '{Name}'", name);
            throw new InvalidOperationException($"Failed to retrieve application '{name}'. Please try again.");
        }
    }

    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Retrieves an application by name together with its monitored resources. Use when the user asks 'what resources does [application] have?' or wants to see an application's monitoring scope. Returns the application details plus a summary of each child resource including current health status.")]
    public async Task<object> GetApplicationWithResources(
        [Description("Exact application name to match")] string name,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new InvalidOperationException("Application name is required.");
        }

        try
        {
            // This result carries the application and its resources together, so one exact-name
            // call covers both.
            ApplicationWithResourcesDto? result = await service.GetWithResourcesAsync(name, ct);

            // No match is handled as in GetApplicationByName: a message string, not an error.
            if (result is null)
            {
                return $"No application found with name '{name}'.";
            }

            return result;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Unlike the list and search failures, these messages include the requested name.
            logger.LogError(ex, "Failed to get application with resources for '{Name}'", name);
            throw new InvalidOperationException($"Failed to retrieve application '{name}'. Please try again.");
        }
    }
}

namespace Gallerel.Core.McpServer.Features.Integrations.Presentation;

using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Features.Integrations.Application;
using Gallerel.Core.McpServer.Tools;

/// <summary>
/// MCP tools for querying Integrations.
/// </summary>
[McpToolGroup("integrations")]
[Authorize(Policy = "Policy.Integrations.Read")]
internal sealed class IntegrationTools
{
  /// <summary>
  /// Tools depend only on the interface, which resolves to the scoped IntegrationService.
  /// </summary>
  private readonly IIntegrationService _service;

  private readonly ILogger<IntegrationTools> _logger;

  public IntegrationTools(IIntegrationService service, ILogger<IntegrationTools> logger)
  {
    this._service = service;
    this._logger = logger;
  }

  /// <summary>
  /// Lists all Integrations with pagination.
  /// </summary>
  /// <param name="take">Number of rows to return (max 200).</param>
  /// <param name="skip">Rows to skip for paging.</param>
  /// <param name="ct">Cancellation token.</param>
  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Returns ALL integrations as a paginated list. Use only when the user wants to browse or see every integration, not when asking about a specific one by name.")]
  public async Task<IReadOnlyList<IntegrationDto>> ListIntegrations(
    [Description("Number of rows to return (max 200)")] int take = 50,
    [Description("Rows to skip for paging")] int skip = 0,
    CancellationToken ct = default)
  {
    // Any failure other than cancellation is logged in full and replaced with a generic message,
    // so exception details never reach the MCP caller. Cancellation passes through unchanged so
    // the request can end as cancelled.
    try
    {
      return await this._service.ListAsync(take, skip, ct);
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      this._logger.LogError(ex, "Failed to list integrations");
      throw new InvalidOperationException("Failed to retrieve integrations. Please try again.");
    }
  }

  /// <summary>
  /// Searches Integrations by name substring.
  /// </summary>
  /// <param name="term">Search term (partial match in name).</param>
  /// <param name="take">Number of rows to return (max 200).</param>
  /// <param name="skip">Rows to skip for paging.</param>
  /// <param name="ct">Cancellation token.</param>
  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Searches integrations by partial name match. Use ONLY when the user provides a search keyword but does NOT know the exact name.")]
  public async Task<IReadOnlyList<IntegrationDto>> SearchIntegrations(
    [Description("Substring to search in Name")] string term,
    [Description("Number of rows to return (max 200)")] int take = 50,
    [Description("Rows to skip for paging")] int skip = 0,
    CancellationToken ct = default)
  {
    // Empty or whitespace terms are rejected before the service is called, since they would match
    // every name.
    if (string.IsNullOrWhiteSpace(term))
    {
      throw new InvalidOperationException("Search term is required.");
    }

    try
    {
      return await this._service.SearchByNameAsync(term, take, skip, ct);
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      // The term is logged as a structured property rather than in the message text, so log
      // entries can be grouped by template.
      this._logger.LogError(ex, "Failed to search integrations for term '{Term}'", term);
      throw new InvalidOperationException("Failed to search integrations. Please try again.");
    }
  }

  /// <summary>
  /// Gets a Integration by name.
  /// </summary>
  /// <param name="name">Name.</param>
  /// <param name="ct">Cancellation token.</param>
  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Retrieves one specific integration by its exact name. Use whenever the user asks about a particular integration (e.g. 'get details about INT001', 'tell me about the SAP to D365 sync'). This is the preferred tool when an integration name or ID is mentioned. Do NOT use explain_integration unless the user explicitly asks for a deep drill-down or architecture overview.")]
  public async Task<object> GetIntegrationByName(
    [Description("Exact name to match")] string name,
    CancellationToken ct = default)
  {
    // Rejects blank names before any lookup; this error is thrown outside the try block, so it
    // reaches the caller with its own message.
    if (string.IsNullOrWhiteSpace(name))
    {
      throw new InvalidOperationException("Integration name is required.");
    }

    try
    {
      var dto = await this._service.GetByNameAsync(name, ct);
      // A missing integration is not an error: a plain text message goes back instead of the DTO,
      // which is why the return type is object.
      if (dto is null)
      {
        return $"No integration found with name '{name}'.";
      }

      return dto;
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      this._logger.LogError(ex, "Failed to get integration by name '{Name}'", name);
      // The caller's name is echoed back, but the underlying exception stays in the log only.
      throw new InvalidOperationException($"Failed to retrieve integration '{name}'. Please try again.");
    }
  }

  /// <summary>
  /// Lists Integrations that have custom metadata whose name or value contains the given substring.
  /// </summary>
  /// <param name="metadataValueSubstring">Substring to search within metadata names and values.</param>
  /// <param name="take">Number of rows to return (max 200).</param>
  /// <param name="skip">Rows to skip for paging.</param>
  /// <param name="ct">Cancellation token.</param>
  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("List integrations that have custom metadata matching a substring. Searches both the metadata definition name (e.g. 'SLA', 'Owner') AND the metadata value (e.g. 'Gold', '99.9%'). Use when asking 'which integrations have SLA?' or 'which integrations have value Gold?'.")]
  public async Task<IReadOnlyList<IntegrationWithMetadataDto>> ListIntegrationsWithMetadata(
    [Description("Substring to match against metadata name or value (e.g. 'SLA', 'Gold', '99.9%')")] string metadataValueSubstring,
    [Description("Number of rows (integrations) to return (max 200)")] int take = 50,
    [Description("Integrations to skip for paging")] int skip = 0,
    CancellationToken ct = default)
  {
    // Requires a non-blank substring; a blank one would match all metadata names and values.
    if (string.IsNullOrWhiteSpace(metadataValueSubstring))
    {
      throw new InvalidOperationException("Metadata value substring is required.");
    }

    try
    {
      // take and skip page over integrations, not over metadata rows, and are passed to the
      // service unchanged.
      return await this._service.ListWithMetadataAsync(metadataValueSubstring, take, skip, ct);
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      this._logger.LogError(ex, "Failed to list integrations with metadata '{Substring}'", metadataValueSubstring);
      throw new InvalidOperationException("Failed to retrieve integrations with metadata. Please try again.");
    }
  }

  /// <summary>
  /// Gets an Integration with its related Services, Systems (via services), and Contracts.
  /// Filters to active & not deleted entities.
  /// </summary>
  /// <param name="name">Integration name.</param>
  /// <param name="ct">Cancellation token.</param>
  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Get a single Integration by exact name with its related Services, Systems (resolved via Services), and Contracts. All filtered to active & not deleted. Returns a text message if not found. Use for understanding an integration's connected components.")]
  public async Task<object> GetIntegrationWithRelationships(
    [Description("Exact integration name")] string name,
    CancellationToken ct = default)
  {
    // Same blank-name rule as the other by-name lookups, checked before the service call.
    if (string.IsNullOrWhiteSpace(name))
    {
      throw new InvalidOperationException("Integration name is required.");
    }

    try
    {
      var dto = await this._service.GetWithRelationshipsAsync(name, ct);
      // Not found returns text, matching GetIntegrationByName, so callers must handle either a
      // string or a DTO.
      if (dto is null)
      {
        return $"No integration found with name '{name}'.";
      }

      return dto;
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      this._logger.LogError(ex, "Failed to get integration with relationships for '{Name}'", name);
      throw new InvalidOperationException($"Failed to retrieve integration '{name}' with relationships. Please try again.");
    }
  }

  /// <summary>
  /// Full drill-down: an Integration plus all its Services, Systems, Contracts, Flows
  /// (Source / Process / Destination), custom metadata, LogViews + MonitorViews (names only), and Resources.
  /// </summary>
  /// <param name="name">Exact Integration name.</param>
  /// <param name="ct">Cancellation token.</param>
  [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
  [Description("Deep drill-down into an integration's full architecture. Returns services, endpoints, message types, systems, contracts, flows, custom metadata, log views (names), monitor views, and resources in one call. Use ONLY when the user explicitly asks to 'explain' an integration or wants a comprehensive architecture overview. For simple details, use get_integration_by_name instead.")]
  public async Task<object> ExplainIntegration(
    [Description("Exact integration name (e.g. 'INT001: SAP to D365 Order Sync')")] string name,
    CancellationToken ct = default)
  {
    if (string.IsNullOrWhiteSpace(name))
    {
      throw new InvalidOperationException("Integration name is required.");
    }

    // Loads the widest graph of all the tools; its description steers assistants to it only for
    // explicit drill-down requests.
    try
    {
      var dto = await this._service.ExplainAsync(name, ct);
      // Not found returns a text message instead of null, so the assistant gets a readable answer.
      if (dto is null)
      {
        return $"No integration found with name '{name}'.";
      }

      return dto;
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      this._logger.LogError(ex, "Failed to explain integration '{Name}'", name);
      throw new InvalidOperationException($"Failed to explain integration '{name}'. Please try again.");
    }
  }
}

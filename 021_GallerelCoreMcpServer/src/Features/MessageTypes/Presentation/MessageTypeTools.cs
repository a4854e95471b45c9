using System.ComponentModel;

using Microsoft.AspNetCore.Authorization;

using ModelContextProtocol.Server;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.MessageTypes.Presentation;

/// <summary>
/// MCP tools for reading MessageType entities.
/// </summary>
[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("repository")]
internal sealed class MessageTypeTools
{
    private readonly IMessageTypeService _service;
    private readonly ILogger<MessageTypeTools> _logger;

    public MessageTypeTools(IMessageTypeService service, ILogger<MessageTypeTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// Returns ALL message types as a paginated list.
    /// </summary>
    /// <param name="take">Number of rows to return (max 200)</param>
    /// <param name="skip">Rows to skip for paging</param>
    /// <param name="ct">Cancellation token</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns ALL message types as a paginated list. Use only when the user wants to browse or see every message type, not when asking about a specific one by name.")]
    public async Task<IReadOnlyList<MessageTypeDto>> ListMessageTypes(
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // Errors other than cancellation are logged in full and replaced with a generic message,
        // so database details do not reach the MCP client.
        try
        {
            return await _service.ListAsync(take, skip, ct);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger.LogError(exception, "Failed to list message types");
            throw new InvalidOperationException("Failed to retrieve message types. Please try again.");
        }
    }

    /// <summary>
    /// Searches message types by partial name match.
    /// </summary>
    /// <param name="term">Substring to search in Name</param>
    /// <param name="take">Number of rows to return (max 200)</param>
    /// <param name="skip">Rows to skip for paging</param>
    /// <param name="ct">Cancellation token</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Searches message types by partial name match. Use ONLY when the user provides a search keyword but does NOT know the exact name.")]
    public async Task<IReadOnlyList<MessageTypeDto>> SearchMessageTypes(
        [Description("Substring to search in Name")] string term,
        [Description("Number of rows to return (max 200)")] int take = 50,
        [Description("Rows to skip for paging")] int skip = 0,
        CancellationToken ct = default)
    {
        // The tool rejects a blank term, although the service would quietly return an empty list
        // for one.
        if (string.IsNullOrWhiteSpace(term))
            throw new InvalidOperationException("Search term is required.");

        try
        {
            return await _service.SearchByNameAsync(term, take, skip, ct);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger.LogError(exception, "Failed to search message types for term '{Term}'", term);
            throw new InvalidOperationException("Failed to search message types. Please try again.");
        }
    }

    /// <summary>
    /// Retrieves one specific message type by its exact name.
    /// </summary>
    /// <param name="name">Exact name to match</param>
    /// <param name="ct">Cancellation token</param>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Retrieves one specific message type by its exact name. Use whenever the user asks about a particular message type (e.g. 'get details about OrderMessage', 'tell me about the OrderMessage type'). This is the preferred tool when a message type name is mentioned.")]
    public async Task<object> GetMessageTypeByName(
        [Description("Exact name to match")] string name,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new InvalidOperationException("MessageType name is required.");

        try
        {
            var messageType = await _service.GetByNameAsync(name, ct);
            // A missing type returns an explanation string rather than throwing, so the assistant
            // gets a readable answer.
            if (messageType == null)
                return $"No message type found with name '{name}'.";

            return messageType;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger.LogError(exception, "Failed to get message type by name '{Name}'", name);
            throw new InvalidOperationException($"Failed to retrieve message type '{name}'. Please try again.");
        }
    }
}

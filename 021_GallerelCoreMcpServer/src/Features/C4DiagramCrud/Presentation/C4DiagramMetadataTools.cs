/*
 * Wraps custom-metadata work on C4 diagrams as MCP tools: listing the definitions that may be
 * used, reading the values on one diagram, and attaching or detaching a value by ID. It shares the
 * diagram service with the CRUD and node tool classes and adds no logic beyond forwarding
 * arguments. Failures follow the same pattern as the other C4 tools: cancellation propagates, and
 * anything else is logged and rethrown as a generic InvalidOperationException. Nothing here
 * creates definitions or values, so a client lists definitions first and then attaches an existing
 * value ID.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;
using Gallerel.Core.McpServer.Tools;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Presentation;

[McpToolGroup("c4-diagrams")]
internal sealed class C4DiagramMetadataTools
{
    /// <summary>
    /// This is the same service interface the diagram CRUD tools use; metadata calls are just
    /// another slice of it.
    /// </summary>
    private readonly IC4DiagramCrudToolService _service;
    private readonly ILogger<C4DiagramMetadataTools> _logger;

    public C4DiagramMetadataTools(
        IC4DiagramCrudToolService service,
        ILogger<C4DiagramMetadataTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    [McpServerTool(
        ReadOnly = true,
        Destructive = false,
        OpenWorld = false),
        Authorize(Policy = "Policy.Repository.Read")]
    [Description("Lists the custom metadata definitions available to C4 diagrams. Attribute definitions and their values must pre-exist; they cannot be created through this tool.")]
    public async Task<IReadOnlyList<CustomMetaData>> c4_list_available_custom_metadata_definitions(
         [Description("Optional free-text filter applied to definition names, descriptions, and available values")] string? filter = null,
         [Description("Number of definitions to return (max 200). Defaults to 50.")] int take = 50,
         [Description("Number of rows to skip for paging. Defaults to 0.")] int skip = 0,
         CancellationToken ct = default)
    {
        try
        {
            // take defaults to 50 here, unlike the 25 used by the diagram and set lists. The
            // filter and both paging values are forwarded unchanged.
            return await _service.ListAvailableCustomMetadataDefinitionsAsync(
                filter,
                take,
                skip,
                ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to list available C4 custom metadata definitions");
            throw new InvalidOperationException("Failed to list available C4 custom metadata definitions. Please try again.");
        }
    }

    [McpServerTool(
        ReadOnly = true,
        Destructive = false,
        OpenWorld = false),
        Authorize(Policy = "Policy.Repository.Read")]
    [Description("Lists the custom metadata values currently attached to a C4 diagram.")]
    public async Task<object> c4_get_diagram_custom_metadata(
         [Description("The C4 diagram ID")] int diagramId,
         CancellationToken ct = default)
    {
        try
        {
            // The lookup goes by diagram ID alone, and the service result is returned as object
            // without reshaping.
            return await _service.GetDiagramCustomMetadataAsync(diagramId, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to list custom metadata for C4 diagram {DiagramId}", diagramId);
            throw new InvalidOperationException($"Failed to list custom metadata for C4 diagram {diagramId}. Please try again.");
        }
    }

    [McpServerTool(
        ReadOnly = false,
        Destructive = false,
        OpenWorld = false),
        Authorize(Policy = "Policy.C4DiagramSets.Modify")]
    [Description("Attaches an existing custom metadata value to a C4 diagram. customValueId is the ID of a pre-existing custom metadata value, not the definition ID — use c4_list_available_custom_metadata_definitions to discover available definitions and then select a value ID.")]
    public async Task<object> c4_attach_custom_metadata(
         [Description("The C4 diagram ID")] int diagramId,
         [Description("The pre-existing custom metadata value ID to attach")] int customValueId,
         CancellationToken ct = default)
    {
        try
        {
            // The second argument must be a value ID, not a definition ID. Both are plain ints
            // here, so only the service can tell a wrong kind of ID apart.
            return await _service.AttachCustomMetadataAsync(
                diagramId,
                customValueId,
                ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Both IDs are logged as structured properties, so a failed link can be traced to the
            // exact diagram and value pair.
            _logger.LogError(ex, "Failed to attach custom metadata value {CustomValueId} to C4 diagram {DiagramId}", customValueId, diagramId);
            throw new InvalidOperationException($"Failed to attach custom metadata value {customValueId} to C4 diagram {diagramId}. Please try again.");
        }
    }

    [McpServerTool(
        ReadOnly = false,
        Destructive = false,
        OpenWorld = false),
        Authorize(Policy = "Policy.C4DiagramSets.Modify")]
    [Description("Unlinks an existing custom metadata value from a C4 diagram without deleting the underlying definition.")]
    public async Task<object> c4_detach_custom_metadata(
         [Description("The C4 diagram ID")] int diagramId,
         [Description("The pre-existing custom metadata value ID to unlink")] int customValueId,
         CancellationToken ct = default)
    {
        try
        {
            // Detach takes the same ID pair and the same Modify policy as attach, so any link made
            // earlier can be undone with identical arguments.
            return await _service.DetachCustomMetadataAsync(
                diagramId,
                customValueId,
                ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to detach custom metadata value {CustomValueId} from C4 diagram {DiagramId}", customValueId, diagramId);
            throw new InvalidOperationException($"Failed to detach custom metadata value {customValueId} from C4 diagram {diagramId}. Please try again.");
        }
    }
}

using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

/// <summary>
/// Narrow seam over the custom-metadata mapping write surface used by MCP CRUD
/// tools (MCP-CRM-012). Mirrors the <c>IDocumentProfileStore</c> pattern —
/// avoids handing the full <c>IMonitorViewConfigurationService</c> interface
/// (~30 methods) to tests and to the tool surface.
/// </summary>
/// <remarks>
/// Writes route through the singleton instance backing diagram writes (the
/// generic <c>IMonitorViewConfigurationService</c> in production). Lifecycle
/// events fire under the configured ApplicationUser.
/// </remarks>
public interface IC4DiagramCustomMetadataRepository
{
    /// <summary>All custom-metadata definitions in the database.</summary>
    IReadOnlyList<CustomMetaData> GetDefinitions();

    /// <summary>All custom-metadata values attached to a single diagram.</summary>
    IReadOnlyList<CustomMetaData> GetByDiagramId(int diagramId);

    /// <summary>Attach a custom-metadata value to a diagram. Idempotent.</summary>
    void Attach(int diagramId, int customValueId, bool isActive, Guid correlationId);

    /// <summary>Detach a custom-metadata value from a diagram (soft-delete). No-op when not attached.</summary>
    void Detach(int diagramId, int customValueId, Guid correlationId);
}

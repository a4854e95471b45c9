/*
 * Thin adapter that forwards each C4 diagram custom-metadata call to CustomMetaDataManager, one
 * manager call per method, with no caching or checks of its own.
 */
using Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Infrastructure;

/// <summary>
/// Infrastructure adapter wrapping the existing CustomMetaDataManager to provide
/// MCP-side access to diagram-level custom metadata definitions and values.
/// </summary>
internal sealed class C4DiagramCustomMetadataRepository : IC4DiagramCustomMetadataRepository
{
    private CustomMetaDataManager _manager;

    public C4DiagramCustomMetadataRepository(CustomMetaDataManager manager)
    {
        _manager = manager;
    }

    public IReadOnlyList<CustomMetaData> GetDefinitions()
    {
        // Definitions are filtered to the C4Diagrams repository type, not to any one diagram.
        return _manager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.C4Diagrams);
    }

    public IReadOnlyList<CustomMetaData> GetByDiagramId(int diagramId)
    {
        return _manager.GetCustomMetaDatasByC4DiagramId(diagramId);
    }

    public void Attach(int diagramId, int customValueId, bool isActive, Guid correlationId)
    {
        // Maps to an upsert; the manager takes the value id before the diagram id, the reverse of
        // this method's parameter order.
        _manager.UpsertCustomValueInC4Diagram(customValueId, diagramId, isActive, correlationId);
    }

    public void Detach(int diagramId, int customValueId, Guid correlationId)
    {
        // Same argument swap as Attach.
        _manager.DeleteCustomValueFromC4Diagram(customValueId, diagramId, correlationId);
    }
}

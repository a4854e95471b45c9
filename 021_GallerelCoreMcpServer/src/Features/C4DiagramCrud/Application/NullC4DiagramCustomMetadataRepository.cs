using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

/// <summary>
/// Admin API not configured in this host. Compatibility checks remain testable without HTTP.
/// </summary>
internal sealed class NullC4DiagramCustomMetadataRepository : IC4DiagramCustomMetadataRepository
{
    public IReadOnlyList<CustomMetaData> GetDefinitions()
        => Array.Empty<CustomMetaData>();

    /// <summary>
    /// Returns an empty list for any diagramId, even one where Attach was just called, because
    /// nothing is stored.
    /// </summary>
    public IReadOnlyList<CustomMetaData> GetByDiagramId(int diagramId)
        => Array.Empty<CustomMetaData>();

    /// <summary>
    /// Does nothing and never fails, so callers run the same flow without the Admin API.
    /// </summary>
    public void Attach(int diagramId, int customValueId, bool isActive, Guid correlationId)
    {
    }

    public void Detach(int diagramId, int customValueId, Guid correlationId)
    {
    }
}

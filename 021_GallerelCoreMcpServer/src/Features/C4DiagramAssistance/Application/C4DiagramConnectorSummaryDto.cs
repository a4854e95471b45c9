namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>Compact projection of a C4 relationship connector for AI-friendly serialization.</summary>
/// <param name="ConnectorId">Primary connector identifier.</param>
/// <param name="Label">Relationship label.</param>
/// <param name="SourceNodeId">Source container node id.</param>
/// <param name="TargetNodeId">Target container node id.</param>
public record C4DiagramConnectorSummaryDto(int ConnectorId, string Label, int? SourceNodeId, int? TargetNodeId);

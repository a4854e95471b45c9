/*
 * Shapes the data exchanged when building diagrams from BizTalk applications: a topology graph of
 * nodes and edges, a generation request, and the replies for success or for a clash with an
 * existing diagram set. The graph keeps nodes and edges as two flat lists, and each edge names its
 * endpoints by string ids rather than object references. The request covers application names,
 * diagram types, per-application grounding, an optional monitoring window and conflict handling.
 * BizTalkC4IntegrationOptions groups the same three integration-landscape values that close the
 * request. The types carry no logic, and their non-nullable strings and lists start out empty
 * rather than null.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.WebApiCore.ApiControllers.Dtos
{
    public sealed class BizTalkTopologyNodeDto
    {
        public string Id { get; set; } = string.Empty;

        public string NodeType { get; set; } = string.Empty;

        public string Label { get; set; } = string.Empty;

        public string? Technology { get; set; }

        public string? Description { get; set; }

        /// <summary>
        /// Stays null when no properties are supplied, unlike the non-nullable strings above, which
        /// start as empty strings.
        /// </summary>
        public Dictionary<string, string>? Properties { get; set; }
    }

    public sealed class BizTalkTopologyEdgeDto
    {
        public string SourceId { get; set; } = string.Empty;

        public string TargetId { get; set; } = string.Empty;

        public string? Label { get; set; }

        public string EdgeType { get; set; } = string.Empty;

        public string? Technology { get; set; }

        public Dictionary<string, string>? Properties { get; set; }
    }

    public sealed class BizTalkTopologyGraphDto
    {
        public string ApplicationName { get; set; } = string.Empty;

        public string? Description { get; set; }

        public bool IncludesReferencedApplications { get; set; }

        public Dictionary<string, string>? Properties { get; set; }

        /// <summary>
        /// Both lists start empty, so callers can add nodes and edges without a null check.
        /// </summary>
        public List<BizTalkTopologyNodeDto> Nodes { get; set; } = new();

        public List<BizTalkTopologyEdgeDto> Edges { get; set; } = new();
    }

    public sealed class BizTalkC4GenerateRequest
    {
        public string BizTalkApplicationName { get; set; } = string.Empty;

        /// <summary>
        /// Sits alongside the single-name property; the two are independent, and this class
        /// enforces no precedence between them.
        /// </summary>
        public List<string> BizTalkApplicationNames { get; set; } = new();

        public long LogAgentValueId { get; set; }

        public List<Gallerel.Libraries.Model.Config.Types.C4DiagramType> DiagramTypesToGenerate { get; set; } = new();

        public bool IncludeReferencedApplications { get; set; }

        public string? ScopeEntityType { get; set; }

        public int? ScopeEntityId { get; set; }

        public string? TargetSetName { get; set; }

        public string? DiagramSetName { get; set; }

        public bool GenerateGallerelRepositoryArtifacts { get; set; }

        public List<BizTalkApplicationGroundingRequest> ApplicationGroundings { get; set; } = new();

        /// <summary>
        /// Defaults to true, so a request that leaves it unset still asks for this metadata; a
        /// client must send false to turn it off.
        /// </summary>
        public bool GenerateSnapshotProvenanceCustomMetadata { get; set; } = true;

        public bool AddMonitoring { get; set; }

        public int? BizTalkMonitorAgentId { get; set; }

        /// <summary>
        /// FromDate and ToDate are both optional, and no ordering between them is checked here.
        /// </summary>
        public DateTimeOffset? FromDate { get; set; }

        public DateTimeOffset? ToDate { get; set; }

        public int? MaxEntries { get; set; }

        public string? ConflictResolution { get; set; }

        public int? ExistingDiagramSetId { get; set; }

        public bool UpdateIntegrationLandscape { get; set; }

        public int? TargetIntegrationId { get; set; }

        public string? TargetIntegrationName { get; set; }
    }

    public sealed class BizTalkApplicationGroundingRequest
    {
        public string BizTalkApplicationName { get; set; } = string.Empty;

        public string? ScopeEntityType { get; set; }

        public int? ScopeEntityId { get; set; }

        public string? ScopeEntityName { get; set; }

        public bool? CreateIfMissing { get; set; }
    }

    /// <summary>
    /// As a positional record it has value equality, so two instances holding the same three values
    /// compare equal.
    /// </summary>
    public sealed record BizTalkC4IntegrationOptions(
        bool UpdateIntegrationLandscape,
        int? TargetIntegrationId,
        string? TargetIntegrationName);

    public sealed class BizTalkC4GenerateResponse
    {
        public int DiagramSetId { get; set; }

        public string RedirectUrl { get; set; } = string.Empty;

        public int DiagramsCreated { get; set; }
    }

    public sealed class BizTalkC4ConflictResponse
    {
        public int ExistingDiagramSetId { get; set; }

        public string? Message { get; set; }

        public List<string>? Options { get; set; }
    }
}

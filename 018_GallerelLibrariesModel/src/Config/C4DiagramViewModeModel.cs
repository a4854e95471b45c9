using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// C4 Diagram View Mode model - returned by TRY_GetC4DiagramView for the view mode payload.
/// Contains all rendering nodes/boundaries/connectors, decoration meta links, grouped links,
/// and enrichment summary. Remote actions are excluded from this model.
/// </summary>
[Serializable]
public class C4DiagramViewModeModel
{
    /// <summary>
    /// Init-only properties make the view payload read-only once built; build a new instance to
    /// change a value.
    /// </summary>
    public int C4DiagramId { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Description { get; init; }
    public C4DiagramType DiagramType { get; init; }
    public C4DiagramState DiagramState { get; init; }
    public bool IsShared { get; init; }
    public string? WebSite { get; init; }
    public DateTime Created { get; init; }
    public DateTime Changed { get; init; }
    public int? ScopeEntityType { get; init; }
    public int? ScopeEntityId { get; init; }
    public string? ScopeEntityName { get; init; }
    public C4NodeEntityType? SubjectEntityType { get; init; }
    public int? SubjectEntityId { get; init; }
    public string? SubjectEntityName { get; init; }
    public int DynamicStepIssueCount { get; init; }
    /// <summary>
    /// Starts as an empty object, so clients always get a metadata block even when nothing is
    /// filled in.
    /// </summary>
    public C4ViewModeSetMetadataModel SetMetadata { get; init; } = new();
    public bool HasRemoteActions { get; init; }
    // True when this diagram has at least one auto-created (IsDashed=1) connector
    public bool HasDynamicDiagram { get; init; }
    // Null when not requested; always present when requested (empty list if no log views available)
    [JsonProperty("_flowSearchResults", NullValueHandling = NullValueHandling.Ignore)]
    public List<FlowSearchResultService>? FlowSearchResults { get; init; }
    /// <summary>
    /// Omitted from the JSON when null, so clients can tell "not requested" apart from an empty
    /// list.
    /// </summary>
    [JsonProperty("TraceRows", NullValueHandling = NullValueHandling.Ignore)]
    public List<DynamicLogViewTraceRow>? TraceRows { get; init; }
    /// <summary>
    /// Omitted from the JSON when null, like the other trace fields.
    /// </summary>
    [JsonProperty("TraceSummary", NullValueHandling = NullValueHandling.Ignore)]
    public DynamicLogViewTraceSummary? TraceSummary { get; init; }
    /// <summary>
    /// Omitted from the JSON when null, so an absent issues list is simply missing.
    /// </summary>
    [JsonProperty("TraceIssues", NullValueHandling = NullValueHandling.Ignore)]
    public List<DynamicLogViewParticipantIssue>? TraceIssues { get; init; }
    /// <summary>
    /// Render collections start empty so the payload always holds arrays, even for a diagram with
    /// nothing in it.
    /// </summary>
    public List<C4ViewModeNodeModel> Nodes { get; init; } = new();
    public List<C4ViewModeBoundaryModel> Boundaries { get; init; } = new();
    public List<C4ViewModeConnectorModel> Connectors { get; init; } = new();
    public C4ViewModeGroupedLinksModel GroupedLinks { get; init; } = new();
    public C4ViewModeEnrichmentSummaryModel EnrichmentSummary { get; init; } = new();
}

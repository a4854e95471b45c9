using Gallerel.Libraries.Model.Config.Types;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents a single navigation link entry in view-mode.
/// </summary>
[global::System.Serializable]
public class C4ViewModeGroupedLinkEntryModel
{
   /// <summary>
   /// Gets link id.
   /// </summary>
   [JsonProperty("LinkId")]
   public int C4DiagramLinkId { get; init; }

   /// <summary>
   /// Gets source node id.
   /// </summary>
   [JsonProperty("SourceNodeId")]
   public int? SourceC4DiagramNodeId { get; init; }

   /// <summary>
   /// Gets source node display name.
   /// </summary>
   public string? SourceNodeName { get; init; }

   /// <summary>
   /// Gets source boundary id.
   /// </summary>
   [JsonProperty("SourceBoundaryId")]
   public int? SourceC4DiagramBoundaryId { get; init; }

   /// <summary>
   /// Gets source boundary display name.
   /// </summary>
   public string? SourceBoundaryName { get; init; }

   /// <summary>
   /// Gets target diagram id.
   /// </summary>
   [JsonProperty("TargetDiagramId")]
   public int TargetC4DiagramId { get; init; }

   /// <summary>
   /// Gets target diagram name.
   /// </summary>
   public string? TargetDiagramName { get; init; }

   /// <summary>
   /// Gets the set id that contains the target diagram.
   /// Null when the target diagram is not yet assigned to a set.
   /// </summary>
   public int? TargetDiagramSetId { get; init; }

   /// <summary>
   /// Gets the name of the set that contains the target diagram.
   /// Null when the target diagram is not yet assigned to a set.
   /// </summary>
   public string? TargetDiagramSetName { get; init; }

   /// <summary>
   /// Gets the diagram type of the target diagram (e.g. Context, Container, Component).
   /// </summary>
   public C4DiagramType? TargetDiagramType { get; init; }

   /// <summary>
   /// Gets the current state of the target diagram (Draft or Published).
   /// </summary>
   public C4DiagramState? TargetDiagramState { get; init; }

   /// <summary>
   /// Gets the name of the entity that anchors the target diagram scope
   /// (e.g. the System or Service entity that scopes the Context or Container diagram).
   /// </summary>
   public string? TargetScopeEntityName { get; init; }

   /// <summary>
   /// Gets a value indicating whether this link was created automatically by a BPM import.
   /// </summary>
   public bool IsAutoCreated { get; init; }

   /// <summary>
   /// Gets how this link was produced (Manual, Imported, or Inferred).
   /// </summary>
   public C4LinkOriginType LinkOrigin { get; init; }

   /// <summary>
   /// Gets the display label for LinkOrigin (e.g. "manual", "imported", "inferred").
   /// </summary>
   public string LinkOriginLabel { get; init; } = "manual";

   /// <summary>
   /// Gets the human-readable explanation of why this link was matched, if available.
   /// </summary>
   public string MatchExplanation { get; init; } = string.Empty;

   /// <summary>
   /// Gets a value indicating whether this link is healthy, a stub, or requires remediation.
   /// </summary>
   public C4LinkStatus Status { get; init; }

   /// <summary>
   /// Gets the cause of stub or remediation status, or None for healthy links.
   /// </summary>
   public C4LinkStatusReason StatusReason { get; init; }

   /// <summary>
   /// Gets the how-arrived provenance classification for this suggestion.
   /// RepositoryBound suggestions come from canonical C4Item anchor matching (Tier 1–3).
   /// EnterpriseArchitectureMatch suggestions are fuzzy endpoint-name similarity fallbacks (Tier 4).
   /// </summary>
   public C4LinkSourceType LinkSourceType { get; init; } = C4LinkSourceType.RepositoryBound;

   /// <summary>
   /// Gets a short, display-friendly label for LinkSourceType (e.g. "repository-bound" or "name matching").
   /// </summary>
   public string LinkSourceLabel { get; init; } = "repository-bound";

   /// <summary>
   /// Gets the pill kind that determines the color, icon, and popover content (Jump vs Stub).
   /// </summary>
   public C4NavigationPillKind PillKind { get; init; }
}

using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents connector payload for runtime view mode.
/// </summary>
[global::System.Serializable]
public class C4ViewModeConnectorModel
{
   /// <summary>
   /// Gets connector id.
   /// </summary>
   [JsonProperty("ConnectorId")]
   public int C4DiagramConnectorId { get; init; }

   /// <summary>
   /// Gets source node id.
   /// </summary>
   [JsonProperty("SourceNodeId")]
   public int SourceC4DiagramNodeId { get; init; }

   /// <summary>
   /// Gets target node id.
   /// </summary>
   [JsonProperty("TargetNodeId")]
   public int TargetC4DiagramNodeId { get; init; }

   /// <summary>
   /// Gets display label.
   /// </summary>
   public string? Label { get; init; }

   /// <summary>
   /// Gets optional protocol/technology.
   /// </summary>
   public string? Protocol { get; init; }

   /// <summary>
   /// Gets connector direction (0 Left-Right, 1 Right-Left) using existing C4ConnectorDirection scale.
   /// </summary>
   public int Direction { get; init; } = 1;

   /// <summary>
   /// Gets optional relation order.
   /// </summary>
   public int? RelOrder { get; init; }

   /// <summary>
   /// Gets bidirectional visual flag.
   /// </summary>
   public bool IsBidirectional { get; init; }

   /// <summary>
   /// Gets dashed visual flag.
   /// </summary>
   public bool IsDashed { get; init; }

   /// <summary>
   /// Gets the number of diagrams available as drill-through targets for the source entity.
   /// </summary>
   public int DrillThroughCount { get; init; }

   /// <summary>
   /// Gets the ordered list of diagrams that can be navigated to from the source entity.
   /// </summary>
   public List<C4ConnectorDrillThroughItemModel> DrillThroughTargets { get; init; } = [];

   /// <summary>
   /// Gets the aggregated relationship member connectors when this row was collapsed by
   /// container pair during Mermaid-to-Drawio export. Empty for non-collapsed connectors.
   /// All members share the same relationship shape (source container, target container,
   /// direction, and technology) by definition of the collapsing.
   /// </summary>
   public List<C4ViewModeConnectorRelationMemberModel> RelationshipMembers { get; init; } = [];

   /// <summary>
   /// Gets or sets per-connector dynamic step resolution result.
   /// Set for each connector that had dynamic steps resolved.
   /// </summary>
   public C4DynamicStepResolution? DynamicStep { get; set; }
}

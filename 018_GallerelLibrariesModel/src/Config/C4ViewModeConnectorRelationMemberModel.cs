using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents a connector member that was aggregated into a parent connector during
/// Mermaid-to-Drawio export. Carries the labels and protocol of the original BPMN/legacy
/// connectors so downstream tooling can preserve fidelity after the aggregation step.
/// </summary>
[Serializable]
public class C4ViewModeConnectorRelationMemberModel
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
   /// Gets display label of the underlying connector.
   /// </summary>
   public string? Label { get; init; }

   /// <summary>
   /// Gets optional protocol/technology for the underlying connector.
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
   /// Gets BPM message type identifier when the underlying connector was sourced from a
   /// BPM definition. Null for connectors imported from Mermaid/Draw.io or for BPM stubs.
   /// </summary>
   public int? MessageTypeId { get; init; }

   /// <summary>
   /// Gets BPM message type name when the underlying connector was sourced from a BPM definition.
   /// Null for connectors imported from Mermaid/Draw.io or for BPM stubs.
   /// </summary>
   public string? MessageTypeName { get; init; }
}

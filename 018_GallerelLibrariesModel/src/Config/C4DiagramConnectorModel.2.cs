using System;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// C4 Diagram Connector entity - a typed protocol line between two nodes in a diagram.
/// Represents relationships like "Uses HTTPS", "Queries via TDS", "Sends via AMQP", etc.
/// </summary>
[Serializable]
public class C4DiagramConnectorModel
{
    /// <summary>
    /// Unique identifier for the connector within a diagram
    /// </summary>
    [Newtonsoft.Json.JsonProperty("ConnectorId")]
    public int C4DiagramConnectorId { get; set; }

    /// <summary>
    /// Foreign key to parent diagram
    /// </summary>
    public int C4DiagramId { get; set; }

    /// <summary>
    /// Source node ID (where relationship originates)
    /// </summary>
    [Newtonsoft.Json.JsonProperty("SourceNodeId")]
    public int SourceC4DiagramNodeId { get; set; }

    /// <summary>
    /// Target node ID (where relationship ends)
    /// </summary>
    [Newtonsoft.Json.JsonProperty("TargetNodeId")]
    public int TargetC4DiagramNodeId { get; set; }

    /// <summary>
    /// User-editable label displayed on the relationship (e.g., "Uses HTTPS", "Queries via TDS")
    /// </summary>
    public string? Label { get; set; }

    /// <summary>
    /// Primary protocol name (e.g., "HTTPS", "TCP", "AMQP", "SMTP")
    /// </summary>
    public string? Protocol { get; set; }

    /// <summary>
    /// Optional numeric ordering for narrative sequence (e.g., step 1, step 2, step 3). 
    /// Null if relationships are unordered.
    /// </summary>
    public int? RelOrder { get; set; }

    /// <summary>
    /// X coordinate of line start (route point 1) for layout restoration
    /// </summary>
    public double? X1 { get; set; }

    /// <summary>
    /// Y coordinate of line start (route point 1) for layout restoration
    /// </summary>
    public double? Y1 { get; set; }

    /// <summary>
    /// X coordinate of line end (route point 2) for layout restoration
    /// </summary>
    public double? X2 { get; set; }

    /// <summary>
    /// Y coordinate of line end (route point 2) for layout restoration
    /// </summary>
    public double? Y2 { get; set; }

    /// <summary>
    /// Optional explicit protocol direction. Defaults to 1 for legacy/manual compatibility.
    /// </summary>
    public int Direction { get; set; } = 1;

    /// <summary>
    /// True when Direction is OutboundAndInbound. Defaults to false; DB default is 0.
    /// </summary>
    public bool IsBidirectional { get; set; }

    /// <summary>
    /// True if this is an auto-created dashed line (Layer 3 pub/sub reactive relationship).
    /// Auto-created lines use DisableMultipleOperationType + ReversePortType + ContentType filter.
    /// </summary>
    public bool IsDashed { get; set; }

    /// <summary>
    /// FK to ContentTypeTag for message type filtering shown on the relationship.
    /// Only populated for auto-created dashed lines; null for manually drawn connectors.
    /// </summary>
    public int? MessageTypeId { get; set; }

    /// <summary>
    /// Display name for the message type from ContentTypeTag.
    /// Read-time only; not persisted.
    /// </summary>
    public string? MessageTypeName { get; set; }

    /// <summary>
    /// Optional JSON array of route points for dashed connector paths.
    /// When present, rendering should use these points instead of X1/Y1/X2/Y2.
    /// </summary>
    public string? WaypointsJson { get; set; }

    /// <summary>
    /// Identifies the source of the generated connector (i.e. "EntityRelationSync"). Null for manually created connectors.
    /// </summary>
    public string? GenerationSource { get; set; }
}

using Gallerel.Libraries.Model.Config.Types;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents node payload for runtime view mode.
/// </summary>
[Serializable]
public class C4ViewModeNodeModel
{
   /// <summary>
   /// Gets node id.
   /// </summary>
   [JsonProperty("NodeId")]
   public int C4DiagramNodeId { get; init; }

   /// <summary>
   /// Gets the Mermaid/C4 alias used as the unique address system for this node.
   /// In Mermaid syntax this is what appears in double quotes: rel(alias, ...).
   /// </summary>
   public string Alias { get; init; } = string.Empty;

   /// <summary>
   /// Gets the optional containing boundary id.
   /// </summary>
   [JsonProperty("BoundaryId")]
   public int? C4DiagramBoundaryId { get; init; }

   /// <summary>
   /// Gets the stable participant key preserved from the source of the diagram (prefixed with source format).
   /// </summary>
   public string? ParticipantKey { get; init; }

   /// <summary>
   /// Gets display name.
   /// </summary>
   public string? DisplayName { get; init; }

   /// <summary>
   /// Gets the C4 element kind for proper stereotype rendering.
   /// </summary>
   public C4ElementKind C4ElementKind { get; init; }

   /// <summary>
   /// Gets node entity type.
   /// </summary>
   public C4NodeEntityType RepositoryEntityType { get; init; }

   /// <summary>
   /// Gets node entity id.
   /// </summary>
   public int? RepositoryEntityId { get; init; }

   /// <summary>
   /// Gets technology.
   /// </summary>
   public string? Technology { get; init; }

   /// <summary>
   /// Gets a value indicating whether the node technology is an explicit override.
   /// </summary>
   public bool IsTechnologyOverridden { get; init; }

   /// <summary>
   /// Gets optional node description.
   /// </summary>
   public string? Description { get; init; }

   /// <summary>
   /// Gets persisted x coordinate.
   /// </summary>
   public double? X { get; init; }

   /// <summary>
   /// Gets persisted y coordinate.
   /// </summary>
   public double? Y { get; init; }

   /// <summary>
   /// Gets persisted width.
   /// </summary>
   public double? Width { get; init; }

   /// <summary>
   /// Gets persisted height.
   /// </summary>
   public double? Height { get; init; }

   /// <summary>
   /// Gets assigned C4 component type id.
   /// </summary>
   [JsonProperty("TypeId")]
   public int? C4ComponentTypeId { get; init; }

   /// <summary>
   /// Gets a value indicating whether the node component type is an explicit override.
   /// </summary>
   public bool IsComponentTypeOverridden { get; init; }

   /// <summary>
   /// Gets the assigned component type name when available.
   /// </summary>
   public string? ComponentTypeName { get; init; }

   /// <summary>
   /// Gets the assigned component type description when available.
   /// </summary>
   public string? ComponentTypeDescription { get; init; }

   /// <summary>
   /// Gets the assigned component type category when available.
   /// </summary>
   public string? ComponentTypeCategory { get; init; }

   /// <summary>
   /// Gets the resolved repository entity name when available.
   /// </summary>
   public string? EntityName { get; init; }

   /// <summary>
   /// Gets the resolved technology from the linked repository entity when available.
   /// </summary>
   public string? ResolvedTechnology { get; init; }

   /// <summary>
   /// Gets the resolved repository container type when available.
   /// </summary>
   public int? C4ContainerType { get; init; }

   /// <summary>
   /// Gets the component type icon source (None, Upload, Url, Embedded).
   /// </summary>
   public int? ComponentTypeIconSource { get; init; }

   /// <summary>
   /// Gets the component type icon reference (URL or resource name).
   /// </summary>
   public string? ComponentTypeIconReference { get; init; }

   /// <summary>
   /// Gets the resolved icon/type display name, preferring component type over entity type.
   /// </summary>
   public string? ResolvedComponentTypeName { get; init; }

   /// <summary>
   /// Gets the resolved repository entity description when available.
   /// </summary>
   public string? EntityDescription { get; init; }

   /// <summary>
   /// Gets the linked logical-node diagram name where this component is defined.
   /// </summary>
   public string? LogicalNodeName { get; init; }

   /// <summary>
   /// Gets the linked logical-node diagram id where this component exists.
   /// </summary>
   public int? LogicalNodeDiagramId { get; init; }

   /// <summary>
   /// Gets the linked logical-node id used by this component when available.
   /// </summary>
   [JsonProperty("LogicalNodeId")]
   public int? LogicalC4DiagramNodeId { get; init; }

   /// <summary>
   /// Gets whether the current user is allowed to view the bound repository item detail page.
   /// Null when entity type has no repository access concept or ACL could not confirm.
   /// </summary>
   public bool? CanViewRepositoryItem { get; init; }

   /// <summary>
   /// Gets the per-entity-type operational summary for the bound repository entity, if any.
   /// </summary>
   public C4OperationalSummaryBase? OperationalSummary { get; init; }

   /// <summary>
   /// Gets node enrichment data.
   /// </summary>
   public C4ViewModeNodeEnrichmentModel Enrichment { get; init; } = new();
}

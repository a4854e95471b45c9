using Gallerel.Libraries.Model.Config.Types;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// A C4 boundary projected for view-mode rendering.
/// </summary>
[Serializable]
public class C4ViewModeBoundaryModel
{
   /// <summary>
   /// Gets the boundary identifier.
   /// </summary>
   [JsonProperty("BoundaryId")]
   public int C4DiagramBoundaryId { get; init; }

   /// <summary>
   /// Gets the Mermaid/C4 alias for this boundary.
   /// Used as an address system by child relation entries to reference
   /// the parent container by name (Mermaid-style string addressing).
   /// </summary>
   public string Alias { get; init; } = string.Empty;

   /// <summary>
   /// Gets the display name of the boundary.
   /// </summary>
   public string DisplayName { get; init; } = string.Empty;

   /// <summary>
   /// Gets the boundary type (Enterprise, System, or Container).
   /// </summary>
   public C4BoundaryType BoundaryType { get; init; }

   /// <summary>
   /// Gets the parent boundary identifier, if this boundary is nested.
   /// </summary>
   [JsonProperty("ParentBoundaryId")]
   public int? ParentC4DiagramBoundaryId { get; init; }

   /// <summary>
   /// Gets the referenced domain identifier when this boundary represents a C4 domain.
   /// </summary>
   public int? DomainId { get; init; }

   /// <summary>
   /// Gets the repository entity type for Container boundaries.
   /// </summary>
   public C4NodeEntityType RepositoryEntityType { get; init; }

   /// <summary>
   /// Gets the repository entity identifier for Container boundaries.
   /// </summary>
   public int? RepositoryEntityId { get; init; }

   /// <summary>
   /// Gets the display name of the bound domain (resolved by caller).
   /// </summary>
   public string? DomainName { get; init; }

   /// <summary>
   /// Gets the domain description used when this boundary is visualized as an external child node.
   /// </summary>
   public string? DomainDescription { get; init; }

   /// <summary>
   /// Gets the optional boundary description.
   /// </summary>
   public string? Description { get; init; }

   /// <summary>
   /// Gets the persisted x coordinate for this boundary.
   /// </summary>
   public double? X { get; init; }

   /// <summary>
   /// Gets the persisted y coordinate for this boundary.
   /// </summary>
   public double? Y { get; init; }

   /// <summary>
   /// Gets the persisted width for this boundary.
   /// </summary>
   public double? Width { get; init; }

   /// <summary>
   /// Gets the persisted height for this boundary.
   /// </summary>
   public double? Height { get; init; }

   /// <summary>
   /// Gets the assigned C4 component type identifier, if any.
   /// </summary>
   [JsonProperty("TypeId")]
   public int? C4ComponentTypeId { get; init; }

   /// <summary>
   /// Gets a value indicating whether the component type is overridden for this boundary.
   /// </summary>
   public bool IsComponentTypeOverridden { get; init; }

   /// <summary>
   /// Gets the type of icon source (None, Upload, Url, or Embedded).
   /// </summary>
   public int? ComponentTypeIconSource { get; init; }

   /// <summary>
   /// Gets the icon reference/path/resource name.
   /// </summary>
   public string? ComponentTypeIconReference { get; init; }

   /// <summary>
   /// Gets the resolved type name (component type name or entity technology).
   /// </summary>
   public string? ResolvedComponentTypeName { get; init; }

   /// <summary>
   /// Gets a value indicating whether this boundary represents the diagram subject.
   /// </summary>
   public bool IsSubjectBoundary { get; init; }

   /// <summary>
   /// Gets whether the current user is allowed to view the bound repository item detail page.
   /// </summary>
   public bool? CanViewRepositoryItem { get; init; }

   /// <summary>
   /// Gets the per-entity-type operational summary for the bound repository entity, if any.
   /// </summary>
   public C4OperationalSummaryBase? OperationalSummary { get; init; }
}

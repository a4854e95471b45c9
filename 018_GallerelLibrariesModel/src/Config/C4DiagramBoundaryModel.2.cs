using System;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// C4 Diagram Boundary entity - a containing boundary within a diagram (System_Boundary, Enterprise_Boundary, or Container_Boundary).
/// Boundaries can be nested within parent boundaries.
/// Uses GUID-based alias for C4 compatibility.
/// </summary>
[Serializable]
public class C4DiagramBoundaryModel
{
    /// <summary>
    /// Unique identifier for the boundary within a diagram
    /// </summary>
    [Newtonsoft.Json.JsonProperty("BoundaryId")]
    public int C4DiagramBoundaryId { get; set; }

    /// <summary>
    /// Foreign key to parent diagram
    /// </summary>
    public int C4DiagramId { get; set; }

    /// <summary>
    /// C4 alias for this boundary (auto-generated GUID format, C4-compliant unique identifier)
    /// </summary>
    public string Alias { get; set; } = string.Empty;

    /// <summary>
    /// Display name shown in the diagram
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Boundary type: 0=System_Boundary, 1=Enterprise_Boundary, 2=Container_Boundary
    /// </summary>
    public int BoundaryType { get; set; }

    /// <summary>
    /// Foreign key to parent boundary (for nesting), null if top-level boundary.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("ParentBoundaryId")]
    public int? ParentC4DiagramBoundaryId { get; set; }

    /// <summary>
    /// Domain/department grouping (nullable FK to Domain)
    /// </summary>
    public int? DomainId { get; set; }

    /// <summary>
    /// Rendering order for boundaries within the diagram
    /// </summary>
    public int BoundaryOrder { get; set; }

    /// <summary>
    /// Boundary title/description
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Cached boundary width for diagram layout
    /// </summary>
    public double? Width { get; set; }

    /// <summary>
    /// Cached boundary height for diagram layout
    /// </summary>
    public double? Height { get; set; }

    /// <summary>
    /// X coordinate for diagram layout (top-left corner)
    /// </summary>
    public double? X { get; set; }

    /// <summary>
    /// Y coordinate for diagram layout (top-left corner)
    /// </summary>
    public double? Y { get; set; }

    /// <summary>
    /// True when this boundary represents the diagram subject element.
    /// </summary>
    public bool IsSubjectBoundary { get; set; }
    /// <summary>
    /// Architecture component type id.
    /// With explicit field mapping specified, Dapper.Contrib reads column TypeId directly into this property via [JsonProperty("TypeId")].
    /// Do NOT rename this property without verifying the C4DiagramBoundary schema column name.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("TypeId")]
    public int? C4ComponentTypeId { get; set; }

    /// <summary>
    /// When true, TypeId was manually overridden; the finding loop will not overwrite it.
    /// </summary>
    public bool IsComponentTypeOverridden { get; set; }

    /// <summary>
    /// Generated boundaries use service key (i.e. "service-42"). Null for manually created boundaries.
    /// </summary>
    public string? GenerationKey { get; set; }

    /// <summary>
    /// Identifies the source of the generated boundary (i.e. "EntityRelationSync"). Null for manually created boundaries.
    /// </summary>
    public string? GenerationSource { get; set; }

    /// <summary>
    /// Populated at read time - stores which entity type this boundary's node represents.
    /// </summary>
    public int? RepositoryEntityType { get; set; }

    /// <summary>
    /// Populated at read time - stores the repository entity id this boundary's node represents.
    /// </summary>
    public int? RepositoryEntityId { get; set; }

    /// <summary>
    /// Resolved icon source for the boundary's C4ComponentType - populated at read time via JOIN, not stored.
    /// </summary>
    public int? ComponentTypeIconSource { get; set; }

    /// <summary>
    /// Resolved icon reference for the boundary's C4ComponentType - populated at read time via JOIN, not stored.
    /// </summary>
    public string? ComponentTypeIconReference { get; set; }

    /// <summary>
    /// Resolved component type name for this boundary - populated at read time via COALESCE(B.TypeId, S.ComponentTypeId) JOIN.
    /// Boundary-level TypeId overrides the linked service's ComponentTypeId.
    /// </summary>
    public string? ResolvedComponentTypeName { get; set; }
}

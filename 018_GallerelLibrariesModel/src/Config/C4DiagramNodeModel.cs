using System;
using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// C4 Diagram Node entity - an element (Person, System, Container, Component, Database, or Stub) positioned in a diagram.
/// Uses GUID-based alias internally for C4 compatibility while maintaining numeric touchpoint identifiers.
/// </summary>
[Serializable]
public class C4DiagramNodeModel
{
    /// <summary>
    /// Unique identifier for the node within a diagram
    /// </summary>
    [Newtonsoft.Json.JsonProperty("NodeId")]
    public int C4DiagramNodeId { get; set; }

    /// <summary>
    /// Foreign key to parent diagram
    /// </summary>
    public int C4DiagramId { get; set; }

    /// <summary>
    /// Foreign key to parent boundary (null if not inside a boundary)
    /// </summary>
    [Newtonsoft.Json.JsonProperty("BoundaryId")]
    public int? C4DiagramBoundaryId { get; set; }

    /// <summary>
    /// C4 alias for this node - GUID for Person/Container/Component/Stub, Repository.Datalake RowGUID for Database.
    /// </summary>
    public string Alias { get; set; } = string.Empty;

    /// <summary>
    /// Display name shown in the diagram
    /// </summary>
    public string? DisplayName { get; set; }

    /// <summary>
    /// C4 element kind: Person, System, SystemExt, Container, ContainerDb, ContainerDbExt, ContainerExt,
    /// Component, ComponentDb, ComponentDbExt, ComponentExt, or Stub.
    /// </summary>
    public C4ElementKind C4ElementKind { get; set; }

    /// <summary>
    /// Which repository entity type this node references (None, Service, Endpoint, Database, Queue, Proxy).
    /// C4_Stub and C4_External nodes are None.
    /// </summary>
    public C4NodeEntityType RepositoryEntityType { get; set; }

    /// <summary>
    /// ID in the corresponding repository table. Nullable for Proxy (unmapped), C4_Stub, and C4_External.
    /// </summary>
    public int? RepositoryEntityId { get; set; }

    /// <summary>
    /// Protocol/technology used by the system (e.g., "BizTalk/WCF", "SQL Server", "Azure Service Bus").
    /// Populated for System, SystemExt, and Container elements.
    /// </summary>
    public string? Technology { get; set; }

    /// <summary>
    /// When true, Technology was manually overridden; the finding loop will not overwrite it.
    /// </summary>
    public bool IsTechnologyOverridden { get; set; }

    /// <summary>
    /// Optional description or notes about the element
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// X coordinate for diagram layout (optional, used by visual tools)
    /// </summary>
    public double? X { get; set; }

    /// <summary>
    /// Y coordinate for diagram layout (optional, used by visual tools)
    /// </summary>
    public double? Y { get; set; }

    /// <summary>
    /// Width for diagram layout (optional)
    /// </summary>
    public double? Width { get; set; }

    /// <summary>
    /// Height for diagram layout (optional)
    /// </summary>
    public double? Height { get; set; }

    /// <summary>
    /// Architecture component type id for this diagram finding.
    /// With explicit field mapping specified, Dapper.Contrib reads column TypeId directly into this property via [JsonProperty("TypeId")].
    /// Do NOT rename this property without verifying the C4DiagramNode schema column name.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("TypeId")]
    public int? C4ComponentTypeId { get; set; }

    /// <summary>
    /// When true, TypeId was manually overridden for this diagram finding.
    /// </summary>
    public bool IsComponentTypeOverridden { get; set; }

    /// <summary>
    /// Lifecycle: 0=Decommissioned, 1=UnderConstruction, 2=InProduction.
    /// Default is 2: all existing nodes and manually-created nodes are treated as fully live until explicitly changed.
    /// Two-way synced with ServiceInventory.Endpoint.EndpointState - see Endpoint entity for full documentation.
    /// </summary>
    public int LifecycleState { get; set; } = 2;

    /// <summary>
    /// Display order inside the parent boundary for overflow-tolerant auto-layout.
    /// </summary>
    public int NodeOrder { get; set; }

    /// <summary>
    /// Optional FK to another node in this diagram. When set, clicking this node navigates to the referenced node's sub-view.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("LogicalNodeId")]
    public int? LogicalC4DiagramNodeId { get; set; }

    /// <summary>
    /// Generated nodes use service key (i.e. "service-42"). Null for manually created nodes.
    /// </summary>
    public string? GenerationKey { get; set; }

    /// <summary>
    /// Identifies the source of the generated node (i.e. "EntityRelationSync"). Null for manually created nodes.
    /// </summary>
    public string? GenerationSource { get; set; }

    /// <summary>
    /// Resolved component type name - populated at read time via JOIN, not stored as a direct column.
    /// </summary>
    public string? ComponentTypeName { get; set; }

    /// <summary>
    /// Resolved component type description - populated at read time via JOIN, not stored as a direct column.
    /// </summary>
    public string? ComponentTypeDescription { get; set; }

    /// <summary>
    /// Resolved component type category - populated at read time via JOIN, not stored as a direct column.
    /// </summary>
    public string? ComponentTypeCategory { get; set; }

    /// <summary>
    /// Resolved icon source - populated at read time via JOIN, not stored as a direct column.
    /// </summary>
    public int? ComponentTypeIconSource { get; set; }

    /// <summary>
    /// Resolved icon reference - populated at read time via JOIN, not stored as a direct column.
    /// </summary>
    public string? ComponentTypeIconReference { get; set; }

    /// <summary>
    /// Runtime container subtype (WS/SB/DB/OR) - populated at read time via LEFT JOIN on ServiceInventory.Service or Endpoint,
    /// not stored as a direct column. DB and OR nodes intentionally map to the same column.
    /// </summary>
    public int? C4ContainerType { get; set; }

    /// <summary>
    /// Repository entity name, resolved at read time via JOIN per RepositoryEntityType.
    /// </summary>
    public string? EntityName { get; set; }

    /// <summary>
    /// Root-level inherited technology - populated at read time via recursive CTE.
    /// Differs from Technology, which is the explicit override on this row.
    /// </summary>
    public string? ResolvedTechnology { get; set; }

    /// <summary>
    /// Resolved component type name - populated at read time via COALESCE(N.TypeId, Svc.ComponentTypeId) JOIN.
    /// Differs from ComponentTypeName which only reads N.TypeId; this column also falls back to the linked Service's type.
    /// </summary>
    public string? ResolvedComponentTypeName { get; set; }

    /// <summary>
    /// Name of the node referenced by LogicalC4DiagramNodeId - populated at read time via self-JOIN, not stored as a direct column.
    /// </summary>
    public string? LogicalNodeName { get; set; }

    /// <summary>
    /// Diagram ID of the node referenced by LogicalC4DiagramNodeId - populated at read time via self-JOIN, not stored as a direct column.
    /// </summary>
    public int? LogicalNodeDiagramId { get; set; }
}

using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// C4 Model Diagram entity - a complete C4 architecture diagram at a specific container level.
/// Uses GUID-based aliases internally for C4 compatibility while maintaining numeric touchpoint identifiers for repository nodes.
/// </summary>
[Serializable]
public class C4DiagramModel : IConfigItem
{
    /// <summary>
    /// Every child collection starts empty so a new diagram serialises as empty lists rather than
    /// nulls and callers can add items directly.
    /// </summary>
    public C4DiagramModel()
    {
        Boundaries = new List<C4DiagramBoundaryModel>();
        Nodes = new List<C4DiagramNodeModel>();
        Links = new List<C4DiagramLinkModel>();
        Connectors = new List<C4DiagramConnectorModel>();
        RuntimeSteps = new List<C4RuntimeStepModel>();
    }

    /// <summary>
    /// Unique identifier for the diagram
    /// </summary>
    public int C4DiagramId { get; set; }

    /// <summary>
    /// Foreign key to the normalized diagram set.
    /// </summary>
    public int C4DiagramSetId { get; set; }

    /// <summary>
    /// Optional description of the diagram
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Mutually exclusive C4 diagram import mode selected at creation time.
    /// </summary>
    public C4DiagramMode DiagramMode { get; set; }

    /// <summary>
    /// Display name of the C4 diagram
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// C4 diagram type: Context, Container, Component, System Landscape, Dynamic, Deployment
    /// </summary>
    public C4DiagramType DiagramType { get; set; } = C4DiagramType.Container; // Default to Container

    /// <summary>
    /// Diagram publication state: Draft, Active, or Archived.
    /// Combined with <see cref="IsShared"/> and <see cref="WebSite"/> determines rendering eligibility.
    /// </summary>
    public C4DiagramState DiagramState { get; set; } = C4DiagramState.Active;

    /// <summary>
    /// Whether the diagram is visible to all users.
    /// </summary>
    public bool IsShared { get; set; }

    /// <summary>
    /// Optional owner user ID for this diagram (nullable FK to AspNetUsers)
    /// </summary>
    public int? OwnerId { get; set; }

    /// <summary>
    /// Optional website/URL associated with the diagram
    /// </summary>
    public string? WebSite { get; set; }

    /// <summary>
    /// Scope entity type indicating what landscape element this diagram documents (EntityTypeEnum value, nullable).
    /// </summary>
    public int? ScopeEntityType { get; set; }

    /// <summary>
    /// Scope entity ID indicating which specific landscape element this diagram documents (nullable).
    /// </summary>
    public int? ScopeEntityId { get; set; }

    /// <summary>
    /// Scope entity display name. Populated at read via JOIN.
    /// </summary>
    public string? ScopeEntityName { get; set; }

    /// <summary>
    /// Joined from <c>C4DiagramSet.Name</c> at read time. Not persisted on the diagram row.
    /// </summary>
    public string? C4DiagramSetName { get; set; }

    /// <summary>
    /// Generated diagrams use service key (i.e. "service-42"). Null for manually created diagrams.
    /// </summary>
    public string? GenerationKey { get; set; }

    /// <summary>
    /// Indicates if this diagram was auto-generated from entity relation data.
    /// </summary>
    public bool IsGenerated { get; set; }

    /// <summary>
    /// Audit fields - when diagram was created
    /// </summary>
    public DateTime Created { get; set; }

    /// <summary>
    /// Audit fields - username who created the diagram
    /// </summary>
    public string CreatedBy { get; set; } = string.Empty;

    /// <summary>
    /// Audit fields - when diagram was last changed
    /// </summary>
    public DateTime Changed { get; set; }

    /// <summary>
    /// Audit fields - username who last changed the diagram
    /// </summary>
    public string ChangedBy { get; set; } = string.Empty;

    /// <summary>
    /// Custom metadata attached to this diagram
    /// </summary>
    public List<CustomMetaData>? CustomMetaDatas { get; set; }

    /// <summary>
    /// List of boundaries (System_Boundary, Enterprise_Boundary, Container_Boundary) within this diagram
    /// </summary>
    public List<C4DiagramBoundaryModel> Boundaries { get; set; }

    /// <summary>
    /// List of nodes (Person, System, Container, Component, or Stub) in this diagram
    /// </summary>
    public List<C4DiagramNodeModel> Nodes { get; set; }

    /// <summary>
    /// List of drill-down links from inventory elements to other C4 diagrams.
    /// </summary>
    public List<C4DiagramLinkModel> Links { get; set; }

    /// <summary>
    /// List of connectors/relationships between nodes
    /// </summary>
    public List<C4DiagramConnectorModel> Connectors { get; set; }

    /// <summary>
    /// C4-native runtime flow model. Each row is one ordered step in a request/response sequence.
    /// Participant columns (ParticipantAAlias / ParticipantBAlias) hold C4 element aliases
    /// (person-{guid}, service-{guid}, {guid}, or Info-{guid}).
    /// </summary>
    public List<C4RuntimeStepModel> RuntimeSteps { get; set; }

    /// <summary>
    /// Gets the configuration item type for this entity
    /// </summary>
    public ConfigItemTypes GetConfigItemType()
    {
        // Fixed type tag; config handling that works across item types relies on it to tell a
        // diagram apart from other config items.
        return ConfigItemTypes.C4Diagram;
    }

    /// <summary>
    /// Returns the diagram identifier as a nullable integer
    /// </summary>
    public int? GetItemId()
    {
        // Never null here, but a diagram not yet saved returns 0 rather than null.
        return this.C4DiagramId;
    }
}

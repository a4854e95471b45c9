using System;
using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Serializable C4 diagram link directed anchor relationship.
/// Maps to the <c>C4DiagramLink</c> database table.
/// </summary>
[Serializable]
public class C4DiagramLinkModel
{
    /// <summary>
    /// Unique identifier for the link.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("LinkId")]
    public int C4DiagramLinkId { get; set; }

    /// <summary>
    /// Foreign key to the diagram that contains the anchor.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("SourceDiagramId")]
    public int SourceC4DiagramId { get; set; }

    /// <summary>
    /// Foreign key to the node in the source diagram (mutually exclusive with <see cref="SourceC4DiagramBoundaryId"/>).
    /// </summary>
    [Newtonsoft.Json.JsonProperty("SourceNodeId")]
    public int? SourceC4DiagramNodeId { get; set; }

    /// <summary>
    /// Foreign key to the boundary in the source diagram (mutually exclusive with <see cref="SourceC4DiagramNodeId"/>).
    /// </summary>
    [Newtonsoft.Json.JsonProperty("SourceBoundaryId")]
    public int? SourceC4DiagramBoundaryId { get; set; }

    /// <summary>
    /// Foreign key to the diagram that is opened by the anchor.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("TargetDiagramId")]
    public int TargetC4DiagramId { get; set; }

    /// <summary>
    /// Semantic direction and drill behavior of the link.
    /// </summary>
    public C4DiagramLinkType LinkType { get; set; }

    /// <summary>
    /// When true, the link was auto-created by the import or generation pipeline.
    /// </summary>
    public bool IsAutoCreated { get; set; }

    /// <summary>
    /// Optional generation key used by the auto-link pipeline.
    /// </summary>
    public string? GenerationKey { get; set; }

    /// <summary>
    /// Defaults to a repository-bound link; keep this in step with LinkSourceLabel so a new link
    /// reports a matching source type and label.
    /// </summary>
    public C4LinkSourceType LinkSourceType { get; set; } = C4LinkSourceType.RepositoryBound;

    /// <summary>
    /// Text form of LinkSourceType for display; nothing here ties the two, so changing one default
    /// without the other gives a link whose label disagrees with its type.
    /// </summary>
    public string LinkSourceLabel { get; set; } = "repository-bound";

    /// <summary>
    /// Display name of the source node. Populated on reads for UI display.
    /// </summary>
    public string? SourceNodeName { get; set; }

    /// <summary>
    /// Display name of the source boundary. Populated on reads for UI display.
    /// </summary>
    public string? SourceBoundaryName { get; set; }

    /// <summary>
    /// Display name of the target diagram. Populated on reads for UI display.
    /// </summary>
    public string? TargetDiagramName { get; set; }
    /// <summary>
    /// Set of the target diagram, carried so the UI can open a drill-down target that lives in
    /// another set.
    /// </summary>
    public int? TargetDiagramSetId { get; set; }
}

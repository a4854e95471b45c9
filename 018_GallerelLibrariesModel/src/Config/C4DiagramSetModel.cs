using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Folder / environment context for a set of related C4 diagrams.
/// Groups diagrams (one per environment, domain, or partner).
/// </summary>
[Serializable]
public class C4DiagramSetModel
{
    /// <summary>
    /// Primary key of the set; diagrams point to it through C4DiagramModel.C4DiagramSetId.
    /// </summary>
    public int C4DiagramSetId { get; set; }

    /// <summary>
    /// Display name for the diagram set (for example "Production Landscape" or "UAT landscape").
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Optional long-form description.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Mutually exclusive C4 diagram import mode.
    /// </summary>
    public C4DiagramMode DiagramMode { get; set; } = C4DiagramMode.Layered;

    /// <summary>
    /// Optional website or link shown in the diagram set header.
    /// </summary>
    public string? WebSite { get; set; }

    /// <summary>
    /// Audit timestamp (set on create). Read from C4DiagramSet.Created.
    /// </summary>
    public DateTime Created { get; set; }

    /// <summary>
    /// Username who created the diagram set.
    /// </summary>
    public string CreatedBy { get; set; } = string.Empty;

    /// <summary>
    /// Audit timestamp (updated on every change). Read from C4DiagramSet.Changed.
    /// </summary>
    public DateTime Changed { get; set; }

    /// <summary>
    /// Username who last changed the diagram set.
    /// </summary>
    public string ChangedBy { get; set; } = string.Empty;

    /// <summary>
    /// Tags assigned to the diagram set (used by bulk grant selectors).
    /// </summary>
    public List<ArticleTag> ArticleTags { get; set; } = new();
    public List<Tag> Tags { get; set; } = new();

    /// <summary>
    /// Diagrams in Active state.
    /// Populated at read time; not persisted.
    /// </summary>
    public int ActiveDiagramCount { get; set; }

    /// <summary>
    /// Diagrams in Draft state.
    /// Populated at read time; not persisted.
    /// </summary>
    public int DraftDiagramCount { get; set; }

    /// <summary>
    /// Roles assigned to the diagram set (used by role list display).
    /// </summary>
    public List<Role>? Roles { get; set; }
}

using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>Context inputs to the projection service beyond the diagram model itself.</summary>
public sealed class C4ProjectionRequest
{
    /// <summary>Optional focal node: expand its boundary membership.</summary>
    public int? FocalNodeId { get; init; }

    /// <summary>Optional focal boundary: expand its children.</summary>
    public int? FocalBoundaryId { get; init; }

    /// <summary>Boundaries the drawing session has already expanded.</summary>
    public IReadOnlyCollection<int> ExpandedBoundaryIds { get; init; } = Array.Empty<int>();

    /// <summary>
    /// When true, expanded boundaries also reveal the children of nested
    /// expanded child boundaries (context/wide-angle views). Focal views expand
    /// only direct members of each expanded boundary.
    /// </summary>
    public bool PreloadBoundaryChildren { get; init; }
}

/// <summary>A node in the projected graph.</summary>
public sealed class C4ProjectionNode
{
    /// <summary>Stable model node id (used by the drawing session for expansion requests).</summary>
    public int NodeId { get; init; }

    /// <summary>Stable alias of the overlay node.</summary>
    public string Alias { get; init; } = string.Empty;

    /// <summary>Display name.</summary>
    public string? DisplayName { get; init; }

    /// <summary>Kind of element (Person/Boundary/Container/Component/Datastore).</summary>
    public C4ElementKind Kind { get; init; }

    /// <summary>Boundary the node belongs to (null for top-level nodes).</summary>
    public int? BoundaryId { get; init; }

    /// <summary>Boundary alias (null for top-level nodes).</summary>
    public string? BoundaryAlias { get; init; }

    /// <summary>Domain entity type the element represents.</summary>
    public C4NodeEntityType RepositoryEntityType { get; init; }

    /// <summary>Domain entity id.</summary>
    public int? RepositoryEntityId { get; init; }

    /// <summary>True for the focal node of a focused view.</summary>
    public bool IsFocal { get; init; }
}

/// <summary>A relationship in the projected graph.</summary>
public sealed class C4ProjectionEdge
{
    /// <summary>Stable model connector id.</summary>
    public int EdgeId { get; init; }

    /// <summary>Source node id.</summary>
    public int SourceNodeId { get; init; }

    /// <summary>Target node id.</summary>
    public int TargetNodeId { get; init; }

    /// <summary>Relationship direction flag.</summary>
    public int Direction { get; init; }

    /// <summary>Edge label.</summary>
    public string? Label { get; init; }

    /// <summary>Edge technology.</summary>
    public string? Technology { get; init; }

    /// <summary>Step order for flow views (null = static relationship).</summary>
    public int? RelOrder { get; init; }
}

/// <summary>
/// A boundary the projection reduced to a visual + continuation marker because
/// expanding it was not requested (or would exceed budget).
/// </summary>
public sealed class C4ProjectionContinuation
{
    /// <summary>Boundary id.</summary>
    public int BoundaryId { get; init; }

    /// <summary>Boundary alias.</summary>
    public string BoundaryAlias { get; init; } = string.Empty;

    /// <summary>Number of nodes hidden behind this boundary.</summary>
    public int HiddenChildNodeCount { get; init; }
}

/// <summary>View hints carried alongside the topology (never gate-blocking).</summary>
public sealed class C4ProjectionViewHints
{
    /// <summary>Focal node id when the view has a focal node.</summary>
    public int? FocusNodeId { get; init; }

    /// <summary>Focal boundary id when the view has a focal boundary.</summary>
    public int? FocusBoundaryId { get; init; }

    /// <summary>
    /// Boundaries that rendered expanded (the requested ones plus any pulled in
    /// by the focal node's membership).
    /// </summary>
    public List<int> ExpandedBoundaryIds { get; init; } = new();

    /// <summary>
    /// Projection warnings, e.g. requested expanded boundary ids with no
    /// matching overlay node.
    /// </summary>
    public List<string> Warnings { get; init; } = new();
}

/// <summary>The projected graph: visible nodes, edges and continuation markers.</summary>
public sealed class C4ProjectionResult
{
    /// <summary>Visible nodes.</summary>
    public List<C4ProjectionNode> Nodes { get; init; } = new();

    /// <summary>Visible relationships.</summary>
    public List<C4ProjectionEdge> Edges { get; init; } = new();

    /// <summary>Collapsed boundaries awaiting expansion.</summary>
    public List<C4ProjectionContinuation> Continuations { get; init; } = new();

    /// <summary>View hints and diagnostics.</summary>
    public C4ProjectionViewHints ViewHints { get; init; } = new();
}

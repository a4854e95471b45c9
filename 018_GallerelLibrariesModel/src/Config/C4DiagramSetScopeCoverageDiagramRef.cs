/*
 * A compact reference to one diagram listed in a coverage cell. It carries the diagram's identity,
 * type, state, mode, scope entity, subject entity and audit timestamps.
 */
using System;
using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class C4DiagramSetScopeCoverageDiagramRef
{
    public int C4DiagramId { get; set; }
    public string DiagramName { get; set; } = string.Empty;
    public string? Description { get; set; }
    /// <summary>
    /// A plain int here, not the C4DiagramType enum that C4DiagramModel uses for the same idea.
    /// </summary>
    public int DiagramType { get; set; }
    public C4DiagramState DiagramState { get; set; }
    public C4DiagramMode DiagramMode { get; set; }
    public int? ScopeEntityType { get; set; }
    public int? ScopeEntityId { get; set; }
    public string? ScopeEntityName { get; set; }
    public C4NodeEntityType? SubjectEntityType { get; set; }
    public int? SubjectEntityId { get; set; }
    public string? SubjectEntityName { get; set; }
    public DateTime Created { get; set; }
    public DateTime Changed { get; set; }
}

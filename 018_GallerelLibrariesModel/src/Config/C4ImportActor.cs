/*
 * One actor parsed from an imported diagram. It is identified by its alias and carries its kind, a
 * position hint, an optional containing boundary alias, optional source geometry and a source cell
 * id.
 */
using System;
using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class C4ImportActor
{
    public string Alias { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public C4ImportActorKind ActorKind { get; set; }
    public int PositionHint { get; set; }
    public string? BoundaryAlias { get; set; }
    public double? X { get; set; }
    public double? Y { get; set; }
    public double? Width { get; set; }
    public double? Height { get; set; }
    public string? SourceCellId { get; set; }
}

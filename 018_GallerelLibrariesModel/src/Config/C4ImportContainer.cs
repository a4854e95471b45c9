/*
 * One container or component parsed from an import. It has an alias, name, technology,
 * description, element kind (Container unless set), optional boundary alias, optional geometry,
 * source cell id and repository entity id.
 */
using System;
using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class C4ImportContainer
{
    public string Alias { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Technology { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public C4ElementKind C4ElementKind { get; set; } = C4ElementKind.Container;
    public string? BoundaryAlias { get; set; }
    /// <summary>
    /// Computed from C4ElementKind and never stored. It is true only for ContainerDb,
    /// ContainerDbExt, ComponentDb and ComponentDbExt, and false for any other kind, such as
    /// Container or ComponentExt.
    /// </summary>
    public bool IsDatabase =>
        C4ElementKind == C4ElementKind.ContainerDb
        || C4ElementKind == C4ElementKind.ContainerDbExt
        || C4ElementKind == C4ElementKind.ComponentDb
        || C4ElementKind == C4ElementKind.ComponentDbExt;
    public double? X { get; set; }
    public double? Y { get; set; }
    public double? Width { get; set; }
    public double? Height { get; set; }
    public string? SourceCellId { get; set; }
    public int? RepositoryEntityId { get; set; }
}

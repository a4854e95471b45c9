/*
 * One boundary parsed from an import. It holds its alias, name, type, the containers inside it, an
 * optional parent alias, optional source geometry and a subject-shell candidate flag.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class C4ImportBoundary
{
    public string Alias { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public C4BoundaryType BoundaryType { get; set; }
    public List<C4ImportContainer> Children { get; set; } = new();
    /// <summary>
    /// Nesting points at another boundary by alias string, not by database id.
    /// </summary>
    public string? ParentAlias { get; set; }
    public double? X { get; set; }
    public double? Y { get; set; }
    public double? Width { get; set; }
    public double? Height { get; set; }
    public string? SourceCellId { get; set; }
    public bool IsSubjectShellCandidate { get; set; }
}

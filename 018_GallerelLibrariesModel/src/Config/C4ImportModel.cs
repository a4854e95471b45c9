using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// A C4 diagram parsed from imported markup (Mermaid, Structurizr DSL, draw.io).
/// </summary>
[Serializable]
public class C4ImportModel
{
    public C4DiagramType DiagramType { get; set; }

    public string? DiagramTitle { get; set; }

    public List<C4ImportActor> Actors { get; set; } = [];

    public List<C4ImportContainer> Containers { get; set; } = [];

    public List<C4ImportBoundary> Boundaries { get; set; } = [];

    public List<C4ImportRelationship> Relationships { get; set; } = [];

    public List<string> Warnings { get; set; } = [];

    /// <summary>
    /// Style directives the parser skipped.
    /// </summary>
    public int SkippedStyleDirectiveCount { get; set; }

    /// <summary>
    /// Embedded SVG icons found while parsing, one entry per distinct icon.
    /// </summary>
    public List<C4ImportIconEntry> IconStagingEntries { get; set; } = [];
}

/// <summary>
/// One embedded SVG icon and the aliases of the shapes that carry it.
/// </summary>
[Serializable]
public class C4ImportIconEntry(string hostAlias, string svgContent)
{
    public string HostAlias { get; } = hostAlias;

    public string SvgContent { get; } = svgContent;

    /// <summary>
    /// Further shapes carrying the same icon.
    /// </summary>
    public List<string> AdditionalHostAliases { get; } = [];

    public int? MatchedIconAssetId { get; set; }

    public int? MatchedComponentTypeId { get; set; }

    public string? MatchedComponentTypeName { get; set; }

    /// <summary>
    /// Adds a shape that carries this icon; an alias already held is not added again.
    /// </summary>
    public void AddHostAlias(string alias)
    {
        if (!string.Equals(alias, HostAlias, StringComparison.OrdinalIgnoreCase)
            && !AdditionalHostAliases.Contains(alias, StringComparer.OrdinalIgnoreCase))
        {
            AdditionalHostAliases.Add(alias);
        }
    }
}

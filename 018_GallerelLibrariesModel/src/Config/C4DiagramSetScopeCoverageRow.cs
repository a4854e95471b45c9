#nullable enable

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// One scope row of a diagram set's coverage grid, with one cell per diagram level keyed by the
/// level's C4DiagramType value.
/// </summary>
[Serializable]
public class C4DiagramSetScopeCoverageRow
{
    public string ScopeKey { get; set; } = string.Empty;

    public string Label { get; set; } = string.Empty;

    public string? ScopeDetails { get; set; }

    public string RowKind { get; set; } = string.Empty;

    public int? ScopeEntityType { get; set; }

    public int? ScopeEntityId { get; set; }

    public string? ScopeEntityName { get; set; }

    /// <summary>
    /// Scopes a landscape row covers.
    /// </summary>
    public List<string> CoveredScopeNames { get; set; } = [];

    public Dictionary<int, C4DiagramSetScopeCoverageCell> Cells { get; set; } = [];
}

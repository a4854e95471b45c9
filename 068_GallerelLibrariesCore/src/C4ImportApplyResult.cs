namespace Gallerel.Libraries.Core;

/// <summary>
/// What an import apply did: the new diagram, the Systems, Services and Domains it created, the
/// relationships it skipped, warnings for what was imported unbound, and the component types
/// created for imported icons (by node alias).
/// </summary>
public sealed class C4ImportApplyResult
{
    public int C4DiagramId { get; set; }
    public List<string> CreatedSystems { get; } = [];
    public List<string> CreatedServices { get; } = [];
    public List<string> CreatedDomains { get; } = [];
    public int SkippedRelationships { get; set; }
    public List<string> Warnings { get; } = [];
    public Dictionary<string, int> CreatedIconComponentTypes { get; } = new(StringComparer.OrdinalIgnoreCase);
}

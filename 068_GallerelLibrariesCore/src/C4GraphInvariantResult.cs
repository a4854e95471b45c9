namespace Gallerel.Libraries.Core;

/// <summary>
/// Result of graph invariant verification.
/// </summary>
public sealed class C4GraphInvariantResult
{
    /// <summary>
    /// Violations keep insertion order and are not deduplicated. Only code in this assembly can add
    /// them, through the internal Add.
    /// </summary>
    private readonly List<C4GraphInvariantViolation> _violations = [];

    /// <summary>All violations found (empty when the graph is valid).</summary>
    public IReadOnlyList<C4GraphInvariantViolation> Violations => _violations;

    /// <summary>True when the graph has no violations.</summary>
    public bool IsValid => _violations.Count == 0;

    /// <summary>Adds a violation.</summary>
    internal void Add(C4GraphInvariantCode code, string message, int? entityId = null, string? alias = null)
    {
        _violations.Add(new C4GraphInvariantViolation
        {
            Code = code,
            Message = message,
            EntityId = entityId,
            Alias = alias,
        });
    }
}

namespace Gallerel.Libraries.Core;

/// <summary>
/// Result returned on a concurrency conflict (ETag mismatch, or a missing ETag on a mutation).
/// The mutation is rejected; the caller should reload the current version and offer the optimistic
/// options (apply explicitly against the new version, or branch from it) instead of forcing an overwrite.
/// </summary>
public sealed class C4ConcurrencyConflict
{
    /// <summary>True when the supplied version did not match the stored one (or none was supplied).</summary>
    public bool IsConflict { get; init; }

    /// <summary>The ETag the caller supplied (null when missing).</summary>
    public string? ClientETag { get; init; }

    /// <summary>The current (server) ETag — reload to obtain it.</summary>
    public string CurrentETag { get; init; } = string.Empty;

    /// <summary>Optimistic options the client can offer; the mutation is rejected by default.</summary>
    public IReadOnlyList<C4ConcurrencyAction> SuggestedActions { get; init; } = Array.Empty<C4ConcurrencyAction>();

    /// <summary>Human-readable reason for the conflict.</summary>
    public string? Reason { get; init; }
}

/// <summary>Strict optimistic defaults: a mismatch is a conflict, never a silent merge (reconcile-contract section 5).</summary>
public enum C4ConcurrencyAction { Reload, ApplyAsPatch, CreateBranchFromCurrent }

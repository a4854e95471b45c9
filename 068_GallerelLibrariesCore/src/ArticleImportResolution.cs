/*
 * A record holding the result of matching a bundle document's slug against existing documents;
 * IsConflict is derived solely from ConflictReason.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Libraries.Core;

/// <summary>Outcome of resolving a bundle document's slug against existing documents; holds no mutable state.</summary>
/// <param name="Destination">The document the import writes to, or null for a create.</param>
/// <param name="RequestedSlug">The slug the bundle asks for.</param>
/// <param name="ConflictReason">Null unless refused.</param>
public sealed record ArticleImportResolution(Model.Config.Article? Destination, string RequestedSlug, string? ConflictReason = null)
{
    /// <summary>
    /// After IsConflict returns true, the compiler treats ConflictReason as non-null, so callers
    /// can read it without a null check.
    /// </summary>
    [MemberNotNullWhen(true, nameof(ConflictReason))]
    public bool IsConflict => this.ConflictReason != null;
}

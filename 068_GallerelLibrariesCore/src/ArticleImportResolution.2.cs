namespace Gallerel.Libraries.Core;

using System.Diagnostics.CodeAnalysis;

using Gallerel.Libraries.Model.Config;

/// <summary>
/// Outcome of the C8 conflict policy for one import entry (FR-3.3.2, §6.3, DR-3): either apply
/// into <see cref="Destination"/> (null = create fresh), or a reported conflict naming the
/// reason. A Slug collision never overwrites silently.
/// </summary>
public sealed record ArticleImportResolution(Article Destination, string RequestedSlug, string ConflictReason)
{
    /// <summary>
    /// This lets the compiler treat ConflictReason as non-null after an IsConflict check, so
    /// callers can read it without a null test.
    /// </summary>
    [MemberNotNullWhen(true, nameof(ConflictReason))]
    public bool IsConflict => ConflictReason is not null;
}

/*
 * Defines the contract for fetching configuration candidates for a scope, and the candidate list
 * it returns.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>Configuration search candidates for a scope.</summary>
public interface IItemSearchProvider
{
    Task<ItemSearchCandidateSet> GetCandidatesAsync(ItemSearchScope scope, CancellationToken ct = default);
}

public sealed class ItemSearchCandidateSet
{
    public List<ItemSearchCandidate> Items { get; set; } = [];
    /// <summary>
    /// Set when the source had more matching candidates than it returned.
    /// </summary>
    public bool Truncated { get; set; }
}

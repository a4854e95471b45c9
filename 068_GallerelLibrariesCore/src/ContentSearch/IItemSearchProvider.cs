using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// Provides the candidates of an item search.
/// </summary>
public interface IItemSearchProvider
{
    /// <summary>
    /// Gets the candidates within the scope.
    /// </summary>
    Task<ItemSearchCandidateSet> GetCandidatesAsync(ItemSearchScope scope, CancellationToken ct = default);
}

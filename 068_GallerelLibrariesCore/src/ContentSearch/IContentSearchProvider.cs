namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// Provides the candidates of a content search.
/// </summary>
public interface IContentSearchProvider
{
    /// <summary>
    /// Gets the candidates within the scope.
    /// </summary>
    Task<ContentSearchCandidateSet> GetCandidatesAsync(ContentSearchScope scope, CancellationToken ct = default);
}

/*
 * Supplies configuration items as search candidates by passing the scope straight to the
 * repository query. It completes synchronously and wraps the result in an already finished task.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// Applications, interfaces, endpoints and related records, read as search candidates from the
/// repository. Field semantics, token rules and ranking remain in the shared engine.
/// </summary>
public sealed class ItemSearchProvider(RepositoryContext repository) : IItemSearchProvider
{
    private readonly RepositoryContext _repository = repository ?? throw new ArgumentNullException(nameof(repository));

    public Task<ItemSearchCandidateSet> GetCandidatesAsync(ItemSearchScope scope, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(scope);
        ct.ThrowIfCancellationRequested();

        var items = _repository.SelectSearchCandidates(scope);
        // Every row carries the total candidate count. Truncation is reported when the first row's
        // total exceeds the rows returned, so an empty result is never truncated.
        return Task.FromResult(new ItemSearchCandidateSet
        {
            Items = items,
            Truncated = items.Count > 0 && items[0].TotalCandidates > items.Count
        });
    }
}

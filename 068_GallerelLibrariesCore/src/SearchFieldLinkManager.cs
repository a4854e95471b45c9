/*
 * Reads the links between one search field and its sources, and caches the per-field lists for 60
 * seconds. A single link goes straight to the SearchFieldLinks DAL. The list queries build a key
 * from the class name, method name and search field Id, and the cache runs the DAL query only on a
 * miss. InvalidateCache passes the same two class-name prefixes that SearchFieldManager passes.
 */
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Link between Searchfields and application source.
/// </summary>
/// <seealso cref="BaseManager" />
public class SearchFieldLinkManager(string connectionString, string domainUser) : BaseManager(connectionString, domainUser)
{
    private readonly SearchFieldLinks _searchFieldLinkContext = new SearchFieldLinks(connectionString, domainUser);

    /// <summary>
    /// Gets the SearchFieldLink by its Id.
    /// </summary>
    /// <param name="searchFieldLinkId">The SearchFieldLink Id.</param>
    /// <returns>The SearchFieldLink.</returns>
    public SearchFieldLink GetById(int searchFieldLinkId) => _searchFieldLinkContext.SelectById(searchFieldLinkId)!;

    /// <summary>
    /// Gets all Searchfieldlink by SearchFieldId.
    /// </summary>
    /// <param name="searchFieldId">The SearchFieldId.</param>
    /// <returns>A list of Searchfieldlinks.</returns>
    public List<SearchFieldLink> GetAllBySearchFieldId(int searchFieldId)
    {
        // Example: search field 12 gives "SearchFieldLinkManager_GetAllBySearchFieldId_12". The
        // class-name start matches an InvalidateCache prefix, and the method name keeps the full
        // and active-only lists apart.
        var key = $"{nameof(SearchFieldLinkManager)}_{nameof(GetAllBySearchFieldId)}_{searchFieldId}";

        return _cache.GetOrAdd(key, () =>
        {
            return _searchFieldLinkContext.SelectAllBySearchFieldId(searchFieldId);
        }, DateTimeOffset.Now.AddSeconds(60));
    }

    /// <summary>
    /// Gets all active Searchfieldlink by SearchFieldId.
    /// </summary>
    /// <param name="searchFieldId">The SearchFieldId.</param>
    /// <returns>A list of active Searchfieldlinks.</returns>
    public List<SearchFieldLink> GetAllActiveBySearchFieldId(int searchFieldId)
    {
        var key = $"{nameof(SearchFieldLinkManager)}_{nameof(GetAllActiveBySearchFieldId)}_{searchFieldId}";

        return _cache.GetOrAdd(key, () =>
        {
            // Filtering happens in memory after the same DAL query as GetAllBySearchFieldId, and
            // the filtered list is cached as a separate entry under its own key.
            return _searchFieldLinkContext.SelectAllBySearchFieldId(searchFieldId).Where(x => x.IsActive).ToList();
        }, DateTimeOffset.Now.AddSeconds(60));
    }

    /// <summary>
    /// Invalidates cache entries for <see cref="SearchFieldManager"/> and <see cref="SearchFieldLinkManager"/>.
    /// </summary>
    public void InvalidateCache()
    {
        _cache.Invalidate([$"{nameof(SearchFieldManager)}_", $"{nameof(SearchFieldLinkManager)}_"]);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Provides functionality to manage the view attributes.
    /// </summary>
    public class SearchFieldLinkManager : BaseManager
    {
        /// <summary>
        /// Shared with SearchFieldManager through the common cache prefixes, so saving a search
        /// field also drops cached link lists.
        /// </summary>
        private readonly SearchFieldLinks _searchFieldLinkContext;

        public SearchFieldLinkManager(string connectionString, string domainUser)
            : base(connectionString, domainUser)
        {
            _searchFieldLinkContext = new SearchFieldLinks(connectionString, domainUser);
        }

        /// <summary>
        /// Gets a search field link by its search field link id.
        /// </summary>
        /// <param name="searchFieldLinkId">The search field link id.</param>
        /// <returns>The search field link, if found; otherwise null.</returns>
        public SearchFieldLink GetById(int searchFieldLinkId)
        {
            return _searchFieldLinkContext.SelectById(searchFieldLinkId);
        }

        /// <summary>
        /// Gets all search field links by search field id.
        /// </summary>
        /// <param name="searchFieldId">The search field id.</param>
        /// <returns>A IList{SearchFieldLink} containing any search field links.</returns>
        public List<SearchFieldLink> GetAllBySearchFieldId(int searchFieldId)
        {
            // The id is part of the key, so each search field gets its own cached list for 60
            // seconds; an id of 7 gives "SearchFieldLinkManager_GetAllBySearchFieldId_7".
            string cacheKey = "SearchFieldLinkManager_GetAllBySearchFieldId_" + searchFieldId;

            return this._cache.GetOrAdd(cacheKey, () => _searchFieldLinkContext.SelectAllBySearchFieldId(searchFieldId), DateTimeOffset.Now.AddSeconds(60));
        }

        /// <summary>
        /// Gets  all active search field links by search field id.
        /// </summary>
        /// <param name="searchFieldId">The search field id.</param>
        /// <returns>A IList{SearchFieldLink} containing any active search field links.</returns>
        public List<SearchFieldLink> GetAllActiveBySearchFieldId(int searchFieldId)
        {
            // Kept under a separate key from the unfiltered list, so both entries must be
            // invalidated together or one may hold stale links for up to 60 seconds.
            string cacheKey = "SearchFieldLinkManager_GetAllActiveBySearchFieldId_" + searchFieldId;

            // Filtering happens in memory after loading all links for the field; only the filtered
            // list is cached.
            return this._cache.GetOrAdd(cacheKey, () => _searchFieldLinkContext.SelectAllBySearchFieldId(searchFieldId).Where(x => x.IsActive).ToList(), DateTimeOffset.Now.AddSeconds(60));
        }

        /// <summary>
        /// Invalidate the cache
        /// </summary>
        public void InvalidateCache()
        {
            // Both prefixes are cleared because search field entries and link entries are cached
            // side by side and a change to one can make the other stale.
            var cachePrefixes = new List<string>() { "SearchFieldManager_", "SearchFieldLinkManager_" };

            this._cache.Invalidate(cachePrefixes);
        }
    }
}

namespace Gallerel.Libraries.Core
{
    using Gallerel;
    using Gallerel.Libraries.Core.Extensions;
    using Gallerel.Libraries.Core.Helpers;
    using Gallerel.Libraries.Core.Interfaces;
    using Gallerel.Libraries.DAL.Config;
    using Gallerel.Libraries.Model.Config;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides functionality to manage the view attributes.
    /// </summary>
    public class SearchFieldManager : BaseManager
    {
        /// <summary>
        /// Passed in by the caller so that a different SearchFields instance can be supplied, while
        /// the two-argument constructor builds the default one.
        /// </summary>
        private readonly SearchFields searchFieldsContext;
        private readonly SearchFieldLinkManager searchFieldLinkContext;
        private readonly SearchFieldExpressionTypes searchFieldExpressionTypesContext;
        /// <summary>
        /// Kept so that GetAllSearchFieldDataTypes can open its own SearchFieldDataTypes context on
        /// demand.
        /// </summary>
        private readonly string connectionString;
        private readonly string domainUser;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchFieldManager" /> class.
        /// </summary>
        public SearchFieldManager(string connectionString, string currentUser)
            : this(connectionString, currentUser, new SearchFields(connectionString, currentUser))
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchFieldManager" /> class.
        /// </summary>
        /// <param name="connectionString">The active directory path.</param>
        public SearchFieldManager(string connectionString, string currentUser, SearchFields searchFields)
            : base(connectionString, currentUser)
        {
            this.searchFieldsContext = searchFields;

            this.searchFieldLinkContext = new SearchFieldLinkManager(connectionString, currentUser);
            this.searchFieldExpressionTypesContext = new SearchFieldExpressionTypes(connectionString, currentUser);

            this.connectionString = connectionString;
            this.domainUser = currentUser;
        }

        /// <summary>
        /// Gets all view attributes, including deleted items.
        /// </summary>
        /// <returns>A IList{SearchField} containing any search fields.</returns>
        public IList<SearchField> GetAll()
        {
            return this.searchFieldsContext.SelectAll(true);
        }

        /// <summary>
        /// Gets all active view attributes, excluding deleted items.
        /// </summary>
        /// <returns>A IList{SearchField} containing any active search fields.</returns>
        public IList<SearchField> GetAllActive()
        {
            return this.searchFieldsContext.SelectAll(false);
        }

        /// <summary>
        /// Gets a paged collection of all view attributes, including deleted items.
        /// </summary>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="searchFieldDataTypeId"></param>
        /// <param name="orderBy"></param>
        /// <returns>A IList{SearchField} containing any search fields.</returns>
        public List<SearchField> GetAll(int numberOfItems, int page, string filter = "", int? searchFieldDataTypeId = null,
            string orderBy = "")
        {
            return this.searchFieldsContext.SelectAll(true, numberOfItems, page, filter, searchFieldDataTypeId, orderBy);
        }

        /// <summary>
        /// Gets a paged collection of all active view attributes, excluding deleted items.
        /// </summary>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="searchFieldDataTypeId"></param>
        /// <param name="orderBy"></param>
        /// <returns>A IList{SearchField} containing any active search fields.</returns>
        public List<SearchField> GetAllActive(int numberOfItems, int page, string filter = "", int? searchFieldDataTypeId = null,
            string orderBy = "")
        {
            return this.searchFieldsContext.SelectAll(false, numberOfItems, page, filter, searchFieldDataTypeId, orderBy);
        }

        /// <summary>
        /// Gets all view attributes by message type, including deleted items.
        /// </summary>
        /// <param name="messageTypeId">The attribute type identifier.</param>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <returns>A IList{SearchField} containing any search fields.</returns>
        public IList<SearchField> GetAllByMessageType(int messageTypeId, bool includeDeleted)
        {
            // Retried through the shared deadlock policy, because message-type lookups can collide
            // with concurrent writers; the final false leaves out the full link data.
            return DeadlockRetryPolicy.Instance.Execute(() => this.searchFieldsContext.SelectForMessageType(messageTypeId, includeDeleted, false));
        }

        /// <summary>
        /// Gets all view attributes for processing (full inkl links) by message type, excluding deleted items.
        /// </summary>
        /// <param name="messageTypeId">The attribute type identifier.</param>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <returns>A IList{SearchField} containing any search fields.</returns>
        public IList<SearchField> GetForProcessingByMessageType(int messageTypeId, bool includeDeleted)
        {
            // Same query as GetAllByMessageType, but the final true asks for the full processing
            // data, links included.
            return DeadlockRetryPolicy.Instance.Execute(() => this.searchFieldsContext.SelectForMessageType(messageTypeId, includeDeleted, true));
        }

        /// <summary>
        /// Gets a the number of all view attributes, including deleted items.
        /// </summary>
        /// <returns>int indicating the number of fields</returns>
        public int CountAll(string filter = "", int? searchFieldDataTypeId = null)
        {
            return this.searchFieldsContext.CountAll(true, filter, searchFieldDataTypeId);
        }

        /// <summary>
        /// Gets a the number of active view attributes, excluding deleted items.
        /// </summary>
        /// <returns>int indicating the number of active fields</returns>
        public int CountAllActive(string filter = "", int? searchFieldDataTypeId = null)
        {
            return this.searchFieldsContext.CountAll(false, filter, searchFieldDataTypeId);
        }

        /// <summary>
        /// Saves the specified view attribute. It is created if it is new. Changes are saved if it was loaded using method GetAll or GetAllActive.
        /// </summary>
        /// <param name="searchField">the view attribute to save</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>the search field</returns>
        public SearchField Save(SearchField searchField, Guid correlationId)
        {
            SearchField retVal;

            // An id means the field already exists and is updated; a null id means it is inserted,
            // which presumes Insert returns the field with its new id assigned.
            if (searchField.SearchFieldId.HasValue)
            {
                retVal = this.searchFieldsContext.Update(searchField, GetGuid(correlationId));
            }
            else
            {
                retVal = this.searchFieldsContext.Insert(searchField, GetGuid(correlationId));
            }

            // Cleared before the reload below, so cached lists for fields and links built before
            // this save are not served afterwards.
            this.InvalidateCache();

            // Read back with its links, so the caller gets the stored state rather than the object
            // it passed in.
            return this.GetByIdWithSearchFieldLinks(retVal.SearchFieldId.Value);
        }

        /// <summary>
        /// Inserts the specified searchFieldExpressionType.
        /// </summary>
        /// <param name="searchFieldExpressionType">The searchFieldExpressionType</param>
        /// <returns>The saved </returns>
        public SearchFieldExpressionType Insert(SearchFieldExpressionType searchFieldExpressionType, Guid correlationId)
        {
            return this.searchFieldExpressionTypesContext.Insert(searchFieldExpressionType, GetGuid(correlationId));
        }

        /// <summary>
        /// Updates the specified searchFieldExpressionType.
        /// </summary>
        /// <param name="searchFieldExpressionType">The searchFieldExpressionType</param>
        /// <returns>The saved</returns>
        public SearchFieldExpressionType Update(SearchFieldExpressionType searchFieldExpressionType, Guid correlationId)
        {
            return this.searchFieldExpressionTypesContext.Update(searchFieldExpressionType, GetGuid(correlationId));
        }

        /// <summary>
        /// Deletes the specified searchFieldExpressionType.
        /// </summary>
        /// <param name="searchFieldExpressionType">The searchFieldExpressionType</param>
        public void Delete(SearchFieldExpressionType searchFieldExpressionType, Guid correlationId)
        {
            // Unlike the other writes, this passes the correlation id on without GetGuid.
            this.searchFieldExpressionTypesContext.Delete(searchFieldExpressionType, correlationId);
        }

        /// <summary>
        /// Gets all view attribute expression types.
        /// </summary>
        /// <param name="includeDeleted">If true, returns both active and deleted views</param>
        /// <param name="numberOfItems">The number of items per page</param>
        /// <param name="page">The page number</param>
        /// <param name="filter">The search filter</param>
        /// <returns>A IEnumerable{ViewAttributeExpressionType} containing any view attribute expression types registered.</returns>
        public List<SearchFieldExpressionType> GetAllSearchFieldExpressionTypes(bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = "")
        {
            // A numberOfItems or page of -1 is the default used when the caller wants no paging.
            return this.searchFieldExpressionTypesContext.SelectAll(includeDeleted, numberOfItems, page, filter).ToList();
        }

        /// <summary>
        /// Gets the number of all active view attribute expression types.
        /// </summary>
        /// <param name="filter">The search filter</param>
        /// <returns>int indicating the number of active view attribute expression types registered</returns>
        public int CountAllActiveSearchFieldExpressionTypes(string filter = "")
        {
            return this.searchFieldExpressionTypesContext.CountAll(false, filter);
        }

        /// <summary>
        /// Gets the number currently stored  view attribute expression types.
        /// </summary>
        /// <param name="filter">The search filter</param>
        /// <returns>int indicating the number of view attribute expression types registered</returns>
        public int CountAllSearchFieldExpressionTypes(string filter = "")
        {
            return this.searchFieldExpressionTypesContext.CountAll(includeDeleted: true, filter);
        }

        /// <summary>
        /// Gets the view attribute expression type by key.
        /// </summary>
        /// <param name="key">The key that identifies the expression type.</param>
        /// <returns>The view attribute expression type, if found; otherwise null.</returns>
        public SearchFieldExpressionType GetSearchFieldExpressionTypeByKey(int key)
        {
            return this.searchFieldExpressionTypesContext.SelectById(key);
        }

        /// <summary>
        /// Gets a view attribute expression type by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The view attribute expression type, if found; otherwise null.</returns>
        public SearchFieldExpressionType GetSearchFieldExpressionTypeByName(string name)
        {
            return this.searchFieldExpressionTypesContext.SelectByName(name);
        }

        /// <summary>
        /// Deletes the specified ViewAttribute.
        /// </summary>
        /// <param name="searchField">The ViewAttribute</param>
        public void Delete(SearchField searchField, Guid correlationId)
        {
            // The cache is cleared after the delete, so GetById and the cached link lists do not
            // return this field afterwards.
            this.searchFieldsContext.Delete(searchField, GetGuid(correlationId));
            this.InvalidateCache();
        }

        /// <summary>
        /// Restores the specified ViewAttribute.
        /// </summary>
        /// <param name="searchFieldId">The searchFieldId</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>The restored View Attribute</returns>
        public SearchField Restore(int searchFieldId, Guid correlationId)
        {
            // Loaded with links so that the save below writes the full field back; a missing id
            // returns null.
            var retVal = this.GetByIdWithSearchFieldLinks(searchFieldId);
            if (retVal == null)
            {
                return null;
            }
            retVal.IsDeleted = false;
            // Save takes the update path because the loaded field has an id, clears the cache and
            // returns a fresh read.
            return this.Save(retVal, GetGuid(correlationId));
        }

        /// <summary>
        /// Gets a search field by its searchfield id.
        /// </summary>
        /// <param name="searchFieldId">The searchfield id.</param>
        /// <returns>The search field, if found; otherwise null.</returns>
        public SearchField GetById(int searchFieldId)
        {
            // Cached for 60 seconds without links; GetByIdWithSearchFieldLinks reads the field
            // from the database instead and uses only the cached link list.
            string cacheKey = "SearchFieldManager_GetById_" + searchFieldId;

            return this._cache.GetOrAdd(cacheKey, () => this.searchFieldsContext.SelectById(searchFieldId), DateTimeOffset.Now.AddSeconds(60));
        }

        /// <summary>
        /// Gets a search field by its searchfield id.
        /// </summary>
        /// <param name="searchFieldId">The search field id.</param>
        /// <returns>The search field, if found; otherwise null.</returns>
        public SearchField GetByIdWithSearchFieldLinks(int searchFieldId)
        {
            // Not cached; a null result is returned as null, like GetById.
            var retVal = this.searchFieldsContext.SelectById(searchFieldId);
            if (retVal == null)
            {
                return null;
            }
            // The link list comes from the 60-second link cache, so it may lag recent link changes
            // unless InvalidateCache has run.
            retVal.SearchFieldLinks = this.searchFieldLinkContext.GetAllBySearchFieldId(searchFieldId);

            return retVal;
        }

        /// <summary>
        /// Gets a View Attributes by its view identifier.
        /// </summary>
        /// <param name="logViewId">The view identifier.</param>
        /// <returns>the search other, if found; otherwise null.</returns>
        public List<SearchField> GetSearchFieldsByMessageViewId(int logViewId)
        {
            return this.searchFieldsContext.SelectAllByMessageViewId(logViewId);
        }

        /// <summary>
        /// Gets a search field by its name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>the search field, if found; otherwise null.</returns>
        public SearchField GetSearchFieldByName(string name)
        {
            return this.searchFieldsContext.SelectByName(name);
        }

        /// <summary>
        /// Determines whether name is available for use.
        /// </summary>
        /// <param name="searchFieldName">Name of the search field.</param>
        /// <returns></returns>
        public bool IsNameAvailable(string searchFieldName)
        {
            // Any existing row with this name makes it unavailable; whether deleted fields count
            // depends on SelectByName.
            var userByName = this.searchFieldsContext.SelectByName(searchFieldName);

            return userByName == null;
        }

        /// <summary>
        /// Gets all search field data types.
        /// </summary>
        /// <returns>A IList{SearchFieldDataType} containing any search field data types.</returns>
        public IList<SearchFieldDataType> GetAllSearchFieldDataTypes()
        {
            // Data types are cached for 20 minutes under a key outside both invalidation prefixes,
            // so InvalidateCache never clears it.
            return _cache.GetOrAdd("SearchFieldDataTypesManager_GetAllSearchFieldDataTypes", () => { return new SearchFieldDataTypes(this.connectionString, this.domainUser).SelectAll(); }, DateTimeOffset.Now.AddMinutes(20));
        }

        /// <summary>
        /// Invalidate the cache
        /// </summary>
        public void InvalidateCache()
        {
            var cachePrefixes = new List<string>() { "SearchFieldManager_", "SearchFieldLinkManager_" };

            this._cache.Invalidate(cachePrefixes);
        }
    }
}

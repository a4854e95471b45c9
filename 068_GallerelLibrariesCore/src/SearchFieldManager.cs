/*
 * Manages search fields and their expression types on top of the SearchFields and
 * SearchFieldExpressionTypes DAL contexts, and caches reads by Id and the data-type list for a
 * short time. Most methods forward straight to one DAL call, passing a boolean that is true for
 * the all-records variants and false for the active-only ones. Save writes the field, clears the
 * cache, then rereads the field with its links, and Restore reuses Save after clearing IsDeleted.
 * Link lists come from an owned SearchFieldLinkManager, and InvalidateCache here clears that
 * manager's key prefix as well. The two message-type reads run through DeadlockRetryPolicy.
 */
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Handles Internal SearchFields.
/// </summary>
/// <seealso cref="BaseManager" />
public class SearchFieldManager(string connectionString, string currentUser, SearchFields searchFields) : BaseManager(connectionString,
    currentUser)
{
    /// <summary>
    /// Set by the three-argument constructor, and every search field read and write goes through
    /// it. The link and expression-type contexts below are always built from the connection string
    /// and user instead.
    /// </summary>
    private readonly SearchFields searchFieldsContext = searchFields;
    /// <summary>
    /// Supplies the link lists for GetByIdWithSearchFieldLinks, so those lists are cached for 60
    /// seconds under the SearchFieldLinkManager key prefix, which InvalidateCache here also names.
    /// </summary>
    private readonly SearchFieldLinkManager searchFieldLinkContext = new SearchFieldLinkManager(connectionString, currentUser);
    private readonly SearchFieldExpressionTypes searchFieldExpressionTypesContext = new SearchFieldExpressionTypes(connectionString, currentUser);
    /// <summary>
    /// Kept for GetAllSearchFieldDataTypes, which builds a new SearchFieldDataTypes DAL from these
    /// two values on each cache miss.
    /// </summary>
    private readonly string connectionString = connectionString;
    private readonly string domainUser = currentUser;

    /// <summary>
    /// Initializes a new instance of the <see cref="SearchFieldManager"/> class by using the default
    /// <see cref="SearchFields" /> DAL context. Use the other constructor to inject a DAL fake.
    /// </summary>
    /// <param name="connectionString">The SQL connection string to use.</param>
    /// <param name="currentUser">The current user.</param>
    public SearchFieldManager(string connectionString, string currentUser)
        : this(connectionString, currentUser, new SearchFields(connectionString, currentUser))
    {
    }

    /// <summary>
    /// Gets all <see cref="SearchField" />s.
    /// </summary>
    /// <returns>A list of <see cref="SearchField" />s.</returns>
    public IList<SearchField> GetAll()
    {
        // The first argument is true here and false in GetAllActive, selecting all records or only
        // active ones. The paged and count methods below pass the same flag first.
        return searchFieldsContext.SelectAll(true);
    }

    /// <summary>
    /// Gets all active <see cref="SearchField" />s.
    /// </summary>
    /// <returns>A list of <see cref="SearchField" />s.</returns>
    public IList<SearchField> GetAllActive()
    {
        return searchFieldsContext.SelectAll(false);
    }

    /// <summary>
    /// Get all <see cref="SearchField" />.
    /// </summary>
    /// <param name="numberOfItems">The number of <see cref="SearchField" />s to return in the result.</param>
    /// <param name="page">Use to get the depth in result.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="searchFieldDataTypeId">The searchFieldDataTypeId.</param>
    /// <param name="orderBy">The order by.</param>
    /// <param name="tagIds">Optional tag filter  -  only SearchFields tagged with at least one of these
    /// Ids are returned when non-null and non-empty.</param>
    /// <returns></returns>
    public List<SearchField> GetAll(int numberOfItems, int page, string filter = "", int? searchFieldDataTypeId = null, string orderBy = "", List<int> tagIds = null)
    {
        // Page size, page, filter, data type, order and tags pass through unchanged, so paging and
        // filtering happen entirely in the DAL.
        return searchFieldsContext.SelectAll(true, numberOfItems, page, filter, searchFieldDataTypeId, orderBy, tagIds);
    }

    /// <summary>
    /// Get all active <see cref="SearchField" />.
    /// </summary>
    /// <param name="numberOfItems">The number of <see cref="SearchField" />s to return in the result.</param>
    /// <param name="page">Use to get the depth in result.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="searchFieldDataTypeId">The searchFieldDataTypeId.</param>
    /// <param name="orderBy">The column to order by ("Name", "LastUpdated", "SearchFieldDataType", "Regex", "ExportString").</param>
    /// <param name="tagIds">Optional tag filter  -  only SearchFields tagged with at least one of these
    /// Ids are returned when non-null and non-empty.</param>
    /// <returns></returns>
    public List<SearchField> GetAllActive(int numberOfItems, int page, string filter = "", int? searchFieldDataTypeId = null, string orderBy = "", List<int> tagIds = null)
    {
        return searchFieldsContext.SelectAll(false, numberOfItems, page, filter, searchFieldDataTypeId, orderBy, tagIds);
    }

    /// <summary>
    /// Get all <see cref="SearchField"/>s linked by <see cref="MessageType"/> (MessageTypeId).
    /// Runs under a <see cref="DeadlockRetryPolicy"/> like the message write paths:
    /// this is a plain read, so under SQL Server's default read-committed isolation it contends
    /// with the message-write transactions here; an occasional deadlock or lock timeout is
    /// retried shortly afterwards rather than thrown at the log-agent / file-processor caller -
    /// which, treating it as a per-message setup error, would dead-letter every message of the
    /// configured message type.
    /// </summary>
    /// <param name="messageTypeId">The message type identifier.</param>
    /// <param name="includeDeleted">Include deleted search fields.</param>
    /// <returns>List of SearchFields linked to MessageType.</returns>
    public IList<SearchField> GetAllByMessageType(int messageTypeId, bool includeDeleted = false)
    {
        // The query sits in a lambda, so the policy decides when it runs and whether it runs
        // again; this method adds nothing else.
        return DeadlockRetryPolicy.Instance.Execute(() =>
            searchFieldsContext.SelectForMessageType(messageTypeId, includeDeleted));
    }

    /// <summary>
    /// Get all <see cref="SearchField"/>s linked by <see cref="MessageType"/> (MessageTypeId), with
    /// their regex/export settings and <see cref="SearchFieldLink"/>s - what the message-processing
    /// hot paths want; the plain <see cref="GetAllByMessageType(int, bool)"/> returns only the list
    /// columns. Same deadlock protection as <see cref="GetAllByMessageType(int, bool)"/>.
    /// </summary>
    /// <param name="messageTypeId">The message type identifier.</param>
    /// <param name="includeDeleted">Include deleted search fields.</param>
    /// <returns>List of SearchFields linked to MessageType.</returns>
    public IList<SearchField> GetForProcessingByMessageType(int messageTypeId, bool includeDeleted)
    {
        // The trailing true is the only difference from the DAL call in GetAllByMessageType.
        return DeadlockRetryPolicy.Instance.Execute(() =>
            searchFieldsContext.SelectForMessageType(messageTypeId, includeDeleted, true));
    }

    /// <summary>
    /// Counts all <see cref="SearchField" />s.
    /// </summary>
    /// <param name="filter">The filter.</param>
    /// <param name="searchFieldDataTypeId">The search field data type id.</param>
    /// <param name="tagIds">Optional tag filter  -  only SearchFields tagged with at least one of these
    /// Ids are counted when non-null and non-empty.</param>
    /// <returns>
    /// A count of all <see cref="SearchField" />s.
    /// </returns>
    public int CountAll(string filter = "", int? searchFieldDataTypeId = null, List<int> tagIds = null)
    {
        // Pass the same filter, data type and tags as to the matching paged GetAll, so the count
        // fits the list. True counts all records; CountAllActive passes false to count only active
        // ones.
        return searchFieldsContext.CountAll(true, filter, searchFieldDataTypeId, tagIds);
    }

    /// <summary>
    /// Counts all active <see cref="SearchField" />s.
    /// </summary>
    /// <param name="filter">The filter.</param>
    /// <param name="searchFieldDataTypeId">The search field data type id.</param>
    /// <param name="tagIds">Optional tag filter  -  only SearchFields tagged with at least one of these
    /// Ids are counted when non-null and non-empty.</param>
    /// <returns>
    /// A count of all active <see cref="SearchField" />s.
    /// </returns>
    public int CountAllActive(string filter = "", int? searchFieldDataTypeId = null, List<int> tagIds = null)
    {
        return searchFieldsContext.CountAll(false, filter, searchFieldDataTypeId, tagIds);
    }

    /// <summary>
    /// Saves the <see cref="SearchField"/>.
    /// </summary>
    /// <param name="searchField">The <see cref="SearchField"/>.</param>
    /// <param name="correlationId">The correlationId from the Transaction in performing client.</param>
    /// <returns>SearchField.</returns>
    public SearchField Save(SearchField searchField, Guid correlationId)
    {
        // Tags are handled before the field row is written, with the same correlation Guid as the
        // insert or update.
        this.EnsureTagsExist(searchField, GetGuid(correlationId));

        SearchField result;

        // A null SearchFieldId means the field has never been stored, so it is inserted; any Id
        // means it is updated.
        if (searchField.SearchFieldId != null)
        {
            result = searchFieldsContext.Update(searchField, GetGuid(correlationId));
        }
        else
        {
            result = searchFieldsContext.Insert(searchField, GetGuid(correlationId));
        }

        // Cleared after the write and before the reread, so the cached GetById entry and the
        // cached link lists are not served with their old values for up to 60 seconds.
        InvalidateCache();

        // The caller gets a fresh read with links, not the DAL result. The ! assumes Insert and
        // Update return an Id; .Value on a null Id throws InvalidOperationException.
        return GetByIdWithSearchFieldLinks(result.SearchFieldId!.Value);
    }

    /// <summary>
    /// Inserts the <see cref="SearchFieldExpressionType" />.
    /// </summary>
    /// <param name="searchFieldExpressionType">The search field expression type.</param>
    /// <param name="correlationId">The correlationId from the Transaction in performing client.</param>
    /// <returns>A <see cref="SearchFieldExpressionType"/> object.</returns>
    public SearchFieldExpressionType Insert(SearchFieldExpressionType searchFieldExpressionType, Guid correlationId)
    {
        // Expression-type writes do not touch the cache, and none of the expression-type reads
        // below are cached either.
        return searchFieldExpressionTypesContext.Insert(searchFieldExpressionType, GetGuid(correlationId));
    }

    /// <summary>
    /// Updates the <see cref="SearchFieldExpressionType" />.
    /// </summary>
    /// <param name="searchFieldExpressionType">The search field expression type.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    /// <returns>A <see cref="SearchFieldExpressionType" /> object.</returns>
    public SearchFieldExpressionType Update(SearchFieldExpressionType searchFieldExpressionType, Guid correlationId)
    {
        return searchFieldExpressionTypesContext.Update(searchFieldExpressionType, GetGuid(correlationId));
    }

    /// <summary>
    /// Deletes the <see cref="SearchFieldExpressionType" />.
    /// </summary>
    /// <param name="searchFieldExpressionType">The search field expression type.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    public void Delete(SearchFieldExpressionType searchFieldExpressionType, Guid correlationId)
    {
        searchFieldExpressionTypesContext.Delete(searchFieldExpressionType, correlationId);
    }

    /// <summary>
    /// Get all <see cref="SearchFieldExpressionType" /> including deleted, with optional filter.
    /// </summary>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
    /// <param name="numberOfItems">The number of <see cref="SearchFieldExpressionType" />s to return in the result.</param>
    /// <param name="page">Use to get the depth in result.</param>
    /// <param name="filter">The filter.</param>
    /// <returns>
    /// List of <see cref="SearchFieldExpressionType" />s.
    /// </returns>
    public List<SearchFieldExpressionType> GetAllSearchFieldExpressionTypes(bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = "")
    {
        // The -1 defaults are passed to the DAL unchanged, and ToList copies its result into a new
        // List.
        return searchFieldExpressionTypesContext.SelectAll(includeDeleted, numberOfItems, page, filter).ToList();
    }

    /// <summary>
    /// Counts all active <see cref="SearchFieldExpressionType" />s.
    /// </summary>
    /// <returns>All active count.</returns>
    public int CountAllActiveSearchFieldExpressionTypes(string filter = "")
    {
        // False counts only active expression types, while the next method passes true to count
        // all. Both take the same filter as GetAllSearchFieldExpressionTypes.
        return searchFieldExpressionTypesContext.CountAll(false, filter);
    }

    /// <summary>
    /// Counts all <see cref="SearchFieldExpressionType" />s.
    /// </summary>
    /// <returns>All count.</returns>
    public int CountAllSearchFieldExpressionTypes(string filter = "")
    {
        return searchFieldExpressionTypesContext.CountAll(true, filter);
    }

    /// <summary>
    /// Gets the <see cref="SearchFieldExpressionType" /> by key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>SearchFieldExpressionType.</returns>
    public SearchFieldExpressionType GetSearchFieldExpressionTypeByKey(int key)
    {
        return searchFieldExpressionTypesContext.SelectById(key)!;
    }

    /// <summary>
    /// Deletes the <see cref="SearchField"/>.
    /// </summary>
    /// <param name="searchField">The <see cref="SearchField"/>.</param>
    /// <param name="correlationId">The correlationId from the Transaction in performing client.</param>
    public void Delete(SearchField searchField, Guid correlationId)
    {
        searchFieldsContext.Delete(searchField, GetGuid(correlationId));
        InvalidateCache();
    }

    /// <summary>
    /// Restores the specified search field identifier.
    /// </summary>
    /// <param name="searchFieldId">The search field identifier.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    /// <returns>The <see cref="SearchField" />.</returns>
    public SearchField Restore(int searchFieldId, Guid correlationId)
    {
        // Loaded with links so that Save's update writes back the whole record. For an unknown Id,
        // SelectById yields null and setting IsDeleted then throws NullReferenceException.
        SearchField searchField = this.GetByIdWithSearchFieldLinks(searchFieldId);
        searchField.IsDeleted = false;

        // The loaded field has an Id, so Save takes the update path, clears the cache and returns
        // a fresh read.
        return Save(searchField, GetGuid(correlationId));
    }

    /// <summary>
    /// Get a <see cref="SearchField" /> by Id.
    /// </summary>
    /// <param name="searchFieldId">The Id.</param>
    /// <returns>A <see cref="SearchField" />.</returns>
    public SearchField GetById(int searchFieldId)
    {
        // Example: Id 5 gives "SearchFieldManager_GetById_5", which starts with a prefix
        // InvalidateCache passes. Otherwise the entry expires 60 seconds after it was added.
        var key = $"{nameof(SearchFieldManager)}_{nameof(GetById)}_{searchFieldId}";

        return _cache.GetOrAdd(key, () =>
        {
            return searchFieldsContext.SelectById(searchFieldId)!;
        }, DateTimeOffset.Now.AddSeconds(60));
    }

    /// <summary>
    /// Gets a <see cref="SearchField" /> by unique Id.
    /// </summary>
    /// <param name="searchFieldId">The unique identifier.</param>
    /// <returns>A <see cref="SearchField" />.</returns>
    public SearchField GetByIdWithSearchFieldLinks(int searchFieldId)
    {
        // The field itself is read uncached, but its links come through the link manager's
        // 60-second cache. Without an InvalidateCache call, the links can be up to a minute older
        // than the field.
        // An unknown id gives null, like GetById.
        SearchField returnValue = searchFieldsContext.SelectById(searchFieldId)!;
        if (returnValue == null)
        {
            return null;
        }

        returnValue.SearchFieldLinks = this.searchFieldLinkContext.GetAllBySearchFieldId(searchFieldId);

        return returnValue;
    }

    /// <summary>
    /// Gets the <see cref="SearchField" />s by <see cref="Model.Log.MessageView" /> identifier.
    /// </summary>
    /// <param name="logViewId">The <see cref="Model.Log.MessageView" /> identifier.</param>
    /// <returns>List of <see cref="SearchField" />s.</returns>
    public List<SearchField> GetSearchFieldsByMessageViewId(int logViewId)
    {
        return searchFieldsContext.SelectAllByMessageViewId(logViewId);
    }

    /// <summary>
    /// Gets the search field by name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>Model.Config.SearchField.</returns>
    public SearchField GetSearchFieldByName(string name)
    {
        // The ! only silences the nullable warning, so an unknown name still comes back as null.
        return searchFieldsContext.SelectByName(name)!;
    }

    /// <summary>
    /// Determines whether the specified SearchField name is available.
    /// If it is NOT available (already used) then false is returned. If the name is available then 
    /// true is returned.
    /// </summary>
    /// <param name="searchFieldName">Name of the search field.</param>
    /// <returns><c>true</c> if name is available; <c>false</c> if is not available.</returns>
    public bool IsNameAvailable(string searchFieldName)
    {
        // Returns true only when SelectByName finds nothing. Whether deleted fields or case
        // differences count as a match is decided by the DAL query.
        if (searchFieldsContext.SelectByName(searchFieldName) == null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets all <see cref="SearchFieldDataType" />s.
    /// </summary>
    /// <returns>A list of <see cref="SearchFieldDataType" />s.</returns>
    public IList<SearchFieldDataType> GetAllSearchFieldDataTypes()
    {
        // Cached for 20 minutes under the SearchFieldDataTypesManager prefix, which is not one of
        // the prefixes InvalidateCache passes.
        var key = $"SearchFieldDataTypesManager_{nameof(GetAllSearchFieldDataTypes)}";

        return _cache.GetOrAdd(key, () =>
        {
            var dal = new SearchFieldDataTypes(connectionString, domainUser);
            return dal.SelectAll();
        }, DateTimeOffset.Now.AddMinutes(20));
    }

    /// <summary>
    /// Invalidates cache entries for <see cref="SearchFieldManager"/> and <see cref="SearchFieldLinkManager"/>.
    /// </summary>
    public void InvalidateCache()
    {
        // Both prefixes are passed because Save rereads through the link manager's cached lists,
        // so clearing only this class's entries would leave those lists as they were.
        _cache.Invalidate([$"{nameof(SearchFieldManager)}_", $"{nameof(SearchFieldLinkManager)}_"]);
    }
}

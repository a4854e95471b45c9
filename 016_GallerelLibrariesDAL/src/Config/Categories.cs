/*
 * Reads and writes categories through named stored procedures on connections from the inherited
 * CreateConnection. Each method builds a DynamicParameters set, often adding optional values only
 * when they are given. It then hands the set to Query, Count or QueryLight. Query maps each row
 * into a Category and its MonitorAgent, splitting columns at MonitorAgentId, and merges adjacent
 * rows with the same CategoryId into one entry. Insert, Update and Delete run inside a
 * TransactionScope and send currentUser as the domain user along with the caller's correlation id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Transactions;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

public class Categories : DataAccess
{
    #region Constructors
    /// <summary>
    ///     Categories
    /// </summary>
    /// <param name="connectionString"></param>
    /// <param name="currentUser"></param>
    public Categories(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }
    #endregion

    #region Select

    /// <summary>
    ///     Select all Categories indepentend of MonitorAgent/Topology.
    /// </summary>
    /// <param name="includeDeleted"></param>
    /// <returns></returns>
    public IList<Category> SelectAll(bool includeDeleted)
    {
        // Calls the same procedure as the paged overload but sends only @includeDeleted, with no
        // paging, filter, agent or order parameters at all.
        var p = new DynamicParameters();
        p.Add("@includeDeleted", includeDeleted);

        return Query(p, "cnfg_Categories_SelectAll");
    }

    /// <summary>
    ///     Selects the All categories for the user.
    /// </summary>
    /// <param name="includeDeleted">Include deleted results -  1 or 0</param>
    /// <param name="numberOfItems">Number of items to select - each page</param>
    /// <param name="page">Page number,  0 is first</param>
    /// <param name="filter">The filter.</param>
    /// <param name="monitorAgentIds">Monitor agent ids - CSV - optional.</param>
    /// <param name="orderBy">The order by.</param>
    /// <returns></returns>
    public IList<Category> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string monitorAgentIds = "", string orderBy = "")
    {
        var p = new DynamicParameters();
        p.Add("@includeDeleted", includeDeleted);
        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);

        // Filter is checked with IsNullOrEmpty, so a filter of " " is still sent, while
        // monitorAgentIds and orderBy use IsNullOrWhiteSpace and are dropped when they are only
        // blanks.
        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        if (!string.IsNullOrWhiteSpace(monitorAgentIds))
        {
            // The CSV string is passed through as-is; nothing here splits or checks the ids.
            p.Add("@monitorAgentIds", monitorAgentIds);
        }

        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            p.Add("@orderBy", orderBy);
        }

        return Query(p, "cnfg_Categories_SelectAll");
    }

    /// <summary>
    ///     CountAll Categories for user
    /// </summary>
    /// <param name="includeDeleted"></param>
    /// <param name="filter">Filter</param>
    /// <param name="monitorAgentIds">Multiple ids - will be joined on OR</param>
    /// <returns></returns>
    public int CountAll(bool includeDeleted, string filter = "", string monitorAgentIds = "")
    {
        // Takes the same filter and agent parameters as the paged SelectAll, without paging or
        // order, so a count can be paired with the pages of that query.
        var p = new DynamicParameters();
        p.Add("@includeDeleted", includeDeleted);

        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        if (!string.IsNullOrWhiteSpace(monitorAgentIds))
        {
            p.Add("@monitorAgentIds", monitorAgentIds);
        }

        return Count(p, "cnfg_Categories_CountAll");
    }

    /// <summary>
    /// Marked obsolete with error set to true, so any call fails to compile; the body only forwards
    /// to SelectById.
    /// </summary>
    [System.Obsolete("Use SelectById", true)]
    public Category SelectByKey(int categoryId)
    {
        return SelectById(categoryId);
    }

    /// <summary>
    ///     Select a Category by Id for an authenticated user that have the role for MonitorAgent
    /// </summary>
    /// <param name="categoryId"></param>
    /// <returns></returns>
    public Category SelectById(int categoryId)
    {
        var p = new DynamicParameters();
        p.Add("@categoryId", categoryId);

        // Query has already merged rows per CategoryId, so the first item is a whole category;
        // FirstOrDefault yields null when no row comes back.
        return Query(p, "cnfg_Categories_SelectByKey").FirstOrDefault();
    }

    /// <summary>
    ///     Select a Category by Name for an authenticated user that have the role for MonitorAgent
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public Category SelectByName(string name)
    {
        var p = new DynamicParameters();
        p.Add("@name", name);

        // Same shape as SelectById: null when the procedure returns no row.
        return Query(p, "cnfg_Categories_SelectByName").FirstOrDefault();
    }

    /// <summary>
    ///     Selects all Categories by MonitorAgentId  for an authenticated user that have the role for viewing the
    ///     MonitorAgent/Category.
    /// </summary>
    /// <param name="monitorAgentId"></param>
    /// <returns></returns>
    public IList<Category> SelectByMonitorAgentId(int monitorAgentId, bool includeDeleted)
    {
        var p = new DynamicParameters();
        p.Add("@monitorAgentId", monitorAgentId);
        p.Add("@includeDeleted", includeDeleted);

        return Query(p, "cnfg_Categories_SelectByMonitorAgentId");
    }
    #endregion

    #region SelectRelated

    public IList<Category>  SelectAllRelatedByMessageViewId( int messageViewId,
        int numberOfItems, int page, string filter = "", string orderBy = null, int[] sourceIds = null)
    {
        var p = new DynamicParameters();
        p.Add("@messageViewid", messageViewId);
        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);
        // Unlike SelectAll, filter is always added here, even when it is empty.
        p.Add("@filter", filter);

        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            p.Add("@orderBy", orderBy);
        }

        // A null sourceIds becomes an empty list, so the sourceIds table parameter is always sent.
        p.AddIntTable((sourceIds ?? []).ToList(), "sourceIds");

        
        return Query(p, "cnfg_Categories_SelectAllRelatedByMessageViewId");
    }

    public List<Category> SelectAllByArticleId(int articleId)
    {
        var p = new DynamicParameters();
        p.Add("@articleId", articleId);

        // Query already returns a List, so no conversion is needed for this return type.
        return Query(p, "cnfg_Categories_SelectByArticleId");
    }

    public int CountAllRelatedByMessageViewId(int messageViewId, string filter = "", int? sourceId = null)
    {
        // Wraps the single optional id for the array overload; sourceId 7 becomes [7], and null
        // stays null, which that overload turns into an empty table.
        return CountAllRelatedByMessageViewId(messageViewId, filter, sourceId.HasValue ? [sourceId.Value] : null);
    }

    /// <summary>
    ///     Counts all Categories related to MessageView for user.
    /// </summary>
    /// <param name="messageViewId">The message view identifier.</param>
    /// <param name="filter">The filter.</param>
    /// <returns></returns>
    public int CountAllRelatedByMessageViewId(int messageViewId, string filter = "", int[] sourceIds = null)
    {
        var p = new DynamicParameters();
        p.Add("@messageViewId", messageViewId);
        p.Add("@filter", filter);
        // As in SelectAllRelatedByMessageViewId, null ids are sent as an empty table rather than
        // left out.
        p.AddIntTable((sourceIds ?? []).ToList(), "sourceIds");

        return Count(p, "cnfg_Categories_CountAllRelatedByMessageViewId");
    }
#endregion

    #region CUD
    /// <param name="category"></param>
    /// <param name="correlationId"></param>
    /// <returns></returns>
    public virtual void Delete(Category category, Guid correlationId)
    {
        // Open connection
        using var connection = CreateConnection();
        // Only CategoryId is read from the category; all its other fields are ignored by Delete.
        var p = new DynamicParameters();
        p.Add("@categoryId", category.CategoryId);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        // Required joins an ambient transaction if one exists, otherwise it starts one; Complete
        // is reached only when Execute does not throw, and disposing an incomplete scope rolls it
        // back.
        using (var ts = new TransactionScope(TransactionScopeOption.Required))
        {
            connection.Execute("cnfg_Categories_Delete", p, commandType: CommandType.StoredProcedure);
            ts.Complete();
        }
    }

    public Category Update(Category category,
        Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@categoryId", category.CategoryId);
        p.Add("@name", category.Name);
        p.Add("@description", category.Description);
        p.Add("@website", category.WebSite);
        // Reads category.MonitorAgent.MonitorAgentId, so a category with a null MonitorAgent
        // throws NullReferenceException before any database call.
        p.Add("@monitorAgentId", category.MonitorAgent.MonitorAgentId);
        p.Add("@domainUser", currentUser);
        p.Add("@isDeleted", category.IsDeleted);
        p.Add("@correlationId", correlationId);

        using (var ts = new TransactionScope(TransactionScopeOption.Required))
        {
            // The local is replaced by the row the procedure returns, so the caller gets that row,
            // or null if none comes back, instead of the object passed in.
            category = Query(p, "cnfg_Categories_Update").FirstOrDefault();
            ts.Complete();
        }

        return category;
    }

    public Category Insert(Category category,
        Guid correlationId)
    {
        // Sends no CategoryId or IsDeleted; the returned category is whatever row the procedure
        // yields.
        var p = new DynamicParameters();
        p.Add("@name", category.Name);
        p.Add("@description", category.Description);
        p.Add("@website", category.WebSite);
        // As in Update, MonitorAgent must not be null here.
        p.Add("@monitorAgentId", category.MonitorAgent.MonitorAgentId);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        using (var ts = new TransactionScope(TransactionScopeOption.Required))
        {
            category = Query(p, "cnfg_Categories_Insert").FirstOrDefault();
            ts.Complete();
        }

        return category;
    }
    #endregion

    /// <summary>
    ///     Select Categories by ServiceId or ContractId
    /// </summary>
    /// <param name="serviceIds"></param>
    /// <param name="contractIds"></param>
    /// <returns></returns>
    public List<Category> SelectByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "")
    {
        var p = new DynamicParameters();

        // Both lists go in as id table parameters; numberOfItems and page default to -1 and are
        // sent unchanged.
        p.AddIdTable(serviceIds, "serviceIds");
        p.AddIdTable(contractIds, "contractIds");
        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);

        if (!string.IsNullOrWhiteSpace(filter))
        {
            p.Add("@filter", filter);
        }

        // Uses the inherited QueryLight rather than this class's Query, so the MonitorAgent split
        // mapping is not applied to these rows.
        return QueryLight<Category>(p, "cnfg_Categories_SelectByServiceIdsOrContractIds");
    }

    /// <summary>
    ///     Select categories by CategoryIds
    /// </summary>
    /// <param name="categoryIds"></param>
    /// <param name="includeDeleted"></param>
    /// <returns></returns>
    public List<Category> SelectLightByCategoryIds(List<int> categoryIds, bool includeDeleted)
    {
        var p = new DynamicParameters();

        p.AddIdTable(categoryIds, "categoryIds");
        p.Add("@includeDeleted", includeDeleted);

        // Also mapped by QueryLight, so no MonitorAgent is attached here.
        return QueryLight<Category>(p, "cnfg_Categories_SelectLightByCategoryIds");
    }

    /// <summary>
    /// Shared mapper for the full selects; Update and Insert also use it to read back their result
    /// row.
    /// </summary>
    protected List<Category> Query(DynamicParameters p, string procedureName)
    {
        // Tracks the category most recently added; merging only works when rows with the same
        // CategoryId are adjacent, and an id that comes back after a different id adds a second
        // entry.
        Category category = null;
        var categories = new List<Category>();

        // Open connection
        using (var connection = CreateConnection())
        {
            // Columns from MonitorAgentId onward map to MonitorAgent. The sequence Dapper returns
            // is discarded, and the result is built in the categories list instead.
            connection.Query<Category, MonitorAgent, Category>(procedureName, (c, s) =>
            {
                if (category == null || category.CategoryId != c.CategoryId)
                {
                    categories.Add(c);
                    category = c;
                }

                // With rows (Category 5, Agent 2) and then (Category 5, Agent 3), one Category 5
                // is kept and ends up with Agent 3, because the last non-null agent wins. A null
                // agent leaves the one already set untouched.
                if (s != null)
                {
                    category.MonitorAgent = s;
                }
                
                return category;
            }, p, commandType: CommandType.StoredProcedure, splitOn: "MonitorAgentId");
        }

        return categories;
    }
}

using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config;

#nullable disable

/// <summary>
/// Handles all data access related to cnfg.Applications.
/// Use this class to perform database operations on the cnfg.Applications table and corresponding entity.
/// </summary>
/// <seealso cref="Base.DataAccess" />
public partial class Applications : DataAccess
{
    public Applications(string connectionString, string currentUser) : base(connectionString, currentUser)
    { }

    /// <summary>
    /// Selects the items from the database matching the given parameters.
    /// </summary>
    /// <param name="includeDeleted"></param>
    /// <returns>List of matching items.</returns>
    public IList<Application> SelectAll(bool includeDeleted)
    {
        DynamicParameters parameters = new();
        parameters.Add("@includeDeleted", includeDeleted);

        return Query(parameters, "cnfg_Applications_SelectAll").ToList<Application>();
    }

    /// <summary>
    /// Selects the items from the database matching the given parameters.
    /// </summary>
    /// <param name="includeDeleted"></param>
    /// <param name="numberOfItems"></param>
    /// <param name="page"></param>
    /// <param name="filter"></param>
    /// <param name="monitorAgentIds"></param>
    /// <param name="orderBy"></param>
    /// <returns>List of matching items.</returns>
    public IList<Application> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string monitorAgentIds = "", string orderBy = "")
    {
        DynamicParameters parameters = new();
        parameters.Add("@includeDeleted", includeDeleted);
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);

        // Filter is skipped only when null or empty, while the other two are also skipped when
        // just whitespace; a filter of spaces is still sent.
        if (!string.IsNullOrEmpty(filter))
        {
            parameters.Add("@filter", filter);
        }

        // Leaving a parameter out lets the procedure use its own default, which may differ from
        // sending an empty string.
        if (!string.IsNullOrWhiteSpace(monitorAgentIds))
        {
            parameters.Add("@monitorAgentIds", monitorAgentIds);
        }

        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            parameters.Add("@orderBy", orderBy);
        }

        return Query(parameters, "cnfg_Applications_SelectAll").ToList<Application>();
    }

    /// <summary>
    /// Selects count for items in the database matching the given parameters.
    /// </summary>
    /// <param name="includeDeleted"></param>
    /// <param name="filter"></param>
    /// <param name="monitorAgentIds"></param>
    /// <returns>Items count.</returns>
    public int CountAll(bool includeDeleted, string filter = "", string monitorAgentIds = "")
    {
        DynamicParameters parameters = new();
        parameters.Add("@includeDeleted", includeDeleted);

        if (!string.IsNullOrEmpty(filter))
        {
            parameters.Add("@filter", filter);
        }

        if (!string.IsNullOrWhiteSpace(monitorAgentIds))
        {
            parameters.Add("@monitorAgentIds", monitorAgentIds);
        }

        return Count(parameters, "cnfg_Applications_CountAll");
    }

    /// <summary>
    /// Selects the item from the database matching the key.
    /// </summary>
    /// <param name="applicationId"></param>
    /// <returns>The matching item.</returns>
    [Obsolete("Use SelectById", true)]
    public Application SelectByKey(int applicationId)
    {
        return SelectById(applicationId);
    }

    /// <summary>
    /// Selects the item from the database matching the key.
    /// </summary>
    /// <param name="applicationId"></param>
    /// <returns>The matching item.</returns>
    public Application SelectById(int applicationId)
    {
        DynamicParameters parameters = new();
        parameters.Add("@applicationId", applicationId);

        // Returns null when no application has this id.
        return Query(parameters, "cnfg_Applications_SelectByKey").FirstOrDefault();
    }

    /// <summary>
    /// Selects the item from the database matching the name.
    /// </summary>
    /// <returns>The matching item.</returns>
    public Application SelectByName(string name)
    {
        DynamicParameters parameters = new();
        parameters.Add("@name", name);

        return Query(parameters, "cnfg_Applications_SelectByName").FirstOrDefault();
    }

    /// <summary>
    /// Selects items from the database matching the specified Monitor Agent (MonitorAgentId).
    /// </summary>
    /// <param name="sourceId"></param>
    /// <param name="includeDeleted"></param>
    /// <returns>The matching items.</returns>
    public IList<Application> SelectByMonitorAgentId(int sourceId, bool includeDeleted)
    {
        DynamicParameters parameters = new();
        parameters.Add("@monitorAgentId", sourceId);
        parameters.Add("@includeDeleted", includeDeleted);

        // sourceId is sent as the monitor agent id.
        return Query(parameters, "cnfg_Applications_SelectByMonitorAgentId").ToList();
    }

    public List<Application> SelectAllByArticleId(int articleId)
    {
        DynamicParameters parameters = new();
        parameters.Add("@articleId", articleId);

        return Query(parameters, "cnfg_Applications_SelectByArticleId");
    }

    /// <summary>
    /// Select all Applications related to a specific message view.
    /// </summary>
    /// <param name="messageViewId"></param>
    /// <param name="numberOfItems"></param>
    /// <param name="page"></param>
    /// <param name="filter"></param>
    /// <param name="orderBy"></param>
    /// <returns></returns>
    public IList<Application> SelectAllRelatedByMessageViewId(int messageViewId, int numberOfItems, int page, string filter = "", string orderBy = null, int[] sourceIds = null)
    {
        DynamicParameters parameters = new();
        parameters.Add("@messageViewid", messageViewId);
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);
        // Here the filter is always sent, even when empty or null, unlike in SelectAll and
        // CountAll.
        parameters.Add("@filter", filter);

        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            parameters.Add("@orderBy", orderBy);
        }

        // Add MonitorAgentId filter if provided
        parameters.AddIntTable(sourceIds?.ToList() ?? new List<int>(), "sourceIds");

        return Query(parameters, "cnfg_Applications_SelectAllRelatedByMessageViewId").ToList();
    }

    /// <summary>
    /// Count all Applications related to a specific message view.
    /// </summary>
    /// <param name="messageViewId"></param>
    /// <param name="filter"></param>
    /// <param name="sourceId">Optional Monitor Agents filter</param>
    /// <returns></returns>
    public int CountAllRelatedByMessageViewId(int messageViewId, string filter = "", int? sourceId = null)
    {
        // A single id becomes a one-element array, for example 7 becomes [7]; with no value, null
        // is passed on and the overload sends an empty table.
        return CountAllRelatedByMessageViewId(messageViewId, filter, sourceId.HasValue ? new[] { sourceId.Value } : null);
    }

    /// <summary>
    /// Count all Applications related to a specific message view.
    /// </summary>
    /// <param name="messageViewId"></param>
    /// <param name="filter"></param>
    /// <param name="sourceIds">Optional Monitor Agents filter; multiple IDs supported.</param>
    /// <returns></returns>
    public int CountAllRelatedByMessageViewId(int messageViewId, string filter = "", int[] sourceIds = null)
    {
        DynamicParameters parameters = new();
        parameters.Add("@messageViewId", messageViewId);
        parameters.Add("@filter", filter);

        // Add MonitorAgentId filter if provided
        parameters.AddIntTable(sourceIds?.ToList() ?? new List<int>(), "sourceIds");

        return Count(parameters, "cnfg_Applications_CountAllRelatedByMessageViewId");
    }

    /// <summary>
    /// Deletes the specified item from the database.
    /// </summary>
    /// <param name="application"></param>
    /// <param name="correlationId"></param>
    public virtual void Delete(Application application, Guid correlationId)
    {
        using (IDbConnection conn = CreateConnection())
        {
            DynamicParameters parameters = new();
            // Throws when application is null; only the id is used, the other fields are ignored.
            parameters.Add("@applicationId", application.ApplicationId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            // The scope is created after the connection, so the connection is not opened inside
            // it; Complete is skipped when Execute throws, and the scope then rolls back on
            // dispose.
            using (TransactionScope scope = new(TransactionScopeOption.Required))
            {
                conn.Execute("cnfg_Applications_Delete", parameters, commandType: CommandType.StoredProcedure);

                scope.Complete();
            }
        }
    }

    /// <summary>
    /// Updates the specified item in the database.
    /// </summary>
    /// <param name="application"></param>
    /// <param name="correlationId"></param>
    /// <returns>The updated item.</returns>
    public Application Update(Application application, Guid correlationId)
    {
        DynamicParameters parameters = new();
        parameters.Add("@applicationId", application.ApplicationId);
        parameters.Add("@name", application.Name);
        parameters.Add("@description", application.Description);
        parameters.Add("@website", application.WebSite);
        // MonitorAgent has to be set, or this line throws before anything reaches the database.
        parameters.Add("@monitorAgentId", application.MonitorAgent.MonitorAgentId);
        parameters.Add("@isDeleted", application.IsDeleted);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        using (TransactionScope scope = new(TransactionScopeOption.Required))
        {
            // The argument is replaced by the row the procedure returns; when no row comes back
            // the result is null, not the object that was passed in.
            application = Query(parameters, "cnfg_Applications_Update").FirstOrDefault();

            scope.Complete();
        }

        return application;
    }

    /// <summary>
    /// Inserts the specified item into the database.
    /// </summary>
    /// <param name="application"></param>
    /// <param name="correlationId"></param>
    /// <returns>The inserted item, including the database generated identifier.</returns>
    public Application Insert(Application application, Guid correlationId)
    {
        DynamicParameters parameters = new();
        parameters.Add("@name", application.Name);
        parameters.Add("@description", application.Description);
        parameters.Add("@website", application.WebSite);
        parameters.Add("@monitorAgentId", application.MonitorAgent.MonitorAgentId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        using (TransactionScope scope = new(TransactionScopeOption.Required))
        {
            // The returned instance is a new object holding the generated id; the object passed in
            // is not changed.
            application = Query(parameters, "cnfg_Applications_Insert").FirstOrDefault();
            scope.Complete();
        }

        return application;
    }

    /// <summary>
    /// -1 for numberOfItems and page is passed through unchanged as the procedure's default.
    /// </summary>
    public List<Application> SelectByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "")
    {
        DynamicParameters parameters = new();
        // Both id lists are always sent as tables, even when a caller has only one kind.
        parameters.AddIdTable(serviceIds, "serviceIds");
        parameters.AddIdTable(contractIds, "contractIds");
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);

        if (!string.IsNullOrWhiteSpace(filter))
        {
            parameters.Add("@filter", filter);
        }

        // Results are loaded with QueryLight, not with the split mapping in Query, so MonitorAgent
        // is not filled.
        return QueryLight<Application>(parameters, "cnfg_Applications_SelectByServiceIdsOrContractIds");
    }

    public List<Application> SelectLightByApplicationIds(List<int> applicationIds, bool includeDeleted)
    {
        DynamicParameters parameters = new();
        parameters.AddIdTable(applicationIds, "applicationIds");
        parameters.Add("@includeDeleted", includeDeleted);

        return QueryLight<Application>(parameters, "cnfg_Applications_SelectLightByApplicationIds");
    }

    /// <summary>
    /// Queries the database, and uses a lambda function to map/add to a item in SQL.
    /// </summary>
    /// <param name="p"></param>
    /// <returns>An IList containing the matching items.</returns>
    protected List<Application> Query(DynamicParameters p, string procedureName)
    {
        Application application = null;
        // An empty result gives an empty list, never null.
        List<Application> items = new();

        using (IDbConnection conn = CreateConnection())
        {
            // splitOn must match the first column of the agent part of the result; if the
            // procedure renames or moves that column, the mapping would split in the wrong place.
            conn.Query<Application, MonitorAgent, Application>(procedureName,
                map: (a, s) =>
                {
                    // Rows for one application arrive one after another, so a new item starts only
                    // when the id changes; the same id appearing again after a different one
                    // becomes a second item in the list.
                    if (application == null || application.ApplicationId != a.ApplicationId)
                    {
                        items.Add(a);
                        application = a;
                    }

                    if (s != null)
                    {
                        // The agent goes onto the first instance of the application, and a later
                        // row with an agent replaces an earlier one, so at most one agent is kept
                        // per application.
                        application.MonitorAgent = s;
                    }

                    // The list built by the lambda is what callers get, so the sequence Dapper
                    // returns is never used.
                    return application;
                }, p, splitOn: "MonitorAgentId", commandType: CommandType.StoredProcedure);
        }

        return items;
    }
}

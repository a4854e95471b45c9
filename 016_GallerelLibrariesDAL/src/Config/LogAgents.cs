/*
 * Wraps stored procedures for log agents in a DataAccess base class. Each public method fills a
 * Dapper DynamicParameters bag, adding optional filters only when they hold a value, and passes
 * the procedure name to a base query helper. Full reads go through QueryMultiSelect with a cached
 * list of extra result-set readers from GetDataToFetch, and LogAgentReader attaches BizTalk
 * settings to each agent row. Insert and Update open a TransactionScope that chains the agent row,
 * tags, status codes (through a second LogStatusCodes instance) and BizTalk settings, then re-read
 * the agent by id. The WithoutTransaction_ methods open no scope and join any ambient transaction
 * the caller holds.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Transactions;
using Dapper;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Reads LogAgents from database.
/// </summary>
public class LogAgents : DataAccess
{
    /// <summary>
    /// Reader list for the agent and its LogStatusCode rows, without tags. GetDataToFetch builds it
    /// on the first call and reuses it for the life of this instance.
    /// </summary>
    private List<QueryMultiSelectData<LogAgent>> _dataToFetch;
    /// <summary>
    /// Same readers plus the tag reader. It is built in the same first call as _dataToFetch, so
    /// both are always set together.
    /// </summary>
    private List<QueryMultiSelectData<LogAgent>> _dataToFetch_withTags;

    public LogAgents(string connectionString, string currentUser)
        :
        base(connectionString, currentUser)
    {
    }

    /// <summary>
    /// Selects all LogAgents.
    /// </summary>
    public List<LogAgent> SelectAll(bool includeDeleted)
    {
        var parameters = new DynamicParameters();

        // The unpaged overload sends only this flag and loads tags through GetDataToFetch(true).
        parameters.Add("@includeDeleted", includeDeleted);

        return QueryMultiSelect(
            parameters,
            "cnfg_LogAgents_SelectAll",
            GetDataToFetch(true),
            la => la.LogAgentId.Value,
            LogAgentReader
        );
    }

    /// <summary>
    /// Selects all LogAgents.
    /// </summary>
    /// <param name="includeDeleted">Include deleted LogAgents</param>
    /// <param name="numberOfItems">Number of items to return (paging)</param>
    /// <param name="page">Page number to return (paging)</param>
    /// <param name="filter">Filter</param>
    /// <param name="filterByLogAgentValueId">Optional: Filter by LogAgentValueId (transport system agent instance ID, e.g. BizTalk Application GUID)</param>
    /// <param name="orderBy">Optional: Sort format e.g. 'Status|Asc', 'Name|Desc'</param>
    /// <param name="tagIds">Optional: include LogAgents that have ALL of these tags</param>
    public List<LogAgent> SelectAll(
        bool includeDeleted,
        int numberOfItems,
        int page,
        string filter,
        long? filterByLogAgentValueId,
        string orderBy = null,
        List<int> tagIds = null)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@includeDeleted", includeDeleted);
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);

        // An empty filter is left out so the procedure sees no @filter at all. A whitespace-only
        // filter is still sent here, unlike SelectAllByEndPointsInLogView, which drops it.
        if (!string.IsNullOrEmpty(filter))
        {
            parameters.Add("@filter", filter);
        }

        if (filterByLogAgentValueId.HasValue)
        {
            parameters.Add("@filterByLogAgentValueId", filterByLogAgentValueId);
        }

        // Unlike filter, a whitespace-only orderBy is also omitted.
        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            parameters.Add("@orderBy", orderBy);
        }

        // The tag filter is added through the base helper; CountAll adds it the same way so that
        // counts and pages describe the same rows.
        AddTagIdsFilter(parameters, tagIds);

        // The key selector calls LogAgentId.Value, so every returned agent row must carry an id.
        return QueryMultiSelect(
            parameters,
            "cnfg_LogAgents_SelectAll",
            GetDataToFetch(true),
            la => la.LogAgentId.Value,
            LogAgentReader
        );
    }

    /// <summary>
    /// Returns the total number of LogAgent rows matching a <see cref="SelectAll(bool, int, int, string, long?, string, List{int})"/> call without paging and sorting params.
    /// </summary>
    /// <returns>Row count</returns>
    public int CountAll(bool includeDeleted, string filter, long? filterByLogAgentValueId, List<int> tagIds = null)
    {
        // Keep these parameters matched to the paged SelectAll without paging and ordering; if a
        // filter is added to one and not the other, the total no longer matches the rows shown.
        var parameters = new DynamicParameters();

        parameters.Add("@includeDeleted", includeDeleted);
        AddTagIdsFilter(parameters, tagIds);

        if (!string.IsNullOrEmpty(filter))
        {
            parameters.Add("@filter", filter);
        }

        if (filterByLogAgentValueId.HasValue)
        {
            parameters.Add("@filterByLogAgentValueId", filterByLogAgentValueId);
        }

        // The count procedure gets the same optional parameters under the same rules: filter only
        // when non-empty and the value id only when it has a value.
        return Count(parameters, "cnfg_LogAgents_CountAll");
    }

    /// <summary>
    /// Selects LogAgent by LogView.
    /// </summary>
    /// <param name="logViewId">The log view identifier.</param>
    /// <param name="includeDeleted">Include delete LogAgents</param>
    /// <param name="numberOfItems">Number of items</param>
    /// <param name="page">Page</param>
    /// <param name="filter">The filter.</param>
    /// <param name="orderBy">Optional. Format '[column]':('Asc|Desc'). 
    /// <br/>
    /// <br/>Columns: 
    /// <br/>'LogAgentId' (default).
    /// <br/>'Name'.
    /// </param>
    public List<LogAgent> SelectAllByLogViewId(
        int logViewId,
        bool includeDeleted,
        int numberOfItems = -1,
        int page = -1,
        string filter = null,
        string orderBy = null)
    {
        // Paging, filter and ordering come from the base helper; the -1 defaults pass straight
        // through to it.
        var parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

        parameters.Add("@logViewId", logViewId);

        // QueryLight reads only the agent rows, with no status codes, tags or BizTalk settings
        // attached.
        return QueryLight<LogAgent>(parameters, "cnfg_LogAgents_SelectAllByLogViewId")
            .ToList();
    }

    /// <summary>
    /// Counts the by log view identifier.
    /// </summary>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
    /// <param name="logViewId">The log view identifier.</param>
    /// <param name="filter">The filter.</param>
    /// <returns>Int</returns>
    public int CountByLogViewId(bool includeDeleted, int logViewId, string filter)
    {
        // Same base helper pattern as SelectAllByLogViewId, but without paging or ordering.
        var parameters = GetDefaultCountParameters(includeDeleted, filter);

        parameters.Add("@logViewId", logViewId);

        return Count(parameters, "cnfg_LogAgents_CountByLogViewId");
    }

    /// <summary>
    /// Selects all by endpoints in log view.
    /// </summary>
    /// <returns>List&lt;LogAgent&gt;.</returns>
    public List<LogAgent> SelectAllByEndPointsInLogView(int id, int numberOfItems = -1, int page = -1, string filter = null)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@logViewId", id);
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);

        // Whitespace-only filters are dropped here, while SelectAll only drops empty ones.
        if (!string.IsNullOrWhiteSpace(filter))
        {
            parameters.Add("@filter", filter);
        }

        // No includeDeleted flag is sent, so which agents come back is decided by the procedure
        // alone.
        return QueryLight<LogAgent>(parameters, "cnfg_LogAgents_SelectAllByEndPointsInLogView");
    }

    /// <summary>
    /// Selects LogAgent By Name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>LogAgent</returns>
    public LogAgent SelectByName(string name)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@name", name);

        // The readers are fetched without tags, so the agent returned here has no tag data loaded.
        // SingleOrDefault gives null when no agent matches and throws if the procedure returns
        // more than one.
        return QueryMultiSelect(
            parameters,
            "cnfg_LogAgents_SelectByName",
            GetDataToFetch(),
            la => la.LogAgentId.Value,
            LogAgentReader
        ).SingleOrDefault();
    }

    /// <summary>
    /// Selects LogAgent by id.
    /// </summary>
    /// <param name="logAgentId">The log agent identifier.</param>
    /// <returns>LogAgent</returns>
    public LogAgent SelectById(int logAgentId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@logAgentId", logAgentId);

        // Unlike SelectByName, this read includes tags. Insert and Update use it to return the
        // saved state.
        return QueryMultiSelect(
            parameters,
            "cnfg_LogAgents_SelectById",
            GetDataToFetch(true),
            la => la.LogAgentId.Value,
            LogAgentReader
        ).SingleOrDefault();
    }

    /// <summary>
    /// Selects LogAgent by value Id.
    /// </summary>
    /// <param name="valueId">The value identifier.</param>
    /// <returns>LogAgent</returns>
    public virtual LogAgent SelectByValueId(long valueId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@logAgentValueId", valueId);

        // Same as SelectByName: no tags are read; it returns null for no match and throws on
        // several matches.
        return QueryMultiSelect(
            parameters,
            "cnfg_LogAgents_SelectByValueId",
            GetDataToFetch(),
            la => la.LogAgentId.Value,
            LogAgentReader
        ).SingleOrDefault();
    }

    /// <summary>
    /// Defaults the delete.
    /// </summary>
    /// <param name="logAgent">The LogAgent.</param>
    /// <param name="correlationId">The correlation id.</param>
    public void Delete(LogAgent logAgent, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        // Only the id is read from logAgent, so a bare object holding just LogAgentId is enough; a
        // null logAgent throws before the call.
        parameters.Add("@logAgentId", logAgent.LogAgentId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        // Sends the user from the constructor and the caller's correlation id along with the id.
        Execute(parameters, "cnfg_LogAgents_Delete");
    }

    /// <summary>
    /// Defaults the restore.
    /// </summary>
    /// <param name="logAgent">The LogAgent.</param>
    /// <param name="correlationId">The correlation id.</param>
    public virtual void Restore(LogAgent logAgent, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        // Mirrors Delete: only the id is used, together with the same user and correlation id.
        parameters.Add("@logAgentId", logAgent.LogAgentId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_LogAgents_Restore");
    }

    /// <summary>
    /// Inserts LogAgent into database.
    /// </summary>
    /// <param name="logAgent">The LogAgent (can not be null).</param>
    /// <param name="correlationId">The correlation id.</param>
    public virtual LogAgent Insert(LogAgent logAgent, Guid correlationId)
    {
        // A separate LogStatusCodes accessor with the same connection and user writes the status
        // codes inside this method's transaction.
        var logStatusCodes = new LogStatusCodes(connectionString, currentUser);

        var parameters = GetDefaultInsertUpdateParameters(logAgent, correlationId);

        parameters.Add("@logAgentValueId", logAgent.LogAgentValueId);

        // Required joins an ambient transaction if one exists; otherwise it starts one. Any
        // exception before Complete leaves the scope uncompleted, so the insert, tags, status
        // codes and BizTalk settings are all rolled back together.
        using (var scope = new TransactionScope(TransactionScopeOption.Required))
        {
            // Single throws unless the insert procedure returns exactly one agent, which also
            // aborts the transaction.
            var logAgentCreated =
                QueryMultiSelect(
                    parameters,
                    "cnfg_LogAgents_Insert",
                    GetDataToFetch(true),
                    la => la.LogAgentId.Value,
                    LogAgentReader
                ).Single();

            // Need LogAgentId in All Methods below!
            logAgent.LogAgentId = logAgentCreated.LogAgentId;

            // Saas
            WithoutTransaction_SetTagsForItem(logAgent, correlationId);

            // Need LogAgentId in All Methods below!
            logAgent.LogAgentId = logAgentCreated.LogAgentId;

            // The caller's logAgent now carries the new id, so the methods below can key on it.
            // Passing null as the old codes treats every status code as new.
            logStatusCodes.WithoutTransaction_InsertOrUpdate(logAgent.LogAgentId.Value, logAgent.LogStatusCodes, null, correlationId);

            // A null BizTalkLogAgent deletes any BizTalk configuration for the new id instead of
            // inserting one.
            UpdateBiztalkSettings(logAgent.LogAgentId.Value, logAgent.BizTalkLogAgent, correlationId);

            scope.Complete();
        }

        // The re-read runs after the scope is disposed and returns the stored agent with tags, not
        // the object passed in.
        return SelectById(logAgent.LogAgentId.Value);
    }

    /// <summary>
    /// Updates LogAgent in database.
    /// </summary>
    /// <param name="logAgent">The log agent (can not be null).</param>
    /// <param name="correlationId">The correlation id.</param>
    public LogAgent Update(LogAgent logAgent, Guid correlationId)
    {
        // Same pattern as Insert: a second accessor writes status codes inside this method's
        // transaction.
        var logStatusCodes = new LogStatusCodes(connectionString, currentUser);

        var parameters = GetDefaultInsertUpdateParameters(logAgent, correlationId, true);

        parameters.Add("@logAgentValueId", logAgent.LogAgentValueId);
        parameters.Add("@logAgentId", logAgent.LogAgentId);

        using (var scope = new TransactionScope(TransactionScopeOption.Required))
        {
            // The old codes are read inside the scope but before any write, so both status-code
            // passes below compare against the state before this update.
            var oldLogStatusCodes = logStatusCodes.SelectByLogAgent(logAgent.LogAgentId.Value);

            // Its result is discarded; Single still throws when the procedure returns zero rows or
            // more than one, which rolls the whole update back.
            QueryMultiSelect(
                    parameters,
                    "cnfg_LogAgents_Update",
                    GetDataToFetch(true),
                    la => la.LogAgentId.Value,
                    LogAgentReader
                ).Single();

            // Saas
            WithoutTransaction_SetTagsForItem(logAgent, correlationId);

            // Deletion runs before insert/update, so codes dropped from logAgent.LogStatusCodes
            // are gone before the remaining ones are written.
            logStatusCodes.WithoutTransaction_Delete(logAgent.LogAgentId.Value, logAgent.LogStatusCodes, oldLogStatusCodes, correlationId);
            logStatusCodes.WithoutTransaction_InsertOrUpdate(logAgent.LogAgentId.Value, logAgent.LogStatusCodes, oldLogStatusCodes, correlationId);

            // As in Insert, a null BizTalkLogAgent removes the stored BizTalk configuration on
            // every update.
            UpdateBiztalkSettings(logAgent.LogAgentId.Value, logAgent.BizTalkLogAgent, correlationId);

            scope.Complete();
        }

        // Returns the agent as read back after the scope, including tags.
        return SelectById(logAgent.LogAgentId.Value);
    }

    /// <summary>
    /// Called only inside the Insert and Update scopes, so it has no transaction of its own.
    /// </summary>
    private void UpdateBiztalkSettings(int logAgentId, BizTalkLogAgent bizTalkLogAgent, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@logAgentId", logAgentId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        // With no settings object, only the id, user and correlation id are sent, and the
        // configuration is deleted.
        if (bizTalkLogAgent == null)
        {
            Execute(parameters, "cnfg_LogAgents_DeleteBizTalkConfiguration");
            return;
        }

        parameters.Add("@mgmtDatabaseName", bizTalkLogAgent.MgmtDatabaseName);
        parameters.Add("@mgmtServerName", bizTalkLogAgent.MgmtServerName);
        parameters.Add("@dTADatabaseName", bizTalkLogAgent.DTADatabaseName);
        parameters.Add("@dTAServerName", bizTalkLogAgent.DTAServerName);
        parameters.Add("@syncEndPointsPollingInterval", bizTalkLogAgent.SyncEndPointsPollingInterval);
        parameters.Add("@syncEndPointsTracking", bizTalkLogAgent.SyncEndPointsTracking);
        parameters.Add("@copyTrackedEventsAndDataPollingInterval", bizTalkLogAgent.CopyTrackedEventsAndDataPollingInterval);
        parameters.Add("@maxNumberOfEvents", bizTalkLogAgent.MaxNumberOfEvents);
        parameters.Add("@maxNumberOfDataRows", bizTalkLogAgent.MaxNumberOfDataRows);
        parameters.Add("@isActive", bizTalkLogAgent.IsActive);

        // One procedure both creates and replaces the settings, so Insert and Update share this
        // path.
        Execute(parameters, "cnfg_LogAgents_InsertOrUpdateBizTalkConfiguration");
    }

    #region LogAgents in LogViews

    /// <summary>
    /// Operation that Deletes LogAgents in LogViews (transaction-less).
    /// </summary>
    /// <param name="logViewId">The log view identifier.</param>
    /// <param name="logAgents">The log agents.</param>
    /// <param name="oldLogAgents">The old LogAgents.</param>
    /// <param name="correlationId">The correlation id.</param>
    internal void WithoutTransaction_DeleteLogAgentsInLogView(int logViewId, List<LogAgent> logAgents, List<LogAgent> oldLogAgents, Guid correlationId)
    {
        // A null list counts as empty, so every agent in oldLogAgents is then unlinked from the
        // view. oldLogAgents itself must not be null, because Except throws on a null source.
        if (logAgents == null)
        {
            logAgents = new List<LogAgent>();
        }

        // Keeps the old agents for which LogAgent_Id_Comparer finds no match in the new list.
        // Except also drops repeats, so each such agent is unlinked only once.
        var deletedLogAgents = oldLogAgents.Except<LogAgent>(logAgents, new LogAgent_Id_Comparer()).ToList();

        foreach (var logAgent in deletedLogAgents)
        {
            var parameters = new DynamicParameters();

            // LogAgentId.Value throws if an old agent has no id.
            parameters.Add("@logAgentId", logAgent.LogAgentId.Value);
            parameters.Add("@logViewId", logViewId);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            Execute(parameters, "cnfg_LogAgentsInLogViews_Delete");
        }
    }

    /// <summary>
    /// Operation that InsertOrUpdates LogAgents in LogViews (transaction-less).
    /// </summary>
    /// <param name="logViewId">The log view identifier.</param>
    /// <param name="logAgents">The log agents.</param>
    /// <param name="oldLogAgents">The old LogAgents.</param>
    /// <param name="correlationId">The correlation id.</param>
    internal void WithoutTransaction_InsertOrUpdateLogAgentsInLogView(int logViewId, List<LogAgent> logAgents, List<LogAgent> oldLogAgents, Guid correlationId)
    {
        // Nothing to link; links for removed agents are handled only by
        // WithoutTransaction_DeleteLogAgentsInLogView.
        if (logAgents == null || logAgents.Count == 0)
        {
            return;
        }

        // With no old list, every agent in logAgents is inserted as a new link.
        if (oldLogAgents == null)
        {
            oldLogAgents = new List<LogAgent>();
        }

        var comparer = new LogAgent_Id_Comparer();

        foreach (var logAgent in logAgents)
        {
            var parameters = new DynamicParameters();

            parameters.Add("@logAgentId", logAgent.LogAgentId);
            parameters.Add("@logViewId", logViewId);
            parameters.Add("@artifactRenaming", logAgent.ArtifactRenaming);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            // Matching uses the same comparer as the delete pass, so both passes agree on which
            // agents are already linked.
            var oldLogAgent = oldLogAgents.FirstOrDefault(la => comparer.Equals(logAgent, la));

            // No match means the agent is new to this view, so the link is inserted along with its
            // ArtifactRenaming.
            if (oldLogAgent == null)
            {
                Execute(parameters, "cnfg_LogAgentsInLogViews_Insert");
            }
            else
            {
                // Update the association only if changed.
                if (!Strings.Compare(oldLogAgent.ArtifactRenaming, logAgent.ArtifactRenaming, false))
                {
                    // An existing link is rewritten only when Strings.Compare reports a change in
                    // ArtifactRenaming; otherwise no call is made for that agent.
                    Execute(parameters, "cnfg_LogAgentsInLogViews_Update");
                }
            }
        }
    }
    #endregion

    #region Export

    /// <summary>
    /// Selects the generated documents.
    /// </summary>
    /// <param name="logAgentId">The log agent identifier.</param>
    /// <returns>(LogAgentGeneratedDocuments, LogAgentGeneratedDiagrams)</returns>
    public virtual (LogAgentGeneratedDocuments, List<LogAgentGeneratedDiagram>) SelectGeneratedDocuments(int logAgentId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@logAgentId", logAgentId);

        using (var conn = CreateConnection())
        {
            // The procedure must return the documents set first and the diagrams set second,
            // because the grid reads result sets strictly in order.
            using (var multi = conn.QueryMultiple(
                "cnfg_LogAgents_SelectGeneratedDocuments",
                parameters,
                commandType: System.Data.CommandType.StoredProcedure))
            {
                // A missing documents row gives null in the tuple; more than one row throws.
                var generatedDocuments = multi.Read<LogAgentGeneratedDocuments>().SingleOrDefault();

                // An empty second set gives an empty list, never null.
                var diagrams = multi.Read<LogAgentGeneratedDiagram>().ToList();

                return (generatedDocuments, diagrams);
            }
        }
    }
    #endregion

    #region HardDelete

    /// <summary>
    /// Single requires the impact procedure to return exactly one row for any id; otherwise it
    /// throws.
    /// </summary>
    public virtual LogAgentHardDeleteImpact HardDeleteImpact(int logAgentId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@logAgentId", logAgentId);

        using (var conn = CreateConnection())
        {
            return Query<LogAgentHardDeleteImpact>(
                parameters,
                "cnfg_LogAgents_HardDeleteImpact",
                conn)
                .Single();
        }
    }

    /// <summary>
    /// Reads LogViews referencing the agent.
    /// </summary>
    /// <param name="logAgentId">The log agent's id.</param>
    public virtual List<LogAgentHardDeleteLogView> HardDeleteLogViews(int logAgentId)
    {
        var parameters = new DynamicParameters();

        parameters.Add("@logAgentId", logAgentId);

        using (var conn = CreateConnection())
        {
            // The result of Query is returned as-is while the connection is still open, before the
            // using block disposes it.
            return Query<LogAgentHardDeleteLogView>(
                parameters,
                "cnfg_LogAgents_HardDeleteLogViews",
                conn);
        }
    }

    /// <summary>
    /// Reads the OTHER agents' transport contracts for the preview's Surviving section, paged.
    /// </summary>
    /// <param name="totalNumberOfItems">The server-side total row count (independent of page).</param>
    public virtual List<LogAgentHardDeleteTransportContract> HardDeleteSurvivingTransportContracts(int logAgentId, int numberOfItems, int page, string filter, out int totalNumberOfItems)
    {
        // Paging and filter follow the SelectAll pattern, with the filter left out when it is
        // empty.
        var parameters = new DynamicParameters();

        parameters.Add("@logAgentId", logAgentId);
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);

        if (!string.IsNullOrEmpty(filter))
        {
            parameters.Add("@filter", filter);
        }

        // Declared as an output parameter so the procedure can report the total across all pages
        // beside the current page's rows.
        parameters.Add("@totalNumberOfItems", dbType: System.Data.DbType.Int32, direction: System.Data.ParameterDirection.Output);

        using (var conn = CreateConnection())
        {
            var items = Query<LogAgentHardDeleteTransportContract>(
                parameters,
                "cnfg_LogAgents_HardDeleteSurvivingTransportContracts",
                conn);

            // The output value is read only after the query has run. If the procedure leaves it
            // unset, the total falls back to 0.
            totalNumberOfItems = parameters.Get<int?>("@totalNumberOfItems") ?? 0;

            return items;
        }
    }

    /// <summary>
    /// Calls <c>cnfg_LogAgents_HardDelete</c>; returns per-agent + per-TC refusals, empty on a clean commit.
    /// </summary>
    public virtual List<HardDeleteRefusal> HardDelete(IEnumerable<int> logAgentIds, IEnumerable<int> transportContractIds, bool allSurvivingTransportContracts, Guid correlationId)
    {
        var parameters = new DynamicParameters();

        // The ids go as a table-valued parameter so that one call covers many agents; a null
        // logAgentIds is not replaced the way transportContractIds is.
        IdArrayTableType.AddIdTable(parameters, logAgentIds, "logAgentIds");
        // A null transportContractIds becomes an empty table, so the procedure always receives
        // both tables.
        IdArrayTableType.AddIdTable(parameters, transportContractIds ?? Enumerable.Empty<int>(), "transportContractIds");

        // The flag is sent together with the explicit transport contract table; how the two
        // combine is decided by the procedure.
        parameters.Add("@allSurvivingTransportContracts", allSurvivingTransportContracts);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        using (var conn = CreateConnection())
        {
            // Refusals come back as rows, so a refused hard delete yields a non-empty list instead
            // of throwing.
            return Query<HardDeleteRefusal>(
                parameters,
                "cnfg_LogAgents_HardDelete",
                conn);
        }
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Gets the data to fetch.
    /// </summary>
    /// <returns>List&lt;QueryMultiSelectData&lt;LogAgent&gt;&gt;.</returns>
    private List<QueryMultiSelectData<LogAgent>> GetDataToFetch(bool withTags = false)
    {
        // Both lists are built together on the first call, whatever withTags is, so the null check
        // on _dataToFetch alone is enough.
        if (_dataToFetch == null)
        {
            // Default config data.
            _dataToFetch = MakeReadMethods<LogAgent, LogStatusCode>(null);

            // w tags.
            _dataToFetch_withTags = MakeReadMethods<LogAgent, LogStatusCode>(null);
            // Only the tagged list gets the tag reader; the readers for the agent and
            // LogStatusCode rows are built separately for each list.
            _dataToFetch_withTags.Add(MakeTagsReadMethod<LogAgent>());
        }

        if (!withTags)
        {
            return _dataToFetch;
        }

        return _dataToFetch_withTags;
    }

    /// <summary>
    /// Reads LogAgent result set
    /// </summary>
    /// <param name="grid">Dapper result grid.</param>
    /// <returns>LogAgent list</returns>
    private List<LogAgent> LogAgentReader(SqlMapper.GridReader grid)
    {
        // Each row is split at the BizTalkLogAgentId column: columns before it fill LogAgent, and
        // that column and the ones after it fill BizTalkLogAgent.
        return grid.Read<LogAgent, BizTalkLogAgent, LogAgent>(
            (logAgent, bizTalkLogAgent) =>
            {
                // Attaches the BizTalk part to its agent so that callers get one object for each
                // agent row.
                logAgent.BizTalkLogAgent = bizTalkLogAgent;

                return logAgent;
            },
            "BizTalkLogAgentId").ToList();
    }

    #endregion
}

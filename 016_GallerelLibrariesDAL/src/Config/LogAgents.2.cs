using Dapper;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config
{

    /// <summary>
    /// Log Agents.
    /// </summary>
    public class LogAgents : DataAccess
    {

        /// <summary>
        /// Log Agents.
        /// </summary>
        /// <param name="connectionString">SQL-Server connectionstring.</param>
        /// <param name="currentUser">Audit user.</param>
        public LogAgents(string connectionString, string currentUser) : base(connectionString, currentUser) { }

        /// <summary>
        /// Select all Log Agents. Filter with view.
        /// </summary>
        /// <param name="includeDeleted">Include deleted items.</param>
        /// <returns>List of log Agents.</returns>
        public List<LogAgent> SelectAll(bool includeDeleted)
        {

            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            // Execute Procedure
            var items = Query(p, "cnfg_LogAgents_SelectAll");

            return items.ToList();

        }

        /// <summary>
        /// Select all Log Agents. Filter with view.
        /// </summary>
        /// <param name="includeDeleted">Should we include deleted items.</param>
        /// <param name="numberOfItems">If you want to page through items,
        /// this parameter specifies how many rows to return in your filter.</param>
        /// <param name="page">If you want to page through items,
        /// this parameter point to the page you want to view.</param>
        /// <param name="filter">Optional filter criteria.</param>
        /// <param name="filterByLogAgentValueId">Optional automatic Log Agent filter. Returning only Log Agents that have status codes matching the given Log Agent.</param>
        /// <param name="orderBy">Optional column and direction to sort by.</param>
        public List<LogAgent> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter, long? filterByLogAgentValueId, string orderBy = null)
        {

            var p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            // An empty filter is not sent, so the procedure's default applies. The count method
            // uses the same rule, so page and count stay consistent.
            if (!String.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }

            if (filterByLogAgentValueId.HasValue)
            {
                p.Add("@filterByLogAgentValueId", filterByLogAgentValueId);
            }

            // Whitespace-only ordering is left out, unlike filter, where only null or empty is
            // left out.
            if (!String.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            // Execute Procedure
            var items = Query(p, "cnfg_LogAgents_SelectAll");

            return items.ToList();

        }

        /// <summary>
        /// Select all Log Agents. # of rows that you can filter.
        /// </summary>
        /// <param name="includeDeleted">Should we include deleted items.</param>
        /// <param name="filter">Optional filter criteria.</param>
        /// <param name="filterByLogAgentValueId">Optional automatic Log Agent filter. Returning only Log Agents that have status codes matching the given Log Agent.</param>
        public int CountAll(bool includeDeleted, string filter, long? filterByLogAgentValueId)
        {

            var p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);

            if (!String.IsNullOrEmpty(filter))
            {
                p.Add("@filter", filter);
            }

            if (filterByLogAgentValueId.HasValue)
            {
                p.Add("@filterByLogAgentValueId", filterByLogAgentValueId);
            }

            // Execute Procedure
            var result = Count(p, "cnfg_LogAgents_CountAll");

            return result;
        }

        /// <summary>
        /// Select all Log Agents in Log View.
        /// </summary>
        /// <param name="logViewId">Log View Id.</param>
        /// <param name="includeDeleted">Include deleted items.</param>
        /// <param name="filter">Optional filter criteria.</param>
        /// <param name="orderBy">Optional column and direction to sort by.</param>
        /// <param name="numberOfItems">If you want to page through items,
        /// this parameter specifies how many rows to return in your filter.</param>
        /// <param name="page">If you want to page through items,
        /// this parameter point to the page you want to view.</param>
        /// <returns>Filtered collection of log agents.</returns>
        public List<LogAgent> SelectAllByLogViewId(int logViewId, bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = null, string orderBy = null)
        {

            // By default, -1 for numberOfItems and page is passed through to the procedure as is.
            var p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            p.Add("@logViewId", logViewId);

            // Execute Procedure
            var items = QueryLight<LogAgent>(p, "cnfg_LogAgents_SelectAllByLogViewId");

            return items.ToList();

        }

        /// <summary>
        /// Count all Log Agents in Log View.
        /// </summary>
        /// <param name="logViewId">Log View Id.</param>
        /// <param name="includeDeleted">Include deleted items.</param>
        /// <param name="filter">Optional filter criteria.</param>
        /// <returns>Count of items.</returns>
        public int CountByLogViewId(bool includeDeleted, int logViewId, string filter)
        {

            var p = GetDefaultCountParameters(includeDeleted, filter);

            p.Add("@logViewId", logViewId);

            // Execute Procedure
            var count = Count(p, "cnfg_LogAgents_CountByLogViewId");

            return count;
        }

        /// <summary>
        /// Select all Log Agents belonging to any Log Viw with specific end point id..
        /// </summary>
        /// <param name="id">End Point Id.</param>
        /// <param name="numberOfItems">If you want to page through items,
        /// this parameter specifies how many rows to return in your filter.</param>
        /// <param name="page">If you want to page through items,
        /// this parameter point to the page you want to view.</param>
        /// <param name="filter">Optional filter criteria.</param>
        /// <returns>Filtered collection of log agents.</returns>
        public List<LogAgent> SelectAllByEndPointsInLogView(int id, int numberOfItems = -1, int page = -1, string filter = null)
        {

            var p = new DynamicParameters();
            p.Add("@logViewId", id);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            // Here a whitespace-only filter is also dropped, unlike SelectAll and CountAll.
            if (!String.IsNullOrWhiteSpace(filter))
            {
                p.Add("@filter", filter);
            }

            // This method uses the light query, so agents come back without status codes or broker
            // settings being assembled.
            var items = QueryLight<LogAgent>(p, "cnfg_LogAgents_SelectAllByEndPointsInLogView");
            return items;

        }

        /// <summary>
        /// Select a Log Agent by Name.
        /// </summary>
        /// <param name="name">Log Agent Name.</param>
        /// <returns>LogAgent.</returns>
        public LogAgent SelectByName(string name)
        {

            var p = new DynamicParameters();
            p.Add("@name", name);

            // Execute Procedure
            var result = Query(p, "cnfg_LogAgents_SelectByName");

            // SingleOrDefault returns null when no agent matches and throws if more than one is
            // returned.
            return result.SingleOrDefault();

        }

        /// <summary>
        /// Select a Log Agent by Id.
        /// </summary>
        /// <param name="logAgentId">Log Agent Id.</param>
        /// <returns>LogAgent.</returns>
        public LogAgent SelectById(int logAgentId)
        {

            var p = new DynamicParameters();
            p.Add("@logAgentId", logAgentId);

            // Execute Procedure
            var result = Query(p, "cnfg_LogAgents_SelectById");

            return result.SingleOrDefault();

        }

        /// <summary>
        /// Select a Log Agent by Value Id. Not to be confused with Id(Key field for the record in SQL-Server table).
        /// </summary>
        /// <param name="valueId">Log Agent Value Id.</param>
        /// <returns>Log Agent <see cref="LogAgent"/>.</returns>
        public LogAgent SelectByValueId(long valueId)
        {

            var p = new DynamicParameters();
            p.Add("@logAgentValueId", valueId);

            // Execute Procedure
            var result = Query(p, "cnfg_LogAgents_SelectByValueId");

            return result.SingleOrDefault();

        }

        /// <summary>
        /// Delete Log Agent.
        /// </summary>
        /// <param name="logAgent">Current Log Agent.</param>
        /// <param name="correlationId">Correlation Id for audit.</param>
        public void Delete(LogAgent logAgent, Guid correlationId)
        {

            var p = new DynamicParameters();

            // LogAgentId must have a value. The stored procedure receives only the id, and the
            // user and correlation id go into the audit record.
            p.Add("@logAgentId", logAgent.LogAgentId);

            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // Execute Procedure
            Execute(p, "cnfg_LogAgents_Delete");

        }

        /// <summary>
        /// Restore Log Agent.
        /// </summary>
        /// <param name="logAgent">Current Log Agent.</param>
        /// <param name="correlationId">Correlation Id for audit.</param>
        public void Restore(LogAgent logAgent, Guid correlationId)
        {

            var p = new DynamicParameters();

            // Restore reverses Delete using the same parameters. Deleted agents are visible only
            // when includeDeleted is set in the select methods.
            p.Add("@logAgentId", logAgent.LogAgentId);

            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // Execute Procedure
            Execute(p, "cnfg_LogAgents_Restore");

        }

        /// <summary>
        /// Inserts a new Log Agent.
        /// </summary>
        /// <param name="logAgent">Log Agent to insert.</param>
        /// <param name="correlationId">Correlation Id for audit.</param>
        /// <returns>New Log Agent item.</returns>
        public LogAgent Insert(LogAgent logAgent, Guid correlationId)
        {

            var ru = new LogStatusCodes(connectionString, currentUser);

            var p = GetDefaultInsertUpdateParameters(logAgent, correlationId, false);

            p.Add("@logAgentValueId", logAgent.LogAgentValueId);

            LogAgent newLogAgent;

            // Agent row, status codes and broker settings commit together. If any step throws,
            // Complete is skipped and the whole insert rolls back.
            using (var scope = new TransactionScope())
            {

                // Execute Procedure
                newLogAgent = Query(p, "cnfg_LogAgents_Insert").Single();
                // The id generated by the insert procedure is copied onto the caller's object. The
                // status code and settings steps below need it, and so does the final reload.
                logAgent.LogAgentId = newLogAgent.LogAgentId;

                // Insert Log Status codes.
                ru.WithoutTransaction_InsertOrUpdate(logAgent.LogAgentId.Value, logAgent.LogStatusCodes, null, correlationId);

                UpdateBiztalkSettings(logAgent.LogAgentId.Value, logAgent.BizTalkLogAgent, correlationId);

                scope.Complete();

            }

            // The reload happens after the scope is disposed, so it reads committed data through a
            // new connection. It also returns the status codes as stored rather than as passed in.
            return SelectById(logAgent.LogAgentId.Value);

        }

        /// <summary>
        /// Updates a new Log Agent.
        /// </summary>
        /// <param name="logAgent">Log Agent to update.</param>
        /// <param name="correlationId">Correlation Id for audit.</param>
        /// <returns>Updated Log Agent item.</returns>
        public LogAgent Update(LogAgent logAgent, Guid correlationId)
        {
            var ru = new LogStatusCodes(connectionString, currentUser);

            var p = GetDefaultInsertUpdateParameters(logAgent, correlationId, true);

            p.Add("@logAgentValueId", logAgent.LogAgentValueId);
            p.Add("@logAgentId", logAgent.LogAgentId);

            // Execute Procedure
            using (var scope = new TransactionScope())
            {

                // The old codes are read before anything changes. Both the delete and the
                // insert-or-update steps diff against this snapshot.
                var oldStatusCodes = ru.SelectByLogAgent(logAgent.LogAgentId.Value);

                // The result row is not used. Single only enforces that the procedure returns
                // exactly one row, and throws otherwise, which rolls back the scope.
                Query(p, "cnfg_LogAgents_Update").Single();

                // Deletion runs before insert-or-update. Codes missing from the new list are
                // removed first, then the remaining codes are added or changed against the same
                // old snapshot.
                ru.WithoutTransaction_Delete(logAgent.LogAgentId.Value, logAgent.LogStatusCodes, oldStatusCodes, correlationId);
                ru.WithoutTransaction_InsertOrUpdate(logAgent.LogAgentId.Value, logAgent.LogStatusCodes, oldStatusCodes, correlationId);

                UpdateBiztalkSettings(logAgent.LogAgentId.Value, logAgent.BizTalkLogAgent, correlationId);

                scope.Complete();

            }

            return SelectById(logAgent.LogAgentId.Value);

        }

        /// <summary>
        /// A null settings object means the agent has no broker configuration, and any stored
        /// configuration is deleted. Otherwise every field is written as an upsert. Both Insert and
        /// Update call this on every save, so settings always end up matching the object passed in.
        /// </summary>
        private void UpdateBiztalkSettings(int logAgentId, Model.Config.BizTalkLogAgent bizTalkLogAgent, Guid correlationId)
        {

            var p = new DynamicParameters();
            p.Add("@logAgentId", logAgentId);

            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // Delete Configuration?
            if (bizTalkLogAgent == null)
            {
                Execute(p, "cnfg_LogAgents_DeleteBizTalkConfiguration");
                return;
            }

            // Update BizTalk Configuration
            p.Add("@mgmtDatabaseName", bizTalkLogAgent.MgmtDatabaseName);
            p.Add("@mgmtServerName", bizTalkLogAgent.MgmtServerName);

            p.Add("@dTADatabaseName", bizTalkLogAgent.DTADatabaseName);
            p.Add("@dTAServerName", bizTalkLogAgent.DTAServerName);

            p.Add("@syncEndPointsPollingInterval", bizTalkLogAgent.SyncEndPointsPollingInterval);
            p.Add("@syncEndPointsTracking", bizTalkLogAgent.SyncEndPointsTracking);

            p.Add("@copyTrackedEventsAndDataPollingInterval", bizTalkLogAgent.CopyTrackedEventsAndDataPollingInterval);

            p.Add("@maxNumberOfEvents", bizTalkLogAgent.MaxNumberOfEvents);
            p.Add("@maxNumberOfDataRows", bizTalkLogAgent.MaxNumberOfDataRows);
            p.Add("@isActive", bizTalkLogAgent.IsActive);

            Execute(p, "cnfg_LogAgents_InsertOrUpdateBizTalkConfiguration");

        }

        /// <summary>
        /// Removes view memberships present in oldLogAgents but absent from logAgents, matched by
        /// agent id. A null new list counts as empty, so every old membership is removed.
        /// oldLogAgents itself must not be null. This runs inside the caller's transaction.
        /// </summary>
        internal void WithoutTransaction_DeleteLogAgentsInLogView(int logViewId, List<LogAgent> logAgents, List<LogAgent> oldLogAgents, Guid correlationId)
        {

            if (logAgents == null)
            {
                logAgents = new List<LogAgent>();
            }

            // ToList copies the difference before any procedure runs.
            foreach (var logAgent in oldLogAgents.Except(logAgents, new LogAgent_Id_Comparer()).ToList())
            {

                var p = new DynamicParameters();

                p.Add("@logAgentId", logAgent.LogAgentId.Value);
                p.Add("@logViewId", logViewId);

                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_LogAgentsInLogViews_Delete");
            }

        }

        /// <summary>
        /// Adds agents not yet in the view and updates those whose artifact renaming changed.
        /// Agents with unchanged renaming cause no call. A null or empty new list does nothing
        /// here; removals are done by the delete method.
        /// </summary>
        internal void WithoutTransaction_InsertOrUpdateLogAgentsInLogView(int logViewId, List<LogAgent> logAgents, List<LogAgent> oldLogAgents, Guid correlationId)
        {

            if (logAgents == null || logAgents.Count == 0)
                return;

            if (oldLogAgents == null)
            {
                oldLogAgents = new List<LogAgent>();
            }

            var comparer = new LogAgent_Id_Comparer();

            foreach (var logAgent in logAgents)
            {

                var p = new DynamicParameters();

                p.Add("@logAgentId", logAgent.LogAgentId);
                p.Add("@logViewId", logViewId);

                p.Add("@artifactRenaming", logAgent.ArtifactRenaming);

                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                // Matching is by agent id, using the same comparer as the delete step.
                var oldItem = oldLogAgents.FirstOrDefault(la => comparer.Equals(logAgent, la));

                if (oldItem == null)
                {
                    Execute(p, "cnfg_LogAgentsInLogViews_Insert");
                }
                else
                {
                    // The third argument false is passed as given to the comparison of old and new
                    // renaming. An update runs only when that comparison reports a difference.
                    if (!Strings.Compare(oldItem.ArtifactRenaming, logAgent.ArtifactRenaming, false))
                    {
                        Execute(p, "cnfg_LogAgentsInLogViews_Update");
                    }

                }


            }
        }

        /// <summary>
        /// Rebuilds agents from a flattened result set where each row holds agent, optional
        /// message-broker settings and one optional status code, split at BizTalkLogAgentId and
        /// LogStatusCodeId. Rows for one agent must arrive consecutively, because a new agent
        /// object starts whenever the id differs from the previous row. If the same agent id
        /// reappeared after another agent, it would be added to the list twice. The list built here
        /// is returned, not Dapper's per-row results, which hold one entry per row.
        /// </summary>
        private List<LogAgent> Query(DynamicParameters p, string procedureName)
        {

            LogAgent current = null;

            var logAgents = new List<LogAgent>();

            using (var db = CreateConnection())
            {

                // The returned columns are separated with a Split On.
                db.Query<LogAgent, BizTalkLogAgent, LogStatusCode, LogAgent>(procedureName,
                    (las, bla, lsc) =>
                    {
                        // Only the first row of an agent creates it. Later rows with the same id
                        // only add status codes, so broker settings on those rows are ignored.
                        if (current == null || current.LogAgentId != las.LogAgentId)
                        {

                            las.LogStatusCodes = new List<LogStatusCode>();
                            las.BizTalkLogAgent = bla;

                            logAgents.Add(las);
                            current = las;

                        }

                        // An agent with no status codes still yields one row with the status code
                        // columns null. It ends up with an empty list, never a null one.
                        if (lsc != null)
                        {
                            current.LogStatusCodes.Add(lsc);
                        }

                        return current;


                    }, p, commandType: CommandType.StoredProcedure, splitOn: "BizTalkLogAgentId,LogStatusCodeId");

            }

            return logAgents;

        }

    }

}

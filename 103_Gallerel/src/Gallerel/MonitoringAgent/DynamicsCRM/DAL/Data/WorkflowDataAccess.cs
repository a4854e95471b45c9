/*
 * Loads and maintains the workflow records of one Dynamics instance through stored procedures
 * using Dapper. As in the instance data access, the constructor tests the database once and stores
 * the result in CanConnect. Here a failure only logs a warning, and the attempt is dropped
 * silently if the connection string cannot be parsed. Plain queries use helpers that map each row
 * to one object. The history query instead uses Dapper multi-mapping to fold joined workflow and
 * history rows into workflows with nested History lists. Every call is keyed by the instance id
 * and scopes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using Dapper;

using Gallerel.MonitoringAgent.DynamicsCRM.DAL.Base;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database.Extensions;

namespace Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data
{
    public class WorkflowDataAccess : DataAccess
    {
        /// <summary>
        /// Written only in the constructor, although the field is not readonly.
        /// </summary>
        private bool _canConnect;
        public bool CanConnect
        {
            get { return _canConnect; }
        }

        public WorkflowDataAccess(string connectionString) : base(connectionString)
        {
            try
            {
                // The empty using block obtains a connection and disposes it at once, only to find
                // out whether that throws.
                using (this.GetSqlConnection()) { }
                this._canConnect = true;
            }
            catch
            {
                this._canConnect = false;

                try
                {
                    System.Data.Common.DbConnectionStringBuilder builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString };

                    object server, database;
                    builder.TryGetValue("server", out server);
                    builder.TryGetValue("database", out database);

                    // Only the target names are logged, not the exception, and a string that fails
                    // to parse is ignored.
                    _log.Warn($"Could not connect to {database} on server {server}");
                }
                catch
                { }
            }
        }
        /// <summary>
        /// Returns one DbWorkflow for each workflow, each with its History list filled, filtered by
        /// instance and by the completion cutoff as the procedure interprets it.
        /// </summary>
        public List<DbWorkflow> SelectAllWithHistory(DbDynamicsInstance instance, DateTimeOffset completedOn)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", instance.DynamicsInstanceId);
            parameters.Add("@completedOn", completedOn);

            return this.QueryWorkflowsWithHistory("Workflows_WorkflowHistory_SelectAll", parameters).ToList();
        }

        /// <summary>
        /// The include flags go straight to the procedure, which does the evaluation. Each returned
        /// row maps to exactly one DbWorkflowEvaluated.
        /// </summary>
        internal List<DbWorkflowEvaluated> SelectAllWithEvaluatedHistory(DbDynamicsInstance dynamicsInstance, DateTimeOffset completedOn, bool includeDraft, bool includeSuspendedWaiting, bool includeWaitingForResources)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            parameters.Add("@completedOn", completedOn);
            parameters.Add("@includeDraft", includeDraft);
            parameters.Add("@includeSuspendedWaiting", includeSuspendedWaiting);
            parameters.Add("@includeWaitingForResources", includeWaitingForResources);

            return this.EvaluateWorkflows("Workflows_WorkflowHistory_SelectAndEvaluate", parameters).ToList();
        }

        public List<DbWorkflow> SelectAll(DbDynamicsInstance instance)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", instance.DynamicsInstanceId);

            return this.QueryWorkflows("Workflows_SelectAll", parameters).ToList();
        }

        /// <summary>
        /// IsDeleted is sent on update but not on insert. Single needs the procedure to return
        /// exactly one row.
        /// </summary>
        internal DbWorkflow Insert(DbDynamicsInstance instance, DbWorkflow item)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", instance.DynamicsInstanceId);
            parameters.Add("@workflowId", item.WorkflowId);
            parameters.Add("@name", item.Name);
            parameters.Add("@description", item.Description);
            parameters.Add("@category", item.Category);
            parameters.Add("@state", item.State);
            parameters.Add("@createdOn", item.CreatedOn);
            parameters.Add("@activeWorkflowId", item.ActiveWorkflowId);

            return this.QueryWorkflows("Workflows_Insert", parameters).Single();
        }

        internal DbWorkflow Update(DbDynamicsInstance instance, DbWorkflow item)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", instance.DynamicsInstanceId);
            parameters.Add("@workflowId", item.WorkflowId);
            parameters.Add("@name", item.Name);
            parameters.Add("@description", item.Description);
            parameters.Add("@category", item.Category);
            parameters.Add("@state", item.State);
            parameters.Add("@createdOn", item.CreatedOn);
            parameters.Add("@activeWorkflowId", item.ActiveWorkflowId);
            parameters.Add("@isDeleted", item.IsDeleted);

            return this.QueryWorkflows("Workflows_Update", parameters).Single();
        }

        /// <summary>
        /// Nothing is returned. The row to remove is identified by the instance id and the workflow
        /// id together.
        /// </summary>
        internal void Delete(DbDynamicsInstance dynamicsInstance, DbWorkflow oldDbWorkflow)
        {

            var parameters = new DynamicParameters();
            parameters.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            parameters.Add("@workflowId", oldDbWorkflow.WorkflowId);

            this.Execute("Workflows_Delete", parameters);
        }

        private IEnumerable<DbWorkflow> QueryWorkflows(string storedProcedure, DynamicParameters p)
        {
            using (SqlConnection conn = this.GetSqlConnection())
            {
                return conn.Query<DbWorkflow>(storedProcedure, p, commandType: CommandType.StoredProcedure);
            }
        }

        private IEnumerable<DbWorkflowEvaluated> EvaluateWorkflows(string storedProcedure, DynamicParameters p)
        {
            using (SqlConnection conn = this.GetSqlConnection())
            {
                return conn.Query<DbWorkflowEvaluated>(storedProcedure, p, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// The result is built inside the mapping closure; the value that Query returns is ignored.
        /// A new workflow starts whenever WorkflowId differs from the previous row's, so the
        /// procedure must return each workflow's rows next to each other, or the same workflow
        /// appears more than once. For example, rows (A,h1), (A,h2), (B, no history) give [A with
        /// h1 and h2; B with an empty History].
        /// </summary>
        private List<DbWorkflow> QueryWorkflowsWithHistory(string storedProcedure, DynamicParameters p)
        {
            DbWorkflow current = null;
            List<DbWorkflow> result = new List<DbWorkflow>();

            using (SqlConnection conn = this.GetSqlConnection())
            {
                conn.Query<DbWorkflow, DbWorkflowHistory, DbWorkflow>(
                    storedProcedure,
                    (w, wh) =>
                    {
                        // Dapper builds a new w for every row. The first object for each workflow
                        // becomes the one that is kept, and the later copies only supply their
                        // history.
                        if (current == null || current.WorkflowId != w.WorkflowId)
                        {
                            current = w;
                            current.History = new List<DbWorkflowHistory>();
                            result.Add(current);
                        }

                        // wh is null when the history part of the row is empty, as for a workflow
                        // with no history, so that workflow keeps an empty list.
                        if (wh != null) { current.History.Add(wh); }

                        return w;
                    },
                    p,
                    splitOn: ("WorkflowHistoryId"),
                    commandType: CommandType.StoredProcedure);
            }

            return result;
        }
    }
}

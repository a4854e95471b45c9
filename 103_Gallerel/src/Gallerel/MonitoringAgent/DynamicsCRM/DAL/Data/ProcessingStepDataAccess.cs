/*
 * Reads and writes processing-step rows for one Dynamics instance through stored procedures, using
 * the connection helpers from DataAccess. The constructor opens and closes one connection to set
 * CanConnect, and logs a warning instead of throwing when that fails. Each query method builds
 * Dapper parameters keyed by the instance id and passes them to one of three private readers: a
 * plain row mapper, an evaluated-row mapper, or a multi-mapping reader that groups workflow
 * history rows under their step. Insert and Update expect the procedure to return exactly one row,
 * the saved step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Gallerel.MonitoringAgent.DynamicsCRM.DAL.Base;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database.Extensions;
using log4net;
using Dapper;
using System.Data.Common;

namespace Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data
{
    public class ProcessingStepDataAccess : DataAccess
    {
        /// <summary>
        /// Set only in the constructor, so it reflects the probe at construction time and not later
        /// connection state.
        /// </summary>
        private readonly bool canConnect;
        public bool CanConnect
        {
            get { return canConnect; }
        }

        public ProcessingStepDataAccess(string connectionString)
            : base(connectionString)
        {
            // Opening a connection here is only a probe for CanConnect. The connection is
            // disposed at once, and a failure of any kind only sets the flag.
            try
            {
                using (this.GetSqlConnection()) { }
                this.canConnect = true;
            }
            catch
            {
                this.canConnect = false;

                // Log error
                try
                {
                    // DbConnectionStringBuilder parses the string into key/value pairs. A
                    // malformed string makes it throw, and the empty catch below swallows that, so
                    // nothing escapes the constructor. Only the keys server and database are
                    // looked up: if the string uses other synonyms such as Data Source,
                    // TryGetValue leaves the values null and the message shows them blank.
                    var builder = new DbConnectionStringBuilder();
                    builder.ConnectionString = connectionString;
                    object server;
                    builder.TryGetValue("server", out server);
                    object dbName;
                    builder.TryGetValue("database", out dbName);

                    _log.Warn($"Could not connect to {dbName} on server {server}");
                }
                catch
                { 
                }
            }
        }

        /// <summary>
        /// Unlike SelectAll, each returned step carries a History list, built by
        /// QueryProcessingStepsWithHistory; a step with no history rows gets an empty list, not
        /// null.
        /// </summary>
        internal List<DbProcessingStep> SelectAllWithHistory(DbDynamicsInstance instance, DateTimeOffset completedOn)
        {
            var p = new DynamicParameters();
            p.Add("@dynamicsInstanceId", instance.DynamicsInstanceId);
            p.Add("@completedOn", completedOn);

            return QueryProcessingStepsWithHistory("ProcessingSteps_WorkflowHistory_SelectAll", p).ToList();
        }

        public List<DbProcessingStep> SelectAll(DbDynamicsInstance instance)
        {
            var p = new DynamicParameters();
            p.Add("@dynamicsInstanceId", instance.DynamicsInstanceId);

            return QueryProcessingSteps("ProcessingSteps_SelectAll", p).ToList();
        }

        /// <summary>
        /// Single throws InvalidOperationException unless the procedure returns exactly one row.
        /// The returned row, not item, is what was stored.
        /// </summary>
        internal DbProcessingStep Insert(DbDynamicsInstance instance, DbProcessingStep item)
        {
            var p = new DynamicParameters();
            p.Add("@dynamicsInstanceId", instance.DynamicsInstanceId);
            p.Add("@processingStepId", item.ProcessingStepId);
            p.Add("@name", item.Name);
            p.Add("@description", item.Description);
            p.Add("@solutionName", item.SolutionName);
            p.Add("@version", item.Version);
            p.Add("@createdOn", item.CreatedOn);
            p.Add("@solutionId", item.SolutionId);
            p.Add("@enabled", item.Enabled);
            p.Add("@isAsynchronous", item.IsAsynchronous);

            return QueryProcessingSteps("ProcessingSteps_Insert", p).Single();
        }

        internal DbProcessingStep Update(DbDynamicsInstance instance, DbProcessingStep item)
        {
            var p = new DynamicParameters();
            p.Add("@dynamicsInstanceId", instance.DynamicsInstanceId);
            p.Add("@processingStepId", item.ProcessingStepId);
            p.Add("@name", item.Name);
            p.Add("@description", item.Description);
            p.Add("@solutionName", item.SolutionName);
            p.Add("@version", item.Version);
            p.Add("@createdOn", item.CreatedOn);
            p.Add("@solutionId", item.SolutionId);
            p.Add("@enabled", item.Enabled);
            p.Add("@isAsynchronous", item.IsAsynchronous);
            p.Add("@isDeleted", item.IsDeleted);

            return QueryProcessingSteps("ProcessingSteps_Update", p).Single();
        }

        /// <summary>
        /// Goes through DataAccess.Execute, so the delete waits at most 300 seconds and returns no
        /// row count.
        /// </summary>
        internal void Delete(DbDynamicsInstance dynamicsInstance, DbProcessingStep oldDbWorkflow)
        {
            var p = new DynamicParameters();
            p.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            p.Add("@processingStepId", oldDbWorkflow.ProcessingStepId);

            Execute("ProcessingSteps_Delete", p);
        }

        /// <summary>
        /// Because buffered is true, Dapper reads all rows into a list before the using disposes
        /// the connection; with buffering off, the caller would enumerate over a closed connection.
        /// </summary>
        private IEnumerable<DbProcessingStep> QueryProcessingSteps(string storedProcedure, DynamicParameters p)
        {
            using (var conn = GetSqlConnection())
            {
                return conn.Query<DbProcessingStep>(storedProcedure, p, null, true, null, CommandType.StoredProcedure);
            }
        }

        private IEnumerable<DbProcessingStepEvaluated> EvaluateProcessingSteps(string storedProcedure, DynamicParameters p)
        {
            using (var conn = GetSqlConnection())
            {
                return conn.Query<DbProcessingStepEvaluated>(storedProcedure, p, null, true, null, CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Multi-mapping: columns before WorkflowHistoryId map to DbProcessingStep, and that column
        /// and the ones after it map to DbWorkflowHistory. Steps are grouped by comparing each row
        /// with the previous one, so rows of one step must arrive consecutively; otherwise the step
        /// is added twice. Example: rows (A,h1), (A,h2), (B,null) give A with [h1,h2] and B with an
        /// empty History.
        /// </summary>
        private IEnumerable<DbProcessingStep> QueryProcessingStepsWithHistory(string storedProcedure, DynamicParameters p)
        {
            DbProcessingStep current = null;
            var result = new List<DbProcessingStep>();

            using (var conn = GetSqlConnection())
            {
                // The lambda's return value is not used, since results collect in the captured
                // list. Because buffered is true, Query reads every row, and so runs the callback,
                // before the call returns.
                conn.Query<DbProcessingStep, DbWorkflowHistory, DbProcessingStep>(storedProcedure, (ps, wh) =>
                {
                    if (current == null || current.ProcessingStepId != ps.ProcessingStepId)
                    {
                        current = ps;
                        current.History = new List<DbWorkflowHistory>();
                        result.Add(current);
                    }
                    // Dapper passes null for wh when the WorkflowHistoryId column is null, as for
                    // a step with no history, so the step is kept with no entries.
                    if (wh != null) { current.History.Add(wh); }
                    return ps;
                }, p, null, true, "WorkflowHistoryId", null, CommandType.StoredProcedure);
            }

            return result;
        }

        /// <summary>
        /// The two flags are passed to the procedure unchanged, and the rows come back as
        /// DbProcessingStepEvaluated, mapped by EvaluateProcessingSteps without grouping.
        /// </summary>
        internal List<DbProcessingStepEvaluated> SelectAllWithEvaluatedHistory(DbDynamicsInstance dynamicsInstance, DateTimeOffset completedOn, bool includeSuspendedWaiting, bool includeWaitingForResources)
        {
            var p = new DynamicParameters();
            p.Add("@dynamicsInstanceId", dynamicsInstance.DynamicsInstanceId);
            p.Add("@completedOn", completedOn);
            p.Add("@includeSuspendedWaiting", includeSuspendedWaiting);
            p.Add("@includeWaitingForResources", includeWaitingForResources);

            return EvaluateProcessingSteps("ProcessingSteps_WorkflowHistory_SelectAndEvaluate", p).ToList();
        }
    }
}

using Dapper;
using Gallerel.Agent.AzureLogicApps.DAL.Base;
using Gallerel.Agent.AzureLogicApps.DAL.TableTypes;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gallerel.Agent.AzureLogicApps.DAL.Data
{
    /// <summary>
    /// Class ResourceLogsDataAccess.
    /// </summary>
    /// <seealso cref="DAL.Base.DataAccess" />
    public class ResourceLogsDataAccess : DAL.Base.DataAccess
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceLogsDataAccess" /> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public ResourceLogsDataAccess(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Cleanups the specified days to keep resource logs.
        /// </summary>
        /// <param name="daysToKeepResourceLogs">The days to keep resource logs.</param>
        internal void Cleanup(int daysToKeepResourceLogs)
        {
            // The stored procedure decides what counts as older than daysToKeep days.
            // ExecuteWithNoTimeout is used because deleting a large backlog can run longer than a
            // normal command timeout.
            var p = new DynamicParameters();
            p.Add("@daysToKeep", daysToKeepResourceLogs);

            this.ExecuteWithNoTimeout("ResourceLogs_Cleanup", p);
        }

        /// <summary>
        /// Inserts the batch.
        /// </summary>
        /// <param name="dbResourceLogsToInsert">The database resource logs to insert.</param>
        internal void InsertBatch(List<DbResourceLog> dbResourceLogsToInsert)
        {
            DynamicParameters p = new DynamicParameters();
            // The whole batch goes to the database as one table-valued parameter, so it is written
            // in a single procedure call.
            p.AddResourceLogTable(dbResourceLogsToInsert, "@resourceLogs");

            this.Execute("ResourceLogs_InsertBatch", p);
        }

        internal string GetTriggerName(string runId)
        {
            var p = new DynamicParameters();
            // With no DbType given, Dapper infers the parameter type from the string value.
            p.Add("@runId", runId, null);

            using (var connection = GetSqlConnection())
            {
                // FirstOrDefault returns null when no log exists for the run id. Only the first
                // value is used if several rows match.
                return connection.Query<string>("ResourceLogs_SelectTriggerNameByRunId", p, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }
    }
}

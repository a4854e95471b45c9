// Classic (net48) side of 068's LogDatabasesManager: the active log database and its availability, through the same procedures as 016's LogDatabases.
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    public class LogDatabasesManager
    {
        private readonly string _connectionString;
        private readonly string _domainUser;

        public LogDatabasesManager(string connectionString, string domainUser)
        {
            _connectionString = connectionString;
            _domainUser = domainUser;
        }

        /// <summary>
        /// The procedure's rows are materialized into a list before the connection is disposed. An
        /// empty table gives an empty list, not null.
        /// </summary>
        public List<LogDatabase> GetAll()
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                return connection.Query<LogDatabase>("cnfg_LogDatabases_SelectAll", commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Updates the log database's row (read-only flag, dates, server); answers the stored row.
        /// </summary>
        public LogDatabase Save(LogDatabase logDatabase, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@logDatabaseId", logDatabase.LogDatabaseId);
            // A null IsCloudServer is sent as false, so the procedure never receives a null for
            // this flag.
            p.Add("@isCloudServer", logDatabase.IsCloudServer ?? false);
            p.Add("@host", logDatabase.Host);
            // The server name comes from GetFullServerName and not from one property, while Host
            // is also sent on its own.
            p.Add("@serverName", logDatabase.GetFullServerName());
            p.Add("@isRemoteServer", logDatabase.IsRemoteServer);
            p.Add("@isReadOnly", logDatabase.IsReadOnly);
            p.Add("@databaseName", logDatabase.Database);
            p.Add("@domainUser", _domainUser);
            p.Add("@correlationId", correlationId);
            using (var connection = new SqlConnection(_connectionString))
            {
                // FirstOrDefault answers null when the procedure returns no row, so callers have
                // to handle a null result rather than an exception.
                return connection.Query<LogDatabase>("cnfg_LogDatabases_Update", p, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// Null when no log database is active.
        /// </summary>
        public LogDatabase SelectActiveLogDatabase()
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                // Only the first row is used if the procedure returns more than one.
                return connection.Query<LogDatabase>("cnfg_LogDatabases_SelectActive", commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// Any failure, a connection failure included, answers false.
        /// </summary>
        public bool IsAvailable(LogDatabase logDatabase)
        {
            // The check runs on the configuration connection and passes the target's Server and
            // Database as parameters. It does not connect to the log database directly. Dapper's
            // Query buffers by default, so the call runs at once, and its returned strings are
            // discarded: only the absence of an exception counts. A null logDatabase throws inside
            // the try as well, and so gives false.
            try
            {
                using (var connection = new SqlConnection(_connectionString))
                {
                    connection.Query<string>("cnfg_LogDatabases_CheckAvailability", new { serverName = logDatabase.Server, databaseName = logDatabase.Database }, commandType: CommandType.StoredProcedure);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

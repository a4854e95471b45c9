// Classic (net48) side of 068's LogDatabasesManager: the active log database and its availability, through the same procedures as 016's LogDatabases.
using System.Data;
using System.Data.SqlClient;
using Dapper;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    public class LogDatabasesManager
    {
        private readonly string _connectionString;

        public LogDatabasesManager(string connectionString, string domainUser)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Null when no log database is active.
        /// </summary>
        public LogDatabase SelectActiveLogDatabase()
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                return connection.Query<LogDatabase>("cnfg_LogDatabases_SelectActive", commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// Any failure, a connection failure included, answers false.
        /// </summary>
        public bool IsAvailable(LogDatabase logDatabase)
        {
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

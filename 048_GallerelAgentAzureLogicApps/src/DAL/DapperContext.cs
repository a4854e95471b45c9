using System.Data.SqlClient;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Interfaces;
using System.Data;

namespace Gallerel.Agent.AzureLogicApps.DAL
{
    public partial class DapperContext
    {
        private readonly string _connectionString;

        /// <summary>
        /// Reads the connection string once per scope from the settings snapshot, so settings
        /// changes apply to new scopes.
        /// </summary>
        public DapperContext(IAgentDatabaseSettings settingsModelSnapshot) {
            _connectionString = settingsModelSnapshot.MonitorAgentConnectionString;
        }

        /// <summary>
        /// Returns a new unopened connection each call; the caller opens and disposes it.
        /// </summary>
        public IDbConnection CreateConnection() => new SqlConnection(_connectionString);
    }
}

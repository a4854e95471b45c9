using System.Data.SqlClient;
using Microsoft.Extensions.Options;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using System.Data;

namespace Gallerel.Agent.AzureLogicApps.DAL
{
    public class DapperContext
    {
        private readonly string _connectionString;

        /// <summary>
        /// Reads the connection string once per scope from the options snapshot, so settings
        /// changes apply to new scopes.
        /// </summary>
        public DapperContext(IOptionsSnapshot<SettingsModel> settingsModelSnapshot) {
            _connectionString = settingsModelSnapshot.Value.MonitorAgentConnectionString;
        }

        /// <summary>
        /// Returns a new unopened connection each call; the caller opens and disposes it.
        /// </summary>
        public IDbConnection CreateConnection() => new SqlConnection(_connectionString);
    }
}

using System.Data.SqlClient;
#if !NET48
using Microsoft.Extensions.Options;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
#endif
using System.Data;

namespace Gallerel.Agent.AzureLogicApps.DAL
{
    public partial class DapperContext
    {
        private readonly string _connectionString;

#if !NET48
        /// <summary>
        /// Reads the connection string once per scope from the options snapshot, so settings
        /// changes apply to new scopes.
        /// </summary>
        public DapperContext(IOptionsSnapshot<SettingsModel> settingsModelSnapshot) {
            _connectionString = settingsModelSnapshot.Value.MonitorAgentConnectionString;
        }
#endif

        /// <summary>
        /// Returns a new unopened connection each call; the caller opens and disposes it.
        /// </summary>
        public IDbConnection CreateConnection() => new SqlConnection(_connectionString);
    }
}

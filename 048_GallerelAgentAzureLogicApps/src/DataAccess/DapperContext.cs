using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;

using Gallerel.Agent.AzureLogicApps.Models.Settings;

using System.Data;

namespace Gallerel.Agent.AzureLogicApps.DataAccess;

/// <summary>
/// Dapper Database Context.
/// </summary>
public class DapperContext
{
    private readonly string? _connectionString;

    /// <summary>
    /// Initializes a new instance of the <see cref="DapperContext"/> class.
    /// </summary>
    /// <param name="settingsModelSnapshot">The application settings snapshot (reloadable).</param>
    public DapperContext(
        IOptionsSnapshot<SettingsModel> settingsModelSnapshot)
    {
        // The snapshot is read once here, so a reloaded connection string applies only to contexts
        // created in a later scope.
        this._connectionString = settingsModelSnapshot.Value.MonitorAgentConnectionString;
    }

    /// <summary>
    /// Creates the connection.
    /// </summary>
    /// <returns>IDbConnection.</returns>
    public IDbConnection CreateConnection() => new SqlConnection(this._connectionString);
}

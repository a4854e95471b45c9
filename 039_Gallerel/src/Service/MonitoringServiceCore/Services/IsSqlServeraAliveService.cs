/*
 * Probes the configuration database by opening a connection and counting SystemParameters rows,
 * returning true only when that count is above zero and false on any exception.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.AspNetCore.SettingModels;


namespace Gallerel.Service.MonitoringServiceCore.Services;

public class IsSqlServeraAliveService
{
    private readonly ILogger<IsSqlServeraAliveService> _logger;

    public ConnectionStringsSettingsModel _settings;

    public IsSqlServeraAliveService(ILogger<IsSqlServeraAliveService> logger, IOptionsSnapshot<ConnectionStringsSettingsModel> options)
    {
        // The snapshot value is read once, in the constructor.
        _settings = options.Value;

        _logger = logger;
    }

    public bool IsSqlServerAlive()
    {
        string connectionString = _settings.GallerelConfigDatabaseConnectionString;

        try
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                string query = "SELECT COUNT(*) FROM [dbo].[SystemParameters]";

                using (SqlCommand command = new SqlCommand(query, connection))
                {                    
                    int count = Convert.ToInt32(command.ExecuteScalar());

                    // A reachable server with an empty SystemParameters table still counts as not
                    // alive.
                    var isAlive = count > 0;
                    
                    _logger.LogInformation("IsSqlServerAlive: {isSqlServerAlive}", isAlive);

                    return isAlive;
                }
            }
        }
        catch (Exception ex)
        {
            // Failures to connect or query, such as a missing table, are logged and returned as
            // false rather than thrown.
            _logger.LogWarning(ex, "SQL Server is not ready");

            return false;
        }
    }
}

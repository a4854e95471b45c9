/*
 * Probes the configuration database by opening a connection from the current connection-string
 * settings and counting the rows in the SystemParameters table. It returns true only when that
 * table exists and holds at least one row. Any failure along the way is logged as a warning and
 * reported as false.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.AspNetCore.SettingModels;

namespace Gallerel.Service.LoggingServiceCore.Services
{
    // File: `IsSqlServeraAliveService.cs`
    public class IsSqlServeraAliveService
    {
        private readonly ILogger<IsSqlServeraAliveService> _logger;
        private readonly IServiceScopeFactory _serviceScopeFactory;

        public IsSqlServeraAliveService(
            ILogger<IsSqlServeraAliveService> logger,
            IServiceScopeFactory serviceScopeFactory 

            )
        {
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
        }

        public bool IsSqlServerAlive()
        {
            try
            {
                // A fresh scope is needed because IOptionsSnapshot is a scoped service, so each
                // call rereads the connection string from the current configuration.
                using (IServiceScope scope = _serviceScopeFactory.CreateScope())
                {
                    var dbConfiguration = scope.ServiceProvider.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value;
                    var connectionString = dbConfiguration.GallerelConfigDatabaseConnectionString;

                    using (SqlConnection lSqlConnection = new SqlConnection(connectionString))
                    {
                        lSqlConnection.Open();

                        // Trigger database connection. Validate SystemParameters table exists.

                        string sqlselectStatement = $"SELECT COUNT(*) FROM [dbo].[SystemParameters]";

                        using (SqlCommand lSqlCommand = new SqlCommand(sqlselectStatement, lSqlConnection))
                        {
                            int count = System.Convert.ToInt32(lSqlCommand.ExecuteScalar());
                            // An existing but empty table counts as not alive, so a database that
                            // answers but has no SystemParameters rows gives false.
                            var result = count > 0;

                            _logger.LogInformation("IsSqlServerAlive: {isSqlServerAlive}", result);
                            return result;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A failed connection, a missing table or an unusable connection string all end
                // here instead of reaching the caller.
                _logger.LogWarning(ex, "SQL Server is not ready");
            }

            return false;
        }

    }
}

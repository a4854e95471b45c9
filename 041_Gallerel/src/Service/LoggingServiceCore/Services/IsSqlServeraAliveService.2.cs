/*
 * Probes the configuration database synchronously. A fresh scope supplies the current connection
 * string, a query counts the SystemParameters rows, and the result is logged and returned as a
 * readiness flag.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Service.LoggingServiceCore.SettingModels;

using System;

namespace Gallerel.Service.LoggingServiceCore.Services
{
    public class IsSqlServeraAliveService
    {
        #region Private Fields

        private readonly ILogger<IsSqlServeraAliveService> _logger;
        private readonly IServiceScopeFactory _serviceScopeFactory;

        #endregion Private Fields

        #region Public Constructors

        public IsSqlServeraAliveService(ILogger<IsSqlServeraAliveService> logger,
            IServiceScopeFactory serviceScopeFactory)
        {
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Checks if SQL Server database is ready to accept connections and is not busy with automatic upgrade or whatever.
        /// </summary>
        /// <returns>True if SQL Server is ready for action.</returns>
        public bool IsSqlServerAlive()
        {
            try
            {
                using var scope = _serviceScopeFactory.CreateScope();
                // IOptionsSnapshot is scoped, hence the new scope; it yields the connection string
                // as configured when the scope is created.
                string connectionString = scope.ServiceProvider.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value.GallerelConfigDatabaseConnectionString;

                using var connection = new SqlConnection(connectionString);

                connection.Open();

                var sql = "SELECT COUNT(*) FROM [dbo].[SystemParameters]";

                using var command = new SqlCommand(sql, connection);

                var result = Convert.ToInt32(command.ExecuteScalar());

                // A reachable server with an empty SystemParameters table still counts as not
                // alive: for example, 0 rows gives false and 3 rows gives true.
                var isSqlServerAlive = result > 0;

                _logger.LogInformation("IsSqlServerAlive: {isSqlServerAlive}", isSqlServerAlive);

                return isSqlServerAlive;
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreachable server, a missing table or an invalid
                // connection string, is logged as a warning and reported as false instead of being
                // thrown.
                _logger.LogWarning(ex, "SQL Server is not ready");
                return false;
            }
        }

        #endregion Public Methods
    }
}

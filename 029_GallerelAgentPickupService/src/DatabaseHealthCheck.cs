/*
 * Reports whether the configuration database can be reached. On each call it reads the current
 * settings and gathers the sources of all nine kinds into one sequence. It then picks the first
 * source flagged to use the configuration database. When no source is flagged, it reports healthy
 * without contacting any database. Otherwise it opens a SQL Server connection with that source's
 * connection string and runs a trivial query.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;
using System;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.PickupService.Core.Models;

public class DatabaseHealthCheck : IHealthCheck
{
    private readonly IOptionsMonitor<SettingsModel> _settings;
    public DatabaseHealthCheck(IOptionsMonitor<SettingsModel> settings)
    {
        _settings = settings;
    }
    public async Task<HealthCheckResult> CheckHealthAsync(
        HealthCheckContext context,
        CancellationToken cancellationToken = default)
    {
        // Determine whether any DB-backed source is enabled
        var dbSources = _settings.CurrentValue.BlobContainers
            .Cast<dynamic>()
            .Concat(_settings.CurrentValue.AnypointMQs.Cast<dynamic>())
            .Concat(_settings.CurrentValue.Folders.Cast<dynamic>())
            .Concat(_settings.CurrentValue.AMQPs.Cast<dynamic>())
            .Concat(_settings.CurrentValue.EventHubs.Cast<dynamic>())
            .Concat(_settings.CurrentValue.ServiceBusQueues.Cast<dynamic>())
            .Concat(_settings.CurrentValue.SqlServers.Cast<dynamic>())
            .Concat(_settings.CurrentValue.PostgreSQLs.Cast<dynamic>())
            .Concat(_settings.CurrentValue.ActiveMQs.Cast<dynamic>())
            .Where(x => x.UseConfigurationDatabase == true);

        // Only the first flagged source is probed, so other flagged sources with different
        // connection strings are not tested here.
        var firstDb = dbSources.FirstOrDefault();
        if (firstDb == null)
        {
            return HealthCheckResult.Healthy("No database‐backed source enabled.");
        }

        // The property is bound at runtime on whichever source type came first, because the
        // sequence holds dynamic items.
        string connString = firstDb.ConfigurationDatabaseConnectionString;
        try
        {
            // The connection and the command are disposed asynchronously when the method exits,
            // whether the query succeeds or throws.
            await using var conn = new SqlConnection(connString);
            await conn.OpenAsync(cancellationToken);
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT 1";
            await cmd.ExecuteScalarAsync(cancellationToken);
            return HealthCheckResult.Healthy("Database connection ok.");
        }
        catch (Exception ex)
        {
            // Any exception is turned into an unhealthy result with the exception attached,
            // including a failed login, a timeout or a cancellation, so nothing propagates to the
            // health check host.
            return HealthCheckResult.Unhealthy("Database connection failed.", ex);
        }
    }
}

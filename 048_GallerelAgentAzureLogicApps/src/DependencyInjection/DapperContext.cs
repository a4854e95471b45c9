/*
 * Builds SQL Server connections from the monitor agent connection string that is read from
 * settings.
 */
using System.Data;

using Microsoft.Extensions.Options;

using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Services;

using Swashbuckle.AspNetCore.SwaggerUI;

namespace Gallerel.Agent.AzureLogicApps.DependencyInjection;

public class DapperContext
{
  private readonly string _connectionString;

  public DapperContext(IOptionsSnapshot<SettingsModel> settingsModelSnapshot)
  {
    // The string is captured once here, so later settings changes reach only new instances.
    _connectionString = settingsModelSnapshot.Value.MonitorAgentConnectionString;
  }

  public IDbConnection CreateConnection()
  {
    // Each call returns a new connection that is not yet open, which the caller opens and
    // disposes.
    return new System.Data.SqlClient.SqlConnection(_connectionString);
  }
}

/*
 * Extends the shared service settings with an optional culture name and separate lists of settings
 * for Azure SQL Database, PostgreSQL and SQL Server instances. The constructor creates each list
 * empty, so a new object can be iterated or added to without null checks, though the setters can
 * still replace a list.
 */
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.Database.Models.Settings.AzureSqlDatabase;
using Gallerel.MonitoringAgent.Database.Models.Settings.PostgreSql;
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models
{
    public class ExtendedServiceSettings : ServiceSettings
    {
        public ExtendedServiceSettings()
        {
            AzureSqlDatabases = new List<AzureSqlDatabaseSettings>();
            PostgreSqls = new List<PostgreSqlSettings>();
            SqlServers = new List<SqlServerSettings>();
        }

        public string? CultureInfo { get; set; }

        public List<AzureSqlDatabaseSettings> AzureSqlDatabases { get; set; }

        public List<PostgreSqlSettings> PostgreSqls { get; set; }
        public List<SqlServerSettings> SqlServers { get; set; }

    }



}

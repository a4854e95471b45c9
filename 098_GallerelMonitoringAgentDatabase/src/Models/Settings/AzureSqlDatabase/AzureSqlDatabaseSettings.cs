using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.AzureSqlDatabase
{
    /// <summary>
    /// One monitored Azure SQL Database: availability, size check and SQL statements.
    /// </summary>
    public class AzureSqlDatabaseSettings : ConnectionBase
    {
        public AzureSqlSizeCheck SizeCheck { get; set; } = new AzureSqlSizeCheck();

        /// <summary>
        /// A new entry for the configuration editor: enabled, no statements, size warning at 75% and error at 90%.
        /// </summary>
        internal static AzureSqlDatabaseSettings DefaultSettings()
        {
            return new AzureSqlDatabaseSettings
            {
                Enabled = true,
                Name = string.Empty,
                Description = string.Empty,
                ConnectionString = (ProtectedString)"Server=tcp:[server].database.windows.net,1433;Initial Catalog=[database];Encrypt=True;TrustServerCertificate=False;Connection Timeout=30;",
                SizeCheck = new AzureSqlSizeCheck { Enabled = true, WarningSize = 75, ErrorSize = 90, SizeEvaluationType = SizeEvaluationType.Percent }
            };
        }
    }
}

/*
 * Builds monitoring resources for one Azure SQL database. SQLStatements hands each enabled
 * statement to SqlSourceHelper.ExecuteStatement. SizeChecks and GetDatabaseSize both rely on the
 * private Evaluate. Evaluate opens its own connection, reads the reserved pages and the maximum
 * size, and returns the value to compare along with an AzureDatabaseSize that describes it.
 * SizeChecks grades that value into one resource and turns any failure into Unknown.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.SQL.Models;
using Gallerel.MonitoringAgent.SQL.Models.Settings;

namespace Gallerel.MonitoringAgent.SQL.Helpers
{
    /// <summary>
    /// Statements and the size check of one Azure SQL database.
    /// </summary>
    public class AzureSqlDatabaseHelper
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("Azure SQL Database Helper");

        private readonly IServiceSettings _settings;

        public AzureSqlDatabaseHelper(ref IServiceSettings settings)
        {
            _settings = settings;
        }

        public List<Resource> SQLStatements(AzureSqlDatabase azureSqlDatabase)
        {
            // Disabled statements produce no resource. The enabled ones keep their order and give
            // one resource each.
            return azureSqlDatabase.SqlStatements.Where(s => s.Enabled)
                .Select(s => SqlSourceHelper.ExecuteStatement(azureSqlDatabase.ConnectionString, s, SqlCategoryId.AZURESQL_STATEMENTS))
                .ToList();
        }

        /// <summary>
        /// The used space of the database, in percent of its maximum size or in MB as the size
        /// check says, against the warning and error sizes (0 turns one off).
        /// </summary>
        public List<Resource> SizeChecks(AzureSqlDatabase azureSqlDatabase)
        {
            var sizeCheck = azureSqlDatabase.SizeCheck;
            // The resource is built before the try so that a failure still returns it. Its name
            // comes from the connection string's Initial Catalog. The status stays OK unless a
            // threshold is exceeded.
            var resource = new Resource
            {
                Name = new SqlConnectionStringBuilder(azureSqlDatabase.ConnectionString).InitialCatalog,
                Description = sizeCheck.Description,
                CategoryId = (int)SqlCategoryId.AZURESQL_SIZECHECKS,
                ApplicationId = azureSqlDatabase.ApplicationId,
                StatusCode = ResourceStatusCode.OK
            };

            try
            {
                var value = Evaluate(azureSqlDatabase, out var size);
                resource.LogText = size.EvaluationText;

                // Error is tested first, so a value above both thresholds gives Error. The
                // comparison is strict, so a value equal to a threshold passes. With warning 80
                // and error 90, a value of 85 gives Warning and 95 gives Error.
                if (sizeCheck.ErrorSize > 0 && value > sizeCheck.ErrorSize)
                    resource.StatusCode = ResourceStatusCode.Error;
                else if (sizeCheck.WarningSize > 0 && value > sizeCheck.WarningSize)
                    resource.StatusCode = ResourceStatusCode.Warning;
            }
            catch (Exception ex)
            {
                // Connection, query and conversion failures all end here with the exception
                // message as log text.
                resource.StatusCode = ResourceStatusCode.Unknown;
                resource.LogText = ex.Message;
                _log.Error($"Failed to evaluate the size of Azure SQL database '{azureSqlDatabase.Name}'", ex);
            }

            return new List<Resource> { resource };
        }

        public AzureDatabaseSize GetDatabaseSize(string databaseName, AzureSqlDatabase azureSqlDatabase)
        {
            // The compared value is discarded. Unlike SizeChecks, exceptions reach the caller.
            Evaluate(azureSqlDatabase, out var size);
            return size;
        }

        /// <summary>
        /// The value the thresholds are compared with: percent of the maximum size or MB used.
        /// </summary>
        private static double Evaluate(AzureSqlDatabase azureSqlDatabase, out AzureDatabaseSize size)
        {
            // A reserved page is 8 KB, so pages × 8 / 1024 gives MB, and 131072 pages give 1024
            // MB. ISNULL yields 0 when there are no partition rows.
            const string statement = @"SELECT CAST(ISNULL(SUM([reserved_page_count]), 0) * 8.0 / 1024 AS float) AS [used_mb],
  CAST(CAST(DATABASEPROPERTYEX(DB_NAME(), 'MaxSizeInBytes') AS bigint) / 1048576.0 AS float) AS [max_mb], DB_NAME() AS [name]
FROM [sys].[dm_db_partition_stats]";

            using (var conn = new SqlConnection(azureSqlDatabase.ConnectionString))
            using (var cmd = new SqlCommand(statement, conn))
            {
                conn.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    // The aggregate query always returns exactly one row.
                    reader.Read();
                    var usedMB = Convert.ToDouble(reader["used_mb"]);
                    // When max_mb is NULL the maximum becomes 0 and the percent becomes 0, which
                    // avoids a division by zero. For example, 1024 MB used of 2048 MB gives 50.
                    var maxMB = reader["max_mb"] is DBNull ? 0 : Convert.ToDouble(reader["max_mb"]);
                    var percent = maxMB > 0 ? usedMB * 100 / maxMB : 0;
                    var byPercent = azureSqlDatabase.SizeCheck.SizeEvaluationType == SizeEvaluationType.Percent;

                    size = new AzureDatabaseSize
                    {
                        DatabaseName = Convert.ToString(reader["name"]),
                        MaxSize = $"{maxMB:0} MB",
                        EvaluationSize = byPercent ? $"{percent:0.##} %" : $"{usedMB:0.##} MB",
                        EvaluationText = $"Used {usedMB:0.##} MB of {maxMB:0} MB ({percent:0.##} %)"
                    };

                    // The unit follows SizeEvaluationType, so WarningSize and ErrorSize must be
                    // given in that same unit, percent or MB.
                    return byPercent ? percent : usedMB;
                }
            }
        }
    }
}

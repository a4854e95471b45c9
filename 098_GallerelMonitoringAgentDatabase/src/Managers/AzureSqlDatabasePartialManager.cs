/*
 * Builds one monitoring result per Azure SQL Database settings entry, with the base class's
 * multithreaded loop calling ProcessAzureSqlDatabase for each. Each pass creates an application
 * with a new id from the source manager and checks the connection. Only when the connection opened
 * does it read the database size (if the size check is on) and run the configured statements.
 * Statements are evaluated either way, and the application is added to the result last.
 */
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Gallerel.MonitoringAgent.Database.DAL;
using Gallerel.MonitoringAgent.Database.Helpers;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.AzureSQL;
using Gallerel.MonitoringAgent.Database.Models.Base;
using Gallerel.MonitoringAgent.Database.Models.Settings.AzureSqlDatabase;
using Gallerel.MonitoringAgent.Database.Models.Settings.Comparers;

namespace Gallerel.MonitoringAgent.Database.Managers
{
    /// <summary>
    /// Checks each enabled Azure SQL Database when the source is asked for: its connection, its size
    /// and its SQL statements.
    /// </summary>
    public class AzureSqlDatabasePartialManager : PartialManagerBase<ExtendedServiceSettings, AzureSqlDatabaseSettings>
    {
        public AzureSqlDatabasePartialManager(ExtendedServiceSettings settings, ISourceManager sourceManager) : base(settings, sourceManager, new UniqueIdentifierComparer())
        {
        }

        public override List<ResourcesApplications> GetPartialSource()
        {
            return this.GetUsingMultiThreads(ProcessAzureSqlDatabase);
        }

        private ResourcesApplications ProcessAzureSqlDatabase(AzureSqlDatabaseSettings azureSqlDatabase)
        {
            Libraries.Contracts.DataContracts.Application application = new()
            {
                Name = azureSqlDatabase.Name,
                ApplicationId = _sourceManager.GetNextApplicationId(),
                Description = azureSqlDatabase.Description,
            };

            var helper = new AzureSqlDatabaseHelper(_settings);
            var isConnectionAvailable = helper.CheckAvailability(azureSqlDatabase, out var exception);
            var result = helper.AzureDatabase(azureSqlDatabase, isConnectionAvailable, exception, application);

            var state = new ConnectionBaseState { IsConnectionAvailable = isConnectionAvailable };
            if (isConnectionAvailable)
            {
                var dataAccess = new AzureDatabaseDataAccess(azureSqlDatabase.ConnectionString);

                if (azureSqlDatabase.SizeCheck.Enabled)
                {
                    var databaseName = new SqlConnectionStringBuilder(azureSqlDatabase.ConnectionString).InitialCatalog;
                    var size = new AzureDatabaseSizeState();
                    // A failed size read does not stop the pass: the error text is kept and
                    // AzureDatabaseSize stays null, so EvaluateSizeCheck can report the failure.
                    try
                    {
                        size.AzureDatabaseSize = dataAccess.GetDatabaseSize(databaseName);
                    }
                    catch (System.Exception e)
                    {
                        _log.Error($"Failed to read the size of Azure SQL Database '{azureSqlDatabase.Name}'", e);
                        size.ErrorText = e.Message;
                    }

                    // Add's return value is assigned back to result, which keeps the combined
                    // result.
                    result = result.Add(helper.EvaluateSizeCheck(databaseName, azureSqlDatabase, size, true, application));
                }

                // Without an open connection this is skipped, and the state keeps the empty list
                // its initializer sets.
                state.SqlStatements = StatementEvaluator.ExecuteSqlStatements(dataAccess, azureSqlDatabase);
            }

            // Runs even when the connection failed; the state then reports it unavailable with no
            // statement results, under the Azure SQL statements category.
            result = result.Add(helper.EvaluateStatements(state, azureSqlDatabase, (int)DatabaseCategoryId.AZURESQL_STATEMENTS, application));

            result.Applications.Add(application);

            return result;
        }
    }
}

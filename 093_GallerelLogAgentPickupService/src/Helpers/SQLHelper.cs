/*
 * Moves queued log events out of a SQL Server LogEvents table and hands each one to a Transferer,
 * along with two callbacks that update the table based on the outcome. Each Sync call reads the
 * oldest rows not yet marked as failed, up to SqlLimit rows. It passes each row's id and content
 * to the Transferer with a shared correlation id. The success callback deletes the row, retrying
 * once. The failure callback flags the row so later reads skip it.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Text;
using log4net;
using Models = Gallerel.LogAgent.PickupService.Models;
using Gallerel.Libraries.Common;
using Gallerel.LogAgent.PickupService.Models;

namespace Gallerel.LogAgent.PickupService.Helpers
{
    /// <summary>
    /// Helpe class that validates SQL Connection and Transfers Read Operations to Repositories.
    /// </summary>
    public class SQLHelper
    {
        /// <summary>
        /// One static logger shared by all instances; Sync also hands it to each Transferer it
        /// creates.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("SQLHelper");

        /// <summary>
        /// Used here only to check IsUserInteractive, which decides whether errors are also echoed
        /// to the console in red.
        /// </summary>
        private readonly ExtendedServiceSettings _settings;
        private readonly Models.Settings.SQLConfiguration _configuration;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SQLHelper"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="configuration">The configuration for the SQL connection.</param>
        public SQLHelper(ExtendedServiceSettings settings, Models.Settings.SQLConfiguration configuration)
        {
            _settings = settings;
            _configuration = configuration;
        }

        /// <summary>
        /// Processes one batch; count is read from transferer.Count in the finally block.
        /// </summary>
        public void Sync(out int count, Guid correlationId)
        {
            Transferer transferer = new Transferer(_log, _configuration, LogEventSetSucceeded, LogEventSetFailed);

            try
            {
                // With UseConfigurationDatabase true, IsAlive is never called; otherwise the whole
                // batch is skipped when IsAlive returns false.
                if (_configuration.UseConfigurationDatabase || transferer.IsAlive())
                {
                    // ValidationFailed=0 excludes rows already flagged by LogEventSetFailed, so
                    // they are not picked up again; with SqlLimit 50, at most the 50 oldest rows
                    // by Created are read per call.
                    string sql = "SELECT TOP (@limit) [Id], [Created], [LogEvent] FROM [LogEvents] WHERE [ValidationFailed]=0 ORDER BY [Created]";

                    using (SqlConnection sqlConnection = new SqlConnection(_configuration.ConnectionString))
                    {
                        sqlConnection.Open();

                        using (SqlCommand sqlCommand = new SqlCommand(sql, sqlConnection))
                        {
                            sqlCommand.Parameters.AddWithValue("limit", _configuration.SqlLimit);

                            // The reader stays open while rows are processed, so Delete and
                            // LogEventSetFailed each open their own connection instead of reusing
                            // this one.
                            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();

                            if (sqlDataReader.HasRows)
                            {
                                while (sqlDataReader.Read())
                                {
                                    // Stays -1 if GetInt64 throws, and that -1 then goes into the
                                    // error text and the UPDATE.
                                    long id = -1;

                                    try
                                    {
                                        // Column 0 must be a bigint and column 2 a string,
                                        // matching the SELECT order of Id, Created, LogEvent.
                                        id = sqlDataReader.GetInt64(0);

                                        // 1: Get the logevent
                                        string logEventContent = sqlDataReader.GetString(2);

                                        transferer.Execute(id, logEventContent, correlationId);
                                    }
                                    catch (Exception ex)
                                    {
                                        var errorText = String.Format("One or more errors occurred when trying to log the SQL LogEvent {0} to the Gallerel LogAPI, {1}", id, ex.Message);

                                        // Flags the row so the next Sync query skips it; an
                                        // exception from this UPDATE is not caught here.
                                        LogEventSetFailed(id, errorText);

                                        if (_settings.IsUserInteractive)
                                        {
                                            Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine(errorText, ConsoleColor.Red);
                                        }

                                        _log.Error(errorText, ex);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                count = transferer.Count;
            }
        }
        /// <summary>
        /// Success callback given to the Transferer: removes the row so it is not read again. If
        /// both delete attempts fail, it only logs, and the row keeps ValidationFailed=0, so a
        /// later Sync reads it again.
        /// </summary>
        private void LogEventSetSucceeded(object id)
        {
            try
            {
                Delete(id);
            }
            catch (Exception ex)
            {
                // Just failed to Remove data from SQL Repository!
                if (_settings.IsUserInteractive)
                {
                    Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine(ex.Message, ConsoleColor.Red);
                }

                _log.Error($"Failed to remove the event that was successfully logged to Gallerel with Id: {id}, will retry", ex);

                // Retry once...
                try
                {
                    // Waits 250 ms before the single retry.
                    System.Threading.Thread.Sleep(250);
                    Delete(id);
                }
                catch (Exception xException)
                {
                    // Just failed to Remove data from SQL Repository!
                    if (_settings.IsUserInteractive)
                    {
                        Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine(xException.Message, ConsoleColor.Red);
                    }

                    _log.Error($"Failed to remove the event that was successfully logged to Gallerel with Id: {id}", xException);
                }
            }
        }

        /// <summary>
        /// Opens a fresh connection per call and deletes at most the one row whose Id matches.
        /// </summary>
        private void Delete(object id)
        {
            string sql = "DELETE from [dbo].[LogEvents] WHERE [Id]=@id";

            using (SqlConnection sqlConnection = new SqlConnection(_configuration.ConnectionString))
            {
                sqlConnection.Open();

                using (SqlCommand sqlCommand = new SqlCommand(sql, sqlConnection))
                {
                    sqlCommand.Parameters.AddWithValue("id", id);
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Failure callback given to the Transferer, also called by Sync's catch: sets
        /// ValidationFailed=1 and stores the message text, which takes the row out of Sync's query.
        /// </summary>
        private void LogEventSetFailed(object id, string validationFailedText)
        {
            string sql = "UPDATE [LogEvents] SET [ValidationFailed]=1, [ValidationFailedText]=@text WHERE [Id]=@id";

            using (SqlConnection sqlConnection = new SqlConnection(_configuration.ConnectionString))
            {
                sqlConnection.Open();

                using (SqlCommand sqlCommand = new SqlCommand(sql, sqlConnection))
                {
                    sqlCommand.Parameters.AddWithValue("text", validationFailedText);
                    sqlCommand.Parameters.AddWithValue("id", id);
                    sqlCommand.ExecuteNonQuery(); // Updates LogEvents table. Sets ValidationFailed = 1.
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;
using log4net;
using Newtonsoft.Json;
using Npgsql;

namespace Gallerel.LogAgent.PickupService.Helpers
{
    /// <summary>
    /// Reads the log events of public."LogEvents" (one LogEvent as JSON a row) in ("Created", "Id") order, up to
    /// MaxRowsLimit a batch, and hands each to the Transferer: a logged row is deleted, a refused one is marked
    /// ValidationFailed with the reason, which keeps it out of later batches.
    /// </summary>
    public class PostgreSQLHelper
    {
        private static readonly ILog _log = LogManager.GetLogger("PostgreSQLHelper");

        private readonly ExtendedServiceSettings _settings;
        private readonly PostgreSQLConfiguration _configuration;

        public PostgreSQLHelper(ExtendedServiceSettings settings, PostgreSQLConfiguration configuration)
        {
            _settings = settings;
            _configuration = configuration;
        }

        /// <summary>
        /// count is the number of events logged in this batch, also when an exception escapes.
        /// </summary>
        public void Sync(out int count, Guid correlationId)
        {
            var transferer = new Transferer(_log, _configuration, LogEventSetSucceeded, LogEventSetFailed);

            try
            {
                if (_configuration.UseConfigurationDatabase || transferer.IsAlive())
                {
                    foreach (var row in ReadBatch())
                    {
                        try
                        {
                            transferer.Execute(row.Id, row.LogEvent, correlationId);
                        }
                        catch (Exception ex)
                        {
                            var errorText = $"One or more errors occurred when trying to log the PostgreSQL LogEvent {row.Id} to the Gallerel LogAPI, {ex.Message}";
                            LogEventSetFailed(row.Id, errorText);

                            if (_settings.IsUserInteractive)
                                Gallerel.Libraries.Common.Gallerel.ConsoleApp.WriteLine(errorText, ConsoleColor.Red);

                            _log.Error(errorText, ex);
                        }
                    }
                }
            }
            finally
            {
                count = transferer.Count;
            }
        }

        /// <summary>
        /// The rows of one batch; a row whose LogEvent is not a LogEvent is marked failed here and left out.
        /// </summary>
        private List<PostgreSQL_LogEvent> ReadBatch()
        {
            var rows = new List<PostgreSQL_LogEvent>();
            var sql = "SELECT \"Id\", \"Created\", \"LogEvent\" FROM public.\"LogEvents\" WHERE \"ValidationFailed\" = false ORDER BY \"Created\", \"Id\"" + _configuration.SqlLimit;

            using (var connection = new NpgsqlConnection(_configuration.ConnectionString))
            {
                connection.Open();

                using (var command = new NpgsqlCommand(sql, connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new PostgreSQL_LogEvent { Id = reader.GetInt64(0), Created = reader.GetDateTime(1) };

                        try
                        {
                            row.LogEvent = JsonConvert.DeserializeObject<LogEvent>(reader.GetString(2));
                        }
                        catch (Exception ex)
                        {
                            _log.Warn($"The PostgreSQL LogEvent {row.Id} is not a LogEvent", ex);
                        }

                        if (row.LogEvent == null)
                            LogEventSetFailed(row.Id, "Invalid JSON of type LogEvent");
                        else
                            rows.Add(row);
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Deletes a logged row; a failed delete is only logged, so the row is sent again in a later batch.
        /// </summary>
        private void LogEventSetSucceeded(object id)
        {
            try
            {
                Execute("DELETE FROM public.\"LogEvents\" WHERE \"Id\" = @id", id, null);
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to remove the event that was successfully logged to Gallerel with Id: {id}", ex);
            }
        }

        private void LogEventSetFailed(object id, string validationFailedText)
        {
            Execute("UPDATE public.\"LogEvents\" SET \"ValidationFailed\" = true, \"ValidationFailedText\" = @text WHERE \"Id\" = @id", id, validationFailedText);
        }

        private void Execute(string sql, object id, string text)
        {
            using (var connection = new NpgsqlConnection(_configuration.ConnectionString))
            {
                connection.Open();

                using (var command = new NpgsqlCommand(sql, connection))
                {
                    command.Parameters.AddWithValue("id", id);
                    if (sql.Contains("@text"))
                        command.Parameters.AddWithValue("text", (object)text ?? DBNull.Value);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}

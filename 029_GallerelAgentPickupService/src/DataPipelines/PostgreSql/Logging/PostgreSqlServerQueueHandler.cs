/*
 * Settles each PostgreSQL log message once downstream processing ends. An acknowledgement does not
 * touch the database here; it queues the row on the delete channel, where
 * PostgreSqlDeleteBackgroundService removes it in batches. An error instead marks the row
 * ValidationFailed with the error text, which keeps it out of later GetLogEvents reads. Both paths
 * log and swallow their exceptions, so callers never see a failure.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Constants;
using Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Models;
using Gallerel.Agent.PickupService.Helpers;
using Npgsql;
using System.Data.Common;
using System.Threading.Channels;

namespace Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging;

public class PostgreSqlServerQueueHandler : IErrorHandler, ILogAcknowledgementHandler
{
    private readonly ILogger<PostgreSqlServerQueueHandler> _logger;
    private readonly ChannelWriter<DeletePostgreSqlRow> _deleteChannelWriter;

    public PostgreSqlServerQueueHandler(ILogger<PostgreSqlServerQueueHandler> logger,
        ChannelWriter<DeletePostgreSqlRow> deleteChannelWriter)
    {
        _logger = logger;
        _deleteChannelWriter = deleteChannelWriter;
        _logger.LogDebug("PostgreSqlServerQueueHandler initialized");
    }

    public SourceType HandledType => SourceType.PostgreSql;

    public async Task HandleAckAsync(LogUnionType message, CancellationToken token)
    {
        var rowId = message.PostgreSqlServerMessageType.Id;
        _logger.LogDebug("HandleAckAsync called for PostgreSQL row {Id} in config {ConfigId}", rowId, message.SourceConfigId);
        
        try
        {
            // WriteAsync waits if the channel has no room and throws if the channel is completed
            // or the token is cancelled; any of these failures goes to the catch below.
            await _deleteChannelWriter.WriteAsync(new DeletePostgreSqlRow(message.SourceConfigId, message.PostgreSqlServerMessageType), token);
            _logger.LogDebug("Successfully queued PostgreSQL row {Id} for deletion", rowId);
        }
        catch (Exception ex)
        {
            // A row that cannot be queued for deletion is flagged as failed instead, so
            // GetLogEvents no longer returns it.
            _logger.LogError(ex, "ACK for PostgreSql row {Id} in config {SourceId} failed after retries.",
                rowId, message.SourceConfigId);

            // Fallback to HandleErrorAsync
            await HandleErrorAsync(message, ex.Message, token);
        }
    }

    public async Task HandleErrorAsync(LogUnionType message, string error, CancellationToken token)
    {
        var rowId = message.PostgreSqlServerMessageType.Id;
        _logger.LogDebug("HandleErrorAsync called for PostgreSQL row {Id} in config {ConfigId}, error: {Error}", rowId, message.SourceConfigId, error);
        
        try
        {
            // The connection is opened inside the SourceHelper resilience pipeline, so each
            // attempt gets a fresh connection; the row is matched by Id only, and a row that no
            // longer exists just affects zero rows.
            await SourceHelper.Pipeline.ExecuteAsync(async (CancellationToken cancellationToken) =>
            {
                await using var conn = new NpgsqlConnection(message.PostgreSqlServerMessageType.ConnectionString);
                await conn.OpenAsync(cancellationToken);

                await using var cmd = new NpgsqlCommand(PostgreSqlQueries.UpdateLogEvent, conn);
                cmd.Parameters.AddWithValue("@id", rowId);
                cmd.Parameters.AddWithValue("@text", error);

                var rowsAffected = await cmd.ExecuteNonQueryAsync(cancellationToken);
                _logger.LogDebug("Updated PostgreSQL row {Id} with error status, {RowsAffected} rows affected", rowId, rowsAffected);
            }, token).AsTask();
        }
        catch (Exception ex)
        {
            // The failure is only logged, and the row then stays unflagged in the table.
            _logger.LogError(ex, "Failed to update PostgreSql row {Id} in config {SourceId} with error: {Error}", rowId, message.SourceConfigId, error);
        }
    }
}

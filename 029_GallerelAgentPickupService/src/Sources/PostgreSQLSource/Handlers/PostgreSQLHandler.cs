/*
 * Acknowledges or fails PostgreSQL-sourced log events. An acknowledgement only queues a delete
 * request for the row on the shared channel, to be drained elsewhere. A failure writes the error
 * text back to the row through the resilience pipeline. If queuing the acknowledgement throws, the
 * row is marked with that exception's message instead. No exception escapes either method.
 */
using System.Threading.Channels;

using Npgsql;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Sources.Base;
using Gallerel.Agent.PickupService.Sources.PostgreSQLSource.Extensions;

namespace Gallerel.Agent.PickupService.Sources.PostgreSQLSource.Handlers;

/// <summary>
///     Handler for PostgreSQL source operations such as acknowledgment and error handling.
/// </summary>
public class PostgreSQLHandler : IErrorHandler, ILogAcknowledgementHandler {
    private readonly ILogger<PostgreSQLHandler> _logger;
    private readonly ChannelWriter<DeletePostgreSqlRow> _deleteChannelWriter;

    public PostgreSQLHandler(ILogger<PostgreSQLHandler> logger, Channel<DeletePostgreSqlRow> deleteChannel) {
        _logger = logger;
        _deleteChannelWriter = deleteChannel.Writer;
    }

    public SourceType HandledType => SourceType.PostgreSql;

    /// <summary>
    /// Reads the row id before the try block so that both the error log and the fallback below can
    /// use it.
    /// </summary>
    public async Task HandleAckAsync(UnionType message, CancellationToken token) {
        var id = message.PostgreSQLMessageType.Id;

        try {
            await _deleteChannelWriter.WriteAsync(new DeletePostgreSqlRow(message.SourceConfigId, message.PostgreSQLMessageType), token);
        }
        catch (Exception ex) {
            _logger.LogError(ex, "ACK for SQL row {Id} in config {SourceId} failed after retries.", id, message.SourceConfigId);
            // Falls back to recording the failure on the row itself, with the same cancellation
            // token.
            await HandleErrorAsync(message, ex.Message, token);
        }
    }

    /// <summary>
    /// Any failure left after the pipeline gives up is logged and swallowed, so callers never see
    /// an exception from here.
    /// </summary>
    public async Task HandleErrorAsync(UnionType message, string error, CancellationToken token) {
        var id = message.PostgreSQLMessageType.Id;

        try {
            // Use centralized resilience pipeline with cancellation support
            await SourceHelper.Pipeline.ExecuteAsync(async (cancellationToken) => {
                // The connection is opened inside the delegate, so each run of it by the pipeline
                // uses its own connection, disposed when that run ends.
                await using var conn = new NpgsqlConnection(message.PostgreSQLMessageType.ConnectionString);
                await conn.OpenAsync(cancellationToken);
                await using var cmd = new NpgsqlCommand(Constants.PostgreSQL.UpdateLogEvent, conn);
                // Binds the row id and error message as parameters rather than building them into
                // the SQL text.
                cmd.Parameters.AddWithValue("@id", id);
                cmd.Parameters.AddWithValue("@text", error);
                await cmd.ExecuteNonQueryAsync(cancellationToken);
            }, token).AsTask();
        }
        catch (Exception ex) {
            _logger.LogError(ex, "Failed to update PostgreSQL row {Id} in config {SourceId} with error: {Error}",
                id, message.SourceConfigId, error);
        }
    }
}

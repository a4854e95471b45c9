/*
 * Handles the outcome of processed SQL Server rows. An acknowledgement queues the row onto a
 * delete channel, timing the write; if that write throws, the failure is logged, counted and
 * handed to the error path. The error path opens a connection from the row's own connection string
 * and runs an update that records the error text against the row id, retried through a shared
 * pipeline. Exceptions from the channel write and from the update are caught and logged rather
 * than rethrown.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Sources.Base;
using Gallerel.Agent.PickupService.Sources.SqlServerSource.Extensions;
using Gallerel.Agent.PickupService.Sources.SqlServerSource.Metrics;
using System.Threading.Channels;

public class SqlHandler : IErrorHandler, ILogAcknowledgementHandler
{
    private readonly ILogger<SqlHandler> _logger;

    /// <summary>
    /// Only the writer end is kept, so this class produces delete requests and never reads them.
    /// </summary>
    private readonly ChannelWriter<SqlServerExtensions.DeleteSqlServerRow> _deleteChannelWriter;
    
    public SqlHandler(ILogger<SqlHandler> logger, Channel<SqlServerExtensions.DeleteSqlServerRow> deleteChannel)
    {
        _logger = logger;
        _deleteChannelWriter = deleteChannel.Writer;
    }

    public SourceType HandledType => SourceType.Sql;

    public async Task HandleAckAsync(UnionType message, CancellationToken ct)
    {
        // Handle acknowledgement of SQL row by queuing it for deletion
        var id = message.SqlServerType.Id;

        try
        {
            // The timer is disposed whether the write completes or throws, so failed writes are
            // timed too.
            using (SqlProcessingMetrics.StartAckTimer())
            {
                // Write to delete channel
                await _deleteChannelWriter.WriteAsync(new SqlServerExtensions.DeleteSqlServerRow(message.SourceConfigId, message.SqlServerType), ct);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACK for SQL row {Id} in config {SourceId} failed after retries.", id, message.SourceConfigId);

            SqlProcessingMetrics.IncrementErrors();

            // Now, attempt to log the error in the row in the database to prevent further retries or processing. 

            await HandleErrorAsync(message, ex.Message, ct);
        }
    }

    public async Task HandleErrorAsync(UnionType message, string error, CancellationToken ct) 
    {
        // Now, attempt to log the error in the row in the database to prevent further retries or processing. 
        var id = message.SqlServerType.Id;

        try
        {
            // Each attempt creates and disposes its own connection and command, so a retry never
            // reuses a broken connection.
            await SourceHelper.Pipeline.ExecuteAsync(async (cancellationToken) =>
            {
                await using var conn = new SqlConnection(message.SqlServerType.ConnectionString);
                await conn.OpenAsync(cancellationToken);
                await using var cmd = new SqlCommand(Constants.Sql.UpdateLogEvent, conn);
                cmd.Parameters.AddWithValue("@id", id);
                cmd.Parameters.AddWithValue("@text", error);
                await cmd.ExecuteNonQueryAsync(cancellationToken);
            }, ct);
        }
        catch (Exception ex)
        {
            // Caught here so a failed error update does not propagate back into HandleAckAsync's
            // catch block.
            _logger.LogError(ex, "Failed to update SQL row {Id} in config {SourceId} with error: {Error}", id, message.SourceConfigId, error);
        }
    }
}

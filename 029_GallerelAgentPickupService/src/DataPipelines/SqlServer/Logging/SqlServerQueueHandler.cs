/*
 * Turns the outcome of processing a SQL Server log row into database follow-up. A successful
 * acknowledgement is not deleted here; it is queued as a DeleteSqlServerRow on a channel. A
 * failure, or a failed enqueue, is written back to the source row. That write runs
 * SqlQueries.UpdateLogEvent with the row id and error text, over a new connection opened from the
 * row's own connection string. Errors on both paths are logged and not rethrown.
 */
namespace Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging;

using System.Threading.Channels;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Constants;
using Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Models;
using Gallerel.Agent.PickupService.Helpers;

/// <summary>
/// Handles acknowledgements and error processing for SQL Server message sources.
/// </summary>
public class SqlServerQueueHandler : IErrorHandler, ILogAcknowledgementHandler
{
  private readonly ILogger<SqlServerQueueHandler> _logger;
  /// <summary>
  /// Writer side of the deletion queue; this class only writes to it.
  /// </summary>
  private readonly ChannelWriter<DeleteSqlServerRow> _deleteChannelWriter;

  public SqlServerQueueHandler(
      ILogger<SqlServerQueueHandler> logger,
      ChannelWriter<DeleteSqlServerRow> deleteChannelWriter)
  {
    _logger = logger;
    _deleteChannelWriter = deleteChannelWriter;

    _logger.LogDebug("SqlServerQueueHandler initialized");
  }

  /// <summary>
  /// Reports SourceType.Sql as the kind of source this handler covers.
  /// </summary>
  public SourceType HandledType => SourceType.Sql;

  public async Task HandleAckAsync(LogUnionType message, CancellationToken ct)
  {
    // Read outside the try, so a message without SqlServerType throws to the caller instead of
    // taking the error path.
    var id = message.SqlServerType.Id;
    _logger.LogDebug("HandleAckAsync called for SqlServer row {Id} in config {ConfigId}", id, message.SourceConfigId);

    try
    {
      // Write to deletion channel
      await _deleteChannelWriter.WriteAsync(
          new DeleteSqlServerRow(message.SourceConfigId, message.SqlServerType), ct);

      _logger.LogDebug("Successfully queued SqlServer row {Id} for deletion", id);
    }
    catch (Exception ex)
    {
      _logger.LogError(
          ex,
          "ACK for SQL row {Id} in config {SourceId} failed after retries.",
          id,
          message.SourceConfigId);

      // Falls back to recording the enqueue failure on the row itself; a cancelled ct also lands
      // here and is passed on unchanged.
      await HandleErrorAsync(message, ex.Message, ct);
    }
  }

  public async Task HandleErrorAsync(LogUnionType message, string error, CancellationToken ct)
  {
    var id = message.SqlServerType.Id;
    _logger.LogDebug("HandleErrorAsync called for SqlServer row {Id} in config {ConfigId}, error: {Error}",
        id, message.SourceConfigId, error);

    try
    {
      // The connection and command are created inside the delegate, so each run by the pipeline
      // opens its own connection.
      await SourceHelper.Pipeline.ExecuteAsync(async cancellationToken =>
      {
        await using var conn = new SqlConnection(message.SqlServerType.ConnectionString);
        await conn.OpenAsync(cancellationToken);

        await using var cmd = new SqlCommand(SqlQueries.UpdateLogEvent, conn);
        cmd.Parameters.AddWithValue("@id", id);
        cmd.Parameters.AddWithValue("@text", error);

        var affected = await cmd.ExecuteNonQueryAsync(cancellationToken);
        _logger.LogDebug("Updated SqlServer row {Id} with error status, {RowsAffected} rows affected", id, affected);
      }, ct);
    }
    catch (Exception ex)
    {
      // Logged and swallowed, so an update failure does not propagate to HandleAckAsync or other
      // callers.
      _logger.LogError(ex,
          "Failed to update SQL row {Id} in config {SourceId} with error: {Error}",
          id, message.SourceConfigId, error);
    }
  }
}

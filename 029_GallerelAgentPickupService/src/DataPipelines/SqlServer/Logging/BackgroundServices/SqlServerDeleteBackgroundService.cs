/*
 * Takes deletion requests from a channel in batches of up to 5,000, groups them by connection
 * string, and deletes each group's row IDs with one SQL command that receives them as a
 * table-valued parameter. ExecuteAsync runs the read loop and hands each batch to
 * ProcessBatchAsync, which opens one connection per group inside a shared retry pipeline. Errors
 * are logged for each group or batch and do not end the loop.
 */
using System.Threading.Channels;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Models;
using Polly;
using Polly.Retry;

namespace Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.BackgroundServices;

/// <summary>
/// Reads deletion requests from the Channel in batches, groups them by connection string and deletes
/// the corresponding rows from SqlServer.
/// </summary>
public class SqlServerDeleteBackgroundService : BackgroundService
{
	/// <summary>
	/// All instances share this pipeline: MaxRetryAttempts of 2 allows up to three tries per group,
	/// 250 ms apart, for any exception.
	/// </summary>
	private static readonly ResiliencePipeline Pipeline = new ResiliencePipelineBuilder()
			.AddRetry(new RetryStrategyOptions
			{
				MaxRetryAttempts = 2,
				Delay = TimeSpan.FromMilliseconds(250),
				BackoffType = DelayBackoffType.Constant,
				ShouldHandle = new PredicateBuilder().Handle<Exception>()
			})
			.Build();
	private readonly ChannelReader<DeleteSqlServerRow> _reader;
	private readonly ILogger<SqlServerDeleteBackgroundService> _logger;
	private readonly int _batchSize = 5_000; // Maximum number of rows to process in a single batch

	public SqlServerDeleteBackgroundService(ChannelReader<DeleteSqlServerRow> deleteChannel, ILogger<SqlServerDeleteBackgroundService> logger)
	{
		_reader = deleteChannel;
		_logger = logger;
		_logger.LogDebug("SqlServerDeleteBackgroundService initialized with batch size: {BatchSize}", _batchSize);
	}

	protected override async Task ExecuteAsync(CancellationToken stoppingToken)
	{
		_logger.LogDebug("SqlServerDeleteBackgroundService ExecuteAsync started");
		// Process on new data available
		while (await _reader.WaitToReadAsync(stoppingToken).ConfigureAwait(false))
		{
			try
			{
				var batch = new List<DeleteSqlServerRow>(_batchSize);
				// TryRead returns only items that are already buffered, so a batch holds between
				// one item and _batchSize items; anything left over is read on the next pass of
				// the loop.
				while (batch.Count < _batchSize && _reader.TryRead(out var m))
				{
					batch.Add(m);
				}

				_logger.LogDebug("Collected {BatchCount} SqlServer deletion requests", batch.Count);

				if (batch.Count > 0)
				{
					try
					{
						await ProcessBatchAsync(batch, stoppingToken).ConfigureAwait(false);
					}
					catch (Exception ex)
					{
						_logger.LogError(ex, "Error during batch delete");
					}
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in delete background service. Continue on the next WaitToReadAsync");
			}
		}
	}

	private async Task ProcessBatchAsync(IEnumerable<DeleteSqlServerRow> batch, CancellationToken token)
	{
		// Requests for the same database share one connection and one command; for example, 7
		// requests spread over 2 connection strings give 2 deletes.
		var batches = batch.GroupBy(m => m.SqlServerType.ConnectionString);

		_logger.LogDebug("Processing SqlServer deletion batch with {GroupCount} connection string groups", batches.Count());

		foreach (var batchGroup in batches)
		{
			var connectionString = batchGroup.Key;
			// This value is used only in log messages; a group can hold several config IDs, and
			// only the first one is reported.
			var sourceConfigId = batchGroup.First().SourceConfigId;
			var ids = batchGroup.Select(m => m.SqlServerType.Id).ToList();

			_logger.LogDebug("Deleting {IdCount} SqlServer rows for config {ConfigId}", ids.Count, sourceConfigId);

			try
			{
				// If every try fails, the error is logged with the IDs and the next group still
				// runs.
				await Pipeline.ExecuteAsync(async ct =>
				{
					await using var conn = new SqlConnection(connectionString);
					await conn.OpenAsync(ct);

					// The table has a single long "Id" column so that it matches the server's
					// dbo.IdList table type, which is set on the parameter below.
					var tvp = new System.Data.DataTable();
					tvp.Columns.Add("Id", typeof(long));
					foreach (var id in ids)
						tvp.Rows.Add(id);

					await using var cmd = new SqlCommand(
						Constants.SqlQueries.DeleteLogEventsBatch, conn)
					{
						CommandTimeout = 60
					};
					var p = cmd.Parameters.AddWithValue("@Ids", tvp);
					p.SqlDbType = System.Data.SqlDbType.Structured;
					p.TypeName = "dbo.IdList";
					var deleted = await cmd.ExecuteNonQueryAsync(ct);
					_logger.LogDebug("Deleted {DeletedCount} SqlServer rows for config {ConfigId}", deleted, sourceConfigId);
				}, token).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Batch ACK failed for config {ConfigId} IDs {Ids}.", sourceConfigId, string.Join(',', ids));
			}
		}
	}
}

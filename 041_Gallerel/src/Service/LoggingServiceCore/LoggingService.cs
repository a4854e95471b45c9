/*
 * A hosted worker that logs a heartbeat, then waits six seconds, repeating until the host's
 * stopping token or its own token source is cancelled. StopAsync cancels the internal source
 * before the base stop, and Restart swaps in a fresh source and starts the loop again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Gallerel.Service.LoggingServiceCore;

public class LoggingService(ILogger<LoggingService> logger) : BackgroundService
{
	private readonly ILogger<LoggingService> _logger = logger;

	/// <summary>
	/// Replaced on each Restart, so loops linked to the old source end.
	/// </summary>
	private CancellationTokenSource _cts = new();

	protected override async Task ExecuteAsync(CancellationToken stoppingToken)
	{
		// The loop stops when either token is cancelled, and the delays throw
		// TaskCanceledException, which is caught below.
		using var linkedCts =
			CancellationTokenSource.CreateLinkedTokenSource(stoppingToken, _cts.Token);

		try
		{
			while (!linkedCts.Token.IsCancellationRequested)
			{
				_logger.LogInformation("Worker running at: {time}", DateTimeOffset.Now);
				await Task.Delay(1000, linkedCts.Token);


				await Task.Delay(5000, linkedCts.Token); // 5 seconds pause

				_logger.LogInformation("Long Worker running at: {time}", DateTimeOffset.Now);
			}
		}
		catch (TaskCanceledException)
		{
			_logger.LogInformation("Task was cancelled");
		}
	}

	public override async Task StopAsync(CancellationToken cancellationToken)
	{
		await _cts.CancelAsync();
		await base.StopAsync(cancellationToken);
	}

	public void Restart(CancellationToken cancellationToken)
	{
		var previousCts = _cts;
		previousCts.Cancel();
		_cts = new CancellationTokenSource();
		previousCts.Dispose();
		// The new loop is linked to the caller's token and the fresh source.
		ExecuteAsync(cancellationToken);
	}
}

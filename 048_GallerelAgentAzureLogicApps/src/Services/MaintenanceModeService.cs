/*
 * Tracks whether database maintenance mode is on: Enter stamps the start time, and Exit logs the
 * elapsed milliseconds.
 */
using System.Diagnostics;

namespace Gallerel.Agent.AzureLogicApps.Services;

public class MaintenanceModeService(ILogger<MaintenanceModeService> logger)
	{
	private readonly ILogger<MaintenanceModeService> _logger = logger;
	private volatile bool _isActive;
	private long _enteredAtTimestamp;

	public bool IsActive => _isActive;

	public void Enter()
		{
		_enteredAtTimestamp = Stopwatch.GetTimestamp();
		_isActive = true;
		_logger.LogInformation("Database maintenance mode ON - offline index rebuild starting");
		}

	public void Exit()
		{
		// Exit without an active Enter does nothing, and a second Enter restarts the timer.
		if (!_isActive)
			return;

		_isActive = false;
		var elapsedMs = (long)Stopwatch.GetElapsedTime(_enteredAtTimestamp).TotalMilliseconds;
		_logger.LogInformation("Database maintenance mode OFF - total duration {ElapsedMs} ms", elapsedMs);
		}
	}

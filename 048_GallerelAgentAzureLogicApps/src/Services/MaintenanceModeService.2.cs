/*
 * Tracks whether database maintenance mode is on and logs how long it lasted, with a flag that
 * other threads can read through IsActive.
 */
using System.Diagnostics;

namespace Gallerel.Agent.AzureLogicApps.Services;

public class MaintenanceModeService
{
    private readonly ILogger<MaintenanceModeService> _logger;
    private volatile bool _isActive;
    private long _enteredAtTimestamp;

    public MaintenanceModeService(ILogger<MaintenanceModeService> logger)
    {
        _logger = logger;
    }

    public bool IsActive => _isActive;

    public void Enter()
    {
        // The timestamp is written before the volatile flag, so a thread that sees the flag set
        // also sees the start time; calling Enter again restarts the timing.
        _enteredAtTimestamp = Stopwatch.GetTimestamp();
        _isActive = true;
        _logger.LogInformation("Database maintenance mode ON - offline index rebuild starting");
    }

    public void Exit()
    {
        // Exit without a prior Enter, or a second Exit, does nothing and logs nothing.
        if (!_isActive)
        {
            return;
        }

        _isActive = false;
        TimeSpan elapsed = Stopwatch.GetElapsedTime(_enteredAtTimestamp);
        _logger.LogInformation("Database maintenance mode OFF - total duration {ElapsedMs} ms", (long)elapsed.TotalMilliseconds);
    }
}

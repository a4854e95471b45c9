using Microsoft.AspNetCore.Http;

namespace Gallerel.Service.LoggingServiceCore.BackgroundServices;

/// <summary>
/// This class is used to store the state of the BizTalk background service.
/// </summary>
public class LoggingServiceGlobalState
{
    /// <summary>
    /// Gets or sets a value indicating whether the SyncEndpointsWithBizTalkBackgroundService has run for the first time.
    /// </summary>
    public bool HasSyncEndPointsWithBizTalkBackgroundServiceRunForTheFirstTime { get; set; }

    /// <summary>
    /// Gets or sets X-API-KEY used by the clients.
    /// </summary>
    public string XApiKey { get; set; } = string.Empty;

    /// <summary>
    /// volatile so that a value written by a controller request thread is seen by background
    /// service threads on their next read, without taking a lock.
    /// </summary>
    private volatile bool _yieldToMaintenanceRequested;

    /// <summary>
    /// Gets or sets a cooperative flag that can be set by a controller to ask
    /// background services to yield long-running work while e.g. maintenance is running.
    /// </summary>
    public bool YieldToMaintenanceRequested
    {
        get => _yieldToMaintenanceRequested;
        set => _yieldToMaintenanceRequested = value;
    }
}

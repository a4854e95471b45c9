using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// A single-consumer flag that lets an operator request a reset of the in-memory duration statistics
/// without restarting the agent.
/// <see cref="RequestClear"/> sets the flag; <see cref="ConsumeClearRequest"/> reads and resets it atomically.
/// </summary>
public sealed class ClearDurationStatisticsService
{
    /// <summary>
    /// Holds 1 while a clear is pending and 0 otherwise; repeated requests before the next consume
    /// collapse into a single clear.
    /// </summary>
    private int _clearPending;

    /// <summary>
    /// Requests that the duration statistics are cleared on the next evaluation cycle.
    /// </summary>
    public void RequestClear()
    {
        System.Threading.Interlocked.Exchange(ref _clearPending, 1);
    }

    /// <summary>
    /// Consumes the pending-clear request, returning <c>true</c> exactly once per request.
    /// </summary>
    public bool ConsumeClearRequest()
    {
        // Exchange reads and resets in one step, so a request arriving between a separate read and
        // write cannot be lost or reported twice.
        return System.Threading.Interlocked.Exchange(ref _clearPending, 0) == 1;
    }
}

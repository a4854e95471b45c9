namespace Gallerel.Agent.PickupService.Core.Interfaces;

using Gallerel.Contracts.Logging;
using Gallerel.Libraries.Contracts.LogRestApi;

/// <summary>
/// Abstracts the direct database write path (bypassing LogAPI).
/// </summary>
public interface ILogDatabaseService
{
    /// <summary>
    /// Returns the same receipt type as the LogAPI path, so both outcomes look alike.
    /// </summary>
    Task<List<LogReceiptDto>> SendBatchAsync(List<LogEvent> logEvents, string connectionString, CancellationToken token);
}

namespace Gallerel.WebAPICore.Services;

using Gallerel.Libraries.Model.Config;

using Gallerel.WebApiCore.ApiControllers.Dtos;

/// <summary>
/// Synchronises a MonitorAgent after its articles have been re-rendered.
/// </summary>
public interface IMonitorAgentSyncNotifier
{
    /// <summary>
    /// Tries to synchronise the given MonitorAgent.
    /// </summary>
    Task TrySyncAsync(int monitorAgentId, CancellationToken cancellationToken);
}

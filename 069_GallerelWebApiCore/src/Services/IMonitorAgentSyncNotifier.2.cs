/*
 * Declares one cancellable asynchronous attempt to sync a monitor agent by id.
 */
namespace Gallerel.WebAPICore.Services
{
    public interface IMonitorAgentSyncNotifier
    {
        Task TrySyncAsync(int monitorAgentId, CancellationToken cancellationToken);
    }
}

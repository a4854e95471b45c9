/*
 * Declares the relay that fetches a remote action transfer for one resource, action name and
 * identifier.
 */
namespace Gallerel.WebAPICore.Services.Monitoring;

/// <summary>
/// Relays a remote monitoring action transfer.
/// </summary>
public interface IRemoteActionInvoker
{
    Task<RemoteActionTransferResult> GetTransferAsync(
        int resourceId,
        string actionName,
        string identifier,
        CancellationToken ct = default);
}

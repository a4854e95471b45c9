using Gallerel.Agent.FileFolder.DataPipelines.Nfs.Models;

namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// Service to handle NFS group operations
/// </summary>
public interface INfsService
{
    /// <summary>
    /// Runs one operation with a client for the given group and returns its result to the caller.
    /// </summary>
    T ExecuteGroupOperation<T>(NfsConnectionGroup group, Func<INfsClient, T> operation);
}

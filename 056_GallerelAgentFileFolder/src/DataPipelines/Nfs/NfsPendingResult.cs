using Gallerel.Agent.FileFolder.DataPipelines.Nfs.Models;
using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.DataPipelines.Nfs;

/// <summary>
/// Record that holds the result of an NFS operation in the priority channel.
/// </summary>
/// <param name="Location">The NFS configuration related to the result.</param>
/// <param name="Result">The result from the NFS operation.</param>
/// <param name="Interval">The monitoring interval.</param>
internal sealed record NfsPendingResult(NfsLocationConfiguration Location, NfsUnionType Result, int Interval);

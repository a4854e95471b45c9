#region

using Gallerel.Agent.PickupService.Core.Config;

#endregion

namespace Gallerel.Agent.PickupService.Sources.BlobContainerSource.Extensions;

/// <summary>
/// Types shared by the BlobContainers source.
/// </summary>
public static class BlobContainersExtensions
{
    #region Properties

    /// <summary>
    /// Delete this blob.
    /// </summary>
    /// <param name="SourceConfigId">The source config identifier.</param>
    /// <param name="StorageBlobType">The storage blob.</param>
    public record DeleteMessage(Guid SourceConfigId, StorageBlobType StorageBlobType);

    #endregion
}

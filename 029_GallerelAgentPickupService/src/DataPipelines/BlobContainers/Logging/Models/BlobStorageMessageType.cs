using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Specialized;

namespace Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;

/// <summary>
/// Groups a blob with the clients used to process it. The backout client may be null, and
/// MoveBlobAsync then returns false instead of moving the blob.
/// </summary>
public class BlobStorageMessageType
{
    /// <summary>
    /// StorageBlob details.
    /// </summary>
    public StorageBlob StorageBlob { get; set; }

    /// <summary>
    /// InProcessBlobClient details.
    /// </summary>
    public BlobClient InProcessBlobClient { get; set; }

    /// <summary>
    /// InProcessBlobContainerClient details.
    /// </summary>
    public BlobContainerClient InProcessBlobContainerClient { get; set; }

    /// <summary>
    /// BackoutBlobContainerClient details.
    /// </summary>
    public BlobContainerClient BackoutBlobContainerClient { get; set; }

    /// <summary>
    /// BatchClient details.
    /// </summary>
    public BlobBatchClient BatchClient { get; set; }

}

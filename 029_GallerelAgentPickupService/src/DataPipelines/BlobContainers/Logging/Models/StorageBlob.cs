using System;

namespace Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;

/// <summary>
/// Wrapper class for Azure Storage Blobs
/// </summary>
public class StorageBlob
{
    /// <summary>
    /// FullName = Container name + Name.
    /// </summary>
    public string FullName { get; set; }

    /// <summary>
    /// Name of the blob.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Type of the blob.
    /// </summary>
    public string Type { get; set; }

    /// <summary>
    /// Time of last modification of the blob.
    /// </summary>
    public DateTimeOffset? LastModifiedDate { get; set; }

    /// <summary>
    /// Date-time of the creation of the bob.
    /// </summary>
    public DateTimeOffset? CreateDate { get; set; }

    /// <summary>
    /// Uri of the blob.
    /// </summary>
    public Uri Uri { get; set; }

    /// <summary>
    /// Length of the blob.
    /// </summary>
    public long Length { get; set; }
}

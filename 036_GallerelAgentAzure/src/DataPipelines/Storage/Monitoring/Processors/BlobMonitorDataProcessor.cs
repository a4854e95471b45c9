/*
 * Turns Azure Blob container monitoring data into Resource status entries held in this processor's
 * Resources collection. ProcessAsync reads the message's storage payload and takes one of three
 * paths: it records that the initial collection is complete, removes the entries for the listed
 * containers, or evaluates each container with EvaluateBlob and stores the result through
 * AddOrUpdate. EvaluateBlob measures each blob's age from its modified or created date, chosen by
 * GetStorageEvaluationTimeBasedOnType, and compares it with the configured error and warning time
 * spans. Entries are keyed by name plus the subscription/resource-group/account path, so deletion
 * has to rebuild both exactly as evaluation does.
 */
using Microsoft.Extensions.Logging;

using Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.Models;
using Gallerel.Agent.Azure.Settings.Enums;
using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.Processors;

/// <summary>
/// Processor responsible for storing, evaluating and tracking Azure Blob Storage test results.
/// </summary>
public class BlobMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
  private readonly ICategoryTypeService _categoryTypes;
  private readonly ILogger<BlobMonitorDataProcessor> _logger;
  /// <summary>
  /// Set to true when a message reports that the initial collection is complete; nothing shown here
  /// ever sets it back to false.
  /// </summary>
  public bool InitialProsessingComplete { get; private set; }

  public SourceType HandledType => SourceType.MonitoringStorageBlob;
  /// <summary>
  /// Holds one Resource per evaluated container, and lives as long as the processor instance.
  /// </summary>
  public ResourceCollection Resources { get; } = new();

  public BlobMonitorDataProcessor(ICategoryTypeService categoryTypes, ILogger<BlobMonitorDataProcessor> logger)
  {
    _categoryTypes = categoryTypes;
    _logger = logger;
  }

  /// <summary>
  /// Processes blob monitoring data and evaluates blob storage status codes based upon the configured time span values.
  /// </summary>
  public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
  {
    // Any exception is logged and swallowed. Because the try wraps the whole loop, a container
    // that throws stops the rest of the batch, but the entries already stored stay.
    try
    {
      if (message.StorageMonitoringType is null)
      {
        _logger.LogWarning("Received message with null StorageMonitoringType");
        return Task.CompletedTask;
      }

      var data = message.StorageMonitoringType;

      // Check if initial collection is complete
      if (data.InitialCollectionComplete)
      {
        // This is checked before Delete, so a message that carries both flags only records
        // completion and changes no resources.
        InitialProsessingComplete = true;
        return Task.CompletedTask;
      }

      // Handle deletions
      if (data.Delete)
      {
        HandleResourceDeletion(message.StorageMonitoringType);
        return Task.CompletedTask;
      }

      foreach (var blob in data.Blobs)
      {
        var resource = EvaluateBlob(blob);

        AddOrUpdate(resource);
      }
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "Error processing storage blob data - skipping and continuing.");
    }

    return Task.CompletedTask;
  }

  private Resource EvaluateBlob(BlobMonitoringData blobData)
  {
    // HandleResourceDeletion passes the same category 5 to RemoveResource. If the two values
    // differ, deletions will no longer find these entries.
    var categoryId = 5;

    // The name falls back to ContainerName when DisplayName is null or empty, and
    // HandleResourceDeletion rebuilds that same key. The status starts at Ok and stays Ok unless a
    // check below changes it.
    var resource = new Resource
    {
      Name = string.IsNullOrEmpty(blobData.DisplayName) ? blobData.ContainerName : blobData.DisplayName,
      Description = blobData.Description,
      CategoryId = categoryId,
      Application = $"{blobData.SubscriptionDisplayName}/{blobData.ResourceGroupName}/{blobData.StorageAccountName}",
      ApplicationDescription = "Azure Storage Monitoring",
      StatusCode = ResourceStatusCodeDto.Ok,
      LogText = string.Empty,
      ErrorCode = default
    };

    // Handle blob search failure
    if (blobData.BlobException != null && blobData.StorageBlob == null)
    {
      resource.StatusCode = ResourceStatusCodeDto.Failure;
      resource.LogText = string.Format(
       "Failed to get blobs for '{0}' container. Please investigate the diagnostics files for more details",
       blobData.ContainerName);

      _logger.LogError(
        blobData.BlobException,
        "Failed to get blobs for '{ContainerName}' container",
          blobData.ContainerName);

      return resource;
    }

    // This branch runs when an exception came with a non-null blob list. The log text then carries
    // the exception message instead of the generic diagnostics advice.
    if (blobData.BlobException != null)
    {
      resource.StatusCode = ResourceStatusCodeDto.Failure;
      resource.LogText = string.Format("Failed to evaluate Blob storage, {0}", blobData.BlobException.Message);

      _logger.LogError(
        blobData.BlobException,
          "Failed to evaluate Blob storage for '{ContainerName}'",
          blobData.ContainerName);

      return resource;
    }


    // A missing blob list with no exception leaves the container at Ok.
    if (blobData.StorageBlob is null)
    {
      return resource;
    }

    // The current time is read once, so every blob in the scan is aged against the same instant.
    var now = DateTimeOffset.UtcNow;
    var errorThreshold = blobData.ErrorTimeSpan;
    var warningThreshold = blobData.WarningTimeSpan;

    foreach (var blob in blobData.StorageBlob)
    {
      try
      {
        // The helper puts the current time in place of a missing date, so Value is not taken on
        // null here. A blob with no dates therefore gets an age close to zero.
        var timeScanModifiedSpan = now.Subtract(GetStorageEvaluationTimeBasedOnType(blobData.TimeEvaluationType, blob.LastModifiedDate, blob.CreateDate)!.Value);

        // Error threshold
        if (errorThreshold >= TimeSpan.Zero && errorThreshold < timeScanModifiedSpan)
        {
          // A negative span turns a threshold off. Example: with an error span of 2h, a blob aged
          // 3h sets Warning and breaks out of the loop, so no later blob can change the result.
          resource.StatusCode = ResourceStatusCodeDto.Warning;
          resource.LogText = "Found blob(s) that have been in the specified blob container for longer than the error threshold time span";
          break;
        }

        // Warning threshold
        if (warningThreshold >= TimeSpan.Zero && resource.StatusCode != ResourceStatusCodeDto.Warning && warningThreshold < timeScanModifiedSpan)
        {
          // This branch does not stop the loop, so a later, older blob can still raise INFO to
          // Warning. It is skipped once the status is Warning. Example: with a warning span of 1h,
          // a blob aged 90 minutes sets INFO.
          resource.StatusCode = ResourceStatusCodeDto.INFO;
          resource.LogText = "Found blob(s) that have been in the specified blob container for longer than the warning threshold time span";
        }
      }
      catch (Exception exception)
      {
        // A failure on one blob sets Warning and the loop moves on. Because the warning branch
        // skips a Warning status, later blobs cannot lower it to INFO, although a later
        // error-threshold hit replaces the log text.
        resource.StatusCode = ResourceStatusCodeDto.Warning;
        resource.LogText = "Failed to evaluate Blob storage, please investigate the diagnostics files for more details";

        _logger.LogError(
          exception,
            "Encountered Error while trying to get/evaluate StorageBlobs. Blob: {BlobName}",
            blob.Name);
      }
    }

    return resource;
  }

  /// <summary>
  /// Uses the last-modified date for Modified and the creation date for any other type. A null
  /// creation date falls back to the last-modified date, and when both are null the current UTC
  /// time is used.
  /// </summary>
  private DateTimeOffset? GetStorageEvaluationTimeBasedOnType(TimeEvaluationType timeEvaluationType, DateTimeOffset? lastModifiedDate, DateTimeOffset? createDate)
  {
    var dateTimeOffset = timeEvaluationType == TimeEvaluationType.Modified ? lastModifiedDate : createDate;
    dateTimeOffset ??= lastModifiedDate;

    if (dateTimeOffset is null)
    {
      _logger.LogError("Storage Item created Date and modified date are both null. using Utc Now as default fallback");
      dateTimeOffset = DateTimeOffset.UtcNow;
    }

    return dateTimeOffset;
  }

  /// <summary>
  /// Replaces any entry that has the same name and application path, otherwise adds one. Category
  /// is not part of this key, unlike in RemoveResource.
  /// </summary>
  private void AddOrUpdate(Resource resource) => Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);

  private void HandleResourceDeletion(StorageMonitoringUnionType data)
  {
    foreach (var item in data.Blobs)
    {
      // Builds the name and application string exactly as EvaluateBlob does, so the removal
      // predicate matches the stored entry.
      var name = string.IsNullOrEmpty(item.DisplayName) ? item.ContainerName : item.DisplayName;
      var application = $"{item.SubscriptionDisplayName}/{item.ResourceGroupName}/{item.StorageAccountName}";

      // Hardcoded to AzureBlob for this processor
      RemoveResource(name, application, 5);
    }
  }

  private void RemoveResource(string name, string application, int categoryId)
  {
    var removed = Resources.RemoveAll(r =>
      r.Name == name &&
      r.Application == application &&
      r.CategoryId == categoryId);

    // A container that was never stored, or was already removed, gives zero and only logs a
    // warning.
    if (removed == 0)
    {
      _logger.LogWarning("Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion",
        name, application, categoryId);
    }
    else
    {
      _logger.LogDebug("Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources", name, categoryId);
    }
  }
}

/*
 * Keeps status entries for monitored Azure file share folders, keyed by display or share name plus
 * the subscription/resource-group/account path. ProcessAsync reads the message's storage payload:
 * a completion flag sets InitialProsessingComplete, a delete flag removes each listed share's
 * entry, and otherwise every share is evaluated by EvaluateFileShare and stored through
 * AddOrUpdate. EvaluateFileShare reports Failure when listing threw or gave back no file list.
 * Otherwise it ages each file by its modified or created date and compares that age with the error
 * and warning time spans. Evaluation and deletion must build the same name, application and
 * category, or removals will not find the stored entries.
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
/// Processor responsible for storing, evaluating and tracking Azure File Share Storage test results.
/// </summary>
public class FileShareMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
  private readonly ICategoryTypeService _categoryTypes;
  private readonly ILogger<FileShareMonitorDataProcessor> _logger;
  /// <summary>
  /// Becomes true on the first message that reports the initial collection is complete; nothing
  /// shown resets it.
  /// </summary>
  public bool InitialProsessingComplete { get; private set; }

  public SourceType HandledType => SourceType.MonitoringStorageFile;
  /// <summary>
  /// Holds one Resource per evaluated share for the lifetime of this processor.
  /// </summary>
  public ResourceCollection Resources { get; } = new();

  public FileShareMonitorDataProcessor(ICategoryTypeService categoryTypes, ILogger<FileShareMonitorDataProcessor> logger)
  {
    _categoryTypes = categoryTypes;
    _logger = logger;
  }

  /// <summary>
  /// Processes file share monitoring data and evaluates file share storage status codes based upon the configured time span values.
  /// </summary>
  public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
  {
    // Exceptions are logged and swallowed. A share that throws ends the loop early, and the shares
    // already stored are kept.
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
        // This comes before the Delete check, so a message with both flags changes no resources.
        InitialProsessingComplete = true;
        return Task.CompletedTask;
      }

      // Handle deletions
      if (data.Delete)
      {
        HandleResourceDeletion(message.StorageMonitoringType);
        return Task.CompletedTask;
      }

      foreach (var entry in data.FileShares)
      {
        var resource = EvaluateFileShare(entry);

        AddOrUpdate(resource);
      }
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "Error processing storage file share data - skipping and continuing.");
    }

    return Task.CompletedTask;
  }

  private Resource EvaluateFileShare(FileShareMonitoringData fileShareData)
  {
    // Must equal the category that HandleResourceDeletion passes to RemoveResource, because
    // removal matches on category too.
    var categoryId = 4;

    var resource = new Resource
    {
      Name = string.IsNullOrEmpty(fileShareData.DisplayName) ? fileShareData.ShareName : fileShareData.DisplayName,
      Description = fileShareData.Description,
      CategoryId = categoryId,
      Application = $"{fileShareData.SubscriptionDisplayName}/{fileShareData.ResourceGroupName}/{fileShareData.StorageAccountName}",
      ApplicationDescription = "Azure Storage Monitoring",
      StatusCode = ResourceStatusCodeDto.Ok,
      LogText = string.Empty,
      ErrorCode = default
    };

    // A listing exception always gives Failure, whether or not a file list came with it, and names
    // both the share and the folder.
    if (fileShareData.FileException != null)
    {
      resource.StatusCode = ResourceStatusCodeDto.Failure;
      resource.LogText = string.Format(
        "There is a problem with the file share '{0}' or directory '{1}'. Make sure to validate the configuration and review the assigned access rights. The diagnostics file may contain additional information about the problem.",
        fileShareData.ShareName,
        fileShareData.Folder);

      this._logger.LogError(
        fileShareData.FileException,
          "Failed to get files for '{ShareName}' file share",
          fileShareData.ShareName);

      return resource;
    }

    // Unlike the blob processor, a missing file list counts as Failure rather than Ok.
    if (fileShareData.Files is null)
    {
      resource.StatusCode = ResourceStatusCodeDto.Failure;
      resource.LogText = string.Format(
        "File share '{0}' and/or folder '{1}' does not exists or is not available. Check configuration and user rights assignment",
        fileShareData.ShareName,
        fileShareData.Folder);

      return resource;
    }

    // Every file is aged against this single timestamp. An empty list leaves the share at Ok.
    var now = DateTimeOffset.UtcNow;
    var errorThreshold = fileShareData.ErrorTimeSpan;
    var warningThreshold = fileShareData.WarningTimeSpan;

    foreach (var file in fileShareData.Files)
    {
      try
      {
        // The helper never yields null; missing dates become the current time, which gives an age
        // close to zero.
        var timeScanModifiedSpan = now.Subtract(GetStorageEvaluationTimeBasedOnType(fileShareData.TimeEvaluationType, file.LastModifiedDate, file.CreateDate)!.Value);

        // Error threshold
        if (errorThreshold >= TimeSpan.Zero && errorThreshold < timeScanModifiedSpan)
        {
          // A negative span turns a threshold off. Example: with an error span of 4h, a file aged
          // 5h sets Warning and ends the scan, so later files are not checked.
          resource.StatusCode = ResourceStatusCodeDto.Warning;
          resource.LogText = "Found file(s) that have been in the specified folder for longer than the error threshold time span";

          // Stop fast cases when problem is found
          break;
        }

        // Warning threshold
        if (warningThreshold >= TimeSpan.Zero && resource.StatusCode != ResourceStatusCodeDto.Warning && warningThreshold < timeScanModifiedSpan)
        {
          // The scan keeps going after this, so a later file past the error span can still raise
          // INFO to Warning. Example: with a warning span of 30 minutes, a file aged 45 minutes
          // sets INFO.
          resource.StatusCode = ResourceStatusCodeDto.INFO;
          resource.LogText = "Found file(s) that have been in the specified folder for longer than the warning threshold time span Warning";
        }
      }
      catch (Exception exception)
      {
        // A failing file is only logged. The status stays as it was, and the remaining files are
        // still evaluated.
        this._logger.LogError(
          exception,
            "Encountered Error while trying to get/evaluate StorageFileShares. File: {FileName}",
            file.Name);
      }
    }

    return resource;
  }

  /// <summary>
  /// Chooses the last-modified date for Modified and the creation date for any other type. A null
  /// creation date falls back to the last-modified date, and the current UTC time is used when both
  /// are missing.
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
  /// Matches on name and application only, so a same-keyed entry is replaced whatever its category.
  /// </summary>
  private void AddOrUpdate(Resource resource) => Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);

  private void HandleResourceDeletion(StorageMonitoringUnionType data)
  {
    foreach (var item in data.FileShares)
    {
      // Rebuilds the key exactly as EvaluateFileShare does, including the ShareName fallback.
      var name = string.IsNullOrEmpty(item.DisplayName) ? item.ShareName : item.DisplayName;
      var application = $"{item.SubscriptionDisplayName}/{item.ResourceGroupName}/{item.StorageAccountName}";

      // Hardcoded to AzureFileShare for this processor
      RemoveResource(name, application, 4);
    }
  }

  private void RemoveResource(string name, string application, int categoryId)
  {
    // Returns how many entries matched all three fields; duplicates would all be removed together.
    var removed = Resources.RemoveAll(r =>
      r.Name == name &&
      r.Application == application &&
      r.CategoryId == categoryId);

    // Deleting a share that is not stored only logs a warning.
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

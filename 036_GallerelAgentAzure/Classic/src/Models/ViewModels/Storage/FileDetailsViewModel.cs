using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Agent.Azure.Models.ViewModels.Storage;

/// <summary>
/// Details view model for individual Azure File Share resources.
/// Extends BaseViewModel to provide complete file share metrics for the details page.
/// </summary>
public class FileDetailsViewModel : BaseViewModel
{
    /// <summary>
    /// Gets or sets the name of the file share (UI alias for FileName).
    /// </summary>
    [JsonProperty("shareName", NullValueHandling = NullValueHandling.Ignore)]
    public string? ShareName { get; set; }

    /// <summary>
    /// Gets or sets the name of the file share (primary field).
    /// </summary>
    [JsonProperty("fileName", NullValueHandling = NullValueHandling.Ignore)]
    public string? FileName { get; set; }

    /// <summary>
    /// Gets or sets the directory path within the file share.
    /// Empty string indicates root directory.
    /// </summary>
    [JsonProperty("directoryPath", NullValueHandling = NullValueHandling.Ignore)]
    public string? DirectoryPath { get; set; }

    /// <summary>
    /// Gets or sets the storage account name containing this file share.
    /// </summary>
    [JsonProperty("storageAccountName", NullValueHandling = NullValueHandling.Ignore)]
    public string? StorageAccountName { get; set; }

    /// <summary>
    /// Gets or sets the total number of files in the share (recursive).
    /// </summary>
    [JsonProperty("fileCount", NullValueHandling = NullValueHandling.Ignore)]
    public long FileCount { get; set; }

    /// <summary>
    /// Gets or sets the total size of all files in bytes.
    /// </summary>
    [JsonProperty("totalSizeBytes", NullValueHandling = NullValueHandling.Ignore)]
    public long TotalSizeBytes { get; set; }

    /// <summary>
    /// Gets or sets the total size as human-readable string (e.g., "2.5 GB").
    /// </summary>
    [JsonProperty("totalSizeDisplay", NullValueHandling = NullValueHandling.Ignore)]
    public string? TotalSizeDisplay { get; set; }

    /// <summary>
    /// Gets or sets the file size in bytes (for FileShareItem).
    /// </summary>
    [JsonProperty("fileSizeBytes", NullValueHandling = NullValueHandling.Ignore)]
    public long? FileSizeBytes { get; set; }

    /// <summary>
    /// Gets or sets the file size as human-readable string.
    /// </summary>
    [JsonProperty("fileSizeDisplay", NullValueHandling = NullValueHandling.Ignore)]
    public string? FileSizeDisplay { get; set; }

    /// <summary>
    /// Gets or sets the file content type (MIME type).
    /// </summary>
    [JsonProperty("contentType", NullValueHandling = NullValueHandling.Ignore)]
    public string? ContentType { get; set; }

    /// <summary>
    /// Gets or sets the share quota in gibibytes.
    /// </summary>
    [JsonProperty("quotaInGB", NullValueHandling = NullValueHandling.Ignore)]
    public int? QuotaInGB { get; set; }

    /// <summary>
    /// Gets or sets the current used capacity in bytes.
    /// </summary>
    [JsonProperty("usedCapacityBytes", NullValueHandling = NullValueHandling.Ignore)]
    public long? UsedCapacityBytes { get; set; }

    /// <summary>
    /// Gets or sets the used capacity as human-readable string.
    /// </summary>
    [JsonProperty("usedCapacityDisplay", NullValueHandling = NullValueHandling.Ignore)]
    public string? UsedCapacityDisplay { get; set; }

    /// <summary>
    /// Gets or sets the quota usage percentage (0-100+).
    /// </summary>
    [JsonProperty("quotaUsagePercent", NullValueHandling = NullValueHandling.Ignore)]
    public double? QuotaUsagePercent { get; set; }

    /// <summary>
    /// Gets or sets the access tier for the share (Hot, Cool, TransactionOptimized, etc.).
    /// </summary>
    [JsonProperty("accessTier", NullValueHandling = NullValueHandling.Ignore)]
    public string? AccessTier { get; set; }

    /// <summary>
    /// Gets or sets the last modified timestamp.
    /// </summary>
    [JsonProperty("lastModified", NullValueHandling = NullValueHandling.Ignore)]
    public DateTimeOffset? LastModified { get; set; }

    /// <summary>
    /// Gets or sets the creation time.
    /// </summary>
    [JsonProperty("createdOn", NullValueHandling = NullValueHandling.Ignore)]
    public DateTimeOffset? CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the oldest file timestamp in the share.
    /// </summary>
    [JsonProperty("oldestFileTimestamp", NullValueHandling = NullValueHandling.Ignore)]
    public DateTimeOffset? OldestFileTimestamp { get; set; }

    /// <summary>
    /// Gets or sets the age of the oldest file in the share.
    /// </summary>
    [JsonProperty("oldestFileAge", NullValueHandling = NullValueHandling.Ignore)]
    public TimeSpan? OldestFileAge { get; set; }

    /// <summary>
    /// Gets or sets the oldest file age as human-readable string.
    /// </summary>
    [JsonProperty("oldestFileAgeDisplay", NullValueHandling = NullValueHandling.Ignore)]
    public string? OldestFileAgeDisplay { get; set; }

    /// <summary>
    /// Gets or sets the file endpoint URL.
    /// </summary>
    [JsonProperty("fileEndpoint", NullValueHandling = NullValueHandling.Ignore)]
    public string? FileEndpoint { get; set; }

    /// <summary>
    /// Gets or sets the full URI of the file share.
    /// </summary>
    [JsonProperty("shareUri", NullValueHandling = NullValueHandling.Ignore)]
    public string? ShareUri { get; set; }

    /// <summary>
    /// Gets or sets the full URI of the individual file.
    /// </summary>
    [JsonProperty("fileUri", NullValueHandling = NullValueHandling.Ignore)]
    public string? FileUri { get; set; }

    /// <summary>
    /// Gets or sets the storage account SKU tier (Standard/Premium).
    /// </summary>
    [JsonProperty("accountTier", NullValueHandling = NullValueHandling.Ignore)]
    public string? AccountTier { get; set; }

    /// <summary>
    /// Gets or sets the storage account replication type (LRS, GRS, ZRS, etc.).
    /// </summary>
    [JsonProperty("replicationType", NullValueHandling = NullValueHandling.Ignore)]
    public string? ReplicationType { get; set; }

    /// <summary>
    /// Gets or sets whether the file share has metadata configured.
    /// </summary>
    [JsonProperty("hasMetadata", NullValueHandling = NullValueHandling.Ignore)]
    public bool HasMetadata { get; set; }

    /// <summary>
    /// Gets or sets share metadata key-value pairs.
    /// </summary>
    [JsonProperty("shareMetadata", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, string>? ShareMetadata { get; set; }

    /// <summary>
    /// Gets or sets file metadata key-value pairs.
    /// </summary>
    [JsonProperty("fileMetadata", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, string>? FileMetadata { get; set; }

    /// <summary>
    /// Gets or sets the ETag for concurrency control.
    /// </summary>
    [JsonProperty("etag", NullValueHandling = NullValueHandling.Ignore)]
    public string? ETag { get; set; }

    /// <summary>
    /// Gets or sets the MD5 hash of the file content.
    /// </summary>
    [JsonProperty("contentMD5", NullValueHandling = NullValueHandling.Ignore)]
    public string? ContentMD5 { get; set; }

    /// <summary>
    /// Gets or sets the content encoding of the file.
    /// </summary>
    [JsonProperty("contentEncoding", NullValueHandling = NullValueHandling.Ignore)]
    public string? ContentEncoding { get; set; }

    /// <summary>
    /// Gets or sets the content language of the file.
    /// </summary>
    [JsonProperty("contentLanguage", NullValueHandling = NullValueHandling.Ignore)]
    public string? ContentLanguage { get; set; }

    /// <summary>
    /// Gets or sets the content disposition of the file.
    /// </summary>
    [JsonProperty("contentDisposition", NullValueHandling = NullValueHandling.Ignore)]
    public string? ContentDisposition { get; set; }

    /// <summary>
    /// Gets or sets the cache control directive of the file.
    /// </summary>
    [JsonProperty("cacheControl", NullValueHandling = NullValueHandling.Ignore)]
    public string? CacheControl { get; set; }

    /// <summary>
    /// Gets or sets the enabled protocols (SMB or NFS).
    /// </summary>
    [JsonProperty("enabledProtocols", NullValueHandling = NullValueHandling.Ignore)]
    public string? EnabledProtocols { get; set; }

    /// <summary>
    /// Gets or sets the root squash setting for NFS.
    /// </summary>
    [JsonProperty("rootSquash", NullValueHandling = NullValueHandling.Ignore)]
    public string? RootSquash { get; set; }

    /// <summary>
    /// Gets or sets the lease status of the share/file (e.g., 'Unlocked', 'Locked').
    /// </summary>
    [JsonProperty("leaseStatus", NullValueHandling = NullValueHandling.Ignore)]
    public string? LeaseStatus { get; set; }

    /// <summary>
    /// Gets or sets the lease state (e.g., 'Available', 'Leased', 'Breaking', 'Broken').
    /// </summary>
    [JsonProperty("leaseState", NullValueHandling = NullValueHandling.Ignore)]
    public string? LeaseState { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the share/file is leased.
    /// </summary>
    [JsonProperty("isLeased", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsLeased { get; set; }

    /// <summary>
    /// Gets or sets the lease duration of the share/file.
    /// </summary>
    [JsonProperty("leaseDuration", NullValueHandling = NullValueHandling.Ignore)]
    public string? LeaseDuration { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether soft delete is enabled for the share.
    /// </summary>
    [JsonProperty("isSoftDeleteEnabled", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsSoftDeleteEnabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the share/file is soft-deleted.
    /// </summary>
    [JsonProperty("isDeleted", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsDeleted { get; set; }

    /// <summary>
    /// Gets or sets the soft delete timestamp.
    /// </summary>
    [JsonProperty("deletedTime", NullValueHandling = NullValueHandling.Ignore)]
    public DateTimeOffset? DeletedTime { get; set; }

    /// <summary>
    /// Gets or sets the remaining retention days for soft-deleted share/file.
    /// </summary>
    [JsonProperty("remainingRetentionDays", NullValueHandling = NullValueHandling.Ignore)]
    public int? RemainingRetentionDays { get; set; }

    /// <summary>
    /// Gets or sets the version identifier of the blob.
    /// </summary>
    [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
    public string? Version { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this is a snapshot.
    /// </summary>
    [JsonProperty("isSnapshot", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsSnapshot { get; set; }

    /// <summary>
    /// Gets or sets the snapshot timestamp.
    /// </summary>
    [JsonProperty("snapshotTime", NullValueHandling = NullValueHandling.Ignore)]
    public DateTimeOffset? SnapshotTime { get; set; }

    // Monitoring Configuration Properties

    /// <summary>
    /// Gets or sets the file count warning threshold.
    /// </summary>
    [JsonProperty("fileCountWarningThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public long? FileCountWarningThreshold { get; set; }

    /// <summary>
    /// Gets or sets the file count error threshold.
    /// </summary>
    [JsonProperty("fileCountErrorThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public long? FileCountErrorThreshold { get; set; }

    /// <summary>
    /// Gets or sets the file age warning threshold.
    /// </summary>
    [JsonProperty("fileAgeWarningThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public TimeSpan? FileAgeWarningThreshold { get; set; }

    /// <summary>
    /// Gets or sets the file age error threshold.
    /// </summary>
    [JsonProperty("fileAgeErrorThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public TimeSpan? FileAgeErrorThreshold { get; set; }

    /// <summary>
    /// Gets or sets the total size warning threshold in bytes.
    /// </summary>
    [JsonProperty("sizeWarningThresholdBytes", NullValueHandling = NullValueHandling.Ignore)]
    public long? SizeWarningThresholdBytes { get; set; }

    /// <summary>
    /// Gets or sets the total size error threshold in bytes.
    /// </summary>
    [JsonProperty("sizeErrorThresholdBytes", NullValueHandling = NullValueHandling.Ignore)]
    public long? SizeErrorThresholdBytes { get; set; }

    /// <summary>
    /// Gets or sets whether file count is above warning threshold.
    /// </summary>
    [JsonProperty("isFileCountWarning", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsFileCountWarning { get; set; }

    /// <summary>
    /// Gets or sets whether file count is above error threshold.
    /// </summary>
    [JsonProperty("isFileCountError", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsFileCountError { get; set; }

    /// <summary>
    /// Gets or sets whether oldest file age is above warning threshold.
    /// </summary>
    [JsonProperty("isFileAgeWarning", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsFileAgeWarning { get; set; }

    /// <summary>
    /// Gets or sets whether oldest file age is above error threshold.
    /// </summary>
    [JsonProperty("isFileAgeError", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsFileAgeError { get; set; }

    /// <summary>
    /// Gets or sets whether total size is above warning threshold.
    /// </summary>
    [JsonProperty("isSizeWarning", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsSizeWarning { get; set; }

    /// <summary>
    /// Gets or sets whether total size is above error threshold.
    /// </summary>
    [JsonProperty("isSizeError", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsSizeError { get; set; }

    /// <summary>
    /// Gets or sets the monitoring/status code.
    /// </summary>
    [JsonProperty("statusCode", NullValueHandling = NullValueHandling.Ignore)]
    public int StatusCode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the component is configured.
    /// </summary>
    [JsonProperty("isConfigured", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsConfigured { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether monitoring is enabled for this item.
    /// </summary>
    [JsonProperty("isMonitoringEnabled", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsMonitoringEnabled { get; set; } = true;

    /// <summary>
    /// Creates a FileDetailsViewModel from Azure SDK data for share-level details.
    /// </summary>
    public static FileDetailsViewModel FromShareData(
        string shareName,
        string storageAccountName,
        long fileCount = 0,
        DateTimeOffset? oldestFileTimestamp = null,
        long totalSizeBytes = 0)
    {
        // One clock read serves both the age calculation and LastUpdated, so the displayed age and
        // the update stamp agree exactly; reading UtcNow twice could leave them a few ticks apart.
        var now = DateTimeOffset.UtcNow;
        // Age is null when no timestamp is given, which later makes EvaluateStatus skip the age
        // checks entirely. A timestamp later than now gives a negative age rather than null.
        var oldestFileAge = oldestFileTimestamp.HasValue ? now - oldestFileTimestamp.Value : (TimeSpan?)null;

        // Only share-level fields are filled here; FileSizeBytes stays null and thresholds stay
        // unset, so EvaluateStatus on this result yields OK until thresholds are assigned.
        var viewModel = new FileDetailsViewModel
        {
            ShareName = shareName,
            Name = shareName,
            StorageAccountName = storageAccountName,
            FileCount = fileCount,
            OldestFileTimestamp = oldestFileTimestamp,
            OldestFileAge = oldestFileAge,
            OldestFileAgeDisplay = FormatTimeSpan(oldestFileAge),
            TotalSizeBytes = totalSizeBytes,
            TotalSizeDisplay = FormatBytes(totalSizeBytes),
            LastUpdated = now,
            ResourceType = "Microsoft.Storage/storageAccounts/fileServices/shares"
        };

        // Status and StatusCode are not evaluated here; callers must set thresholds and call
        // EvaluateStatus to get a Warning or Error.
        return viewModel;
    }

    /// <summary>
    /// Creates a FileDetailsViewModel from Azure SDK data for individual file details.
    /// </summary>
    public static FileDetailsViewModel FromFileData(
        string shareName,
        string fileName,
        string storageAccountName,
        long fileSizeBytes = 0,
        string? contentType = null,
        string? directoryPath = null,
        DateTimeOffset? lastModified = null)
    {
        // File-level rows leave FileCount and TotalSizeBytes at zero, so size and count thresholds
        // on this object compare against zero, not the file size.
        var viewModel = new FileDetailsViewModel
        {
            ShareName = shareName,
            FileName = fileName,
            Name = fileName,
            StorageAccountName = storageAccountName,
            DirectoryPath = directoryPath,
            FileSizeBytes = fileSizeBytes,
            FileSizeDisplay = FormatBytes(fileSizeBytes),
            ContentType = contentType,
            LastModified = lastModified,
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.Storage/storageAccounts/fileServices/shares/files"
        };

        // The resource type ends in "/files", which is how file entries are told apart from share
        // entries elsewhere in this class.
        return viewModel;
    }

    /// <summary>
    /// Creates an empty FileDetailsViewModel (no files).
    /// </summary>
    public static FileDetailsViewModel Empty()
    {
        // No name, account or LastUpdated is set; the result only carries zero counts and an OK
        // status.
        return new FileDetailsViewModel
        {
            FileCount = 0,
            TotalSizeBytes = 0,
            StatusCode = 0, // OK
            Status = "OK"
        };
    }

    /// <summary>
    /// Creates an error FileDetailsViewModel.
    /// </summary>
    public static FileDetailsViewModel WithError(string shareName, string storageAccountName, string errorMessage)
    {
        // StatusCode 2 matches the Error value EvaluateStatus assigns, so error objects sort and
        // filter the same as threshold errors. Calling EvaluateStatus afterwards would overwrite
        // this with a threshold result.
        return new FileDetailsViewModel
        {
            ShareName = shareName,
            Name = shareName,
            StorageAccountName = storageAccountName,
            HasError = true,
            ErrorMessage = errorMessage,
            StatusCode = 2, // Error
            Status = "Error",
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.Storage/storageAccounts/fileServices/shares"
        };
    }

    /// <summary>
    /// Creates a FileDetailsViewModel from a FileRowViewModel.
    /// </summary>
    public static FileDetailsViewModel FromRow(FileRowViewModel row)
    {
        // This copy does not carry quota display text, metadata, URIs or soft-delete fields,
        // because the row type has none of them; those stay null or false here.
        return new FileDetailsViewModel
        {
            ShareName = row.ShareName,
            FileName = row.FileName,
            Name = row.Name,
            DirectoryPath = row.DirectoryPath,
            StorageAccountName = row.StorageAccountName,
            FileCount = row.FileCount,
            TotalSizeBytes = row.TotalSizeBytes,
            TotalSizeDisplay = row.TotalSizeDisplay,
            FileSizeBytes = row.FileSizeBytes,
            FileSizeDisplay = row.FileSizeDisplay,
            ContentType = row.ContentType,
            QuotaInGB = row.QuotaInGB,
            UsedCapacityBytes = row.UsedCapacityBytes,
            QuotaUsagePercent = row.QuotaUsagePercent,
            AccessTier = row.AccessTier,
            LastModified = row.LastModified,
            CreatedOn = row.CreatedOn,
            OldestFileTimestamp = row.OldestFileTimestamp,
            OldestFileAge = row.OldestFileAge,
            OldestFileAgeDisplay = row.OldestFileAgeDisplay,
            EnabledProtocols = row.EnabledProtocols,
            RootSquash = row.RootSquash,
            LeaseStatus = row.LeaseStatus,
            LeaseState = row.LeaseState,
            IsLeased = row.IsLeased,
            FileCountWarningThreshold = row.FileCountWarningThreshold,
            FileCountErrorThreshold = row.FileCountErrorThreshold,
            FileAgeWarningThreshold = row.FileAgeWarningThreshold,
            FileAgeErrorThreshold = row.FileAgeErrorThreshold,
            SizeWarningThresholdBytes = row.SizeWarningThresholdBytes,
            SizeErrorThresholdBytes = row.SizeErrorThresholdBytes,
            IsFileCountWarning = row.IsFileCountWarning,
            IsFileCountError = row.IsFileCountError,
            IsFileAgeWarning = row.IsFileAgeWarning,
            IsFileAgeError = row.IsFileAgeError,
            IsSizeWarning = row.IsSizeWarning,
            IsSizeError = row.IsSizeError,
            ResourceId = row.ResourceId,
            SubscriptionId = row.SubscriptionId,
            ResourceGroupName = row.ResourceGroup,
            Location = row.Region,
            StatusCode = row.StatusCode,
            Status = row.Status,
            HasError = row.HasError,
            ErrorMessage = row.ErrorMessage,
            LastUpdated = row.LastUpdated,
            ResourceType = row.FileName != null ? "Microsoft.Storage/storageAccounts/fileServices/shares/files" : "Microsoft.Storage/storageAccounts/fileServices/shares"
        };
    }

    /// <summary>
    /// Evaluates threshold breaches and sets warning/error flags and status code.
    /// </summary>
    public void EvaluateStatus()
    {
        // Reset flags
        IsFileCountWarning = false;
        // Flags are cleared first so a repeated evaluation after thresholds change cannot keep a
        // stale breach.
        IsFileCountError = false;
        IsFileAgeWarning = false;
        IsFileAgeError = false;
        IsSizeWarning = false;
        IsSizeError = false;

        // Check file count thresholds (error takes precedence)
        if (FileCountErrorThreshold.HasValue && FileCount >= FileCountErrorThreshold.Value)
        {
            IsFileCountError = true;
        }
        else if (FileCountWarningThreshold.HasValue && FileCount >= FileCountWarningThreshold.Value)
        {
            IsFileCountWarning = true;
        }

        // Check file age thresholds (error takes precedence)
        if (OldestFileAge.HasValue)
        {
            // Error is tested before warning so one metric sets at most one of its two flags; a
            // warning threshold above the error threshold is never reached once the error fires.
            if (FileAgeErrorThreshold.HasValue && OldestFileAge.Value >= FileAgeErrorThreshold.Value)
            {
                IsFileAgeError = true;
            }
            else if (FileAgeWarningThreshold.HasValue && OldestFileAge.Value >= FileAgeWarningThreshold.Value)
            {
                IsFileAgeWarning = true;
            }
        }

        // Check size thresholds (error takes precedence)
        if (SizeErrorThresholdBytes.HasValue && TotalSizeBytes >= SizeErrorThresholdBytes.Value)
        {
            IsSizeError = true;
        }
        else if (SizeWarningThresholdBytes.HasValue && TotalSizeBytes >= SizeWarningThresholdBytes.Value)
        {
            IsSizeWarning = true;
        }

        // Set status code and text based on flags
        if (IsFileCountError || IsFileAgeError || IsSizeError)
        {
            StatusCode = 2;
            Status = "Error";
        }
        else if (IsFileCountWarning || IsFileAgeWarning || IsSizeWarning)
        {
            StatusCode = 1;
            Status = "Warning";
        }
        else
        {
            StatusCode = 0;
            Status = "OK";
        }
    }

    /// <summary>
    /// Formats TimeSpan as human-readable string.
    /// </summary>
    private static string? FormatTimeSpan(TimeSpan? timeSpan)
    {
        // A missing age yields null rather than "0s", so the display field is omitted from JSON by
        // NullValueHandling.Ignore.
        if (!timeSpan.HasValue)
            return null;

        var ts = timeSpan.Value;

        // Units are truncated, not rounded: 1 day 23 h 59 m shows as "1d 23h"; 90 minutes shows as
        // "1h 30m". Negative ages fall through to the seconds branch.
        if (ts.TotalDays >= 1)
            return $"{(int)ts.TotalDays}d {ts.Hours}h";
        if (ts.TotalHours >= 1)
            return $"{(int)ts.TotalHours}h {ts.Minutes}m";
        if (ts.TotalMinutes >= 1)
            return $"{(int)ts.TotalMinutes}m {ts.Seconds}s";

        return $"{(int)ts.TotalSeconds}s";
    }

    /// <summary>
    /// Formats bytes as human-readable string.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        // Units step by 1024 and stop at PB, so larger values stay in PB with a big number.
        string[] sizes = ["B", "KB", "MB", "GB", "TB", "PB"];
        double size = bytes;
        int order = 0;

        // Example: 2,684,354,560 bytes divides three times to 2.5, giving "2.5 GB"; 1023 bytes
        // stays "1023 B".
        while (size >= 1024 && order < sizes.Length - 1)
        {
            order++;
            size /= 1024;
        }

        // Whole bytes print with no decimals; scaled units keep up to two, dropping trailing zeros
        // ("1 KB", not "1.00 KB").
        return order == 0 ? $"{size:0} {sizes[order]}" : $"{size:0.##} {sizes[order]}";
    }
}

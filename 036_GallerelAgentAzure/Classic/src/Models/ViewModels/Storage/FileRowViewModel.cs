using Newtonsoft.Json;

using System;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Agent.Azure.Models.ViewModels.Storage;

/// <summary>
/// Row view model for Azure File Share overview table.
/// Extends RowItemBase to provide file share-specific metrics for dashboard display.
/// </summary>
public class FileRowViewModel : RowItemBase
{
    /// <summary>
    /// Gets or sets the file share name (primary identifier).
    /// </summary>
    [Required]
    [JsonProperty("ShareName", NullValueHandling = NullValueHandling.Ignore)]
    public string? ShareName { get; set; }

    /// <summary>
    /// Gets or sets the file name (for FileShareItem compatibility).
    /// </summary>
    [JsonProperty("FileName", NullValueHandling = NullValueHandling.Ignore)]
    public string? FileName { get; set; }

    /// <summary>
    /// Gets or sets the directory path (for FileShareItem compatibility).
    /// Empty string indicates root directory.
    /// </summary>
    [JsonProperty("DirectoryPath", NullValueHandling = NullValueHandling.Ignore)]
    public string? DirectoryPath { get; set; }

    /// <summary>
    /// Gets or sets the storage account name.
    /// </summary>
    [JsonProperty("StorageAccountName", NullValueHandling = NullValueHandling.Ignore)]
    public string? StorageAccountName { get; set; }

    /// <summary>
    /// Gets or sets the total number of files in the share.
    /// </summary>
    [JsonProperty("FileCount", NullValueHandling = NullValueHandling.Ignore)]
    public long FileCount { get; set; }

    /// <summary>
    /// Gets or sets the total size of all files in bytes.
    /// </summary>
    [JsonProperty("TotalSizeBytes", NullValueHandling = NullValueHandling.Ignore)]
    public long TotalSizeBytes { get; set; }

    /// <summary>
    /// Gets or sets the total size as human-readable string.
    /// </summary>
    [JsonProperty("TotalSizeDisplay", NullValueHandling = NullValueHandling.Ignore)]
    public string? TotalSizeDisplay { get; set; }

    /// <summary>
    /// Gets or sets the file size in bytes (for FileShareItem compatibility).
    /// </summary>
    [JsonProperty("FileSizeBytes", NullValueHandling = NullValueHandling.Ignore)]
    public long? FileSizeBytes { get; set; }

    /// <summary>
    /// Gets or sets the file size as human-readable string (for FileShareItem compatibility).
    /// </summary>
    [JsonProperty("FileSizeDisplay", NullValueHandling = NullValueHandling.Ignore)]
    public string? FileSizeDisplay { get; set; }

    /// <summary>
    /// Gets or sets the file content type (for FileShareItem compatibility).
    /// </summary>
    [JsonProperty("ContentType", NullValueHandling = NullValueHandling.Ignore)]
    public string? ContentType { get; set; }

    /// <summary>
    /// Gets or sets the share quota in gibibytes.
    /// </summary>
    [JsonProperty("QuotaInGB", NullValueHandling = NullValueHandling.Ignore)]
    public int? QuotaInGB { get; set; }

    /// <summary>
    /// Gets or sets the current used capacity in bytes.
    /// </summary>
    [JsonProperty("UsedCapacityBytes", NullValueHandling = NullValueHandling.Ignore)]
    public long? UsedCapacityBytes { get; set; }

    /// <summary>
    /// Gets or sets the quota usage percentage (0-100+).
    /// </summary>
    [JsonProperty("QuotaUsagePercent", NullValueHandling = NullValueHandling.Ignore)]
    public double? QuotaUsagePercent { get; set; }

    /// <summary>
    /// Gets or sets the access tier (for FileShareItem compatibility).
    /// </summary>
    [JsonProperty("AccessTier", NullValueHandling = NullValueHandling.Ignore)]
    public string? AccessTier { get; set; }

    /// <summary>
    /// Gets or sets the last modified timestamp.
    /// </summary>
    [JsonProperty("LastModified", NullValueHandling = NullValueHandling.Ignore)]
    public DateTimeOffset? LastModified { get; set; }

    /// <summary>
    /// Gets or sets the creation time.
    /// </summary>
    [JsonProperty("CreatedOn", NullValueHandling = NullValueHandling.Ignore)]
    public DateTimeOffset? CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the oldest file timestamp in the share.
    /// </summary>
    [JsonProperty("OldestFileTimestamp", NullValueHandling = NullValueHandling.Ignore)]
    public DateTimeOffset? OldestFileTimestamp { get; set; }

    /// <summary>
    /// Gets or sets the age of the oldest file in the share.
    /// </summary>
    [JsonProperty("OldestFileAge", NullValueHandling = NullValueHandling.Ignore)]
    public TimeSpan? OldestFileAge { get; set; }

    /// <summary>
    /// Gets or sets the oldest file age as human-readable string.
    /// </summary>
    [JsonProperty("OldestFileAgeDisplay", NullValueHandling = NullValueHandling.Ignore)]
    public string? OldestFileAgeDisplay { get; set; }

    /// <summary>
    /// Gets or sets the enabled protocols (SMB or NFS).
    /// </summary>
    [JsonProperty("EnabledProtocols", NullValueHandling = NullValueHandling.Ignore)]
    public string? EnabledProtocols { get; set; }

    /// <summary>
    /// Gets or sets the root squash setting for NFS.
    /// </summary>
    [JsonProperty("RootSquash", NullValueHandling = NullValueHandling.Ignore)]
    public string? RootSquash { get; set; }

    /// <summary>
    /// Gets or sets the lease status (e.g., 'Unlocked', 'Locked').
    /// </summary>
    [JsonProperty("LeaseStatus", NullValueHandling = NullValueHandling.Ignore)]
    public string? LeaseStatus { get; set; }

    /// <summary>
    /// Gets or sets the lease state (e.g., 'Available', 'Leased', 'Breaking', 'Broken').
    /// </summary>
    [JsonProperty("LeaseState", NullValueHandling = NullValueHandling.Ignore)]
    public string? LeaseState { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the share is leased.
    /// </summary>
    [JsonProperty("IsLeased", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsLeased { get; set; }

    // Monitoring Configuration Properties

    /// <summary>
    /// Gets or sets the file count warning threshold.
    /// </summary>
    [JsonProperty("FileCountWarningThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public long? FileCountWarningThreshold { get; set; }

    /// <summary>
    /// Gets or sets the file count error threshold.
    /// </summary>
    [JsonProperty("FileCountErrorThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public long? FileCountErrorThreshold { get; set; }

    /// <summary>
    /// Gets or sets the file age warning threshold.
    /// </summary>
    [JsonProperty("FileAgeWarningThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public TimeSpan? FileAgeWarningThreshold { get; set; }

    /// <summary>
    /// Gets or sets the file age error threshold.
    /// </summary>
    [JsonProperty("FileAgeErrorThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public TimeSpan? FileAgeErrorThreshold { get; set; }

    /// <summary>
    /// Gets or sets the total size warning threshold in bytes.
    /// </summary>
    [JsonProperty("SizeWarningThresholdBytes", NullValueHandling = NullValueHandling.Ignore)]
    public long? SizeWarningThresholdBytes { get; set; }

    /// <summary>
    /// Gets or sets the total size error threshold in bytes.
    /// </summary>
    [JsonProperty("SizeErrorThresholdBytes", NullValueHandling = NullValueHandling.Ignore)]
    public long? SizeErrorThresholdBytes { get; set; }

    /// <summary>
    /// Gets or sets whether file count is above warning threshold.
    /// </summary>
    [JsonProperty("IsFileCountWarning", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsFileCountWarning { get; set; }

    /// <summary>
    /// Gets or sets whether file count is above error threshold.
    /// </summary>
    [JsonProperty("IsFileCountError", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsFileCountError { get; set; }

    /// <summary>
    /// Gets or sets whether oldest file age is above warning threshold.
    /// </summary>
    [JsonProperty("IsFileAgeWarning", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsFileAgeWarning { get; set; }

    /// <summary>
    /// Gets or sets whether oldest file age is above error threshold.
    /// </summary>
    [JsonProperty("IsFileAgeError", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsFileAgeError { get; set; }

    /// <summary>
    /// Gets or sets whether total size is above warning threshold.
    /// </summary>
    [JsonProperty("IsSizeWarning", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsSizeWarning { get; set; }

    /// <summary>
    /// Gets or sets whether total size is above error threshold.
    /// </summary>
    [JsonProperty("IsSizeError", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsSizeError { get; set; }

    /// <summary>
    /// Gets or sets the Azure resource ID.
    /// </summary>
    [JsonProperty("ResourceId", NullValueHandling = NullValueHandling.Ignore)]
    public string? ResourceId { get; set; }

    /// <summary>
    /// Gets or sets the subscription ID.
    /// </summary>
    [JsonProperty("SubscriptionId", NullValueHandling = NullValueHandling.Ignore)]
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the resource group name.
    /// </summary>
    [JsonProperty("ResourceGroup", NullValueHandling = NullValueHandling.Ignore)]
    public string? ResourceGroup { get; set; }

    /// <summary>
    /// Gets or sets the region/location.
    /// </summary>
    [JsonProperty("Region", NullValueHandling = NullValueHandling.Ignore)]
    public string? Region { get; set; }

    /// <summary>
    /// Creates a FileRowViewModel from Azure SDK data for share-level monitoring.
    /// </summary>
    public static FileRowViewModel FromShareData(
        string shareName,
        string storageAccountName,
        long fileCount = 0,
        DateTimeOffset? oldestFileTimestamp = null,
        long totalSizeBytes = 0)
    {
        // One UtcNow read keeps the computed age and LastUpdated on the same instant.
        var now = DateTimeOffset.UtcNow;
        // A null timestamp leaves the age null, so the age thresholds are skipped during
        // evaluation.
        var oldestFileAge = oldestFileTimestamp.HasValue ? now - oldestFileTimestamp.Value : (TimeSpan?)null;

        // Status is not evaluated here; thresholds must be assigned and EvaluateStatus called
        // before the row shows Warning or Error.
        var viewModel = new FileRowViewModel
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
            Category = "Storage - File Share",
            Icon = "fileshare"
        };

        return viewModel;
    }

    /// <summary>
    /// Creates a FileRowViewModel from Azure SDK data for individual file monitoring.
    /// </summary>
    public static FileRowViewModel FromFileData(
        string shareName,
        string fileName,
        string storageAccountName,
        long fileSizeBytes = 0,
        string? contentType = null,
        string? directoryPath = null,
        DateTimeOffset? lastModified = null)
    {
        // FileCount and TotalSizeBytes stay zero for file rows, so count and size thresholds on
        // such a row compare against zero.
        var viewModel = new FileRowViewModel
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
            Category = "Storage - File",
            Icon = "file"
        };

        return viewModel;
    }

    /// <summary>
    /// Creates an empty FileRowViewModel for when no files exist.
    /// </summary>
    public static FileRowViewModel Empty()
    {
        // The empty row has no name or category and only reports zero counts with OK.
        return new FileRowViewModel
        {
            FileCount = 0,
            TotalSizeBytes = 0,
            StatusCode = 0,
            Status = "OK"
        };
    }

    /// <summary>
    /// Creates an error FileRowViewModel.
    /// </summary>
    public static FileRowViewModel WithError(string shareName, string storageAccountName, string errorMessage)
    {
        // StatusCode 2 matches the Error code from EvaluateStatus; a later EvaluateStatus call
        // replaces it with the threshold outcome.
        return new FileRowViewModel
        {
            ShareName = shareName,
            Name = shareName,
            StorageAccountName = storageAccountName,
            HasError = true,
            ErrorMessage = errorMessage,
            StatusCode = 2,
            Status = "Error",
            LastUpdated = DateTimeOffset.UtcNow,
            Category = "Storage - File Share",
            Icon = "fileshare"
        };
    }

    /// <summary>
    /// Evaluates threshold breaches and sets warning/error flags and status code.
    /// </summary>
    public void EvaluateStatus()
    {
        // Reset flags
        IsFileCountWarning = false;
        // Clearing every flag first makes the method safe to rerun after thresholds or counts
        // change.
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
            // Age checks run only when OldestFileAge has a value, so a share with no timestamp
            // never breaches on age.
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
        if (!timeSpan.HasValue)
            return null;

        var ts = timeSpan.Value;

        // Smaller units are truncated: 25 h 40 m shows "1d 1h", 61 s shows "1m 1s".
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
        string[] sizes = ["B", "KB", "MB", "GB", "TB", "PB"];
        double size = bytes;
        int order = 0;

        // Division by 1024 stops at PB; for example 1536 bytes gives "1.5 KB".
        while (size >= 1024 && order < sizes.Length - 1)
        {
            order++;
            size /= 1024;
        }

        return order == 0 ? $"{size:0} {sizes[order]}" : $"{size:0.##} {sizes[order]}";
    }
}

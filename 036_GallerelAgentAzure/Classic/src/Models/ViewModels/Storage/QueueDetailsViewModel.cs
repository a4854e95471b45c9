using Newtonsoft.Json;

using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.ViewModels.Storage;

/// <summary>
/// Details view model for Azure Queue Storage resources.
/// Extends BaseViewModel to include both details page and table row requirements.
/// </summary>
public class QueueDetailsViewModel : BaseViewModel
{
    /// <summary>
    /// Gets or sets the queue name (UI alias for Name).
    /// </summary>
    [JsonProperty("queueName", NullValueHandling = NullValueHandling.Ignore)]
    public string? QueueName { get; set; }

    /// <summary>
    /// Gets or sets the storage account name containing this queue.
    /// </summary>
    [JsonProperty("storageAccountName", NullValueHandling = NullValueHandling.Ignore)]
    public string? StorageAccountName { get; set; }

    /// <summary>
    /// Gets or sets the approximate number of messages in the queue.
    /// </summary>
    [JsonProperty("messageCount", NullValueHandling = NullValueHandling.Ignore)]
    public int MessageCount { get; set; }

    /// <summary>
    /// Gets or sets the insertion timestamp of the oldest message in the queue.
    /// </summary>
    [JsonProperty("firstMessageInsertionTime", NullValueHandling = NullValueHandling.Ignore)]
    public DateTimeOffset? FirstMessageInsertionTime { get; set; }

    /// <summary>
    /// Gets or sets the age of the oldest message in the queue.
    /// </summary>
    [JsonProperty("oldestMessageAge", NullValueHandling = NullValueHandling.Ignore)]
    public TimeSpan? OldestMessageAge { get; set; }

    /// <summary>
    /// Gets or sets the oldest message age as human-readable string (e.g., "2h 15m").
    /// </summary>
    [JsonProperty("oldestMessageAgeDisplay", NullValueHandling = NullValueHandling.Ignore)]
    public string? OldestMessageAgeDisplay { get; set; }

    // Monitoring Configuration Properties

    /// <summary>
    /// Gets or sets the message count warning threshold.
    /// </summary>
    [JsonProperty("messageCountWarningThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public int? MessageCountWarningThreshold { get; set; }

    /// <summary>
    /// Gets or sets the message count error threshold.
    /// </summary>
    [JsonProperty("messageCountErrorThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public int? MessageCountErrorThreshold { get; set; }

    /// <summary>
    /// Gets or sets the message age warning threshold.
    /// </summary>
    [JsonProperty("messageAgeWarningThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public TimeSpan? MessageAgeWarningThreshold { get; set; }

    /// <summary>
    /// Gets or sets the message age error threshold.
    /// </summary>
    [JsonProperty("messageAgeErrorThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public TimeSpan? MessageAgeErrorThreshold { get; set; }

    /// <summary>
    /// Gets or sets whether message count is above warning threshold.
    /// </summary>
    [JsonProperty("isMessageCountWarning", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsMessageCountWarning { get; set; }

    /// <summary>
    /// Gets or sets whether message count is above error threshold.
    /// </summary>
    [JsonProperty("isMessageCountError", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsMessageCountError { get; set; }

    /// <summary>
    /// Gets or sets whether message age is above warning threshold.
    /// </summary>
    [JsonProperty("isMessageAgeWarning", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsMessageAgeWarning { get; set; }

    /// <summary>
    /// Gets or sets whether message age is above error threshold.
    /// </summary>
    [JsonProperty("isMessageAgeError", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsMessageAgeError { get; set; }

    /// <summary>
    /// Gets or sets the queue URI.
    /// </summary>
    [JsonProperty("queueUri", NullValueHandling = NullValueHandling.Ignore)]
    public string? QueueUri { get; set; }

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
    /// Gets or sets whether the queue has metadata configured.
    /// </summary>
    [JsonProperty("hasMetadata", NullValueHandling = NullValueHandling.Ignore)]
    public bool HasMetadata { get; set; }

    /// <summary>
    /// Gets or sets queue metadata key-value pairs.
    /// </summary>
    [JsonProperty("queueMetadata", NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, string>? QueueMetadata { get; set; }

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
    /// Creates a QueueDetailsViewModel from monitoring configuration data.
    /// </summary>
    public static QueueDetailsViewModel FromMonitoringData(
        string queueName,
        string storageAccountName,
        int messageCount = 0,
        DateTimeOffset? firstMessageInsertionTime = null)
    {
        // The same instant feeds the message age and LastUpdated, keeping them consistent.
        var now = DateTimeOffset.UtcNow;
        // No insertion time means no age, which turns off the age thresholds in EvaluateStatus.
        var oldestMessageAge = firstMessageInsertionTime.HasValue ? now - firstMessageInsertionTime.Value : (TimeSpan?)null;

        // Status stays unset here; EvaluateStatus must run after thresholds are assigned.
        var viewModel = new QueueDetailsViewModel
        {
            QueueName = queueName,
            Name = queueName,
            StorageAccountName = storageAccountName,
            MessageCount = messageCount,
            FirstMessageInsertionTime = firstMessageInsertionTime,
            OldestMessageAge = oldestMessageAge,
            OldestMessageAgeDisplay = FormatTimeSpan(oldestMessageAge),
            LastUpdated = now,
            ResourceType = "Microsoft.Storage/storageAccounts/queueServices/queues"
        };

        return viewModel;
    }

    /// <summary>
    /// Creates an empty QueueDetailsViewModel (no queues).
    /// </summary>
    public static QueueDetailsViewModel Empty()
    {
        return new QueueDetailsViewModel
        {
            MessageCount = 0,
            StatusCode = 0,
            Status = "OK"
        };
    }

    /// <summary>
    /// Creates an error QueueDetailsViewModel.
    /// </summary>
    public static QueueDetailsViewModel WithError(string queueName, string storageAccountName, string errorMessage)
    {
        // Status code 2 is the same value EvaluateStatus uses for Error.
        return new QueueDetailsViewModel
        {
            QueueName = queueName,
            Name = queueName,
            StorageAccountName = storageAccountName,
            HasError = true,
            ErrorMessage = errorMessage,
            StatusCode = 2,
            Status = "Error",
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.Storage/storageAccounts/queueServices/queues"
        };
    }

    /// <summary>
    /// Creates a QueueDetailsViewModel from a QueueRowViewModel.
    /// </summary>
    public static QueueDetailsViewModel FromRow(QueueRowViewModel row)
    {
        // The resource type is fixed here, unlike the file model, because queues have a single
        // level.
        return new QueueDetailsViewModel
        {
            QueueName = row.QueueName,
            Name = row.Name,
            StorageAccountName = row.StorageAccountName,
            MessageCount = row.MessageCount,
            FirstMessageInsertionTime = row.FirstMessageInsertionTime,
            OldestMessageAge = row.OldestMessageAge,
            OldestMessageAgeDisplay = row.OldestMessageAgeDisplay,
            MessageCountWarningThreshold = row.MessageCountWarningThreshold,
            MessageCountErrorThreshold = row.MessageCountErrorThreshold,
            MessageAgeWarningThreshold = row.MessageAgeWarningThreshold,
            MessageAgeErrorThreshold = row.MessageAgeErrorThreshold,
            IsMessageCountWarning = row.IsMessageCountWarning,
            IsMessageCountError = row.IsMessageCountError,
            IsMessageAgeWarning = row.IsMessageAgeWarning,
            IsMessageAgeError = row.IsMessageAgeError,
            ResourceId = row.ResourceId,
            SubscriptionId = row.SubscriptionId,
            ResourceGroupName = row.ResourceGroup,
            Location = row.Region,
            StatusCode = row.StatusCode,
            Status = row.Status,
            HasError = row.HasError,
            ErrorMessage = row.ErrorMessage,
            LastUpdated = row.LastUpdated,
            ResourceType = "Microsoft.Storage/storageAccounts/queueServices/queues"
        };
    }

    /// <summary>
    /// Evaluates threshold breaches and sets warning/error flags and status code.
    /// </summary>
    public void EvaluateStatus()
    {
        // Reset flags
        IsMessageCountWarning = false;
        // Resetting first keeps an earlier breach from surviving a re-evaluation.
        IsMessageCountError = false;
        IsMessageAgeWarning = false;
        IsMessageAgeError = false;

        // Check message count thresholds (error takes precedence)
        if (MessageCountErrorThreshold.HasValue && MessageCount >= MessageCountErrorThreshold.Value)
        {
            IsMessageCountError = true;
        }
        else if (MessageCountWarningThreshold.HasValue && MessageCount >= MessageCountWarningThreshold.Value)
        {
            IsMessageCountWarning = true;
        }

        // Check message age thresholds (error takes precedence)
        if (OldestMessageAge.HasValue)
        {
            if (MessageAgeErrorThreshold.HasValue && OldestMessageAge.Value >= MessageAgeErrorThreshold.Value)
            {
                IsMessageAgeError = true;
            }
            else if (MessageAgeWarningThreshold.HasValue && OldestMessageAge.Value >= MessageAgeWarningThreshold.Value)
            {
                IsMessageAgeWarning = true;
            }
        }

        // Set status code and text based on flags
        if (IsMessageCountError || IsMessageAgeError)
        {
            StatusCode = 2;
            Status = "Error";
        }
        else if (IsMessageCountWarning || IsMessageAgeWarning)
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

        // Truncating display: 2 h 15 m 59 s shows "2h 15m"; under a minute shows whole seconds
        // only.
        if (ts.TotalDays >= 1)
            return $"{(int)ts.TotalDays}d {ts.Hours}h";
        if (ts.TotalHours >= 1)
            return $"{(int)ts.TotalHours}h {ts.Minutes}m";
        if (ts.TotalMinutes >= 1)
            return $"{(int)ts.TotalMinutes}m {ts.Seconds}s";

        return $"{(int)ts.TotalSeconds}s";
    }
}

using Newtonsoft.Json;

using System;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Agent.Azure.Models.ViewModels.Storage;

/// <summary>
/// Row view model for Azure Queue Storage overview table.
/// Extends RowItemBase to provide queue-specific metrics for dashboard display.
/// </summary>
public class QueueRowViewModel : RowItemBase
{
    /// <summary>
    /// Gets or sets the queue name (primary identifier).
    /// </summary>
    [Required]
    [JsonProperty("QueueName", NullValueHandling = NullValueHandling.Ignore)]
    public string? QueueName { get; set; }

    /// <summary>
    /// Gets or sets the storage account name.
    /// </summary>
    [JsonProperty("StorageAccountName", NullValueHandling = NullValueHandling.Ignore)]
    public string? StorageAccountName { get; set; }

    /// <summary>
    /// Gets or sets the approximate number of messages in the queue.
    /// </summary>
    [JsonProperty("MessageCount", NullValueHandling = NullValueHandling.Ignore)]
    public int MessageCount { get; set; }

    /// <summary>
    /// Gets or sets the insertion timestamp of the oldest message in the queue.
    /// </summary>
    [JsonProperty("FirstMessageInsertionTime", NullValueHandling = NullValueHandling.Ignore)]
    public DateTimeOffset? FirstMessageInsertionTime { get; set; }

    /// <summary>
    /// Gets or sets the age of the oldest message in the queue.
    /// </summary>
    [JsonProperty("OldestMessageAge", NullValueHandling = NullValueHandling.Ignore)]
    public TimeSpan? OldestMessageAge { get; set; }

    /// <summary>
    /// Gets or sets the oldest message age as human-readable string (e.g., "2h 15m").
    /// </summary>
    [JsonProperty("OldestMessageAgeDisplay", NullValueHandling = NullValueHandling.Ignore)]
    public string? OldestMessageAgeDisplay { get; set; }

    // Monitoring Configuration Properties

    /// <summary>
    /// Gets or sets the message count warning threshold.
    /// </summary>
    [JsonProperty("MessageCountWarningThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public int? MessageCountWarningThreshold { get; set; }

    /// <summary>
    /// Gets or sets the message count error threshold.
    /// </summary>
    [JsonProperty("MessageCountErrorThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public int? MessageCountErrorThreshold { get; set; }

    /// <summary>
    /// Gets or sets the message age warning threshold.
    /// </summary>
    [JsonProperty("MessageAgeWarningThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public TimeSpan? MessageAgeWarningThreshold { get; set; }

    /// <summary>
    /// Gets or sets the message age error threshold.
    /// </summary>
    [JsonProperty("MessageAgeErrorThreshold", NullValueHandling = NullValueHandling.Ignore)]
    public TimeSpan? MessageAgeErrorThreshold { get; set; }

    /// <summary>
    /// Gets or sets whether message count is above warning threshold.
    /// </summary>
    [JsonProperty("IsMessageCountWarning", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsMessageCountWarning { get; set; }

    /// <summary>
    /// Gets or sets whether message count is above error threshold.
    /// </summary>
    [JsonProperty("IsMessageCountError", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsMessageCountError { get; set; }

    /// <summary>
    /// Gets or sets whether message age is above warning threshold.
    /// </summary>
    [JsonProperty("IsMessageAgeWarning", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsMessageAgeWarning { get; set; }

    /// <summary>
    /// Gets or sets whether message age is above error threshold.
    /// </summary>
    [JsonProperty("IsMessageAgeError", NullValueHandling = NullValueHandling.Ignore)]
    public bool IsMessageAgeError { get; set; }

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
    /// Creates a QueueRowViewModel from monitoring configuration data.
    /// </summary>
    public static QueueRowViewModel FromMonitoringData(
        string queueName,
        string storageAccountName,
        int messageCount = 0,
        DateTimeOffset? firstMessageInsertionTime = null)
    {
        // A single UtcNow read ties the age to LastUpdated.
        var now = DateTimeOffset.UtcNow;
        // The age is null without an insertion time, which skips the age checks during evaluation.
        var oldestMessageAge = firstMessageInsertionTime.HasValue ? now - firstMessageInsertionTime.Value : (TimeSpan?)null;

        // Status is not set here; EvaluateStatus must run after thresholds are assigned.
        var viewModel = new QueueRowViewModel
        {
            QueueName = queueName,
            Name = queueName,
            StorageAccountName = storageAccountName,
            MessageCount = messageCount,
            FirstMessageInsertionTime = firstMessageInsertionTime,
            OldestMessageAge = oldestMessageAge,
            OldestMessageAgeDisplay = FormatTimeSpan(oldestMessageAge),
            LastUpdated = now,
            Category = "Storage - Queue",
            Icon = "queue"
        };

        return viewModel;
    }

    /// <summary>
    /// Creates an empty QueueRowViewModel for when no queues exist.
    /// </summary>
    public static QueueRowViewModel Empty()
    {
        return new QueueRowViewModel
        {
            MessageCount = 0,
            StatusCode = 0,
            Status = "OK"
        };
    }

    /// <summary>
    /// Creates an error QueueRowViewModel.
    /// </summary>
    public static QueueRowViewModel WithError(string queueName, string storageAccountName, string errorMessage)
    {
        // Status code 2 matches the Error value EvaluateStatus produces; rerunning it would
        // replace this status.
        return new QueueRowViewModel
        {
            QueueName = queueName,
            Name = queueName,
            StorageAccountName = storageAccountName,
            HasError = true,
            ErrorMessage = errorMessage,
            StatusCode = 2,
            Status = "Error",
            LastUpdated = DateTimeOffset.UtcNow,
            Category = "Storage - Queue",
            Icon = "queue"
        };
    }

    /// <summary>
    /// Evaluates threshold breaches and sets warning/error flags and status code.
    /// </summary>
    public void EvaluateStatus()
    {
        // Reset flags
        IsMessageCountWarning = false;
        // Clearing flags first makes repeated evaluation give the same result for the same inputs.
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
    /// Formats TimeSpan as human-readable string (e.g., "2h 15m", "45s").
    /// </summary>
    private static string? FormatTimeSpan(TimeSpan? timeSpan)
    {
        if (!timeSpan.HasValue)
            return null;

        var ts = timeSpan.Value;

        // Larger units truncate the remainder: 3 days 5 h 50 m shows "3d 5h".
        if (ts.TotalDays >= 1)
            return $"{(int)ts.TotalDays}d {ts.Hours}h";
        if (ts.TotalHours >= 1)
            return $"{(int)ts.TotalHours}h {ts.Minutes}m";
        if (ts.TotalMinutes >= 1)
            return $"{(int)ts.TotalMinutes}m {ts.Seconds}s";

        return $"{(int)ts.TotalSeconds}s";
    }
}

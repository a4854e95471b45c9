using System;
using System.Collections.Generic;
using System.Globalization;
using Gallerel.Agent.Azure.Models;

namespace Gallerel.Agent.Azure.Models.ViewModels.EventHub;

/// <summary>
/// View model for Azure Event Hub resources.
/// Inherits from BaseViewModel and provides properties specific to Event Hub monitoring and management.
/// </summary>
public class EventHubViewModel : BaseViewModel
{
    /// <summary>
    /// Gets or sets the name of the Event Hub.
    /// This is identical to the Name property but provided for explicit Event Hub context.
    /// </summary>
    /// <example>gallerel-topic</example>
    public string EventHubName { get; set; }

    /// <summary>
    /// Gets or sets the name of the parent Event Hubs namespace.
    /// </summary>
    /// <example>gallerel-namespace</example>
    public string NamespaceName { get; set; }

    /// <summary>
    /// Gets or sets the number of partitions in the Event Hub.
    /// </summary>
    /// <example>4</example>
    public int PartitionCount { get; set; }

    /// <summary>
    /// Gets or sets the partition IDs as a formatted display string.
    /// </summary>
    /// <example>4 partitions</example>
    public string PartitionDisplay { get; set; }

    /// <summary>
    /// Gets or sets the list of partition identifiers.
    /// </summary>
    /// <example>["0", "1", "2", "3"]</example>
    public List<string> PartitionIds { get; set; } = new();

    /// <summary>
    /// Gets or sets the message retention period in days.
    /// </summary>
    /// <example>7</example>
    public long? MessageRetentionInDays { get; set; }

    /// <summary>
    /// Gets or sets the message retention period as a display string.
    /// </summary>
    /// <example>7 days</example>
    public string MessageRetentionDisplay { get; set; }

    /// <summary>
    /// Gets or sets the number of consumer groups on the Event Hub.
    /// </summary>
    /// <example>3</example>
    public int ConsumerGroupCount { get; set; }

    /// <summary>
    /// Gets or sets the consumer group names.
    /// </summary>
    /// <example>["$Default", "gallerel-consumer"]</example>
    public List<string> ConsumerGroups { get; set; } = new();

    /// <summary>
    /// Gets or sets whether Capture is enabled for this Event Hub.
    /// </summary>
    /// <example>false</example>
    public bool? CaptureEnabled { get; set; }

    /// <summary>
    /// Gets or sets the capture destination details if enabled.
    /// </summary>
    /// <example>Azure Blob Storage</example>
    public string CaptureDestination { get; set; }

    /// <summary>
    /// Gets or sets the capture encoding format if enabled.
    /// </summary>
    /// <example>Avro</example>
    public string CaptureEncoding { get; set; }

    /// <summary>
    /// Gets or sets the capture interval in seconds.
    /// </summary>
    /// <example>300</example>
    public int? CaptureIntervalInSeconds { get; set; }

    /// <summary>
    /// Gets or sets the capture size limit in bytes.
    /// </summary>
    /// <example>314572800</example>
    public int? CaptureSizeLimitInBytes { get; set; }

    /// <summary>
    /// Gets or sets the capture display string for UI.
    /// </summary>
    /// <example>Enabled (Azure Blob Storage)</example>
    public string CaptureDisplay { get; set; }

    /// <summary>
    /// Gets or sets the creation time in UTC.
    /// </summary>
    /// <example>2024-01-15T08:30:00Z</example>
    public DateTimeOffset? CreatedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the last updated time in UTC.
    /// </summary>
    /// <example>2024-06-01T12:00:00Z</example>
    public DateTimeOffset? UpdatedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets whether the Event Hub is active and healthy.
    /// </summary>
    /// <example>true</example>
    public bool IsActive { get; set; }

    /// <summary>
    /// Gets or sets whether the Event Hub is degraded or has issues.
    /// </summary>
    /// <example>false</example>
    public bool IsDegraded { get; set; }

    /// <summary>
    /// Gets or sets the status code indicating Event Hub health.
    /// </summary>
    /// <remarks>
    /// Status Codes:
    /// 0 = Healthy/Active (Event Hub is running normally)
    /// 1 = Degraded (Event Hub has issues or limited functionality)
    /// 2 = Failed/Error (Event Hub is disabled, failed, or unable to accept events)
    /// </remarks>
    /// <example>0</example>
    public int StatusCode { get; set; }

    /// <summary>
    /// Creates an EventHubViewModel from Event Hub properties.
    /// </summary>
    /// <param name="eventHubName">The Event Hub name</param>
    /// <param name="namespaceName">The namespace name</param>
    /// <param name="resourceGroupName">The resource group name</param>
    /// <param name="status">The Event Hub status</param>
    /// <param name="partitionCount">The number of partitions</param>
    /// <param name="messageRetentionInDays">The message retention in days</param>
    /// <returns>An initialized EventHubViewModel</returns>
    public static EventHubViewModel FromEventHub(
        string eventHubName,
        string namespaceName,
        string resourceGroupName,
        string status = null,
        int partitionCount = 0,
        long? messageRetentionInDays = null)
    {
        // Unlike the namespace, a null or empty status counts as active here, and it is also shown
        // as "Active" below.
        var isActive = string.Equals(status, "Active", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(status, "Succeeded", StringComparison.OrdinalIgnoreCase) ||
                      string.IsNullOrEmpty(status); // Event Hubs are typically Active when created
        // A transitional state such as Creating or Updating maps to StatusCode 1.
        var isDegraded = string.Equals(status, "Degraded", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(status, "Creating", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(status, "Updating", StringComparison.OrdinalIgnoreCase);
        // Deleting counts as failed for an event hub, whereas the namespace mapping does not list
        // it, so a deleting namespace reports 0.
        var isFailed = string.Equals(status, "Disabled", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(status, "Failed", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(status, "Deleting", StringComparison.OrdinalIgnoreCase);

        // Both display strings are null for a non-positive count or retention, so the UI gets no
        // text rather than "0 partitions".
        var partitionDisplay = FormatPartitionDisplay(partitionCount);
        var retentionDisplay = FormatRetentionDisplay(messageRetentionInDays);

        // Status falls back to "Active" only when status is null; an empty string is kept as it is
        // but still counts as active.
        return new EventHubViewModel
        {
            EventHubName = eventHubName,
            Name = eventHubName,
            NamespaceName = namespaceName,
            ResourceGroupName = resourceGroupName,
            Status = status ?? "Active",
            PartitionCount = partitionCount,
            PartitionDisplay = partitionDisplay,
            MessageRetentionInDays = messageRetentionInDays,
            MessageRetentionDisplay = retentionDisplay,
            IsActive = isActive,
            IsDegraded = isDegraded,
            StatusCode = isFailed ? 2 : (isDegraded ? 1 : 0),
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.EventHub/namespaces/eventhubs"
        };
    }

    /// <summary>
    /// Creates an EventHubViewModel with detailed Event Hub information.
    /// </summary>
    public static EventHubViewModel FromEventHubDetails(
        string eventHubName,
        string namespaceName,
        string resourceGroupName,
        string status = null,
        int partitionCount = 0,
        List<string> partitionIds = null,
        long? messageRetentionInDays = null,
        int consumerGroupCount = 0,
        List<string> consumerGroups = null,
        bool? captureEnabled = null,
        string captureDestination = null,
        string captureEncoding = null,
        int? captureIntervalInSeconds = null,
        int? captureSizeLimitInBytes = null,
        DateTimeOffset? createdAtUtc = null,
        DateTimeOffset? updatedAtUtc = null)
    {
        // The base factory sets the status and display fields first, and the detail values are
        // layered on top of it.
        var viewModel = FromEventHub(eventHubName, namespaceName, resourceGroupName, status, partitionCount, messageRetentionInDays);
        // Null lists are replaced with empty ones so consumers can enumerate them without a null
        // check.
        viewModel.PartitionIds = partitionIds ?? new List<string>();
        // ConsumerGroupCount is taken as given and is not derived from the ConsumerGroups list, so
        // the two can disagree.
        viewModel.ConsumerGroupCount = consumerGroupCount;
        viewModel.ConsumerGroups = consumerGroups ?? new List<string>();
        viewModel.CaptureEnabled = captureEnabled;
        viewModel.CaptureDestination = captureDestination;
        viewModel.CaptureEncoding = captureEncoding;
        viewModel.CaptureIntervalInSeconds = captureIntervalInSeconds;
        viewModel.CaptureSizeLimitInBytes = captureSizeLimitInBytes;
        // The capture label is derived only from the enabled flag and the destination; encoding,
        // interval and size do not appear in it.
        viewModel.CaptureDisplay = FormatCaptureDisplay(captureEnabled, captureDestination);
        viewModel.CreatedAtUtc = createdAtUtc;
        viewModel.UpdatedAtUtc = updatedAtUtc;

        return viewModel;
    }

    /// <summary>
    /// Creates an empty view model for loading state.
    /// </summary>
    public static EventHubViewModel Empty()
    {
        // The placeholder reports StatusCode 0 and "OK", which looks healthy even though IsActive
        // is false.
        return new EventHubViewModel
        {
            StatusCode = 0,
            Status = "OK"
        };
    }

    /// <summary>
    /// Creates an error view model with the specified error message.
    /// </summary>
    public static EventHubViewModel WithError(string eventHubName, string namespaceName, string errorMessage)
    {
        // An error result is always StatusCode 2 with both health flags false.
        return new EventHubViewModel
        {
            EventHubName = eventHubName,
            Name = eventHubName,
            NamespaceName = namespaceName,
            HasError = true,
            ErrorMessage = errorMessage,
            StatusCode = 2,
            Status = "Error",
            IsActive = false,
            IsDegraded = false,
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.EventHub/namespaces/eventhubs"
        };
    }

    /// <summary>
    /// Creates an active Event Hub view model.
    /// </summary>
    public static EventHubViewModel Active(
        string eventHubName,
        string namespaceName,
        int partitionCount = 4,
        long? messageRetentionInDays = 7)
    {
        // The resource group is passed as null, so the result carries no ResourceGroupName.
        return FromEventHub(eventHubName, namespaceName, null, "Active", partitionCount, messageRetentionInDays);
    }

    /// <summary>
    /// Creates a disabled Event Hub view model.
    /// </summary>
    public static EventHubViewModel Disabled(string eventHubName, string namespaceName)
    {
        // "Disabled" maps to StatusCode 2.
        return FromEventHub(eventHubName, namespaceName, null, "Disabled");
    }

    /// <summary>
    /// Creates a creating/updating Event Hub view model.
    /// </summary>
    public static EventHubViewModel Creating(string eventHubName, string namespaceName)
    {
        // "Creating" maps to StatusCode 1.
        return FromEventHub(eventHubName, namespaceName, null, "Creating");
    }

    /// <summary>
    /// Creates an Event Hub view model with capture enabled.
    /// </summary>
    public static EventHubViewModel WithCapture(
        string eventHubName,
        string namespaceName,
        string captureDestination = "Azure Blob Storage",
        int partitionCount = 4)
    {
        // The arguments are positional and must follow the FromEventHubDetails signature: 7 days
        // of retention, 1 consumer group, Avro encoding, a 300-second interval and a
        // 314572800-byte size limit, which is 300 × 1024 × 1024. CaptureDisplay becomes, for
        // example, "Enabled (Azure Blob Storage)".
        return FromEventHubDetails(
            eventHubName,
            namespaceName,
            null,
            "Active",
            partitionCount,
            null,
            7,
            1,
            null,
            true,
            captureDestination,
            "Avro",
            300,
            314572800);
    }

    private static string FormatPartitionDisplay(int partitionCount)
    {
        // A zero or negative count gives null so that no label is shown.
        if (partitionCount <= 0)
        {
            return null;
        }

        // A count of 1 uses the singular; 4 gives "4 partitions".
        return partitionCount == 1 ? "1 partition" : string.Format(CultureInfo.InvariantCulture, "{0} partitions", partitionCount);
    }

    private static string FormatRetentionDisplay(long? retentionDays)
    {
        // A missing, zero or negative retention gives null.
        if (!retentionDays.HasValue || retentionDays <= 0)
        {
            return null;
        }

        // A retention of 1 gives "1 day", and 7 gives "7 days".
        return retentionDays == 1 ? "1 day" : string.Format(CultureInfo.InvariantCulture, "{0} days", retentionDays.Value);
    }

    private static string FormatCaptureDisplay(bool? captureEnabled, string captureDestination)
    {
        // A null flag is treated the same as false, so unknown capture is shown as "Disabled".
        if (!captureEnabled.HasValue || !captureEnabled.Value)
        {
            return "Disabled";
        }

        // A null or empty destination gives plain "Enabled" with no empty parentheses.
        return string.IsNullOrEmpty(captureDestination) ? "Enabled" : string.Format(CultureInfo.InvariantCulture, "Enabled ({0})", captureDestination);
    }
}

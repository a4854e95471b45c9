using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Structured evaluation result for an Azure Event Hub body.
/// Pure domain object — no dependency on Gallerel WebApis models.
/// </summary>
public class EventHubEvaluationResult
{
    /// <summary>
    /// The computed status code.
    /// 0 = OK, 1 = Warning, 2 = Error.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Short singular explanation of the evaluation result. E.g. "Event Hub Status: Active".
    /// </summary>
    public string StatusReason { get; set; } = string.Empty;

    /// <summary>
    /// The name of the Event Hub.
    /// </summary>
    public string EventHubName { get; set; }

    /// <summary>
    /// The namespace containing the Event Hub.
    /// </summary>
    public string NamespaceName { get; set; }

    /// <summary>
    /// The status of the Event Hub from Azure.
    /// Expected value: "Active" for healthy Event Hubs.
    /// </summary>
    public string Status { get; set; }

    /// <summary>
    /// True when the Event Hub is active and processing messages.
    /// </summary>
    public bool IsActive { get; set; }

    /// <summary>
    /// True when the Event Hub is disabled.
    /// </summary>
    public bool IsDisabled { get; set; }

    /// <summary>
    /// True when send operations on the Event Hub are disabled.
    /// </summary>
    public bool IsSendDisabled { get; set; }

    // -----------------------------------------------------------------------
    // Factory methods — keep evaluation code concise at the call site.
    // -----------------------------------------------------------------------

    /// <summary>Returns an OK result with the supplied Event Hub status.</summary>
    public static EventHubEvaluationResult Ok(string eventHubName, string namespaceName, string status) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.OK,
            StatusReason = "Event Hub is active",
            EventHubName = eventHubName,
            NamespaceName = namespaceName,
            Status = status,
            IsActive = true,
            IsDisabled = false,
            IsSendDisabled = false
        };

    /// <summary>Returns a WARNING result with the Event Hub status.</summary>
    public static EventHubEvaluationResult Warning(string reason, string eventHubName, string namespaceName, string status, bool isDisabled = false, bool isSendDisabled = false) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.WARNING,
            StatusReason = reason,
            EventHubName = eventHubName,
            NamespaceName = namespaceName,
            Status = status,
            IsActive = false,
            IsDisabled = isDisabled,
            IsSendDisabled = isSendDisabled
        };

    /// <summary>Returns an ERROR result with the Event Hub status.</summary>
    public static EventHubEvaluationResult Error(string reason, string eventHubName, string namespaceName, string status, bool isDisabled = false, bool isSendDisabled = false) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.ERROR,
            StatusReason = reason,
            EventHubName = eventHubName,
            NamespaceName = namespaceName,
            Status = status,
            IsActive = false,
            IsDisabled = isDisabled,
            IsSendDisabled = isSendDisabled
        };
}

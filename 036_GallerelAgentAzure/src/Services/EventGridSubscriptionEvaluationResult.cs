using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Structured evaluation result for an Azure Event Grid subscription body.
/// Pure domain object — no dependency on Gallerel WebApis models.
/// </summary>
public class EventGridSubscriptionEvaluationResult
{
    /// <summary>
    /// The computed status code.
    /// 0 = OK, 1 = Warning, 2 = Error.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Short singular explanation of the evaluation result. E.g. "Event Grid Subscription provisioningState is not Succeeded".
    /// </summary>
    public string StatusReason { get; set; } = string.Empty;

    /// <summary>
    /// The name of the Event Grid Subscription.
    /// </summary>
    public string SubscriptionName { get; set; }

    /// <summary>
    /// The name of the Event Grid Topic this subscription is subscribed to.
    /// </summary>
    public string TopicName { get; set; }

    /// <summary>
    /// The provisioning state of the subscription from Azure Resource Manager.
    /// Expected value: "Succeeded" for healthy subscriptions.
    /// </summary>
    public string ProvisioningState { get; set; }

    /// <summary>
    /// True when dead-letter is enabled for the subscription.
    /// </summary>
    public bool DeadLetterEnabled { get; set; }

    /// <summary>
    /// True when the subscription is provisioned in Azure.
    /// </summary>
    public bool IsProvisioned { get; set; }

    /// <summary>
    /// True when the subscription has expired.
    /// </summary>
    public bool IsExpired { get; set; }

    /// <summary>
    /// True when the subscription is close to expiration.
    /// </summary>
    public bool IsExpiringSoon { get; set; }

    /// <summary>
    /// The number of days until the subscription will expire.
    /// </summary>
    public int? DaysUntilExpiration { get; set; }

    // -----------------------------------------------------------------------
    // Factory methods — keep evaluation code concise at the call site.
    // -----------------------------------------------------------------------

    /// <summary>Returns an OK result with the supplied subscription status.</summary>
    public static EventGridSubscriptionEvaluationResult Ok(string subscriptionName, string topicName, string provisioningState, bool deadLetterEnabled) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.OK,
            StatusReason = "Event Grid Subscription is provisioned and active",
            SubscriptionName = subscriptionName,
            TopicName = topicName,
            ProvisioningState = provisioningState,
            DeadLetterEnabled = deadLetterEnabled,
            IsProvisioned = true,
            IsExpired = false,
            IsExpiringSoon = false
        };

    /// <summary>Returns a WARNING result with the subscription status.</summary>
    public static EventGridSubscriptionEvaluationResult Warning(string reason, string subscriptionName, string topicName, string provisioningState, bool deadLetterEnabled, bool isProvisioned = true, bool isExpiringSoon = false, int? daysUntilExpiration = null) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.WARNING,
            StatusReason = reason,
            SubscriptionName = subscriptionName,
            TopicName = topicName,
            ProvisioningState = provisioningState,
            DeadLetterEnabled = deadLetterEnabled,
            IsProvisioned = isProvisioned,
            IsExpired = false,
            IsExpiringSoon = isExpiringSoon,
            DaysUntilExpiration = daysUntilExpiration
        };

    /// <summary>Returns an ERROR result with the subscription status.</summary>
    public static EventGridSubscriptionEvaluationResult Error(string reason, string subscriptionName, string topicName, string provisioningState, bool deadLetterEnabled, bool isProvisioned = false, bool isExpired = false) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.ERROR,
            StatusReason = reason,
            SubscriptionName = subscriptionName,
            TopicName = topicName,
            ProvisioningState = provisioningState,
            DeadLetterEnabled = deadLetterEnabled,
            IsProvisioned = isProvisioned,
            IsExpired = isExpired,
            IsExpiringSoon = false
        };
}

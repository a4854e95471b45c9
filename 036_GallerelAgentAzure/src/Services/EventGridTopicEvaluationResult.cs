using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Structured evaluation result for an Azure Event Grid topic body.
/// Pure domain object — no dependency on Gallerel WebApis models.
/// </summary>
public class EventGridTopicEvaluationResult
{
    /// <summary>
    /// The computed status code.
    /// 0 = OK, 1 = Warning, 2 = Error.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Short singular explanation of the evaluation result. E.g. "Event Grid Topic provisioningState is not Succeeded".
    /// </summary>
    public string StatusReason { get; set; } = string.Empty;

    /// <summary>
    /// The name of the Event Grid Topic.
    /// </summary>
    public string TopicName { get; set; }

    /// <summary>
    /// The resource group containing the topic.
    /// </summary>
    public string ResourceGroup { get; set; }

    /// <summary>
    /// The provisioning state of the topic from Azure Resource Manager.
    /// Expected value: "Succeeded" for healthy topics.
    /// </summary>
    public string ProvisioningState { get; set; }

    /// <summary>
    /// The number of active subscriptions to this topic.
    /// </summary>
    public int SubscriptionCount { get; set; }

    /// <summary>
    /// True when the topic is provisioned in Azure.
    /// </summary>
    public bool IsProvisioned { get; set; }

    /// <summary>
    /// True when the topic has at least one active subscription.
    /// </summary>
    public bool HasSubscriptions { get; set; }

    // -----------------------------------------------------------------------
    // Factory methods — keep evaluation code concise at the call site.
    // -----------------------------------------------------------------------

    /// <summary>Returns an OK result with the supplied topic status.</summary>
    public static EventGridTopicEvaluationResult Ok(string topicName, string resourceGroup, string provisioningState, int subscriptionCount) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.OK,
            StatusReason = "Event Grid Topic is provisioned and has subscriptions",
            TopicName = topicName,
            ResourceGroup = resourceGroup,
            ProvisioningState = provisioningState,
            SubscriptionCount = subscriptionCount,
            IsProvisioned = true,
            HasSubscriptions = subscriptionCount > 0
        };

    /// <summary>Returns a WARNING result with the topic status.</summary>
    public static EventGridTopicEvaluationResult Warning(string reason, string topicName, string resourceGroup, string provisioningState, int subscriptionCount, bool isProvisioned = true, bool hasSubscriptions = true) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.WARNING,
            StatusReason = reason,
            TopicName = topicName,
            ResourceGroup = resourceGroup,
            ProvisioningState = provisioningState,
            SubscriptionCount = subscriptionCount,
            IsProvisioned = isProvisioned,
            HasSubscriptions = hasSubscriptions
        };

    /// <summary>Returns an ERROR result with the topic status.</summary>
    public static EventGridTopicEvaluationResult Error(string reason, string topicName, string resourceGroup, string provisioningState, int subscriptionCount, bool isProvisioned = false, bool hasSubscriptions = false) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.ERROR,
            StatusReason = reason,
            TopicName = topicName,
            ResourceGroup = resourceGroup,
            ProvisioningState = provisioningState,
            SubscriptionCount = subscriptionCount,
            IsProvisioned = isProvisioned,
            HasSubscriptions = hasSubscriptions
        };
}

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Service for evaluating Event Grid monitoring data against thresholds.
/// </summary>
public interface IEventGridEvaluationService
{
    /// <summary>
    /// Evaluates Event Grid Topic monitoring data against thresholds.
    /// </summary>
    /// <param name="topicName">The topic name.</param>
    /// <param name="resourceGroup">The resource group name.</param>
    /// <param name="provisioningState">The provisioning state.</param>
    /// <param name="subscriptionCount">The number of subscriptions.</param>
    /// <param name="clearDateTime">The optional clear date/time.</param>
    /// <returns>The evaluation result containing status and reason.</returns>
    EventGridTopicEvaluationResult EvaluateTopic(
        string topicName,
        string resourceGroup,
        string provisioningState,
        int subscriptionCount,
        DateTimeOffset? clearDateTime = null);

    /// <summary>
    /// Evaluates Event Grid Subscription monitoring data against thresholds.
    /// </summary>
    /// <param name="subscriptionName">The subscription name.</param>
    /// <param name="topicName">The topic name.</param>
    /// <param name="provisioningState">The provisioning state.</param>
    /// <param name="deadLetterEnabled">Whether dead letter is enabled.</param>
    /// <param name="expirationTimeUtc">The expiration time in UTC.</param>
    /// <param name="clearDateTime">The optional clear date/time.</param>
    /// <returns>The evaluation result containing status and reason.</returns>
    EventGridSubscriptionEvaluationResult EvaluateSubscription(
        string subscriptionName,
        string topicName,
        string provisioningState,
        bool deadLetterEnabled,
        DateTimeOffset? expirationTimeUtc = null,
        DateTimeOffset? clearDateTime = null);
}

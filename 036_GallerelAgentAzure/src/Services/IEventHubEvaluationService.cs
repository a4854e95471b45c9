namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Service for evaluating Event Hub monitoring data against thresholds.
/// </summary>
public interface IEventHubEvaluationService
{
    /// <summary>
    /// Evaluates Event Hub monitoring data against thresholds.
    /// </summary>
    /// <param name="eventHubName">The Event Hub name.</param>
    /// <param name="namespaceName">The namespace name.</param>
    /// <param name="status">The Event Hub status.</param>
    /// <param name="clearDateTime">The optional clear date/time.</param>
    /// <returns>The evaluation result containing status and reason.</returns>
    EventHubEvaluationResult EvaluateEventHub(
        string eventHubName,
        string namespaceName,
        string status,
        DateTimeOffset? clearDateTime = null);

    /// <summary>
    /// Evaluates Event Hub Namespace monitoring data against thresholds.
    /// </summary>
    /// <param name="namespaceName">The Event Hub namespace name.</param>
    /// <param name="provisioningState">The provisioning state.</param>
    /// <param name="status">The namespace status.</param>
    /// <param name="clearDateTime">The optional clear date/time.</param>
    /// <returns>The evaluation result containing status and reason.</returns>
    EventHubNamespaceEvaluationResult EvaluateNamespace(
        string namespaceName,
        string provisioningState,
        string status,
        DateTimeOffset? clearDateTime = null);
}

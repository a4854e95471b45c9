using System;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Service responsible for evaluating the availability and health status of Azure Subscriptions and Resource Groups.
/// Provides evaluation for subscription-level and resource group-level monitoring scenarios.
/// </summary>
public interface ISubscriptionEvaluationService
{
    /// <summary>
    /// Evaluates the availability and health status of an Azure Subscription.
    /// 
    /// Evaluation criteria:
    /// - Subscription state must be "Enabled" (not Disabled, Warned, PastDue, or Deleted)
    /// - Throws exception in the unlikely event that the subscription has been deleted between discovery iterations
    /// </summary>
    /// <param name="subscriptionId">ID of the Azure Subscription</param>
    /// <param name="subscriptionName">Name of the Azure Subscription</param>
    /// <param name="state">The subscription state (Enabled, Warned, PastDue, Disabled, Deleted)</param>
    /// <param name="hasException">Whether an exception was thrown during discovery</param>
    /// <param name="exceptionMessage">Exception message if evaluation failed</param>
    /// <returns>Evaluation result containing status, log text, and exception information</returns>
    SubscriptionEvaluationResult EvaluateSubscription(
        string subscriptionId,
        string subscriptionName,
        string state,
        bool hasException = false,
        string? exceptionMessage = null,
        DateTimeOffset? clearDateTime = null);

    /// <summary>
    /// Evaluates the availability and health status of an Azure Resource Group.
    /// 
    /// Evaluation criteria:
    /// - Resource Group must exist and be accessible
    /// - Provisioning state must be "Succeeded" (or acceptable state for the resource group's lifecycle)
    /// </summary>
    /// <param name="resourceGroupName">Name of the Azure Resource Group</param>
    /// <param name="subscriptionId">Subscription ID the resource group belongs to</param>
    /// <param name="exists">Whether the resource group exists and is accessible</param>
    /// <param name="provisioningState">The provisioning state of the resource group if available</param>
    /// <param name="hasException">Whether an exception was thrown during discovery</param>
    /// <param name="exceptionMessage">Exception message if evaluation failed</param>
    /// <param name="clientId">Azure Client ID for tagging purposes</param>
    /// <returns>Evaluation result containing status, log text, and exception information</returns>
    ResourceGroupEvaluationResult EvaluateResourceGroup(
        string resourceGroupName,
        string subscriptionId,
        bool exists,
        string? provisioningState = null,
        bool hasException = false,
        string? exceptionMessage = null,
        string? clientId = null,
        DateTimeOffset? clearDateTime = null);
}

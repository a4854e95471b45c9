/*
 * Maps the raw state of an Azure subscription or resource group to an OK, warning, error or
 * unavailable result. Each method checks in a fixed order: an unexpired clear time, then a lookup
 * exception, then existence or state, and the first match returns.
 */
namespace Gallerel.Agent.Azure.Services;

public class SubscriptionEvaluationService : ISubscriptionEvaluationService
{
    private const string EnabledStateValue = "Enabled";
    private const string DisabledStateValue = "Disabled";
    private const string WarnedStateValue = "Warned";
    private const string PastDueStateValue = "PastDue";
    private const string DeletedStateValue = "Deleted";
    private const string SucceededProvisioningState = "Succeeded";
    private const string FailedProvisioningState = "Failed";

    /// <summary>
    /// State comparisons ignore case, so "warned" matches Warned; a null subscriptionName falls
    /// back to the id in messages.
    /// </summary>
    public SubscriptionEvaluationResult EvaluateSubscription(
        string subscriptionId,
        string subscriptionName,
        string state,
        bool hasException = false,
        string? exceptionMessage = null,
        DateTimeOffset? clearDateTime = null)
    {
        // Check ClearDateTime first - if set and not yet reached, always return OK
        if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
        {
            // A future clear time overrides everything below, including an exception, so a
            // Disabled subscription with clearDateTime one hour ahead still returns OK.
            return SubscriptionEvaluationResult.Ok(subscriptionId, subscriptionName, state);
        }

        // Coming before the state checks, this makes the passed state irrelevant whenever the
        // lookup failed.
        if (hasException)
        {
            var displayName = subscriptionName ?? subscriptionId;
            return SubscriptionEvaluationResult.Unavailable(
                $"Failed to get subscription details for: {displayName}(Subscription Id: {subscriptionId}). Message: {exceptionMessage}",
                subscriptionId,
                subscriptionName,
                exceptionMessage);
        }

        // Disabled and Deleted give errors and Warned and PastDue give warnings, each with
        // outcomeVisibleInResultsOverviewMessage set; the Unavailable and blank-state results do
        // not pass that argument.
        if (string.Equals(state, DisabledStateValue, StringComparison.OrdinalIgnoreCase))
        {
            return SubscriptionEvaluationResult.Error(
                "Subscription is Disabled",
                subscriptionId,
                subscriptionName,
                state,
                outcomeVisibleInResultsOverviewMessage: true);
        }

        if (string.Equals(state, DeletedStateValue, StringComparison.OrdinalIgnoreCase))
        {
            return SubscriptionEvaluationResult.Error(
                $"Subscription '{subscriptionName ?? subscriptionId}' has been deleted",
                subscriptionId,
                subscriptionName,
                state,
                outcomeVisibleInResultsOverviewMessage: true);
        }

        if (string.Equals(state, WarnedStateValue, StringComparison.OrdinalIgnoreCase))
        {
            return SubscriptionEvaluationResult.Warning(
                $"Subscription '{subscriptionName ?? subscriptionId}' has a warning state - may have payment or policy issues",
                subscriptionId,
                subscriptionName,
                state,
                outcomeVisibleInResultsOverviewMessage: true);
        }

        if (string.Equals(state, PastDueStateValue, StringComparison.OrdinalIgnoreCase))
        {
            return SubscriptionEvaluationResult.Warning(
                $"Subscription '{subscriptionName ?? subscriptionId}' is past due - payment required",
                subscriptionId,
                subscriptionName,
                state,
                outcomeVisibleInResultsOverviewMessage: true);
        }

        if (string.Equals(state, EnabledStateValue, StringComparison.OrdinalIgnoreCase))
        {
            return SubscriptionEvaluationResult.Ok(subscriptionId, subscriptionName, state);
        }

        // Reached only when state matches none of the known values; a null, empty or whitespace
        // state gives a warning, while any other unrecognised value falls through to OK.
        if (string.IsNullOrWhiteSpace(state))
        {
            return SubscriptionEvaluationResult.Warning(
                $"Subscription '{subscriptionName ?? subscriptionId}' has unknown state",
                subscriptionId,
                subscriptionName,
                state);
        }

        // Other states are treated as OK
        return SubscriptionEvaluationResult.Ok(subscriptionId, subscriptionName, state);
    }

    /// <summary>
    /// Follows the same check order as EvaluateSubscription; clientId appears only in the not-found
    /// message, shown as "unknown" when null.
    /// </summary>
    public ResourceGroupEvaluationResult EvaluateResourceGroup(
        string resourceGroupName,
        string subscriptionId,
        bool exists,
        string? provisioningState = null,
        bool hasException = false,
        string? exceptionMessage = null,
        string? clientId = null,
        DateTimeOffset? clearDateTime = null)
    {
        // Check ClearDateTime first - if set and not yet reached, always return OK
        if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
        {
            return ResourceGroupEvaluationResult.Ok(resourceGroupName, subscriptionId, provisioningState);
        }

        // An exception and a missing group produce the same message with resourceExists false;
        // only the exception path passes exceptionMessage on.
        if (hasException)
        {
            return ResourceGroupEvaluationResult.Unavailable(
                $"Resource group does not exist in Azure, or it is not accessible using client {clientId ?? "unknown"}",
                resourceGroupName,
                subscriptionId,
                resourceExists: false,
                exceptionMessage: exceptionMessage);
        }

        if (!exists)
        {
            return ResourceGroupEvaluationResult.Unavailable(
                $"Resource group does not exist in Azure, or it is not accessible using client {clientId ?? "unknown"}",
                resourceGroupName,
                subscriptionId,
                resourceExists: false,
                exceptionMessage: null);
        }

        // Resource group exists - evaluate the provisioning state
        if (string.Equals(provisioningState, FailedProvisioningState, StringComparison.OrdinalIgnoreCase))
        {
            return ResourceGroupEvaluationResult.Error(
                $"Resource group '{resourceGroupName}' provisioning failed",
                resourceGroupName,
                subscriptionId,
                provisioningState,
                outcomeVisibleInResultsOverviewMessage: true);
        }

        // Once the group exists, Succeeded is the only provisioning state that yields OK;
        // "Updating" would get the not-'Succeeded' warning, and null the unknown-state warning.
        if (string.Equals(provisioningState, SucceededProvisioningState, StringComparison.OrdinalIgnoreCase))
        {
            return ResourceGroupEvaluationResult.Ok(
                resourceGroupName,
                subscriptionId,
                provisioningState);
        }

        // Other provisioning states give a warning
        if (!string.IsNullOrWhiteSpace(provisioningState))
        {
            return ResourceGroupEvaluationResult.Warning(
                $"Resource group '{resourceGroupName}' provisioning state is not 'Succeeded' (current: {provisioningState})",
                resourceGroupName,
                subscriptionId,
                provisioningState,
                outcomeVisibleInResultsOverviewMessage: true);
        }

        // Reached when provisioningState is null, empty or whitespace.
        return ResourceGroupEvaluationResult.Warning(
            $"Resource group '{resourceGroupName}' has unknown provisioning state",
            resourceGroupName,
            subscriptionId,
            provisioningState,
            outcomeVisibleInResultsOverviewMessage: true);
    }
}

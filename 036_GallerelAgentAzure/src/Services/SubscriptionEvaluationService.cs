/*
 * Maps raw subscription state strings and resource group lookup results to OK, warning, error or
 * unavailable results. Each method runs an ordered chain of checks and returns at the first one
 * that applies. An active clear window comes first in both methods and overrides every other
 * input. State values are compared ignoring case.
 */
namespace Gallerel.Agent.Azure.Services
{
	/// <summary>
	/// Service for evaluating Azure subscription and resource group status.
	/// </summary>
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
		/// Evaluates subscription logic status from subscriptionId and status text returned from the Azure API.
		/// </summary>
		/// <param name="subscriptionId">The Azure Subscription Id.</param>
		/// <param name="subscriptionName">The Azure Subscription Name.</param>
		/// <param name="state">The Azure subscription State value.</param>
		/// <param name="hasException">Indicates if an exception occurred during the call.</param>
		/// <param name="exceptionMessage">Optional exception message.</param>
		/// <param name="clearDateTime">Optional time until which unresolved errors should be cleared.</param>
		/// <returns>Evaluation result containing the appropriate message type.</returns>
		public SubscriptionEvaluationResult EvaluateSubscription(
			string subscriptionId,
			string subscriptionName,
			string state,
			bool hasException = false,
			string exceptionMessage = null,
			DateTimeOffset? clearDateTime = null)
		{
			// Clear unresolved errors if within clear window
			if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
			{
				// Until clearDateTime has passed, the result is OK even when hasException is true
				// or the state is Disabled.
				return SubscriptionEvaluationResult.Ok(subscriptionId, subscriptionName, state);
			}

			if (hasException)
			{
				// The subscription name is preferred, with the id used when the name is null. The
				// same fallback is used in the state messages below.
				string displayName = subscriptionName ?? subscriptionId;
				string errorMessage = $"Failed to get subscription details for: {displayName}(Subscription Id: {subscriptionId}). Message: {exceptionMessage}";
				return SubscriptionEvaluationResult.Unavailable(
					errorMessage,
					subscriptionId,
					subscriptionName,
					exceptionMessage);
			}

			// Disabled and Deleted both yield errors. Warned and PastDue below yield warnings with
			// the same trailing flags.
			if (string.Equals(state, DisabledStateValue, StringComparison.OrdinalIgnoreCase))
			{
				return SubscriptionEvaluationResult.Error(
					"Subscription is Disabled",
					subscriptionId,
					subscriptionName,
					state,
					true);
			}

			if (string.Equals(state, DeletedStateValue, StringComparison.OrdinalIgnoreCase))
			{
				return SubscriptionEvaluationResult.Error(
					"Subscription '" + (subscriptionName ?? subscriptionId) + "' has been deleted",
					subscriptionId,
					subscriptionName,
					state,
					true);
			}

			if (string.Equals(state, WarnedStateValue, StringComparison.OrdinalIgnoreCase))
			{
				return SubscriptionEvaluationResult.Warning(
					"Subscription '" + (subscriptionName ?? subscriptionId) + "' has a warning state - may have payment or policy issues",
					subscriptionId,
					subscriptionName,
					state,
					true,
					false);
			}

			if (string.Equals(state, PastDueStateValue, StringComparison.OrdinalIgnoreCase))
			{
				return SubscriptionEvaluationResult.Warning(
					"Subscription '" + (subscriptionName ?? subscriptionId) + "' is past due - payment required",
					subscriptionId,
					subscriptionName,
					state,
					true,
					false);
			}

			if (string.Equals(state, EnabledStateValue, StringComparison.OrdinalIgnoreCase))
			{
				return SubscriptionEvaluationResult.Ok(subscriptionId, subscriptionName, state);
			}

			// A null or blank state gives a warning. Its flags differ from the other warnings in
			// the first boolean argument.
			if (string.IsNullOrWhiteSpace(state))
			{
				return SubscriptionEvaluationResult.Warning(
					"Subscription '" + (subscriptionName ?? subscriptionId) + "' has unknown state",
					subscriptionId,
					subscriptionName,
					state,
					false,
					false);
			}

			// Any other non-blank state, for example "Suspended", is not recognized and is
			// reported as OK.
			return SubscriptionEvaluationResult.Ok(subscriptionId, subscriptionName, state);
		}

		/// <summary>
		/// Evaluates resource group logic status.
		/// </summary>
		/// <param name="resourceGroupName">The Resource Group Name.</param>
		/// <param name="subscriptionId">The Azure Subscription Id.</param>
		/// <param name="exists">Indicates if the resource group exists in Azure.</param>
		/// <param name="provisioningState">The provisioning state of the resource group.</param>
		/// <param name="hasException">Indicates if an exception occurred.</param>
		/// <param name="exceptionMessage">Optional exception message.</param>
		/// <param name="clientId">The client ID being used for the request.</param>
		/// <param name="clearDateTime">Optional time until which unresolved errors should be cleared.</param>
		/// <returns>Evaluation result containing the appropriate message type.</returns>
		public ResourceGroupEvaluationResult EvaluateResourceGroup(
			string resourceGroupName,
			string subscriptionId,
			bool exists,
			string provisioningState = null,
			bool hasException = false,
			string exceptionMessage = null,
			string clientId = null,
			DateTimeOffset? clearDateTime = null)
		{
			// Clear unresolved errors if within clear window
			if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
			{
				// As with subscriptions, the clear window overrides a missing group, an exception
				// and a failed provisioning state.
				return ResourceGroupEvaluationResult.Ok(resourceGroupName, subscriptionId, provisioningState);
			}

			// A missing group and a failed call give the same message. exceptionMessage is
			// forwarded only when hasException is true, and a null clientId is shown as "unknown".
			if (exists == false || hasException)
			{
				return ResourceGroupEvaluationResult.Unavailable(
					"Resource group does not exist in Azure, or it is not accessible using client " + (clientId ?? "unknown"),
					resourceGroupName,
					subscriptionId,
					false,
					hasException ? exceptionMessage : null);
			}

			// Failed is checked before Succeeded, and both comparisons ignore case.
			if (string.Equals(provisioningState, FailedProvisioningState, StringComparison.OrdinalIgnoreCase))
			{
				return ResourceGroupEvaluationResult.Error(
					"Resource group '" + resourceGroupName + "' provisioning failed",
					resourceGroupName,
					subscriptionId,
					provisioningState,
					true,
					false);
			}

			if (string.Equals(provisioningState, SucceededProvisioningState, StringComparison.OrdinalIgnoreCase))
			{
				return ResourceGroupEvaluationResult.Ok(resourceGroupName, subscriptionId, provisioningState);
			}

			// For other states (Invalid, Creating, etc.)
			if (!string.IsNullOrWhiteSpace(provisioningState))
			{
				return ResourceGroupEvaluationResult.Warning(
					$"Resource group '{resourceGroupName}' provisioning state is not 'Succeeded' (current: {provisioningState})",
					resourceGroupName,
					subscriptionId,
					provisioningState,
					true,
					false);
			}

			// A null or blank provisioning state on an existing group gives a warning rather than
			// OK.
			return ResourceGroupEvaluationResult.Warning(
				"Resource group '" + resourceGroupName + "' has unknown provisioning state",
				resourceGroupName,
				subscriptionId,
				provisioningState,
				true,
				false);
		}
	}
}

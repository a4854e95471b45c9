using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.Services;
/// <summary>
/// Evaluation service for Azure Event Hub and Event Hub Namespace health monitoring.
/// Implements status mapping according to snapshot fact table.
/// </summary>
public class EventHubEvaluationService : IEventHubEvaluationService
{
	/// <summary>
	/// All status and state matches in this class are case-insensitive.
	/// </summary>
	private const string ActiveStatusValue = "Active";
	private const string DisabledStatusValue = "Disabled";
	private const string SendDisabledStatusValue = "SendDisabled";
	private const string SucceededProvisioningState = "Succeeded";

	/// <summary>
	/// Evaluate Event Hub health based on status
	/// </summary>
	public EventHubEvaluationResult EvaluateEventHub(
		string eventHubName,
		string namespaceName,
		string status,
		DateTimeOffset? clearDateTime = null)
	{
		// Check if alert should be suppressed based on clearDateTime
		if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
		{
			// Suppression applies before any status check, so even a Disabled hub reports OK.
			return EventHubEvaluationResult.Ok(eventHubName, namespaceName, status);
		}

		// Status "Disabled" = disabled configuration (binding error)
		if (string.Equals(status, DisabledStatusValue, StringComparison.OrdinalIgnoreCase))
		{
			// Disabled and SendDisabled are the only Error states; Active is OK.
			return EventHubEvaluationResult.Error(
				$"Event Hub '{eventHubName}' in namespace '{namespaceName}' is disabled",
				eventHubName,
				namespaceName,
				status,
				isDisabled: true,
				isSendDisabled: false
			);
		}

		// Status "SendDisabled" = error (hub allows connections but producers are blocked)
		if (string.Equals(status, SendDisabledStatusValue, StringComparison.OrdinalIgnoreCase))
		{
			return EventHubEvaluationResult.Error(
				$"Event Hub '{eventHubName}' in namespace '{namespaceName}' has send operations disabled",
				eventHubName,
				namespaceName,
				status,
				isDisabled: false,
				isSendDisabled: true
			);
		}

		// Status "Active" = healthy
		if (string.Equals(status, ActiveStatusValue, StringComparison.OrdinalIgnoreCase))
		{
			// Any other value, including null, falls through to Warning.
			return EventHubEvaluationResult.Ok(eventHubName, namespaceName, status);
		}

		// Unknown status = warning
		return EventHubEvaluationResult.Warning(
			$"Event Hub '{eventHubName}' in namespace '{namespaceName}' has unexpected status: {status ?? "unknown"}",
			eventHubName,
			namespaceName,
			status,
			isDisabled: false,
			isSendDisabled: false
		);
	}

	/// <summary>
	/// Evaluate Event Hub Namespace health based on provisioning state and status
	/// </summary>
	public EventHubNamespaceEvaluationResult EvaluateNamespace(
		string namespaceName,
		string provisioningState,
		string status,
		DateTimeOffset? clearDateTime = null)
	{
		// Check if alert should be suppressed based on clearDateTime
		if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
		{
			return EventHubNamespaceEvaluationResult.Ok(namespaceName, provisioningState, status);
		}

		// A null provisioning state or status never matches, so null provisioning gives Warning
		// and null status gives Error.
		var provisioningSucceeded = string.Equals(provisioningState, SucceededProvisioningState, StringComparison.OrdinalIgnoreCase);
		var activeStatus = string.Equals(status, ActiveStatusValue, StringComparison.OrdinalIgnoreCase);

		// Provisioning not "Succeeded" = warning (provisioning issue)
		if (!provisioningSucceeded)
		{
			// Provisioning is checked first, so a namespace that is both not provisioned and
			// inactive yields Warning rather than Error.
			return EventHubNamespaceEvaluationResult.Warning(
				$"Event Hub Namespace '{namespaceName}' provisioning state is not 'Succeeded' (current: {provisioningState ?? "unknown"})",
				namespaceName,
				provisioningState,
				status,
				isProvisioned: false,
				isActive: activeStatus
			);
		}

		// Status not "Active" with succeeded provisioning = error (namespace offline/disabled)
		if (!activeStatus)
		{
			// Reached only when provisioning succeeded, so an inactive namespace is Error only
			// after a successful provisioning.
			return EventHubNamespaceEvaluationResult.Error(
				$"Event Hub Namespace '{namespaceName}' is not active (status: {status ?? "unknown"})",
				namespaceName,
				provisioningState,
				status,
				isProvisioned: true,
				isActive: false
			);
		}

		// All checks passed
		return EventHubNamespaceEvaluationResult.Ok(namespaceName, provisioningState, status);
	}
}

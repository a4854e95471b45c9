using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Evaluation service for Azure Event Grid Topic and Subscription health monitoring.
/// Applies status mapping according to snapshot fact table.
/// </summary>
public class EventGridEvaluationService : IEventGridEvaluationService
{
	/// <summary>
	/// Provisioning states are compared case-insensitively below, so these constants match any
	/// casing.
	/// </summary>
	private const string SucceededProvisioningState = "Succeeded";
	private const string FailedProvisioningState = "Failed";
	/// <summary>
	/// Compared with &lt;= against a rounded-up day count, so anything expiring within 7 days or
	/// less warns.
	/// </summary>
	private const int ExpirationWarningDays = 7; // Warn if subscription expires within 7 days

	/// <summary>
	/// Evaluate Event Grid Topic health based on status and subscription count
	/// </summary>
	public EventGridTopicEvaluationResult EvaluateTopic(
		string topicName,
		string resourceGroup,
		string provisioningState,
		int subscriptionCount,
		DateTimeOffset? clearDateTime = null)
	{
		// Check if alert should be suppressed based on clearDateTime
		if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
		{
			// Suppression is checked first and overrides even a Failed provisioning state.
			return EventGridTopicEvaluationResult.Ok(topicName, resourceGroup, provisioningState, subscriptionCount);
		}

		// Provisioning state "Failed" = provisioning error
		if (string.Equals(provisioningState, FailedProvisioningState, StringComparison.OrdinalIgnoreCase))
		{
			// Failed is tested before the general not-Succeeded rule so it becomes Error instead
			// of Warning.
			return EventGridTopicEvaluationResult.Error(
				$"Event Grid Topic '{topicName}' provisioning failed",
				topicName,
				resourceGroup,
				provisioningState,
				subscriptionCount,
				isProvisioned: false,
				hasSubscriptions: subscriptionCount > 0
			);
		}

		// Provisioning state not "Succeeded" = warning
		var succeeded = string.Equals(provisioningState, SucceededProvisioningState, StringComparison.OrdinalIgnoreCase);
		// A null provisioning state also lands here and is shown as "unknown".
		if (!succeeded)
		{
			return EventGridTopicEvaluationResult.Warning(
				$"Event Grid Topic '{topicName}' provisioning state is not 'Succeeded' (current: {provisioningState ?? "unknown"})",
				topicName,
				resourceGroup,
				provisioningState,
				subscriptionCount,
				isProvisioned: false,
				hasSubscriptions: subscriptionCount > 0
			);
		}

		// Zero subscriptions = warning (topic exists but no routing configured)
		if (subscriptionCount == 0)
		{
			// Reached only once provisioning has succeeded, so a topic with no subscriptions and a
			// bad state reports the state problem instead.
			return EventGridTopicEvaluationResult.Warning(
				$"Event Grid Topic '{topicName}' has no event subscriptions",
				topicName,
				resourceGroup,
				provisioningState,
				subscriptionCount: 0,
				isProvisioned: true,
				hasSubscriptions: false
			);
		}

		// All checks passed
		return EventGridTopicEvaluationResult.Ok(topicName, resourceGroup, provisioningState, subscriptionCount);
	}

	/// <summary>
	/// Evaluate Event Grid Subscription health based on provisioning state, expiration, and dead letter
	/// </summary>
	public EventGridSubscriptionEvaluationResult EvaluateSubscription(
		string subscriptionName,
		string topicName,
		string provisioningState,
		bool deadLetterEnabled,
		DateTimeOffset? expirationTimeUtc = null,
		DateTimeOffset? clearDateTime = null)
	{
		// Check if alert should be suppressed based on clearDateTime
		if (clearDateTime.HasValue && DateTimeOffset.UtcNow < clearDateTime.Value)
		{
			// Suppression overrides the failed, expired and expiring checks alike.
			return EventGridSubscriptionEvaluationResult.Ok(subscriptionName, topicName, provisioningState, deadLetterEnabled);
		}

		// Provisioning state "Failed" = provisioning error
		if (string.Equals(provisioningState, FailedProvisioningState, StringComparison.OrdinalIgnoreCase))
		{
			return EventGridSubscriptionEvaluationResult.Error(
				$"Event Grid Subscription '{subscriptionName}' on topic '{topicName}' provisioning failed",
				subscriptionName,
				topicName,
				provisioningState,
				deadLetterEnabled,
				isProvisioned: false,
				isExpired: false
			);
		}

		// Expired subscription = binding error (subscription deleted and needs recreation)
		if (expirationTimeUtc.HasValue && DateTimeOffset.UtcNow > expirationTimeUtc.Value)
		{
			// Expiry is checked before the not-Succeeded warning so an expired subscription stays
			// Error whatever its state.
			return EventGridSubscriptionEvaluationResult.Error(
				$"Event Grid Subscription '{subscriptionName}' on topic '{topicName}' has expired",
				subscriptionName,
				topicName,
				provisioningState,
				deadLetterEnabled,
				isProvisioned: true,
				isExpired: true
			);
		}

		// Provisioning state not "Succeeded" = warning
		var succeeded = string.Equals(provisioningState, SucceededProvisioningState, StringComparison.OrdinalIgnoreCase);
		if (!succeeded)
		{
			return EventGridSubscriptionEvaluationResult.Warning(
				$"Event Grid Subscription '{subscriptionName}' on topic '{topicName}' provisioning state is not 'Succeeded' (current: {provisioningState ?? "unknown"})",
				subscriptionName,
				topicName,
				provisioningState,
				deadLetterEnabled,
				isProvisioned: false,
				isExpiringSoon: false,
				daysUntilExpiration: CalculateDaysUntilExpiration(expirationTimeUtc)
			);
		}

		// Subscription expiring within threshold = warning
		if (expirationTimeUtc.HasValue)
		{
			// Expiry already in the past returned above, so the day count here is at least 0.
			var daysUntilExpiration = CalculateDaysUntilExpiration(expirationTimeUtc);
			if (daysUntilExpiration.HasValue && daysUntilExpiration.Value <= ExpirationWarningDays)
			{
				return EventGridSubscriptionEvaluationResult.Warning(
					$"Event Grid Subscription '{subscriptionName}' on topic '{topicName}' expires in {daysUntilExpiration.Value} days",
					subscriptionName,
					topicName,
					provisioningState,
					deadLetterEnabled,
					isProvisioned: true,
					isExpiringSoon: true,
					daysUntilExpiration: daysUntilExpiration
				);
			}
		}

		// No dead letter destination = warning
		if (!deadLetterEnabled)
		{
			// Dead-letter is checked last, so an expiring subscription without dead-letter reports
			// only the expiry.
			return EventGridSubscriptionEvaluationResult.Warning(
				$"Event Grid Subscription '{subscriptionName}' on topic '{topicName}' does not have dead letter destination configured",
				subscriptionName,
				topicName,
				provisioningState,
				deadLetterEnabled: false,
				isProvisioned: true,
				isExpiringSoon: false,
				daysUntilExpiration: CalculateDaysUntilExpiration(expirationTimeUtc)
			);
		}

		// All checks passed
		return EventGridSubscriptionEvaluationResult.Ok(subscriptionName, topicName, provisioningState, deadLetterEnabled);
	}

	/// <summary>
	/// Calculate days until subscription expiration
	/// </summary>
	private static int? CalculateDaysUntilExpiration(DateTimeOffset? expirationTimeUtc)
	{
		// With no expiry set, no day count is reported and the expiry warning is skipped.
		if (!expirationTimeUtc.HasValue)
		{
			return null;
		}

		var timeSpan = expirationTimeUtc.Value - DateTimeOffset.UtcNow;
		// Rounds up, so 6.2 days left reports 7 and anything under one day but still in the future
		// reports 1.
		return (int)Math.Ceiling(timeSpan.TotalDays);
	}
}

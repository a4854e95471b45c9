/*
 * Turns raw region identifiers into display names using the subscription's location list, which is
 * fetched once per subscription id and kept in a process-wide cache. GetLocationDisplayName checks
 * its inputs, fills or reads the cache, then matches the name ignoring case. Any failure is logged
 * and the raw name is returned, so lookup errors reach callers only as the unchanged name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Models.Subscriptions;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Helper for resolving the human-readable display name of an Azure region location.
/// Caches the locations list per subscription to avoid repeated API calls within a session.
/// </summary>
internal static class AzureLocationHelper
{
	/// <summary>
	/// Keyed by subscription id ignoring case. Entries are only ever added, so a fetched list stays
	/// for the life of the process.
	/// </summary>
	private static readonly ConcurrentDictionary<string, List<Location>> _locationCache =
		new(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Resolves the display name for a raw location identifier (e.g. "swedencentral" → "Sweden Central").
	/// Returns the raw name unchanged if the lookup fails or no matching location is found.
	/// </summary>
	internal static string GetLocationDisplayName(
		IAzureApiConnectionFactory connectionFactory,
		ILogger logger,
		SubscriptionSettings subscription,
		string locationName)
	{
		if (subscription == null || string.IsNullOrWhiteSpace(locationName))
		{
			return locationName;
		}

		try
		{
			// If the factory throws, nothing is stored and the next call retries. When first calls
			// run at the same time, the list may be fetched more than once, but only one list is
			// kept.
			var locations = _locationCache.GetOrAdd(
				subscription.SubscriptionId,
				subId =>
				{
					var connection = connectionFactory.CreateForSubscription(subscription);
					var manager = new Gallerel.Libraries.Azure.Managers.SubscriptionsManager(connection);
					return manager.ListLocations(subId);
				});

			var match = locations.FirstOrDefault(l =>
				string.Equals(l.Name, locationName, StringComparison.OrdinalIgnoreCase));

			if (match != null)
			{
				return match.DisplayName;
			}
		}
		catch (Exception ex)
		{
			logger.LogWarning(ex, "Failed to resolve display name for location '{LocationName}' in subscription '{SubscriptionId}'", locationName, subscription.SubscriptionId);
		}

		return locationName;
	}
}

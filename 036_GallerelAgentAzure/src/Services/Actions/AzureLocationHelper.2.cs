using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.Subscriptions;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Resolves Azure region names to human-readable display names (e.g. "swedencentral" → "Sweden Central")
/// by calling the subscription locations API and caching the result per subscription.
/// </summary>
internal static class AzureLocationHelper
{
    // Cache: subscriptionId → list of Location objects
    private static readonly ConcurrentDictionary<string, List<Location>> _locationCache =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Returns the human-readable display name for an Azure region name using the subscription locations API.
    /// Falls back to returning the raw name when resolution fails.
    /// </summary>
    internal static string GetLocationDisplayName(
        IAzureApiConnectionFactory connectionFactory,
        ILogger logger,
        SubscriptionSettings subscription,
        string locationName)
    {
        // A null subscription or blank name skips both the cache and the API call, and the input
        // comes back unchanged, null included.
        if (subscription == null || string.IsNullOrWhiteSpace(locationName))
        {
            return locationName;
        }

        try
        {
            // The key is the subscription ID, compared case-insensitively. GetOrAdd can run the
            // factory more than once when two calls race on a new key, but only one list is kept.
            // A factory that throws stores nothing, so the next call tries again.
            var locations = _locationCache.GetOrAdd(subscription.SubscriptionId, id =>
            {
                var connection = connectionFactory.CreateForSubscription(subscription);
                var manager = new SubscriptionsManager(connection);
                return manager.ListLocations(id);
            });

            // Region names are compared case-insensitively, so "SwedenCentral" and "swedencentral"
            // both match.
            var match = locations.FirstOrDefault(
                l => string.Equals(l.Name, locationName, StringComparison.OrdinalIgnoreCase));

            if (match != null)
            {
                return match.DisplayName;
            }
        }
        catch (Exception ex)
        {
            // A lookup failure is only logged. The raw name is returned instead, so the caller
            // never sees this exception.
            logger.LogWarning(ex,
                "Failed to resolve display name for location '{LocationName}' in subscription '{SubscriptionId}'",
                locationName, subscription.SubscriptionId);
        }

        // Also reached when the list has no matching region, and that case logs nothing.
        return locationName; // fallback to raw name
    }
}

using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Agent.AzureLogicApps.Services.MiddlewareServices;
using Microsoft.Extensions.Logging.Abstractions;

namespace Gallerel.Tests.AzureLogicApps;

/// <summary>
/// The rules by which the runs service leaves a workflow's runs out of logging (048's
/// LoggingExcludeFilterMatcher, built from the subscriptions of the settings).
/// </summary>
public class LoggingExcludeFilterTests
{
    [Fact]
    public void A_resource_group_with_its_own_settings_replaces_the_subscription_filters_and_the_first_matching_filter_names_the_exclusion()
    {
        var subscriptionId = Guid.NewGuid();
        var subscription = new SubscriptionSettings
        {
            Enabled = true,
            Name = "Integrations",
            SubscriptionId = subscriptionId.ToString(),
            Log = new LogSettings { LoggingExcludeFilters = [new() { Filter = "(", Description = "not a RegEx" }, new() { Filter = "^test-", Description = "test workflows" }, new() { Filter = "-dev$", Description = "dev workflows" }] },
            ResourceGroups =
            [
                new ResourceGroupSettings { Name = "rg-own", UseResourceGroupSettings = true, LoggingExcludeFilters = [new() { Filter = "^rg:rg-own/keep$", Description = "group path" }] },
                new ResourceGroupSettings { Name = "rg-none", UseResourceGroupSettings = true },
            ],
        };
        var matcher = LoggingExcludeFilterMatcher.Create([subscription], NullLogger.Instance);
        LoggingExcludeMatchResult Match(string? azureName, string? name, string resourceGroup, Guid? subscriptionAzureId = null) =>
            matcher.Match(subscriptionAzureId ?? subscriptionId, Guid.NewGuid(), azureName, name, resourceGroup, CancellationToken.None);

        // The invalid pattern is left out; the first filter that matches, without regard to case, names the exclusion.
        Assert.Equal(new LoggingExcludeMatchResult(LoggingExcludeMatchKind.Excluded, "test workflows"), Match("TEST-orders-dev", null, "rg-other"));
        // A group with its own settings is matched by its own filters alone, also on "rg:group/name".
        Assert.Equal(LoggingExcludeMatchResult.NotExcluded, Match("test-orders", null, "rg-own"));
        Assert.Equal(new LoggingExcludeMatchResult(LoggingExcludeMatchKind.Excluded, "group path"), Match(null, "keep", "RG-OWN"));
        Assert.Equal(LoggingExcludeMatchResult.NotExcluded, Match("test-orders", null, "rg-none"));
        // Without a name nothing can be checked; another subscription has no filters.
        Assert.Equal(LoggingExcludeMatchResult.Skipped, Match(" ", null, "rg-other"));
        Assert.Equal(LoggingExcludeMatchResult.NotExcluded, Match("test-orders", null, "rg-other", Guid.NewGuid()));
    }
}

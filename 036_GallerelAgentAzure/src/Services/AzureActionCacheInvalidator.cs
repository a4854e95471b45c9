using Microsoft.Extensions.Caching.Hybrid;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Centralized HybridCache tags used by the bounded Azure action read-models
/// (SearchActionSubscriptions, Search/ListActionResources, GetActionResource).
///
/// Design: in-code invalidation at the mutation seams. Every Azure action whose
/// results are served from cache belongs to a Category; connection/authentication
/// changes (Validate*/appregistration, subscription validation) additionally use
/// the global "actions" tag, which every cached Azure action read-model carries.
/// </summary>
public static class AzureActionCacheTags
{
    /// <summary>All cached Azure action reads (any action key).</summary>
    public const string AllActions = "actions";

    /// <summary>Tenant/client/secret credentials, managed identity or subscription list changed.</summary>
    public const string Subscription = "subscription";

    /// <summary>Azure Storage.</summary>
    public const string Storage = "storage";

    /// <summary>Azure App Services.</summary>
    public const string AppServices = "appservices";

    /// <summary>Azure Functions (filtered through AppServices providers).</summary>
    public const string Functions = "functions";

    /// <summary>Azure Data Factory.</summary>
    public const string DataFactory = "datafactory";

    /// <summary>Azure API Management.</summary>
    public const string ApiManagement = "apimanagement";

    /// <summary>Azure Event Hub.</summary>
    public const string EventHub = "eventhub";

    /// <summary>Azure Event Grid.</summary>
    public const string EventGrid = "eventgrid";

    /// <summary>Azure Key Vault.</summary>
    public const string KeyVault = "keyvault";

    /// <summary>Azure App Registration credentials.</summary>
    public const string AppRegistration = "appregistration";

    /// <summary>Azure certificates.</summary>
    public const string Certificate = "certificate";

    /// <summary>Azure Container Apps.</summary>
    public const string ContainerApp = "containerapp";

    /// <summary>Azure Application Insights.</summary>
    public const string ApplicationInsights = "applicationinsights";

    /// <summary>Azure Cosmos DB.</summary>
    public const string CosmosDb = "cosmosdb";

    /// <summary>
    /// Per-category tag. Lowercased so the on-cache tagging (single source, e.g.
    /// Azure:Storage) and category-invalidation responses normalize to one key.
    /// </summary>
    public static string ForCategoryFamily(string categoryFamily)
    {
        // Blank families map to a single fixed tag instead of throwing, so ForCategoryFamily
        // always returns a usable tag.
        if (string.IsNullOrWhiteSpace(categoryFamily))
        {
            return "category--";
        }

        // Trimming and lowercasing make " Storage" and "storage" produce the same tag,
        // "category-storage".
        return "category-" + categoryFamily.Trim().ToLowerInvariant();
    }
}

/// <summary>
/// Clears cached Azure action read-models when monitored Azure resources change
/// through the UI. Invalidation is best-effort: resource changes must survive even
/// if cache cleanup fails (for example during startup before hybrid cache storage
/// is initialized).
/// </summary>
public sealed class AzureActionCacheInvalidator(
    HybridCache hybridCache,
    ILogger<AzureActionCacheInvalidator> logger) : IAzureActionCacheInvalidator
{
    /// <summary>
    /// No-op for a null or empty list; exceptions from the cache propagate to the caller.
    /// </summary>
    public async ValueTask InvalidateCategoryFamiliesAsync(CancellationToken cancellationToken, params string[] categoryFamilies)
    {
        if (categoryFamilies == null || categoryFamilies.Length == 0)
        {
            return;
        }

        // Blank entries are dropped before mapping, so they never reach the blank-family tag;
        // Distinct removes duplicates created by normalizing, for example "Storage" and "storage".
        var tags = categoryFamilies
            .Where(family => !string.IsNullOrWhiteSpace(family))
            .Select(AzureActionCacheTags.ForCategoryFamily)
            .Distinct()
            .ToArray();

        // Every entry was blank, so there is nothing to remove.
        if (tags.Length == 0)
        {
            return;
        }

        // Entries carrying any of these tags are removed in a single call.
        await hybridCache.RemoveByTagAsync(tags, cancellationToken)
            .ConfigureAwait(false);

        logger.LogInformation(
            "Cleared cached Azure action read-models for categories: {Categories}",
            string.Join(", ", tags));
    }

    /// <summary>
    /// Synchronous wrapper for callers that cannot await; blocks until removal finishes and logs
    /// instead of rethrowing, so the resource change still succeeds when cache cleanup fails.
    /// </summary>
    public void InvalidateCategoryFamilies(params string[] categoryFamilies)
    {
        try
        {
            InvalidateCategoryFamiliesAsync(CancellationToken.None, categoryFamilies)
                .AsTask()
                .GetAwaiter()
                .GetResult();
        }
        catch (Exception ex)
        {
            // The raw family names are logged because the tags may not have been built when the
            // failure happened.
            logger.LogWarning(
                ex,
                "Failed to clear cached Azure action read-models for categories: {Categories}",
                string.Join(", ", categoryFamilies ?? Array.Empty<string>()));
        }
    }
}

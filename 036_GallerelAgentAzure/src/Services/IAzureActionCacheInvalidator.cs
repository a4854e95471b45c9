using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Invalidates cached resource discovery (<c>GetResourcesAsync</c>) for specific category families when tooling requests a refresh.
/// Distributed caches fan out <c>InvalidateResourcesAsync</c> so every replica drops in-memory copies.
/// </summary>
public interface IAzureActionCacheInvalidator
{
    /// <summary>
    /// Removes cached resource lists for each category family that shares the same prefix before the first <c>' - '</c>.
    /// </summary>
    /// <param name="categoryFamilies">Human-readable names aligned with per-service <c>CategoryName</c> prefixes (for example <c>Cosmos DB</c>).</param>
    ValueTask InvalidateCategoryFamiliesAsync(CancellationToken cancellationToken, params string[] categoryFamilies);

    /// <summary>
    /// Fire-and-forget convenience when the caller is synchronous.
    /// </summary>
    void InvalidateCategoryFamilies(params string[] categoryFamilies);
}

/*
 * Fetches the article security policy through GetDataService, parses the first item's data with
 * ArticleSecurityPolicyResolver, and caches the result for 30 seconds under the route string. Any
 * exception during the fetch or the parse is logged and replaced by the resolver's default policy,
 * so callers of GetAsync never see a failure from the read itself.
 */
using LazyCache;

using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

using System.Linq;

namespace Gallerel.WebClientCore.Services
{
    /// <summary>
    /// Reads the <see cref="ArticleSecurityPolicy"/> served on
    /// api/systemParameters/ArticleSecurityPolicy, caches it briefly, and returns the per-type
    /// defaults on any failure so the UI degrades to "every check on".
    /// </summary>
    /// <example>
    /// <code>
    /// var policy = await _articleSecurityPolicyService.GetAsync();
    /// </code>
    /// </example>
    public class ArticleSecurityPolicyService
    {
        private const string PolicyRoute = "api/systemParameters/ArticleSecurityPolicy";
        /// <summary>
        /// This is an absolute lifetime. Because a failed read returns the default policy instead
        /// of throwing, that default is also cached for 30 seconds, and a recovered backend is
        /// picked up only after expiry.
        /// </summary>
        private static readonly System.TimeSpan CacheDuration = System.TimeSpan.FromSeconds(30);

        private readonly GetDataService _getDataService;
        private readonly IAppCache _cache;
        private readonly ILogger<ArticleSecurityPolicyService> _logger;

        public ArticleSecurityPolicyService(GetDataService getDataService, IAppCache cache, ILogger<ArticleSecurityPolicyService> logger)
        {
            _getDataService = getDataService;
            _cache = cache;
            _logger = logger;
        }

        public Task<ArticleSecurityPolicy> GetAsync()
        {
            // The route string is also the cache key. The expiry is fixed when the call that fills
            // the cache runs, and later reads do not extend it.
            return _cache.GetOrAddAsync(PolicyRoute, ReadAsync, System.DateTimeOffset.Now.Add(CacheDuration));
        }

        private async Task<ArticleSecurityPolicy> ReadAsync()
        {
            try
            {
                ApiCollection response = await _getDataService.GetDataInApiCollection(PolicyRoute);
                // This is null when the response, collection, items or first item's data is
                // missing, and that null is passed to Resolve unchanged.
                string json = response?.Collection?.Items?.FirstOrDefault()?.Data?.ToString();

                return ArticleSecurityPolicyResolver.Resolve(json);
            }
            catch (System.Exception ex)
            {
                _logger.LogWarning(ex, "Could not read the Article security policy; every check stays on.");

                return ArticleSecurityPolicyResolver.DefaultPolicy;
            }
        }
    }
}

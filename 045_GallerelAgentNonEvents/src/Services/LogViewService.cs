/*
 * Fetches a log view definition and its display fields from a web API and keeps each result in a
 * local cache for sixty seconds, keyed by request URI and credential fingerprint. The public
 * methods build a request URI from the service root and a resolved view ID, then share one cached
 * fetch path: create an HTTP client, download the body, deserialize it and wrap it in an immutable
 * entry. The view fetch also stores the API's major version, which decides whether grouping is
 * treated as lazy. Transport failures and 401, 403 and 404 responses are rethrown as request
 * exceptions carrying a failure reason, while other statuses keep their status code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Caching.Hybrid;

using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Agent.NonEvents.Services
{
    /// <summary>
    /// Read-only fetch of a configured LogView from Gallerel WebApi.
    /// </summary>
    public class LogViewService : ILogViewService
    {
        /// <summary>
        /// Every entry written by this service carries this tag, so a tag-based removal in the
        /// cache evicts all cached views and field lists together.
        /// </summary>
        public const string CacheTag = "logviews";

        /// <summary>
        /// Entries live for sixty seconds, and the distributed tier is switched off, so each
        /// process keeps its own copy and a change on the server can take up to a minute to show.
        /// </summary>
        private static readonly CacheEntryOptions CacheOptions = new()
        {
            Expiration = TimeSpan.FromSeconds(60),
            Flags = HybridCacheEntryFlags.DisableDistributedCache,
            Tags = [CacheTag]
        };

        private readonly ILogApiClientFactory _logApiClientFactory;
        private readonly ICacheService _cacheService;

        public LogViewService(
            ILogApiClientFactory logApiClientFactory,
            ICacheService cacheService)
        {
            _logApiClientFactory = logApiClientFactory;
            _cacheService = cacheService;
        }

        /// <inheritdoc />
        public async Task<Gallerel.Libraries.Model.Config.LogView> GetLogView(IBaseView baseView, CancellationToken cancellationToken = default)
        {
            // The version half of the cached tuple is dropped here; the same cache entry also
            // serves the lazy-loading check, so calling both methods costs one request.
            var (view, _) = await GetLogViewWithVersion(baseView, cancellationToken).ConfigureAwait(false);
            return view;
        }

        /// <inheritdoc />
        public async Task<bool> IsGroupByLazyLoadingAsync(IBaseView baseView, string flowSearchUri, CancellationToken cancellationToken = default)
        {
            var (logView, apiVersion) = await GetLogViewWithVersion(baseView, cancellationToken).ConfigureAwait(false);
            // The version comes from the first dot-separated segment of the collection version, so
            // "7.1" and "8" set the flag, while "6.9" or a missing version (parsed as 0) clear it.
            return FlowSearchHelper.IsGroupByLazyLoading(logView, flowSearchUri, apiVersion >= 7);
        }

        private async Task<(Gallerel.Libraries.Model.Config.LogView LogView, int ApiVersion)> GetLogViewWithVersion(IBaseView baseView, CancellationToken cancellationToken)
        {
            // Throws before any cache lookup or request when baseView is null or its URI is null
            // or empty.
            var serviceRootUri = GetServiceRootUri(baseView);
            var requestUri = $"{serviceRootUri}/api/logviews/{ResolveLogViewId(baseView)}";

            // The delegate runs only when the key is missing, and it uses the cache's token ct
            // rather than the caller's token.
            var entry = await _cacheService
                .GetOrCreateAsync(
                    CacheKey(requestUri, baseView),
                    async ct =>
                    {
                        using var httpClient = await _logApiClientFactory.CreateClientAsync(baseView, requestUri, ct).ConfigureAwait(false);
                        var body = await GetStringOrClassifyAsync(httpClient, requestUri, ct).ConfigureAwait(false);
                        var apiCollectionModel = LogApiResponseException.ReadCollection(body, requestUri, $"Failed to deserialize LogView API response for LogViewId {baseView.LogViewId}");
                        // The view and its parsed API version are cached as one tuple, so the
                        // version never has to be fetched again separately.
                        return new CacheEntry<(Gallerel.Libraries.Model.Config.LogView, int)>((apiCollectionModel.ToObject<Gallerel.Libraries.Model.Config.LogView>(), ParseLogApiVersion(apiCollectionModel)));
                    },
                    CacheOptions,
                    cancellationToken)
                .ConfigureAwait(false);

            return entry.Value;
        }

        /// <summary>
        /// Cache key: request URI + base view credential fingerprint so logviews cached on behalf of one login are not replayed for a different user.
        /// </summary>
        private static string CacheKey(string requestUri, IBaseView baseView)
        {
            // The same URI requested under two different logins gives two keys, for example
            // "root/api/logviews/5|A" and "root/api/logviews/5|B", so one user's result is never
            // returned to another.
            return $"{requestUri}|{LogApiClientFactory.CredentialFingerprint(baseView)}";
        }

        private static int ParseLogApiVersion(Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection model)
        {
            // A null collection or an empty version string both give 0, which callers treat as an
            // older API.
            var rawVersion = model.Collection?.Version;
            if (string.IsNullOrEmpty(rawVersion))
            {
                return 0;
            }

            // RemoveEmptyEntries skips a leading dot, so ".7" yields "7"; an all-dot string yields
            // no segment and falls back to empty, which fails the parse.
            var firstSegment = rawVersion.Split('.', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty;

            // Any segment that is not a plain integer, such as "v7", gives 0 instead of throwing.
            return int.TryParse(firstSegment, out var version) ? version : 0;
        }

        /// <inheritdoc />
        public Task<List<DisplayField>> GetLogViewFields(IBaseView baseView, CancellationToken cancellationToken = default)
        {
            var serviceRootUri = GetServiceRootUri(baseView);
            var additionalUri = $"{serviceRootUri}/api/LogViews/{ResolveLogViewId(baseView)}/Fields";

            // Field lists go through the generic fetch path; their URI ends in "/Fields", so their
            // cache key never clashes with the view itself.
            return GetOrFetchAsync<List<DisplayField>>(baseView, additionalUri, null, "LogView Fields", cancellationToken);
        }

        /// <summary>
        /// Same cached fetch as the view lookup but without version parsing: requestUri is both the
        /// cache key and the address fetched, while additionalUri goes only to the client factory.
        /// </summary>
        private async Task<T> GetOrFetchAsync<T>(
            IBaseView baseView,
            string requestUri,
            string additionalUri,
            string description,
            CancellationToken cancellationToken)
            where T : class
        {
            var entry = await _cacheService
                .GetOrCreateAsync(
                    CacheKey(requestUri, baseView),
                    async ct =>
                    {
                        using var httpClient = await _logApiClientFactory.CreateClientAsync(baseView, additionalUri, ct).ConfigureAwait(false);
                        var body = await GetStringOrClassifyAsync(httpClient, requestUri, ct).ConfigureAwait(false);
                        var apiCollectionModel = LogApiResponseException.ReadCollection(body, requestUri, $"Failed to deserialize {description} API response for LogViewId {baseView.LogViewId}");
                        return new CacheEntry<T>(apiCollectionModel.ToObject<T>());
                    },
                    CacheOptions,
                    cancellationToken)
                .ConfigureAwait(false);

            return entry.Value;
        }

        private static async Task<LogApiResponseBody> GetStringOrClassifyAsync(
            HttpClient httpClient,
            string uri,
            CancellationToken cancellationToken)
        {
            HttpResponseMessage? response;
            try
            {
                // Only name-resolution and connection errors are translated below; other request
                // errors and cancellation propagate unchanged.
                response = await httpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException ex) when (ex.HttpRequestError == HttpRequestError.NameResolutionError)
            {
                throw new FlowSearchRequestException(
                    FlowSearchFailureReason.HostNameNotResolved,
                    $"Log View request failed: the host name could not be resolved.",
                    ex);
            }
            catch (HttpRequestException ex) when (ex.HttpRequestError == HttpRequestError.ConnectionError)
            {
                throw new FlowSearchRequestException(
                    FlowSearchFailureReason.ConnectionFailed,
                    $"Log View request failed: a connection to the Gallerel Web API could not be established.",
                    ex);
            }

            // The response is disposed on every path below, including each throw.
            using (response)
            {
                if (response.IsSuccessStatusCode)
                {
                    return await LogApiResponseBody.ReadAsync(response, cancellationToken).ConfigureAwait(false);
                }

                // The error body is read before the status is checked, so every exception built
                // below carries the server's text in its inner exception.
                var body = await LogApiResponseException.ReadErrorBodyAsync(response, cancellationToken).ConfigureAwait(false);

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new FlowSearchRequestException(
                        FlowSearchFailureReason.Unauthorized,
                        $"Log View request failed: the Gallerel Web API returned 401 Unauthorized.",
                        LogApiResponseException.ForStatus(response.StatusCode, FlowSearchFailureReason.Unauthorized, uri, body));
                }

                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    // A 403 is not given a single fixed reason; the classifier inspects the body,
                    // and whatever it returns is used for both the outer and inner exception.
                    var forbiddenReason = ForbiddenResponseClassifier.Classify(body);
                    throw new FlowSearchRequestException(
                        forbiddenReason,
                        $"Log View request failed: the Gallerel Web API returned 403 Forbidden.",
                        LogApiResponseException.ForStatus(response.StatusCode, forbiddenReason, uri, body));
                }

                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new FlowSearchRequestException(
                        FlowSearchFailureReason.NotFound,
                        $"Log View request failed: the Gallerel Web API returned 404 Not Found.",
                        LogApiResponseException.ForStatus(response.StatusCode, FlowSearchFailureReason.NotFound, uri, body));
                }

                // Preserve 5xx / unknown statuses on HttpRequestException.
                throw new HttpRequestException(
                    $"Response status code does not indicate success: {(int)response.StatusCode} ({response.ReasonPhrase}).",
                    LogApiResponseException.ForStatus(response.StatusCode, null, uri, body),
                    response.StatusCode);
            }
        }

        /// <summary>
        /// Resolves the LogView ID: from <paramref name="baseView"/>.<see cref="IBaseView.LogViewId"/>, falling back to parsing the query string in <c>baseView.URI</c>.
        /// </summary>
        private static string ResolveLogViewId(IBaseView baseView)
        {
            // An explicit LogViewId wins; the URI query string is parsed only when it is null or
            // empty.
            if (!string.IsNullOrEmpty(baseView.LogViewId))
            {
                return baseView.LogViewId;
            }

            return FlowSearchHelper.GetLogViewId(baseView.URI);
        }

        /// <summary>
        /// Resolves the service root by stripping everything from the <c>/api/</c> segment onward,
        /// so the same call works whether or not a sub-resource was appended to <paramref name="baseView"/>.URI.
        /// </summary>
        private static string GetServiceRootUri(IBaseView baseView)
        {
            ArgumentNullException.ThrowIfNull(baseView);
            ArgumentException.ThrowIfNullOrEmpty(baseView.URI);

            // Keeps the text before the first "/api/", so "root/app/api/logviews/5?x=1" becomes
            // "root/app"; a URI without "/api/" is returned whole.
            return baseView.URI.Split(new[] { "/api/" }, StringSplitOptions.RemoveEmptyEntries)[0];
        }

        /// <summary>
        /// HybridCache may hand the same instance to every caller for sealed types marked
        /// immutable, so callers must not change Value or the list inside it.
        /// </summary>
        [ImmutableObject(true)]
        private sealed record CacheEntry<T>(T Value);
    }
}

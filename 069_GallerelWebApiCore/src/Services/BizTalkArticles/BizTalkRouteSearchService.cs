/*
 * Serves route search and integration-key suggestions for a Log Agent from a short-lived in-memory
 * cache. GetRoutesAsync is the single entry point that extracts the environment model, resolves
 * its routes and stores both under one key; SearchAsync and SuggestIntegrationKeysAsync only query
 * that cached pair. Search results are mapped to DTOs and enriched with the generated Articles
 * that already list each route, and those Articles are read on every search rather than cached.
 * Invalidate drops the cached pair so the next call extracts again. The Article lookup is optional
 * and best-effort, so a missing or failing writer leaves routes without Article links instead of
 * failing the search.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Service interface for searching the resolved BizTalk routes of a Log Agent.
/// Implementation: Gallerel.WebAPICore.Services.BizTalkArticles.BizTalkRouteSearchService
/// </summary>
public interface IBizTalkRouteSearchService
{
    /// <summary>
    /// Filters, pages and counts facets over the cached routes of one Log Agent.
    /// </summary>
    Task<BizTalkRouteSearchResponseDto> SearchAsync(long logAgentValueId, BizTalkRouteQuery query, CancellationToken ct = default);

    Task<BizTalkIntegrationKeySuggestionsDto> SuggestIntegrationKeysAsync(long logAgentValueId, string? pattern, CancellationToken ct = default);

    /// <summary>
    /// Returns the model and the route index together, from the cache when present.
    /// </summary>
    Task<(BizTalkEnvironmentModel Model, BizTalkRouteIndex Routes)> GetRoutesAsync(long logAgentValueId, CancellationToken ct = default);

    /// <summary>
    /// Makes the next call for this Log Agent extract again instead of waiting up to CacheLifetime.
    /// </summary>
    void Invalidate(long logAgentValueId);
}

/// <summary>
/// Searches the resolved BizTalk routes of a Log Agent — the engine behind the
/// Articles wizard's Route picker.
///
/// Routes come from <see cref="BizTalkRouteResolver"/> over the extracted environment
/// model; the result is cached behind <c>BizTalkRoutes:&lt;logAgentValueId&gt;</c>
/// so typing a filter stays a local query rather than a re-extraction.
/// </summary>
public sealed class BizTalkRouteSearchService : IBizTalkRouteSearchService
{
    /// <summary>
    /// Cache lifetime of the resolved routes of a Log Agent.
    /// </summary>
    public static readonly TimeSpan CacheLifetime = TimeSpan.FromMinutes(2);

    private readonly IBizTalkArticleExtractionService _extraction;
    private readonly IMemoryCache _cache;
    /// <summary>
    /// Optional; when it is null, no route is ever linked to an Article.
    /// </summary>
    private readonly IGeneratedDocumentWriter? _documents;
    private readonly ILogger<BizTalkRouteSearchService> _logger;

    public BizTalkRouteSearchService(
        IBizTalkArticleExtractionService extraction,
        IMemoryCache cache,
        ILogger<BizTalkRouteSearchService> logger,
        IGeneratedDocumentWriter? documents = null)
    {
        _extraction = extraction ?? throw new ArgumentNullException(nameof(extraction));
        _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _documents = documents;
    }

    /// <inheritdoc />
    public async Task<BizTalkRouteSearchResponseDto> SearchAsync(
        long logAgentValueId, BizTalkRouteQuery query, CancellationToken ct = default)
    {
        // Only the first call within CacheLifetime pays for extraction and resolution; later calls
        // reuse the same model and index.
        var (model, routes) = await GetRoutesAsync(logAgentValueId, ct);
        var result = BizTalkRouteSearch.Search(model, routes, query);

        // Which Articles of the environment already carry each route.
        var alsoIn = ArticlesByRoute(model.EnvironmentKey);

        // An item gets an integration key only when the search produced one for its id, and gets
        // an empty Article list when none carries it, because ToDto turns null into an empty
        // array.
        return new BizTalkRouteSearchResponseDto(
            result.Total,
            result.Skip,
            result.Take,
            result.IntegrationKeyPatternInvalid,
            result.Items
                .Select(route => ToDto(route,
                    result.IntegrationKeysByRouteId.TryGetValue(route.Id, out var integrationKey) ? integrationKey : null,
                    alsoIn.GetValueOrDefault(route.Id)))
                .ToList(),
            Facets(result.Applications),
            Facets(result.EntryPoints),
            Facets(result.SubscriberTypes),
            Facets(result.Adapters),
            Facets(result.MessageTypes),
            Facets(result.Properties),
            Facets(result.Statuses),
            Facets(result.IntegrationKeys));
    }

    /// <inheritdoc />
    public async Task<BizTalkIntegrationKeySuggestionsDto> SuggestIntegrationKeysAsync(
        long logAgentValueId, string? pattern, CancellationToken ct = default)
    {
        var (_, routes) = await GetRoutesAsync(logAgentValueId, ct);

        // An empty pattern falls back to a default shape (one to four letters,
        // three to four digits, optional revision letter); a pattern that does not
        // compile is reported, never thrown.
        var effectivePattern = string.IsNullOrWhiteSpace(pattern)
            ? @"^(?i)([a-z]{1,4}[-_ ]?\d{3,4}[a-z]?)"
            : pattern;

        Regex regex;
        try
        {
            // The one-second match timeout bounds user-supplied patterns; a pattern that fails to
            // compile raises ArgumentException, which is caught below.
            regex = new Regex(effectivePattern, RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));
        }
        catch (ArgumentException)
        {
            // An invalid pattern still reports the route total, with the invalid flag set, zero
            // matched routes and no suggestions.
            return new BizTalkIntegrationKeySuggestionsDto(
                effectivePattern, true, routes.Routes.Count, 0,
                Array.Empty<BizTalkIntegrationKeySuggestionDto>());
        }

        var suggestions = routes.SuggestIntegrationKeys(regex);
        // The matched count sums route ids across suggestions, so key A with 3 routes and key B
        // with 2 give 5, and a route under both keys counts once per key.
        return new BizTalkIntegrationKeySuggestionsDto(
            effectivePattern, false, routes.Routes.Count,
            suggestions.Sum(s => s.RouteIds.Count),
            suggestions.Select(s => new BizTalkIntegrationKeySuggestionDto(
                    s.Key, s.RouteIds,
                    BizTalkRouteIndex.ApplicationsTouchedBy(s.RouteIds.Select(routes.Find))))
                .ToList());
    }

    /// <inheritdoc />
    public async Task<(BizTalkEnvironmentModel Model, BizTalkRouteIndex Routes)> GetRoutesAsync(
        long logAgentValueId, CancellationToken ct = default)
    {
        var key = CacheKey(logAgentValueId);
        // An entry stored as null under the key is treated as a miss.
        if (_cache.TryGetValue(key, out CachedRoutes? cached) && cached is not null)
        {
            return (cached.Model, cached.Routes);
        }

        // Nothing is cached until extraction and resolution both succeed, so a thrown extraction
        // leaves the cache empty and the next call retries.
        var model = await _extraction.ExtractAsync(logAgentValueId, null, ct);
        var routes = BizTalkRouteResolver.Resolve(model, true);

        // Expiration is absolute: the entry goes away two minutes after it is stored even if it is
        // read constantly, so changed bindings appear without an explicit Invalidate.
        _cache.Set(key, new CachedRoutes(model, routes),
            new MemoryCacheEntryOptions { AbsoluteExpirationRelativeToNow = CacheLifetime });
        _logger.LogDebug("Cached {Routes} BizTalk routes of Log Agent {LogAgentValueId} for {Lifetime}.",
            routes.Routes.Count, logAgentValueId, CacheLifetime);

        return (model, routes);
    }

    /// <inheritdoc />
    public void Invalidate(long logAgentValueId)
    {
        // Removing a key that is not cached does nothing.
        _cache.Remove(CacheKey(logAgentValueId));
    }

    /// <summary>
    /// Maps every generated Article of the environment to the routes it carries:
    /// <c>RouteId -&gt; Articles</c>, each with the lens taken from the last segment of
    /// its generation key. Deleted Articles and Articles without an id are skipped.
    /// Best-effort: a failure to read the Articles is logged and yields what was
    /// collected so far.
    /// </summary>
    private Dictionary<string, List<BizTalkRouteArticleDto>> ArticlesByRoute(string? environmentKey)
    {
        // Ordinal comparison means route ids match only when identical character for character.
        var map = new Dictionary<string, List<BizTalkRouteArticleDto>>(StringComparer.Ordinal);
        // Without a writer or an environment key, the empty map leaves every route with no
        // Articles.
        if (_documents is null || string.IsNullOrEmpty(environmentKey))
        {
            return map;
        }

        try
        {
            var generationPrefix = BizTalkGenerationKeys.EnvironmentPrefix(environmentKey);
            // Only Articles whose generation key starts with this environment's prefix are read.
            foreach (var article in _documents.FindByKeyPrefix("BizTalk", generationPrefix))
            {
                // Deleted Articles and Articles without an id never reach the map.
                if (article?.ArticleId is null || article.IsDeleted)
                {
                    continue;
                }

                var definition = BizTalkIntegrationGenerationDefinition.Parse(article.GenerationDefinition);
                // A null definition or a null route list contributes no routes for this Article.
                foreach (var routeId in definition?.RouteIds ?? Array.Empty<string>())
                {
                    if (!map.TryGetValue(routeId, out var owners))
                    {
                        owners = [];
                        map[routeId] = owners;
                    }

                    var slice = article.GenerationKey;
                    // The lens is the text after the last colon, so a key "env:app:summary" gives
                    // "summary"; with no colon, LastIndexOf returns -1 and the whole key is used.
                    var lens = string.IsNullOrEmpty(slice) ? null : slice[(slice.LastIndexOf(':') + 1)..];
                    owners.Add(new BizTalkRouteArticleDto(
                        article.ArticleId.Value, article.Title, article.Slug, lens));
                }
            }
        }
        catch (Exception ex)
        {
            // Entries added before the failure are kept, so the search returns a partial map
            // instead of an error.
            _logger.LogWarning(ex,
                "Could not read the generated BizTalk Articles of environment {EnvironmentKey} for the route picker.", environmentKey);
        }

        return map;
    }

    /// <summary>
    /// Invariant culture keeps the key the same under any server culture, so id 42 always yields
    /// the prefix followed by "42".
    /// </summary>
    private static string CacheKey(long logAgentValueId) =>
        "BizTalkRoutes:" + logAgentValueId.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Facet values keep the order and counts that the search produced.
    /// </summary>
    private static List<BizTalkRouteFacetDto> Facets(IEnumerable<BizTalkRouteFacetValue> values) =>
        values.Select(v => new BizTalkRouteFacetDto(v.Value, v.Count)).ToList();

    /// <summary>Maps a resolved route plus its optional predicted integration key (and
    /// the Articles already carrying it) onto the picker DTO.</summary>
    public static BizTalkRouteDto ToDto(
        BizTalkRouteModel route, string? integrationKey, IReadOnlyList<BizTalkRouteArticleDto>? alsoIn = null) =>
        new(
            route.Id,
            route.SubscriberKind.ToString(),
            route.SubscriberName,
            route.SubscriberFullName,
            route.SubscriberApplicationName,
            route.FilterGroupIndex,
            route.PortName,
            route.FilterText,
            route.Sources.Select(s => new BizTalkRouteSourceDto(
                s.ReceivePortName, s.ApplicationName, s.Kind.ToString(), s.Exists)).ToList(),
            route.MessageTypes,
            route.FilterProperties,
            route.TargetAddress,
            route.TargetAdapterName,
            route.Status,
            route.ContinuesInReceivePortName,
            integrationKey,
            route.IsMessageTypeOnly,
            route.IsDirectBound,
            route.IsPublisherUnresolved,
            route.ActivationFilterKnown,
            route.ActivationFilterNotReadReason,
            route.ActivatingReceiveShapes,
            route.PublishingOrchestrations.Select(p => new BizTalkRoutePublisherDto(
                p.OrchestrationName, p.ApplicationName, p.PortName,
                p.ShapeName, p.IsCertain, p.MatchedProperties)).ToList(),
            route.ActivationFilter.Groups.Select(g => g.Text).ToList(),
            route.CorrelatedReceives.Select(WaitsForText).ToList(),
            route.IsDynamicSendPort,
            route.HasStaleReceivePortName,
            route.CrossesApplications,
            alsoIn ?? Array.Empty<BizTalkRouteArticleDto>());

    /// <summary>
    /// Builds text for what a correlated receive waits for. With an empty message type, port P,
    /// shape S and properties A and B, it gives "a message on logical port P (Receive shape S),
    /// correlated on A, B"; with no properties, the correlation set name ends the text instead.
    /// </summary>
    private static string WaitsForText(BizTalkOrchestrationCorrelatedReceiveModel receive) =>
        $"{(string.IsNullOrEmpty(receive.MessageTypeFullName) ? "a message" : receive.MessageTypeFullName)} " +
        $"on logical port {receive.PortName} (Receive shape {receive.ShapeName})" +
        (receive.Properties.Count > 0
            ? $", correlated on {string.Join(", ", receive.Properties)}"
            : $", correlation set {receive.CorrelationSetName}");

    /// <summary>
    /// Model and index are cached as one pair, so searches and Article lookups use the environment
    /// key of the same extraction that produced the routes.
    /// </summary>
    private sealed record CachedRoutes(BizTalkEnvironmentModel Model, BizTalkRouteIndex Routes);
}

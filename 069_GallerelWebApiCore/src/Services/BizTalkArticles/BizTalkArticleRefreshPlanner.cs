/*
 * Turns a set of existing article ids into regeneration work. Each BizTalk-generated Article is
 * checked, its Generation Key is parsed for Document Kind, name and environment id, and the valid
 * ones are bucketed by environment. Plan then calls BuildGroup per environment in ascending id
 * order, and BuildGroup merges articles into one request per distinct render-option set, using
 * StoredOptions to recover each article's style and NewRequest to create requests. Both passes
 * append rejections to one shared refused list, so a bad article never stops the others.
 * ToArticleDefinition rebuilds integration definitions, optionally under an edited route
 * selection.
 */
using System.Globalization;
using System.Text.Json;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// The generation requests for one environment, with the Articles they refresh.
/// </summary>
public sealed class BizTalkArticleRefreshGroup
{
    /// <summary>Creates the group for one environment's Articles.</summary>
    public BizTalkArticleRefreshGroup(long logAgentValueId)
    {
        LogAgentValueId = logAgentValueId;
    }

    /// <summary>The environment every request in the group reads through.</summary>
    public long LogAgentValueId { get; }

    /// <summary>
    /// The generation requests, grouped by shared render options so each Document Kind's
    /// diagram style is preserved: one request per distinct option set.
    /// </summary>
    public List<BizTalkArticleGenerationRequest> Requests { get; } = [];

    /// <summary>The Articles the requests refresh.</summary>
    public List<int> ArticleIds { get; } = [];
}

/// <summary>
/// Plans a bare article refresh: Articles in, one group of generation requests per environment out.
/// The candidates' stored generation keys carry the Document Kind, object kind, Name and
/// environment, which is everything a generation request needs.
/// </summary>
public static class BizTalkArticleRefreshPlanner
{
    /// <summary>The reason recorded for an Article the library does not hold.</summary>
    public const string NotFoundReason = "It does not exist or was not generated from BizTalk.";

    /// <summary>The reason recorded for a deleted Article.</summary>
    public const string DeletedReason = "It is deleted. Restore it first.";

    /// <summary>The reason recorded for a key the generator does not write.</summary>
    public const string UnknownKeyReason = "Its Generation Key is not one the BizTalk generator writes.";

    /// <summary>The reason recorded for an Integration Overview with no stored selection.</summary>
    public const string NoSelectionReason = "It has no stored route selection (generated before selections were stored). Generate it again from the wizard.";

    /// <summary>
    /// Plans the refresh. Missing, deleted and malformed Articles are refused, not fatal.
    /// </summary>
    /// <param name="articleIds">Candidate Article ids.</param>
    /// <param name="documents">Articles keyed by id, as read by the caller.</param>
    /// <param name="routeOverrides">Stored selections to apply per Article id overrides.</param>
    /// <param name="optionsOverride">
    /// Explicit render options applied to every request, overriding each Article's stored
    /// flags.
    /// </param>
    public static (List<BizTalkArticleRefreshGroup> Groups, List<BizTalkArticleRefusedDto> Refused) Plan(
        IEnumerable<int> articleIds,
        IReadOnlyDictionary<int, Article> documents,
        IReadOnlyDictionary<int, BizTalkArticleSelectionUpdateRequest>? routeOverrides = null,
        BizTalkRenderOptions? optionsOverride = null)
    {
        // Both inputs are required; routeOverrides and optionsOverride may be null.
        ArgumentNullException.ThrowIfNull(articleIds);
        ArgumentNullException.ThrowIfNull(documents);

        var refused = new List<BizTalkArticleRefusedDto>();
        // A SortedDictionary keys the environments, so groups come out in ascending
        // LogAgentValueId order whatever the input order.
        var candidates = new SortedDictionary<long, List<(Article Article, BizTalkGenerationKeyParts Parts)>>();

        // Duplicate ids are planned once, so each article is refreshed or refused at most once per
        // call.
        foreach (var articleId in articleIds.Distinct())
        {
            // An id missing from documents and an article from another source get the same reason.
            // Only the second carries a title, because article is null when the lookup fails.
            if (!documents.TryGetValue(articleId, out var article) || !string.Equals(article.GenerationSource, "BizTalk", StringComparison.OrdinalIgnoreCase))
            {
                refused.Add(Refuse(articleId, article?.Title, NotFoundReason));
                continue;
            }

            if (article.IsDeleted)
            {
                refused.Add(Refuse(articleId, article.Title, DeletedReason));
                continue;
            }

            // The environment part must be plain digits under NumberStyles.None: "42" parses,
            // while "-42", "+42" or " 42" make the key unknown.
            if (!BizTalkGenerationKeys.TryParse(article.GenerationKey, out var parts)
                || !long.TryParse(parts.EnvironmentKey, NumberStyles.None, CultureInfo.InvariantCulture, out var logAgentValueId))
            {
                refused.Add(Refuse(articleId, article.Title, UnknownKeyReason));
                continue;
            }

            if (!candidates.TryGetValue(logAgentValueId, out var group))
            {
                group = [];
                candidates[logAgentValueId] = group;
            }

            group.Add((article, parts));
        }

        var groups = new List<BizTalkArticleRefreshGroup>();

        // A group is returned only if it holds at least one request. An environment whose articles
        // were all refused for lacking a selection drops out of the result, but its refusals
        // remain.
        foreach (var (logAgentValueId, entries) in candidates)
        {
            var group = BuildGroup(logAgentValueId, entries, routeOverrides, optionsOverride, refused);

            if (group.Requests.Count > 0)
            {
                groups.Add(group);
            }
        }

        return (groups, refused);
    }

    private static BizTalkArticleRefreshGroup BuildGroup(
        long logAgentValueId,
        List<(Article Article, BizTalkGenerationKeyParts Parts)> entries,
        IReadOnlyDictionary<int, BizTalkArticleSelectionUpdateRequest>? routeOverrides,
        BizTalkRenderOptions? optionsOverride,
        List<BizTalkArticleRefusedDto> refused)
    {
        var group = new BizTalkArticleRefreshGroup(logAgentValueId);

        // One canonical request per distinct options set: every request refreshes under one
        // options set, so Documents generated with different diagram styles must not all be
        // regenerated under one of their styles.
        var requests = new Dictionary<string, BizTalkArticleGenerationRequest>(StringComparer.Ordinal);

        // A local function that captures requests and optionsOverride, so that articles with equal
        // effective options share one request.
        BizTalkArticleGenerationRequest RequestFor(BizTalkRenderOptions? options)
        {
            options ??= new BizTalkRenderOptions();

            // The explicit override applies to every request. Without one, Documents regenerate
            // with the style stored in their Generation Definition.
            var effectiveOptions = optionsOverride ?? options;
            // The key is the JSON of four option fields in a fixed order. For example, two Entry
            // Points stored with OrchestrationDesign "Odx" and one stored with "OdxAndImage" give
            // two requests. With optionsOverride set, every article maps to the same key and so to
            // one request.
            var optionsKey = JsonSerializer.Serialize(new
            {
                effectiveOptions.IncludePipelineStages,
                effectiveOptions.IncludeConfiguration,
                effectiveOptions.FollowTransportLoopbacks,
                effectiveOptions.OrchestrationDesign,
            });

            if (!requests.TryGetValue(optionsKey, out var request))
            {
                request = NewRequest(effectiveOptions);
                // OrchestrationDesignChosen is true only when the design comes from the caller's
                // override rather than from stored definitions.
                request.OrchestrationDesignChosen = optionsOverride != null;
                requests[optionsKey] = request;
            }

            return request;
        }

        foreach (var (article, parts) in entries)
        {
            var articleId = article.ArticleId!.Value;

            // Document Kind is compared with ordinal equality. Any kind other than the three named
            // ones is treated as a building block.
            if (parts.DocumentKind == "BizTalk Integration")
            {
                var definition = BizTalkIntegrationGenerationDefinition.Parse(article.GenerationDefinition);

                // An integration needs a parsed definition with a title. Otherwise it is refused
                // here, and its id is not added to ArticleIds.
                if (definition == null || string.IsNullOrWhiteSpace(definition.Title))
                {
                    refused.Add(Refuse(articleId, article.Title, NoSelectionReason));
                    continue;
                }

                // A selection override found in routeOverrides replaces the stored routes and
                // pattern for this article only. The article id travels with the definition.
                RequestFor(StoredOptions(article, parts)).IntegrationArticles.Add(ToArticleDefinition(
                    definition,
                    routeOverrides?.GetValueOrDefault(articleId),
                    articleId));
            }
            else if (parts.DocumentKind == "BizTalk Entry Point")
            {
                var request = RequestFor(StoredOptions(article, parts));
                request.EntryPointArticles = true;
                // Entry Points and Application Overviews are requested by switching their article
                // family on and listing the Receive Port or application name taken from the key.
                request.EntryPointReceivePortNames.Add(parts.Name);
            }
            else if (parts.DocumentKind == "BizTalk Application Overview")
            {
                var request = RequestFor(StoredOptions(article, parts));
                request.ApplicationOverviewArticles = true;
                request.ApplicationOverviewApplicationNames.Add(parts.Name);
            }
            else
            {
                // Building blocks are addressed as the kind's type code, a colon, then the name.
                // BlockKind must be set for these keys.
                RequestFor(StoredOptions(article, parts)).BuildingBlocks.Add($"{BizTalkGenerationKeys.TypeCode(parts.BlockKind!.Value)}:{parts.Name}");
            }

            // Only articles that reached a request are recorded, so ArticleIds matches what the
            // group's requests regenerate.
            group.ArticleIds.Add(articleId);
        }

        group.Requests.AddRange(requests.Values);

        return group;
    }

    /// <summary>
    /// Render options as generated and stored: the Article's own Generation Definition flags.
    /// </summary>
    public static BizTalkRenderOptions? StoredOptions(Article article, BizTalkGenerationKeyParts parts)
    {
        ArgumentNullException.ThrowIfNull(article);
        ArgumentNullException.ThrowIfNull(parts);

        // Each Document Kind stores its definition in a different shape, so the matching parser is
        // chosen. A null result makes RequestFor fall back to default options.
        if (parts.DocumentKind == "BizTalk Integration")
        {
            return BizTalkIntegrationGenerationDefinition.Parse(article.GenerationDefinition)?.Options;
        }

        if (parts.DocumentKind == "BizTalk Entry Point")
        {
            return BizTalkEntryPointGenerationDefinition.Parse(article.GenerationDefinition)?.Options;
        }

        if (parts.DocumentKind == "BizTalk Application Overview")
        {
            return BizTalkApplicationGenerationDefinition.Parse(article.GenerationDefinition)?.Options;
        }

        var definition = BizTalkBuildingBlockGenerationDefinition.Parse(article.GenerationDefinition);
        var options = definition?.Options;

        // A building-block definition with no Options but with WithImage set maps to OdxAndImage,
        // so the regenerated document keeps its image.
        if (options == null && (definition?.WithImage ?? false))
        {
            options = new BizTalkRenderOptions { OrchestrationDesign = "OdxAndImage" };
        }

        return options;
    }

    /// <summary>Builds the composite integration definition, optionally under a stored selection.</summary>
    public static BizTalkIntegrationArticleDefinition ToArticleDefinition(
        BizTalkIntegrationGenerationDefinition definition,
        BizTalkArticleSelectionUpdateRequest? change = null,
        int? articleId = null)
    {
        ArgumentNullException.ThrowIfNull(definition);

        // A blank pattern in the change keeps the stored pattern; a non-blank one is used,
        // trimmed.
        var article = new BizTalkIntegrationArticleDefinition
        {
            ArticleId = articleId,

            Title = definition.Title,
            IntegrationKey = definition.IntegrationKey,
            IntegrationKeyPattern = string.IsNullOrWhiteSpace(change?.IntegrationKeyPattern)
                ? definition.IntegrationKeyPattern
                : change.IntegrationKeyPattern.Trim(),
        };

        // Without a change, the stored and unknown route ids are both kept. With a change, its
        // RouteIds replace them entirely, and a null list means no routes.
        var routeIds = change == null ? definition.RouteIds.Concat(definition.UnknownRouteIds) : change.RouteIds ?? [];
        // Ids are trimmed, blanks are dropped and duplicates are removed ordinally: [" a", "a",
        // ""] becomes ["a"], while "A" and "a" stay distinct.
        article.RouteIds.AddRange(routeIds.Where(id => !string.IsNullOrWhiteSpace(id)).Select(id => id.Trim()).Distinct(StringComparer.Ordinal));

        return article;
    }

    private static BizTalkArticleGenerationRequest NewRequest(BizTalkRenderOptions options)
    {
        // Every refresh request updates existing articles, adds no tags and binds nothing. Only
        // the rendering flags come from the options, and a blank OrchestrationDesign becomes
        // "Odx".
        return new BizTalkArticleGenerationRequest
        {
            ExistingArticlesMode = "Update",
            Tags = [],
            BindC4Nodes = false,
            BindMonitoringResources = false,
            BindRepositoryEntities = false,
            BindEndPoints = false,
            IncludePipelineStages = options.IncludePipelineStages,
            IncludePipelineConfiguration = options.IncludeConfiguration,
            FollowTransportLoopbacks = options.FollowTransportLoopbacks,
            OrchestrationDesign = string.IsNullOrWhiteSpace(options.OrchestrationDesign) ? "Odx" : options.OrchestrationDesign,
        };
    }

    private static BizTalkArticleRefusedDto Refuse(int articleId, string? title, string reason)
    {
        return new BizTalkArticleRefusedDto { ArticleId = articleId, Title = title, Reason = reason };
    }
}

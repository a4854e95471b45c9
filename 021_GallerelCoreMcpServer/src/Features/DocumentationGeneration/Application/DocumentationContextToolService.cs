/*
 * Gathers what an assistant needs to document one entity, either a resource or a node in a C4
 * diagram. After checking the arguments, it loads the entity through `_source` and builds four
 * things: its fields, its relations as plain sentences, the live articles already linked to it,
 * and a features object. The features object drives the example and procedure recommendations.
 * `RecommendProfile` then picks a document profile from the top example, or from overall usage,
 * and fixed guidance sentences are added. Bad input or a missing entity comes back as a plain
 * message string instead of an exception, which is why `GetAsync` returns `Object`.
 */
#nullable enable

using Gallerel.Core.McpServer.Features.Recommendations.Application;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.DocumentationGeneration.Application;

/// <inheritdoc cref="IDocumentationContextToolService" />
public sealed class DocumentationContextToolService(IDocumentationContextSource source) : IDocumentationContextToolService
{
    /// <summary>
    /// Count requested for each of the two recommendation lists; only the first example result
    /// feeds profile selection.
    /// </summary>
    private const Int32 RecommendationTake = 5;

    private readonly IDocumentationContextSource _source = source;

    /// <inheritdoc />
    public async Task<Object> GetAsync(Int32? resourceId, Int32? c4DiagramId, Int32? c4NodeId, CancellationToken ct = default)
    {
        // Exactly one strand: a resource, or a node in a diagram.
        if (resourceId.HasValue == (c4DiagramId.HasValue || c4NodeId.HasValue))
            return "Give either resourceId, or c4DiagramId together with c4NodeId.";

        // Reached only when exactly one side is set. For example, `c4DiagramId = 3` alone passes
        // the first check (false == true is false) and is rejected here because `c4NodeId` is
        // missing.
        if (!resourceId.HasValue && (!c4DiagramId.HasValue || !c4NodeId.HasValue))
            return "c4DiagramId and c4NodeId belong together.";

        // The token is checked once, before any data is read; none of the later `_source` calls
        // receive it.
        ct.ThrowIfCancellationRequested();

        // Each branch adds its own names, texts or tags here, and the combined features go to both
        // `Recommend` calls below.
        var features = new RecommendationContextFeatures();
        DocumentationEntityDto entity;
        List<String> relations;
        List<ExistingArticleDto> existing;

        if (resourceId.HasValue)
        {
            var resource = _source.GetResource(resourceId.Value);
            if (resource is null)
                return $"No resource found with id {resourceId.Value}.";

            // Every key in the properties dictionary is always present; a missing category,
            // application or monitor agent gives an empty string rather than a dropped key.
            entity = new DocumentationEntityDto(
                "Resource",
                resourceId.Value,
                resource.Name ?? String.Empty,
                resource.GetConfigItemType().ToString(),
                resource.Description,
                new Dictionary<String, String>
                {
                    ["category"] = resource.Category?.Name ?? String.Empty,
                    ["application"] = resource.Application?.Name ?? String.Empty,
                    ["monitorAgent"] = resource.MonitorAgent?.Name ?? String.Empty,
                    ["environment"] = resource.MonitorAgent?.Environment ?? String.Empty,
                    ["state"] = DocumentMacroRegistry.ResourceStateLabel(resource.StatusCode)
                });

            relations = [];
            if (!String.IsNullOrWhiteSpace(resource.Application?.Name))
                relations.Add($"Belongs to application '{resource.Application!.Name}'");

            if (!String.IsNullOrWhiteSpace(resource.Category?.Name))
                relations.Add($"In category '{resource.Category!.Name}'");

            foreach (var view in _source.GetMonitorViewsByResource(resourceId.Value) ?? [])
                relations.Add($"Shown in Monitor View '{view.Name}'");

            // Null entries, articles without an id, and deleted articles are all skipped, so
            // `existing` only holds live, addressable articles.
            existing = (_source.GetArticlesByResource(resourceId.Value) ?? [])
                .Where(a => a?.ArticleId is not null && !a.IsDeleted)
                .Select(ToExisting)
                .ToList();

            // The category and application go in as names, while the resource name and description
            // go in as free text.
            features
                .AddName(resource.Category?.Name)
                .AddName(resource.Application?.Name)
                .AddText(resource.Name)
                .AddText(resource.Description);
        }
        else
        {
            var diagram = await _source.GetDiagramAsync(c4DiagramId!.Value);
            if (diagram is null)
                return $"No C4 diagram found with id {c4DiagramId.Value}.";

            // The node is found only among the diagram's own nodes, so a node id that exists in
            // another diagram still returns the mismatch message.
            var node = diagram.Nodes?.FirstOrDefault(n => n.C4DiagramNodeId == c4NodeId!.Value);
            if (node is null)
                return $"Node {c4NodeId!.Value} does not belong to diagram {c4DiagramId.Value}.";

            // Fallback chain for the name: with `EntityName` and `DisplayName` both null and id 7,
            // the name is "Node 7". The dictionary below uses the same chain, so relation targets
            // read the same way.
            var nodeName = node.EntityName ?? node.DisplayName ?? $"Node {node.C4DiagramNodeId}";
            var componentType = node.ResolvedComponentTypeName ?? node.ComponentTypeName;

            entity = new DocumentationEntityDto(
                "C4Node",
                node.C4DiagramNodeId,
                nodeName,
                node.C4ElementKind.ToString(),
                node.Description,
                new Dictionary<String, String>
                {
                    ["diagram"] = diagram.Name ?? String.Empty,
                    ["technology"] = node.ResolvedTechnology ?? node.Technology ?? String.Empty,
                    ["componentType"] = componentType ?? String.Empty,
                    ["boundEntityType"] = node.RepositoryEntityType.ToString(),
                    ["boundEntityId"] = node.RepositoryEntityId?.ToString() ?? String.Empty
                });

            relations = [];
            // `ToDictionary` throws if two nodes in the diagram share an id.
            var nodeNames = (diagram.Nodes ?? [])
                .ToDictionary(n => n.C4DiagramNodeId, n => n.EntityName ?? n.DisplayName ?? $"Node {n.C4DiagramNodeId}");

            // Each connector yields at most one relation line. Outgoing is tested first, so a
            // connector from the node to itself reads as "Sends to". A connector whose other end
            // is not among the diagram's nodes adds nothing.
            foreach (var conn in diagram.Connectors ?? [])
            {
                // A label "HTTPS" becomes " (HTTPS)"; a blank label adds nothing.
                var label = String.IsNullOrWhiteSpace(conn.Label) ? String.Empty : $" ({conn.Label})";
                if (conn.SourceC4DiagramNodeId == node.C4DiagramNodeId && nodeNames.TryGetValue(conn.TargetC4DiagramNodeId, out var target))
                    relations.Add($"Sends to '{target}'{label}");
                else if (conn.TargetC4DiagramNodeId == node.C4DiagramNodeId && nodeNames.TryGetValue(conn.SourceC4DiagramNodeId, out var sourceName))
                    relations.Add($"Receives from '{sourceName}'{label}");
            }

            existing = [];
            // Node links only carry article ids, so each article is fetched separately; missing or
            // deleted ones are dropped.
            var links = await _source.GetNodeArticlesAsync(node.C4DiagramNodeId);
            foreach (var linkedArticle in links ?? [])
            {
                var article = _source.GetById(linkedArticle.ArticleId);
                if (article?.ArticleId is not null && !article.IsDeleted)
                    existing.Add(ToExisting(article));
            }

            features
                .AddTags(diagram.ArticleTags?.Select(t => t.ArticleTagId))
                .AddName(componentType)
                .AddName(node.ResolvedTechnology ?? node.Technology)
                .AddText(nodeName)
                .AddText(diagram.Name);
        }

        // A null result from the source becomes an empty list, so the `Select` calls at the end
        // never see null.
        var examples = _source.Recommend(ArticleDocumentType.ExampleArticle, features, RecommendationTake) ?? [];
        var procedures = _source.Recommend(ArticleDocumentType.ProcedureArticle, features, RecommendationTake) ?? [];
        var ranked = RecommendProfile(examples);

        // Always four sentences, in this order: whether the entity is already documented, which
        // creation tool to use, the no-invention rule, and the macros and linking step for the
        // chosen entity kind.
        var guidance = new List<String>
        {
            existing.Count > 0
                ? $"{existing.Count} article(s) already document this entity; summarise them and ask whether to update one or create another before writing."
                : "Nothing documents this entity yet; create a new article.",
            ranked is null
                ? "No document profile is in use yet; create the article with create_article (plain markdown)."
                : $"Compose the article from profile '{ranked.Slug}' with create_article_from_profile, using its part names as sections.",
            "Cite only data from the tools; never invent names, states or addresses.",
            resourceId.HasValue
                ? "Use {{ resource.name }}, {{ resource.state }} and the other resource.* macros for live values instead of hard-coding them, and link the article with resourceIds."
                : "Use {{ node.name }}, {{ node.entity.name }}, {{ node.componenttype }} and the other node.* macros for live values, then link the article with c4_link_article_to_node."
        };

        return new DocumentationContextDto(
            entity,
            relations,
            existing,
            examples.Select(ToDto).ToList(),
            procedures.Select(ToDto).ToList(),
            ranked,
            guidance);
    }

    /// <summary>
    /// Picks a profile in two stages. First it counts the profiles of the articles the top example
    /// article documents. If that gives no profile, it takes the profile used by the most live
    /// articles. Ties go to the lowest profile id, so weights {4:2, 9:2, 2:1} select 4. Returns
    /// null when neither stage finds a profile, or when the chosen profile's article is missing or
    /// deleted.
    /// </summary>
    internal RecommendedProfileDto? RecommendProfile(List<ArticleRecommendation> examples)
    {
        Int32? profileId = null;
        var basis = String.Empty;

        var topExample = examples.FirstOrDefault();
        if (topExample is not null)
        {
            var example = _source.GetBySlug(topExample.Slug);
            if (example?.ArticleId is not null)
            {
                var weight = new Dictionary<Int32, Int32>();
                foreach (var relation in _source.GetRelations(example.ArticleId!.Value) ?? [])
                {
                    // Only outgoing, non-deleted `DocumentedBy` relations count as articles
                    // created from the example.
                    if (relation.Kind != ArticleRelationKind.DocumentedBy || relation.Direction != ArticleRelationDirection.Outgoing || relation.IsDeleted)
                        continue;

                    var created = _source.GetById(relation.ArticleId);
                    if (created?.DocumentProfileId is not null)
                        weight[created.DocumentProfileId!.Value] = weight.TryGetValue(created.DocumentProfileId!.Value, out var w) ? w + 1 : 1;
                }

                if (weight.Count > 0)
                {
                    profileId = weight.OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key).First().Key;
                    basis = $"Most articles created from template '{topExample.Title}' use it.";
                }
            }
        }

        // Fallback stage, reached when there is no example, its article is missing, or none of its
        // related articles carries a profile.
        if (profileId is null)
        {
            var counts = (_source.GetLiveArticles() ?? [])
                .Where(a => a.DocumentProfileId.HasValue)
                .GroupBy(a => a.DocumentProfileId!.Value)
                .ToDictionary(g => g.Key, g => g.Count());

            if (counts.Count == 0)
                return null;

            profileId = counts.OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key).First().Key;
            basis = "The most-used document profile.";
        }

        // The profile id is looked up with the same `GetById` used for articles, and its `Slug`,
        // `Title` and `IsDeleted` are read from the result.
        var profile = _source.GetById(profileId.Value);
        if (profile?.ArticleId is null || profile.IsDeleted)
            return null;

        var parts = new List<RecommendedProfilePartDto>();
        // Parts follow `SortOrder`. A snippet slug is resolved only for Snippet parts that have a
        // snippet article id; an article that is not found leaves the slug null.
        foreach (var part in (_source.GetParts(profileId.Value) ?? []).OrderBy(p => p.SortOrder))
        {
            var snippetSlug = part.Kind == DocumentProfilePartKind.Snippet && part.SnippetArticleId.HasValue
                ? _source.GetById(part.SnippetArticleId!.Value)?.Slug
                : null;

            parts.Add(new RecommendedProfilePartDto(
                part.Name,
                part.Kind == DocumentProfilePartKind.Snippet ? "snippet" : "content",
                part.IsMasterContentPart,
                part.IsRequired,
                snippetSlug));
        }

        return new RecommendedProfileDto(profile.Slug ?? String.Empty, profile.Title, basis, parts);
    }

    /// <summary>
    /// Adds the slug of the article's profile when it has one; a profile that cannot be found also
    /// yields null.
    /// </summary>
    private ExistingArticleDto ToExisting(Article article)
    {
        var profileSlug = article.DocumentProfileId.HasValue
            ? _source.GetById(article.DocumentProfileId.Value)?.Slug
            : null;

        return new ExistingArticleDto(article.Slug ?? String.Empty, article.Title, profileSlug);
    }

    /// <summary>
    /// The document type enum is sent as its `Byte` value.
    /// </summary>
    private static ArticleRecommendationDto ToDto(ArticleRecommendation recommendation) =>
        new(recommendation.Slug, recommendation.Title, (Byte)recommendation.DocumentType, recommendation.Score, recommendation.Reasons);
}

/*
 * Builds one RecommendationContextFeatures from whichever parts of a RecommendationContextDto are
 * set (resource, C4 diagram and node, article slug, free text), asks the source to rank articles
 * from it, and maps the ranking to DTOs. BuildFeaturesAsync fills the features object passed in by
 * RecommendAsync and returns null when the context is usable. Invalid input comes back as a string
 * rather than an exception, which is why RecommendAsync returns object.
 */
using Gallerel.Core.McpServer.Features.Recommendations.Abstractions;
using Gallerel.Libraries.Core;

namespace Gallerel.Core.McpServer.Features.Recommendations.Application;

/// <summary>
/// Feature Slice implementation of <see cref="IRecommendationToolService"/>. Translates a
/// recommendation context (resource / C4 diagram / article / text) into the core
/// <see cref="RecommendationContextFeatures"/> via <see cref="IRecommendationContextSource"/>,
/// scores the library, and maps to response DTOs. Errors are returned as plain strings.
/// </summary>
public sealed class RecommendationToolService : IRecommendationToolService
{
    private readonly IRecommendationContextSource _source;

    public RecommendationToolService(IRecommendationContextSource source)
    {
        this._source = source;
    }

    public async Task<object> RecommendAsync(
        Gallerel.Libraries.Model.Config.ArticleDocumentType documentType,
        RecommendationContextDto context,
        int? take,
        CancellationToken ct = default)
    {
        // A null context is the only bad input that throws; every other problem is returned as a
        // message.
        System.ArgumentNullException.ThrowIfNull(context);
        // A null take is allowed and is passed to Recommend as null; 0 or 26 return the message,
        // while 1 and 25 are accepted.
        if (take.HasValue && (take.Value < 1 || take.Value > 25))
        {
            return $"take must be between 1 and {25}.";
        }

        var features = new RecommendationContextFeatures();

        // Building stops at the first invalid part, and anything collected before it is discarded
        // along with the features object.
        var error = await this.BuildFeaturesAsync(context, features);
        if (error != null) return error;

        // Only tags, names and words are checked, not Summary; a context with every field null, or
        // with only whitespace text, ends here.
        if (features.TagIds.Count == 0 && features.Names.Count == 0 && features.Words.Count == 0)
        {
            return "Give at least one of resourceId, c4DiagramId (+ c4NodeId), articleSlug or text.";
        }

        // This is the only cancellation check, placed just before the synchronous ranking call.
        ct.ThrowIfCancellationRequested();

        // A null ranking is treated as an empty list, so the result still carries the Summary with
        // no recommendations.
        var ranked = this._source.Recommend(documentType, features, take) ?? new List<ArticleRecommendation>();

        // DocumentType is narrowed to byte for the DTO; slug, title, score and reasons are copied
        // unchanged.
        var result = new RecommendationResultDto(
            features.Summary,
            ranked.Select(r => new ArticleRecommendationDto(
                r.Slug,
                r.Title,
                (byte)r.DocumentType,
                r.Score,
                r.Reasons)).ToList());

        return result;
    }

    /// <summary>
    /// Builds the <see cref="RecommendationContextFeatures"/> for a context and returns an error
    /// message for an invalid context (null when the context is usable).
    /// </summary>
    internal async Task<string> BuildFeaturesAsync(RecommendationContextDto context, RecommendationContextFeatures features)
    {
        // The parts are handled in a fixed order (resource, diagram, article, text), which sets
        // the order of Summary lines and decides which error wins when several parts are invalid.
        if (context.ResourceId.HasValue)
        {
            var resource = this._source.GetResource(context.ResourceId.Value);
            if (resource is null)
            {
                return $"No resource found with id {context.ResourceId.Value}.";
            }

            features.AddName(resource.Category?.Name)
                .AddName(resource.Application?.Name)
                .AddText(resource.Name)
                .AddText(resource.Description);

            // With category "DB" and no application, this reads "Resource 'R' in category 'DB'";
            // empty or null names drop their clause.
            features.Summary.Add($"Resource '{resource.Name}'" + (resource.Category?.Name is { Length: > 0 } c ? $" in category '{c}'" : string.Empty) + (resource.Application?.Name is { Length: > 0 } a ? $" of application '{a}'" : string.Empty));
        }

        if (context.C4DiagramId.HasValue)
        {
            var diagram = await this._source.GetDiagramAsync(context.C4DiagramId.Value);
            if (diagram is null)
            {
                return $"No C4 diagram found with id {context.C4DiagramId.Value}.";
            }

            features.AddTags(diagram.ArticleTags?.Select(t => t.ArticleTagId))
                .AddText(diagram.Name);
            features.Summary.Add($"C4 diagram '{diagram.Name}' with {diagram.ArticleTags?.Count ?? 0} tag(s)");

            if (context.C4NodeId.HasValue)
            {
                // A diagram whose Nodes is null is treated the same as one without the requested
                // node.
                var node = diagram.Nodes?.FirstOrDefault(n => n.C4DiagramNodeId == context.C4NodeId.Value);
                if (node is null)
                {
                    return $"Node {context.C4NodeId.Value} does not belong to diagram {context.C4DiagramId.Value}.";
                }

                // The entity name is preferred over the display name, and resolved component type
                // and technology are preferred over the raw values.
                var name = node.EntityName ?? node.DisplayName;
                var component = node.ResolvedComponentTypeName ?? node.ComponentTypeName;
                features.AddName(component).AddName(node.ResolvedTechnology ?? node.Technology).AddText(name);
                features.Summary.Add($"Node '{name}'" + (string.IsNullOrWhiteSpace(component) ? string.Empty : $" of component type '{component}'"));
            }
        }
        else if (context.C4NodeId.HasValue)
        {
            // A node id without a diagram id is rejected, because nodes are only looked up inside
            // a diagram.
            return "c4NodeId needs c4DiagramId.";
        }

        if (!string.IsNullOrWhiteSpace(context.ArticleSlug))
        {
            // The slug is trimmed for lookup, but the error message echoes it as given.
            var article = this._source.GetBySlug(context.ArticleSlug.Trim());
            // Only an article that has an ArticleId, has no ParentId and is not deleted is
            // accepted.
            if (article is null || !article.ArticleId.HasValue || article.ParentId.HasValue || article.IsDeleted)
            {
                return $"No document found with slug '{context.ArticleSlug}'.";
            }

            features.AddTags(article.ArticleTags?.Select(t => t.ArticleTagId))
                .AddText(article.Title);
            features.Summary.Add($"Article '{article.Title}' with {article.ArticleTags?.Count ?? 0} tag(s)");
        }

        if (!string.IsNullOrWhiteSpace(context.Text))
        {
            features.AddText(context.Text);
            // The raw text goes into the features, while the Summary shows it trimmed.
            features.Summary.Add("Text: " + context.Text.Trim());
        }

        // null! returns null despite the non-nullable return type; RecommendAsync treats null as
        // success.
        return null!;
    }
}

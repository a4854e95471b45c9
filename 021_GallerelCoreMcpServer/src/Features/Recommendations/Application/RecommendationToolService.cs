/*
 * Turns a recommendation request into search features and asks the context source for scored
 * articles. RecommendAsync creates an empty features object and lets BuildFeaturesAsync fill it
 * from each anchor given: resource, C4 diagram and node, article slug, free text. It then passes
 * the features, the document type and a limit to the source and maps the results to DTOs. Problems
 * the caller can fix come back as plain strings rather than exceptions, so the result is either a
 * message or a RecommendationResultDto.
 */
using Gallerel.Core.McpServer.Abstractions;

namespace Gallerel.Core.McpServer.Features.Recommendations.Application;

/// <summary>
/// Resolves a working context into a compact <c>RecommendationContextFeatures</c>
/// then asks the context source for matching documents.
/// </summary>
public sealed class RecommendationToolService : IRecommendationToolService
{
    /// <summary>
    /// Used both to resolve anchors (resources, diagrams, articles) and to run the recommendation
    /// itself.
    /// </summary>
    private readonly IRecommendationContextSource _source;

    public RecommendationToolService(IRecommendationContextSource source)
    {
        _source = source;
    }

    /// <summary>
    /// Returns object because the result is either an error string or a RecommendationResultDto;
    /// only a null context throws.
    /// </summary>
    public async Task<object> RecommendAsync(
        Gallerel.Libraries.Model.Config.ArticleDocumentType documentType,
        RecommendationContextDto context,
        int? take,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Resolve the working context into tags + keywords + a human-readable summary.
        Gallerel.Libraries.Core.RecommendationContextFeatures features = new();
        // A non-null string means an anchor was given but could not be resolved. The partly filled
        // features are dropped and that message becomes the result.
        string error = await BuildFeaturesAsync(context, features);
        if (error != null)
        {
            return error;
        }

        // A request can pass every branch and still add nothing, e.g. one whose only input is
        // whitespace text, so it gets guidance instead of an empty search.
        if (features.TagIds.Count == 0 && features.Names.Count == 0 && features.Words.Count == 0)
        {
            return "Give at least one of resourceId, c4DiagramId (+ c4NodeId), articleSlug or text.";
        }

        // This is the only cancellation check, because the lookups in BuildFeaturesAsync are not
        // given the token.
        ct.ThrowIfCancellationRequested();

        // A null take is passed to the helper as 0, and Item1 of the helper's result is used as
        // the row limit.
        int limit = Common.PagingHelper.Normalize(take ?? 0, 0, 10, 25).Item1;
        // A null result from the source becomes an empty list, so the mapping below always runs.
        List<Gallerel.Libraries.Core.ArticleRecommendation> results = _source.Recommend(documentType, features, limit) ?? new List<Gallerel.Libraries.Core.ArticleRecommendation>();

        return new RecommendationResultDto(
            features.Summary,
            results.Select(r => new ArticleRecommendationDto(r.Slug, r.Title, (byte)r.DocumentType, r.Score, r.Reasons)).ToList());
    }

    /// <summary>
    /// Fills <paramref name="features"/> from the requested context. Returns an error message when a given
    /// anchor cannot be resolved, otherwise <c>null</c> (and pushes human-readable summary into <paramref name="features"/>).
    /// </summary>
    internal async Task<string> BuildFeaturesAsync(RecommendationContextDto context, Gallerel.Libraries.Core.RecommendationContextFeatures features)
    {
        // Anchors are handled in this order and add up, e.g. a resource plus text contributes
        // features from both. The first anchor that fails to resolve ends the method with its
        // message.
        if (context.ResourceId.HasValue)
        {
            Gallerel.Libraries.Model.Config.Resource resource = _source.GetResource(context.ResourceId.Value);
            if (resource == null)
            {
                return $"No resource found with id {context.ResourceId.Value}.";
            }

            features.AddName(resource.Category?.Name)
                    .AddName(resource.Application?.Name)
                    .AddText(resource.Name).AddText(resource.Description);

            // Category and application are appended only when non-empty, e.g. "Resource 'Queue1'
            // in category 'Messaging'" when there is no application.
            features.Summary.Add($"Resource '{resource.Name}'{(resource.Category?.Name is { Length: > 0 } c ? $" in category '{c}'" : string.Empty)}{(resource.Application?.Name is { Length: > 0 } a ? $" of application '{a}'" : string.Empty)}");
        }

        if (context.C4DiagramId.HasValue)
        {
            Gallerel.Libraries.Model.Config.C4DiagramModel diagram = await _source.GetDiagramAsync(context.C4DiagramId.Value);
            if (diagram == null)
            {
                return $"No C4 diagram found with id {context.C4DiagramId.Value}.";
            }

            features.AddTags(diagram.Tags?.Select(t => t.TagId))
                    .AddText(diagram.Name);
            features.Summary.Add($"C4 diagram '{diagram.Name}' with {diagram.Tags?.Count ?? 0} tag(s)");

            if (context.C4NodeId.HasValue)
            {
                // The node is searched only among this diagram's nodes, so a node id from another
                // diagram gives the mismatch message.
                Gallerel.Libraries.Model.Config.C4DiagramNodeModel node = diagram.Nodes?.FirstOrDefault(n => n.C4DiagramNodeId == context.C4NodeId.Value);
                if (node == null)
                {
                    return $"Node {context.C4NodeId.Value} does not belong to diagram {context.C4DiagramId.Value}.";
                }

                // Resolved values win over the node's own, and the entity name falls back to the
                // display name; the local ct holds the component type name.
                string entityName = node.EntityName ?? node.DisplayName;
                string ct = node.ResolvedComponentTypeName ?? node.ComponentTypeName;
                features.AddName(ct)
                        .AddName(node.ResolvedTechnology ?? node.Technology)
                        .AddText(entityName);

                features.Summary.Add($"Node '{entityName}'{(string.IsNullOrWhiteSpace(ct) ? string.Empty : $" of component type '{ct}'")}");
            }
        }
        else if (context.C4NodeId.HasValue)
        {
            // Nodes are only reachable through their diagram, so a node id without a diagram id is
            // rejected.
            return "c4NodeId needs c4DiagramId.";
        }

        if (!string.IsNullOrWhiteSpace(context.ArticleSlug))
        {
            // The slug is trimmed for the lookup, but the message below quotes it untrimmed.
            Gallerel.Libraries.Model.Config.Article source = _source.GetBySlug(context.ArticleSlug!.Trim());
            // A missing article, one without ArticleId, a child article (ParentId set) and a
            // deleted article all give the same not-found message.
            if (!(source?.ArticleId).HasValue || source.ParentId.HasValue || source.IsDeleted)
            {
                return $"No document found with slug '{context.ArticleSlug}'.";
            }

            features.AddTags(source.Tags?.Select(t => t.TagId))
                    .AddText(source.Title);

            features.Summary.Add($"Article '{source.Title}' with {source.Tags?.Count ?? 0} tag(s)");
        }

        if (!string.IsNullOrWhiteSpace(context.Text))
        {
            // Text needs no lookup, so this anchor never produces an error.
            features.AddText(context.Text);
            features.Summary.Add($"Text: {context.Text!.Trim()}");
        }

        // null tells RecommendAsync that every given anchor resolved.
        return null;
    }
}

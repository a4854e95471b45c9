/*
 * Answers a change-impact query for one top-level, non-deleted article found by slug. It asks the
 * source which articles depend on it up to a depth, and returns them with totals. Invalid input
 * and unknown slugs come back as plain message strings rather than exceptions.
 */
using Gallerel.Libraries.Core;

namespace Gallerel.Core.McpServer.Features.DocumentationHealth.Application;

/// <summary>
/// Builds the change-impact answer for one documented article: the saved links walked
/// from it, outward to whatever depends on it.
/// </summary>
public sealed class ChangeImpactToolService : IChangeImpactToolService
{
    private readonly IChangeImpactSource _source;

    public ChangeImpactToolService(IChangeImpactSource source)
    {
        _source = source;
    }

    public Task<object> GetAsync(string slug, int? depth, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(slug))
        {
            return Task.FromResult<object>("A slug is required.");
        }

        // A null depth passes this check and is forwarded as null. The reply then reports 6 as the
        // depth.
        if (depth is < 1 or > 10)
        {
            return Task.FromResult<object>($"depth must be between 1 and {10}.");
        }

        var article = _source.GetBySlug(slug.Trim());

        // A missing article, one without an id, a child part with a parent, or a deleted one are
        // all reported the same way. The message echoes the untrimmed slug.
        if (article?.ArticleId is not { } articleId
            || article.ParentId is not null
            || article.IsDeleted)
        {
            return Task.FromResult<object>($"No document found with slug '{slug}'.");
        }

        // Cancellation is checked once, after the lookup and before the impact walk.
        ct.ThrowIfCancellationRequested();

        // A null result from the source is treated as no dependents.
        var entries = _source.GetImpact(articleId, depth) ?? [];

        var dependents = entries
            .Select(e => new ChangeImpactEntryDto(
                e.ArticleId,
                e.Title ?? string.Empty,
                e.Slug ?? string.Empty,
                (byte)e.DocumentType,
                e.Depth,
                e.Kind.ToString(),
                e.Advisory,
                e.Path))
            .ToList();

        // The reply includes two counts: all dependents and the advisory ones. For example, three
        // entries with one advisory give 3 and 1.
        return Task.FromResult<object>(
            new ChangeImpactDto(
                articleId,
                article.Slug ?? string.Empty,
                article.Title,
                (byte)article.DocumentType,
                depth ?? 6,
                dependents.Count,
                dependents.Count(e => e.Advisory),
                dependents));
    }
}

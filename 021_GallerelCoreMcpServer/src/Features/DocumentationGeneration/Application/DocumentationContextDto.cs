using Gallerel.Core.McpServer.Features.Recommendations.Application;

namespace Gallerel.Core.McpServer.Features.DocumentationGeneration.Application;

/// <summary>
/// One part of a profile's emit list — either a main body an AI agent should pick at most one of, or a snippet
/// that must always be merged in (e.g. <c>Language-Markdown</c>).
/// </summary>
/// <param name="Name">Display name of the partial (<c>Template-Overview</c>, <c>Language-Markdown</c>, …).</param>
/// <param name="Kind"><c>"Template"</c> or <c>"Snippet"</c> — derived from the partial's <c>Type</c> column.</param>
/// <param name="IsMainBody">
/// <c>true</c> for a body the agent chooses one of (only ever true when <paramref name="Kind"/> is <c>Template</c>);
/// snippets are always merged unconditionally.
/// </param>
/// <param name="IsRequired">Marks a part as required; lets the consumer surface "always include" emphasis.</param>
/// <param name="SnippetSlug">
/// RST slug ready to drop into <c>*.index.rst</c> / <c>*.content.rst</c> via <c>.. include:: rst_{type}_{slug}.{name}.rst</c>.
/// Templates and snippets share the same slug structure (<c>{entitytype}_{siteslug}-{platformslug}</c> for site-specific,
/// <c>{entitytype}</c> when global).
/// </param>
public record RecommendedProfilePartDto(
    string Name,
    string Kind,
    bool IsMainBody,
    bool IsRequired,
    string SnippetSlug);

/// <summary>
/// The agreed article profile that should be followed for the current <c>(entity, site, platform)</c> combination,
/// with each partial's resolved RST slug embedded so the consumer can generate the include cookie without a follow-up lookup.
/// </summary>
/// <param name="Slug">Profile slug — e.g. <c>core</c>, <c>complete</c>, <c>errorscenario</c>.</param>
/// <param name="Title">Display title — e.g. <c>Core</c>, <c>Complete</c>.</param>
/// <param name="Reason">
/// One short phrase explaining why this profile wins — surfaced verbatim to the consumer, e.g.
/// <c>"archived businessprocess"</c>, <c>"reactivated entity (was archived)"</c>, <c>"default — no special signal"</c>.
/// </param>
/// <param name="Parts">
/// All parts the agent should emit for this profile, ordered (templates first then snippets, each group by part order).
/// Exactly one entry has <see cref="RecommendedProfilePartDto.IsMainBody"/> = <c>true</c>; the rest are shared snippets.
/// </param>
public record RecommendedProfileDto(
    string Slug,
    string Title,
    string Reason,
    IReadOnlyList<RecommendedProfilePartDto> Parts);

/// <summary>
/// Full context for automatic documentation generation, containing everything needed for an AI agent
/// to write a fully lifecycle-specific documentation article without guessing.
/// </summary>
/// <param name="Entity">The resolved entity with all fields.</param>
/// <param name="Relations">Related entities this entity references or is referenced by.</param>
/// <param name="ExistingArticles">Already-published articles for cross-referencing (1 per site/platform/lifecycle).</param>
/// <param name="RecommendedTemplates">Article templates matching the entity type and lifecycle stage.</param>
/// <param name="RecommendedSnippets">Snippets matching the entity type and lifecycle stage.</param>
/// <param name="RecommendedProfile">
/// <b>Canonical article profile for this combination.</b> One entry, with each part's RST slug already embedded — the
/// consumer should generate every part it includes from this single source instead of re-querying slugs from the catalog.
/// <c>null</c> when no profile reaches 100% match for the caller's classification.
/// </param>
/// <param name="Guidance">
/// Agent instructions for what to generate, based on entity type, lifecycle stage (default/archived/reactivated),
/// existing article coverage, and article profile requirements.
/// </param>
public record DocumentationContextDto(
    DocumentationEntityDto Entity,
    IReadOnlyList<string> Relations,
    IReadOnlyList<ExistingArticleDto> ExistingArticles,
    IReadOnlyList<ArticleRecommendationDto> RecommendedTemplates,
    IReadOnlyList<ArticleRecommendationDto> RecommendedSnippets,
    RecommendedProfileDto? RecommendedProfile,
    IReadOnlyList<string> Guidance);

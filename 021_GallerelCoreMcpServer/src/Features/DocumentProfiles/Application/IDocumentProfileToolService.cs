using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.DocumentProfiles.Application;

/// <summary>
/// MCP-DEV-018 application service for document-profile management tools
/// (<c>Features/DocumentProfiles/Tools/DocumentProfileMcpTools.cs</c>). Lists and
/// reads profile types, creates profiles, replaces part sets idempotently,
/// and reads a profile composition.
/// </summary>
/// <remarks>
/// ENV-SCOPE LOCK (OC-01): every method re-resolves the environment database per
/// call; ambient <c>DefaultDB</c> is never mutated.
/// </remarks>
public interface IDocumentProfileToolService
{
    /// <summary>Lists document profiles with HEAD parts; optional case-insensitive search over Name/Description/Category/Filter.</summary>
    Task<IReadOnlyList<DocumentProfileSummaryDto>> ListAsync(
        [Description("Optional search over Name, Description, Category, Filter.")]
        string? search,
        CancellationToken ct = default);

    /// <summary>Gets one document profile with its ordered HEAD (Draft-or-Published) parts; error when the slug is unknown or not a profile.</summary>
    Task<object> GetAsync(
        [Description("Profile article slug (Article.Name, DocumentProfile = true).")]
        string slug,
        CancellationToken ct = default);

    /// <summary>
    /// Creates a document profile, then saves supplied parts stage-and-publish. 400 on
    /// missing domain / invalid document type or part; 409 when the slug exists.
    /// </summary>
    Task<object> CreateAsync(
        CreateDocumentProfileRequestDto request,
        CancellationToken ct = default);

    /// <summary>
    /// Updates profile metadata (supplied flags only) and/or a supplied
    /// parts replacement list. 400 on unknown profile, negative parts/resources,
    /// or invalid/duplicate parts.
    /// </summary>
    Task<object> UpdateAsync(
        UpdateDocumentProfileRequestDto request,
        CancellationToken ct = default);

    /// <summary>
    /// Exact-desired-state part set of a profile (stage-and-publish, idempotent).
    /// Existing <c>PostId</c>s are never reused or renumbered; explicit
    /// <c>IsActive=false</c> on a new part fails loudly.
    /// </summary>
    Task<object> SetPartsAsync(
        [Description("The profile article's Name (slug).")]
        string slug,
        [Description("Exact desired parts (stage-and-publish, idempotent on same-shape re-runs; never enables existing inactive parts).")]
        IReadOnlyList<DocumentProfilePartInput> parts,
        CancellationToken ct = default);

    /// <summary>
    /// Profile plus its ordered composition parts, resolved HEAD-preferred (Draft over
    /// Published) per part, with <c>EffectiveSource</c> in {Draft, Published, None}.
    /// 404 when the slug is unknown or the article is not a document profile.
    /// </summary>
    Task<object> GetCompositionAsync(
        [Description("Profile article slug (Article.Name, DocumentProfile = true).")]
        string slug,
        CancellationToken ct = default);

    /// <summary>
    /// Creates an article from a document profile (one-shot, MCP-DEV-020):
    /// binds the article to the profile, copies the profile's HEAD-defined parts
    /// (ordered, Draft, sequential PostIds, never enabled) seeded from
    /// <paramref name="request"/>.ContentParts, and writes atomically through
    /// <c>AddArticleAggregate</c>. 400 on a non-profile or unknown profile id or
    /// an Enabled assignment; 409 on a name already in the environment.
    /// Sub-resource creates go through focused per-resource tools afterwards.
    /// </summary>
    Task<object> CreateArticleFromProfileAsync(
        CreateArticleFromProfileRequestDto request,
        CancellationToken ct = default);

    /// <summary>
    /// Replaces an existing article's aggregate content parts. 400 on missing
    /// article, duplicate PostIds, or Enabled content parts. Complements the
    /// additive focused tools (PostIds allocated after the existing maximum).
    /// </summary>
    Task<object> UpdateContentPartsAsync(
        UpdateArticleContentPartsRequestDto request,
        CancellationToken ct = default);

    /// <summary>
    /// Sets or clears an article's DocumentProfileId with NO content mutation at
    /// all (no <c>AddArticleAggregate</c>, no Draft staging). 400 on missing
    /// article or an unknown/non-profile Id.
    /// </summary>
    Task<object> SetArticleProfileAsync(
        SetArticleDocumentProfileRequestDto request,
        CancellationToken ct = default);
}

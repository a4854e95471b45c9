/*
 * Creates, updates and retires generated Articles, each found by its generation source and key.
 * Write first looks up the Article and returns early for deleted documents or create-only
 * requests. Otherwise it either creates the Article or rewrites only its changed generated
 * fragments, inside one TransactionScope. Tags and links are applied after that scope commits.
 * MarkRetired puts a banner in front of one generated section and adds a marking tag, and that tag
 * is what turns a repeat call into a no-op. Tag names are trimmed and deduplicated
 * case-insensitively, resolved to rows, and only ever added, never removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Writes generated documentation into the Knowledge Space.
/// A generated document is an Article identified by its <see cref="Article.GenerationSource"/> and
/// <see cref="Article.GenerationKey"/>, built from the selected Document Profile's Generated Part zones and connected to the things it explains.
/// </summary>
public partial class GeneratedDocumentManager : BaseManager, IGeneratedDocumentWriter
{
    /// <summary>
    /// The data contexts and managers are all built from the same connection string and user, so
    /// every write in one call runs under the same identity.
    /// </summary>
    private readonly Articles articleContext;
    private readonly DocumentProfileParts partContext;
    private readonly RepositoryEntitiesInArticles linkContext;
    private readonly Tags tagContext;
    private readonly ArticleManager articleManager;
    private readonly ArticleRelationsManager relationsManager;
    /// <summary>
    /// Lazy, so the revision manager is only constructed when a revision is actually captured: when
    /// Update has changed parts, or when MarkRetired writes a banner.
    /// </summary>
    private readonly Lazy<ArticleRevisionManager> revisionManager;

    /// <inheritdoc/>
    public GeneratedDocumentManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
    {
        articleContext = new Articles(databaseConnectionString, currentUser);
        partContext = new DocumentProfileParts(databaseConnectionString, currentUser);
        linkContext = new RepositoryEntitiesInArticles(databaseConnectionString, currentUser);
        tagContext = new Tags(databaseConnectionString, currentUser);

        articleManager = new ArticleManager(databaseConnectionString, currentUser);
        relationsManager = new ArticleRelationsManager(databaseConnectionString, currentUser);

        revisionManager = new Lazy<ArticleRevisionManager>(() => new ArticleRevisionManager(databaseConnectionString, currentUser));
    }

    /// <inheritdoc/>
    public virtual Article? Find(string generationSource, string generationKey)
    {
        // EnsureKey throws an ArgumentException for a null or blank source or key before any query
        // runs.
        EnsureKey(generationSource, generationKey);
        return articleContext.SelectByGenerationKey(generationSource, generationKey);
    }

    /// <inheritdoc/>
    public virtual List<Article> FindByKeyPrefix(string generationSource, string generationKeyPrefix)
    {
        // The prefix goes through the same check, so a blank prefix throws instead of matching
        // every Article of the source.
        EnsureKey(generationSource, generationKeyPrefix);
        return articleContext.SelectByGenerationKeyPrefix(generationSource, generationKeyPrefix);
    }

    /// <inheritdoc/>
    public virtual string NewUniqueSlug(string wantedSlug, IReadOnlySet<string> reservedSlugs)
    {
        // A null reserved set is replaced by an empty one, so the article manager always receives
        // a set.
        return articleManager.NewUniqueSlug(wantedSlug, reservedSlugs ?? new HashSet<string>());
    }

    /// <inheritdoc/>
    public virtual GeneratedDocumentWriteResult Write(GeneratedDocumentWriteRequest request, Guid correlationId)
    {
        ArgumentNullException.ThrowIfNull(request);
        EnsureKey(request.GenerationSource, request.GenerationKey);
        // Checked up front because Create and Update pass the version to the planner with a
        // null-forgiving operator.
        if (string.IsNullOrWhiteSpace(request.GeneratorVersion))
        {
            throw new ArgumentException("A generator version is required for the Generated Part markers.", nameof(request));
        }

        // The Guid returned here is passed to every write, tag and revision call made by this
        // request.
        var guid = GetGuid(correlationId);
        var result = new GeneratedDocumentWriteResult();

        var existing = articleContext.SelectByGenerationKey(request.GenerationSource, request.GenerationKey);
        // The deleted check comes before the create-only check, so a deleted document is reported
        // as SkippedDeleted in both modes and is never recreated under the same key.
        if (existing?.ArticleId is not null && existing.IsDeleted)
        {
            result.Outcome = GeneratedDocumentOutcome.SkippedDeleted;
            result.ArticleId = existing.ArticleId;
            result.Slug = existing.Slug;
            return result;
        }
        if (existing?.ArticleId is not null && request.CreateMissingOnly)
        {
            result.Outcome = GeneratedDocumentOutcome.Skipped;
            result.ArticleId = existing.ArticleId;
            result.Slug = existing.Slug;
            return result;
        }

        int articleId;
        Article current;
        // Creating or updating the Article and its content parts commit together. Complete is only
        // reached when no exception is thrown and the deleted branch did not return. Returning
        // there disposes the scope without Complete, and nothing had been written yet.
        using (var scope = new TransactionScope(TransactionScopeOption.Required))
        {
            if (existing?.ArticleId is null)
            {
                current = Create(request, result, guid);
            }
            else
            {
                // Re-read inside the scope so a document deleted in the meantime is skipped.
                current = articleContext.SelectById(existing.ArticleId.Value)!;
                // The null-forgiving operator on the previous line does not remove this check; a
                // row that has vanished or been deleted since the first lookup still ends as
                // SkippedDeleted.
                if (current?.ArticleId is null || current.IsDeleted)
                {
                    result.Outcome = GeneratedDocumentOutcome.SkippedDeleted;
                    result.ArticleId = existing.ArticleId;
                    result.Slug = existing.Slug;
                    return result;
                }
                Update(current, request, result, guid);
            }

            // ArticleId is copied out of the scope because the result and the tag and link steps
            // need it after the commit.
            articleId = current.ArticleId!.Value;
            scope.Complete();
        }

        result.ArticleId = articleId;
        result.Slug = current.Slug;

        // Tags and links run outside the transaction, so a failure here leaves the committed
        // content in place. The += keeps the count that Create already stored for tags saved with
        // a new Article.
        result.TagsAdded += EnsureTags(current, request.Tags, guid, result.Warnings);
        SyncLinks(articleId, request, result, guid);

        return result;
    }

    /// <inheritdoc/>
    public virtual GeneratedDocumentWriteResult MarkRetired(
        string generationSource, string generationKey, string sectionKey, string? banner, string tag, Guid correlationId)
    {
        // The tag is required because it is both the visible retired marker and the check that
        // makes a repeat call a no-op.
        EnsureKey(generationSource, generationKey);
        if (string.IsNullOrWhiteSpace(tag))
        {
            throw new ArgumentException("A retired document needs the tag that marks it.", nameof(tag));
        }

        var guid = GetGuid(correlationId);
        var result = new GeneratedDocumentWriteResult();

        var existing = articleContext.SelectByGenerationKey(generationSource, generationKey);
        if (existing?.ArticleId is null)
        {
            result.Outcome = GeneratedDocumentOutcome.Skipped;
            return result;
        }
        result.ArticleId = existing.ArticleId;
        result.Slug = existing.Slug;
        if (existing.IsDeleted)
        {
            result.Outcome = GeneratedDocumentOutcome.SkippedDeleted;
            return result;
        }
        // Set before the remaining checks; a later deleted check overwrites it, while the
        // already-tagged return still reports Retired.
        result.Outcome = GeneratedDocumentOutcome.Retired;

        // Re-read by id to get the Article's current tags and Document Profile before deciding
        // what to write.
        var current = articleContext.SelectById(existing.ArticleId.Value);
        if (current?.ArticleId is null || current.IsDeleted)
        {
            result.Outcome = GeneratedDocumentOutcome.SkippedDeleted;
            return result;
        }
        // Deleted tag rows on the Article are ignored, and names are compared case-insensitively,
        // so "Retired" matches "retired".
        if ((current.Tags ?? []).Any(t => !t.IsDeleted && string.Equals(t.Name, tag, StringComparison.OrdinalIgnoreCase)))
        {
            return result; // Already retired; running the removal again changes nothing.
        }

        var articleId = current.ArticleId.Value;
        using (var scope = new TransactionScope(TransactionScopeOption.Required))
        {
            // An Article without a profile gets an empty part list, which leads to the warning
            // below and no banner.
            var parts = current.DocumentProfileId.HasValue ? partContext.SelectByProfileId(current.DocumentProfileId.Value) : new List<DocumentProfilePart>();
            // Only generated-content parts match, by trimmed Section Key ignoring case; the
            // sectionKey argument itself is not trimmed.
            var part = parts.FirstOrDefault(p => p?.DocumentProfilePartId is not null
                                                 && p.Kind == DocumentProfilePartKind.GeneratedContent
                                                 && string.Equals(p.SectionKey?.Trim(), sectionKey, StringComparison.OrdinalIgnoreCase));
            if (part is null)
            {
                result.Warnings.Add($"'{current.Title}' has no Generated Part with the Section Key '{sectionKey}', so the retired banner was not written; the tag marks it.");
            }
            else if (!string.IsNullOrWhiteSpace(banner))
            {
                // When the current fragment parses as a Generated Part marker, its generator and
                // body are kept; otherwise the generator is empty and the banner stands on its
                // own.
                var generator = GeneratedPartMarker.TryParse(
                    articleContext.SelectContentPartsByParent(articleId).FirstOrDefault(fragment => fragment.PartId == part.DocumentProfilePartId)?.Content,
                    out var marker,
                    out var existingBody)
                    ? marker.Generator
                    : string.Empty;
                // The banner goes first, then a blank line, then the old body. For example, banner
                // " Retired " and body "Old text" become "Retired\n\nOld text" before
                // normalization.
                var body = GeneratedDocumentPlanner.NormalizeBody($"{banner.Trim()}\n\n{existingBody ?? string.Empty}");
                var stamped = GeneratedPartMarker.Compose(sectionKey, body, generator);

                // The revision is captured before the fragment is overwritten. RevisionWritten is
                // true only when Capture returns a revision.
                result.RevisionWritten = revisionManager.Value.Capture(current, ArticleRevisionReason.BeforeGeneratorWrite, guid) is not null;
                articleContext.UpsertContentPart(
                    articleId, part.DocumentProfilePartId!.Value, stamped, ArticleContentType.Markdown, guid);
                result.ChangedSectionKeys.Add(sectionKey);
            }

            scope.Complete();
        }

        // Plain assignment, because the retired tag is the only tag this call applies.
        result.TagsAdded = EnsureTags(current, [tag], guid, result.Warnings);

        return result;
    }

    /// <summary>
    /// Validates everything a new Article needs before any row is written, so invalid input throws
    /// without touching the store.
    /// </summary>
    private Article Create(GeneratedDocumentWriteRequest request, GeneratedDocumentWriteResult result, Guid guid)
    {
        if (string.IsNullOrWhiteSpace(request.Title))
        {
            throw new ArgumentException("A new generated document needs a title.", nameof(request));
        }
        if (request.DocumentProfileId <= 0)
        {
            throw new ArgumentException("A new generated document needs a Document Profile.", nameof(request));
        }
        // Any other document type is rejected, even though the request property accepts it.
        if (request.DocumentType is not (ArticleDocumentType.Article or ArticleDocumentType.Snippet))
        {
            throw new ArgumentException("A generator writes Articles and Snippets only.", nameof(request));
        }

        // The title is made unique per document type with the qualifier, so two generated
        // documents with the same wanted title both get saved while their keys stay distinct.
        var title = articleManager.NewUniqueTitle(request.Title, request.DocumentType, request.TitleQualifier);
        // The slug comes from request.Slug, or from the title when no slug is given, and is made
        // unique.
        var slug = articleManager.NewUniqueSlug(string.IsNullOrWhiteSpace(request.Slug) ? request.Title : request.Slug);

        var article = new Article
        {
            Title = title,
            Slug = slug,
            Content = string.Empty,
            ContentType = ArticleContentType.Markdown,
            DocumentType = request.DocumentType,
            DocumentProfileId = request.DocumentProfileId,
            GenerationSource = request.GenerationSource,
            GenerationKey = request.GenerationKey,
            GenerationDefinition = request.GenerationDefinition,
            Tags = ResolveTags(request.Tags, guid, result.Warnings)
        };

        var created = articleManager.Save(article, guid);
        // Counts the tags ResolveTags returned, which leaves out deleted tags and tags that could
        // not be created.
        result.TagsAdded = article.Tags.Count;
        result.Title = created.Title;

        // An empty dictionary of existing fragments means every part is decided without a prior
        // fragment to compare against. Sections that no part places are collected into
        // UnplacedSectionKeys.
        var decisions = GeneratedDocumentPlanner.DecideParts(
            partContext.SelectByProfileId(request.DocumentProfileId), new Dictionary<int, Article>(), request.Sections,
            request.GeneratorVersion!, result.UnplacedSectionKeys);
        foreach (var decision in decisions)
        {
            // Every decision is written here, not only the Changed ones, because the new Article
            // has no fragments yet.
            articleContext.UpsertContentPart(created.ArticleId!.Value, decision.PartId, decision.Content, ArticleContentType.Markdown, guid);
        }
        // Runs once, after all fragments have been upserted.
        relationsManager.RefreshSnippetInclusions(created.ArticleId!.Value, guid);

        result.Outcome = GeneratedDocumentOutcome.Created;
        return created;
    }

    private void Update(Article root, GeneratedDocumentWriteRequest request, GeneratedDocumentWriteResult result, Guid guid)
    {
        var articleId = root.ArticleId!.Value;

        // An Article without a profile is planned against an empty part list, so every section
        // ends up unplaced.
        var parts = root.DocumentProfileId.HasValue ? partContext.SelectByProfileId(root.DocumentProfileId.Value) : new List<DocumentProfilePart>();
        if (parts.Count == 0)
        {
            result.Warnings.Add($"'{root.Title}' has no Document Profile, so its generated sections have nowhere to go; assign a profile that serves the generator.");
        }

        // The first fragment found per part is the one the decision compares against.
        var existingByPart = articleContext.SelectContentPartsByParent(articleId).Where(fragment => fragment.PartId is not null)
                                           .GroupBy(fragment => fragment.PartId!.Value).Select(group => group.First())
                                           .ToDictionary(fragment => fragment.PartId!.Value);

        // The planner compares each part's existing fragment with the new section. A part whose
        // fragment carries a human edit is reported as drifted and is not among the changed
        // decisions.
        var decisions = GeneratedDocumentPlanner.DecideParts(parts, existingByPart, request.Sections, request.GeneratorVersion!, result.UnplacedSectionKeys);
        var changed = decisions.Where(d => d.Changed).ToList();

        result.ChangedSectionKeys.AddRange(changed.Select(d => d.SectionKey));
        result.DriftedSectionKeys.AddRange(decisions.Where(d => d.Drifted).Select(d => d.SectionKey));

        // A revision is captured, and snippet inclusions refreshed, only when at least one
        // fragment changes, so an unchanged rerun writes no content and reports Unchanged.
        if (changed.Count > 0)
        {
            result.RevisionWritten = revisionManager.Value.Capture(root, ArticleRevisionReason.BeforeGeneratorWrite, guid) is not null;
            foreach (var decision in changed)
            {
                articleContext.UpsertContentPart(articleId, decision.PartId, decision.Content, ArticleContentType.Markdown, guid);
            }
            relationsManager.RefreshSnippetInclusions(articleId, guid);
            result.Outcome = GeneratedDocumentOutcome.Updated;
        }
        else
        {
            result.Outcome = GeneratedDocumentOutcome.Unchanged;
        }

        // Compared ordinally with null treated as empty, so null against "" is no change. This
        // runs whatever the outcome, so an Unchanged document can still have its definition
        // updated.
        if (!string.Equals(root.GenerationDefinition ?? string.Empty, request.GenerationDefinition ?? string.Empty, StringComparison.Ordinal))
        {
            articleContext.UpdateGenerationDefinition(articleId, request.GenerationDefinition, guid);
        }
    }

    /// <summary>
    /// Resolves the requested tag names to Tag rows, creating the ones that don't exist yet. A tag the host has deleted is left out with a warning rather
    /// than resurrected: restoring it is the host's call, not the generator's.
    /// </summary>
    private List<Tag> ResolveTags(IEnumerable<string> names, Guid guid, List<string> warnings)
    {
        var resolved = new List<Tag>();
        foreach (var name in Normalize(names))
        {
            // Lookup is by the trimmed name that Normalize produced.
            var tag = tagContext.SelectByName(name);
            if (tag?.TagId is null)
            {
                // Only SqlException becomes a warning and skips the name; any other exception
                // propagates.
                try
                {
                    tag = tagContext.Insert(new Tag { Name = name, IsActive = true, IsDeleted = false }, guid);
                }
                catch (Microsoft.Data.SqlClient.SqlException ex)
                {
                    warnings.Add($"The tag '{name}' could not be created: {ex.Message}");
                    continue;
                }
            }
            else if (tag.IsDeleted)
            {
                warnings.Add($"The tag '{name}' is deleted and was not applied; restore it to use it.");
                continue;
            }
            resolved.Add(tag);
        }
        return resolved;
    }

    /// <summary>
    /// Moves the Article's Entity links to the ones the sections produced, as DecideLinks says:
    /// owned Auto links no longer produced are removed, and missing ones are added as Auto links.
    /// </summary>
    private void SyncLinks(int articleId, GeneratedDocumentWriteRequest request, GeneratedDocumentWriteResult result, Guid guid)
    {
        var diff = GeneratedDocumentPlanner.DecideLinks(linkContext.SelectByArticle(articleId), request.Links, request.OwnedLinkTypes);
        foreach (var link in diff.ToRemove)
        {
            linkContext.Delete(articleId, link.EntityType, link.EntityId, guid);
        }

        foreach (var link in diff.ToAdd)
        {
            linkContext.Insert(articleId, link.EntityType, link.EntityId, C4LinkOriginType.Auto, guid);
        }

        result.LinksAdded += diff.ToAdd.Count;
        result.LinksRemoved += diff.ToRemove.Count;
    }

    /// <summary>
    /// Adds any of the named tags the Article doesn't carry yet. Tags are additive and a removal is a person's call, so this run never takes one off
    /// an existing document.
    /// </summary>
    private int EnsureTags(Article root, IEnumerable<string> names, Guid guid, List<string> warnings)
    {
        // Seeded with the Article's existing tag ids. For example, an Article carrying tag 7, with
        // names resolving to 7 and 9, gets only 9 added and the method returns 1.
        var already = new HashSet<int>((root.Tags ?? []).Where(t => t.TagId.HasValue).Select(t => t.TagId!.Value));
        var added = 0;
        foreach (var tag in ResolveTags(names, guid, warnings))
        {
            if (already.Add(tag.TagId!.Value))
            {
                articleContext.AddArticleTag(root.ArticleId!.Value, tag.TagId.Value, guid);
                added++;
            }
        }
        return added;
    }

    /// <summary>
    /// An iterator that runs lazily; a null sequence yields nothing. For example, " Api ", "api",
    /// null and "" yield only "Api", the first spelling seen.
    /// </summary>
    private static IEnumerable<string> Normalize(IEnumerable<string> names)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var name in names ?? Enumerable.Empty<string>())
        {
            var value = name?.Trim();
            if (!string.IsNullOrEmpty(value) && seen.Add(value))
            {
                yield return value;
            }
        }
    }

    /// <summary>
    /// Shared by every public entry point, so no query or write runs without both identity parts.
    /// </summary>
    private static void EnsureKey(string generationSource, string generationKey)
    {
        if (string.IsNullOrWhiteSpace(generationSource) || string.IsNullOrWhiteSpace(generationKey))
        {
            throw new ArgumentException("A generated document is identified by its GenerationSource and GenerationKey; both are required.");
        }
    }
}

/// <summary>One generated building block carried into the Knowledge Space.</summary>
/// <param name="SectionKey">The Generated Part zone the section belongs to on the Document Profile.</param>
/// <param name="Body">The section's own markdown.</param>
public sealed record GeneratedDocumentSection(string SectionKey, string Body);

/// <summary>One connection the generated document has to an information system or an interface.</summary>
/// <param name="EntityType">The Knowledge Space entity type.</param>
/// <param name="EntityId">The local surrogate id of the entity.</param>
public sealed record GeneratedDocumentLink(ArticleLinkEntityType EntityType, int EntityId);

/// <summary>
/// Everything a generator hands over for one document.
/// </summary>
public sealed class GeneratedDocumentWriteRequest
{
    /// <summary>What emits the document.</summary>
    public string? GenerationSource { get; set; }

    /// <summary>The deterministic part of the document's identity.</summary>
    public string? GenerationKey { get; set; }

    /// <summary>The generator's version, used for the Generated Part markers.</summary>
    public string? GeneratorVersion { get; set; }

    /// <summary>Article or Snippet — generators produce documentation, never fragments or profiles.</summary>
    public ArticleDocumentType DocumentType { get; set; }

    /// <summary>The readable title. The store keeps titles unique, so a collision is disambiguated against what already exists; the key stays the identity.</summary>
    public string? Title { get; set; }

    /// <summary>The part of the title that distinguishes same-named documents of one type.</summary>
    public string? TitleQualifier { get; set; }

    /// <summary>The Slug. Left out, it is derived from the title.</summary>
    public string? Slug { get; set; }

    /// <summary>The Document Profile whose Generated Part zones hold the sections. Required when the document is created.</summary>
    public int DocumentProfileId { get; set; }

    /// <summary>The generation definition stored on the Article; it is updated whenever it differs from the stored value.</summary>
    public string? GenerationDefinition { get; set; }

    /// <summary>The tags the document carries as generated. Missing tags are created; tags already on the document — and tags added by hand — are left alone.</summary>
    public List<string> Tags { get; } = new();

    /// <summary>The generated building blocks, matched to the profile's Generated Part zones by Section Key.</summary>
    public List<GeneratedDocumentSection> Sections { get; } = new();

    /// <summary>The information systems, interfaces, metrics and communication paths the document explains.</summary>
    public List<GeneratedDocumentLink> Links { get; } = new();

    /// <summary>The entity types whose connections the generator declares.</summary>
    public List<ArticleLinkEntityType> OwnedLinkTypes { get; } = new();

    /// <summary>When set, a document that already exists is left as it is.</summary>
    public bool CreateMissingOnly { get; set; }
}

/// <summary>What one <see cref="GeneratedDocumentWriteRequest"/> did to the Knowledge Space.</summary>
/// <example>
/// <code>
/// var result = documents.Write(request, Guid.NewGuid());
/// if (result.Outcome == GeneratedDocumentOutcome.Updated &amp;&amp; result.DriftedSectionKeys.Count &gt; 0)
/// {
///     Console.WriteLine($"{result.Slug}: rewrote [{string.Join(", ", result.ChangedSectionKeys)}]; hand edits kept in [{string.Join(", ", result.DriftedSectionKeys)}]");
/// }
/// </code>
/// </example>
public sealed class GeneratedDocumentWriteResult
{
    /// <summary>
    /// Every return path of Write and MarkRetired sets this to one of Created, Updated, Unchanged,
    /// Skipped, SkippedDeleted or Retired.
    /// </summary>
    public GeneratedDocumentOutcome Outcome { get; set; }

    /// <summary>The Article's surrogate id; set once the document exists or was found existing.</summary>
    public int? ArticleId { get; set; }

    /// <summary>
    /// Slug is set whenever an Article was found or created; Title is set only by Create.
    /// </summary>
    public string? Slug { get; set; }
    public string? Title { get; set; }

    /// <summary>The Section Key of every part whose fragment was created or rewritten by this run.</summary>
    public List<string> ChangedSectionKeys { get; } = new();

    /// <summary>The Section Key of every part left untouched because its fragment carried a human edit.</summary>
    public List<string> DriftedSectionKeys { get; } = new();

    /// <summary>The Section Key of every generated section the document's Document Profile doesn't place.</summary>
    public List<string> UnplacedSectionKeys { get; } = new();

    /// <summary>Whether a revision was captured before the generator wrote to the document.</summary>
    public bool RevisionWritten { get; set; }

    public int LinksAdded { get; set; }
    public int LinksRemoved { get; set; }
    /// <summary>
    /// In Write this counts tags saved at creation plus those EnsureTags added; in MarkRetired it
    /// is 0 or 1, for the retired tag.
    /// </summary>
    public int TagsAdded { get; set; }

    /// <summary>Anything worth reporting that isn't an error, such as a tag that could not be applied or a section that could not be placed.</summary>
    public List<string> Warnings { get; } = new();
}

/*
 * Turns a ContentSearchScope into one repository query and maps the returned rows into
 * SearchableDocuments made of labelled text fields. GetCandidatesAsync passes the scope's filters
 * and LIKE patterns to SelectSearchCandidates and converts the rows with ToSet and Map. When asset
 * kinds are requested and a shared asset repository exists, it also collects the asset names
 * referenced in body and section text and attaches their titles. Each document gets a title field,
 * an optional body, one field per section or section definition, and one field per tag and
 * metadata value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// Reads searchable documents from the Config database, scoped to document types, titles, tags, metadata and content
/// sections. It returns raw text per field; the searchers decide what a match is.
/// </summary>
public sealed class ArticleContentSearchProvider : IContentSearchProvider
{
    private readonly Articles _articles;
    /// <summary>
    /// May be null, in which case asset titles are never looked up, whatever the scope asks for.
    /// </summary>
    private readonly ISharedAssetRepository _sharedAssets;

    /// <summary>Creates the provider against the Config database.</summary>
    /// <param name="articles">The Articles data access.</param>
    /// <param name="sharedAssets">The shared asset table, read only when the scope references asset kinds.</param>
    public ArticleContentSearchProvider(Articles articles, ISharedAssetRepository sharedAssets = null)
    {
        _articles = articles ?? throw new ArgumentNullException(nameof(articles));
        _sharedAssets = sharedAssets;
    }

    /// <inheritdoc />
    public async Task<ContentSearchCandidateSet> GetCandidatesAsync(ContentSearchScope scope, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(scope);
        // Cancellation is checked once, before the database call; the repository read itself
        // receives no token.
        ct.ThrowIfCancellationRequested();

        // Asset kinds are sent to the repository only when their titles will be resolved;
        // otherwise null is sent in their place.
        var includeAssets = scope.AssetKinds.Count > 0 && _sharedAssets is not null;

        // Each word is escaped into its own %word% pattern, and document types are passed as their
        // integer values.
        var candidates = _articles.SelectSearchCandidates(
            scope.DocumentTypes.Select(t => (int)t).ToList(),
            scope.Words.Select(ContentSearchLikePattern.Wrap).ToList(),
            scope.SearchTitles,
            scope.SearchContent,
            scope.SearchMetadata,
            scope.IncludeDeleted,
            scope.MaxDocuments,
            includeAssets ? scope.AssetKinds.Select(k => (int)k).ToList() : null);

        var set = ToSet(candidates);

        if (includeAssets)
        {
            // The title lookup runs after mapping because the asset names come from the mapped
            // fields' text.
            var titles = await _sharedAssets.GetTitlesByNames(ReferencedAssetNames(set.Documents)).ConfigureAwait(false);
            AttachAssetTitles(set.Documents, titles);
        }

        return set;
    }

    /// <summary>Collects the asset names referenced from the given documents' body and section text.</summary>
    /// <param name="documents">The candidate documents.</param>
    /// <returns>The distinct asset names, case-insensitively.</returns>
    public static HashSet<string> ReferencedAssetNames(IEnumerable<SearchableDocument> documents)
    {
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Only body and section text is scanned, and empty fields are skipped; titles, tags and
        // metadata are never scanned.
        foreach (var field in documents.SelectMany(d => d.Fields).Where(
                     static f => f.Kind is ContentSearchFieldKind.Body or ContentSearchFieldKind.Section && !string.IsNullOrEmpty(f.Text)))
        {
            // Group 1 of each token expression is taken as the asset name. The case-insensitive
            // set keeps a single entry when the same name appears in different case or in several
            // documents.
            foreach (System.Text.RegularExpressions.Match match in ArticleReferenceTokens.NdiTokenRegex.Matches(field.Text))
            {
                set.Add(match.Groups[1].Value);
            }

            foreach (System.Text.RegularExpressions.Match match in ArticleReferenceTokens.NdfTokenRegex.Matches(field.Text))
            {
                set.Add(match.Groups[1].Value);
            }
        }

        return set;
    }

    /// <summary>Attaches the live titles to the documents, so every rendering site resolves assets the same way.</summary>
    /// <param name="documents">The candidate documents.</param>
    /// <param name="titles">Titles by name, case-insensitively.</param>
    public static void AttachAssetTitles(IEnumerable<SearchableDocument> documents, IReadOnlyDictionary<string, string> titles)
    {
        ArgumentNullException.ThrowIfNull(titles);

        foreach (var document in documents)
        {
            // Every document receives the same dictionary instance, so all documents resolve an
            // asset name to the same title.
            document.AssetTitles = titles;
        }
    }

    /// <summary>Builds the candidate set, carrying the real match count beside the returned documents.</summary>
    /// <param name="candidates">Rows from the repository, empty when nothing matched.</param>
    /// <returns>The converted set.</returns>
    public static ContentSearchCandidateSet ToSet(List<ContentSearchCandidate> candidates)
    {
        ArgumentNullException.ThrowIfNull(candidates);

        // The total is read from the first row only. Math.Max keeps it from falling below the
        // number of rows actually returned: a reported 0 with 3 rows gives 3, so Truncated stays
        // false.
        return new ContentSearchCandidateSet
        {
            Documents = candidates.Select(Map).ToList(),
            TotalCandidates = candidates.Count == 0 ? 0 : Math.Max(candidates[0].TotalCandidates, candidates.Count),
        };
    }

    /// <summary>Maps one repository row to a searchable document.</summary>
    /// <param name="candidate">The repository row.</param>
    /// <returns>The document with its searchable fields.</returns>
    public static SearchableDocument Map(ContentSearchCandidate candidate)
    {
        ArgumentNullException.ThrowIfNull(candidate);

        // HtmlSnippet candidates are never profile-based, even with a profile id, which matches
        // how the replace store loads them.
        var profileBased = candidate.DocumentType != ArticleDocumentType.HtmlSnippet;

        var document = new SearchableDocument
        {
            ArticleId = candidate.ArticleId,
            DocumentType = candidate.DocumentType,
            Title = candidate.Title ?? string.Empty,
            Slug = candidate.Slug ?? string.Empty,
            Changed = candidate.Changed,
            ChangedBy = candidate.ChangedBy,
            IsShipped = ArticleGenerationSource.IsShipped(candidate.GenerationSource),
            IsProfileBased = candidate.DocumentProfileId.HasValue && profileBased,
            IsDeleted = candidate.IsDeleted,
            Tags = candidate.Tags.Select(static t => t.Name).Where(static n => !string.IsNullOrEmpty(n)).ToList(),
        };

        // The title field is always registered, even when the title is empty.
        document.Fields.Add(new SearchableField
        {
            Kind = ContentSearchFieldKind.Title,
            Name = "Title",
            Text = document.Title,
        });

        // An empty body adds no field, unlike the title. Profile-based documents label their body
        // "Main body".
        if (!string.IsNullOrEmpty(candidate.Content))
        {
            document.Fields.Add(new SearchableField
            {
                Kind = ContentSearchFieldKind.Body,
                Name = document.IsProfileBased ? "Main body" : "Content",
                Text = candidate.Content,
                ContentType = candidate.ContentType,
            });
        }

        // Parts are ordered by SortOrder, with PartArticleId breaking ties, so the field order
        // stays stable when sort orders repeat.
        foreach (var part in candidate.Parts.OrderBy(static p => p.SortOrder).ThenBy(static p => p.PartArticleId))
        {
            // A part with a DefinitionKind contributes only its name, as a PartDefinition field,
            // and is skipped when it has no name; its content is never searched.
            if (part.DefinitionKind is not null)
            {
                if (!string.IsNullOrEmpty(part.Name))
                {
                    document.Fields.Add(new SearchableField
                    {
                        Kind = ContentSearchFieldKind.PartDefinition,
                        Name = "Section definition",
                        SectionKey = part.SectionKey,
                        Text = part.Name,
                    });
                }
            }
            else if (!string.IsNullOrEmpty(part.Content))
            {
                // Section fields carry the part's article id and its byte part kind cast to
                // DocumentProfilePartKind, or null when the part kind is absent.
                document.Fields.Add(new SearchableField
                {
                    Kind = ContentSearchFieldKind.Section,
                    Name = string.IsNullOrEmpty(part.Name) ? "Section" : part.Name,
                    SectionKey = part.SectionKey,
                    ContentArticleId = part.PartArticleId,
                    PartKind = part.PartKind is byte kind ? (DocumentProfilePartKind)kind : null,
                    Text = part.Content,
                    ContentType = part.ContentType,
                });
            }
        }

        // Empty tag names were already removed when Tags was built, so each remaining tag becomes
        // exactly one field.
        foreach (var tag in document.Tags)
        {
            document.Fields.Add(new SearchableField
            {
                Kind = ContentSearchFieldKind.Tag,
                Name = "Tag",
                Text = tag,
            });
        }

        // Empty metadata values are dropped. A value with no field name is labelled "Metadata".
        foreach (var metadata in candidate.MetadataValues.Where(static v => !string.IsNullOrEmpty(v.Value)))
        {
            document.Fields.Add(new SearchableField
            {
                Kind = ContentSearchFieldKind.Metadata,
                Name = string.IsNullOrEmpty(metadata.FieldName) ? "Metadata" : metadata.FieldName,
                Text = metadata.Value,
            });
        }

        return document;
    }
}

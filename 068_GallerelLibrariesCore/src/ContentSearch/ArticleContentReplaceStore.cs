/*
 * Connects the replace workflow to the Config database. Load reads one top-level article into a
 * ReplaceableDocument whose fields carry the editable text, and Save writes the edited texts back
 * through the composite manager. Profile-based articles are expanded by ToFields into one field
 * per content part. Every other article gets a single "body" field that holds Content.
 * ToSaveRequest reverses that layout: field keys link each edited text back to the part id or main
 * body it came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// Loads a text-bearing target as a <see cref="ReplaceableDocument"/> and saves selected replacements back. Profile-based
/// documents are loaded as a full composite; non-profile documents are read directly.
/// </summary>
public sealed class ArticleContentReplaceStore : IContentReplaceStore
{
    /// <summary>
    /// All three data-access objects are built from the same connection string and domain user.
    /// </summary>
    private readonly Articles _articles;
    private readonly DocumentProfileCompositeManager _composites;
    private readonly ArticleImpactManager _impact;

    /// <summary>Creates the store against the Config database.</summary>
    /// <param name="connectionString">The Config connection string.</param>
    /// <param name="domainUser">The domain user recorded for diffs and audit.</param>
    public ArticleContentReplaceStore(string connectionString, string domainUser)
    {
        _articles = new Articles(connectionString, domainUser);
        _composites = new DocumentProfileCompositeManager(connectionString, domainUser);
        _impact = new ArticleImpactManager(connectionString, domainUser);
    }

    /// <inheritdoc />
    public ReplaceableDocument Load(int articleId)
    {
        Article article;
        try
        {
            article = _articles.SelectById(articleId);
        }
        catch (InvalidOperationException)
        {
            // SelectById throws when the article does not exist.
            article = null;
        }

        // A missing article, one without an id, or one with a parent returns null. Only top-level
        // articles are ever offered for replacement, so callers must handle null.
        if (article?.ArticleId is null || article.ParentId is not null)
        {
            return null;
        }

        // HtmlSnippet articles are never profile-based, even when they carry a profile id, so they
        // always take the single-field path below.
        var document = new ReplaceableDocument
        {
            ArticleId = article.ArticleId.Value,
            DocumentType = article.DocumentType,
            Title = article.Title ?? string.Empty,
            Slug = article.Slug ?? string.Empty,
            Changed = ((ConfigCreatedChangedItem)article).Changed,
            IsDeleted = ((ConfigDeletedItem)article).IsDeleted,
            IsShipped = ShippedDocumentException.IsShipped(article),
            IsProfileBased = article.DocumentProfileId.HasValue && article.DocumentType != ArticleDocumentType.HtmlSnippet,
        };

        // Non-profile articles expose one field keyed "body" that has no PartId, which
        // ToSaveRequest routes to MainBodyContent.
        if (!document.IsProfileBased)
        {
            document.Fields.Add(new ReplaceableField
            {
                Key = "body",
                Name = "Content",
                Text = article.Content ?? string.Empty,
                ContentType = article.ContentType,
            });

            return document;
        }

        // Profile-based articles take their fields from the composite, so the field list follows
        // the composite's content parts.
        var composite = _composites.Compose(article);
        document.Fields.AddRange(ToFields(composite));

        return document;
    }

    /// <summary>Builds the surface fields of a composite: one for each content part.</summary>
    /// <param name="composite">The composite of the document.</param>
    /// <returns>The fields of the content parts in their saved order.</returns>
    public static IEnumerable<ReplaceableField> ToFields(DocumentProfileComposite composite)
    {
        ArgumentNullException.ThrowIfNull(composite);

        // Only Content parts become fields, so other part kinds cannot be edited here. Ordering by
        // SortOrder keeps the field order the same between loads.
        foreach (var part in composite.Parts.Where(p => p.Kind == DocumentProfilePartKind.Content).OrderBy(p => p.SortOrder))
        {
            // The master part reuses the key "body", and every other part gets a key built from
            // its part id, so keys differ for each part.
            yield return new ReplaceableField
            {
                Key = part.IsMasterContentPart ? "body" : ContentReplaceFieldKeys.Part(part.DocumentProfilePartId),
                Name = string.IsNullOrEmpty(part.Name) ? "Main body" : part.Name,
                SectionKey = part.SectionKey,
                PartId = part.DocumentProfilePartId,
                ContentArticleId = part.IsMasterContentPart ? null : part.ContentArticleId,

                // The master part speaks through the linked document, not through Content.
                Text = (part.IsMasterContentPart ? composite.MainBodyContent : part.Content) ?? string.Empty,
                ContentType = part.ContentType,
            };
        }
    }

    /// <inheritdoc />
    public void Save(ReplaceableDocument document, IReadOnlyDictionary<string, string> texts, Guid correlationId)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(texts);

        // Every document, profile-based or not, is saved through SaveComposite with the
        // AdministrativeEdit reason. The correlation id is passed through unchanged.
        _composites.SaveComposite(document.ArticleId, ToSaveRequest(document, texts), correlationId,
            ArticleRevisionReason.AdministrativeEdit);
    }

    /// <summary>Builds the composite save request: the edited text for every field that has any.</summary>
    /// <param name="document">The document the fields belong to.</param>
    /// <param name="texts">The saved text per field key; fields missing here are left untouched.</param>
    /// <returns>The request the composite manager can save.</returns>
    public static DocumentProfileCompositeSaveRequest ToSaveRequest(ReplaceableDocument document, IReadOnlyDictionary<string, string> texts)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(texts);

        var request = new DocumentProfileCompositeSaveRequest();
        foreach (var field in document.Fields)
        {
            // Texts are matched to fields by key. A field with no entry is skipped, so an empty
            // dictionary yields an empty request, and keys that match no field are ignored.
            if (!texts.TryGetValue(field.Key, out var text))
            {
                continue;
            }

            // A field with a PartId becomes a part save that keeps the field's content type. Only
            // a field without one sets MainBodyContent.
            if (field.PartId is int partId)
            {
                request.ContentParts.Add(new DocumentProfileContentPartSave
                {
                    PartId = partId,
                    Content = text,
                    ContentType = field.ContentType,
                });

                continue;
            }

            // The document field carries no part id.
            request.MainBodyContent = text;
        }

        return request;
    }

    /// <inheritdoc />
    public int CountIncludedBy(int snippetArticleId)
        => _impact.GetImpact(snippetArticleId, null).Count;
}

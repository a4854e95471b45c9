using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Core.McpServer.Features.Articles.Application;

/// <summary>
/// Deletes and restores user documents through the write store. Documents are soft-deleted, never physically removed, and deleting is
/// never blocked by references. Shipped documents are refused by the store.
/// </summary>
public sealed class ArticleLifecycleToolService : IArticleLifecycleToolService
{
    private readonly IArticleWriteStore _store;

    /// <summary>Initializes a new instance of the <see cref="ArticleLifecycleToolService"/> class.</summary>
    /// <param name="store">The shared write store.</param>
    public ArticleLifecycleToolService(IArticleWriteStore store)
    {
        _store = store;
    }

    /// <summary>
    /// Soft-deletes the document with the given slug when it is of the expected type. Returns an advisory list of references to it.
    /// </summary>
    /// <param name="slug">The document slug.</param>
    /// <param name="expectedType">The type the type-specific tool expects.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The delete result, or a plain message when the slug is unknown, the wrong type, or already deleted.</returns>
    public Task<object> DeleteAsync(string slug, ArticleDocumentType expectedType, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(slug))
        {
            return Task.FromResult<object>("A slug is required.");
        }

        // The slug is trimmed for the lookup, but messages echo the caller's untrimmed input.
        Article? article = _store.GetBySlug(slug.Trim());

        // Rows with a ParentId are not treated as top-level documents, so they get the same "not
        // found" reply as an unknown slug.
        if (article?.ArticleId is null || article.ParentId is not null)
        {
            return Task.FromResult<object>($"No document found with slug '{slug}'.");
        }

        if (article.IsDeleted)
        {
            return Task.FromResult<object>($"'{slug}' is already deleted.");
        }

        // The type check comes after the deleted check, so a deleted document of the wrong type
        // reports "already deleted".
        if (article.DocumentType != expectedType)
        {
            return Task.FromResult<object>($"'{slug}' is a {TypeName(article.DocumentType)}; use delete_{ToolSuffix(article.DocumentType)}.");
        }

        ct.ThrowIfCancellationRequested();

        // Warnings are built before the delete runs, so reference lookup sees the document while
        // it is still live. If the store then refuses a shipped document, those warnings are
        // thrown away.
        IReadOnlyList<string> warnings = BuildDependencyWarnings(article.ArticleId.Value);

        try
        {
            // Each call passes a fresh Guid as the operation id, so two deletes never share one.
            _store.Delete(article.ArticleId.Value, Guid.NewGuid());
        }
        catch (ShippedDocumentException ex)
        {
            // Only a shipped-document refusal becomes a plain message. Any other store exception
            // reaches the caller.
            return Task.FromResult<object>(ex.Message);
        }

        // Title and Slug come from the copy read before the delete, not from a re-read.
        return Task.FromResult<object>(
            new ArticleLifecycleResultDto(article.ArticleId.Value, article.Slug ?? string.Empty, article.Title, (byte)article.DocumentType, true, warnings));
    }

    /// <summary>
    /// Restores the soft-deleted document with the given slug. The slug lookup scans live and deleted rows, so the document is found.
    /// </summary>
    /// <param name="slug">The document slug.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The restore result, or a plain message when the slug is unknown or the document is not deleted.</returns>
    public Task<object> RestoreAsync(string slug, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(slug))
        {
            return Task.FromResult<object>("A slug is required.");
        }

        Article? article = _store.GetBySlug(slug.Trim());

        // Restore does not check the document type, so any top-level type can be restored through
        // this method.
        if (article?.ArticleId is null || article.ParentId is not null)
        {
            return Task.FromResult<object>($"No document found with slug '{slug}'.");
        }

        if (!article.IsDeleted)
        {
            return Task.FromResult<object>($"'{slug}' is not deleted.");
        }

        ct.ThrowIfCancellationRequested();

        _store.Restore(article.ArticleId.Value, Guid.NewGuid());

        return Task.FromResult<object>(
            new ArticleLifecycleResultDto(article.ArticleId.Value, article.Slug ?? string.Empty, article.Title, (byte)article.DocumentType, false, []));
    }

    /// <summary>
    /// Builds advisory notes for the documents that reference the one about to be deleted. Nothing is blocked by this.
    /// </summary>
    /// <param name="articleId">The id of the document being deleted.</param>
    /// <returns>One note per live inbound reference; empty when nothing else references the document.</returns>
    private List<string> BuildDependencyWarnings(int articleId)
    {
        var warnings = new List<string>();

        // A null result from the store is treated as no relations.
        IReadOnlyList<ArticleRelation> relations = _store.GetRelations(articleId) ?? [];

        foreach (ArticleRelation relation in relations)
        {
            // Only live documents that point at this one produce a warning. Outbound links and
            // references from deleted documents are skipped.
            if (relation.Direction != ArticleRelationDirection.Inbound || relation.IsDeleted)
            {
                continue;
            }

            string who = $"{TypeName(relation.DocumentType)} '{relation.Title}' ({relation.Slug})";

            warnings.Add(relation.Kind switch
            {
                ArticleRelationKind.Include => $"Included by {who}; it will show a missing snippet.",
                ArticleRelationKind.SnippetPart => $"{who} uses it in a Snippet Part; that Part will show a missing snippet.",
                ArticleRelationKind.DocumentProfile => $"{who} is composed from this profile; it keeps its content but loses its structure.",
                ArticleRelationKind.Template => $"{who} was created from this Template.",
                ArticleRelationKind.CloneSource => $"{who} was cloned from it.",
                _ => $"{who} references it."
            });
        }

        return warnings;
    }

    /// <summary>Gets the display name for a document type, used in messages.</summary>
    /// <param name="documentType">The document type.</param>
    /// <returns>The display name.</returns>
    internal static string TypeName(ArticleDocumentType documentType)
    {
        return documentType switch
        {
            ArticleDocumentType.Snippet => "Snippet",
            ArticleDocumentType.Template => "Template",
            ArticleDocumentType.DocumentProfile => "Document Profile",
            _ => "Article",
        };
    }

    /// <summary>Gets the lowercase tool-name suffix for a document type, used in the type-mismatch message.</summary>
    /// <param name="documentType">The document type.</param>
    /// <returns>article, snippet, template, or document_profile.</returns>
    internal static string ToolSuffix(ArticleDocumentType documentType)
    {
        return documentType switch
        {
            ArticleDocumentType.Snippet => "snippet",
            ArticleDocumentType.Template => "template",
            ArticleDocumentType.DocumentProfile => "document_profile",
            _ => "article",
        };
    }
}

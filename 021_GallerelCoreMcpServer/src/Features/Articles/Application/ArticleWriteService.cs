/*
 * Creates, partially updates and duplicates Articles, checking input before the store saves
 * anything. Create and update validate tag and custom value ids through the validator. All three
 * check that the trimmed title is free for the document type, and update also checks a requested
 * slug. Each save gets a fresh sequential correlation id. Store exceptions about slug resolution,
 * dangling content parts and shipped documents are rethrown as InvalidOperationException, with
 * guidance for the caller. A missing, child or deleted source yields null instead of an error, and
 * ToDetail maps every saved entity to ArticleDetailDto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.Articles.Application;

/// <summary>
/// Writes Articles through the <see cref="IArticleWriteStore"/> seam: title and slug uniqueness
/// per document type, reference validation, and save. Update is partial-by-design - omitted
/// fields are left untouched.
/// </summary>
public sealed class ArticleWriteService : IArticleWriteService
{
    private readonly IArticleWriteStore _store;
    private readonly IArticleReferenceValidator _validator;

    public ArticleWriteService(IArticleWriteStore store, IArticleReferenceValidator validator)
    {
        _store = store;
        _validator = validator;
    }

    /// <summary>
    /// Referenced ids are validated before the title check, and the title is checked for
    /// availability in trimmed form under the requested document type.
    /// </summary>
    public async Task<ArticleDetailDto> CreateAsync(CreateArticleRequestDto request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        if (string.IsNullOrWhiteSpace(request.Title))
        {
            throw new InvalidOperationException("Title is required.");
        }

        await _validator.ValidateTagIdsAsync(request.TagIds, ct);
        // The null article id marks a document that does not exist yet; update passes the existing
        // article's id here instead.
        await _validator.ValidateCustomValueIdsAsync(request.CustomValueIds, null, ct);

        var title = request.Title.Trim();
        if (!_store.IsTitleAvailable(title, (ArticleDocumentType)request.DocumentType))
        {
            throw new InvalidOperationException($"Title '{title}' is already in use.");
        }

        string slug;
        try
        {
            // Receives the requested slug as sent, possibly null, together with the trimmed title.
            // An ArgumentException raised here becomes InvalidOperationException, with the inner
            // exception kept.
            slug = _store.ResolveNewSlug(request.Slug, title);
        }
        catch (ArgumentException ex)
        {
            throw new InvalidOperationException(ex.Message, ex);
        }

        // Link collections start empty. ToTags collapses duplicate ids, so TagIds [3, 3, 5]
        // produce two ArticleTag entries.
        var article = new Article
        {
            Title = title,
            Slug = slug,
            Content = request.Content,
            ContentType = (ArticleContentType)request.ContentType,
            DocumentType = (ArticleDocumentType)request.DocumentType,
            StartDate = ToStoredUtc(request.StartDate),
            EndDate = ToStoredUtc(request.EndDate),
            ReviewDate = ToStoredUtc(request.ReviewDate),
            IsActive = request.IsActive,
            IsDeleted = false,
            ArticleTags = ToTags(request.TagIds),
            Resources = new List<Resource>(),
            Applications = new List<Gallerel.Libraries.Model.Config.Application>(),
            Categories = new List<Category>(),
            CustomMetaDatas = null!
        };

        var saved = _store.SaveWithAssignments(article, request.CustomValueIds, SequentialGuid.NewSequentialGuid());

        return ToDetail(saved);
    }

    /// <summary>
    /// Only supplied fields change. A null Content, ContentType, IsActive, date or TagIds keeps the
    /// stored value, so a request carrying only Content rewrites just the body. An empty TagIds
    /// list, unlike null, clears all tags.
    /// </summary>
    public async Task<ArticleDetailDto?> UpdateAsync(UpdateArticleRequestDto request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        if (string.IsNullOrWhiteSpace(request.Slug))
        {
            throw new InvalidOperationException("A slug is required.");
        }

        // A missing, child or deleted article answers null without saving; a document of
        // another type is a loud error.
        var existing = _store.GetBySlug(request.Slug.Trim());
        if (existing?.ArticleId is null || existing.ParentId is not null || existing.IsDeleted)
        {
            return null;
        }

        // The slug lookup only yields the id. The article is then reloaded through
        // GetByIdWithLinks, and a null result there also answers null.
        var article = _store.GetByIdWithLinks(existing.ArticleId.Value);
        if (article?.ArticleId is null)
        {
            return null;
        }

        // DocumentType is optional. When it is given and differs from the stored type, the error
        // names the update tool that matches the stored type.
        if (request.DocumentType is { } expected && expected != (byte)article.DocumentType)
        {
            throw new InvalidOperationException(
                $"'{request.Slug.Trim()}' is a {ArticleLifecycleToolService.TypeName(article.DocumentType)}; use update_{ArticleLifecycleToolService.ToolSuffix(article.DocumentType)}.");
        }

        await _validator.ValidateTagIdsAsync(request.TagIds, ct);
        await _validator.ValidateCustomValueIdsAsync(request.CustomValueIds, article.ArticleId, ct);

        // Title is applied before slug. If either throws, the save below is never reached.
        ApplyTitle(article, request.Title);
        ApplyNewSlug(article, request.NewSlug);

        if (request.Content != null)
        {
            article.Content = request.Content;
        }

        if (request.ContentType is { } contentType)
        {
            article.ContentType = (ArticleContentType)contentType;
        }

        if (request.IsActive is { } isActive)
        {
            article.IsActive = isActive;
        }

        // A date can be set but not cleared: a null request date falls back to the stored one. A
        // Local-kind date is converted to UTC first.
        article.StartDate = ToStoredUtc(request.StartDate) ?? article.StartDate;
        article.EndDate = ToStoredUtc(request.EndDate) ?? article.EndDate;
        article.ReviewDate = ToStoredUtc(request.ReviewDate) ?? article.ReviewDate;

        if (request.TagIds != null)
        {
            article.ArticleTags = ToTags(request.TagIds);
        }

        Article saved;
        try
        {
            // Dangling content parts and a Shipped Document save are refused loudly; nothing
            // was saved.
            saved = _store.UpdateWithAssignments(article, article.DocumentProfileId,
                request.CustomValueIds, SequentialGuid.NewSequentialGuid());
        }
        catch (DanglingContentPartsException ex)
        {
            throw new InvalidOperationException(
                ex.Message + " Resolve them with update_article_content_parts (resolutions); nothing was saved.", ex);
        }
        catch (ShippedDocumentException ex)
        {
            throw new InvalidOperationException(
                ex.Message + " Use duplicate_article to make an editable copy; nothing was saved.", ex);
        }

        return ToDetail(saved);
    }

    /// <summary>
    /// Runs synchronously and returns completed tasks. Title availability is checked against the
    /// target document type when one is given, otherwise against the source's type, so copying a
    /// Snippet into an Article tests the title among Articles.
    /// </summary>
    public Task<ArticleDetailDto?> DuplicateAsync(string slug, string newTitle, ArticleDocumentType? targetDocumentType = null, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(slug))
        {
            throw new InvalidOperationException("A slug is required.");
        }

        if (string.IsNullOrWhiteSpace(newTitle))
        {
            throw new InvalidOperationException("A new title is required.");
        }

        var source = _store.GetBySlug(slug.Trim());
        if (source?.ArticleId is null || source.ParentId is not null || source.IsDeleted)
        {
            return Task.FromResult<ArticleDetailDto?>(null);
        }

        if (!_store.IsTitleAvailable(newTitle.Trim(), targetDocumentType ?? source.DocumentType))
        {
            throw new InvalidOperationException($"Title '{newTitle.Trim()}' is already in use.");
        }

        try
        {
            var saved = _store.Duplicate(source.ArticleId.Value, newTitle.Trim(), SequentialGuid.NewSequentialGuid(),
                targetDocumentType);
            return Task.FromResult<ArticleDetailDto?>(ToDetail(saved));
        }
        catch (ArgumentException ex)
        {
            throw new InvalidOperationException(ex.Message, ex);
        }
    }

    /// <summary>
    /// A null title leaves the stored one. Whitespace-only text throws. Availability is checked
    /// only when the trimmed title differs ordinally from the current one, so resending the same
    /// title passes, but a case change such as "guide" to "Guide" is checked.
    /// </summary>
    private void ApplyTitle(Article article, string? requestedTitle)
    {
        if (requestedTitle is null)
        {
            return;
        }

        var trimmed = requestedTitle.Trim();
        if (trimmed.Length == 0)
        {
            throw new InvalidOperationException("When supplied, title must not be empty.");
        }

        if (!string.Equals(trimmed, article.Title, StringComparison.Ordinal) &&
            !_store.IsTitleAvailable(trimmed, article.DocumentType))
        {
            throw new InvalidOperationException($"Title '{trimmed}' is already in use.");
        }

        article.Title = trimmed;
    }

    private void ApplyNewSlug(Article article, string? requestedSlug)
    {
        if (requestedSlug is null)
        {
            return;
        }

        // Normalize first, then a supplied slug must be exactly free; the article's own slug
        // is the only allowed collision (unchanged slug).
        var normalized = ArticleSlugHelper.Normalize(requestedSlug);

        // An empty or blank result after normalization is refused before any availability lookup.
        if (string.IsNullOrWhiteSpace(normalized))
        {
            throw new InvalidOperationException("When supplied, newSlug must contain at least one letter or digit.");
        }

        if (!string.Equals(normalized, article.Slug, StringComparison.Ordinal) && !_store.IsSlugAvailable(normalized))
        {
            throw new InvalidOperationException($"Slug '{normalized}' is already in use.");
        }

        article.Slug = normalized;
    }

    /// <summary>
    /// Only Local-kind values are converted to UTC. Utc and Unspecified values, and null, come back
    /// unchanged, so an Unspecified time is stored exactly as sent.
    /// </summary>
    private static DateTime? ToStoredUtc(DateTime? value)
    {
        return value is { Kind: DateTimeKind.Local } local ? local.ToUniversalTime() : value;
    }

    /// <summary>
    /// A null list counts as empty. Distinct keeps first-seen order, so [5, 3, 5] becomes tags 5
    /// then 3, each carrying only its id.
    /// </summary>
    private static List<ArticleTag> ToTags(IReadOnlyList<int> tagIds)
    {
        return (tagIds ?? Array.Empty<int>())
            .Distinct()
            .Select(id => new ArticleTag { ArticleTagId = id })
            .ToList();
    }

    /// <summary>
    /// Tags with a null or blank Name are dropped from the list. A missing ArticleId maps to 0, and
    /// both enums are cast to byte. Other callers in the assembly can use this because it is
    /// internal.
    /// </summary>
    internal static ArticleDetailDto ToDetail(Article article)
    {
        var tagNames = (article.ArticleTags ?? new List<ArticleTag>())
            .Where(tag => !string.IsNullOrWhiteSpace(tag?.Name))
            .Select(tag => tag.Name!)
            .ToList();

        return new ArticleDetailDto(
            Id: article.ArticleId ?? 0,
            Title: article.Title,
            Content: article.Content,
            ContentType: (byte)article.ContentType,
            DocumentType: (byte)article.DocumentType,
            StartDate: article.StartDate,
            EndDate: article.EndDate,
            ReviewDate: article.ReviewDate,
            IsActive: article.IsActive,
            CreatedUtc: article.Created,
            Tags: tagNames,
            Slug: article.Slug,
            GenerationSource: article.GenerationSource,
            GenerationKey: article.GenerationKey);
    }
}

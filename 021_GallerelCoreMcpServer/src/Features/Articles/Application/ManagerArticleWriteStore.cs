/*
 * Implements the write-store seam by forwarding every call to an injected ArticleManager, with no
 * checks or state of its own. Most methods pass their arguments straight through. Update is routed
 * to a SaveWithAssignments overload that also takes the stored profile id. Delete and Restore wrap
 * the id in a new Article before calling the manager.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.Articles.Application;

/// <summary>
/// Production adapter over <see cref="ArticleManager"/> - every operation delegates.
/// </summary>
public class ManagerArticleWriteStore : IArticleWriteStore
{
    /// <summary>
    /// The manager is the adapter's only dependency and its only state.
    /// </summary>
    private readonly ArticleManager _articleManager;

    public ManagerArticleWriteStore(ArticleManager articleManager)
    {
        _articleManager = articleManager;
    }

    public Article? GetBySlug(string slug)
    {
        return _articleManager.GetBySlug(slug);
    }

    public Article? GetByIdWithLinks(int articleId)
    {
        return _articleManager.GetByIdWithLinks(articleId);
    }

    public bool IsTitleAvailable(string title, ArticleDocumentType documentType)
    {
        return _articleManager.IsTitleAvailable(title, documentType);
    }

    public bool IsSlugAvailable(string slug)
    {
        return _articleManager.IsSlugAvailable(slug);
    }

    public string NewUniqueSlug(string baseSlug)
    {
        return _articleManager.NewUniqueSlug(baseSlug);
    }

    public string ResolveNewSlug(string? requestedSlug, string title)
    {
        return _articleManager.ResolveNewSlug(requestedSlug, title);
    }

    public Article SaveWithAssignments(Article article, IReadOnlyList<int> customValueIds, Guid correlationId)
    {
        return _articleManager.SaveWithAssignments(article, customValueIds, correlationId);
    }

    /// <summary>
    /// The manager has no separate update method here. The stored document profile id picks the
    /// four-argument SaveWithAssignments overload, while create uses the three-argument one.
    /// </summary>
    public Article UpdateWithAssignments(Article article, int? storedDocumentProfileId,
        IReadOnlyList<int> customValueIds, Guid correlationId)
    {
        return _articleManager.SaveWithAssignments(article, storedDocumentProfileId, customValueIds, correlationId);
    }

    public Article Duplicate(int articleId, string title, Guid correlationId,
        ArticleDocumentType? targetDocumentType = null)
    {
        return _articleManager.Duplicate(articleId, title, correlationId, targetDocumentType);
    }

    public void Delete(int articleId, Guid correlationId)
    {
        // The Article built here sets only ArticleId, so every other property keeps its initial
        // value when it reaches the manager.
        _articleManager.Delete(new Article { ArticleId = articleId }, correlationId);
    }

    public void Restore(int articleId, Guid correlationId)
    {
        // Built the same way as in Delete: an Article carrying only the id.
        _articleManager.Restore(new Article { ArticleId = articleId }, correlationId);
    }

    public List<ArticleRelation> GetRelations(int articleId)
    {
        // Returns whatever list the manager produces for the id, without copying or filtering it.
        return _articleManager.GetRelations(articleId);
    }
}

using System;
using System.Collections.Generic;
using System.Transactions;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// ArticleTag
/// </summary>
public class ArticleTagManager : BaseManager
{
    /// <summary>
    /// The key InvalidateCache clears after every write here.
    /// </summary>
    const string cacheKey_AllActive = "ArticleTags_GetAllActive";

    readonly ArticleTags articleTagContext;

    /// <summary>
    /// Construktor
    /// </summary>
    /// <param name="connectionString"></param>
    /// <param name="domainUser"></param>
    public ArticleTagManager(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
        articleTagContext = new(connectionString, domainUser);
    }

    /// <summary>
    /// Inserts or updates a row in the ArticleTag table.
    /// </summary>
    /// <param name="articleTag">Instance of requested ArticleTag type.</param>
    /// <param name="correlationId"></param>
    /// <returns>Returns inserted item from database.</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public virtual ArticleTag Save(ArticleTag articleTag, Guid correlationId)
    {
        // The message goes in as the parameter name, since this overload of ArgumentNullException
        // takes paramName.
        if (articleTag == null)
            throw new ArgumentNullException($"{nameof(articleTag)} must be set");

        // A tag with an id is updated, one without is inserted; the cache is cleared either way.
        if (articleTag.ArticleTagId != null)
            articleTag = this.articleTagContext.Update(articleTag, GetGuid(correlationId));
        else
            articleTag = this.articleTagContext.Insert(articleTag, GetGuid(correlationId));

        this.InvalidateCache();

        return articleTag;
    }

    /// <summary>
    /// The number of ArticleTags matching the given filters.
    /// </summary>
    /// <param name="filter">filter e.g. "Email" will filter based on the keywords
    /// "Email" in the ArticleTag</param>
    /// <param name="includeDeleted">Include Deleted ArticleTags</param>
    /// <param name="includeUses">Count uses of the specific tag</param>
    /// <returns>Amount of matching ArticleTags</returns>
    public virtual int CountSearch(string filter, bool includeDeleted = false, bool includeUses = false)
    {
        // Passes straight through to the data context; filter semantics are defined there.
        return this.articleTagContext.CountSearch(filter, includeDeleted, includeUses);
    }

    /// <summary>
    /// Returns all ArticleTags from Config.ArticleTag table and sub tables matching the given filters.
    /// </summary>
    /// <param name="numberOfItems">How many matching rows should be returned.</param>
    /// <param name="page">Page to return, depends on filter.</param>
    /// <param name="filter">filter e.g. "Email" will filter based on the keywords "Email" in the ArticleTag</param>
    /// <param name="orderBy">order the result by this string, e.g ArticleTag.ArtifactName desc</param>
    /// <param name="includeDeleted">Include Deleted ArticleTags</param>
    /// <returns>List of ArticleTags.</returns>
    public virtual List<ArticleTag> Search(int numberOfItems, int page, string filter = "", string orderBy = "", bool includeDeleted = false)
    {
        return this.articleTagContext.Search(numberOfItems, page, filter, orderBy, includeDeleted);
    }

    /// <summary>
    /// Returns all ArticleTags from Config.ArticleTag table.
    /// </summary>
    /// <param name="includeUses">Include list of pages with use of the tag</param>
    /// <param name="numberOfItems">How many matching rows should be returned.</param>
    /// <param name="page">Page to return, depends on filter.</param>
    /// <param name="filter">filter e.g. "Email" will filter based on the keywords "Email" in the ArticleTag</param>
    /// <param name="orderBy">order the result by this string, e.g ArticleTag.ArtifactName desc</param>
    /// <param name="includeDeleted">Include Deleted ArticleTags</param>
    /// <returns>List of ArticleTags.</returns>
    public virtual List<ArticleTag> Search(out Dictionary<int, List<ArticleTags.ArticleTagUsage>> includeUses, int numberOfItems, int page, string filter = "", string orderBy = "", bool includeDeleted = false)
    {
        return this.articleTagContext.Search(out includeUses, numberOfItems, page, filter, orderBy, includeDeleted);
    }

    /// <summary>
    /// Will perform a logical delete of specified ArticleTag in database.
    /// </summary>
    /// <param name="articleTag">The object containing the record to be deleted.</param>
    /// <param name="correlationId"></param>
    public virtual void Delete(ArticleTag articleTag, Guid correlationId)
    {
        // A null tag reaches the context unchecked, unlike Save.
        this.articleTagContext.Delete(articleTag, GetGuid(correlationId));

        this.InvalidateCache();
    }

    /// <summary>
    /// Permanently removes the tag and every reference to it.
    /// </summary>
    public virtual void HardDelete(int articleTagId, Guid correlationId)
    {
        // The scope joins any ambient transaction, so with an outer scope the removal commits only
        // when that one does.
        using (TransactionScope Scope = new(TransactionScopeOption.Required))
        {
            this.articleTagContext.HardDelete(articleTagId, GetGuid(correlationId));

            Scope.Complete();
        }

        // Cleared after the scope ends; when joined to an outer scope the cache may be cleared
        // before the outer commit.
        this.InvalidateCache();
    }

    /// <summary>
    /// Removes the tag from every document but keeps the tag itself.
    /// </summary>
    public virtual void Clear(int tagId, Guid correlationId)
    {
        // The tag row stays; only its document links go, and the cache is cleared since usage may
        // be cached with it.
        this.articleTagContext.Clear(tagId, GetGuid(correlationId));

        this.InvalidateCache();
    }

    /// <summary>
    /// Method to Restore previously deleted ArticleTag {AdminAgentLog}
    /// </summary>
    /// <remarks>Returns a GetById on the restored ArticleTag</remarks>
    /// <param name="key">ArticleTagId</param>
    /// <param name="correlationId">Correlation Id</param>
    /// <returns>ArticleTag if found; otherwise null</returns>
    public ArticleTag? Restore(int key, Guid correlationId)
    {
        // GetById is read first so a missing id returns null without a write.
        ArticleTag? Current = GetById(key);

        if (Current == null)
            return null;

        Current.IsDeleted = false;

        // Goes through Save, so an existing id takes the update path and the cache is cleared.
        return Save(Current, GetGuid(correlationId));
    }

    /// <summary>
    /// Finds a specific ArticleTag using a unique ArticleTag id
    /// </summary>
    /// <param name="articleTagId">unique in database; ArticleTag Id</param>
    /// <returns>NULL otherwise an ArticleTag</returns>
    public ArticleTag? GetById(int articleTagId)
    {
        return this.articleTagContext.SelectById(articleTagId);
    }

    /// <summary>
    /// Finds a specific ArticleTag using a Name
    /// </summary>
    /// <param name="Name">unique in database; Name</param>
    /// <returns>NULL otherwise an ArticleTag</returns>
    public ArticleTag? GetByName(string Name)
    {
        return this.articleTagContext.SelectByName(Name);
    }

    /// <summary>
    /// Checks whether an ArticleTags Name is free to use.
    /// </summary>
    /// <param name="name">Name to check for unique name</param>
    /// <returns>True if free to use</returns>
    public bool IsNameAvailable(string name)
    {
        // An existing name, deleted or not as SelectByName decides, makes the name unavailable;
        // the comparison rules are the data layer's.
        ArticleTag Result = this.articleTagContext.SelectByName(name);

        if (Result == null)
            return true;

        return false;
    }

    /// <summary>
    /// Returns the ArticleTags attached to each of the given MessageViews.
    /// </summary>
    public Dictionary<int, List<ArticleTag>> GetByMessageViewIds(List<int> messageViewIds)
    {
        // The result is keyed by MessageView id.
        return this.articleTagContext.SelectByMessageViewIds(messageViewIds);
    }

    /// <summary>
    /// Deletes ArticleTags ArticleTag from cache
    /// </summary>
    public void InvalidateCache()
    {
        this._cache.Invalidate(cacheKey_AllActive);
    }
}

/*
 * Reads and writes article tags, and the links between tags and message views, through stored
 * procedures via Dapper. Most methods fill a DynamicParameters set and pass it either to the
 * private Query helper, which opens its own connection, or to members of the DataAccess base
 * class. Insert and Update run their procedure inside a TransactionScope and then reread the tag
 * by id, so the caller gets the row as stored. Both Search overloads share MakeSearchParams. The
 * message-view methods compare old and new tag lists by id to decide which link rows to add or
 * remove.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Dapper;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Provides data access methods for managing article tags in the configuration database.
/// </summary>
public class ArticleTags(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
    #region Search

    /// <summary>
    /// Filter is sent only when it is non-empty, and orderBy only when it is not blank. A filter of
    /// "  " is therefore sent, but an orderBy of "  " is left out, and omitted values reach the
    /// procedure as absent rather than empty.
    /// </summary>
    private DynamicParameters MakeSearchParams(int numberOfItems, int page, string filter, string orderBy, bool includeDeleted, bool includeUses)
    {
        DynamicParameters p = new();

        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);
        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }
        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            p.Add("@orderBy", orderBy);
        }
        p.Add("@includeDeleted", includeDeleted);
        p.Add("@includeUses", includeUses);

        return p;
    }

    public List<ArticleTag> Search(int numberOfItems, int page, string filter = "", string orderBy = "", bool includeDeleted = false)
    {
        // No read methods are passed, so only the tag result set is mapped, even though the
        // procedure is the same one the usage overload calls.
        DynamicParameters p = this.MakeSearchParams(numberOfItems, page, filter, orderBy, includeDeleted, includeUses: false);

        return this.QueryMultiSelect<ArticleTag>(p, "cnfg_ArticleTags_Search", null, null);
    }

    /// <summary>
    /// Holds one row of the usage result set, which describes an object that uses a tag. Dapper
    /// fills it by column name.
    /// </summary>
    public class ArticleTagUsage
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public ArticleDocumentType? DocumentType { get; set; }
    }

    /// <summary>
    /// When includeUses is true, usedBy contains a dictionary of articleTagId and a list of objects 
    /// with tag information (type, name and description) for objects that are currently using this tag
    /// </summary>
    public List<ArticleTag> Search(out Dictionary<int, List<ArticleTagUsage>> includeUses, int numberOfItems, int page, string filter = "", string orderBy = "", bool includeDeleted = false)
    {
        DynamicParameters p = this.MakeSearchParams(numberOfItems, page, filter, orderBy, includeDeleted, includeUses: true);

        // A local dictionary is needed because C# lambdas cannot capture an out parameter. It is
        // copied to includeUses only after the query has finished.
        Dictionary<int, List<ArticleTagUsage>> includeUsesTemp = [];

        List<ArticleTag> result = this.QueryMultiSelect(p, "cnfg_ArticleTags_Search"
            , this.MakeReadMethods<ArticleTag, ArticleTagUsage>(
                (tpl, itemDictionary, grid) =>
                {
                    // Each row of the second result set is split at the "Id" column. The columns
                    // before it become tagId, and the rest map to the usage. The callback's return
                    // value of 1 is discarded, and the buffered read with ToList makes the
                    // callback run for every row.
                    var usages = grid.Read<int, ArticleTagUsage, int>(
                        (tagId, use) =>
                        {
                            // Usages are grouped by tag. Rows (5,A), (5,B) and (7,C) give
                            // {5:[A,B], 7:[C]}. A tag with no usage rows gets no key at all, not
                            // an empty list.
                            if (includeUsesTemp.ContainsKey(tagId))
                            {
                                includeUsesTemp[tagId].Add(use);
                            }
                            else
                            {
                                includeUsesTemp[tagId] = [use];
                            }
                            return 1;
                        },
                        "Id",
                        true
                        ).ToList();
                }), a => a.ArticleTagId.Value);

        includeUses = includeUsesTemp;
        return result;
    }

    /// <summary>
    /// Takes no paging or ordering, and applies the same non-empty rule for the filter as
    /// MakeSearchParams. Pass the same filter and flags as the matching Search call for the counts
    /// to agree.
    /// </summary>
    public int CountSearch(string filter, bool includeDeleted = false, bool includeUses = false)
    {
        DynamicParameters p = new();

        if (!string.IsNullOrEmpty(filter)) p.Add("@filter", filter);
        p.Add("@includeDeleted", includeDeleted);
        p.Add("@includeUses", includeUses);
        return this.Count(p, "cnfg_ArticleTags_CountSearch");
    }
    #endregion Search

    /// <summary>
    /// Select tags by articleTagId
    /// </summary>
    /// <param name="articelTagId">Tag id</param>
    /// <param name="includeDeleted">include deleted tags</param>
    public List<ArticleTag> SelectByArticleTagId(int articelTagId, bool includeDeleted)
    {
        DynamicParameters p = new();

        p.Add("@articleTagId", articelTagId);
        p.Add("@includeDeleted", includeDeleted);
        // Uses the same procedure as SelectById(int) but also passes includeDeleted, and returns
        // the full list instead of the first row.
        return Query("cnfg_ArticleTags_SelectById", p);
    }

    public virtual ArticleTag Insert(ArticleTag article, Guid correlationId)
    {
        DynamicParameters p = new();

        p.Add("@name", article.Name);
        p.Add("@domainUser", this.currentUser);
        p.Add("@correlationId", correlationId);

        ArticleTag result;
        // TransactionScopeOption.Required joins an ambient transaction if one exists. If First
        // throws, Complete is never reached and the insert is not committed.
        using (System.Transactions.TransactionScope scope = new(System.Transactions.TransactionScopeOption.Required))
        {
            // First throws when the procedure returns no row, so the insert procedure must return
            // the new tag with its id.
            result = this.Query("cnfg_ArticleTags_Insert", p).First();

            scope.Complete();
        }

        // This reread runs after the scope is disposed, outside the transaction.
        return this.SelectById(result.ArticleTagId.Value); // Get latest version of the tag
    }

    public virtual ArticleTag Update(ArticleTag articleTag, Guid correlationId)
    {
        DynamicParameters p = new();

        // ArticleTagId must be set. Calling .Value on an empty nullable throws before any database
        // call is made.
        p.Add("@articleTagId", articleTag.ArticleTagId.Value);
        p.Add("@name", articleTag.Name);
        p.Add("@isActive", articleTag.IsActive);
        p.Add("@isDeleted", articleTag.IsDeleted);
        p.Add("@domainUser", this.currentUser);
        p.Add("@correlationId", correlationId);

        using (System.Transactions.TransactionScope scope = new(System.Transactions.TransactionScopeOption.Required))
        {
            // The returned row is discarded and only the later reread is returned. SingleOrDefault
            // still throws if the procedure returns more than one row.
            this.Query("cnfg_ArticleTags_Update", p).SingleOrDefault();

            scope.Complete();
        }
        return this.SelectById(articleTag.ArticleTagId.Value);  // Get latest version of the tag
    }

    /// <summary>
    /// Select tags by articleId
    /// </summary>
    /// <param name="articleId">article id</param>
    /// <param name="includeDeleted">include deleted tags</param>
    public List<ArticleTag> SelectByArticleId(int articleId, bool includeDeleted)
    {
        DynamicParameters p = new();

        p.Add("@articleId", articleId);
        p.Add("@includeDeleted", includeDeleted);
        return Query("cnfg_ArticleTags_SelectByArticleId", p);
    }

    /// <summary>
    /// Select all tags that belongs to a given messageViewId. 
    /// </summary>
    public List<ArticleTag> SelectByMessageViewId(int messageViewId, bool includeDeleted)
    {
        DynamicParameters p = new();

        p.Add("@messageViewId", messageViewId);
        p.Add("@includeDeleted", includeDeleted);
        return Query("cnfg_Tags_SelectByMessageViewId", p);
    }

    /// <summary>
    /// Select all tags for the given messageViewIds. Returns a dictionary with messageViewId as key and a list of tags as value.
    /// </summary>
    public Dictionary<int, List<ArticleTag>> SelectByMessageViewIds(List<int> messageViewIds)
    {
        var result = new Dictionary<int, List<ArticleTag>>();

        DynamicParameters p = new();
        // All ids go in as a single parameter built by IdArrayTableType, so one procedure call
        // covers the whole list.
        IdArrayTableType.AddIdTable(p, messageViewIds, "messageViewIds");

        using (System.Data.Common.DbConnection conn = this.CreateConnection())
        {
            // Each row is split at ArticleTagId. Earlier columns map to the int messageViewId, and
            // the rest map to the ArticleTag. Rows (10,tag 1) and (10,tag 4) end up as result[10]
            // = [1,4].
            conn.Query<int, ArticleTag, int>(
                "cnfg_Tags_SelectByMessageViewIds",
                (messageViewId, tag) =>
                {
                    // A requested view with no tags gets no key, so callers must use TryGetValue
                    // or ContainsKey.
                    if (!result.ContainsKey(messageViewId))
                    {
                        result[messageViewId] = [];
                    }
                    result[messageViewId].Add(tag);
                    return messageViewId; // Dummy return, not used
                },
                param: p,
                splitOn: "ArticleTagId",
                commandType: System.Data.CommandType.StoredProcedure
            );
        }

        return result;
    }

    /// <summary>
    /// The error flag makes any call to this overload fail at compile time. The body forwards to
    /// the int overload.
    /// </summary>
    [Obsolete("Use SelectById", true)]
    public virtual ArticleTag? SelectById(int? articleTagId)
    {
        return this.SelectById(articleTagId.Value);
    }

    public ArticleTag SelectById(int articleTagId)
    {
        DynamicParameters p = new();

        p.Add("@articleTagId", articleTagId);

        var result = this.Query("cnfg_ArticleTags_SelectById", p);

        // Returns null when no tag has this id. No includeDeleted is sent, so the procedure's own
        // default applies.
        return result.FirstOrDefault();
    }

    public virtual ArticleTag SelectByName(string name)
    {
        DynamicParameters p = new();

        p.Add("@name", name);

        var result = this.Query("cnfg_ArticleTags_SelectByName", p);

        // Returns null when no tag has this name. If several rows match, the first one the
        // procedure returns is used.
        return result.FirstOrDefault();
    }

    public virtual void Delete(ArticleTag article, Guid correlationId)
    {
        DynamicParameters p = new();

        p.Add("@articleId", article.ArticleTagId);
        p.Add("@domainUser", this.currentUser);
        p.Add("@correlationId", correlationId);

        // Only the tag's id from the passed object is sent, together with the user and correlation
        // id. Nothing is returned.
        this.Execute(p, "cnfg_ArticleTags_Delete");
    }

    public virtual void HardDelete(int articleTagId, Guid correlationId)
    {
        DynamicParameters p = new();

        p.Add("@articleTagId", articleTagId);
        p.Add("@domainUser", this.currentUser);
        p.Add("@correlationId", correlationId);

        this.Execute(p, "cnfg_ArticleTags_HardDelete");
    }

    /// <summary>
    /// Insert tags in messageView. 
    /// If newTags is not null or empty, only tags that are not in oldTags will be added.
    /// </summary>
    public void InsertOrUpdateTagsInMessageView(int messageViewId, List<ArticleTag> newTags, List<ArticleTag> oldTags, Guid correlationId)
    {
        // A null or empty newTags returns at once. This method only adds links; removing links is
        // left to DeleteTagsInMessageView.
        if (newTags is null || (newTags is not null && newTags.Count == 0))
        {
            return; // Nothing to update
        }

        // A null oldTags is treated as empty, so every tag in newTags gets inserted.
        if (oldTags is null)
        {
            oldTags = [];
        }

        // Insert new tags
        foreach (var tag in newTags)
        {
            // Tags are compared by id only. With old ids {1,2} and new ids {2,3}, only 3 is
            // inserted. An id that repeats in newTags and is absent from oldTags is sent once per
            // occurrence.
            if (!oldTags.Contains(tag, new ArticleTag_Id_Comparer())) // Only add new tags
            {
                DynamicParameters p = new();

                p.Add("@tagId", tag.ArticleTagId);
                p.Add("@messageViewId", messageViewId);
                p.Add("@domainUser", this.currentUser);
                p.Add("@correlationId", correlationId);

                this.Execute(p, "cnfg_TagsInMessageViews_Insert");
            }
        }
    }

    /// <summary>
    /// Delete tags in messageView.
    /// If newTags is not null, only tags in oldTags that are not in newTags will be deleted.
    /// </summary>
    public void DeleteTagsInMessageView(int messageViewId, List<ArticleTag> newTags, List<ArticleTag> oldTags, Guid correlationId)
    {
        // A null oldTags means there are no existing links, so nothing is deleted.
        if (oldTags is null)
        {
            return; // Nothing to delete
        }

        List<ArticleTag> tagsToDelete;
        if (newTags is not null)
        {
            // Except compares by id and also removes duplicates. With old ids {1,2,2} and new ids
            // {2,3}, only 1 is deleted. An empty newTags deletes every distinct old id.
            tagsToDelete = [.. oldTags.Except<ArticleTag>(newTags, new ArticleTag_Id_Comparer())]; // Delete tags that are not in newTags
        }
        else
        {
            // When newTags is null, every entry in oldTags is deleted, including repeated ids.
            tagsToDelete = oldTags; // If newTags is null, delete all tags
        }
        // Delete tags that are not in newTags
        foreach (var tag in tagsToDelete)
        {
            DynamicParameters p = new();

            p.Add("@messageViewId", messageViewId);
            // Every old tag must carry an id, or .Value throws in the middle of the loop, after
            // earlier deletes have already run.
            p.Add("@tagId", tag.ArticleTagId.Value);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            this.Execute(p, "cnfg_TagsInMessageViews_Delete");
        }
    }

    public void Clear(int tagId, Guid correlationId)
    {
        DynamicParameters p = new();

        p.Add("@tagId", tagId);
        p.Add("@domainUser", this.currentUser);
        p.Add("@correlationId", correlationId);

        this.Execute(p, "cnfg_Tags_Clear");
    }

    /// <summary>
    /// The buffered query and ToList read all rows before the using statement disposes the
    /// connection. procedureName must name a stored procedure.
    /// </summary>
    private List<ArticleTag> Query(string procedureName, DynamicParameters p)
    {
        using System.Data.Common.DbConnection conn = this.CreateConnection();

        return conn.Query<ArticleTag>(
                procedureName, p, commandType: CommandType.StoredProcedure, buffered: true).ToList();
    }

    /// <summary>A message view's tag as the model carries it.</summary>
    internal static Tag AsTag(ArticleTag articleTag) => new() { TagId = articleTag.ArticleTagId, Name = articleTag.Name, IsDeleted = articleTag.IsDeleted };

    /// <summary>The model's tags as the message view procedures take them.</summary>
    internal static List<ArticleTag> AsArticleTags(List<Tag> tags) => tags?.Select(tag => new ArticleTag { ArticleTagId = tag.TagId, Name = tag.Name, IsDeleted = tag.IsDeleted }).ToList();
}

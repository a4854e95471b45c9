/*
 * Reads and writes articles through stored procedures called with Dapper, on top of the DataAccess
 * base class that supplies connections and the shared Query, Execute, Count and QueryMultiSelect
 * helpers. Reads either go through the base multi-select, which fills each article with its tags
 * and custom metadata, or through the private Query helper, which folds joined article and tag
 * rows into one object per article. Insert and Update run the main procedure and then sync tags,
 * categories, applications, resources and custom metadata inside one ambient TransactionScope.
 * After that scope commits, they re-read the article with SelectById. The other members are mostly
 * single procedure calls that pass currentUser as @domainUser and a correlation id.
 */
using Dapper;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Types;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Data Access Layer for Articles business rules
    /// Note: To access the database objects, we are using the ADO.NET feature, Dapper. Get more information: https://code.google.com/p/dapper-dot-net/ 
    /// </summary>
    public class Articles : DataAccess
    {
        /// <summary>
        /// Read-method list for single-article procedures, built on first use by
        /// GetDataToFetch_Single and then reused by Insert, Update and SelectById for the life of
        /// this instance.
        /// </summary>
        private List<QueryMultiSelectData<Article>> _dataToFetch_Single;

        public Articles(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        { }

        /// <summary>
        /// Select a list of all Articles
        /// </summary>
        /// <returns></returns>
        public List<Article> SelectAll(bool includeDeleted)
        {
            // Passes -1 for numberOfItems and page and empty filter and orderBy; the remaining
            // filters keep the full overload's defaults (NotSet document type, hideShipped false,
            // no tag, metadata or article id lists).
            return SelectAll(includeDeleted, -1, -1, "", "", null, null);
        }

        public List<Article> SelectAllRelatedByResourceId(int resourceId, bool includeDeleted)
        {
            // Results go through the private Query helper, so each article comes back with its
            // tags folded in.
            DynamicParameters p = new DynamicParameters();
            p.Add("@recourceId", resourceId);
            p.Add("@includeDeleted", includeDeleted);

            return Query("cnfg_Articles_SelectAllRelatedByRecourceId", p);
        }

        /// <summary>
        /// Fetches related articles for multiple resources in a single batch call.
        /// Only returns IsRelatedByResource = true.
        /// </summary>
        public List<Article> SelectAllRelatedByResources(List<Resource> resources, bool includeArticleContent = true, bool includeTags = true, bool includeDeleted = false)
        {
            var p = new DynamicParameters();
            // Resources with no ResourceId are left out of the id table and are never assigned
            // articles.
            p.AddIdTable(resources.Where(r => r.ResourceId.HasValue).Select(r => r.ResourceId.Value).ToList(), "resourceIds");
            p.Add("@includeTags", includeTags);
            p.Add("@includeArticleContent", includeArticleContent);
            p.Add("@includeDeleted", includeDeleted);

            using var connection = CreateConnection();
            // Result sets must be read in the order the procedure returns them: articles, then
            // tags when includeTags is true, then the article-to-resource relation rows.
            using var flow = connection.QueryMultiple("cnfg_Articles_SelectAllRelatedByResourceIds", p, commandType: CommandType.StoredProcedure);

            // ToDictionary below throws if an article has a null ArticleId or if the same
            // ArticleId appears twice in this set.
            var articles = flow.Read<Article>().ToList();

            // Index articles by ArticleId for quick lookup
            var articlesDictionary = articles.ToDictionary(a => a.ArticleId.Value, a => a);

            // Read tags if included
            if (includeTags)
            {
                // Each tag row is split into its article id and an ArticleTag; the returned 1 is
                // discarded, and only the side effect on the dictionary matters.
                flow.Read<int, ArticleTag, int>((articleId, articleTag) =>
                {
                    if (articlesDictionary.TryGetValue(articleId, out var article))
                    {
                        // Tags are attached to the shared article instances, so they show up on
                        // the list this method returns.
                        article.ArticleTags ??= new List<ArticleTag>();
                        article.ArticleTags.Add(articleTag);
                    }
                    return 1;
                }, "ArticleId,ArticleTagId").ToList();
            }

            // Index resources by ResourceId for quick lookup
            var resourcesDictionary = resources.Where(r => r.ResourceId.HasValue).ToDictionary(r => r.ResourceId.Value, r => r);

            // Read relation mapping and assign to resources
            flow.Read<int, int, bool, bool, bool, int>((articleId, resourceId, isRelatedByResource, isRelatedByCategory, isRelatedByApplication) =>
            {
                // Relation rows whose article or resource is not in the lookups are skipped.
                // Resources passed in twice with the same ResourceId make the ToDictionary above
                // throw.
                if (articlesDictionary.TryGetValue(articleId, out var article) && 
                    resourcesDictionary.TryGetValue(resourceId, out var resource))
                {
                    // Existing resource.Articles lists are appended to, not cleared.
                    resource.Articles ??= new List<Article>();
                    
                    // Each relation gets its own copy because one article can relate to several
                    // resources with different flags; for example, article 7 may be related to
                    // resource 1 by resource and to resource 2 by category. Setting the flags on
                    // the shared instance would leave both resources showing the last row's flags.
                    var articleCopy = CopyArticle(article);
                    articleCopy.IsRelatedByResource = isRelatedByResource;
                    articleCopy.IsRelatedByCategory = isRelatedByCategory;
                    articleCopy.IsRelatedByApplication = isRelatedByApplication;
                    
                    resource.Articles.Add(articleCopy);
                }
                return 1;
            }, "ArticleId,ResourceId,IsRelatedByResource,IsRelatedByCategory,IsRelatedByApplication").ToList();

            // The returned list holds the original instances with their tags; the per-resource
            // relation flags are only on the copies inside each resource's Articles list.
            return articles;
        }

        /// <summary>
        /// Copies only the listed scalar fields; tags, relation flags, dates, profile and
        /// generation fields keep their defaults on the copy.
        /// </summary>
        private Article CopyArticle(Article article)
        {
            return new Article
            {
                ArticleId = article.ArticleId,
                Title = article.Title,
                Slug = article.Slug,
                Content = article.Content,
                ContentType = article.ContentType,
                DocumentType = article.DocumentType,
                IsActive = article.IsActive,
                IsDeleted = article.IsDeleted,
                CreatedBy = article.CreatedBy,
                Created = article.Created,
                ChangedBy = article.ChangedBy,
                Changed = article.Changed
            };
        }

        /// <summary>
        /// Full filtered and paged listing; every list parameter may be null, and CountAll takes
        /// the same filters so paging totals can match.
        /// </summary>
        public List<Article> SelectAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", List<int> articleTagIds = null, List<CustomMetaDataFilter> customMetaDataFilters = null, ArticleDocumentType? documentType = ArticleDocumentType.NotSet, bool hideShipped = false, List<int> articleIds = null)
        {
            var p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
            p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");
            p.AddIdTable(articleTagIds, "articleTagIds");
            // Only an explicit null sends a database null; the default NotSet is sent as its byte
            // value.
            p.Add("@documentType", documentType.HasValue ? (byte?)documentType.Value : (byte?)null);
            p.Add("@hideShipped", hideShipped);
            p.AddIdTable(articleIds, "articleIds");

            // The key selector uses ArticleId.Value, so every returned row must carry an id.
            return QueryMultiSelect<Article>(p, "cnfg_Articles_SelectAll", MakeReadMethods<Article, ArticleTag, CustomMetaData>(DefaultReadMethod_List, DefaultReadMethod_CustomMetaDataFilterResult), a => a.ArticleId.Value);
        }

        /// <summary>
        /// Count all Articles with optional filter
        /// </summary>
        /// <param name="includeDeleted">Include deleted</param>
        /// <param name="filter">SQL wildcard filter</param>
        /// <returns></returns>
        public int CountAll(bool includeDeleted = false, string filter = "", List<int> articleTagIds = null, List<CustomMetaDataFilter> customMetaDataFilters = null, ArticleDocumentType? documentType = ArticleDocumentType.NotSet, bool hideShipped = false, List<int> articleIds = null)
        {
            // Builds the same filter parameters as SelectAll without paging or ordering; adding a
            // filter to one method without the other makes counts and pages disagree.
            DynamicParameters p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);
            p.Add("@filter", filter, DbType.String);
            p.AddIdTable(articleTagIds, "articleTagIds");
            p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");
            p.Add("@documentType", documentType.HasValue ? (byte?)documentType.Value : (byte?)null);
            p.Add("@hideShipped", hideShipped);
            p.AddIdTable(articleIds, "articleIds");

            return Count(p, "cnfg_Articles_CountAll");
        }

        /// <summary>
        /// Delete Article
        /// </summary>
        /// <param name="article">Article</param>
        /// <param name="correlationId"></param>
        public void Delete(Article article, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            // Only the id is sent; the rest of the article object is ignored.
            p.Add("@articleId", article.ArticleId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Articles_Delete");
        }

        /// <summary>
        /// Restore deleted Article
        /// </summary>
        /// <param name="Article">Article</param>
        /// <param name="correlationId"></param>
        public void Restore(Article Article, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            // Like Delete, only the id, user and correlation id are sent.
            p.Add("@articleId", Article.ArticleId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Articles_Restore");
        }

        /// <summary>
        /// Attempts to physically remove a deleted article. Returns the (possibly empty) list of
        /// blockers preventing the hard delete so the caller can show "cannot hard-delete" guidance.
        /// </summary>
        public List<Model.Config.ArticleHardDeleteBlocker> HardDelete(int articleId, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@articleId", articleId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // Required joins the caller's ambient transaction if there is one. The connection is
            // opened inside the scope so it enlists. If the procedure throws, the scope is
            // disposed without Complete and the work rolls back.
            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            using (var connection = CreateConnection())
            {
                // Blockers are read on the same enlisted connection before the scope completes.
                var blockers = Query<Model.Config.ArticleHardDeleteBlocker>(p, "cnfg_Articles_HardDelete", connection);
                scope.Complete();
                return blockers;
            }
        }

        /// <summary>
        /// Insert new Article
        /// </summary>
        /// <param name="article">Article to insert</param>
        public virtual Article Insert(Article article, Guid correlationId)
        {
            // This helper is built with the same connection string and user. Its
            // WithoutTransaction_ method relies on the scope opened below.
            var customMetaDatasCore = new CustomMetaDatas(connectionString, currentUser);

            DynamicParameters p = new DynamicParameters();
            p.Add("@title", article.Title);
            p.Add("@slug", article.Slug);
            p.Add("@content", article.Content);
            p.Add("@contentType", article.ContentType);
            p.Add("@documentType", article.DocumentType);
            p.Add("@documentProfileId", article.DocumentProfileId);
            p.Add("@sourceTemplateId", article.SourceTemplateId);
            p.Add("@clonedFromArticleId", article.ClonedFromArticleId);
            p.Add("@generationSource", article.GenerationSource);
            p.Add("@generationKey", article.GenerationKey);
            p.Add("@generationDefinition", article.GenerationDefinition);
            // DateTime2 is used for the three dates so the parameters keep the wider range and
            // precision of that SQL type.
            p.Add("@startDate", article.StartDate, DbType.DateTime2);
            p.Add("@endDate", article.EndDate, DbType.DateTime2);
            p.Add("@reviewDate", article.ReviewDate, DbType.DateTime2);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Article newArticle;
            // The insert and all follow-up link and metadata writes share this scope; if any step
            // throws, the new article row rolls back too.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // SingleOrDefault throws if the procedure returns more than one article; if it
                // returns none, newArticle is null and the next line throws.
                newArticle = QueryMultiSelect<Article>(p, "cnfg_Articles_Insert", GetDataToFetch_Single(), a => a.ArticleId.Value).SingleOrDefault();
                // The new id is written back into the caller's object because the helpers below
                // read article.ArticleId.
                article.ArticleId = newArticle.ArticleId;

                // A null old-tag list means every tag on the article is inserted.
                InsertOrUpdateArticleTagsInArticle(article, null, correlationId);
                // Null old collections count as empty, so every category, application and resource
                // on the article is linked.
                SyncEntityLinks(article, null, null, null, correlationId);

                customMetaDatasCore.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(article, null, correlationId);

                scope.Complete();
            }

            // Re-read after the scope is disposed, so the result reflects the committed rows,
            // including tags and metadata.
            return SelectById(newArticle.ArticleId.Value);
        }

        /// <summary>
        /// Update existing Article
        /// </summary>
        /// <param name="Article">Article to update</param>
        public virtual Article Update(Article article, Guid correlationId)
        {
            // Unlike Insert, Update reads the old state of metadata, tags and links inside the
            // transaction and writes only the differences.
            var customMetaDatasCore = new CustomMetaDatas(connectionString, currentUser);

            DynamicParameters p = new DynamicParameters();
            p.Add("@articleId", article.ArticleId.Value);
            p.Add("@title", article.Title);
            p.Add("@slug", article.Slug);
            p.Add("@content", article.Content);
            p.Add("@contentType", article.ContentType);
            // Update always sends a null document type.
            p.Add("@documentType", null);
            p.Add("@documentProfileId", article.DocumentProfileId);
            p.Add("@isActive", article.IsActive);
            p.Add("@isDeleted", article.IsDeleted);
            p.Add("@startDate", article.StartDate, DbType.DateTime2);
            p.Add("@endDate", article.EndDate, DbType.DateTime2);
            p.Add("@reviewDate", article.ReviewDate, DbType.DateTime2);
            p.Add("@updateDates", true);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Handle custom metadata
                var oldCustomMetaData = customMetaDatasCore.SelectByArticleId(article.ArticleId.Value);

                // Custom metadata is touched only when the caller supplied a list; a null list
                // leaves stored metadata as it is. When it is present, stale entries are deleted
                // before the article update and new or changed ones are written after it.
                if (article.CustomMetaDatas != null)
                    customMetaDatasCore.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(article, oldCustomMetaData, correlationId);

                // Update article
                var updatedArticle = QueryMultiSelect<Article>(p, "cnfg_Articles_Update", GetDataToFetch_Single(), a => a.ArticleId.Value).SingleOrDefault();

                if (article.CustomMetaDatas != null)
                    customMetaDatasCore.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(article, oldCustomMetaData, correlationId);

                // Old tags and links are read after the article update but before the diffs below,
                // within the same transaction.
                var oldArticleTags = new ArticleTags(connectionString, currentUser).SelectByArticleId(article.ArticleId.Value, true);
                var oldCategories = new Categories(connectionString, currentUser).SelectAllByArticleId(article.ArticleId.Value);
                var oldApplications = new Applications(connectionString, currentUser).SelectAllByArticleId(article.ArticleId.Value);
                var oldResources = new Resources(connectionString, currentUser).SelectAllByArticleId(article.ArticleId.Value);

                // Deletion runs before insertion. If article.ArticleTags is null, every old tag is
                // removed; likewise, a null Categories, Applications or Resources list removes all
                // links of that kind. This differs from custom metadata, which a null list leaves
                // alone.
                DeleteArticleTagsInArticle(article, oldArticleTags, correlationId);
                InsertOrUpdateArticleTagsInArticle(article, oldArticleTags, correlationId);
                SyncEntityLinks(article, oldCategories, oldApplications, oldResources, correlationId);

                scope.Complete();
            }

            // Re-read after commit so the caller gets the stored state, not the object it passed
            // in.
            return SelectById(article.ArticleId.Value);
        }

        /// <summary>
        /// Links each article to one resource, category and/or application in a single call, using
        /// the articles' relation flags.
        /// </summary>
        public void LinkToResourcesCategoriesApplications(List<Article> articles, int? resourceId, int? categoryId, int? applicationId, Guid correlationId)
        {
            // Nothing to link, so no database call is made.
            if (articles == null || articles.Count == 0)
                return;

            // With no target id at all there is nothing to link to.
            if (!resourceId.HasValue && !categoryId.HasValue && !applicationId.HasValue)
                return;

            DynamicParameters p = new DynamicParameters();

            var articleIds = new List<int>();
            var resourcePairs = new List<KeyValuePair<int, int>>();
            var categoryPairs = new List<KeyValuePair<int, int>>();
            var applicationPairs = new List<KeyValuePair<int, int>>();

            foreach (var article in articles)
            {
                // Every article must have an ArticleId, or .Value throws.
                articleIds.Add(article.ArticleId.Value);

                // Each pair holds the target id and 1 or 0 from the article's flag, with a null
                // flag counted as 0. For example, resourceId 5 with two articles flagged true and
                // null gives (5,1) and (5,0). Each pair list has one entry per article in
                // articleIds order, or stays empty when its target id is absent.
                if (resourceId.HasValue)
                    resourcePairs.Add(new KeyValuePair<int, int>(resourceId.Value, article.IsRelatedByResource == true ? 1 : 0));
                if (categoryId.HasValue)
                    categoryPairs.Add(new KeyValuePair<int, int>(categoryId.Value, article.IsRelatedByCategory == true ? 1 : 0));
                if (applicationId.HasValue)
                    applicationPairs.Add(new KeyValuePair<int, int>(applicationId.Value, article.IsRelatedByApplication == true ? 1 : 0));
            }

            // All four tables are always sent, even when a pair list is empty.
            p.AddIdTable(articleIds, "articles");
            p.AddIntKeyValuePairTable(resourcePairs, "resources");
            p.AddIntKeyValuePairTable(categoryPairs, "categories");
            p.AddIntKeyValuePairTable(applicationPairs, "applications");

            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Articles_LinkToResourcesCategoriesApplications");
        }

        /// <summary>
        /// Single link insert; it is atomic with other work only if the caller holds an ambient
        /// transaction.
        /// </summary>
        public virtual void AddArticleTag(int articleId, int articleTagId, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@articleTagId", articleTagId);
            p.Add("@articleId", articleId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_ArticleTagsInArticle_Insert");
        }

        /// <summary>
        /// Removes one tag link with the same parameters as AddArticleTag.
        /// </summary>
        public virtual void RemoveArticleTag(int articleId, int articleTagId, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@articleId", articleId);
            p.Add("@articleTagId", articleTagId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_ArticleTagsInArticle_Delete");
        }

        /// <summary>
        /// Removes the links for old tags that are missing from the new list, matched with
        /// ArticleTag_Id_Comparer. oldArticleTags must not be null. When article.ArticleTags is
        /// null, every old tag is deleted.
        /// </summary>
        void DeleteArticleTagsInArticle(Article article, List<ArticleTag> oldArticleTags, Guid correlationId)
        {
            var articleTagsToDelete = article.ArticleTags != null
                ? oldArticleTags.Except(article.ArticleTags, new ArticleTag_Id_Comparer()).ToList()
                : oldArticleTags;

            foreach (var oldArticleTag in articleTagsToDelete)
            {
                DynamicParameters p = new DynamicParameters();
                p.Add("@articleId", article.ArticleId.Value);
                p.Add("@articleTagId", oldArticleTag.ArticleTagId.Value);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "cnfg_ArticleTagsInArticle_Delete");
            }
        }

        /// <summary>
        /// Diffs the article's categories, applications and resources against the old ones, by id.
        /// Any entity without an id makes .Value throw.
        /// </summary>
        void SyncEntityLinks(Article article, IEnumerable<Category> oldCategories, IEnumerable<Application> oldApplications, IEnumerable<Resource> oldResources, Guid correlationId)
        {
            int articleId = article.ArticleId.Value;

            SyncEntityLinks(articleId, ArticleLinkEntityType.Category,
                oldCategories?.Select(c => c.CategoryId.Value),
                article.Categories?.Select(c => c.CategoryId.Value),
                correlationId);

            SyncEntityLinks(articleId, ArticleLinkEntityType.Application,
                oldApplications?.Select(a => a.ApplicationId.Value),
                article.Applications?.Select(a => a.ApplicationId.Value),
                correlationId);

            SyncEntityLinks(articleId, ArticleLinkEntityType.Resource,
                oldResources?.Select(r => r.ResourceId.Value),
                article.Resources?.Select(r => r.ResourceId.Value),
                correlationId);
        }

        /// <summary>
        /// Set difference in both directions; duplicates collapse. For example, old {1,2} and new
        /// {2,3} delete 1, insert 3 and leave 2 untouched. A null list counts as empty, and new
        /// links are inserted with C4LinkOriginType.NotApplicable.
        /// </summary>
        void SyncEntityLinks(int articleId, ArticleLinkEntityType entityType, IEnumerable<int> oldIds, IEnumerable<int> newIds, Guid correlationId)
        {
            var oldSet = new HashSet<int>(oldIds ?? Array.Empty<int>());
            var newSet = new HashSet<int>(newIds ?? Array.Empty<int>());
            var repo = new RepositoryEntitiesInArticles(connectionString, currentUser);

            foreach (var idToRemove in oldSet.Except(newSet))
                repo.Delete(articleId, entityType, idToRemove, correlationId);

            foreach (var idToAdd in newSet.Except(oldSet))
                repo.Insert(articleId, entityType, idToAdd, C4LinkOriginType.NotApplicable, correlationId);
        }

        /// <summary>
        /// Only inserts; tags already in oldArticleTags are skipped, and removing tags is left to
        /// DeleteArticleTagsInArticle. A null or empty new list inserts nothing.
        /// </summary>
        void InsertOrUpdateArticleTagsInArticle(Article article, List<ArticleTag> oldArticleTags, Guid correlationId)
        {
            if (article.ArticleTags == null || article.ArticleTags.Count == 0)
                return;

            if (oldArticleTags == null)
                oldArticleTags = [];

            foreach (var articleTag in article.ArticleTags)
            {
                // Check if the tag is registered
                if (!oldArticleTags.Contains(articleTag, new ArticleTag_Id_Comparer()))
                {
                    DynamicParameters p = new DynamicParameters();
                    p.Add("@articleTagId", articleTag.ArticleTagId);
                    p.Add("@articleId", article.ArticleId);
                    p.Add("@domainUser", currentUser);
                    p.Add("@correlationId", correlationId);

                    Execute(p, "cnfg_ArticleTagsInArticle_Insert");
                }
            }
        }

        /// <summary>
        /// Select specific article based on articleId
        /// </summary>
        /// <param name="articleId">Article identifier</param>
        /// <returns>An Article</returns>
        [Obsolete("Use SelectById", true)]
        public virtual Article SelectById(int? articleId)
        {
            return SelectById(articleId.Value);
        }

        /// <summary>
        /// Returns null when no article matches; FirstOrDefault takes the first row if several come
        /// back.
        /// </summary>
        public Article SelectById(int articleId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@articleId", articleId);
            return QueryMultiSelect<Article>(p, "cnfg_Articles_SelectById", GetDataToFetch_Single(), a => a.ArticleId.Value).FirstOrDefault();
        }

        /// <summary>
        /// Returns the header rows of all content excerpts that belong to <paramref name="parentArticleId"/>,
        /// in their stored order (without the heavy content column).
        /// </summary>
        public List<Article> SelectContentPartsByParent(int parentArticleId)
        {
            // Reads the excerpt headers of one parent article.
            DynamicParameters p = new DynamicParameters();
            p.Add("@parentArticleId", parentArticleId);

            // The connection is disposed only after Query has returned its list.
            using (var connection = CreateConnection())
            {
                return Query<Article>(p, "cnfg_ArticleContentParts_SelectByParent", connection);
            }
        }

        /// <summary>
        /// Upserts the content excerpt for (<paramref name="parentArticleId"/>, <paramref name="partId"/>).
        /// Returns the upserted content article (metadata only — content excerpts have no metadata).
        /// </summary>
        public Article UpsertContentPart(int parentArticleId, int partId, string content, ArticleContentType contentType, Guid correlationId)
        {
            // One excerpt per parent and part id pair; FirstOrDefault yields null if the procedure
            // returns no row.
            DynamicParameters p = new DynamicParameters();
            p.Add("@parentArticleId", parentArticleId);
            p.Add("@partId", partId);
            p.Add("@content", content);
            p.Add("@contentType", contentType);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (var connection = CreateConnection())
            {
                return Query<Article>(p, "cnfg_ArticleContentParts_Upsert", connection).FirstOrDefault();
            }
        }

        /// <summary>
        /// Updates only the body of an existing article without touching metadata or denormalized links.
        /// </summary>
        public void UpdateContent(int articleId, string content, ArticleContentType contentType, Guid correlationId)
        {
            // A single procedure call; tags, links and metadata are left alone.
            DynamicParameters p = new DynamicParameters();
            p.Add("@articleId", articleId);
            p.Add("@content", content);
            p.Add("@contentType", contentType);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Articles_UpdateContent");
        }

        /// <summary>
        /// A null documentProfileId is sent as a database null.
        /// </summary>
        public void UpdateDocumentProfile(int articleId, int? documentProfileId, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@articleId", articleId);
            p.Add("@documentProfileId", documentProfileId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_Articles_UpdateDocumentProfile");
        }

        /// <summary>
        /// Re-points a content excerpt to a different slot within the <em>same</em> parent document.
        /// </summary>
        public void RepointContentPart(int contentArticleId, int partId, Guid correlationId)
        {
            // Only the content article id and the target part id are sent.
            DynamicParameters p = new DynamicParameters();
            p.Add("@contentArticleId", contentArticleId);
            p.Add("@partId", partId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_ArticleContentParts_Repoint");
        }

        /// <summary>
        /// Deletes a single content excerpt by its content article id.
        /// </summary>
        public void DeleteContentPart(int contentArticleId, Guid correlationId)
        {
            // Deletes by the content article's own id; the parent id is not needed.
            DynamicParameters p = new DynamicParameters();
            p.Add("@contentArticleId", contentArticleId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_ArticleContentParts_Delete");
        }

        /// <summary>
        /// Rewrites the snippet-embedding rows for an article based on the tokens parsed from its body.
        /// </summary>
        public void ReplaceSnippetsInArticle(int articleId, IEnumerable<string> snippetTokens, Guid correlationId)
        {
            // Clears all snippet rows for the article, then inserts one row per distinct token.
            // Without an ambient transaction from the caller, a failure partway leaves the rows
            // partly rebuilt.
            DynamicParameters p = new DynamicParameters();
            p.Add("@articleId", articleId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_SnippetsInArticle_Delete");

            // Tokens are de-duplicated ignoring case, keeping the first spelling: ["A","a","b"]
            // inserts "A" and "b". A null sequence only clears.
            foreach (var token in (snippetTokens ?? Enumerable.Empty<string>()).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                DynamicParameters ins = new DynamicParameters();
                ins.Add("@articleId", articleId);
                ins.Add("@snippetToken", token);
                ins.Add("@domainUser", currentUser);
                ins.Add("@correlationId", correlationId);

                Execute(ins, "cnfg_SnippetsInArticle_Insert");
            }
        }

        /// <summary>
        /// Returns usage counts (parent articles, tag links, book memberships).
        /// </summary>
        public List<ArticleUsageCount> SelectUsageCounts()
        {
            // Takes no parameters; an empty DynamicParameters is passed.
            using (var connection = CreateConnection())
            {
                return Query<ArticleUsageCount>(new DynamicParameters(), "cnfg_Articles_SelectUsageCounts", connection);
            }
        }

        /// <summary>
        /// Returns documentation-health findings for article/template content.
        /// </summary>
        public List<DocumentationHealthFinding> SelectDocumentationHealth(int staleDays)
        {
            // staleDays is passed straight to the procedure.
            DynamicParameters p = new DynamicParameters();
            p.Add("@staleDays", staleDays);

            using (var connection = CreateConnection())
            {
                return Query<DocumentationHealthFinding>(p, "cnfg_Articles_SelectDocumentationHealth", connection);
            }
        }

        /// <summary>
        /// Returns content-bearing and non-content article-family reference items for start-page surfacing.
        /// </summary>
        public List<Article> SelectReferenceContent()
        {
            // Takes no parameters.
            using (var connection = CreateConnection())
            {
                return Query<Article>(new DynamicParameters(), "cnfg_Articles_SelectReferenceContent", connection);
            }
        }

        /// <summary>
        /// Returns related knowledge, reference content and source/reference material for an article.
        /// </summary>
        public List<ArticleRelation> SelectRelations(int articleId)
        {
            // Returns the procedure's relation rows for one article.
            DynamicParameters p = new DynamicParameters();
            p.Add("@articleId", articleId);

            using (var connection = CreateConnection())
            {
                return Query<ArticleRelation>(p, "cnfg_Articles_SelectRelations", connection);
            }
        }

        /// <summary>
        /// Built lazily and cached in _dataToFetch_Single. It uses the single-article read methods,
        /// unlike the list read methods SelectAll builds on each call.
        /// </summary>
        List<QueryMultiSelectData<Article>> GetDataToFetch_Single()
        {
            if (_dataToFetch_Single == null)
                _dataToFetch_Single = MakeReadMethods<Article, ArticleTag, CustomMetaData>(DefaultReadMethod_List_Single, DefaultReadMethod_CustomMetaDatasIn);

            return _dataToFetch_Single;
        }

        /// <summary>
        /// Select the article with the given title. When documentType is supplied it narrows to that document family,
        /// which is required for documents (where title is unique per family rather than globally).
        /// </summary>
        public virtual Article SelectByTitle(string title, ArticleDocumentType? documentType = null)
        {
            // A null documentType sends a database null; when several rows match, the first is
            // returned.
            DynamicParameters p = new DynamicParameters();
            p.Add("@title", title);
            p.Add("@documentType", documentType.HasValue ? (byte?)documentType.Value : (byte?)null);

            return Query("cnfg_Articles_SelectByTitle", p).FirstOrDefault();
        }

        /// <summary>
        /// Returns every active, non-deleted article with the given title across all document families.
        /// Used to decide whether a link label is ambiguous (the same title in more than one family).
        /// </summary>
        public virtual List<Article> SelectAllByTitle(string title, ArticleDocumentType documentType)
        {
            // Calls the same procedure as SelectByTitle, but the document type is required and
            // every matching row is returned.
            DynamicParameters p = new DynamicParameters();
            p.Add("@title", title);
            p.Add("@documentType", (byte)documentType);

            return Query("cnfg_Articles_SelectByTitle", p);
        }

        /// <summary>
        /// Returns the first matching article with its tags, or null when none matches.
        /// </summary>
        public virtual Article SelectBySlug(string slug)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@slug", slug);

            return Query("cnfg_Articles_SelectBySlug", p).FirstOrDefault();
        }

        /// <summary>
        /// Maps each joined row into an article and a tag, and folds consecutive rows with the same
        /// ArticleId into one article. The rows for an article must be contiguous; if they are not,
        /// the same article is added twice.
        /// </summary>
        List<Article> Query(string procedureName, DynamicParameters p)
        {
            // Tracks the article currently being filled, across the rows streamed to the mapping
            // lambda.
            Article currentArticle = null;
            var articles = new List<Article>();

            using (DbConnection connection = CreateConnection())
            {
                connection.Query<Article, ArticleTag, Article>(procedureName, (article, articleTag) =>
                {
                    // A new id starts a new article. Dapper's mapped instance for that row becomes
                    // the one kept and returned.
                    if (currentArticle == null || currentArticle.ArticleId != article.ArticleId)
                    {
                        // Every returned article has a non-null tag list, possibly empty.
                        article.ArticleTags = [];
                        articles.Add(article);
                        currentArticle = article;
                    }

                    // Rows without a tag yield a null articleTag, which is skipped so untagged
                    // articles keep an empty list.
                    if (articleTag != null)
                    {
                        currentArticle.ArticleTags.Add(articleTag);
                    }

                    // The value Dapper collects from this lambda is discarded; the result is the
                    // articles list built as a side effect.
                    return currentArticle;
                }, p, splitOn: "ArticleTagId", commandType: CommandType.StoredProcedure);
            }
            return articles;
        }
    }
}

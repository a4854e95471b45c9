/*
 * Reads and writes article rows through stored procedures, building Dapper DynamicParameters for
 * each call and turning the returned result sets into Article objects with their tags, custom
 * metadata and links. Reads come in two shapes: multi-result queries grouped by article id through
 * QueryMultiSelect or a GridReader, and the private Query helper that folds joined article-and-tag
 * rows into one Article per id. Insert and Update run the article procedure and then sync tags,
 * category, application and resource links, repository entity links and custom metadata inside one
 * TransactionScope, before re-reading the article with SelectById. Link syncing compares old and
 * new id sets and issues single deletes and inserts through RepositoryEntitiesInArticles. Writes
 * send currentUser and a correlation id supplied by the caller.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Each public method builds its own parameters and opens its own connection through the base
/// helpers; the only state kept between calls is the cached read-method list below.
/// </summary>
public class Articles(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
    /// <summary>
    /// Read methods for a single-article fetch, built once per instance on first use by
    /// GetDataToFetch_Single and reused by Insert, Update and SelectById.
    /// </summary>
    private List<QueryMultiSelectData<Article>>? _dataToFetch_Single;

    public List<Article> SelectAll(bool includeDeleted)
    {
        // Passes -1 for numberOfItems and page, the same values the full overload uses as
        // defaults, so this call and SelectAll(includeDeleted) with no other arguments send the
        // same parameters.
        return SelectAll(includeDeleted, -1, -1);
    }

    public List<Article> SelectAllRelatedByResourceId(int resourceId, bool includeDeleted)
    {
        DynamicParameters p = new();
        // The parameter name is spelled as the stored procedure expects it; renaming it here would
        // break the binding.
        p.Add("@recourceId", resourceId);
        p.Add("@includeDeleted", includeDeleted);
        return Query("cnfg_Articles_SelectAllRelatedByRecourceId", p);
    }

    /// <summary>
    /// Returns the articles with their tags, and also fills each given resource's Articles list in
    /// place with per-resource copies that carry the relation flags.
    /// </summary>
    public List<Article> SelectAllRelatedByResources(List<Resource> resources, bool includeArticleContent = true, bool includeTags = true, bool includeDeleted = false)
    {
        DynamicParameters p = new();
        // Resources without an id are left out of the id table sent to the procedure.
        p.AddIdTable([.. resources.Where(r => r.ResourceId.HasValue).Select(r => r.ResourceId!.Value)], "resourceIds");
        p.Add("@includeTags", includeTags);
        p.Add("@includeArticleContent", includeArticleContent);
        p.Add("@includeDeleted", includeDeleted);

        using DbConnection connection = CreateConnection();
        using SqlMapper.GridReader reader = connection.QueryMultiple(
            "cnfg_Articles_SelectAllRelatedByResourceIds",
            p,
            commandType: CommandType.StoredProcedure);

        // The result sets must be read in the order the procedure returns them: articles first,
        // then tags (only when requested), then the article-resource relation rows.
        List<Article> result = [.. reader.Read<Article>(buffered: true)];
        // ArticleId must be set and unique in the first result set; a null id or a repeated id
        // makes ToDictionary throw.
        Dictionary<int, Article> articlesDictionary = result.ToDictionary(a => a.ArticleId!.Value, a => a);

        if (includeTags)
        {
            // Each row is split at TagId: the columns before it form the article id, the rest form
            // the Tag. The returned 1s are thrown away; the work happens in the callback, and tag
            // rows for articles not in the first set are dropped.
            _ = reader.Read<int, Tag, int>((articleId, tag) =>
            {
                if (articlesDictionary.TryGetValue(articleId, out Article? article))
                {
                    article.Tags ??= [];
                    article.Tags.Add(tag);
                }
                return 1;
            }, "TagId").ToList();
        }

        // Resources without an id are skipped; the rest must have a distinct ResourceId, as a
        // repeated id makes ToDictionary throw.
        Dictionary<int, Resource> resourcesDictionary = resources.Where(r => r.ResourceId.HasValue).ToDictionary(r => r.ResourceId!.Value, r => r);
        // The split list puts each column into its own callback argument, so one row gives an
        // article id, a resource id and the three relation flags. Rows whose article or resource
        // is not in the dictionaries are skipped.
        _ = reader.Read<int, int, bool, bool, bool, int>((articleId, resourceId, isRelatedByResource, isRelatedByCategory, isRelatedByApplication) =>
        {
            if (articlesDictionary.TryGetValue(articleId, out Article? articleSource) && resourcesDictionary.TryGetValue(resourceId, out Resource? resourceTarget))
            {
                resourceTarget.Articles ??= [];
                // A copy is needed because one article can relate to several resources with
                // different flags. For example, article 7 related to resource 1 by resource and to
                // resource 2 by category yields two copies, each with its own flags, so neither
                // overwrites the other.
                Article article = CopyArticle(articleSource);
                article.IsRelatedByResource = isRelatedByResource;
                article.IsRelatedByCategory = isRelatedByCategory;
                article.IsRelatedByApplication = isRelatedByApplication;
                resourceTarget.Articles.Add(article);
            }
            return 1;
        }, "ArticleId,ResourceId,IsRelatedByResource,IsRelatedByCategory,IsRelatedByApplication").ToList();

        // The returned list holds the original instances with tags; the flagged copies exist only
        // in the resources' Articles lists.
        return result;
    }

    /// <summary>
    /// Copies only the listed scalar fields; Tags, links, custom metadata, generation fields, start
    /// and end dates and relation flags are left at their defaults on the copy.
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
    ///    Selects all Articles,
    ///    default sorted by Title.
    /// </summary>
    /// <param name="documentType">Filters by document type. Pass <c>null</c> to return every document type.</param>
    /// <param name="hideShipped">Exclude articles that have been shipped (`InRepository` = 1). Defaults to false.</param>
    public List<Article> SelectAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", List<int>? tagIds = null, List<CustomMetaDataFilter>? customMetaDataFilters = null, ArticleDocumentType? documentType = ArticleDocumentType.Knowledge, bool hideShipped = false, List<int>? articleIds = null, string? generationSource = null, Guid? generationRunId = null, ArticleLinkVisibility? linkVisibility = null)
    {
        // Paging, filter and ordering values come from the base helper; the filters below are
        // added on top in the same parameter set.
        DynamicParameters p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
        p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");
        AddTagIdsFilter(p, tagIds);
        // The enum is sent as a byte; null sends a database null. The default is Knowledge, so
        // leaving the argument out filters to Knowledge articles rather than all types.
        p.Add("@documentType", documentType == null ? null : (byte)(int)documentType);
        p.Add("@hideShipped", hideShipped);
        p.AddIdTable(articleIds, "articleIds");
        AddGenerationFilters(p, generationSource, generationRunId);
        p.AddArticleLinkVisibility(linkVisibility);

        // Reads the article rows, their tags and the custom metadata filter results, grouping the
        // child rows onto articles by ArticleId.
        return QueryMultiSelect(
            p,
            "cnfg_Articles_SelectAll",
            MakeReadMethods<Article, Tag, CustomMetaData>(DefaultReadMethod_List<Article, Tag>, DefaultReadMethod_CustomMetaDataFilterResult<Article>),
            a => a.ArticleId!.Value);
    }

    /// <summary>
    ///    Counts Articles using the same filters as <see cref="SelectAll(bool, int, int, string, string, List{int}?, List{CustomMetaDataFilter}?, ArticleDocumentType?, bool, List{int}?, string?, Guid?, ArticleLinkVisibility?)"/>.
    /// </summary>
    public int CountAll(bool includeDeleted = false, string filter = "", List<int>? tagIds = null, List<CustomMetaDataFilter>? customMetaDataFilters = null, ArticleDocumentType? documentType = ArticleDocumentType.Knowledge, bool hideShipped = false, List<int>? articleIds = null, string? generationSource = null, Guid? generationRunId = null, ArticleLinkVisibility? linkVisibility = null)
    {
        // Parameters are built by hand here without paging or ordering; the filter parameters
        // below must stay in step with SelectAll so a count matches the rows the list returns.
        DynamicParameters p = new();
        p.Add("@includeDeleted", includeDeleted);
        if (!string.IsNullOrEmpty(filter))
        {
            // An empty filter is not sent at all, leaving the procedure's own default in effect.
            p.Add("@filter", filter);
        }
        AddTagIdsFilter(p, tagIds);
        p.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");
        p.Add("@documentType", documentType == null ? null : (byte)(int)documentType);
        p.Add("@hideShipped", hideShipped);
        p.AddIdTable(articleIds, "articleIds");
        AddGenerationFilters(p, generationSource, generationRunId);
        p.AddArticleLinkVisibility(linkVisibility);

        return Count(p, "cnfg_Articles_CountAll");
    }

    /// <summary>Adds the generation filters: the trimmed generation source and optionally the run id.</summary>
    private static void AddGenerationFilters(DynamicParameters p, string? generationSource, Guid? generationRunId)
    {
        // A blank or whitespace source is sent as null; otherwise it is trimmed, so " abc " is
        // sent as "abc".
        p.Add("@generationSource", string.IsNullOrWhiteSpace(generationSource) ? null : generationSource.Trim());
        p.Add("@generationRunId", generationRunId);
    }

    /// <summary>Returns the generation runs, limited to <paramref name="take"/> rows.</summary>
    public virtual List<ArticleGenerationRun> SelectGenerationRuns(int take)
    {
        DynamicParameters p = new();
        p.Add("@take", take);

        using DbConnection connection = CreateConnection();
        return Query<ArticleGenerationRun>(p, "cnfg_Articles_SelectGenerationRuns", connection);
    }

    public void Delete(Article article, Guid correlationId)
    {
        DynamicParameters p = new();
        p.Add("@articleId", article.ArticleId);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        // Marks the article deleted through the procedure; the row is kept, and Restore reverses
        // it.
        Execute(p, "cnfg_Articles_Delete");
    }

    public void Restore(Article Article, Guid correlationId)
    {
        DynamicParameters p = new();
        p.Add("@articleId", Article.ArticleId);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        Execute(p, "cnfg_Articles_Restore");
    }

    /// <summary>Permanently removes an article. Returns the rows that block the removal, if any.</summary>
    public List<ArticleHardDeleteBlocker> HardDelete(int articleId, Guid correlationId)
    {
        DynamicParameters p = new();
        p.Add("@articleId", articleId);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        using TransactionScope scope = new(TransactionScopeOption.Required);
        using DbConnection connection = CreateConnection();
        List<ArticleHardDeleteBlocker> blockers = Query<ArticleHardDeleteBlocker>(p, "cnfg_Articles_HardDelete", connection);
        // The scope is completed whether or not blockers come back, so whatever the procedure did
        // is committed; the caller learns from a non-empty list that the removal was blocked.
        scope.Complete();
        return blockers;
    }

    /// <summary>
    /// Only the insert procedure takes the generation and clone fields; Update does not send them.
    /// </summary>
    public virtual Article Insert(Article article, Guid correlationId)
    {
        CustomMetaDatas customMetaDatasDal = new(connectionString, currentUser);
        DynamicParameters p = new();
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
        p.Add("@startDate", article.StartDate, DbType.DateTime2);
        p.Add("@endDate", article.EndDate, DbType.DateTime2);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        using TransactionScope scope = new(TransactionScopeOption.Required);

        // SingleOrDefault throws if the procedure returns more than one article; if it returns
        // none, model is null and the next line throws.
        Article model = QueryMultiSelect(
            p,
            "cnfg_Articles_Insert",
            GetDataToFetch_Single(),
            a => a.ArticleId!.Value).SingleOrDefault()!;

        // The new id is written back onto the caller's article, because the tag, link and metadata
        // helpers below all read article.ArticleId.
        article.ArticleId = model.ArticleId;
        SetTagsForArticle(article, correlationId);
        // Passing null as the old lists turns them into empty sets, so every category, application
        // and resource on the article is inserted as a new link.
        SyncEntityLinks(article, null, null, null, correlationId);
        SyncRepositoryEntityLinks(article, correlationId);
        customMetaDatasDal.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(article, null, correlationId);

        scope.Complete();
        scope.Dispose();

        // Re-reads the article so the caller gets the stored row with its tags and metadata, not
        // the object it passed in.
        return SelectById(model.ArticleId!.Value);
    }

    public virtual Article Update(Article article, Guid correlationId)
    {
        CustomMetaDatas customMetaDatasDal = new(connectionString, currentUser);
        DynamicParameters p = new();
        p.Add("@articleId", article.ArticleId!.Value);
        p.Add("@title", article.Title);
        p.Add("@slug", article.Slug);
        p.Add("@content", article.Content);
        p.Add("@contentType", article.ContentType);
        // The document type is not taken from the article on update; null is always sent.
        p.Add("@documentType", null);
        p.Add("@documentProfileId", article.DocumentProfileId);
        p.Add("@isActive", article.IsActive);
        p.Add("@isDeleted", article.IsDeleted);
        p.Add("@startDate", article.StartDate, DbType.DateTime2);
        p.Add("@endDate", article.EndDate, DbType.DateTime2);
        p.Add("@updateDates", true);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        using TransactionScope scope = new(TransactionScopeOption.Required);

        // The stored metadata is read before any change, because both the delete and the
        // insert-or-update calls below compare against it.
        List<CustomMetaData> oldCustomMetaDatas = customMetaDatasDal.SelectByArticleId(article.ArticleId!.Value);

        if (article.CustomMetaDatas != null) // NULL means not touched.
        {
            // Metadata is deleted before the update procedure runs and re-inserted after it, so
            // the removal, the article update and the new values commit together or not at all.
            customMetaDatasDal.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(article, oldCustomMetaDatas, correlationId);
        }

        _ = QueryMultiSelect(
            p,
            "cnfg_Articles_Update",
            GetDataToFetch_Single(),
            a => a.ArticleId!.Value).SingleOrDefault()!;

        if (article.CustomMetaDatas != null) // NULL means not touched.
        {
            customMetaDatasDal.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(article, oldCustomMetaDatas, correlationId);
        }

        // The old category, application and resource links are read after the update procedure but
        // before syncing, so the diff is taken against what is stored.
        Categories categoriesDal = new(connectionString, currentUser);
        List<Category> oldCategories = categoriesDal.SelectAllByArticleId(article.ArticleId!.Value);

        Applications applicationsDal = new(connectionString, currentUser);
        List<Application> oldApplications = applicationsDal.SelectAllByArticleId(article.ArticleId!.Value);

        Resources resourcesDal = new(connectionString, currentUser);
        List<Resource> oldResources = resourcesDal.SelectAllByArticleId(article.ArticleId!.Value);

        SetTagsForArticle(article, correlationId);
        // A null Categories, Applications or Resources list on the article gives an empty new set,
        // which removes every stored link of that type; unlike metadata, null here does not mean
        // untouched.
        SyncEntityLinks(article, oldCategories, oldApplications, oldResources, correlationId);
        SyncRepositoryEntityLinks(article, correlationId);

        scope.Complete();
        scope.Dispose();

        return SelectById(article.ArticleId!.Value);
    }

    /// <summary>
    ///    Sets the many-to-many relations for a list of Articles and one of their targets (resource/category/application).
    /// </summary>
    public void LinkToResourcesCategoriesApplications(List<Article> articles, int? resourceId, int? categoryId, int? applicationId, Guid correlationId)
    {
        // An empty or null list writes nothing.
        if (articles == null || articles.Count == 0)
        {
            return;
        }

        // With no target id given there is nothing to link, so the procedure is not called.
        if (resourceId == null && categoryId == null && applicationId == null)
        {
            return;
        }

        DynamicParameters p = new();

        // One entry is added per article to articleIds and to each list for a given target, in the
        // same order. For example, two articles with resourceId 5, the first with
        // IsRelatedByResource true and the second null, give articles [a1, a2] and resources
        // [(5,1), (5,0)].
        List<int> articleIds = [];
        List<KeyValuePair<int, int>> resources = [];
        List<KeyValuePair<int, int>> categories = [];
        List<KeyValuePair<int, int>> applications = [];

        foreach (Article article in articles)
        {
            articleIds.Add(article.ArticleId!.Value);

            if (resourceId != null)
            {
                // Each pair holds the target id and the relation flag as 1 or 0; a null flag
                // counts as 0.
                resources.Add(new KeyValuePair<int, int>(resourceId.Value, (article.IsRelatedByResource ?? false) ? 1 : 0));
            }

            if (categoryId != null)
            {
                categories.Add(new KeyValuePair<int, int>(categoryId.Value, (article.IsRelatedByCategory ?? false) ? 1 : 0));
            }

            if (applicationId != null)
            {
                applications.Add(new KeyValuePair<int, int>(applicationId.Value, (article.IsRelatedByApplication ?? false) ? 1 : 0));
            }
        }

        p.AddIdTable(articleIds, "articles");
        p.AddIntKeyValuePairTable(resources, "resources");
        p.AddIntKeyValuePairTable(categories, "categories");
        // Lists for targets that were not given stay empty and are sent as empty tables.
        p.AddIntKeyValuePairTable(applications, "applications");
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        Execute(p, "cnfg_Articles_LinkToResourcesCategoriesApplications");
    }

    public virtual void AddArticleTag(int articleId, int tagId, Guid correlationId)
    {
        Tags dal = new(connectionString, currentUser);
        // Adds one tag link through the Tags data access, tagged as an Article item.
        dal.AddTagToItem(tagId, articleId, Model.Config.Types.ConfigItemTypes.Article, correlationId);
    }

    public virtual void RemoveArticleTag(int articleId, int tagId, Guid correlationId)
    {
        Tags dal = new(connectionString, currentUser);
        dal.RemoveTagFromItem(tagId, articleId, Model.Config.Types.ConfigItemTypes.Article, correlationId);
    }

    private void SetTagsForArticle(Article article, Guid correlationId)
    {
        Tags dal = new(connectionString, currentUser);
        // Hands the whole tag list on the article to the Tags data access, which sets the item's
        // tags to that list.
        dal.SetTagsForItem(article.ArticleId!.Value, Model.Config.Types.ConfigItemTypes.Article, article.Tags, correlationId);
    }

    /// <summary>
    /// Syncs the three link types whose old ids the caller supplies; Insert passes null for all
    /// three, and Update passes the stored lists.
    /// </summary>
    private void SyncEntityLinks(Article article, IEnumerable<Category>? oldCategories, IEnumerable<Application>? oldApplications, IEnumerable<Resource>? oldResources, Guid correlationId)
    {
        int articleId = article.ArticleId!.Value;

        SyncEntityLinks(articleId, Model.Config.Types.ArticleLinkEntityType.Category, oldCategories?.Select(c => c.CategoryId!.Value), article.Categories?.Select(c => c.CategoryId!.Value), correlationId);
        SyncEntityLinks(articleId, Model.Config.Types.ArticleLinkEntityType.Application, oldApplications?.Select(a => a.ApplicationId!.Value), article.Applications?.Select(a => a.ApplicationId!.Value), correlationId);
        SyncEntityLinks(articleId, Model.Config.Types.ArticleLinkEntityType.Resource, oldResources?.Select(r => r.ResourceId!.Value), article.Resources?.Select(r => r.ResourceId!.Value), correlationId);
    }

    private void SyncRepositoryEntityLinks(Article article, Guid correlationId)
    {
        int articleId = article.ArticleId!.Value;

        // The stored repository links are read once and grouped by entity type; a type with no
        // rows yields an empty sequence from the lookup, not null.
        ILookup<Model.Config.Types.ArticleLinkEntityType, int> existing = new RepositoryEntitiesInArticles(connectionString, currentUser)
            .SelectByArticle(articleId)
            .ToLookup(l => l.EntityType, l => l.EntityId);

        // As with categories, a null collection on the article removes every stored link of that
        // entity type.
        SyncEntityLinks(articleId, Model.Config.Types.ArticleLinkEntityType.System, existing[Model.Config.Types.ArticleLinkEntityType.System], article.Systems?.Select(s => s.SystemId!.Value), correlationId);
        SyncEntityLinks(articleId, Model.Config.Types.ArticleLinkEntityType.Service, existing[Model.Config.Types.ArticleLinkEntityType.Service], article.Services?.Select(s => s.ServiceId!.Value), correlationId);
        SyncEntityLinks(articleId, Model.Config.Types.ArticleLinkEntityType.Integration, existing[Model.Config.Types.ArticleLinkEntityType.Integration], article.Integrations?.Select(i => i.IntegrationId!.Value), correlationId);
        SyncEntityLinks(articleId, Model.Config.Types.ArticleLinkEntityType.Contract, existing[Model.Config.Types.ArticleLinkEntityType.Contract], article.Contracts?.Select(c => c.ContractId!.Value), correlationId);
        SyncEntityLinks(articleId, Model.Config.Types.ArticleLinkEntityType.MessageType, existing[Model.Config.Types.ArticleLinkEntityType.MessageType], article.MessageTypes?.Select(m => m.MessageTypeId!.Value), correlationId);
        SyncEntityLinks(articleId, Model.Config.Types.ArticleLinkEntityType.EndPoint, existing[Model.Config.Types.ArticleLinkEntityType.EndPoint], article.EndPoints?.Select(e => e.EndPointId!.Value), correlationId);
        SyncEntityLinks(articleId, Model.Config.Types.ArticleLinkEntityType.Domain, existing[Model.Config.Types.ArticleLinkEntityType.Domain], article.Domains?.Select(d => d.DomainId!.Value), correlationId);
    }

    /// <summary>
    /// Applies the difference between two id sets as single deletes and inserts. For example, old
    /// {1,2,3} and new {2,4} delete 1 and 3 and insert 4, leaving 2 untouched; duplicate ids
    /// collapse in the sets, and null counts as empty.
    /// </summary>
    private void SyncEntityLinks(int articleId, Model.Config.Types.ArticleLinkEntityType entityType, IEnumerable<int>? oldIds, IEnumerable<int>? newIds, Guid correlationId)
    {
        HashSet<int> oldSet = [.. oldIds ?? []];
        HashSet<int> newSet = [.. newIds ?? []];

        RepositoryEntitiesInArticles dal = new(connectionString, currentUser);

        // All removals run before any insert.
        foreach (int entityId in oldSet.Except(newSet))
        {
            dal.Delete(articleId, entityType, entityId, correlationId);
        }

        foreach (int entityId in newSet.Except(oldSet))
        {
            // Links added here are always recorded with the Manual origin type.
            dal.Insert(articleId, entityType, entityId, Model.Config.Types.C4LinkOriginType.Manual, correlationId);
        }
    }

    public Article SelectById(int articleId)
    {
        DynamicParameters p = new();
        p.Add("@articleId", articleId);

        // The null-forgiving FirstOrDefault returns null when no article has this id, despite the
        // non-nullable return type.
        return QueryMultiSelect(
            p,
            "cnfg_Articles_SelectById",
            GetDataToFetch_Single(),
            a => a.ArticleId!.Value).FirstOrDefault()!;
    }

    public List<Article> SelectContentPartsByParent(int parentArticleId)
    {
        DynamicParameters p = new();
        p.Add("@parentArticleId", parentArticleId);

        using DbConnection connection = CreateConnection();
        return Query<Article>(p, "cnfg_ArticleContentParts_SelectByParent", connection);
    }

    public Article UpsertContentPart(int parentArticleId, int partId, string? content, ArticleContentType contentType, Guid correlationId)
    {
        DynamicParameters p = new();
        p.Add("@parentArticleId", parentArticleId);
        p.Add("@partId", partId);
        p.Add("@content", content);
        p.Add("@contentType", contentType);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        using DbConnection connection = CreateConnection();
        // Returns the first row the procedure gives back, or null if it returns none.
        return Query<Article>(p, "cnfg_ArticleContentParts_Upsert", connection).FirstOrDefault()!;
    }

    public void UpdateContent(int articleId, string? content, ArticleContentType contentType, Guid correlationId)
    {
        DynamicParameters p = new();
        p.Add("@articleId", articleId);
        p.Add("@content", content);
        p.Add("@contentType", contentType);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        Execute(p, "cnfg_Articles_UpdateContent");
    }

    /// <summary>Saves the generation definition of an article.</summary>
    public void UpdateGenerationDefinition(int articleId, string generationDefinition, Guid correlationId)
    {
        DynamicParameters p = new();
        p.Add("@articleId", articleId);
        p.Add("@generationDefinition", generationDefinition);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        Execute(p, "cnfg_Articles_UpdateGenerationDefinition");
    }

    public void UpdateDocumentProfile(int articleId, int? documentProfileId, Guid correlationId)
    {
        DynamicParameters p = new();
        p.Add("@articleId", articleId);
        p.Add("@documentProfileId", documentProfileId);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        Execute(p, "cnfg_Articles_UpdateDocumentProfile");
    }

    public void RepointContentPart(int contentArticleId, int partId, Guid correlationId)
    {
        DynamicParameters p = new();
        p.Add("@contentArticleId", contentArticleId);
        p.Add("@partId", partId);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        Execute(p, "cnfg_ArticleContentParts_Repoint");
    }

    public void DeleteContentPart(int contentArticleId, Guid correlationId)
    {
        DynamicParameters p = new();
        p.Add("@contentArticleId", contentArticleId);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        Execute(p, "cnfg_ArticleContentParts_Delete");
    }

    /// <summary>Replaces the snippet-usage rows for an article: deletes all existing rows for it and inserts one row per distinct supplied token.</summary>
    public void ReplaceSnippetsInArticle(int articleId, IEnumerable<string> snippetTokens, Guid correlationId)
    {
        DynamicParameters p1 = new();
        p1.Add("@articleId", articleId);
        p1.Add("@domainUser", currentUser);
        p1.Add("@correlationId", correlationId);

        // All existing rows for the article are deleted first; if snippetTokens is null or empty,
        // that delete is the only call.
        Execute(p1, "cnfg_SnippetsInArticle_Delete");

        // Tokens are de-duplicated ignoring case, keeping the first spelling seen, so "Foo" and
        // "foo" give one insert. Each insert is a separate procedure call.
        foreach (string token in (snippetTokens ?? Enumerable.Empty<string>()).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            DynamicParameters p = new();
            p.Add("@articleId", articleId);
            p.Add("@snippetToken", token);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_SnippetsInArticle_Insert");
        }
    }

    public List<ArticleUsageCount> SelectUsageCounts()
    {
        using DbConnection connection = CreateConnection();
        return Query<ArticleUsageCount>(new DynamicParameters(), "cnfg_Articles_SelectUsageCounts", connection);
    }

    public List<DocumentationHealthFinding> SelectDocumentationHealth(int staleDays)
    {
        DynamicParameters p = new();
        p.Add("@staleDays", staleDays);

        using DbConnection connection = CreateConnection();
        return Query<DocumentationHealthFinding>(p, "cnfg_Articles_SelectDocumentationHealth", connection);
    }

    public virtual List<GeneratedPartContent> SelectGeneratedParts()
    {
        using DbConnection connection = CreateConnection();
        return Query<GeneratedPartContent>(new DynamicParameters(), "cnfg_Articles_SelectGeneratedParts", connection);
    }

    public List<Article> SelectReferenceContent()
    {
        using DbConnection connection = CreateConnection();
        return Query<Article>(new DynamicParameters(), "cnfg_Articles_SelectReferenceContent", connection);
    }

    /// <summary>
    ///    Returns the distinct ids of the given articles that the given visibility hides.
    /// </summary>
    public List<int> SelectHiddenByLinks(IEnumerable<int> articleIds, ArticleLinkVisibility visibility)
    {
        // A null input counts as empty, and repeated ids are sent once.
        List<int> ids = articleIds?.Distinct().ToList() ?? [];

        // No ids, a null visibility or an unrestricted visibility means nothing can be hidden, so
        // the database is not called.
        if (ids.Count == 0 || visibility == null || !visibility.Restricted)
        {
            return [];
        }

        DynamicParameters p = new();
        p.AddIdTable(ids, "articleIds");
        p.AddArticleLinkVisibility(visibility);

        return QueryLight<int>(p, "cnfg_Articles_SelectHiddenByLinks");
    }

    /// <summary>Gathers content-search candidate rows (title/content/metadata hits) with their parts, tags and metadata values.</summary>
    public List<ContentSearchCandidate> SelectSearchCandidates(List<int> documentTypes, List<string> likePatterns, bool searchTitles, bool searchContent, bool searchMetadata, bool includeDeleted, int maxDocuments, List<int>? assetKinds = null)
    {
        DynamicParameters p = new();
        p.AddIntTable(documentTypes, "documentTypes");
        // The LIKE patterns are passed as the table named "words".
        p.AddStringTable(likePatterns, "words");
        p.Add("@searchTitles", searchTitles);
        p.Add("@searchContent", searchContent);
        p.Add("@searchMetadata", searchMetadata);
        p.Add("@includeDeleted", includeDeleted);
        p.Add("@maxDocuments", maxDocuments);
        p.AddIntTable(assetKinds, "assetKinds");

        // The candidate's properties let each read method find its target list by name: Parts,
        // Tags and MetadataValues.
        PropertyInfo[] values = typeof(ContentSearchCandidate).GetProperties();

        // Each entry splits its rows at the named id column and appends the child to the named
        // list; the entries must match the order of the procedure's result sets after the
        // candidate rows.
        List<QueryMultiSelectData<ContentSearchCandidate>> dataToFetch =
        [
            MakeReadMethod<ContentSearchCandidate, ContentSearchCandidatePart>(DefaultReadMethod_List<ContentSearchCandidate, ContentSearchCandidatePart>, "PartArticleId", values, "Parts"),
            MakeReadMethod<ContentSearchCandidate, ContentSearchCandidateTag>(DefaultReadMethod_List<ContentSearchCandidate, ContentSearchCandidateTag>, "TagId", values, "Tags"),
            MakeReadMethod<ContentSearchCandidate, ContentSearchCandidateMetadata>(DefaultReadMethod_List<ContentSearchCandidate, ContentSearchCandidateMetadata>, "CustomValueId", values, "MetadataValues")
        ];

        // Child rows are grouped onto candidates by ArticleId.
        return QueryMultiSelect(p, "cnfg_Articles_SelectSearchCandidates", dataToFetch, c => c.ArticleId);
    }

    public List<ArticleRelation> SelectRelations(int articleId)
    {
        DynamicParameters p = new();
        p.Add("@articleId", articleId);

        using DbConnection connection = CreateConnection();
        return Query<ArticleRelation>(p, "cnfg_Articles_SelectRelations", connection);
    }

    private List<QueryMultiSelectData<Article>> GetDataToFetch_Single()
    {
        // Uses the single-article variants of the tag and metadata read methods, not the ones
        // SelectAll uses.
        _dataToFetch_Single ??= MakeReadMethods<Article, Tag, CustomMetaData>(
            DefaultReadMethod_List_Single<Article, Tag>,
            DefaultReadMethod_CustomMetaDatasIn<Article>);

        return _dataToFetch_Single;
    }

    public virtual Article? SelectByTitle(string title, ArticleDocumentType? documentType = null)
    {
        DynamicParameters p = new();
        p.Add("@title", title);
        // A null document type is sent as a database null; otherwise the enum is sent as a byte.
        p.Add("@documentType", documentType == null ? null : (byte)(int)documentType);

        // Only the first matching article is returned, or null when none matches.
        return Query("cnfg_Articles_SelectByTitle", p).FirstOrDefault();
    }

    public virtual List<Article> SelectAllByTitle(string title, ArticleDocumentType documentType)
    {
        DynamicParameters p = new();
        p.Add("@title", title);
        p.Add("@documentType", (byte)(int)documentType);

        // Uses the same procedure as SelectByTitle but returns every match, and always sends a
        // document type.
        return Query("cnfg_Articles_SelectByTitle", p);
    }

    public virtual Article? SelectBySlug(string slug)
    {
        DynamicParameters p = new();
        p.Add("@slug", slug);

        return Query("cnfg_Articles_SelectBySlug", p).FirstOrDefault();
    }

    public virtual Article? SelectByGenerationKey(string generationSource, string generationKey)
    {
        DynamicParameters p = new();
        p.Add("@generationSource", generationSource);
        p.Add("@generationKey", generationKey);

        return Query("cnfg_Articles_SelectByGenerationKey", p).FirstOrDefault();
    }

    public virtual List<Article> SelectByGenerationKeyPrefix(string generationSource, string generationKeyPrefix)
    {
        DynamicParameters p = new();
        p.Add("@generationSource", generationSource);
        p.Add("@generationKeyPrefix", generationKeyPrefix);

        return Query("cnfg_Articles_SelectByGenerationKeyPrefix", p);
    }

    /// <summary>
    /// Folds joined article-and-tag rows into one Article per id with its Tags list filled.
    /// </summary>
    private List<Article> Query(string procedureName, DynamicParameters p)
    {
        Article? current = null;
        List<Article> articles = [];

        using DbConnection connection = CreateConnection();
        // Dapper creates a new Article for every row; the callback keeps the first instance for
        // each id and discards the rest. The list Dapper returns is ignored; the result is built
        // through the closure.
        _ = connection.Query<Article, Tag, Article>(
            procedureName,
            (a, r) =>
            {
                // Grouping relies on all rows for one article arriving next to each other; if rows
                // for an id are split by another id, that article is added twice. For example,
                // rows (1, tagA), (1, tagB), (2, no tag) give article 1 with two tags and article
                // 2 with an empty list.
                if (current == null || current.ArticleId != a.ArticleId)
                {
                    a.Tags = [];
                    articles.Add(a);
                    current = a;
                }

                // A null tag means the article row had no tag, leaving its list empty.
                if (r != null)
                {
                    current.Tags!.Add(r);
                }
                return current;
            },
            p,
            splitOn: "TagId",
            commandType: CommandType.StoredProcedure);

        return articles;
    }
}

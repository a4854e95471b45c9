/*
 * Serves the document repository over HTTP. Almost every action wraps a manager call in the same
 * shape: a collection payload on success, and on an unexpected exception a 500 collection that is
 * logged with the request URI. Reads first pass ForbidUnlessArticleReader, which combines
 * repository permission, optional Resource and MonitorView access, and the link-based visibility
 * from the link read access service. Lists and results are then filtered through GetHiddenByLinks
 * using that same visibility value. Writes normalize slugs, check title and slug uniqueness,
 * ensure tags exist and strip unreadable links before saving, and turn domain exceptions into 404,
 * 400 or 409. The single and bulk exports share ComposeExportFileAsync, and every returned
 * document is finished by UpdateArticleWithMonitorViewItems.
 */
#region using

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.Utils;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;
using Swashbuckle.AspNetCore.Filters;
using System.Text;

#endregion

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Routed under api/Articles, and each action carries its own Authorize policy. Input checks are
/// made inside the actions through ValidationHelper and collected into one 400 collection, rather
/// than left to model binding.
/// </summary>
[ApiController]
[Gallerel.WebAPICore.Filters.DisableDefaultModelStateValidation]
[Route("api/Articles")]
public class ArticlesController : ControllerBase
{
    #region Init

    /// <summary>
    /// Route segment name for other code in the assembly; it equals the last segment of the Route
    /// attribute above, so the two must change together.
    /// </summary>
    internal static string RoutePrefix = "Articles";

    private readonly ILogger<ArticlesController> _logger;
    private readonly UserService                 _userService;
    private readonly ArticleManager              _articleManager;
    private readonly DocumentProfilePartManager  _documentProfilePartManager;
    private readonly DocumentProfileCompositeManager _documentProfileCompositeManager;
    private readonly ResourceManager             _resourceManager;
    private readonly ApplicationManager          _applicationManager;
    private readonly CategoryManager             _categoryManager;
    private readonly ArticleLinkManager          _articleLinkManager;
    private readonly TagManager                  _tagManager;
    private readonly CustomMetaDataManager       _customMetaDataManager;
    private readonly CustomMetaDataService       _customMetaDataService;
    private readonly ResourceService             _resourceService;
    private readonly PermissionsService          _permissionsService;
    /// <summary>
    /// The caller's link authority, used throughout. Visibility() is passed to every
    /// hidden-by-links query, SeesEveryLink lets link stripping be skipped, MayReadEntity is the
    /// per-link predicate for stripping, and the clone and C4 diagram checks also go through it.
    /// </summary>
    private readonly IArticleLinkReadAccess      _linkAccess;
    /// <summary>
    /// Used only by GetRelatedC4Diagrams, to find the diagrams whose nodes point at a document.
    /// </summary>
    private readonly IC4DiagramNodeArticlesRepository _c4NodeArticleLinksRepository;
    /// <summary>
    /// Read for the Web Client address and for macro values; both readers catch failures and return
    /// null, so a broken parameter never fails an export.
    /// </summary>
    private readonly SystemParameterManager      _systemParameterManager;
    /// <summary>
    /// Consulted only by GetReadableEntity, and only after the caller's read permission for the
    /// entity type has been confirmed.
    /// </summary>
    private readonly DocumentEntityLookup        _entityLookup;
    private readonly DocumentationHealthManager  _documentationHealthManager;
    private readonly ArticleImpactManager        _articleImpactManager;

    /// <summary>
    /// What is shown on a change impact path in place of a document the caller may not open.
    /// </summary>
    public const string HiddenDocumentLabel = "(a document you may not see)";

    /// <summary>
    /// The 403 body for a document hidden by its links, shared by the single-document checks and
    /// the bulk export, so clients see one wording for both.
    /// </summary>
    public const string ArticleHiddenByLinksMessage = "Forbidden, the Article is linked to something you are not allowed to see.";

    /// <summary>
    /// How much a Resource grants when ForbidUnlessArticleReader is given a resourceId; with no
    /// resourceId the scope is never consulted.
    /// </summary>
    private enum ArticleReadScope
    {
        /// <summary>
        /// Listing by Resource: access to the Resource is enough, because the list holds only
        /// documents related to that Resource.
        /// </summary>
        ResourceList,
        /// <summary>
        /// One document read through a Resource: a caller without repository read access passes
        /// only if the document is related to that Resource under the caller's visibility.
        /// </summary>
        Document,
        /// <summary>
        /// Resource access never grants this read. Only repository readers pass, so a non-reader
        /// gets 403 even when the Resource itself is readable.
        /// </summary>
        NotThroughResource,
    }

    /// <summary>
    /// All collaborators come from dependency injection and are only stored; nothing is called
    /// here.
    /// </summary>
    public ArticlesController(ILogger<ArticlesController> logger, UserService userService, ArticleManager articleManager,
        DocumentProfilePartManager documentProfilePartManager, DocumentProfileCompositeManager documentProfileCompositeManager,
        ResourceManager resourceManager, ApplicationManager applicationManager, CategoryManager categoryManager,
        ArticleLinkManager articleLinkManager, TagManager tagManager, CustomMetaDataManager customMetaDataManager,
        CustomMetaDataService customMetaDataService, ResourceService resourceService, PermissionsService permissionsService,
        IC4DiagramNodeArticlesRepository c4NodeArticleLinksRepository, SystemParameterManager systemParameterManager,
        DocumentEntityLookup entityLookup, DocumentationHealthManager documentationHealthManager,
        ArticleImpactManager articleImpactManager, IArticleLinkReadAccess linkAccess)
    {
        this._logger                  = logger;
        this._userService             = userService;
        this._articleManager          = articleManager;
        this._documentProfilePartManager = documentProfilePartManager;
        this._documentProfileCompositeManager = documentProfileCompositeManager;
        this._resourceManager         = resourceManager;
        this._applicationManager      = applicationManager;
        this._categoryManager         = categoryManager;
        this._articleLinkManager      = articleLinkManager;
        this._tagManager              = tagManager;
        this._customMetaDataManager   = customMetaDataManager;
        this._customMetaDataService   = customMetaDataService;
        this._resourceService         = resourceService;
        this._permissionsService      = permissionsService;
        this._c4NodeArticleLinksRepository = c4NodeArticleLinksRepository;
        this._systemParameterManager  = systemParameterManager;
        this._entityLookup            = entityLookup;
        this._documentationHealthManager = documentationHealthManager;
        this._articleImpactManager    = articleImpactManager;
        this._linkAccess              = linkAccess;
    }

    #endregion

    /// <summary>Lists Articles.</summary>
    /// <param name="includeDeleted">Includes recyclebin-items</param>
    /// <param name="numberOfItems">Indicates how many items should be in the "page/how many items the client wants in the result"</param>
    /// <param name="page">Indicates where in the result he client wants to start from</param>
    /// <param name="filter">Used to search a string across tags</param>
    /// <param name="tagIds">A comma separated list of tags to filter Articles with in the Manager SQL layer</param>
    /// <param name="customMetaDataFiltersJson">A JSON list of custom metadata filters, e.g. [{"CustomMetaDataId": 750, "Value": ["Tag1", "Tag2"], "Exclude": false}]</param>
    /// <param name="orderBy">Optional ordering instructions for Articles</param>
    [ProducesResponseType(200, Type = typeof(IEnumerable<Article>))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
    public ActionResult<ApiCollection> List(bool includeDeleted = false, int numberOfItems = 25, int page = 1, string filter = "", string tagIds = null, string customMetaDataFiltersJson = null, string orderBy = null, ArticleDocumentType documentType = ArticleDocumentType.Article, bool hideShipped = false, string articleIds = null, string generationSource = null, Guid? generationRun = null)
    {
        try
        {
            // Both comma separated id lists feed the manager. tagIds narrows by tag, while
            // articleIds restricts the result to the given documents and also survives the recount
            // below.
            var tagIdList = Other.GetIntListFromString(tagIds);
            var articleIdList = Other.GetIntListFromString(articleIds);
            var customMetaDataFilters = this._customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);
            // Read once and passed to both counts and the page query, so the total, the page and
            // the unfiltered total all hide the same linked documents.
            var visibility = this._linkAccess.Visibility();

            var articles = new List<Article>();
            // The filtered total comes first because it drives both the pagination check and the
            // Pagination object. The client gets this total whatever page it asks for.
            var count    = this._articleManager.Count(includeDeleted, filter, tagIdList, customMetaDataFilters, documentType, hideShipped, articleIdList, generationSource, generationRun, visibility);
            // Defaults to the filtered total, so the header equals count when no loosening filter
            // is set or when the page is rejected.
            var unfilteredNumberOfItems = count;

            // An invalid page for this total skips GetAll, and an empty page is returned with
            // status 200 rather than an error.
            if (ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
            {
                articles = this._articleManager.GetAll(includeDeleted, numberOfItems, page, filter, orderBy, tagIdList, customMetaDataFilters, documentType, hideShipped, articleIdList, generationSource, generationRun, visibility);

                // Recount without the search, shipped, generation, tag and metadata filters, so the
                // client can tell how many items those filters hide. Document kind, the id list and
                // the link visibility still apply.
                if (!string.IsNullOrEmpty(filter) || hideShipped || !string.IsNullOrWhiteSpace(generationSource) || generationRun.HasValue || (tagIdList != null && tagIdList.Count > 0) || (customMetaDataFilters != null && customMetaDataFilters.Count > 0))
                {
                    // Worked example: a search for api matching 3 of 40 visible documents gives
                    // count 3 and an X-Unfiltered-Number-Of-Items of 40. includeDeleted is kept,
                    // so the two numbers count from the same recycle-bin scope.
                    unfilteredNumberOfItems = this._articleManager.Count(includeDeleted, string.Empty, null, null, documentType, false, articleIdList, null, null, visibility);
                }
            }

            var header = new Dictionary<string, string>
            {
                { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString() }
            };

            // Pagination carries the filtered count with the requested page and size, not the
            // number of items actually returned.
            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, articles, new Pagination(count, page, numberOfItems), header);
            return Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not load Articles", ex);
            this._logger.LogError(ex, "Uri: '{Articles_List_RequestUri}', {Articles_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>Lists the active Articles related to a Resource.</summary>
    /// <param name="resourceId">Resource Id</param>
    /// <param name="monitorViewId">Optional MonitorView Id. Used to secure Business Monitor resources.</param>
    [ProducesResponseType(200, Type = typeof(Article))]
    [ProducesResponseType(403, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("ListByResource")]
    [ActionName("ListByResource")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> ListByResource(int resourceId, int monitorViewId = -1)
    {
        try
        {
            // The default -1 stands for no MonitorView and becomes null before the check. No
            // article id is given, so only reader and Resource access are tested here; hiding of
            // individual documents is done below.
            var forbidden = ForbidUnlessArticleReader(resourceId, monitorViewId != -1 ? monitorViewId : (int?)null, ArticleReadScope.ResourceList, null);
            if (forbidden is not null)
            {
                return forbidden;
            }

            var articles = this._articleManager.GetAllActiveRelatedByResourceId(resourceId);

            // One batch query over all ids returns the ids hidden under the caller's visibility.
            // Entries without an ArticleId cannot be matched and are always kept.
            var hidden = this._articleManager.GetHiddenByLinks(
                articles.Where(a => a.ArticleId.HasValue).Select(a => a.ArticleId.Value),
                this._linkAccess.Visibility());
            articles = articles.Where(a => !a.ArticleId.HasValue || !hidden.Contains(a.ArticleId.Value)).ToList();

            // The count is taken after the hidden documents are removed, so it never reveals how
            // many were filtered out.
            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, articles, new Pagination(articles.Count, -1, -1), null);
            return Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, $"Failed to list Articles, resourceId={resourceId}, monitorViewId={monitorViewId}", ex);

            this._logger.LogError(ex, "Uri: '{Articles_ListByResource_RequestUri}', {Articles_ListByResource_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>Gets an Article.</summary>
    /// <param name="id">Article id of the requested item.</param>
    /// <param name="resourceId">Resource Id</param>
    /// <param name="monitorViewId">Optional MonitorView Id. Used to secure Business Monitor resources.</param>
    [ProducesResponseType(200, Type = typeof(Article))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(403, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("{id:int}")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> Get(int id, int? resourceId = null, int? monitorViewId = null)
    {
        try
        {
            // Document scope: a repository reader passes, or, with a resourceId, any caller whose
            // Resource is related to this document; a document hidden by links still gets 403.
            var forbidden = ForbidUnlessArticleReader(resourceId, monitorViewId, ArticleReadScope.Document, id);
            if (forbidden is not null)
            {
                return forbidden;
            }

            // The row is loaded only after authorization, so an unauthorized caller learns nothing
            // about whether the id exists from a 404.
            var article = this._articleManager.GetById(id);

            if (article == null)
            {
                var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");
                return NotFound(notFound);
            }

            // Fills related Resources, Applications, Categories and linked entities, and strips
            // links the caller may not read, before the document is returned.
            this.UpdateArticleWithMonitorViewItems(id, article);

            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, article);

            return Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not load Article", ex);

            this._logger.LogError(ex, "Uri: '{Articles_Get_RequestUri}', {Articles_Get_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Sends one document as a Markdown or HTML file built by ComposeExportFileAsync, with the
    /// tokens it could not fill reported in a response header.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(string))]
    [ProducesResponseType(400, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(403, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("{id:int}/Markdown")]
    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult> GetMarkdown(int id, ArticleCompositionMode mode = ArticleCompositionMode.Composed, int? resourceId = null, int? monitorViewId = null, string nodeName = null, string nodeType = null, string nodeTechnology = null, string nodeComponentType = null, int? boundEntityType = null, int? boundEntityId = null, int? entityType = null, int? entityId = null)
    {
        try
        {
            // Same Document scope as Get: a Resource grants the export only for a document related
            // to it.
            var forbidden = ForbidUnlessArticleReader(resourceId, monitorViewId, ArticleReadScope.Document, id);
            if (forbidden is not null)
            {
                // This action returns a plain ActionResult, so the helper's typed result is
                // unwrapped; the bare 403 is only a fallback should the inner result be absent.
                return forbidden.Result ?? StatusCode(403);
            }

            var article = this._articleManager.GetById(id);

            // Rows with a ParentId are parts of another document and are reported as not found, so
            // only whole documents export.
            if (article == null || article.ParentId.HasValue)
            {
                var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");
                return NotFound(notFound);
            }

            if (article.DocumentType == ArticleDocumentType.DocumentProfile)
            {
                // A Document Profile is a source structure, never one text: its markdown is its ordered parts.
                var badRequest2 = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, "A Document Profile has no markdown of its own; read its structure through the Parts route.");
                return BadRequest(badRequest2);
            }

            var export     = await this.ComposeExportFileAsync(article, mode, resourceId, monitorViewId, nodeName, nodeType, nodeTechnology, nodeComponentType, boundEntityType, boundEntityId, entityType, entityId);
            
            // Reports the tokens the composition could not resolve.
            this.Response.Headers["Gallerel-Unresolved"] = JsonConvert.SerializeObject(export.Unresolved, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
            // File name and content type come from the composition: a Markdown document with slug
            // setup-guide arrives as setup-guide.md, or as setup-guide.raw.md in Raw mode.
            return File(export.Content, export.ContentType, export.FileName);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not export Article", ex);

            this._logger.LogError(ex, "Uri: '{Articles_GetMarkdown_RequestUri}', {Articles_GetMarkdown_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Lists documentation health findings, optionally for one rule and one document kind, minus
    /// any finding on a document hidden by links.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(IEnumerable<DocumentationHealthFinding>))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("DocumentationHealth")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
    public ActionResult<ApiCollection> GetDocumentationHealth(DocumentationHealthRule? rule = null, ArticleDocumentType? documentType = null)
    {
        try
        {
            var findings = this._documentationHealthManager.GetFindings(rule, documentType);
            
            // Findings share their document's ArticleId, so a hidden document with several
            // findings loses all of them at once, and the count is taken after removal.
            var hidden = this._articleManager.GetHiddenByLinks(findings.Select(f => f.ArticleId), this._linkAccess.Visibility());
            findings.RemoveAll(f => hidden.Contains(f.ArticleId));

            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, findings, new Pagination(findings.Count, -1, -1), null);
            return Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not compute Documentation Health", ex);

            this._logger.LogError(ex, "Uri: '{Articles_GetDocumentationHealth_RequestUri}', {Articles_GetDocumentationHealth_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Returns the documents affected by a change to this one, up to an optional depth, without
    /// documents the caller may not open.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(IEnumerable<ArticleImpactEntry>))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(403, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("{id:int}/Impact")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetImpact(int id, int? depth = null, int? resourceId = null, int? monitorViewId = null)
    {
        try
        {
            // NotThroughResource: a resourceId never grants this read, so only repository readers
            // reach the impact computation.
            var forbidden = this.ForbidUnlessArticleReader(resourceId, monitorViewId, ArticleReadScope.NotThroughResource, id);
            if (forbidden is not null)
            {
                return forbidden;
            }

            var article = this._articleManager.GetById(id);

            // Part rows and unknown ids both give the same 404 body.
            if (article == null || article.ParentId.HasValue)
            {
                var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");
                return this.NotFound(notFound);
            }

            // depth is passed through as given, null included; the manager decides how far the
            // impact walk goes.
            var entries = this._articleImpactManager.GetImpact(article, depth);

            // Filtered through the very same link-read visibility the search applies, so the change impact
            // never lists a document the caller may not open; on the paths of the documents kept, such a
            // document is shown only as a placeholder label.
            var visible = WithoutHiddenDocuments(entries,
                this._articleManager.GetHiddenByLinks(entries.Select(e => e.ArticleId), this._linkAccess.Visibility()));

            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, visible, new Pagination(visible.Count, -1, -1), null);
            return this.Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not compute the change impact", ex);

            this._logger.LogError(ex, "Uri: '{Articles_GetImpact_RequestUri}', {Articles_GetImpact_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return this.StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Finds a document by title, optionally within one document kind, and returns it like Get once
    /// link hiding has been checked.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(Article))]
    [ProducesResponseType(400, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("GetByTitle")]
    [ActionName("GetByTitle")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
    public ActionResult<ApiCollection> GetByName(string name, ArticleDocumentType? documentType = null)
    {
        // An unrecognized document kind is refused before any lookup, so the query never falls
        // back to a kind the caller did not ask for.
        if (IsDocumentTypeQueryInvalid(documentType))
        {
            var invalid = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, "Bad Request, documentType is not a document kind (0 Article, 1 Snippet, 2 Template, 3 Document Profile)");
            return BadRequest(invalid);
        }

        var article = this._articleManager.GetByTitle(name, documentType);

        if (article == null)
        {
            var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, "Not Found, The provided Article with name '" + name + "' does not match with any of the existing Articles.");
            return NotFound(notFound);
        }

        // The repository list policy is already held, so only link hiding remains. It is checked
        // after the lookup: an unknown title gives 404 and a hidden document gives 403.
        var forbidden = this.ForbidIfHiddenByLinks(article.ArticleId);
        if (forbidden is not null)
        {
            return forbidden;
        }

        this.UpdateArticleWithMonitorViewItems(article.ArticleId.Value, article);

        var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, article);

        return Ok(payload);
    }

    /// <summary>
    /// Reads a document by its slug, through the same reader and Resource rules as Get.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(Article))]
    [ProducesResponseType(400, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(403, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("GetBySlug")]
    [ActionName("GetBySlug")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetBySlug(string slug, int? resourceId = null, int? monitorViewId = null)
    {
        try
        {
            // The slug is normalized the same way Add and Edit store it. A blank result skips the
            // lookup, leaving article null.
            var normalizedSlug = ArticleSlugHelper.Normalize(slug);
            var article        = string.IsNullOrWhiteSpace(normalizedSlug) ? null : this._articleManager.GetBySlug(normalizedSlug);
            // Authorization runs before the blank-slug check. A non-reader reading through a
            // Resource gets 403 for an unknown or blank slug, because no id can be tied to the
            // Resource. A reader gets the 400 or 404 below.
            var forbidden      = ForbidUnlessArticleReader(resourceId, monitorViewId, ArticleReadScope.Document, article?.ArticleId);
            if (forbidden is not null)
            {
                return forbidden;
            }

            if (string.IsNullOrWhiteSpace(normalizedSlug))
            {
                var invalid = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, "Bad Request, slug must be set");
                return BadRequest(invalid);
            }

            if (article == null)
            {
                var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, "Not Found, The provided Article with slug '" + normalizedSlug + "' does not match with any of the existing Articles.");
                return NotFound(notFound);
            }

            // GetValueOrDefault yields 0 if the row carried no id.
            var articleId = article.ArticleId.GetValueOrDefault();
            this.UpdateArticleWithMonitorViewItems(articleId, article);

            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, article);

            return Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not load Article by slug '" + slug + "'", ex);

            this._logger.LogError(ex, "Uri: '{Articles_GetBySlug_RequestUri}', {Articles_GetBySlug_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Answers whether a title is free. With an id, the document's own current title counts as
    /// free, so an edit form can recheck an unchanged title.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(400, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("IsTitleAvailable")]
    [HttpGet("{id:int}/IsTitleAvailable")]
    [ActionName("IsTitleAvailable")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
    public ActionResult<ApiCollection> IsTitleAvailable(string title, int? id = null, ArticleDocumentType? documentType = null)
    {
        try
        {
            // A blank title is a 400 rather than a false answer.
            if (string.IsNullOrWhiteSpace(title))
            {
                var invalid = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, "Bad Request, title must be set");
                return BadRequest(invalid);
            }

            if (IsDocumentTypeQueryInvalid(documentType))
            {
                var invalidDocumentType = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, "Bad Request, documentType is not a document kind (0 Article, 1 Snippet, 2 Template, 3 Document Profile)");
                return BadRequest(invalidDocumentType);
            }
            var available = false;
            // Without an id the query kind decides, defaulting to Article. Titles are checked per
            // kind, so a title may be free as a Snippet while taken as an Article.
            var checkedDocumentType = documentType ?? ArticleDocumentType.Article;

            if (id.HasValue)
            {
                var article = this._articleManager.GetById(id.Value);

                if (article == null)
                {
                    var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");
                    return NotFound(notFound);
                }

                // With an id, the stored kind overrides any documentType in the query, since the
                // document being renamed cannot change kind here.
                checkedDocumentType = article.DocumentType;

                // Use the current value as available
                if (String.Compare(article.Title, title, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    // Case-insensitive match with the current title: document 12 titled Header
                    // checked against header is true without a lookup, while Footer goes to the
                    // manager within document 12's kind.
                    available = true;
                }
            }

            if (!available)
            {
                // Reached when there is no id or the title differs from the stored one.
                available = this._articleManager.IsTitleAvailable(title, checkedDocumentType);
            }

            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, available);
            return Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Failed to verify if title '" + title + "' exists ", ex);
            this._logger.LogError(ex, "Uri: '{Articles_IsTitleAvailable_RequestUri}', {Articles_IsTitleAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Check if the Articles slug is available.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(400, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("IsSlugAvailable")]
    [HttpGet("{id:int}/IsSlugAvailable")]
    [ActionName("IsSlugAvailable")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
    public ActionResult<ApiCollection> IsSlugAvailable(string slug, int? id = null)
    {
        try
        {
            // Normalized before any comparison, so the check matches what a save would store; a
            // slug that normalizes to blank is a 400.
            var normalizedSlug = ArticleSlugHelper.Normalize(slug);
            if (string.IsNullOrWhiteSpace(normalizedSlug))
            {
                var invalid = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, "Bad Request, slug must be set");
                return BadRequest(invalid);
            }

            var available = false;

            // As with titles, the document's own slug counts as free, compared case-insensitively
            // after normalization.
            if (id.HasValue)
            {
                var article = this._articleManager.GetById(id.Value);

                if (article == null)
                {
                    var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");
                    return NotFound(notFound);
                }

                // Use the current value as available.
                if (String.Compare(article.Slug, normalizedSlug, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    available = true;
                }
            }

            if (!available)
            {
                // No kind is passed, so slugs are checked across all document kinds, unlike
                // titles.
                available = this._articleManager.IsSlugAvailable(normalizedSlug);
            }

            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, available);
            return Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Failed to verify if slug '" + slug + "' exists ", ex);
            this._logger.LogError(ex, "Uri: '{Articles_IsSlugAvailable_RequestUri}', {Articles_IsSlugAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>Copy the latest content of an existing Article into a new Article as draft.</summary>
    [ProducesResponseType(201, Type = typeof(Article))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(400, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(403, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpPost("{id:int}/Duplicate")]
    [Authorize(Policy = "Administrator | Repository_C:Repository_Articles")]
    public async Task<ActionResult<ApiCollection>> Duplicate(int id, ItemName data, Guid? correlationId = null, ArticleDocumentType? targetDocumentType = null)
    {
        try
        {
            // The new name is validated before any authority check, and all its errors come back
            // in one 400.
            var errors = ValidationHelper.ValidateItem(data);
            if (errors.Count > 0)
            {
                var invalid = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, "Input error(s)", errors);
                return BadRequest(invalid);
            }

            // Clone reads the source whole, so a document carrying a linked entity the caller may not
            // see is refused outright: handing them a private copy of it would be the same leak.
            var sourceHidden = ForbidIfHiddenByLinks(id);
            if (sourceHidden is not null)
            {
                return sourceHidden;
            }

            // A copy made into a Template needs no link check. Any other copy writes link rows, so it
            // is refused while the caller may not read some linked entity - checked before the write.
            if (targetDocumentType != ArticleDocumentType.Template)
            {
                // A null targetDocumentType is not Template, so a copy keeping its kind is checked
                // too. A non-null answer is the refusal reason, returned as the 403 body.
                var refusal = await this._linkAccess.WhyCloneIsRefusedAsync(id);
                if (refusal is not null)
                {
                    return StatusCode(403, Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(403, refusal));
                }
            }

            Article duplicated;
            try
            {
                // A caller-supplied correlation id groups the writes of this copy; otherwise a
                // fresh sequential one is made.
                duplicated = this._articleManager.Duplicate(id, data.Name, correlationId ?? (Guid)SequentialGuid.NewSequentialGuid(), targetDocumentType);
            }
            catch (ArgumentException ex) when (ex.ParamName == "articleId")
            {
                // Only an ArgumentException naming articleId is read as an unknown source. Any
                // other argument error is relayed as 400 with its message.
                var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"The provided article id '{id}' does not match with any of the existing articles.");
                return NotFound(notFound);
            }
            catch (ArgumentException ex)
            {
                var invalid = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, ex.Message);
                return BadRequest(invalid);
            }

            // The copy is returned like a read document, with links the caller may not read
            // already stripped.
            this.UpdateArticleWithMonitorViewItems(duplicated.ArticleId.Value, duplicated);

            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, duplicated);
            // 201 points at the href of the returned collection.
            return Created(payload.Collection.Href, payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not duplicate the article", ex);

            this._logger.LogError(ex, "Uri: '{Articles_Duplicate_RequestUri}', {Articles_Duplicate_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpDelete("{id:int}")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Articles")]
    public ActionResult<ApiCollection> Delete(int id)
    {
        try
        {
            // Every delete gets its own correlation id; unlike Edit, the caller cannot supply one
            // here.
            var  correlationId = (Guid)SequentialGuid.NewSequentialGuid();
            try
            {
                // Only the id is set on the stub; the manager works from that.
                this._articleManager.Delete(new Article { ArticleId = id }, correlationId);
            }
            catch (ShippedDocumentException ex)
            {
                // A shipped document cannot be deleted, answered as 409 with the manager's
                // message.
                return StatusCode(409, Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(409, ex.Message));
            }
            catch (ArticlePartRowException)
            {
                // A part row is answered with the same 404 body as an unknown id, so parts never
                // appear as separate documents.
                return NotFound(ArticleNotFound(id));
            }
            // The body is just the status name, not the deleted document.
            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());
            return Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, $"Failed to delete Article {id} ", ex);

            this._logger.LogError(ex, "Uri: '{Articles_Delete_RequestUri}', {Articles_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Shared 404 body for the actions that refuse unknown ids and part rows alike.
    /// </summary>
    private static ApiCollection ArticleNotFound(int id) => Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");

    /// <summary>
    /// Permanently deletes an Article whose repository recycle bin retention has expired.
    /// Recycle bin delete remains the normal soft-delete path; this endpoint exists for
    /// explicit Administrator retention cleanup.
    /// </summary>
    [ProducesResponseType(204)]
    [ProducesResponseType(400, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(409, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpDelete("{id:int}/HardDelete")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> HardDelete(int id, Guid? correlationId = null)
    {
        try
        {
            // Checked before the delete so an unknown id or a part row gets 404 instead of a
            // manager error.
            var article = this._articleManager.GetById(id);

            if (article == null || article.ParentId.HasValue)
            {
                return NotFound(ArticleNotFound(id));
            }

            try
            {
                // A caller-supplied correlation id is used when given, otherwise a fresh one.
                this._articleManager.HardDelete(id, correlationId ?? (Guid)SequentialGuid.NewSequentialGuid());
            }
            catch (ShippedDocumentException ex)
            {
                return StatusCode(409, Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(409, ex.Message));
            }
            catch (HardDeleteBlockedException ex)
            {
                // Each blocker becomes one error: Code is its id as text, Title its title, and
                // Message the kind and reason, so a Template 7 titled Layout reads Code 7, Title
                // Layout, Message Template: reason.
                var errors = ex.Blockers.Select(b => new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error
                {
                    Code    = b.ArticleId.ToString(),
                    Title   = b.Title,
                    Message = $"{b.DocumentType}: {b.Reason}",
                }).ToList();

                var blocked = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(409, ex.Message, errors);
                return StatusCode(409, blocked);
            }
            catch (ArgumentException ex)
            {
                var invalid = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, ex.Message);
                return BadRequest(invalid);
            }

            // Success has no body, hence 204 rather than the 200 collection the soft delete
            // returns.
            return NoContent();
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, $"Could not permanently delete Article {id}", ex);

            this._logger.LogError(ex, "Uri: '{Articles_HardDelete_RequestUri}', {Articles_HardDelete_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Takes a document out of the recycle bin, with the same 409 and 404 mapping as Delete.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpPut("{id:int}/Restore")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Articles")]
    public ActionResult<ApiCollection> Restore(int id)
    {
        try
        {
            var correlationId = (Guid)SequentialGuid.NewSequentialGuid();

            try
            {
                this._articleManager.Restore(new Article { ArticleId = id }, correlationId);
            }
            catch (ShippedDocumentException ex)
            {
                return StatusCode(409, Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(409, ex.Message));
            }
            catch (ArticlePartRowException)
            {
                return NotFound(ArticleNotFound(id));
            }

            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Restored.ToString());
            return Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, $"Could not restore Article {id}", ex);

            this._logger.LogError(ex, "Uri: '{Articles_Restore_RequestUri}', {Articles_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    [ProducesResponseType(200, Type = typeof(Article))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(400, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpPut("{id:int}")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Articles")]
    public ActionResult<ApiCollection> Edit(int id, Article data, Guid? correlationId = null)
    {
        try
        {
            // One correlation id covers both the tag creation and the save below.
            var guid = correlationId ?? (Guid)SequentialGuid.NewSequentialGuid();
            // The stored row supplies the document kind, the DocumentProfileId and the baseline
            // for treating an unchanged title or slug as free.
            var existingArticle = this._articleManager.GetById(id);
            if (existingArticle == null || existingArticle.ParentId.HasValue)
            {
                return NotFound(ArticleNotFound(id));
            }
            // The stored form of the slug; it is used both for the availability check and as the
            // value saved.
            var normalizedSlug = ArticleSlugHelper.Normalize(data.Slug);
            bool titleAvailable;
            bool slugAvailable;

            // A case-only change such as Intro to INTRO counts as unchanged and needs no lookup.
            if (String.Compare(existingArticle.Title, data.Title, StringComparison.CurrentCultureIgnoreCase) == 0 )
            {
                titleAvailable = true;
            }
            else
            {
                // Checked within the stored kind; the payload's DocumentType plays no part in this
                // check.
                titleAvailable = this._articleManager.IsTitleAvailable(data.Title, existingArticle.DocumentType);
            }

            // Two null slugs compare as equal, so a document without a slug stays valid when saved
            // again without one.
            if (String.Compare(existingArticle.Slug, normalizedSlug, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                slugAvailable = true;
            }
            else
            {
                // A blank new slug counts as unavailable here, but the error below is added only
                // for a non-blank slug, so clearing a slug passes.
                slugAvailable = !string.IsNullOrWhiteSpace(normalizedSlug) && this._articleManager.IsSlugAvailable(normalizedSlug);
            }

            // Always derive ArticleId from the route value. The server decides which row is being updated;
            // callers cannot weaken validation by submitting a non-representable id or by targeting another id through the payload.
            data.ArticleId = id;
            data.Slug = normalizedSlug;
            // Validation sees the route id and the normalized slug, so an id or slug in the
            // payload is never what gets checked.
            var errors = ValidationHelper.ValidateItem(data);

            // Validate supplied meta data values against CustomMetaData definitions.
            ValidationHelper.ValidateRequiredCustomMetaDatas(this._customMetaDataManager, data, errors);

            // Uniqueness errors join the validation errors, so a client gets every problem in one
            // 400.
            if (titleAvailable == false)
            {
                errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error
                {
                    Title = nameof(data.Title),
                    Message = "Title is already in use."
                });
            }

            if (!string.IsNullOrWhiteSpace(data.Slug) && slugAvailable == false)
            {
                errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error
                {
                    Title = nameof(data.Slug),
                    Message = "Slug is already in use."
                });
            }

            if (errors.Count > 0)
            {
                var invalid = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);
                return BadRequest(invalid);
            }

            // Tags are created on demand while editing: keep one row per name, so the
            // save below carries a concrete known tag instead of discovering a missing name by SQL error.
            this._tagManager.EnsureTagsExist(data.Tags, guid);

            // Tags are created only after validation passed, so a 400 creates none. The profile id
            // comes from the stored row, never the payload, and a caller who sees every link
            // passes no filter; otherwise MayReadEntity goes to Save as the link predicate.
            try
            {
                existingArticle = this._articleManager.Save(data, existingArticle.DocumentProfileId, guid,
                    this._linkAccess.SeesEveryLink
                        ? null : this._linkAccess.MayReadEntity);
            }
            catch (DanglingContentPartsException ex)
            {
                // Report the refusal so the client can relay it before asking again.
                var dangling = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(409, ex.Message);
                return StatusCode(409, dangling);
            }
            catch (ShippedDocumentException ex)
            {
                // Shipped documents are refused with 409, like the other writes.
                return StatusCode(409, Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(409, ex.Message));
            }
            catch (ArticlePartRowException)
            {
                // A part row reaching Save gives the same 404 as a missing document.
                return NotFound(ArticleNotFound(id));
            }

            // Save's result replaces the stored copy, so the response shows what was written, with
            // the caller's unreadable links stripped.
            this.UpdateArticleWithMonitorViewItems(id, existingArticle);

            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, existingArticle);
            return Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not edit Article", ex);

            this._logger.LogError(ex, "Uri: '{Articles_Edit_RequestUri}', {Articles_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Creates a document, optionally marked as a clone of an existing whole document, and answers
    /// 201 with the saved row.
    /// </summary>
    [ProducesResponseType(201, Type = typeof(Article))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(400, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpPost("")]
    [ActionName("Add")]
    [Authorize(Policy = "Administrator | Repository_C:Repository_Articles")]
    public ActionResult<ApiCollection> Add(Article data, Guid? correlationId = null, int? clonedFromArticleId = null)
    {
        try
        {
            // One correlation id covers the tag creation and the save.
            var guid = correlationId ?? (Guid)SequentialGuid.NewSequentialGuid();
            // The slug is stored normalized, and ArticleId is cleared so the caller cannot choose
            // the row.
            data.Slug = ArticleSlugHelper.Normalize(data.Slug);
            data.ArticleId = null;
            // Cleared so it can be set only from the query below, after its source is checked.
            data.ClonedFromArticleId = null;
            // The generation fields are set by the server only, never by the caller.
            data.GenerationSource = null;
            data.GenerationKey = null;
            data.GenerationDefinition = null;
            var errors = ValidationHelper.ValidateItem(data);

            // Clone Article
            if (clonedFromArticleId.HasValue)
            {
                // The clone source must exist, be a whole document and not be in the recycle bin;
                // otherwise the error joins the validation errors.
                var source = this._articleManager.GetById(clonedFromArticleId.Value);
                if (source == null || source.ParentId.HasValue || source.IsDeleted)
                {
                    errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = nameof(data.ClonedFromArticleId), Message = "The Clone Source does not exist or is deleted."});
                }
                else
                {
                    data.ClonedFromArticleId = clonedFromArticleId;
                }
            }

            // Title uniqueness is checked within the payload's own kind.
            if (this._articleManager.IsTitleAvailable(data.Title, data.DocumentType) == false)
            {
                errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = "Error", Message = "Title is already in use" });
            }

            // An empty slug is allowed; only a non-blank one must be free across all kinds.
            if (!string.IsNullOrWhiteSpace(data.Slug) && this._articleManager.IsSlugAvailable(data.Slug) == false)
            {
                errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = nameof(data.Slug), Message = "Slug is already in use." });
            }

            if (errors.Count > 0)
            {
                var invalid = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);
                return BadRequest(invalid);
            }

            // Tags are created on demand while editing, for API callers the same as the UI.
            this._tagManager.EnsureTagsExist(data.Tags, guid);

            // Links to entities the caller may not read are dropped from the payload before the
            // save, so nothing unreadable is attached.
            if (!this._linkAccess.SeesEveryLink)
            {
                Gallerel.Libraries.Core.ArticleLinkLists.KeepReadable(data, this._linkAccess.MayReadEntity);
            }

            var article = this._articleManager.Save(data, guid);
            // A saved row without an id is treated as an error and falls into the 500 path below.
            var articleId = article.ArticleId ?? throw new InvalidOperationException("The saved Article has no ArticleId.");
            this.UpdateArticleWithMonitorViewItems(articleId, article);

            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, article);
            // 201 points at the href of the returned collection.
            return Created(payload.Collection.Href, payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not add Article", ex);

            this._logger.LogError(ex, "Uri: '{Articles_Add_RequestUri}', {Articles_Add_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Get the articles relations, such as links, incoming links, children and versions.
    /// </summary>
    /// <param name="id">Article id.</param>
    /// <param name="resourceId">Resource Id</param>
    /// <param name="monitorViewId">Optional MonitorView Id. Used to secure Business Monitor resources.</param>
    [ProducesResponseType(200, Type = typeof(IEnumerable<ArticleRelation>))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(403, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("{id:int}/Relations")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetRelations(int id, int? resourceId = null, int? monitorViewId = null)
    {
        try
        {
            // NotThroughResource: a Resource never grants this, so only repository readers get the
            // relations.
            var forbidden = ForbidUnlessArticleReader(resourceId, monitorViewId, ArticleReadScope.NotThroughResource, id);
            if (forbidden is not null)
            {
                return forbidden;
            }

            var article = this._articleManager.GetById(id);

            if (article == null || article.ParentId.HasValue)
            {
                var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");
                return NotFound(notFound);
            }

            // Relations are loaded only for a whole document; part rows are refused above.
            var relations = this._articleManager.GetRelations(id);

            // A relation surfaced by an Article's own links is subject to the same authority filter the list counts wear.
            var hidden = this._articleManager.GetHiddenByLinks(relations.Select(r => r.ArticleId), this._linkAccess.Visibility());
            relations.RemoveAll(r => hidden.Contains(r.ArticleId));

            // Counted after removal, so the total never reveals hidden relations.
            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, relations, new Pagination(relations.Count, -1, -1), null);
            return Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not load Article relations", ex);

            this._logger.LogError(ex, "Uri: '{Articles_GetRelations_RequestUri}', {Articles_GetRelations_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Returns a profile-based document's composite, or with preview, a composite built for a
    /// chosen profile.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(DocumentProfileComposite))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(403, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("{id:int}/Composite")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetComposite(int id, bool preview = false, int? documentProfileId = null, int? resourceId = null, int? monitorViewId = null)
    {
        try
        {
            // A preview never goes through a Resource, so only repository readers may preview. A
            // plain compose follows the Document scope, like Get.
            var forbidden = ForbidUnlessArticleReader(resourceId, monitorViewId, preview ? ArticleReadScope.NotThroughResource : ArticleReadScope.Document, id);
            if (forbidden is not null)
            {
                return forbidden;
            }

            // Preview passes the optional documentProfileId through, while Compose uses only the
            // document id; a null result means the document has no composite.
            var composite = preview
                ? this._documentProfileCompositeManager.Preview(id, documentProfileId)
                : this._documentProfileCompositeManager.Compose(id);

            if (composite == null)
            {
                var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"Not Found, The Article id '{id}' is not a profile-based Article.");
                return NotFound(notFound);
            }

            // A composed text a document links must not carry that document's text where the caller is
            // not allowed to see what links to them: not its title and subject alone, its body too.
            this.HideSnippetsHiddenByLinks(composite);

            // The composite is returned only after the snippet hiding above has run, so no hidden
            // snippet text reaches the payload.
            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, composite);
            return Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not load Article composite", ex);

            this._logger.LogError(ex, "Uri: '{Articles_GetComposite_RequestUri}', {Articles_GetComposite_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    // Saves a document's whole source as one unit from the General-tab document drawer.
    [ProducesResponseType(200, Type = typeof(DocumentProfileComposite))]
    [ProducesResponseType(400, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(409, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpPut("{id:int}/Composite")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Articles")]
    public ActionResult<ApiCollection> SaveComposite(int id, DocumentProfileCompositeSaveRequest data, Guid? correlationId = null)
    {
        try
        {
            // One correlation id covers the whole composite save.
            var guid = correlationId ?? (Guid)SequentialGuid.NewSequentialGuid();
            var existing = this._articleManager.GetById(id);
            // Only whole documents are saved this way; part rows give 404.
            if (existing == null || existing.ParentId.HasValue)
            {
                var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");
                return NotFound(notFound);
            }

            DocumentProfileComposite composite;
            try
            {
                // The manager saves the whole source at once; its refusals are mapped below, in
                // this order.
                composite = this._documentProfileCompositeManager.SaveComposite(id, data, guid);
            }
            catch (DanglingContentPartsException ex)
            {
                // Same refusal shape the scalar save reports.
                var dangling = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(409, ex.Message);
                return StatusCode(409, dangling);
            }
            catch (ShippedDocumentException ex)
            {
                return StatusCode(409, Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(409, ex.Message));
            }
            catch (ArgumentException ex)
            {
                // Other argument errors from the manager are relayed as 400 with their message.
                var invalid = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, ex.Message);
                return BadRequest(invalid);
            }

            // Saving a Snippet rewrites its body; a parent that may not open the Snippet must not get its
            // new text back - not its title and subject alone, its body too.
            this.HideSnippetsHiddenByLinks(composite);

            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, composite);
            return Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not save Article content", ex);

            this._logger.LogError(ex, "Uri: '{Articles_SaveComposite_RequestUri}', {Articles_SaveComposite_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    // The most recent generation runs, at most 500.
    [ProducesResponseType(200, Type = typeof(IEnumerable<ArticleGenerationRun>))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("GenerationRuns")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
    public ActionResult<ApiCollection> GetGenerationRuns(int take = 100)
    {
        try
        {
            // take is clamped to 1 through 500: 0 gives 1, 1000 gives 500, and the default is 100.
            var runs       = this._articleManager.GetGenerationRuns(Math.Clamp(take, 1, 500));
            var collection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, runs, new Pagination(runs.Count, -1, -1), null);
            return Ok(collection);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not load the generation runs", ex);

            this._logger.LogError(ex, "Uri: '{Articles_GetGenerationRuns_RequestUri}', {Articles_GetGenerationRuns_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    // The fixed set of in-place regenerable sections, for the authoring view's controls.
    [ProducesResponseType(200, Type = typeof(IEnumerable<GeneratedSectionDefinition>))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("GeneratedSections")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetGeneratedSections()
    {
        try
        {
            // A fixed catalog, the same for every caller, so only the Authenticated policy guards
            // it.
            var sections      = GeneratedSectionCatalog.All;
            var collection    = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, sections.ToList(), new Pagination(sections.Count, -1, -1), null);
            return Ok(collection);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not load the generated sections", ex);

            this._logger.LogError(ex, "Uri: '{Articles_GetGeneratedSections_RequestUri}', {Articles_GetGeneratedSections_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// The Document Profile's contract checklist, read-only, as a list of at most one item.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(GeneratorContractChecklist))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("{id:int}/Contract")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetContract(int id)
    {
        try
        {
            // No Resource is offered here, so only repository readers pass, and link hiding still
            // applies.
            var forbidden = ForbidUnlessArticleReader(null, null, ArticleReadScope.Document, id);
            if (forbidden is not null)
            {
                return forbidden;
            }

            var article = this._articleManager.GetById(id);
            // Unknown ids, part rows and documents that are not Document Profiles all give 404.
            if (article == null || article.ParentId.HasValue || article.DocumentType != ArticleDocumentType.DocumentProfile)
            {
                var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"Not Found, The Article id '{id}' is not a Document Profile.");
                return NotFound(notFound);
            }

            var contract   = this._documentProfilePartManager.GetContract(id);
            // A profile without a contract still answers 200 with an empty list rather than 404.
            var checklists = contract is null ? new List<GeneratorContractChecklist>() : new List<GeneratorContractChecklist> { contract };
            var collection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, checklists, new Pagination(checklists.Count, -1, -1), null);
            return Ok(collection);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not load the Document Profile contract", ex);

            this._logger.LogError(ex, "Uri: '{Articles_GetContract_RequestUri}', {Articles_GetContract_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    [ProducesResponseType(200, Type = typeof(IEnumerable<DocumentProfilePart>))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(403, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("{id:int}/Parts")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetParts(int id, int? resourceId = null, int? monitorViewId = null)
    {
        try
        {
            // Parts are read under the Document scope, so a Resource grants this only for a
            // related Document Profile.
            var forbidden = this.ForbidUnlessArticleReader(resourceId, monitorViewId, ArticleReadScope.Document, id);
            if (forbidden is not null)
            {
                return forbidden;
            }

            var article = this._articleManager.GetById(id);

            if (article == null || article.ParentId.HasValue || article.DocumentType != ArticleDocumentType.DocumentProfile)
            {
                var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"Not Found, The Article id '{id}' is not a Document Profile.");
                return this.NotFound(notFound);
            }

            // The parts of the profile, as the manager stores them.
            var parts = this._documentProfilePartManager.GetByProfileId(id);

            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, parts, new Pagination(parts.Count, -1, -1), null);
            return this.Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not load Document Profile parts", ex);

            this._logger.LogError(ex, "Uri: '{Articles_GetParts_RequestUri}', {Articles_GetParts_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    [ProducesResponseType(200, Type = typeof(IEnumerable<DocumentProfilePart>))]
    [ProducesResponseType(400, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpPut("{id:int}/Parts")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Articles")]
    public ActionResult<ApiCollection> SaveParts(int id, DocumentProfilePartsSaveRequest data, Guid? correlationId = null)
    {
        try
        {
            var guid = correlationId ?? (Guid)SequentialGuid.NewSequentialGuid();
            var article = this._articleManager.GetById(id);

            // Only Document Profiles have parts; any other kind or an unknown id gives 404.
            if (article == null || article.DocumentType != ArticleDocumentType.DocumentProfile)
            {
                var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"Not Found, The Article id '{id}' is not a Document Profile.");
                return this.NotFound(notFound);
            }

            List<DocumentProfilePart> parts;
            try
            {
                // A missing body is passed as null parts, and the manager decides what that means;
                // argument errors come back as 400.
                parts = this._documentProfilePartManager.SaveParts(id, data?.Parts, guid);
            }
            catch (ShippedDocumentException ex)
            {
                return StatusCode(409, Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(409, ex.Message));
            }
            catch (ArgumentException ex)
            {
                var invalid = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, ex.Message);
                return this.BadRequest(invalid);
            }

            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, parts, new Pagination(parts.Count, -1, -1), null);
            return this.Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not save Document Profile parts", ex);

            this._logger.LogError(ex, "Uri: '{Articles_SaveParts_RequestUri}', {Articles_SaveParts_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    #region Dotnet only

    [ProducesResponseType(201, Type = typeof(CustomMetaData))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ActionName("CustomMetaDatas")]
    [Route("CustomMetaDatas")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
    public virtual ActionResult<ApiCollection> CustomMetaDatas()
    {
        try
        {
            // Only the definitions for the Article repository type, the same set Edit checks
            // required values against.
            var customMetaDatas = this._customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.Articles);
            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, customMetaDatas, new Pagination(customMetaDatas.Count, -1, -1), null);

            return this.Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not load Custom Meta Datas", ex);

            this._logger.LogError(ex, "Uri: '{Articles_CustomMetaDatas_RequestUri}', {Articles_CustomMetaDatas_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    #endregion
    
    #region Documentation model

    /// <summary>
    /// Lists the C4 diagrams whose nodes point at this document, keeping only the diagrams the
    /// caller may read.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(IEnumerable<ArticleRelatedC4DiagramModel>))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(403, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("{id:int}/C4Diagrams")]
    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult<ApiCollection>> GetRelatedC4Diagrams(int id, int? resourceId = null, int? monitorViewId = null)
    {
        try
        {
            // NotThroughResource: only repository readers may see which diagrams point at a
            // document.
            var forbidden = ForbidUnlessArticleReader(resourceId, monitorViewId, ArticleReadScope.NotThroughResource, id);
            if (forbidden is not null)
            {
                return forbidden;
            }

            var article = this._articleManager.GetById(id);
            if (article == null)
            {
                var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");
                return NotFound(notFound);
            }

            // All diagrams linked to the document, before any permission filtering.
            var relatedDiagrams = await this._c4NodeArticleLinksRepository.SelectDiagramsByArticleIdAsync(id);

            // Only the diagrams the caller may read are listed.
            var readable = await this._linkAccess.ReadableC4DiagramIdsAsync(relatedDiagrams.Select(item => item.C4DiagramId));

            // Unreadable diagrams are dropped, and the rest are reduced to id and name and sorted
            // by name with the default string comparer.
            var relatedItems = relatedDiagrams
                .Where(item => readable.Contains(item.C4DiagramId))
                .Select(item => new ArticleRelatedC4DiagramModel
                {
                    C4DiagramId = item.C4DiagramId,
                    Name = item.Name
                })
                .OrderBy(item => item.Name)
                .ToList();

            var payload = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, relatedItems, new Pagination(relatedItems.Count, -1, -1));
            return Ok(payload);
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not load related C4 Diagrams", ex);
            this._logger.LogError(ex, "Uri: '{Articles_GetRelatedC4Diagrams_RequestUri}', {Articles_GetRelatedC4Diagrams_ErrorMessage}, ArticleId: '{ArticleId}'", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog(), id);
            return StatusCode(500, apiCollection);
        }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// <c>documentType</c> decides which documents a caller may search for, so an unknown value must not silently mean the
    /// default kind and reveal a list the caller did not ask about. A value that does not bind leaves the parameter null,
    /// so both the bound value and the raw query string are checked.
    /// </summary>   
    private bool IsDocumentTypeQueryInvalid(ArticleDocumentType? documentType)
    {
        // Examples: documentType=2 binds and is defined, so it is valid; documentType=9 binds but
        // is undefined, so it is invalid; documentType=abc binds to null while the raw value
        // exists, so it is invalid; an absent or empty value counts as no filter.
        return documentType.HasValue
            ? !Enum.IsDefined(documentType.Value)
            : !Microsoft.Extensions.Primitives.StringValues.IsNullOrEmpty(this.Request.Query["documentType"]);
    }

    /// <summary>
    /// Returns null when the read may go on, otherwise a 403 result. Examples: with no resourceId,
    /// readers pass on to the link check and others are refused. With resourceId 9 and an
    /// unreadable Resource, it refuses. A non-reader reading document 5 in Document scope passes
    /// only when 5 relates to 9 under their visibility. A null articleId ends in the link check,
    /// which passes.
    /// </summary>
    private ActionResult<ApiCollection> ForbidUnlessArticleReader(int? resourceId, int? monitorViewId, ArticleReadScope scope, int? articleId)
    {
        // Without a Resource, only repository read permission can grant the read.
        if (resourceId == null)
        {
            if (IsRepositoryArticleReader())
            {
                return ForbidIfHiddenByLinks(articleId);
            }

            var unauthorized = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(403, "Forbidden, You are not authorized to view this Article!");
            return StatusCode(403, unauthorized);
        }

        // The caller must be allowed to see the Resource (through the MonitorView, when given)
        // before any Article-derived data is returned.
        if (!this._resourceService.ResourceTestAuthorization(resourceId.Value, monitorViewId, PermissionObjectTypes.ResourceApplicationCategoryMonitorView))
        {
            return ForbiddenForResource();
        }

        // A ResourceList read, or a repository reader, needs nothing more than the Resource access
        // just confirmed.
        if (scope == ArticleReadScope.ResourceList || IsRepositoryArticleReader())
        {
            return ForbidIfHiddenByLinks(articleId);
        }

        // A non-reader is refused for NotThroughResource, when there is no id, or when the
        // document is not related to the Resource under their visibility.
        if (scope == ArticleReadScope.NotThroughResource || !articleId.HasValue || !this._articleManager.IsRelatedToResource(articleId.Value, resourceId.Value, this._linkAccess.Visibility()))
        {
            return ForbiddenForResource();
        }

        // Even a permitted path ends in the link check, so every granted read still honors hiding
        // by links.
        return ForbidIfHiddenByLinks(articleId);
    }

    /// <summary>
    /// Removes the documents whose ids the caller's own authority hides from a change impact. On the
    /// paths of the documents that remain, a hidden document is shown only as <see cref="HiddenDocumentLabel"/>;
    /// the remaining documents keep their distance and their order.
    /// </summary>
    public static List<ArticleImpactEntry> WithoutHiddenDocuments(List<ArticleImpactEntry> entries, ICollection<int> hiddenIds)
    {
        // With nothing hidden, the same list instance is returned without any path rewriting.
        if (entries == null || hiddenIds == null || hiddenIds.Count == 0)
        {
            return entries;
        }

        // Each hidden document is known on paths by its title, else its slug, else its id as text,
        // matched ordinally. With Secret hidden, a path Intro, Secret, Setup becomes Intro, the
        // placeholder label, Setup.
        var hiddenLabels = new HashSet<string>(entries.Where(e => hiddenIds.Contains(e.ArticleId)).Select(e => e.Title ?? e.Slug ?? e.ArticleId.ToString()), StringComparer.Ordinal);

        // Order and distance are kept because entries are only filtered, never re-sorted.
        var visible = entries.Where(e => !hiddenIds.Contains(e.ArticleId)).ToList();
        // Paths are rewritten in place on the kept entries, and a null path becomes an empty list.
        foreach (var entry in visible)
        {
            // A hidden step is named only by the placeholder label.
            entry.Path = entry.Path?.Select(step => hiddenLabels.Contains(step) ? HiddenDocumentLabel : step).ToList() ?? new List<string>();
        }

        return visible;
    }

    /// <summary>
    /// Finds the composite's snippet ids and has the manager hide those whose links the caller may
    /// not see, changing the composite in place.
    /// </summary>
    private void HideSnippetsHiddenByLinks(DocumentProfileComposite composite)
    {
        var snippetIds = DocumentProfileCompositeManager.SnippetIdsOf(composite);
        // No query is made for a composite without snippets.
        if (snippetIds.Count > 0)
        {
            DocumentProfileCompositeManager.HideSnippets(composite, this._articleManager.GetHiddenByLinks(snippetIds, this._linkAccess.Visibility()));
        }
    }

    /// <summary>
    /// Null means no refusal; a missing id always passes, leaving existence checks to the caller.
    /// </summary>
    private ActionResult<ApiCollection> ForbidIfHiddenByLinks(int? articleId)
    {
        if (!articleId.HasValue || !this._articleManager.IsHiddenByLinks(articleId.Value, this._linkAccess.Visibility()))
        {
            return null;
        }

        var hidden = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(403, ArticleHiddenByLinksMessage);
        return StatusCode(403, hidden);
    }

    /// <summary>
    /// Administrators pass outright. Others need an active permission on the Article subsystem,
    /// tested with a null object id.
    /// </summary>
    private bool IsRepositoryArticleReader()
    {
        if (this._userService.CurrentUserIsAdministrator())
        {
            return true;
        }

        var permissions = this._permissionsService.GetCurrentUserActivePermissions(this._userService.GetCurrentUser());
        return Permission.IsPermitted(permissions, PermissionObjectTypes.SubsystemArticle, null);
    }

    /// <summary>
    /// The 403 for a Resource the caller may not use, or for a document that read does not grant.
    /// </summary>
    private ObjectResult ForbiddenForResource()
    {
        var unauthorized = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(403, "Forbidden, You are not authorized to view this Article for the Resource");
        return StatusCode(403, unauthorized);
    }

    /// <summary>
    /// A composed export: UTF-8 bytes, the MIME type with charset, the file name, and the tokens
    /// left unfilled.
    /// </summary>
    private sealed record ExportFile(byte[] Content, string ContentType, string FileName, List<ArticleCompositionIssue> Unresolved);

    /// <summary>
    /// Zips every selected whole document in Composed mode, plus a text report of skipped documents
    /// and unresolved tokens.
    /// </summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(400, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpPost("Bulk/Export")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
    public async Task<ActionResult> BulkExport([FromBody] Gallerel.WebApiCore.ApiControllers.Dtos.IdListRequestDto request)
    {
        // A missing body, missing ids or an empty list is a 400.
        var ids = request?.Ids;
        if (ids is null || ids.Count <= 0)
        {
            return this.BadRequest(Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, "No document ids were given."));
        }

        // Exports every selected document whole, so one the caller may not see taints the archive.
        if (this._articleManager.GetHiddenByLinks(request.Ids, this._linkAccess.Visibility()).Count > 0)
        {
            // A single hidden id refuses the whole request before any archive is built.
            return this.StatusCode(403, Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(403, ArticleHiddenByLinksMessage));
        }

        try
        {
            var report    = new StringBuilder();
            // File names are compared case-insensitively, so Guide.md and guide.md are treated as
            // a clash.
            var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // leaveOpen keeps the memory stream usable after the archive is disposed; the archive
            // must close first so its directory is written before the bytes are read.
            using var zipStream = new MemoryStream();
            using (var zip = new System.IO.Compression.ZipArchive(zipStream, System.IO.Compression.ZipArchiveMode.Create, leaveOpen: true))
            {
                // Duplicate ids are exported once.
                foreach (var id in ids.Distinct())
                {
                    var article = this._articleManager.GetById(id);
                    // Unknown ids and part rows are skipped with a report line rather than failing
                    // the batch.
                    if (article is null || article.ParentId != null)
                    {
                        report.AppendLine($"{id}: skipped, no such document.");
                        continue;
                    }

                    // A Document Profile has no text of its own, so there is nothing file-shaped to export.
                    if (article.DocumentType == ArticleDocumentType.DocumentProfile)
                    {
                        report.AppendLine($"{id} {article.Title}: skipped, a Document Profile has no text of its own.");
                        continue;
                    }

                    // No Resource, node or entity is given, so macros take their values only from
                    // the document itself and its own subject entity link.
                    var export = await this.ComposeExportFileAsync(article, ArticleCompositionMode.Composed, null, null, null, null, null, null, null, null, null, null);

                    // Two documents may share a file name, so later ones get a numbered suffix.
                    var entryName = export.FileName;
                    // The suffix counter restarts at 2 for each file: a second guide.md becomes
                    // guide-2.md and a third guide-3.md.
                    for (var i = 2; !usedNames.Add(entryName); i++)
                    {
                        entryName = $"{Path.GetFileNameWithoutExtension(export.FileName)}-{i}{Path.GetExtension(export.FileName)}";
                    }

                    var entry = zip.CreateEntry(entryName);
                    await using var entryStream = entry.Open();
                    await entryStream.WriteAsync(export.Content);

                    // Each unresolved token gets a report line naming the document, the token
                    // kind, the token and the reason.
                    foreach (var issue in export.Unresolved)
                    {
                        report.AppendLine($"{id} {article.Title}: unresolved {issue.Kind} '{issue.Token}': {issue.Reason}");
                    }
                }

                // The report entry is written only when something was skipped or unresolved.
                if (report.Length > 0)
                {
                    var reportEntry = zip.CreateEntry("export-report.txt");
                    await using var reportStream = reportEntry.Open();
                    await reportStream.WriteAsync(Encoding.UTF8.GetBytes(report.ToString()));
                }
            }

            // The name carries the UTC time to the second, so two exports differ in name.
            return this.File(zipStream.ToArray(), "application/zip", $"articles-export-{DateTime.UtcNow:yyyyMMdd-HHmmss}.zip");
        }
        catch (Exception ex)
        {
            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not export the selected documents", ex);
            this._logger.LogError(ex, "Uri: '{Articles_BulkExport_RequestUri}', {Articles_BulkExport_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return this.StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Builds the file for one document. Raw mode keeps the source as written; Composed mode fills
    /// macros from a context built for this request and makes links absolute when a Web Client
    /// address exists.
    /// </summary>
    private async Task<ExportFile> ComposeExportFileAsync(Article article, ArticleCompositionMode mode, int? resourceId, int? monitorViewId, string nodeName, string nodeType, string nodeTechnology, string nodeComponentType, int? boundEntityType, int? boundEntityId, int? entityType, int? entityId)
    {
        // One source of truth for the single and the bulk export (see ArticleMarkdownComposer).
        var composer = new ArticleMarkdownComposer(new ManagerArticleComposerSource(this._articleManager, this._documentProfileCompositeManager, this._linkAccess.Visibility()));

        // The composer reads through the manager with the caller's visibility, so hidden content
        // is handled the same way in both modes.
        ArticleComposition composition;
        if (mode == ArticleCompositionMode.Raw)
        {
            // The editable source: <snippet:*> references and every macro stay as written.
            composition = await composer.ComposeRawAsync(article);
        }
        else
        {
            // The rendered document. Snippet references follow the snippet's current content, and macros
            // are substituted from the same per-document context the composition route exposes. Tokens
            // the server cannot or may not fill stay literal and so read as unresolved at the client.
            var options = new ArticleCompositionOptions { KeepUnresolvedContextMacros = true };

            // Markdown is portable, so any document linking to this one gets its address written out
            // absolute. Without a Web Client address those links stay root-relative.
            var webClientUri = this.GetWebClientUri();
            // Without a Web Client address, options.UrlBase stays null and the missing address is
            // recorded as the first unresolved issue.
            if (webClientUri is null)
            {
                composition = new ArticleComposition();
                composition.Unresolved.Add(new ArticleCompositionIssue { Kind = ArticleCompositionIssueKind.Link, Token = Gallerel.Libraries.Model.Core.ArtifactTypes.WebClient, Reason = "The ProductArtifactsPath system parameter has no Web Client address; links stay root-relative." });
            }
            else
            {
                // Either branch starts an empty composition whose Unresolved list collects the
                // issues found before composing; only that list is used afterwards.
                composition = new ArticleComposition();
                options.UrlBase = webClientUri;
            }

            // Issues about unreadable entities or Resources are added to the same early list.
            var context = await BuildExportMacroContextAsync(article, options.UrlBase, resourceId, monitorViewId, nodeName, nodeType, nodeTechnology, nodeComponentType, boundEntityType, boundEntityId, entityType, entityId, composition.Unresolved);

            var composed = await composer.ComposeAsync(article, context, options);
            // Early issues are put in front of the composer's own, so the header and the report
            // list the address and permission issues first.
            composed.Unresolved.InsertRange(0, composition.Unresolved);
            composition = composed;
        }

        // The file is named by the slug, else by the id.
        var fileName = string.IsNullOrWhiteSpace(article.Slug) ? article.ArticleId.ToString() : article.Slug;
        // Examples: slug setup-guide with HTML gives setup-guide.html; no slug, id 42, Markdown in
        // Raw mode gives 42.raw.md.
        var extension = composition.ContentType == ArticleContentType.Html ? "html" : "md";
        if (mode == ArticleCompositionMode.Raw)
        {
            fileName += ".raw." + extension;
        }
        else
        {
            fileName += "." + extension;
        }

        // The extension and the MIME type follow the composed content type, with anything other
        // than HTML treated as Markdown.
        var contentType = composition.ContentType == ArticleContentType.Html ? "text/html; charset=utf-8" : "text/markdown; charset=utf-8";
        // Null content becomes an empty file rather than an error.
        return new ExportFile(Encoding.UTF8.GetBytes(composition.Content ?? string.Empty), contentType, fileName, composition.Unresolved);
    }

    /// <summary>
    /// Builds the macro context in a fixed order: the document and system parameters, an explicit
    /// entity, node fields, a bound entity, the document's own subject entity only if no entity was
    /// set, and finally the Resource.
    /// </summary>
    private async Task<DocumentMacroContext> BuildExportMacroContextAsync(Article article, string urlBase, int? resourceId, int? monitorViewId, string nodeName, string nodeType, string nodeTechnology, string nodeComponentType, int? boundEntityType, int? boundEntityId, int? entityType, int? entityId, List<ArticleCompositionIssue> issues)
    {
        // System parameters are read through GetSystemParameterValue, so a failing key leaves its
        // macro unfilled instead of failing the export.
        var context = DocumentMacroRegistry.BuildExportContext(
            article,
            urlBase,
            this.GetSystemParameterValue,
            this._userService.GetCurrentUser()?.Name);

        // The entity an Article describes, named either explicitly by the caller or by the Article's
        // own subject entity link.
        var entity = this.GetReadableEntity(entityType, entityId, "entity", issues);
        // With no Web Client address, urlBase + "/" is just "/" and urlBase stays null, so entity
        // links come out root-relative.
        DocumentEntityMacroContext.Apply(context, entity, urlBase + "/", urlBase);
        context.NodeName = nodeName;
        context.NodeType = nodeType;
        context.NodeTechnology = nodeTechnology;

        // The node an Article describes brings its entity and, when that entity is a Resource, its
        // naming - so a node-attached SNIPPET carries node + entity('name') macros.
        var boundEntity = this.GetReadableBoundEntity(boundEntityType, boundEntityId, issues);
        // A node's entity is applied after the explicit one, through the node context, which also
        // receives the component type.
        NodeEntityMacroContext.Apply(context, boundEntity, nodeComponentType, Gallerel.Libraries.Model.Config.Types.IconSourceType.None, null, urlBase + "/", urlBase);

        // The subject entity link is looked up only when neither input gave an entity context, so
        // explicit input always wins.
        if (!context.HasEntityContext && article.ArticleId.HasValue)
        {
            var links = await this._articleLinkManager.GetByArticleAsync(article.ArticleId.Value);
            var entityLink = DocumentMacroRegistry.ResolveSubjectEntityLink(links);
            if (entityLink != null)
            {
                // The link's entity goes through the same permission check as an explicit one.
                DocumentEntityMacroContext.Apply(context, this.GetReadableEntity((int)entityLink.EntityType, entityLink.EntityId, "entity", issues), urlBase + "/", urlBase);
            }
        }

        // The Resource may be resolved from the document even when none was passed.
        var resolvedResourceId = DocumentMacroRegistry.ResolveExportResourceId(article, resourceId);
        if (resolvedResourceId.HasValue)
        {
            // An explicit resourceId skips the test here, because the single export checked it in
            // ForbidUnlessArticleReader before composing; a Resource resolved from the document is
            // tested now.
            if (resourceId.HasValue || this._resourceService.ResourceTestAuthorization(resolvedResourceId.Value, monitorViewId, PermissionObjectTypes.ResourceApplicationCategoryMonitorView))
            {
                DocumentMacroRegistry.ApplyResource(context, this._resourceManager.GetById(resolvedResourceId.Value));
            }
            else
            {
                // An unauthorized Resource is reported rather than applied, so its macros stay as
                // tokens.
                issues.Add(new ArticleCompositionIssue { Kind = ArticleCompositionIssueKind.Entity, Token = "resource", Reason = $"Not authorized to view Articles for the linked Resource {resolvedResourceId.Value}; its macros stay as tokens." });
            }
        }

        return context;
    }

    /// <summary>
    /// Resolves only a read-permitted entity; an unresolved one just leaves its macros unfilled. A
    /// known-but-unreadable entity is recorded, so the issues response says why a macro stayed a
    /// token instead of presenting a restricted macro as a broken one.
    /// </summary>
    private DocumentEntityInfo GetReadableBoundEntity(int? boundEntityType, int? boundEntityId, List<ArticleCompositionIssue> issues)
    {
        // A type of null or 0 means no bound entity and is not reported; otherwise it goes through
        // the same checks under the node.entity token.
        return boundEntityType is null or 0 ? null : this.GetReadableEntity(boundEntityType, boundEntityId, "node.entity", issues);
    }

    private DocumentEntityInfo GetReadableEntity(int? entityType, int? entityId, string token, List<ArticleCompositionIssue> issues)
    {
        // A missing type, or an id that is missing, zero or negative, is a plain missing input
        // with no issue.
        if (entityType is null || entityId is null or <= 0)
        {
            return null;
        }

        // The type value is narrowed to a byte before being read as a link entity type.
        var type = (ArticleLinkEntityType)(byte)entityType.Value;

        // An entity type no map knows is not readable through this route at all, so it is never
        // reported as unreadable: it stays a plain missing input.
        if (C4NodeEntityPermissions.MapTypeFor(type) == MapType.Unknown)
        {
            return null;
        }

        // Permission is checked per entity type. A refusal is recorded with the token, so the
        // client can tell a restricted macro from a broken one.
        if (!this._linkAccess.MayRead(type))
        {
            issues.Add(new ArticleCompositionIssue { Kind = ArticleCompositionIssueKind.Entity, Token = token, Reason = $"Not authorized to view the {type} {entityId.Value}; its {token} macros are not filled in." });
            return null;
        }

        // Reached only for a known, readable type; the lookup result may itself be null.
        return this._entityLookup.Get(type, entityId);
    }

    /// <summary>
    /// The Web Client address from the ProductArtifactsPath system parameter, unversioned and without a
    /// trailing slash. Null only when the parameter cannot be read or names no Web Client.
    /// </summary>
    private string GetWebClientUri()
    {
        try
        {
            // Both reads are null-tolerant: a missing parameter or no Web Client artifact yields
            // null.
            var json = this._systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath)?.Value;
            var uri  = json?.GetArtifactFromJsonString(Gallerel.Libraries.Model.Core.ArtifactTypes.WebClient)?.Uri;
            // Blank counts as missing, and a trailing slash is trimmed, so x/app/ becomes x/app
            // and later joins add exactly one slash.
            return string.IsNullOrWhiteSpace(uri) ? null : uri.TrimEnd('/');
        }
        catch (Exception ex)
        {
            // A failure is logged as a warning and treated as a missing address, so the export
            // still runs.
            this._logger.LogWarning(ex, "Could not read the Web Client address from the {SystemParameterKey} system parameter", SystemParameterKeys.ProductArtifactsPath);
            return null;
        }
    }

    /// <summary>
    /// Null on every failure, so a macro reading a system parameter resolves to a missing input rather
    /// than an error.
    /// </summary>
    private string GetSystemParameterValue(string key)
    {
        try
        {
            // Passed as a delegate into the macro context; the logged warning keeps the failing
            // key.
            return this._systemParameterManager.GetByKey(key)?.Value;
        }
        catch (Exception ex)
        {
            this._logger.LogWarning(ex, "Could not read the {SystemParameterKey} system parameter", key);
            return null;
        }
    }

    /// <summary>
    /// Runs on every document this controller returns, and must come after the last load or save so
    /// the stripping applies to the final links.
    /// </summary>
    private void UpdateArticleWithMonitorViewItems(int id, Article article)
    {
        article.Resources = this._resourceManager.GetByArticleId(id);
        article.Applications = this._applicationManager.GetAllByArticleId(id);
        article.Categories = this._categoryManager.GetByArticleId(id);
        // Loads the linked repository entities onto the document, which the stripping below then
        // filters.
        this._articleLinkManager.LoadRepositoryEntities(article);

        // A reader of the document is shown only the links they are allowed to see.
        if (!this._linkAccess.SeesEveryLink)
        {
            Gallerel.Libraries.Core.ArticleLinkLists.KeepReadable(article, this._linkAccess.MayReadEntity);
        }
    }

    #endregion
}

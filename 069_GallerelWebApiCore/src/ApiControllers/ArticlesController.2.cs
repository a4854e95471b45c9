using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;
using Gallerel.Libraries.Utils;

using System.ComponentModel.DataAnnotations;
using System.IO.Compression;
using System.Text;

namespace Gallerel.WebApiCore.ApiControllers;

[ApiController]
[Route("api/Articles")]
[Gallerel.WebAPICore.Filters.DisableDefaultModelStateValidation(Order = int.MinValue)]
public class ArticlesController : ControllerBase
{
	private readonly ILogger<ArticlesController> _logger;
	private readonly Gallerel.Libraries.Authorization.Services.UserService _userService;
	private readonly ArticleManager _articleManager;
	private readonly DocumentProfilePartManager _documentProfilePartManager;
	private readonly DocumentProfileCompositeManager _documentProfileCompositeManager;
	private readonly MonitorViewManager _monitorViewManager;
	private readonly ResourceManager _resourceManager;
	private readonly ApplicationManager _applicationManager;
	private readonly CategoryManager _categoryManager;
	private readonly ArticleTagManager _articleTagManager;
	private readonly CustomMetaDataManager _customMetaDataManager;
	private readonly Gallerel.WebAPICore.Services.CustomMetaDataService _customMetaDataService;
	private readonly Gallerel.WebAPICore.Services.MonitorViewService _monitorViewService;
	private readonly Gallerel.WebAPICore.Services.ResourceService _resourceService;
	private readonly Gallerel.Libraries.Authorization.Services.PermissionsService _permissionsService;
	private readonly Gallerel.Libraries.DAL.Config.IC4DiagramNodeArticlesRepository _c4NodeArticleLinksRepository;
	private readonly SystemParameterManager _systemParameterManager;
	private readonly NodeEntityLookup _nodeEntityLookup;
	private readonly DocumentationHealthManager _documentationHealthManager;
	private readonly ArticleImpactManager _articleImpactManager;

	internal static string RoutePrefix = "Articles";

	public ArticlesController(
		ILogger<ArticlesController> logger,
		Gallerel.Libraries.Authorization.Services.UserService userService,
		ArticleManager articleManager,
		DocumentProfilePartManager documentProfilePartManager,
		DocumentProfileCompositeManager documentProfileCompositeManager,
		MonitorViewManager monitorViewManager,
		ResourceManager resourceManager,
		ApplicationManager applicationManager,
		CategoryManager categoryManager,
		ArticleTagManager articleTagManager,
		CustomMetaDataManager customMetaDataManager,
		Gallerel.WebAPICore.Services.CustomMetaDataService customMetaDataService,
		Gallerel.WebAPICore.Services.MonitorViewService monitorViewService,
		Gallerel.WebAPICore.Services.ResourceService resourceService,
		Gallerel.Libraries.Authorization.Services.PermissionsService permissionsService,
		Gallerel.Libraries.DAL.Config.IC4DiagramNodeArticlesRepository c4NodeArticleLinksRepository,
		SystemParameterManager systemParameterManager,
		NodeEntityLookup nodeEntityLookup,
		DocumentationHealthManager documentationHealthManager,
		ArticleImpactManager articleImpactManager)
	{
		this._logger = logger;
		this._userService = userService;
		this._articleManager = articleManager;
		this._documentProfilePartManager = documentProfilePartManager;
		this._documentProfileCompositeManager = documentProfileCompositeManager;
		this._monitorViewManager = monitorViewManager;
		this._resourceManager = resourceManager;
		this._applicationManager = applicationManager;
		this._categoryManager = categoryManager;
		this._articleTagManager = articleTagManager;
		this._customMetaDataManager = customMetaDataManager;
		this._customMetaDataService = customMetaDataService;
		this._monitorViewService = monitorViewService;
		this._resourceService = resourceService;
		this._permissionsService = permissionsService;
		this._c4NodeArticleLinksRepository = c4NodeArticleLinksRepository;
		this._systemParameterManager = systemParameterManager;
		this._nodeEntityLookup = nodeEntityLookup;
		this._documentationHealthManager = documentationHealthManager;
		this._articleImpactManager = articleImpactManager;
	}

	[HttpGet]
	[Route("")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	[ProducesResponseType(typeof(IEnumerable<Article>), 200)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> List(bool includeDeleted = false, int numberOfItems = 25, int page = 1, string filter = "", string articleTags = null, string customMetaDataFiltersJson = null, string orderBy = null, ArticleDocumentType documentType = ArticleDocumentType.Article, bool hideShipped = false, string articleIds = null)
	{
		try
		{
			var articleTagList = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(articleTags);

			var articleIdList = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(articleIds);

			var customMetaDataFilters = this._customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

			var data = new List<Article>();

			var numberOfItemsInDb = this._articleManager.Count(includeDeleted: includeDeleted, filter: filter, articleTagIds: articleTagList, customMetaDataFilters: customMetaDataFilters, documentType: documentType, hideShipped: hideShipped, articleIds: articleIdList);
			var numberOfItemsUnfiltered = numberOfItemsInDb;

			// When the page is out of range, data stays empty but the response still carries the
			// filtered total.
			if (Gallerel.WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(numberOfItemsInDb, numberOfItems, page))
			{
				data = this._articleManager.GetAll(includeDeleted: includeDeleted, numberOfItems: numberOfItems, pageNumber: page, filter: filter, orderBy: orderBy, articleTagIds: articleTagList, customMetaDataFilters: customMetaDataFilters, documentType: documentType, hideShipped: hideShipped, articleIds: articleIdList);

				// When a filter is applied, get total unfiltered count
				if (!string.IsNullOrEmpty(filter) || hideShipped || (articleTagList != null && articleTagList.Count > 0) || (customMetaDataFilters != null && customMetaDataFilters.Count > 0))
				{
					numberOfItemsUnfiltered = this._articleManager.Count(includeDeleted: includeDeleted, filter: string.Empty, articleTagIds: null, customMetaDataFilters: null, documentType: documentType, hideShipped: false, articleIds: articleIdList);
				}
			}

			// Return Http status code and error message, body is of type application/vnd.collection+json
			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, data,
				paging: new Pagination(numberOfItemsInDb, page, numberOfItems),
				items: new Dictionary<string, string>
				{
					{ "X-Unfiltered-Number-Of-Items", numberOfItemsUnfiltered.ToString() }
				});

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not load Articles", e);

			this._logger.LogError(e, $"Uri: '{{Articles_List_RequestUri}}', {{Articles_List_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpGet]
	[Route("ListByResource")]
	[ActionName("ListByResource")]
	// This might be used on a Ticket for information only, so it should not
	// be restricted to the Administrator role, but rather to the Authenticated role,
	// which means that the user is logged in and has the correct permissions for
	// working with Articles.
	[Authorize(Policy = "Authenticated")]
	[ProducesResponseType(typeof(Article), 200)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> ListByResource(int resourceId, int monitorViewId = -1)
	{
		try
		{
			// -1 is the "no MonitorView" value. With a MonitorView, access is decided by that
			// view's match to the Resource and its permission, even for Administrators.
			if (monitorViewId != -1)
			{
				var (statusCode, statusCodeMessage, messageView) = this._monitorViewService.GetMonitorViewIfUserHaveAccessAndMatchesResource(monitorViewId, new Gallerel.Libraries.Model.Config.Resource() { ResourceId = resourceId });

				if (messageView == null)
				{
					return StatusCode(statusCode, statusCodeMessage);
				}

				if (!messageView.IsPermitted(PermissionObjectTypes.ViewMessagesArticleListForResource))
				{
					var httpStatus = ApiCollectionHelper.GetApiCollection(401, "Unauthorized, You are not authorized to view Articles for this Resource");
					return StatusCode(401, httpStatus);
				}

			}
			else if (!this._userService.CurrentUserIsAdministrator())
			{
				var monitorViewsForResource = this._monitorViewManager.GetMonitorViewsByResource(resourceId);

				// The -1 page arguments request every view for the user's roles, so the membership
				// test below sees all of them.
				var userMonitorViews = this._monitorViewManager.GetMonitorViewsLightByRoles(false, this._userService.GetCurrentUser().Roles.ToList(), -1, -1, "").ToList(); // No paging, only one page

				// A non-administrator needs at least one MonitorView that both shows this Resource
				// and is visible to one of the user's roles.
				var userMonitorViewsIsPermitted = monitorViewsForResource
					.Any(mvfr => userMonitorViews.Any(mvfu => mvfr.MonitorViewId == mvfu.MonitorViewId));

				if (!userMonitorViewsIsPermitted)
				{
					var httpStatus = ApiCollectionHelper.GetApiCollection(401, "Unauthorized, You are not authorized to view Articles for this Resource");
					return StatusCode(401, httpStatus);
				}
			}

			var articlesList = this._articleManager.GetAllActiveRelatedByResourceId(resourceId);

			var paging = new Pagination(articlesList.Count, -1, -1);

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, articlesList, paging, null);

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, $"Failed to list Articles, resourceId={resourceId}, monitorViewId={monitorViewId}", e);

			this._logger.LogError(e, $"Uri: '{{Articles_ListByResource_RequestUri}}', {{Articles_ListByResource_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpGet]
	[Route("{id:int}")]
	// This might be used for general information on Ticke fields in monitoring, so it should
	// not be restricted to the Administrator role, but rather to the Authenticated role,
	// which means that the user is logged in and has the correct permissions for
	// working with Articles.
	[Authorize(Policy = "Authenticated")]
	[ProducesResponseType(typeof(Article), 200)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> Get(int id, int? resourceId = null, int? monitorViewId = null)
	{
		try
		{
			// The home page grid runs under the Authenticated policy, so any user could
			// read Articles through it; gate this route explicitly.
			var readDenied = this.ForbidUnlessArticleReader(resourceId, monitorViewId) ?? this.ForbidUnlessRelatedToResource(id, resourceId);
			if (readDenied != null) return readDenied;

			var article = this._articleManager.GetById(id);

			if (article == null)
			{
                var httpStatus = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");
				return NotFound(httpStatus);
            }

			this.UpdateArticleWithMonitorViewItems(id, article);

			// Return Http status code and error message, body is of type application/vnd.collection+json
			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, article);

			return Ok(apiResult);
        }
		catch (Exception e)
        {
            var message = ApiCollectionHelper.GetApiCollection(500, "Could not load Article", e);

            this._logger.LogError(e, $"Uri: '{{Articles_Get_RequestUri}}', {{Articles_Get_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
        }
	}

	[HttpGet]
	[Route("{id:int}/Markdown")]
	// The exported text is what the grid previews render, so anyone who reads
	// the Articles has to be able to fetch it.
	[Authorize(Policy = "Authenticated")]
	[ProducesResponseType(typeof(string), 200)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 403)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public async Task<ActionResult> GetMarkdown(int id, ArticleCompositionMode mode = ArticleCompositionMode.Composed, int? resourceId = null, int? monitorViewId = null, string nodeName = null, string nodeType = null, string nodeTechnology = null, string nodeComponentType = null, int? boundEntityType = null, int? boundEntityId = null)
	{
		try
		{
			var readDenied = this.ForbidUnlessArticleReader(resourceId, monitorViewId) ?? this.ForbidUnlessRelatedToResource(id, resourceId);
			// This action's return type is not ActionResult<ApiCollection>, so the wrapped 403
			// result is unwrapped. If it is somehow null, a bare 403 is returned.
			if (readDenied != null) return readDenied.Result ?? StatusCode(403);

			var article = this._articleManager.GetById(id);

			// A record with a ParentId is treated as nonexistent on this route and returns 404.
			if (article == null || article.ParentId.HasValue)
			{
				var httpStatus = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");
				return NotFound(httpStatus);
			}

			if (article.DocumentType == ArticleDocumentType.DocumentProfile)
			{
				var httpStatus = ApiCollectionHelper.GetApiCollection(400, "A Document Profile has no markdown of its own; read its structure through the Parts route.");
				return BadRequest(httpStatus);
			}

			var export = await this.ComposeExportFileAsync(article, mode, resourceId, monitorViewId, nodeName, nodeType, nodeTechnology, nodeComponentType, boundEntityType, boundEntityId);

			// The front-end's viewer (via axios) only reads the body, so the unresolved
			// list travels in a header.
			this.Response.Headers["Gallerel-Unresolved"] = JsonConvert.SerializeObject(export.Unresolved, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });

			return File(export.Content, export.ContentType, export.FileName);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not export Article", e);

			this._logger.LogError(e, $"Uri: '{{Articles_GetMarkdown_RequestUri}}', {{Articles_GetMarkdown_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpGet]
	[Route("DocumentationHealth")]
	// Lints the whole documentation library, so it is restricted to the same
	// audience that manages Articles.
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	[ProducesResponseType(typeof(IEnumerable<DocumentationHealthFinding>), 200)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> GetDocumentationHealth(DocumentationHealthRule? rule = null, ArticleDocumentType? documentType = null)
	{
		try
		{
			var findings = this._documentationHealthManager.GetFindings(rule, documentType);
			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, findings, paging: new Pagination(findings.Count, -1, -1));
			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not compute Documentation Health", e);
			this._logger.LogError(e, $"Uri: '{{Articles_GetDocumentationHealth_RequestUri}}', {{Articles_GetDocumentationHealth_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());
			return StatusCode(500, message);
		}
	}

	[HttpGet]
	[Route("{id:int}/Impact")]
	// A preview, so anyone who may read the Article may ask what editing it
	// would touch.
	[Authorize(Policy = "Authenticated")]
	[ProducesResponseType(typeof(IEnumerable<ArticleImpactEntry>), 200)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 403)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> GetImpact(int id, int? depth = null, int? resourceId = null, int? monitorViewId = null)
	{
		try
		{
			var readDenied = this.ForbidUnlessArticleReader(resourceId, monitorViewId) ?? this.ForbidUnlessRelatedToResource(id, resourceId);
			if (readDenied != null) return readDenied;

			var article = this._articleManager.GetById(id);

			if (article == null || article.ParentId.HasValue)
			{
				var notFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");
				return NotFound(notFound);
			}

			var impact = this._articleImpactManager.GetImpact(article, depth);

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, impact, paging: new Pagination(impact.Count, -1, -1));
			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not compute the change impact", e);
			this._logger.LogError(e, $"Uri: '{{Articles_GetImpact_RequestUri}}', {{Articles_GetImpact_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());
			return StatusCode(500, message);
		}
	}

	[HttpGet]
	[Route("GetByTitle")]
	[ActionName("GetByTitle")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	[ProducesResponseType(typeof(Article), 200)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> GetByName(string name, ArticleDocumentType? documentType = null)
	{
		if (this.IsDocumentTypeQueryInvalid(documentType))
		{
			var badRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request, documentType is not a document kind (0 Article, 1 Snippet, 2 Template, 3 Document Profile)");
			return BadRequest(badRequest);
		}

		var article = this._articleManager.GetByTitle(name, documentType);

		if (article == null)
		{
			var httpStatus = ApiCollectionHelper.GetApiCollection(404, "Not Found, The provided Article with name '" + name + "' does not match with any of the existing Articles.");

			return NotFound(httpStatus);
		}

		// The cast assumes a record returned by GetByTitle always has an ArticleId.
		this.UpdateArticleWithMonitorViewItems((int)article.ArticleId, article);

		var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, article);

		return Ok(apiResult);
	}

	[HttpGet]
	[Route("GetBySlug")]
	[ActionName("GetBySlug")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	[ProducesResponseType(typeof(Article), 200)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> GetBySlug(string slug)
	{
		try
		{
			// The slug is normalized before the blank check, so input that normalizes to empty is
			// refused with a 400.
			var normalized = ArticleSlugHelper.Normalize(slug);

			if (string.IsNullOrWhiteSpace(normalized))
			{
				var badRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request, slug must be set");
				return BadRequest(badRequest);
			}

			var article = this._articleManager.GetBySlug(normalized);

			if (article == null)
			{
				var httpStatus = ApiCollectionHelper.GetApiCollection(404, "Not Found, The provided Article with slug '" + normalized + "' does not match with any of the existing Articles.");
				return NotFound(httpStatus);
			}

			this.UpdateArticleWithMonitorViewItems((int)article.ArticleId, article);

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, article);

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, $"Could not load Article by slug '{slug}'", e);
			this._logger.LogError(e, $"Uri: '{{Articles_GetBySlug_RequestUri}}', {{Articles_GetBySlug_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());
			return StatusCode(500, message);
		}
	}

	[HttpGet]
	[Route("IsTitleAvailable")]
	[Route("{id:int}/IsTitleAvailable")]
	[ActionName("IsTitleAvailable")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	[ProducesResponseType(typeof(Article), 200)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> IsTitleAvailable(string title, int? id = null, ArticleDocumentType? documentType = null)
	{
		try
		{
			if (string.IsNullOrWhiteSpace(title))
			{
				var badRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request, title must be set");
				return BadRequest(badRequest);
			}

			if (this.IsDocumentTypeQueryInvalid(documentType))
			{
				var badRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request, documentType is not a document kind (0 Article, 1 Snippet, 2 Template, 3 Document Profile)");
				return BadRequest(badRequest);
			}

			var isTitleAvailable = false;

			// A document keeps its kind, so its own title may keep its diligence
			// (a Template "Alpha" next to an Article "Alpha" is no conflict).
			var requiredDocumentType = documentType ?? ArticleDocumentType.Article;

			// Check if title exists and if it belongs to the current Article, if so it is available to use by that Article.
			if (id != null)
			{
				var article = this._articleManager.GetById(id.Value);

				if (article == null)
				{
					var httpStatus = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");

					return NotFound(httpStatus);
				}

				requiredDocumentType = article.DocumentType;

				// Its own current title counts as available, case-insensitively under the current
				// culture, so renaming only the letter case is allowed.
				if (string.Compare(article.Title, title, StringComparison.CurrentCultureIgnoreCase) == 0)
				{
					isTitleAvailable = true;
				}
			}

			if (!isTitleAvailable)
			{
				isTitleAvailable = this._articleManager.IsTitleAvailable(title, requiredDocumentType);
			}

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, isTitleAvailable);

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, $"Failed to verify if title '{title}' exists ", e);

			this._logger.LogError(e, $"Uri: '{{Articles_IsTitleAvailable_RequestUri}}', {{Articles_IsTitleAvailable_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpGet]
	[Route("IsSlugAvailable")]
	[Route("{id:int}/IsSlugAvailable")]
	[ActionName("IsSlugAvailable")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	[ProducesResponseType(typeof(bool), 200)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> IsSlugAvailable(string slug, int? id = null)
	{
		try
		{
			var normalized = ArticleSlugHelper.Normalize(slug);

			if (string.IsNullOrWhiteSpace(normalized))
			{
				var badRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request, slug must be set");
				return BadRequest(badRequest);
			}

			var isSlugAvailable = false;

			// Check if slug exists and if it belongs to the current Article, if so it is available to use by that Article.
			if (id != null)
			{
				var article = this._articleManager.GetById(id.Value);

				if (article == null)
				{
					var httpStatus = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");

					return NotFound(httpStatus);
				}

				// A null slug is shown as the title on the product page. An empty slug therefore may not count as the current Article's own slug.
				if (!string.IsNullOrEmpty(article.Slug) && string.Compare(article.Slug, normalized, StringComparison.CurrentCultureIgnoreCase) == 0)
				{
					isSlugAvailable = true;
				}
			}

			if (!isSlugAvailable)
			{
				isSlugAvailable = this._articleManager.IsSlugAvailable(normalized);
			}

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, isSlugAvailable);

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, $"Failed to verify if slug '{slug}' exists ", e);

			this._logger.LogError(e, $"Uri: '{{Articles_IsSlugAvailable_RequestUri}}', {{Articles_IsSlugAvailable_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpPost]
	[Route("{id:int}/Duplicate")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	[ProducesResponseType(typeof(Article), 201)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> Duplicate(int id, Gallerel.WebAPICore.Models.ItemName data, Guid? correlationId = null, ArticleDocumentType? targetDocumentType = null)
	{
		try
		{
			var validationErrors = Gallerel.WebAPICore.Helpers.ValidationHelper.ValidateItem(data);

			if (validationErrors.Count > 0)
			{
				var badRequest = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, "Input error(s)", validationErrors);
				return BadRequest(badRequest);
			}

			Article article;
			try
			{
				// When no correlation id is supplied, a new sequential one is generated.
				article = this._articleManager.Duplicate(id, data.Name, correlationId ?? SequentialGuid.NewSequentialGuid(), targetDocumentType);
			}
			catch (ArgumentException ex) when (ex.ParamName == "articleId")
			{
				var notFound = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"The provided article id '{id}' does not match with any of the existing articles.");
				return NotFound(notFound);
			}
			catch (ArgumentException ex)
			{
				// Business rule rejections from the manager (e.g. target document kind not allowed).
				var badRequest = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, ex.Message);
				return BadRequest(badRequest);
			}

			this.UpdateArticleWithMonitorViewItems((int)article.ArticleId, article);

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, article);

			return Created(apiResult.Collection.Href, apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not duplicate the article", e);

			this._logger.LogError(e, $"Uri: '{{Articles_Duplicate_RequestUri}}', {{Articles_Duplicate_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpDelete]
	[Route("{id:int}")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	[ProducesResponseType(typeof(bool), 200)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> Delete(int id)
	{
		try
		{
			var correlationId = SequentialGuid.NewSequentialGuid();

			try
			{
				// Only the id is sent for deletion. Nothing is loaded first, so an unknown id is
				// not reported as 404 here.
				this._articleManager.Delete(new Article { ArticleId = id }, correlationId);
			}
			catch (ShippedDocumentException e)
			{
				// The marker was set in the UI since opening the delete dialog; say so
				// instead of masking it as a "Could not delete" 500.
				return StatusCode(409, ApiCollectionHelper.GetApiCollection(409, e.Message));
			}

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, $"Failed to delete Article {id} ", e);

			this._logger.LogError(e, $"Uri: '{{Articles_Delete_RequestUri}}', {{Articles_Delete_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpDelete]
	[Route("{id:int}/HardDelete")]
	[Authorize(Policy = "Administrator")]
	[ProducesResponseType(204)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 409)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> HardDelete(int id, Guid? correlationId = null)
	{
		try
		{
			var article = this._articleManager.GetById(id);

			// The hard delete applies only to top-level records. Child records return 404, as if
			// absent.
			if (article == null || article.ParentId.HasValue)
			{
				var httpStatus = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");
				return NotFound(httpStatus);
			}

			try
			{
				this._articleManager.HardDelete(id, correlationId ?? SequentialGuid.NewSequentialGuid());
			}
			catch (ShippedDocumentException e)
			{
				return StatusCode(409, ApiCollectionHelper.GetApiCollection(409, e.Message));
			}
			catch (HardDeleteBlockedException e)
			{
				// The blockers, for the client to report.
				var blockers = e.Blockers.Select(b => new Error { Code = b.ArticleId.ToString(), Title = b.Title, Message = $"{b.DocumentType}: {b.Reason}" }).ToList();
				var conflictStatus = ApiCollectionHelper.GetApiCollection(409, e.Message, blockers);
				return StatusCode(409, conflictStatus);
			}
			catch (ArgumentException e)
			{
				var badRequest = ApiCollectionHelper.GetApiCollection(400, e.Message);
				return BadRequest(badRequest);
			}

			return NoContent();
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, $"Could not permanently delete Article {id}", e);
			this._logger.LogError(e, $"Uri: '{{Articles_HardDelete_RequestUri}}', {{Articles_HardDelete_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());
			return StatusCode(500, message);
		}
	}

	[HttpPut]
	[Route("{id:int}/Restore")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	[ProducesResponseType(typeof(bool), 200)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> Restore(int id)
	{
		try
		{
			var correlationId = SequentialGuid.NewSequentialGuid();

			this._articleManager.Restore(new Article { ArticleId = id }, correlationId);

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Restored.ToString());

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, $"Could not restore Article {id}", e);

			this._logger.LogError(e, $"Uri: '{{Articles_Restore_RequestUri}}', {{Articles_Restore_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpPut]
	[Route("{id:int}")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	[ProducesResponseType(typeof(Article), 200)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> Edit(int id, Article data, Guid? correlationId = null)
	{
		try
		{
			var localCorrelationId = correlationId ?? SequentialGuid.NewSequentialGuid();

			var article = this._articleManager.GetById(id);

			if (article == null)
			{
				// Only if it does exist in the database, then we can update it.
				{
					var httpStatus = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");

					return NotFound(httpStatus);
				}
			}

			// A null slug is shown as the title on the product page. An empty slug therefore may not be persisted.
			var slugToSave = ArticleSlugHelper.Normalize(data.Slug);

			bool isTitleAvailable;

			// An unchanged title, ignoring case, skips the uniqueness lookup. That lookup would
			// otherwise find this Article itself.
			if (string.Compare(article.Title, data.Title, StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				isTitleAvailable = true;
			}
			else
			{
				// Title diligence is per document kind, just like profile names.
				isTitleAvailable = this._articleManager.IsTitleAvailable(data.Title, article.DocumentType);
			}

			bool isSlugAvailable;

			// This comparison runs on the normalized slug, so a slug that normalizes to the stored
			// value counts as unchanged.
			if (string.Compare(article.Slug, slugToSave, StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				isSlugAvailable = true;
			}
			else
			{
				// A blank slug is reported as not available here. The slug error below is raised
				// only for a non-blank slug, so clearing a slug is still accepted.
				isSlugAvailable = !string.IsNullOrWhiteSpace(slugToSave) && this._articleManager.IsSlugAvailable(slugToSave);
			}

			// The route id always wins over any id in the body, so the body cannot redirect the
			// update to another Article.
			data.ArticleId = id;
			data.Slug = slugToSave;

			var validationErrors = Gallerel.WebAPICore.Helpers.ValidationHelper.ValidateItem(data);

			if (!isTitleAvailable)
			{
				validationErrors.Add(new Error { Title = "Title", Message = "Title is already in use." });
			}

			if (!string.IsNullOrWhiteSpace(data.Slug) && !isSlugAvailable)
			{
				validationErrors.Add(new Error { Title = "Slug", Message = "Slug is already in use." });
			}

			if (validationErrors.Count > 0)
			{
				var httpStatus = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", validationErrors);

				return BadRequest(httpStatus);
			}

			// Save Tags if exists in database and update with id if the tag is missing an id.
			this.SaveAndUpdateTags(data.ArticleTags, localCorrelationId);

			try
			{
				// The profile id comes from the stored record, not from the request body.
				article = this._articleManager.Save(data, article.DocumentProfileId, localCorrelationId);
			}
			catch (DanglingContentPartsException e)
			{
				// A profile would be left referencing parts that the request just deleted.
				var conflict = ApiCollectionHelper.GetApiCollection(409, e.Message);
				return StatusCode(409, conflict);
			}
			catch (ShippedDocumentException e)
			{
				// Guards the direct API caller; the UI warns before. The edit never
				// reached the database, so the shipped text stays untouched.
				return StatusCode(409, ApiCollectionHelper.GetApiCollection(409, e.Message));
			}

			this.UpdateArticleWithMonitorViewItems(id, article);

            // Return Http status code and error message, body is of type application/vnd.collection+json
            var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, article);
			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not edit Article", e);

			this._logger.LogError(e, $"Uri: '{{Articles_Edit_RequestUri}}', {{Articles_Edit_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpPost]
	[Route("")]
	[ActionName("Add")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	[ProducesResponseType(typeof(Article), 201)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> Add(Article data, Guid? correlationId = null, int? clonedFromArticleId = null)
	{
		try
		{
			var localCorrelationId = correlationId ?? SequentialGuid.NewSequentialGuid();

			// A null slug is shown as the title on the product page. An empty slug therefore may not be persisted.
			data.Slug = ArticleSlugHelper.Normalize(data.Slug);

			// Client cannot set 'ArticleId' himself.
			data.ArticleId = null;

			// Client cannot set the provenance himself; that is a property of how an
			// Article is created, not something an author gets to declare.
			data.ClonedFromArticleId = null;
			data.GenerationSource = null;
			data.GenerationKey = null;
			data.GenerationDefinition = null;

			var validationErrors = Gallerel.WebAPICore.Helpers.ValidationHelper.ValidateItem(data);

			if (clonedFromArticleId.HasValue)
			{
				// A missing source is a business rule, not a database failure; report it
				// here instead of letting the foreign key surface it as a 500.
				var source = this._articleManager.GetById(clonedFromArticleId.Value);
				// A deleted source, a child record, or a missing source is rejected. Only a live
				// top-level document can be recorded as the clone source.
				if (source == null || source.ParentId.HasValue || source.IsDeleted)
				{
					validationErrors.Add(new Error { Title = "ClonedFromArticleId", Message = "The Clone Source does not exist or is deleted." });
				}
				else
				{
					data.ClonedFromArticleId = clonedFromArticleId;
				}
			}

			// Title diligence is per document kind, so "A" and "B" may exist as both
			// an Article and a Snippet.
			var documentType = data.DocumentType;

			// Title and slug checks run after earlier validation, so every input error is returned
			// together in a single 400.
			if (!this._articleManager.IsTitleAvailable(data.Title, documentType))
			{
				validationErrors.Add(new Error { Title = "Error", Message = "Title is already in use" });
			}

			// Same rule for the Slug. An empty Slug is valid, because the slug is optional.
			if (!string.IsNullOrWhiteSpace(data.Slug) && !this._articleManager.IsSlugAvailable(data.Slug))
			{
				validationErrors.Add(new Error { Title = "Slug", Message = "Slug is already in use." });
			}

			if (validationErrors.Count > 0)
			{
				var badRequest = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", validationErrors);

				return BadRequest(badRequest);
			}

			// Save Tags if exists in database and update with id if the tag is missing an id.
			this.SaveAndUpdateTags(data.ArticleTags, localCorrelationId);

			var article = this._articleManager.Save(data, localCorrelationId);

			// The insert must produce an id. The Created location and the relation lookups below
			// depend on it.
			if (article.ArticleId == null)
			{
				throw new InvalidOperationException("The saved Article has no ArticleId.");
			}

			var articleId = (int)article.ArticleId;

			this.UpdateArticleWithMonitorViewItems(articleId, article);

			// Return Http status code and error message, body is of type application/vnd.collection+json
			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, article);

			return Created(apiResult.Collection.Href, apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not add Article", e);

			this._logger.LogError(e, $"Uri: '{{Articles_Add_RequestUri}}', {{Articles_Add_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpGet]
	[Route("{id:int}/Relations")]
	// Like the Article body, the document records behind a parent profile's links
	// are readable to everyone who works with Articles.
	[Authorize(Policy = "Authenticated")]
	[ProducesResponseType(typeof(IEnumerable<ArticleRelation>), 200)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 403)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> GetRelations(int id, int? resourceId = null, int? monitorViewId = null)
	{
		try
		{
			var readDenied = this.ForbidUnlessArticleReader(resourceId, monitorViewId) ?? this.ForbidUnlessRelatedToResource(id, resourceId);
			if (readDenied != null) return readDenied;

			var article = this._articleManager.GetById(id);

			if (article == null || article.ParentId.HasValue)
			{
				var httpStatus = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");

				return NotFound(httpStatus);
			}

			var relations = this._articleManager.GetRelations(id);

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, relations, paging: new Pagination(relations.Count, -1, -1));

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not load Article relations", e);

			this._logger.LogError(e, $"Uri: '{{Articles_GetRelations_RequestUri}}', {{Articles_GetRelations_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpGet]
	[Route("{id:int}/Composite")]
	[Authorize(Policy = "Authenticated")]
	[ProducesResponseType(typeof(DocumentProfileComposite), 200)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 403)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> GetComposite(int id, bool preview = false, int? documentProfileId = null, int? resourceId = null, int? monitorViewId = null)
	{
		try
		{
			var readDenied = this.ForbidUnlessArticleReader(resourceId, monitorViewId) ?? this.ForbidUnlessRelatedToResource(id, resourceId);
			if (readDenied != null) return readDenied;

			// Preview composes the content against the given profile version. Compose uses the
			// Article's current one. A null result from either means the Article is not
			// profile-based.
			var composite = preview
				// What-if mode: compose the content of a specific profile version.
				? this._documentProfileCompositeManager.Preview(id, documentProfileId)
				: this._documentProfileCompositeManager.Compose(id);

			if (composite == null)
			{
				var httpStatus = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The Article id '{id}' is not a profile-based Article.");

				return NotFound(httpStatus);
			}

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, composite);

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not load Article composite", e);

			this._logger.LogError(e, $"Uri: '{{Articles_GetComposite_RequestUri}}', {{Articles_GetComposite_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpPut]
	[Route("{id:int}/Composite")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	[ProducesResponseType(typeof(DocumentProfileComposite), 200)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 409)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> SaveComposite(int id, DocumentProfileCompositeSaveRequest data, Guid? correlationId = null)
	{
		try
		{
			var localCorrelationId = correlationId ?? SequentialGuid.NewSequentialGuid();

			var article = this._articleManager.GetById(id);

			if (article == null || article.ParentId.HasValue)
			{
				var httpStatus = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");

				return NotFound(httpStatus);
			}

			DocumentProfileComposite composite;
			try
			{
				composite = this._documentProfileCompositeManager.SaveComposite(id, data, localCorrelationId);
			}
			catch (DanglingContentPartsException e)
			{
				var conflict = ApiCollectionHelper.GetApiCollection(409, e.Message);
				return StatusCode(409, conflict);
			}
			catch (ShippedDocumentException e)
			{
				// A document must not be assigned to a profile, so the profile would
				// otherwise reference text that shipping forbids changing.
				return StatusCode(409, ApiCollectionHelper.GetApiCollection(409, e.Message));
			}
			catch (ArgumentException e)
			{
				var badRequest = ApiCollectionHelper.GetApiCollection(400, e.Message);
				return BadRequest(badRequest);
			}

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, composite);

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not save Article content", e);

			this._logger.LogError(e, $"Uri: '{{Articles_SaveComposite_RequestUri}}', {{Articles_SaveComposite_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpGet]
	[Route("{id:int}/Contract")]
	// The contract is what a document generator checks its section names against.
	[Authorize(Policy = "Authenticated")]
	[ProducesResponseType(typeof(GeneratorContractChecklist), 200)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> GetContract(int id)
	{
		try
		{
			var readDenied = this.ForbidUnlessArticleReader(null, null);
			if (readDenied != null) return readDenied;

			var article = this._articleManager.GetById(id);

			if (article == null || article.ParentId.HasValue || article.DocumentType != ArticleDocumentType.DocumentProfile)
			{
				var httpStatus = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The Article id '{id}' is not a Document Profile.");
				return NotFound(httpStatus);
			}

			var contract = this._documentProfilePartManager.GetContract(id);

			// One object, wrapped as a one-element collection so every client handles
			// it like the other list endpoints (the same pattern as the composite).
			var items = contract != null ? new List<GeneratorContractChecklist> { contract } : new List<GeneratorContractChecklist>();

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, items, paging: new Pagination(items.Count, -1, -1));

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not load the Document Profile contract", e);

			this._logger.LogError(e, $"Uri: '{{Articles_GetContract_RequestUri}}', {{Articles_GetContract_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpGet]
	[Route("GeneratedSections")]
	[Authorize(Policy = "Authenticated")]
	[ProducesResponseType(typeof(IEnumerable<GeneratedSectionDefinition>), 200)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> GetGeneratedSections()
	{
		try
		{
			// The authoritative list lives in the Libraries, so every consumer reads
			// the same truth instead of mirroring it.
			var definitions = GeneratedSectionCatalog.All;

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, definitions.ToList(), paging: new Pagination(definitions.Count, -1, -1));

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not load the generated sections", e);

			this._logger.LogError(e, $"Uri: '{{Articles_GetGeneratedSections_RequestUri}}', {{Articles_GetGeneratedSections_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpGet]
	[Route("{id:int}/Parts")]
	// The operator view lists a profile's parts, which needs the record to be read.
	[Authorize(Policy = "Authenticated")]
	[ProducesResponseType(typeof(IEnumerable<DocumentProfilePart>), 200)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 403)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> GetParts(int id, int? resourceId = null, int? monitorViewId = null)
	{
		try
		{
			var readDenied = this.ForbidUnlessArticleReader(resourceId, monitorViewId) ?? this.ForbidUnlessRelatedToResource(id, resourceId);
			if (readDenied != null) return readDenied;

			var article = this._articleManager.GetById(id);

			if (article == null || article.ParentId.HasValue || article.DocumentType != ArticleDocumentType.DocumentProfile)
			{
				var httpStatus = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The Article id '{id}' is not a Document Profile.");

				return NotFound(httpStatus);
			}

			var parts = this._documentProfilePartManager.GetByProfileId(id);

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, parts, paging: new Pagination(parts.Count, -1, -1));

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not load Document Profile parts", e);

			this._logger.LogError(e, $"Uri: '{{Articles_GetParts_RequestUri}}', {{Articles_GetParts_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpPut]
	[Route("{id:int}/Parts")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	[ProducesResponseType(typeof(IEnumerable<DocumentProfilePart>), 200)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public ActionResult<ApiCollection> SaveParts(int id, DocumentProfilePartsSaveRequest data, Guid? correlationId = null)
	{
		try
		{
			var localCorrelationId = correlationId ?? SequentialGuid.NewSequentialGuid();

			var article = this._articleManager.GetById(id);

			// Unlike the other profile routes, this one does not exclude records that have a
			// ParentId.
			if (article == null || article.DocumentType != ArticleDocumentType.DocumentProfile)
			{
				var httpStatus = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The Article id '{id}' is not a Document Profile.");

				return NotFound(httpStatus);
			}

			List<DocumentProfilePart> parts;
			try
			{
				// A null request body passes null parts to the manager, which decides how to treat
				// it.
				parts = this._documentProfilePartManager.SaveParts(id, data?.Parts, localCorrelationId);
			}
			catch (ShippedDocumentException e)
			{
				// Set or removing a part makes content edits of the document that can no
				// longer ship, so the whole save is refused; nothing was changed.
				return StatusCode(409, ApiCollectionHelper.GetApiCollection(409, e.Message));
			}
			catch (ArgumentException e)
			{
				var badRequest = ApiCollectionHelper.GetApiCollection(400, e.Message);
				return BadRequest(badRequest);
			}

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, parts, paging: new Pagination(parts.Count, -1, -1));

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not save Document Profile parts", e);

			this._logger.LogError(e, $"Uri: '{{Articles_SaveParts_RequestUri}}', {{Articles_SaveParts_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpGet]
	[Route("CustomMetaDatas")]
	[ActionName("CustomMetaDatas")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	[ProducesResponseType(typeof(CustomMetaData), 201)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 500)]
	public virtual ActionResult<ApiCollection> CustomMetaDatas()
	{
		try
		{
			var list = this._customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.ConfigurationArticle);

			var pagination = new Pagination(list.Count, -1, -1);

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, list, paging: pagination);

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not load Custom Meta Datas", e);

			this._logger.LogError(e, $"Uri: '{{Articles_CustomMetaDatas_RequestUri}}', {{Articles_CustomMetaDatas_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	[HttpGet]
	[Route("{id:int}/C4Diagrams")]
	// This is used on several pages where an Article can be viewed, every user reading an Article should know
	// about the C4 Diagrams that are linked to a specific node, so it should not
	// be restricted to the Administrator role, but rather to the Authenticated role,
	// which means that the user is logged in and has the correct permissions for
	// working with Articles.
	[Authorize(Policy = "Authenticated")]
	[ProducesResponseType(typeof(IEnumerable<ArticleRelatedC4DiagramModel>), 200)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 403)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public async Task<ActionResult<ApiCollection>> GetRelatedC4Diagrams(int id, int? resourceId = null, int? monitorViewId = null)
	{
		try
		{
			// Read gate: Administrators and users permitted to view Articles pass.
			// Resource-flagged callers may view Articles related to their own Resource.
			var readDenied = this.ForbidUnlessArticleReader(resourceId, monitorViewId) ?? this.ForbidUnlessRelatedToResource(id, resourceId);
			if (readDenied != null) return readDenied;

			var article = this._articleManager.GetById(id);

			if (article == null)
			{
				var httpStatus = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Articles id '{id}' does not match with any of the existing Articles.");

				return NotFound(httpStatus);
			}

			var c4DiagramList = await this._c4NodeArticleLinksRepository.SelectDiagramsByArticleIdAsync(articleId: id);

			// Diagrams are sorted by name so the list order is the same on every request.
			var list = c4DiagramList
				.Select(item => new ArticleRelatedC4DiagramModel { C4DiagramId = item.ConfigurationC4DiagramId, Name = item.Name })
				.OrderBy(item => item.Name)
				.ToList();

			var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, list, paging: new Pagination(list.Count, -1, -1));

			return Ok(apiResult);
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not load related C4 Diagrams", e);

			this._logger.LogError(e, $"Uri: '{{Articles_GetRelatedC4Diagrams_RequestUri}}', {{Articles_GetRelatedC4Diagrams_ErrorMessage}}, ArticleId: '{{ArticleId}}'", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog(), id);

			return StatusCode(500, message);
		}
	}

	// A documentType that is not a defined ArticleDocumentType selects nothing,
	// which used to come back as a successful empty result. Genuine document
	// kinds (0, 1, 2, 3) and an unset parameter stay valid.
	private bool IsDocumentTypeQueryInvalid(ArticleDocumentType? documentType)
	{
		// Enum.IsDefined rejects numeric values with no named member. For example, documentType=7
		// binds successfully but is reported as invalid.
		if (documentType.HasValue) return !Enum.IsDefined(documentType.Value);
		// A documentType that binds to null but is present in the query was given and could not be
		// parsed, for example "documentType=abc". It must be rejected and not read as "no filter".
		return !Microsoft.Extensions.Primitives.StringValues.IsNullOrEmpty(Request.Query["documentType"]);
	}

	// Article reads are for Administrators and users permitted to view Articles, and the
	// one resource-flagged caller (Ticket monitoring) may read just the Articles related
	// to its own Resource. Returns a 403 to stop the request, or null when the caller may read.
	private ActionResult<ApiCollection> ForbidUnlessArticleReader(int? resourceId, int? monitorViewId)
	{
		// A resourceId switches entirely to the resource-scoped check. Administrators and holders
		// of the Articles permission then go through that check too.
		if (resourceId.HasValue)
		{
			// Articles shown on a ticket's details belong to that ticket's Resource; authorize the
			// caller for that Resource through the given MonitorView.
			if (this._resourceService.ResourceTestAuthorization(resourceId.Value, monitorViewId, PermissionObjectTypes.ViewMessagesArticleListForResource))
				return null;

			var forbidden = ApiCollectionHelper.GetApiCollection(403, "Forbidden, You are not authorized to view this Article for the Resource");
			return StatusCode(403, forbidden);
		}

		if (this._userService.CurrentUserIsAdministrator() || Permission.IsPermitted(this._permissionsService.GetCurrentUserActivePermissions(this._userService.GetCurrentUser()), PermissionObjectTypes.ViewKnowledgeBaseArticles))
			return null;

		var httpStatus = ApiCollectionHelper.GetApiCollection(403, "Forbidden, You are not authorized to view this Article!");
		return StatusCode(403, httpStatus);
	}

	// A resource-flagged read covers the Articles related to that Resource and the
	// Document Profiles they are built on. Returns a 403 to stop the request, or null.
	private ActionResult<ApiCollection> ForbidUnlessRelatedToResource(int articleId, int? resourceId)
	{
		if (!resourceId.HasValue)
			return null;

		var related = this._articleManager.GetAllActiveRelatedByResourceId(resourceId.Value);

		// An Article passes when it is related to the Resource itself, or when it is the Document
		// Profile of a related Article.
		if (related != null && related.Any(a => a.ArticleId == articleId || a.DocumentProfileId == articleId))
			return null;

		var forbidden = ApiCollectionHelper.GetApiCollection(403, "Forbidden, You are not authorized to view this Article for the Resource");
		return StatusCode(403, forbidden);
	}

	// Bulk export streams a ZIP directly off the API (the files leave memory,
	// not browser storage), so it intentionally bypasses the JSON ApiResponse
	// wrapper: compose each document with the same pipeline single export uses,
	// collect every series of possible issues from all documents, and ship the
	// whole series with the archive.
	[HttpPost]
	[Route("Bulk/Export")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	[ProducesResponseType(200)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 500)]
	public async Task<ActionResult> BulkExport([FromBody] WebApiCore.ApiControllers.Dtos.IdListRequestDto request)
	{
		var ids = request?.Ids;

		// An empty or missing id list is refused before any ZIP is built. Otherwise the response
		// would be an empty archive.
		if (ids == null || ids.Count == 0)
		{
			return this.BadRequest(ApiCollectionHelper.GetApiCollection(400, "No document ids were given."));
		}

		try
		{
			var report = new System.Text.StringBuilder();
			var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

			using var zipStream = new MemoryStream();
			// leaveOpen keeps zipStream usable after the archive is disposed. Disposing the
			// archive writes the ZIP central directory, so ToArray must come after this block.
			using (var zip = new ZipArchive(zipStream, ZipArchiveMode.Create, leaveOpen: true))
			{
				// Distinct means an id listed twice is exported only once.
				foreach (var articleId in ids.Distinct())
				{
					var article = this._articleManager.GetById(articleId);

					// Child records, those with a ParentId, are not standalone documents and are
					// skipped like missing ids.
					if (article == null || article.ParentId != null)
					{
						report.AppendLine($"{articleId}: skipped, no such document.");
						continue;
					}

					if (article.DocumentType == ArticleDocumentType.DocumentProfile)
					{
						report.AppendLine($"{articleId} {article.Title}: skipped, a Document Profile has no text of its own.");
						continue;
					}

					var export = await this.ComposeExportFileAsync(article, ArticleCompositionMode.Composed);

					// Same slug presentation as single export, but a duplicated
					// name must not overwrite the earlier file in the archive.
					var fileName = export.FileName;
					var suffix = 2;
					// HashSet.Add returns false when the name is already taken, ignoring case. The
					// loop then tries "name-2.md", "name-3.md" and so on until one is free.
					while (!usedNames.Add(fileName))
					{
						fileName = $"{Path.GetFileNameWithoutExtension(export.FileName)}-{suffix}{Path.GetExtension(export.FileName)}";
						suffix++;
					}

					var entry = zip.CreateEntry(fileName);

					await using (var entryStream = entry.Open())
					{
						await entryStream.WriteAsync(export.Content);
					}

					foreach (var issue in export.Unresolved)
					{
						report.AppendLine($"{articleId} {article.Title}: unresolved {issue.Kind} '{issue.Token}': {issue.Reason}");
					}
				}

				// The report entry is written only when something was skipped or left unresolved,
				// so a clean export holds only documents.
				if (report.Length > 0)
				{
					var entry = zip.CreateEntry("export-report.txt");

					await using (var entryStream = entry.Open())
					{
						await entryStream.WriteAsync(Encoding.UTF8.GetBytes(report.ToString()));
					}
				}
			}

			// The timestamp is in UTC, so the file name does not depend on the server's time zone.
			return this.File(zipStream.ToArray(), "application/zip", $"articles-export-{DateTime.UtcNow:yyyyMMdd-HHmmss}.zip");
		}
		catch (Exception e)
		{
			var message = ApiCollectionHelper.GetApiCollection(500, "Could not export the selected documents", e);

			this._logger.LogError(e, $"Uri: '{{Articles_BulkExport_RequestUri}}', {{Articles_BulkExport_ErrorMessage}}", HttpContext.GetRequestUriString(), message.GetErrorMessageForLog());

			return StatusCode(500, message);
		}
	}

	/// <summary>
	/// Private result of ComposeExportFileAsync: the encoded bytes, the HTTP content type, the file
	/// name built from the slug, and the composition issues that the callers report.
	/// </summary>
	private sealed record ExportFile(byte[] Content, string ContentType, string FileName, List<ArticleCompositionIssue> Unresolved);

	// Composes the exportable text of one document: the single export's markdown
	// route and the bulk export share it, so both produce byte-identical files.
	private async Task<ExportFile> ComposeExportFileAsync(Article article, ArticleCompositionMode mode, int? resourceId = null, int? monitorViewId = null, string nodeName = null, string nodeType = null, string nodeTechnology = null, string nodeComponentType = null, int? boundEntityType = null, int? boundEntityId = null)
	{
		// A new composer is built per call. Both export paths therefore read through the same
		// managers and produce the same output for the same document.
		var composer = new ArticleMarkdownComposer(new ManagerArticleComposerSource(this._articleManager, this._documentProfileCompositeManager));

		ArticleComposition composition;

		if (mode == ArticleCompositionMode.Raw)
		{
			// The raw stored text, exactly as the editors see it.
			composition = await composer.ComposeRawAsync(article);
		}
		else
		{
			var options = new ArticleCompositionOptions
			{
				// Export must never silently invent a hostname; a missing base surfaces as an Issue.
				KeepUnresolvedContextMacros = true
			};

			// A null Web Client address leaves options.UrlBase unset. The issue recorded below
			// explains the root-relative links in the output.
			var webClientUri = this.GetWebClientUri();

			if (webClientUri == null)
			{
				composition = new ArticleComposition();

				composition.Unresolved.Add(new ArticleCompositionIssue
				{
					Kind = ArticleCompositionIssueKind.MissingParameter,
					Token = ArtifactTypes.WebClient,
					Reason = "The ProductArtifactsPath system parameter has no Web Client address; links stay root-relative."
				});
			}
			else
			{
				// An empty composition still gives BuildExportMacroContext an issue list to add to
				// before the real composition exists.
				composition = new ArticleComposition();
				options.UrlBase = webClientUri;
			}

			var macroContext = this.BuildExportMacroContext(article, options.UrlBase, resourceId, monitorViewId, nodeName, nodeType, nodeTechnology, nodeComponentType, boundEntityType, boundEntityId, composition.Unresolved);

			var fromMacros = await composer.ComposeAsync(article, macroContext, options);

			// The Web Client address went unanswered: keep the root-relative fallback
			// in the text, and report why it is that way up front.
			fromMacros.Unresolved.InsertRange(0, composition.Unresolved);
			composition = fromMacros;
		}

		// A blank slug falls back to the numeric id, so Article 42 with no slug exports as
		// "42.md", or "42.raw.md" in Raw mode.
		var slug = string.IsNullOrWhiteSpace(article.Slug) ? article.ArticleId.ToString() : article.Slug;
		var extension = composition.ContentType == ArticleContentType.Html ? "html" : "md";
		// Raw exports carry ".raw." before the extension, so a raw file and a composed file of the
		// same document never share a name.
		var fileName = mode == ArticleCompositionMode.Raw ? slug + ".raw." + extension : slug + "." + extension;
		var contentType = composition.ContentType == ArticleContentType.Html ? "text/html; charset=utf-8" : "text/markdown; charset=utf-8";

		// A null Content becomes an empty file instead of failing on encoding.
		return new ExportFile(Encoding.UTF8.GetBytes(composition.Content ?? string.Empty), contentType, fileName, composition.Unresolved);
	}

	// The export context: runtime values are the whole point of an export, and
	// the caller decides which of them are the ones of this reading.
	private Gallerel.Libraries.Core.DocumentMacroContext BuildExportMacroContext(Article article, string urlBase, int? resourceId, int? monitorViewId, string nodeName, string nodeType, string nodeTechnology, string nodeComponentType, int? boundEntityType, int? boundEntityId, List<Gallerel.Libraries.Core.ArticleCompositionIssue> issues)
	{
		// The current user's name is passed as null when there is no current user.
		var context = DocumentMacroRegistry.BuildExportContext(
			article,
			urlBase,
			this.GetSystemParameterValue,
			this._userService.GetCurrentUser()?.Name);

		context.NodeName = nodeName;
		context.NodeType = nodeType;
		context.NodeTechnology = nodeTechnology;

		var entity = this.GetReadableBoundEntity(boundEntityType, boundEntityId, issues);
		// When urlBase is null, the interpolation and the concatenation yield "/" and "" and do
		// not throw.
		NodeEntityMacroContext.Apply(context, entity, nodeComponentType, Gallerel.Libraries.Model.Config.Types.IconSourceType.SystemParameters, null, urlBase + "/", urlBase);

		// ResolveExportResourceId decides which Resource applies, either the one requested or one
		// derived from the Article. Null means no resource macros apply.
		var resolvedResourceId = DocumentMacroRegistry.ResolveExportResourceId(article, resourceId);

		if (resolvedResourceId != null)
		{
			// The Article must already speak to this Resource; a request for the macros
			// cannot invent a relation. A caller without a permitted ResourceId simply
			// gets no resource values.
			if (resourceId.HasValue || this._resourceService.ResourceTestAuthorization(resolvedResourceId.Value, monitorViewId, PermissionObjectTypes.ViewMessagesArticleListForResource))
			{
				DocumentMacroRegistry.ApplyResource(context, this._resourceManager.GetById(resolvedResourceId.Value));
			}
			else
			{
				issues.Add(new ArticleCompositionIssue
				{
					Kind = ArticleCompositionIssueKind.UnresolvedMacro,
					Token = "resource",
					Reason = $"Not authorized to view Articles for the linked Resource {resolvedResourceId.Value}; its macros stay as tokens."
				});
			}
		}

		return context;
	}

	// The export endpoints' policies say nothing about C4 permissions; the entity's
	// own read right is checked here, and a denial lands in the report instead of
	// silently filling in values.
	private NodeEntityInfo GetReadableBoundEntity(
		int? entityType, int? entityId, List<Gallerel.Libraries.Core.ArticleCompositionIssue> issues)
	{
		// A missing type or id, or an id of zero or below, means no bound entity. That is not an
		// error, so no issue is recorded.
		if (entityType == null || entityId == null || entityId.Value <= 0)
		{
			return null;
		}

		// The cast does not check the number. An undefined value then goes to MapTypeFor as it
		// stands.
		var type = (Gallerel.Libraries.Model.Config.Types.C4NodeEntityType)entityType.Value;

		// Outside the C4 Diagram family there is nothing to fill and nothing to check.
		if (Gallerel.Libraries.Model.Config.Permissions.C4NodeEntityPermissions.MapTypeFor(type) == Gallerel.Libraries.Model.Config.Types.MapType.None)
		{
			return null;
		}

		if (!this.CurrentUserMayRead(type))
		{
			issues.Add(new Gallerel.Libraries.Core.ArticleCompositionIssue
			{
				Kind = Gallerel.Libraries.Core.ArticleCompositionIssueKind.UnresolvedMacro,
				Token = "node.entity",
				Reason = $"Not authorized to view the bound {type} {entityId.Value}; its node.entity macros are not filled in."
			});

			return null;
		}

		return this._nodeEntityLookup.Get(type, entityId);
	}

	private bool CurrentUserMayRead(Gallerel.Libraries.Model.Config.Types.C4NodeEntityType entityType)
	{
		var user = this._userService.GetCurrentUser();
		// A request with no current user can never read a bound entity, so its node.entity macros
		// stay unfilled and an issue is reported.
		if (user == null) return false;

		var permissions = this._permissionsService.GetCurrentUserActivePermissions(user);

		return Gallerel.Libraries.Model.Config.Permissions.C4NodeEntityPermissions.CanRead(
			entityType, permissions, this._userService.CurrentUserIsAdministrator());
	}

	// The {webClient.uri} address: ProductArtifactsPath holds every artifact as
	// a JSON array, and the Web Client entry is where the grid and the diagrams
	// of it get served. Anything missing or unreadable means the base is not
	// known and the composer is left to its own fallback.
	private string GetWebClientUri()
	{
		try
		{
			var value = this._systemParameterManager.GetByKey(Gallerel.Libraries.Core.SystemParameterKeys.ProductArtifactsPath)?.Value;
			var uri = value?.GetArtifactFromJsonString(ArtifactTypes.WebClient)?.Uri;

			return string.IsNullOrWhiteSpace(uri) ? null : uri.TrimEnd('/');
		}
		catch (Exception e)
		{
			this._logger.LogWarning(e, "Could not read the Web Client address from the ProductArtifactsPath system parameter");
			return null;
		}
	}

	private string GetSystemParameterValue(string key)
	{
		try
		{
			return this._systemParameterManager.GetByKey(key)?.Value;
		}
		catch (Exception e)
		{
			this._logger.LogWarning(e, "Could not read the {SystemParameterKey} system parameter", key);
			return null;
		}
	}

	private void UpdateArticleWithMonitorViewItems(int id, Article article)
	{
		// Update Resource, Application and Category connections
		article.Resources = this._resourceManager.GetByArticleId(id);
		article.Applications = this._applicationManager.GetAllByArticleId(id);
		article.Categories = this._categoryManager.GetByArticleId(id);
	}

	private void SaveAndUpdateTags(List<ArticleTag> tags, Guid correlationId)
	{
		// Null and empty tag lists are both a no-op.
		if (tags == null || tags.Count == 0)
		{
			return;
		}

		foreach (var tag in tags)
		{
			// Ids arrive null from the client for new tags.
			if (tag.ArticleTagId == null)
			{
				// A tag without an id is matched by name first, so a reused name links to the
				// existing tag instead of creating a duplicate.
				var existingTag = this._articleTagManager.GetByName(tag.Name);

				// Tag name does not exist, need to save and get id
				if (existingTag == null)
				{
					// Save to a database and then update ArticleTagId on this TagName using the correlationId to track.
					tag.ArticleTagId = this._articleTagManager.Save(tag, correlationId).ArticleTagId;
					continue;
				}

				// Tag name exists, update id and save
				tag.ArticleTagId = existingTag.ArticleTagId;
			}
		}
	}
}

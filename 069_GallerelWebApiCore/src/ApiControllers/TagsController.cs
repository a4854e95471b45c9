/*
 * Serves the Tag endpoints over HTTP. Every action hands storage work to the injected TagManager
 * and wraps its answer, success or failure, in a Collection+JSON ApiCollection built by
 * ApiCollectionHelper. Search holds most of the logic: it counts matches, checks the requested
 * page and fetches one page of Tags. When uses are asked for, it trims each Tag's use list in
 * three passes (readable item kinds, readable C4 Diagram sets, Articles not hidden by links) and
 * then wraps each Tag in TagWithUsage. The write actions accept an optional correlation id and
 * generate a sequential one when none is sent. Every action except Get and GetByName turns an
 * exception into a logged 500 response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using static Gallerel.Libraries.DAL.Config.Tags;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Controller: Handlers Swagger/OpenAPI documentation for:
///			- Get Tag
///			- Get Tags
///			- Create (POST) Tag
///			- Update (PUT/PATCH) Tag
///			- Delete (DELETE) Tag
/// </summary>
[ApiController]
[DisableDefaultModelStateValidation(Order = int.MinValue)]
[Route("api/Tags")]
public class TagsController : ControllerBase
{
	/// <summary>
	/// The prefix used to register routes
	/// </summary>
	internal static string RoutePrefix = "Tags";
	/// <summary>
	/// Used only in the catch blocks, each with its own structured property names, so failures from
	/// different actions can be told apart in the log.
	/// </summary>
	private readonly ILogger<TagsController> _logger;
	/// <summary>
	/// All reads and writes of Tags and their uses go through this manager; the controller holds no
	/// Tag state of its own.
	/// </summary>
	private readonly TagManager _tagManager;
	/// <summary>
	/// Upper bound on the number of diagram ids passed to one GetC4DiagramSetIdsAsync call; 4500
	/// distinct diagram ids become three calls of 2000, 2000 and 500 ids.
	/// </summary>
	private const int C4DiagramLookupChunkSize = 2000;

	/// <summary>
	/// Tag together with the places where it is used.
	/// </summary>
	private class TagWithUsage : Tag
	{
		/// <summary>
		/// Stays null for a Tag with no entry in the usage dictionary; a Tag whose entry existed
		/// but had every use filtered out keeps an empty list instead.
		/// </summary>
		public List<TagUsage> Usage { get; set; }

		/// <summary>
		/// Copies the listed Tag properties one by one so the response serializes them next to
		/// Usage; any Tag property not assigned here stays at its default in the response.
		/// </summary>
		public TagWithUsage(Tag tag, Dictionary<int, List<TagUsage>> tagUsage)
		{
			TagId = tag.TagId;
			Name = tag.Name;
			IsActive = tag.IsActive;
			IsDeleted = tag.IsDeleted;
			CreatedBy = tag.CreatedBy;
			Created = tag.Created;
			ChangedBy = tag.ChangedBy;
			Changed = tag.Changed;

			// Reads TagId.Value for the lookup, so every Tag passed in must carry an id; the
			// dictionary's list is shared rather than copied, so it is the same list the filtering
			// passes already trimmed.
			if (tagUsage.ContainsKey(TagId.Value))
			{
				Usage = tagUsage[TagId.Value];
			}
		}
	}

	/// <summary>
	/// Initializes a new instance of <see cref="TagsController"/>.
	/// </summary>
	public TagsController(ILogger<TagsController> logger,
		TagManager tagManager)
	{
		_logger = logger;
		_tagManager = tagManager;
	}

	/// <summary>
	/// 
	/// Retrieve all existing Tags for the Repository. 
	/// 
	///				/api/Tags?numberOfItems=25&amp;page=1&amp;filter=
	/// 
	/// Parameters:
	///    
	///    - **numberOfItems**: Total number of items in a pagination-based query 
	///    - **page**: Current page in a pagination-based query
	///    - **filter**: Optional filter (search pattern) on Tag 'Name', starts with '...', ends with '...', or '*...*' for search any pattern. 
	/// </summary>
	/// <returns>API wrapper with resources including Tag objects and pagination information</returns>
	/// <response code="200">Success</response>
	/// <response code="400">Bad Request</response>
	/// <response code="404">Not Found</response>
	/// <response code="405">Http Method Not Allowed</response>
	/// <response code="406">Requested content media is not supported</response>
	/// <response code="413">Payload too large</response>
	/// <response code="415">Unsupported media type</response>
	/// <response code="429">Too many requests</response>
	/// <response code="500">Internal Server Error</response>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(IEnumerable<Tag>))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[HttpGet]
	[Route("Search")]
	[ActionName("Search")]
	[Authorize(Policy = "Administrator | Repository | LogViews | MonitorViews")]
	public async Task<ActionResult<ApiCollection>> Search(
		int numberOfItems = 25,
		int page = 1,
		string filter = "",
		string orderBy = null,
		bool includeDeleted = false,
		bool includeUses = false,
		[FromServices] ArticleManager articleManager = null,
		[FromServices] IArticleLinkReadAccess linkAccess = null,
		[FromServices] ReadableConfigItemTypesService readableTypes = null,
		[FromServices] IC4DiagramSetSecurityService c4DiagramSets = null,
		[FromServices] ArticleLinkManager articleLinkManager = null)
	{
		// These defaults let a page outside the result range still produce a normal 200 with an
		// empty item list, the full count and pagination data.
		var searchResult = new List<Tag>();
		var itemsTotal = 0;
		Dictionary<int, List<TagUsage>> tagUsage = null;

		try
		{
			// Config Item kinds the user may read; null means no restriction.
			var readableKinds = includeUses
				? readableTypes?.TagUseKindsForCurrentUser()
				: null;
			// Example: includeUses true and a null kind list (no restriction, or the service was
			// not injected) gives true, so the Search overload that returns uses in the same call
			// is used; a non-null kind list gives false, so uses are fetched afterwards for the
			// page and then filtered.
			var computeUsage = MatchesUsageNames(includeUses, readableKinds);

			// Get total number of items (Count)
			itemsTotal = _tagManager.CountSearch(filter, includeDeleted, computeUsage);

			// When the page cannot be served for this total, searchResult stays empty and tagUsage
			// stays null; the includeUses branch below then projects no Tags, so TagWithUsage
			// never receives the null dictionary.
			if (!ValidationHelper.ValidPaginationGetAll(itemsTotal, numberOfItems, page))
			{
				// We return the requested page but with empty "items" lists
				// https://docs.microsoft.com/en-us/aspnet/web-api/overview/advanced/wcf-and-web-api-integration/paging-and-querying-with-web-apis
			}
			else
			{
				// Only reachable with includeUses true and no kind restriction, so the uses
				// returned here are later filtered by C4 Diagram set and Article visibility but
				// never by kind.
				if (computeUsage)
				{
					// One round trip returns the Tags together with their uses.
					searchResult = _tagManager.Search(out tagUsage, numberOfItems, page, filter, orderBy, includeDeleted);
				}
				else
				{
					// Plain page query; when uses are wanted they are fetched next, only for the
					// ids on this page.
					searchResult = _tagManager.Search(numberOfItems, page, filter, orderBy, includeDeleted);

					if (includeUses)
					{
						// Restricted callers get uses fetched separately so the kind filter below
						// can remove what they may not read.
						tagUsage = UsesOf(searchResult);
					}
				}

				// The passes run in this order on purpose: kind filtering goes first, so when the
				// caller cannot read the C4 kinds no C4 use survives and the C4 pass returns
				// before any set or diagram lookup. Every pass edits the lists inside tagUsage in
				// place, so later passes only see what earlier ones kept.
				if (includeUses)
				{
					// Only report uses of Config Item kinds the user can read.
					KeepUsesOfReadableKinds(tagUsage, readableKinds);

					// A C4 Diagram set the user cannot see must not be revealed through this listing.
					await RemoveUsesOutsideReadableC4DiagramSetsAsync(tagUsage, c4DiagramSets, articleLinkManager);

					// Remove uses by Articles hidden from the caller.
					RemoveHiddenArticleUses(tagUsage, articleManager, linkAccess);
				}
			}

			// Build the response in all it's forms
			// About Collection+JSON Error format: http://amundsen.com/media-types/collection/examples/#example-8
			if (includeUses)
			{
				// Each Tag on the page becomes a TagWithUsage holding its filtered use list, or
				// null when it has no entry.
				var details = searchResult.Select(tag => new TagWithUsage(tag, tagUsage)).ToList();

				// Uses the same Pagination as the plain response, built from the full count and
				// the requested page and size, not from the number of Tags returned.
				var tagsDetails = ApiCollectionHelper.GetOkApiCollection(HttpContext, details, new Pagination(itemsTotal, page, numberOfItems));

				return Ok(tagsDetails);
			}

			// Without includeUses the page is returned as plain Tags, with no Usage property at
			// all.
			var tags = ApiCollectionHelper.GetOkApiCollection(HttpContext, searchResult, new Pagination(itemsTotal, page, numberOfItems));

			return Ok(tags);
		}
		catch (Exception ex)
		{
			// Any failure in counting, searching or filtering ends here; the client receives a
			// generic message while the exception itself goes only to the log with the request
			// URI.
			var errorApiCollection = ApiCollectionHelper.GetApiCollection(
				(int)HttpStatusCode.InternalServerError,
				"Failed to search for Tags with specified query parameters");

			_logger.LogError(ex, "Uri: '{Tags_Search_RequestUri}', {Tags_Search_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

			return StatusCode((int)HttpStatusCode.InternalServerError, errorApiCollection);
		}
	}

	/// <summary>
	/// Whether the uses of each Tag are fetched in the same query as the Tags: only when uses are
	/// requested and the Config Item kinds the caller may read are not restricted (null).
	/// </summary>
	public static bool MatchesUsageNames(bool includeUses, IReadOnlyCollection<ConfigItemTypes> readableKinds)
	{
		// Example: (true, null) gives true; (true, [kinds]) gives false; (false, anything) gives
		// false. A restricted caller therefore never gets the single-query path, whose uses would
		// otherwise need kind filtering as well.
		return includeUses && readableKinds == null;
	}

	/// <summary>Where each Tag is used. Only called when uses are requested.</summary>
	private Dictionary<int, List<TagUsage>> UsesOf(List<Tag> tags)
	{
		// Tags without an id are skipped. If none has one, for example on an empty page, an empty
		// dictionary is returned without calling GetUsage.
		var tagIds = tags.Where(tag => tag.TagId.HasValue).Select(tag => tag.TagId.Value).ToList();

		return tagIds.Count == 0
			? new Dictionary<int, List<TagUsage>>()
			: _tagManager.GetUsage(tagIds);
	}

	/// <summary>Drops uses of Config Item kinds the caller cannot read. A <c>null</c> set keeps every use.</summary>
	public static void KeepUsesOfReadableKinds(
		Dictionary<int, List<TagUsage>> tagUsage,
		IReadOnlyCollection<ConfigItemTypes> readableKinds)
	{
		// A null dictionary (page not served) or a null kind list (no restriction) leaves every
		// use in place.
		if (tagUsage == null || readableKinds == null)
		{
			return;
		}

		// Copied into a HashSet so each membership test inside RemoveAll is a hash lookup instead
		// of a scan of the kind list.
		var readable = new HashSet<ConfigItemTypes>(readableKinds);

		foreach (var uses in tagUsage.Values)
		{
			// Filters in place. Example: readable kinds {Article} and uses [Article 4, C4 Set 9]
			// leave [Article 4]; a Tag whose every use is removed keeps an empty list, not null.
			uses.RemoveAll(use => !readable.Contains(use.ItemType));
		}
	}

	/// <summary>
	/// Removes uses in C4 Diagram sets, and in C4 Diagrams of such sets, that the current user
	/// cannot read. An administrator keeps every use.
	/// </summary>
	public static async Task RemoveUsesOutsideReadableC4DiagramSetsAsync(
		Dictionary<int, List<TagUsage>> tagUsage,
		IC4DiagramSetSecurityService c4DiagramSets,
		ArticleLinkManager articleLinkManager)
	{
		// Nothing is removed when there is no usage, when either service is missing, or when the
		// current user is an administrator; in each case the listing shows every C4 use.
		if (tagUsage == null || c4DiagramSets == null || articleLinkManager == null || c4DiagramSets.CurrentUserIsAdministrator())
		{
			return;
		}

		// Collected once across all Tags so the lookups below are batched for the whole page, not
		// made per Tag.
		var c4Uses = tagUsage.Values
			.SelectMany(uses => uses)
			.Where(IsC4Use)
			.ToList();

		// Without any C4 use, neither the readable sets nor the diagram-to-set map are fetched.
		if (c4Uses.Count == 0)
		{
			return;
		}

		// Ids of the C4 Diagram sets the current user may read, loaded into a HashSet for
		// constant-time checks in the removal loop.
		var readableSets = new HashSet<int>(await c4DiagramSets.GetAccessibleC4DiagramSetIdsAsync());

		// Look up the set of each C4 Diagram in chunks.
		var setOfDiagram = new Dictionary<int, int>();

		// Only diagram uses need a lookup, because a set use already carries its set id; Distinct
		// makes a diagram used by several Tags count once toward the chunk size.
		foreach (var chunk in c4Uses
			.Where(use => use.ItemType == ConfigItemTypes.ConfigItemC4DiagramType)
			.Select(use => use.Id)
			.Distinct()
			.Chunk(C4DiagramLookupChunkSize))
		{
			foreach (var link in await articleLinkManager.GetC4DiagramSetIdsAsync(chunk))
			{
				// Indexer assignment rather than Add, so a diagram id returned by more than one
				// chunk overwrites its entry instead of throwing.
				setOfDiagram[link.Key] = link.Value;
			}
		}

		foreach (var uses in tagUsage.Values)
		{
			// A set use is checked by its own Id; a diagram use is checked by the set found for
			// it. A diagram with no entry in the map resolves to -1, so it is kept only if -1 is
			// among the readable set ids. Example: readable sets {3}, diagram 40 in set 5, so the
			// use of diagram 40 is removed.
			uses.RemoveAll(use => IsC4Use(use) &&
				!readableSets.Contains(use.ItemType == ConfigItemTypes.ConfigItemC4SetType
					? use.Id
					: setOfDiagram.GetValueOrDefault(use.Id, -1)));
		}
	}

	/// <summary>Uses located inside the C4 data.</summary>
	private static bool IsC4Use(TagUsage use)
	{
		// Matches exactly the two C4 kinds; the removal loop above leaves every other kind
		// untouched.
		return use.ItemType == ConfigItemTypes.ConfigItemC4SetType ||
			   use.ItemType == ConfigItemTypes.ConfigItemC4DiagramType;
	}

	/// <summary>
	/// Removes uses by Articles that are hidden from the caller by links.
	/// </summary>
	private static void RemoveHiddenArticleUses(
		Dictionary<int, List<TagUsage>> tagUsage,
		ArticleManager articleManager,
		IArticleLinkReadAccess linkAccess)
	{
		// Skips filtering when there is no usage or either service was not injected, so Article
		// uses then stay as they are.
		if (tagUsage == null || articleManager == null || linkAccess == null)
		{
			return;
		}

		// Resolved once for all uses.
		var linkVisibility = linkAccess.Visibility();

		// Ids of every Article use across all Tags, duplicates included, so GetHiddenByLinks is
		// called once for the whole page.
		var articleIds = tagUsage.Values.SelectMany(uses => uses)
			.Where(use => use.ItemType == ConfigItemTypes.ConfigItemLogicalArticleType)
			.Select(use => use.Id)
			.ToList();

		// Result must support Contains; only Article uses whose id it contains are removed below.
		var hidden = articleManager.GetHiddenByLinks(articleIds, linkVisibility);

		foreach (var uses in tagUsage.Values)
		{
			// Only Article-kind uses are checked. A use of another kind with the same numeric id
			// is kept, because ids are compared only within the Article kind.
			uses.RemoveAll(use => use.ItemType == ConfigItemTypes.ConfigItemLogicalArticleType && hidden.Contains(use.Id));
		}
	}

	/// <summary>
	/// 
	/// Get:
	///     Tag resource, specified by it's unique identity.
	///     
	/// 	/api/Tags/{id}
	/// 
	/// Parameters:
	///    
	///    - **id**: Integer Identity for existing Tag
	/// 
	///     
	/// </summary>
	/// <returns>API wrapper including the Tag resource</returns>
	/// <response code="200">Success</response>
	/// <response code="304">Failed validation</response>
	/// <response code="401">Unauthorized</response>
	/// <response code="404">Not found</response>
	/// <response code="405">Http Method Not Allowed</response>
	/// <response code="406">Requested content media is not supported</response>
	/// <response code="413">Payload too large</response>
	/// <response code="415">Unsupported media type</response>
	/// <response code="429">Too many requests</response>
	/// <response code="500">Internal Server Error</response>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Tag))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[HttpGet]
	[Route("{id:int}")]
	[Authorize(Policy = "Repository_A:Repository_Articles")]
	public ActionResult<ApiCollection> Get(int id)
	{
		// No try block here, so a manager failure is left to the pipeline rather than turned into
		// the ApiCollection 500 response the other actions build.
		var result = _tagManager.GetById(id);

		if (result == null)
		{
			var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(
				(int)HttpStatusCode.NotFound,
				$"Not Found. The provided Tag id '{id}' does not match with any of the existing Tags");

			return NotFound(notFoundApiCollection);
		}

		// A single Tag is reported as one item on page 1 of size 1.
		var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result, new Pagination(1, 1, 1));

		return Ok(apiCollection);
	}

	/// <summary>
	/// 
	/// Get:
	///     Tag resource, specified by it's unique name.
	///     
	/// 	/api/Tags/{name}
	/// 
	/// Parameters:
	///    
	///    - **name**: The name of the Tag
	/// 
	///     
	/// </summary>
	/// <returns>API wrapper including the Tag resource</returns>
	/// <response code="200">Success</response>
	/// <response code="304">Failed validation</response>
	/// <response code="401">Unauthorized</response>
	/// <response code="404">Not found</response>
	/// <response code="405">Http Method Not Allowed</response>
	/// <response code="406">Requested content media is not supported</response>
	/// <response code="413">Payload too large</response>
	/// <response code="415">Unsupported media type</response>
	/// <response code="429">Too many requests</response>
	/// <response code="500">Internal Server Error</response>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Tag))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[HttpGet]
	[Route("GetByName")]
	[ActionName("GetByName")]
	[Authorize(Policy = "Repository_A:Repository_Articles")]
	public ActionResult<ApiCollection> GetByName(string name)
	{
		// Looked up by exact name as the manager defines it; a null or empty name is passed
		// straight through without a 400 check.
		var result = _tagManager.GetByName(name);

		if (result == null)
		{
			var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(
				(int)HttpStatusCode.NotFound,
				$"Not Found. The provided Tag name '{name}' does not match with any of the existing Tags");

			return NotFound(notFoundApiCollection);
		}

		// Unlike Get, no Pagination is passed for the single result.
		var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);

		return Ok(apiCollection);
	}



	/// <summary>
	/// 
	/// Check if Tag Name is available.
	/// Use optional id parameter to check if Name would still be valid for the selected Tag.
	/// 
	/// 	/api/Tags/IsNameAvailable?name=ThisTagName&amp;id=2
	/// 		or
	/// 	/api/Tags/2/IsNameAvailable?name=ThisTagName
	///		
	/// 		
	///	<param name="name">Name of new Tag</param>
	///	<param name="id">Id of existing Tag (optional parameter)</param>
	///
	/// Response:
	/// true - Name is available
	/// false - Name is not available
	///     
	/// </summary> 
	/// <response code="200">Success</response>
	/// <response code="304">Failed validation</response>
	/// <response code="400">Bad Request</response>
	/// <response code="401">Unauthorized</response>
	/// <response code="405">Http Method Not Allowed</response>
	/// <response code="406">Requested content media is not supported</response>
	/// <response code="413">Payload too large</response>
	/// <response code="415">Unsupported media type</response>
	/// <response code="429">Too many requests</response>
	/// <response code="500">Internal Server Error</response>
	[HttpGet]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("IsNameAvailable")] // api/Tags/IsNameAvailable?name=ThisTagName&id=2
	[Route("{id:int}/IsNameAvailable")] //  api/Tags/2/IsNameAvailable?name=ThisTagName
	[ActionName("IsNameAvailable")]  // Name of method used by Swagger.UI
	[Authorize(Policy = "Repository_A:Repository_Articles")]
	public ActionResult<ApiCollection> IsNameAvailable(
		string name,
		int? id = null)
	{
		try
		{
			// Null, empty and whitespace-only names are rejected before any lookup.
			if (string.IsNullOrWhiteSpace(name))
			{
				var badRequestApiCollection = ApiCollectionHelper.GetApiCollection(
					(int)HttpStatusCode.BadRequest,
					"Bad Request. A value for parameter: 'name' must be specified");

				return BadRequest(badRequestApiCollection);
			}

			// Parameter Id assigned?
			var nameIsAvailable = false;

			// With an id, renaming a Tag to its current name must not count as a clash with
			// itself.
			if (id.HasValue)
			{
				var tagInDatabase = _tagManager.GetById(id.Value);

				// An unknown id gives 404, even though the caller only asked about a name.
				if (tagInDatabase == null)
				{
					var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(
						(int)HttpStatusCode.NotFound,
						$"Not Found. The provided Tag id '{id}' does not match with any of the existing Tags");

					return NotFound(notFoundApiCollection);
				}

				// Ok, exit..
				if (string.Compare(tagInDatabase.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
				{
					// Example: Tag 2 is named "Prod" and the request is name=prod&id=2; the names
					// match case-insensitively under the current culture, so the answer is true
					// without asking the manager.
					nameIsAvailable = true;
				}
			}

			// In every other case, including no id or an id whose Tag has a different name, the
			// manager's availability check decides.
			if (!nameIsAvailable)
			{
				nameIsAvailable = _tagManager.IsNameAvailable(name);
			}

			var api = ApiCollectionHelper.GetOkApiCollection(HttpContext, nameIsAvailable);

			return Ok(api);
		}
		catch (Exception ex)
		{
			var errorApiCollection = ApiCollectionHelper.GetApiCollection(
				(int)HttpStatusCode.InternalServerError,
				"Failed to check if name is available for Tag");

			_logger.LogError(ex, "Uri: '{Tags_IsNameAvailable_RequestUri}', {Tags_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

			return StatusCode((int)HttpStatusCode.InternalServerError, errorApiCollection);
		}
	}

	/// <summary>
	/// 
	/// Soft Delete:
	///     Delete Tag resource, specified by it's unique identity.
	///     
	/// 	/api/Tags/{id}
	///     
	///	<param name="id">Id of existing Tag</param>
	///
	/// Response:
	/// OK - Tag deleted
	/// BadRequest - Something wrong in input, including invalid Id
	/// InternalServerError - An error occurred
	///     
	/// </summary> 
	/// <response code="200">Success</response>
	/// <response code="304">Failed validation</response>
	/// <response code="401">Unauthorized</response>
	/// <response code="405">Http Method Not Allowed</response>
	/// <response code="406">Requested content media is not supported</response>
	/// <response code="413">Payload too large</response>
	/// <response code="415">Unsupported media type</response>
	/// <response code="429">Too many requests</response>
	/// <response code="500">Internal Server Error</response>
	[HttpDelete]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("{id:int}")]
	[Authorize(Policy = "Administrator")]
	public ActionResult<ApiCollection> Delete(
		int id, Guid? correlationId = null)
	{
		try
		{
			// Passes a Tag holding only the id; the manager receives no name or other fields from
			// this action.
			_tagManager.Delete(new Tag { TagId = id }, correlationId ?? SequentialGuid.NewSequentialGuid());

			// Reports true whenever the manager returns without throwing; a missing id does not
			// produce a 404 here.
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);
			return Ok(apiCollection);
		}
		catch (Exception ex)
		{
			var errorApiCollection = ApiCollectionHelper.GetApiCollection(
				(int)HttpStatusCode.InternalServerError,
				$"Failed to delete Tag with Id: {id}");

			_logger.LogError(ex, "Uri: '{Tags_Delete_RequestUri}', {Tags_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

			return StatusCode((int)HttpStatusCode.InternalServerError, errorApiCollection);
		}
	}

	/// <summary>
	/// 
	/// Hard Delete:
	///     Permanently removes a Tag which has been deleted.
	///
	///     It is an error to call this for a Tag which has not been deleted first.
	///     
	/// 	/api/Tags/{id}/HardDelete
	///     
	///	<param name="id">Id of existing Tag</param>
	///
	/// Response:
	/// OK - Tag permanently deleted
	/// Conflict - The Tag is not deleted, so it must be deleted first
	/// NotFound - No Tag has the provided Id
	/// InternalServerError - An error occurred
	///     
	/// </summary> 
	/// <response code="200">Success</response>
	/// <response code="304">Failed validation</response>
	/// <response code="401">Unauthorized</response>
	/// <response code="404">The Tag does not exist</response>
	/// <response code="405">Http Method Not Allowed</response>
	/// <response code="406">Requested content media is not supported</response>
	/// <response code="409">The Tag is not deleted</response>
	/// <response code="413">Payload too large</response>
	/// <response code="415">Unsupported media type</response>
	/// <response code="429">Too many requests</response>
	/// <response code="500">Internal Server Error</response>
	[HttpDelete]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status409Conflict, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("{id:int}/HardDelete")]
	[Authorize(Policy = "Administrator")]
	public ActionResult<ApiCollection> HardDelete(
		int id, Guid? correlationId = null)
	{
		try
		{
			// A null refusal means the permanent delete went ahead; a non-null refusal explains
			// why it did not.
			var refusal = _tagManager.HardDelete(id, correlationId ?? SequentialGuid.NewSequentialGuid());

			// The literal "NotFound" reason maps to 404, and the null-conditional makes a null
			// refusal skip this branch.
			if (refusal?.Reason == "NotFound")
			{
				return NotFound(ApiCollectionHelper.GetApiCollection(
					(int)HttpStatusCode.NotFound,
					$"No Tag has the Id {id}."));
			}

			// Any other reason is reported as 409 and assumed to mean the Tag is not soft deleted
			// yet, naming the Tag from refusal.Name.
			if (refusal != null)
			{
				return Conflict(ApiCollectionHelper.GetApiCollection(
					(int)HttpStatusCode.Conflict,
					$"Tag '{refusal.Name}' is not deleted. Delete it first, then permanently delete it."));
			}

			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);
			return Ok(apiCollection);
		}
		catch (Exception ex)
		{
			var errorApiCollection = ApiCollectionHelper.GetApiCollection(
				(int)HttpStatusCode.InternalServerError,
				$"Failed to hard delete Tag with Id: {id}");

			_logger.LogError(ex, "Uri: '{Tags_HardDelete_RequestUri}', {Tags_HardDelete_ErrorMessage}",
				HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

			return StatusCode((int)HttpStatusCode.InternalServerError, errorApiCollection);
		}
	}

	/// <summary>
	/// 
	/// Clear:
	///     Removes the Tag from everything it is used in while the Tag itself is kept.
	///     
	/// 	/api/Tags/{id}/Clear
	///     
	///	<param name="id">Id of existing Tag</param>
	///
	/// Response:
	/// OK - Tag cleared
	/// InternalServerError - An error occurred
	///     
	/// </summary> 
	/// <response code="200">Success</response>
	/// <response code="304">Failed validation</response>
	/// <response code="401">Unauthorized</response>
	/// <response code="405">Http Method Not Allowed</response>
	/// <response code="406">Requested content media is not supported</response>
	/// <response code="413">Payload too large</response>
	/// <response code="415">Unsupported media type</response>
	/// <response code="429">Too many requests</response>
	/// <response code="500">Internal Server Error</response>
	[HttpDelete]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("{id:int}/Clear")]
	[Authorize(Policy = "Administrator")]
	public ActionResult<ApiCollection> Clear(
		int id, Guid? correlationId = null)
	{
		try
		{
			// The manager does all the work; only the id and correlation id are passed, and true
			// is returned whenever no exception occurs.
			_tagManager.Clear(id, correlationId ?? SequentialGuid.NewSequentialGuid());

			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);
			return Ok(apiCollection);
		}
		catch (Exception ex)
		{
			var errorApiCollection = ApiCollectionHelper.GetApiCollection(
				(int)HttpStatusCode.InternalServerError,
				$"Failed to clear Tag with Id: {id}");

			_logger.LogError(ex, "Uri: '{Tags_Clear_RequestUri}', {Tags_Clear_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

			return StatusCode((int)HttpStatusCode.InternalServerError, errorApiCollection);
		}
	}



	/// <summary>
	/// 
	/// Restores a Soft Deleted Tag.
	///     
	/// 	/api/Tags/{id}/Restore
	///     
	///	<param name="id">Id of deleted Tag</param>
	///	
	///
	/// Response:
	/// OK - Tag restored
	/// BadRequest - Something wrong in input, including invalid Id
	/// InternalServerError - An error occurred
	///     
	/// </summary> 
	/// <response code="200">Success</response>
	/// <response code="304">Failed validation</response>
	/// <response code="401">Unauthorized</response>
	/// <response code="405">Http Method Not Allowed</response>
	/// <response code="406">Requested content media is not supported</response>
	/// <response code="413">Payload too large</response>
	/// <response code="415">Unsupported media type</response>
	/// <response code="429">Too many requests</response>
	/// <response code="500">Internal Server Error</response>
	[HttpPut]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("{id:int}/Restore")]
	[Authorize(Policy = "Administrator")]
	public ActionResult<ApiCollection> Restore(
		int id, Guid? correlationId = null)
	{
		try
		{
			// As with Clear, success is any call that does not throw; an id that is not soft
			// deleted is not checked here.
			_tagManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());

			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);
			return Ok(apiCollection);
		}
		catch (Exception ex)
		{
			var errorApiCollection = ApiCollectionHelper.GetApiCollection(
				(int)HttpStatusCode.InternalServerError,
				$"Failed to restore Tag with Id: {id}");

			_logger.LogError(ex, "Uri: '{Tags_Restore_RequestUri}', {Tags_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

			return StatusCode((int)HttpStatusCode.InternalServerError, errorApiCollection);
		}
	}

	/// <summary>
	/// 
	/// Edit:
	///     PUT. Update Tag.
	/// 
	/// for HTTP PUT: application/vnd.collection+json 
	/// PUT is without the additional nested JSON Collection+JSON structure
	///	
	/// https://tools.ietf.org/html/rfc5789
	///
	/// </summary>
	/// <returns>API wrapper including the Tag resource</returns>
	/// <response code="200">Success</response>
	/// <response code="304">Failed validation</response>
	/// <response code="400">Bad Request</response>
	/// <response code="401">Unauthorized</response>
	/// <response code="404">Not found</response>
	/// <response code="405">Http Method Not Allowed</response>
	/// <response code="406">Requested content media is not supported</response>
	/// <response code="409">Conflict. The Tag name already exists</response>
	/// <response code="413">Payload too large</response>
	/// <response code="415">Unsupported media type</response>
	/// <response code="429">Too many requests</response>
	/// <response code="500">Internal Server Error</response>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Tag))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[HttpPut]
	[Route("{id:int}")]
	[Authorize(Policy = "Administrator")]
	public ActionResult<ApiCollection> Edit(
		int id,
		Tag data, Guid? correlationId = null)
	{
		try
		{
			// Id provided in URL is OK exists?
			var itemInDb = _tagManager.GetById(id);

			// Existence is checked first, so an unknown id gives 404 before the body is validated.
			if (itemInDb == null)
			{
				var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(
					(int)HttpStatusCode.NotFound,
					$"Not Found. The provided Tag id '{id}' does not match with any of the existing Tags");

				return NotFound(notFoundApiCollection);
			}

			// Make sure we are using the Id provided in the URL. 
			data.TagId = id;

			// Validation runs after the URL id is copied into the body, so an id sent in the body
			// is overwritten and never validated or saved.
			var errors = ValidationHelper.ValidateItem(data);

			// Are there any Tags in Database with the requested new item name?
			var tagNameInDb = _tagManager.GetByName(data.Name);

			// Only a different Tag with this name is a clash. Example: editing Tag 5 to a name
			// held by Tag 7 adds an error, while Tag 5 keeping its own name passes.
			if (tagNameInDb != null && tagNameInDb.TagId != data.TagId)
			{
				errors.Add(new Error { Title = "Tag Name", Message = $"Tag Name '{data.Name}'is already in use" });
			}

			// Field errors and the name clash are returned together in one 400, so the caller sees
			// every problem at once.
			if (errors.Count > 0)
			{
				var badRequestApiCollection = ApiCollectionHelper.GetApiCollection(
					(int)HttpStatusCode.BadRequest,
					$"Bad Request. Input error(s) occurred while updating Tag",
					errors);

				return BadRequest(badRequestApiCollection);
			}

			// Time to Save...
			itemInDb = _tagManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

			// Returns what Save returned, so the response reflects the stored Tag rather than the
			// request body.
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, itemInDb);

			// 200 OK as default
			return Ok(apiCollection);
		}
		catch (Exception ex)
		{
			var errorApiCollection = ApiCollectionHelper.GetApiCollection(
				(int)HttpStatusCode.InternalServerError,
				$"Failed to update Tag with Id: {id}");

			_logger.LogError(ex, "Uri: '{Tags_Edit_RequestUri}', {Tags_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

			return StatusCode((int)HttpStatusCode.InternalServerError, errorApiCollection);
		}
	}

	/// <summary>
	/// 
	/// Add:
	///     POST. Add new Tag.
	///	
	/// </summary>
	/// <returns>API wrapper including the Tag resource</returns>
	/// <response code="201">Created</response>
	/// <response code="304">Failed validation</response>
	/// <response code="400">Bad Request</response>
	/// <response code="401">Unauthorized</response>
	/// <response code="405">Http Method Not Allowed</response>
	/// <response code="406">Requested content media is not supported</response>
	/// <response code="409">Conflict. The Tag name already exists</response>
	/// <response code="413">Payload too large</response>
	/// <response code="415">Unsupported media type</response>
	/// <response code="429">Too many requests</response>
	/// <response code="500">Internal Server Error</response>
	[ProducesResponseType(StatusCodes.Status201Created, Type = typeof(Tag))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("")] // Serves POST
	[ActionName("Add")] // Name of method used by Swagger.UI
	[HttpPost]
	[Authorize(Policy = "Repository_A:Repository_Articles")]
	public ActionResult<ApiCollection> Add(Tag data, Guid? correlationId = null)
	{
		try
		{
			// Unlike Edit, no existing Tag is read first, and any id in the body is passed to Save
			// unchanged.
			var errors = ValidationHelper.ValidateItem(data);

			// Name clashes are reported as a 400 validation error together with any field errors.
			if (!_tagManager.IsNameAvailable(data.Name))
			{
				errors.Add(new Error { Title = "Tag Name", Message = $"The name for the Tag is already in use" });
			}

			// Nothing is saved while any error exists.
			if (errors.Count > 0)
			{
				var badRequestApiCollection = ApiCollectionHelper.GetApiCollection(
					(int)HttpStatusCode.BadRequest,
					$"Bad Request. Input error(s) occurred while adding Tag",
					errors);

				return BadRequest(badRequestApiCollection);
			}

			// The saved Tag returned by the manager, not the request body, is what the response
			// carries.
			var updatedData = _tagManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, updatedData);

			// Responds 201 with the collection's Href as the location, sending the same
			// ApiCollection as the body.
			return Created(apiCollection.Collection.Href, apiCollection);
		}
		catch (Exception ex)
		{
			var errorApiCollection = ApiCollectionHelper.GetApiCollection(
				(int)HttpStatusCode.InternalServerError,
				"Failed to add Tag");

			_logger.LogError(ex, "Uri: '{Tags_Add_RequestUri}', {Tags_Add_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

			return StatusCode((int)HttpStatusCode.InternalServerError, errorApiCollection);
		}
	}
}

/*
 * Serves the endpoints that read, count, create and delete links between Articles and Repository
 * entities, with ArticleLinkManager doing the storage and IArticleLinkReadAccess deciding what the
 * caller may see. Reads filter at two levels: an Article that its links hide is refused or
 * dropped, and the links that are left are trimmed to what the caller may read. Writes that touch
 * a C4 diagram first look up the diagram's Diagram set, either directly or through
 * WithC4SetIdsAsync, and must pass ForbidUnlessEntityEditor before anything changes. Each endpoint
 * turns ArgumentException into 400 and any other failure into a 500 through EndpointError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

using Gallerel.WebAPICore.Services;

using static Gallerel.Libraries.AspNetCore.Extensions.ApiCollectionExtensions;
using static Gallerel.Libraries.AspNetCore.Extensions.HttpExtensions;
using static Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper;
namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Article links - the Repository entities (applications, interfaces, metrics, ...) an Article is linked to.
/// </summary>
[ApiController]
[Route("api/Articles")]
[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
public class ArticleLinksController(
	ILogger<ArticleLinksController> logger,
	ArticleLinkManager articleLinkManager,
	IAuthorizationService authorizationService,
	IC4DiagramSetSecurityService c4Sets) : ControllerBase
{

	/// <summary>
	/// The authorization policy for managing the links FROM a C4 diagram to other entities.
	/// </summary>
	public const string C4EditPolicy = "Administrator | Repository_M:Repository_C4DiagramSets";

	/// <summary>
	/// The authorization policy for reading C4 diagram sets.
	/// </summary>
	private const string C4AccessPolicy = "Administrator | Repository_A:Repository_C4DiagramSets";

	/// <summary>
	/// The authorization policy an endpoint must use to manage an Article's links of the given entity type.
	/// <para>Editing a C4 diagram's links is then checked against that diagram's Diagram set - see <see cref="ForbidUnlessEntityEditor"/>.</para>
	/// Returns <c>null</c> for an entity type that is not a C4 diagram.
	/// </summary>
	public static string EntityEditPolicy(ArticleLinkEntityType entityType) => entityType switch
	{
		ArticleLinkEntityType.C4ContextDiagram or ArticleLinkEntityType.C4ViewPointDiagram => C4EditPolicy,
		_ => null
	};

	/// <summary>
	/// Returns the links of an Article.
	/// </summary>
	/// <param name="id">The Article id.</param>
	/// <param name="articleManager">The Article manager.</param>
	/// <param name="linkAccess">The read access on the linked entities.</param>
	/// <param name="entityType">Optional filter of the kind of entity a link points to.</param>
	/// <returns>The links of the Article that are visible to the caller.</returns>
	/// <response code="200">Success, which also covers "no links at all".</response>
	/// <response code="400">Bad Request, usually input validation.</response>
	/// <response code="401">Unauthorized, not allowed to use this endpoint.</response>
	/// <response code="403">Forbidden, the Article is linked to something the caller is not allowed to see.</response>
	/// <response code="500">Internal Error, unexpected so there should be a log file too.</response>
	[HttpGet("{id:int}/Links")]
	[ProducesResponseType(typeof(ApiCollection), 200)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 500)]
	public async Task<ActionResult<ApiCollection>> GetLinks(int id, [FromServices] ArticleManager articleManager,
		[FromServices] IArticleLinkReadAccess linkAccess, ArticleLinkEntityType? entityType = null)
	{
		// The hidden check comes before any links are loaded, so a hidden Article answers 403
		// without reading its links at all.
		try
		{
			// The Article itself is hidden when what it is linked to is hidden from the caller.
			if (articleManager.IsHiddenByLinks(id, linkAccess.Visibility()))
			{
				return StatusCode(403, GetApiCollection(403, "Forbidden, the Article is linked to something you are not allowed to see."));
			}

			// A null entityType is passed through as is, so the manager gets no kind filter and
			// returns links of every kind.
			var links = await articleLinkManager.GetByArticleAsync(id, entityType);
			// Links that survive the Article check can still point at single entities the caller
			// may not read, so they are trimmed one more time here.
			var visibleLinks = await linkAccess.KeepReadableAsync(links);

			// The count is taken after filtering, so it matches the items returned and not the
			// stored total.
			return Ok(GetOkApiCollection(HttpContext, visibleLinks, new(visibleLinks.Count, -1, -1)));
		}
		catch (ArgumentException aex)
		{
			// ArgumentException is caught before the general Exception, so input errors raised in
			// the managers answer 400 and are never logged as 500s.
			return BadRequest(GetApiCollection(400, aex.Message));
		}
		catch (Exception ex)
		{
			return EndpointError(ex, $"Get the links of Article {id}", nameof(GetLinks));
		}
	}

	/// <summary>
	/// Returns the Articles an entity is linked to.
	/// <para>The reverse of <see cref="GetLinks"/>, which answers "what is this Article linked to" - this answers "what is linked to this entity".</para>
	/// </summary>
	/// <param name="entityType">The kind of entity.</param>
	/// <param name="entityId">The id of the entity.</param>
	/// <param name="articleManager">The Article manager.</param>
	/// <param name="linkAccess">The read access on the linking Articles.</param>
	/// <returns>The links whose Article is not hidden from the caller.</returns>
	/// <response code="200">Success, which also covers "no Article is linked to it".</response>
	/// <response code="400">Bad Request, usually input validation.</response>
	/// <response code="401">Unauthorized, not allowed to use this endpoint.</response>
	/// <response code="500">Internal Error, unexpected so there should be a log file too.</response>
	[HttpGet("Links")]
	[ProducesResponseType(typeof(ApiCollection), 200)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 500)]
	public async Task<ActionResult<ApiCollection>> GetArticlesForEntity([FromQuery] ArticleLinkEntityType entityType, [FromQuery] int entityId,
		[FromServices] ArticleManager articleManager, [FromServices] IArticleLinkReadAccess linkAccess)
	{
		try
		{
			// This is the reverse lookup: the key is the entity, and every link found may belong
			// to a different Article.
			var links = await articleLinkManager.GetByEntityAsync(entityType, entityId);

			// A link is dropped when its Article is hidden from the caller.
			var hidden = articleManager.GetHiddenByLinks(
				links.Select(link => link.ArticleId), linkAccess.Visibility());

			// For example, with links to Articles 4, 9 and 9, where Article 9 is hidden, only the
			// link to Article 4 remains.
			links = links.Where(link => !hidden.Contains(link.ArticleId)).ToList();

			// No Article found, or every Article hidden, still answers 200 with an empty
			// collection.
			return Ok(GetOkApiCollection(HttpContext, links, new(links.Count, -1, -1)));
		}
		catch (ArgumentException aex)
		{
			return BadRequest(GetApiCollection(400, aex.Message));
		}
		catch (Exception ex)
		{
			return EndpointError(ex, $"Get the Articles linked to entity {entityType} {entityId}", nameof(GetArticlesForEntity));
		}
	}

	/// <summary>
	/// Returns the number of Articles each of some entities is linked to - the variant of <c>GET Links</c> for when the
	/// NUMBER is all that is wanted, for any number of entities.
	/// </summary>
	/// <param name="entityType">The kind of every one of the entities.</param>
	/// <param name="entityIds">The ids of the entities.</param>
	/// <param name="linkAccess">The read access on the linking Articles.</param>
	/// <returns>The Article counts of the entities.</returns>
	/// <response code="200">Success, which also covers "none of the entities is linked to an Article".</response>
	/// <response code="400">Bad Request, usually input validation.</response>
	/// <response code="401">Unauthorized, not allowed to use this endpoint.</response>
	/// <response code="500">Internal Error, unexpected so there should be a log file too.</response>
	[HttpGet("Links/Counts")]
	[ProducesResponseType(typeof(ApiCollection), 200)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 500)]
	public async Task<ActionResult<ApiCollection>> GetCountsForEntities([FromQuery] ArticleLinkEntityType entityType,
		[FromQuery] string entityIds, [FromServices] IArticleLinkReadAccess linkAccess)
	{
		try
		{
			// The raw query string is parsed by ArticleLinkManager.ParseEntityIds, so a malformed
			// id list surfaces as the 400 below only if that parser throws ArgumentException.
			// Visibility is applied inside the count query rather than afterwards.
			var counts = await articleLinkManager.GetCountsByEntitiesAsync(entityType,
				ArticleLinkManager.ParseEntityIds(entityIds), linkAccess.Visibility());

			// The count here is the number of entries in counts, as returned by the manager.
			return Ok(GetOkApiCollection(HttpContext, counts, new(counts.Count, -1, -1)));
		}
		catch (ArgumentException aex)
		{
			return BadRequest(GetApiCollection(400, aex.Message));
		}
		catch (Exception ex)
		{
			return EndpointError(ex, $"Count the Articles linked to entities of type {entityType}", nameof(GetCountsForEntities));
		}
	}

	/// <summary>
	/// Adds a link between an Article and an entity.
	/// </summary>
	/// <param name="id">The Article id.</param>
	/// <param name="request">The entity the Article is linked to.</param>
	/// <param name="linkAccess">The read access on the linked entity.</param>
	/// <returns>The created link.</returns>
	/// <response code="201">Created.</response>
	/// <response code="400">Bad Request, usually input validation.</response>
	/// <response code="401">Unauthorized, not allowed to use this endpoint.</response>
	/// <response code="403">Forbidden, not allowed to manage C4 diagram links, or not allowed to see the entity.</response>
	/// <response code="404">Not Found, the Article or the entity does not exist.</response>
	/// <response code="409">Conflict, the Article is already linked to the entity.</response>
	/// <response code="500">Internal Error, unexpected so there should be a log file too.</response>
	[HttpPost("{id:int}/Links")]
	[ProducesResponseType(typeof(ApiCollection), 201)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 409)]
	[ProducesResponseType(typeof(Error), 500)]
	public async Task<ActionResult<ApiCollection>> AddLink(int id, [FromBody] AddArticleLinkRequest request, [FromServices] IArticleLinkReadAccess linkAccess)
	{
		// The order matters: the C4 edit check, then the read check, then the insert, then the
		// re-read. A refused call therefore never writes.
		try
		{
			// Only a C4 diagram has a Diagram set to check the edit against.
			var c4SetId = EntityEditPolicy(request.EntityType) is null
				? null
				: await articleLinkManager.GetC4DiagramSetIdOfEntityAsync(request.EntityType, request.EntityId);

			// For a type without an edit policy, c4SetId stays null and ForbidUnlessEntityEditor
			// returns null at once, so only C4 diagrams can be refused here.
			if (await ForbidUnlessEntityEditor([(request.EntityType, c4SetId)]) is { } entityForbidden)
			{
				return entityForbidden;
			}

			// Another entity type than C4 diagram - so what a link points TO is checked here, on the read access.
			if (EntityEditPolicy(request.EntityType) is null && !linkAccess.MayReadEntity(request.EntityType, request.EntityId))
			{
				// The same EntityEditPolicy null test splits the types, so C4 diagrams skip this
				// read check because ForbidUnlessEntityEditor has already decided for them.
				return StatusCode(403, GetApiCollection(403, "Forbidden, you are not allowed to see " +
					ArticleLinkReadAccess.KindName(request.EntityType) + ", so an Article cannot be linked to one."));
			}

			// A new SequentialGuid is created for each write and passed along with the link.
			var linkId = await articleLinkManager.LinkAsync(id, request.EntityType,
				request.EntityId, SequentialGuid.NewSequentialGuid());

			// The new row is read back by listing the Article's links of that one kind and
			// matching the returned id. List.Find gives null when there is no match.
			var link = (await articleLinkManager
				.GetByArticleAsync(id, request.EntityType)).Find(l => l.RepositoryEntityInArticleId == linkId);

			// The Location header uses the new link id, for example /api/Articles/12/Links/305.
			return Created($"/api/Articles/{id}/Links/{linkId}", GetOkApiCollection(HttpContext, link));
		}
		catch (ArgumentException aex)
		{
			return BadRequest(GetApiCollection(400, aex.Message));
		}
		catch (SqlException sex) when (sex.Number is 2601 or 2627)
		{
			// SQL Server raises 2601 and 2627 for duplicate keys, so a second identical link
			// becomes 409 instead of 500.
			return Conflict(GetApiCollection(409, $"Article {id} is already linked to entity {request.EntityType} {request.EntityId}."));
		}
		catch (SqlException sex) when (sex.Number is 547 or 50005)
		{
			// 547 is SQL Server's constraint-conflict error, so a missing Article or entity ends
			// up here as 404. Error 50005 is handled the same way.
			return NotFound(GetApiCollection(404, $"Article {id} or entity {request.EntityType} {request.EntityId} does not exist."));
		}
		catch (Exception ex)
		{
			// Anything else, including other SqlException numbers, falls through to the logged
			// 500.
			return EndpointError(ex, $"Link Article {id} to entity {request.EntityType} {request.EntityId}", nameof(AddLink));
		}
	}

	/// <summary>
	/// Removes a link between an Article and an entity.
	/// </summary>
	/// <param name="id">The Article id.</param>
	/// <param name="linkId">The id of the link to remove.</param>
	/// <response code="204">No Content, the link was removed.</response>
	/// <response code="401">Unauthorized, not allowed to use this endpoint.</response>
	/// <response code="403">Forbidden, not allowed to manage C4 diagram links.</response>
	/// <response code="404">Not Found, the Link does not exist.</response>
	/// <response code="500">Internal Error, unexpected so there should be a log file too.</response>
	[HttpDelete("{id:int}/Links/{linkId:int}")]
	[ProducesResponseType(204)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 403)]
	[ProducesResponseType(typeof(Error), 404)]
	[ProducesResponseType(typeof(Error), 500)]
	public async Task<ActionResult> DeleteLink(int id, int linkId)
	{
		try
		{
			// The link is loaded first because both the Article check and the C4 edit check need
			// its stored entity type and parent.
			var link = await articleLinkManager.GetLinkAsync(linkId);

			// A link that belongs to another Article answers the same 404 as a missing one, so the
			// route cannot be used to probe other Articles' links.
			if (link is null || link.ArticleId != id)
			{
				return NotFound(GetApiCollection(404, $"Link '{linkId}' does not exist or does not belong to Article '{id}'."));
			}

			// A single-link list goes through WithC4SetIdsAsync, so delete uses the same per-set
			// rule as the batch endpoint.
			if (await ForbidUnlessEntityEditor(await WithC4SetIdsAsync([link])) is { } entityForbidden)
			{
				return entityForbidden;
			}

			// UnlinkAsync is given the Article id as well as the link id, and its boolean result
			// drives the 204 or 404 below.
			var removed = await articleLinkManager.UnlinkAsync(id, linkId, SequentialGuid.NewSequentialGuid());

			// A second caller can win the race between the reads above and this delete - the link is then gone.
			return removed ? NoContent() : NotFound(GetApiCollection(404, $"Link '{linkId}' does not exist or does not belong to Article '{id}'."));
		}
		catch (Exception ex)
		{
			return EndpointError(ex, $"Remove link {linkId} of Article {id}", nameof(DeleteLink));
		}
	}

	/// <summary>
	/// Removes a list of links, the ids go in the body of the request.
	/// </summary>
	/// <param name="request">The ids of the links to remove.</param>
	/// <returns>The names of the links that were removed.</returns>
	/// <response code="200">Success.</response>
	/// <response code="400">Bad Request, usually input validation.</response>
	/// <response code="401">Unauthorized, not allowed to use this endpoint.</response>
	/// <response code="403">Forbidden, not allowed to manage C4 diagram links.</response>
	/// <response code="500">Internal Error, unexpected so there should be a log file too.</response>
	[HttpPost("Links/Delete/Batch")]
	[ProducesResponseType(typeof(ApiCollection), 200)]
	[ProducesResponseType(typeof(Error), 400)]
	[ProducesResponseType(typeof(Error), 401)]
	[ProducesResponseType(typeof(Error), 403)]
	[ProducesResponseType(typeof(Error), 500)]
	public async Task<ActionResult<ApiCollection>> DeleteLinks([FromBody] Dtos.IdListRequestDto request)
	{
		// An empty or missing body is rejected before the try, so the managers are never called
		// with no ids.
		if (request?.Ids is null || request.Ids.Count <= 0)
		{
			return BadRequest(GetApiCollection(400, "No link ids were given."));
		}

		try
		{
			// The links have to be known BEFORE they are removed - the access check needs them.
			var links = await articleLinkManager.GetLinksAsync(request.Ids);

			// The access check covers only the links that GetLinksAsync returned for the ids. One
			// C4 diagram the caller may not change refuses the whole batch, and nothing is
			// removed.
			if (await ForbidUnlessEntityEditor(await WithC4SetIdsAsync(links)) is { } entityForbidden)
			{
				return entityForbidden;
			}

			// The same id list is used again here, so the removal works on exactly the ids whose
			// links were checked above.
			var removed = await articleLinkManager.UnlinkManyAsync(request.Ids, SequentialGuid.NewSequentialGuid());

			// The result is whatever UnlinkManyAsync returns, which the method summary gives as
			// the names of the removed links.
			return Ok(GetOkApiCollection(HttpContext, removed));
		}
		catch (Exception ex)
		{
			return EndpointError(ex, "Remove Article links", nameof(DeleteLinks));
		}
	}

	/// <summary>
	/// Pairs each link with the Diagram set of the C4 diagram it points to - null for another entity type.
	/// </summary>
	private async Task<List<(ArticleLinkEntityType EntityType, int? C4DiagramSetId)>> WithC4SetIdsAsync(
		IEnumerable<RepositoryEntityInArticle> links)
	{
		// A null sequence becomes an empty list, so the set lookup receives no ids and every
		// result is empty.
		var list = (links ?? []).ToList();
		// All Diagram sets are fetched in one call, keyed by each link's EntityParentId. Links
		// without a parent are left out of the lookup.
		var setOfDiagram = await articleLinkManager.GetC4DiagramSetIdsAsync(
			list.Where(l => l.EntityParentId is not null).Select(l => l.EntityParentId.Value));

		// A set id is kept only when the type is a C4 diagram and its parent has a known set. For
		// example, a C4ContextDiagram link with parent 7 and the lookup {7: 3} gives
		// (C4ContextDiagram, 3), while a C4 link whose parent is missing from the lookup gives
		// null and so falls back to the flat policy.
		return list.Select(l => (l.EntityType, EntityEditPolicy(l.EntityType) is not null
			&& l.EntityParentId is { } parentId && setOfDiagram.TryGetValue(parentId, out var setId) ? setId : (int?)null)).ToList();
	}

	/// <summary>
	/// <para>Answers 403 when the caller is not allowed to change the C4 diagram links given, and null when it is.</para>
	/// <para>The caller must have read access on the C4 diagram sets, and be allowed to modify the Diagram set of each diagram -
	/// or, where that set is not known, pass the <see cref="C4EditPolicy"/>.</para>
	/// </summary>
	private async Task<ObjectResult> ForbidUnlessEntityEditor(IEnumerable<(ArticleLinkEntityType EntityType, int? C4DiagramSetId)> entities)
	{
		// Non-C4 entries play no part in this check. A list that holds only them is allowed
		// without calling the authorization service.
		var c4Entities = entities.Where(e => EntityEditPolicy(e.EntityType) is not null).ToList();

		if (c4Entities.Count == 0)
		{
			return null;
		}

		// Read access on the Diagram sets is the first gate. If it fails, the loop below breaks at
		// once and the call is refused.
		var allowed = (await authorizationService.AuthorizeAsync(User, HttpContext, C4AccessPolicy)).Succeeded;

		// Each set is checked once, with null counted as one more distinct value. For example,
		// three diagrams in sets 3, 3 and unknown lead to CanModifyC4DiagramSet(3) and then one
		// C4EditPolicy check.
		foreach (var setId in c4Entities.Select(e => e.C4DiagramSetId).Distinct())
		{
			// allowed is overwritten on each pass, so stopping at the first false is what keeps a
			// later passing set from hiding an earlier refusal.
			if (!allowed)
			{
				break;
			}

			// A diagram whose Diagram set is not known falls back to the flat edit policy.
			allowed = setId is { } id
				? c4Sets.CanModifyC4DiagramSet(id)
				: (await authorizationService.AuthorizeAsync(User, HttpContext, C4EditPolicy)).Succeeded;
		}

		// A null result means "go ahead", which is why callers test it with "is { }" and return it
		// only when it is set.
		return allowed ? null :
			StatusCode(403, GetApiCollection(403, "Forbidden, You are not authorized to change the Article links of C4 diagrams."));
	}

	/// <summary>
	/// Builds the 500 body, logs it, and returns it, so every endpoint reports unexpected failures
	/// in the same way.
	/// </summary>
	private ObjectResult EndpointError(Exception ex, string message, string action)
	{
		var error = GetApiCollection(500, message, ex);
		// The action name is built into the placeholder names. For AddLink the template reads Uri:
		// '{ArticleLinks_AddLink_RequestUri}', {ArticleLinks_AddLink_ErrorMessage}, because the
		// doubled braces in the interpolated string become single braces.
		logger.LogError(ex, $"Uri: '{{ArticleLinks_{action}_RequestUri}}', {{ArticleLinks_{action}_ErrorMessage}}",
			HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
		// The body logged above is the same body sent to the client.
		return StatusCode(500, error);
	}
}

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System;
using System.Threading.Tasks;

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// Persisted links between Articles (runbooks) and repository entities.
	/// </summary>
	[Route("api/Articles")]
	[ApiController]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	public class ArticleLinksController : Microsoft.AspNetCore.Mvc.ControllerBase
	{
		/// <summary>
		/// Used only by the 500 error path.
		/// </summary>
		private readonly ILogger<ArticleLinksController> _logger;

		private readonly ArticleLinkManager _articleLinkManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="ArticleLinksController"/> class.
		/// </summary>
		public ArticleLinksController(ILogger<ArticleLinksController> logger, ArticleLinkManager articleLinkManager)
		{
			this._logger = logger;
			this._articleLinkManager = articleLinkManager;
		}

		/// <summary>
		/// Gets all links of an Article.
		/// </summary>
		/// <param name="id">Article Id.</param>
		/// <param name="entityType">Optional filter of the linked entity type.</param>
		[HttpGet("{id:int}/Links")]
		[ProducesResponseType(typeof(ApiCollection), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult<ApiCollection>> GetLinks(int id, [FromQuery] ArticleLinkEntityType? entityType = null)
		{
			try
			{
				// A null entity type returns links of every type.
				var links = await this._articleLinkManager.GetByArticleAsync(id, entityType);

				// The pagination total is the full list count, since every link of the Article is
				// returned in one page.
				return this.Ok(ApiCollectionHelper.GetOkApiCollection(this.HttpContext, links, new Pagination(links.Count)));
			}
			catch (ArgumentException e)
			{
				// Argument errors raised by the manager surface as 400 with their message, ahead
				// of the general handler that would otherwise turn them into 500.
				return this.BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, e.Message));
			}
			catch (Exception ex)
			{
				return this.EndpointError(ex, $"Get the links of Article {id}", nameof(this.GetLinks));
			}
		}

		/// <summary>
		/// Gets all Articles linked to an entity.
		/// </summary>
		/// <param name="entityType">Type of the entity.</param>
		/// <param name="entityId">Id of the entity, unique within its type.</param>
		[HttpGet("Links")]
		[ProducesResponseType(typeof(ApiCollection), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult<ApiCollection>> GetArticlesForEntity([FromQuery] ArticleLinkEntityType entityType, [FromQuery] int entityId)
		{
			try
			{
				var links = await this._articleLinkManager.GetByEntityAsync(entityType, entityId);

				// All links of the entity are returned in one page, so the total equals the list
				// count.
				return this.Ok(ApiCollectionHelper.GetOkApiCollection(this.HttpContext, links, new Pagination(links.Count)));
			}
			catch (ArgumentException e)
			{
				return this.BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, e.Message));
			}
			catch (Exception ex)
			{
				return this.EndpointError(ex, $"Get the Articles linked to entity {entityType} {entityId}", nameof(this.GetArticlesForEntity));
			}
		}

		/// <summary>
		/// Links an Article to an entity. Linking the same Article to the same entity again is idempotent.
		/// </summary>
		[HttpPost("{id:int}/Links")]
		[ProducesResponseType(typeof(ApiCollection), StatusCodes.Status201Created)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status409Conflict)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult<ApiCollection>> AddLink(int id, [FromBody] AddArticleLinkRequest request)
		{
			try
			{
				// A fresh sequential Guid is passed with each write call; every mutating endpoint
				// generates its own rather than sharing one across requests.
				var linkId = await this._articleLinkManager.LinkAsync(id, request.EntityType, request.EntityId, SequentialGuid.NewSequentialGuid());

				// Return the link in the same shape as the lookup endpoints. Linking is idempotent, so look the link up by id rather than assuming the link was new.
				var links = await this._articleLinkManager.GetByArticleAsync(id, request.EntityType);
				// Find returns null when no link in the filtered list has the returned id, so the
				// Created body can carry a null link; the lookup is filtered by the request's
				// entity type to keep the list short.
				var link = links.Find(l => l.RepositoryEntityInArticleId == linkId);

				// The Location header uses the returned link id, which matches the single-link
				// delete route.
				return this.Created($"/api/Articles/{id}/Links/{linkId}", ApiCollectionHelper.GetOkApiCollection(this.HttpContext, link));
			}
			catch (ArgumentException e)
			{
				return this.BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, e.Message));
			}
			catch (SqlException sqlEx) when (sqlEx.Number is 2601 or 2627)
			{
				return this.Conflict(ApiCollectionHelper.GetApiCollection(
					StatusCodes.Status409Conflict,
					$"Article {id} is already linked to entity {request.EntityType} {request.EntityId}."));
			}
			catch (SqlException sqlEx) when (sqlEx.Number is 547 or 50005)
			{
				// Foreign key violation (Article or entity does not exist).
				return this.NotFound(ApiCollectionHelper.GetApiCollection(
					StatusCodes.Status404NotFound,
					$"Article {id} or entity {request.EntityType} {request.EntityId} does not exist."));
			}
			catch (Exception ex)
			{
				return this.EndpointError(ex, $"Link Article {id} to entity {request.EntityType} {request.EntityId}", nameof(this.AddLink));
			}
		}

		/// <summary>
		/// Removes a single link. The id is verified against the path: links of another Article can not be removed.
		/// </summary>
		[HttpDelete("{id:int}/Links/{linkId:int}")]
		[ProducesResponseType(StatusCodes.Status204NoContent)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult> DeleteLink(int id, int linkId)
		{
			try
			{
				// Passing both the Article id and the link id lets the manager refuse a link owned
				// by another Article; a false result covers both a missing link and a mismatched
				// owner.
				var deleted = await this._articleLinkManager.UnlinkAsync(id, linkId, SequentialGuid.NewSequentialGuid());

				if (!deleted)
				{
					return this.NotFound(ApiCollectionHelper.GetApiCollection(
						StatusCodes.Status404NotFound,
						$"Link '{linkId}' does not exist or does not belong to Article '{id}'."));
				}

				return this.NoContent();
			}
			catch (Exception ex)
			{
				return this.EndpointError(ex, $"Remove link {linkId} of Article {id}", nameof(this.DeleteLink));
			}
		}

		/// <summary>
		/// Removes multiple links. The affected Article Ids are returned.
		/// </summary>
		[HttpPost("Links/Delete/Batch")]
		[ProducesResponseType(typeof(ApiCollection), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		public async Task<ActionResult<ApiCollection>> DeleteLinks([FromBody] Dtos.IdListRequestDto request)
		{
			// An empty or missing id list is rejected before any database call, so the manager is
			// never asked to remove nothing.
			if (request?.Ids == null || request.Ids.Count <= 0)
				return this.BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "No link ids were given."));

			try
			{
				// The response carries whatever the manager returns for the removed links, and ids
				// that match no link do not cause an error here.
				var deleted = await this._articleLinkManager.UnlinkManyAsync(request.Ids, SequentialGuid.NewSequentialGuid());

				return this.Ok(ApiCollectionHelper.GetOkApiCollection(this.HttpContext, deleted));
			}
			catch (Exception ex)
			{
				return this.EndpointError(ex, "Remove Article links", nameof(this.DeleteLinks));
			}
		}

		/// <summary>
		/// Shared 500 path: builds the error collection including the exception, logs it with the
		/// request URI, and returns the same collection as the body.
		/// </summary>
		private ObjectResult EndpointError(Exception ex, string message, string action)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, message, ex);

			// The placeholder names embed the action name, so each endpoint logs under its own
			// structured property names; the doubled braces keep them as literal template holes
			// rather than interpolated values.
			this._logger.LogError(ex, $"Uri: '{{ArticleLinks_{action}_RequestUri}}', {{ArticleLinks_{action}_ErrorMessage}}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return this.StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// Request to add a link to an Article.
	/// </summary>
	public class AddArticleLinkRequest
	{
		/// <summary>
		/// Type of the entity to link.
		/// </summary>
		public ArticleLinkEntityType EntityType { get; set; }

		/// <summary>
		/// Id of the entity, unique within its type.
		/// </summary>
		public int EntityId { get; set; }
	}
}

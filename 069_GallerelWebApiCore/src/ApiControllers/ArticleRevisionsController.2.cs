/*
 * Serves HTTP endpoints to list, inspect, restore and delete the saved revisions of root articles,
 * plus a bulk revision count per article. Each per-article action first resolves the id through
 * RootOrNull, so an unknown id and a child article both get a 404 before the revision manager is
 * asked anything. The revision manager does the storage work, and the controller maps its outcomes
 * to status codes: a null or false result becomes 404; in Restore, ShippedDocumentException
 * becomes 409 and ArgumentException becomes 400. Any other exception goes to EndpointError, which
 * logs it and returns 500.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// These attributes apply to every action; Delete adds its own Administrator policy, and both
	/// must pass.
	/// </summary>
	[ApiController]
	[Route("api/Articles")]
	[Authorize(Policy = "Administrator | Repository_A:Repository_Articles")]
	public class ArticleRevisionsController : ControllerBase
	{
		private readonly Microsoft.Extensions.Logging.ILogger<ArticleRevisionsController> _logger;
		private readonly ArticleManager _articleManager;
		private readonly ArticleRevisionManager _revisionManager;

		public ArticleRevisionsController(Microsoft.Extensions.Logging.ILogger<ArticleRevisionsController> logger, ArticleManager articleManager, ArticleRevisionManager revisionManager)
		{
			_logger = logger;
			_articleManager = articleManager;
			_revisionManager = revisionManager;
		}

		#region Revisions of an article

		[HttpGet]
		[Route("{id:int}/Revisions")]
		[ProducesResponseType(200, Type = typeof(ApiCollection))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		public ActionResult<ApiCollection> List(int id)
		{
			try
			{
				// A child article id gets the same 404 as an id that matches no article.
				if (RootOrNull(id) == null)
				{
					return NotFound(ApiCollectionHelper.GetApiCollection(404, $"The provided Article id '{id}' does not match with any of the existing Articles."));
				}

				var revisions = _revisionManager.GetByArticle(id);

				// The whole list is sent at once, with the total taken from the list itself, so
				// three revisions report a count of 3.
				return Ok(ApiCollectionHelper.GetOkApiCollection<ArticleRevision>(
									HttpContext,
									revisions,
									pagination: new Pagination(revisions.Count, -1, -1)
								));
			}
			catch (Exception exception)
			{
				return EndpointError(exception, $"List the revisions of Article {id}", nameof(List));
			}
		}

		[HttpGet]
		[Route("{id:int}/Revisions/{revisionId:int}")]
		[ProducesResponseType(200, Type = typeof(ApiCollection))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		public ActionResult<ApiCollection> Get(int id, int revisionId)
		{
			try
			{
				var article = RootOrNull(id);
				// The revision lookup is skipped when the article is unknown or a child, which
				// leaves revision null. Both cases then fall into the single 404 below.
				var revision = article == null ? null : _revisionManager.GetById(id, revisionId);

				if (revision == null)
				{
					return NotFound(ApiCollectionHelper.GetApiCollection(404, $"Article {id} has no revision with id {revisionId}."));
				}

				// Pairs the stored revision with a snapshot of the article taken now, so a client
				// can compare the two. The article is non-null here, because a revision was only
				// looked up for a root article.
				var dto = new ArticleRevisionDetailDto
				{
					Revision = revision,
					Current = _revisionManager.Snapshot(article)
				};

				return Ok(ApiCollectionHelper.GetOkApiCollection<ArticleRevisionDetailDto>(
									HttpContext,
									dto
								));
			}
			catch (Exception exception)
			{
				return EndpointError(exception, $"Get revision {revisionId} of Article {id}", nameof(Get));
			}
		}

		[HttpPost]
		[Route("{id:int}/Revisions/{revisionId:int}/Restore")]
		[ProducesResponseType(200, Type = typeof(ApiCollection))]
		[ProducesResponseType(400, Type = typeof(Error))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		public ActionResult<ApiCollection> Restore(
			int id,
			int revisionId,
			[FromBody] ArticleRevisionRestoreRequestDto request,
			Guid? correlationId = null)
		{
			try
			{
				if (RootOrNull(id) == null)
				{
					return NotFound(ApiCollectionHelper.GetApiCollection(404, $"The provided Article id '{id}' does not match with any of the existing Articles."));
				}

				ArticleRevisionRestoreResult result;
				try
				{
					// A missing request body passes a null PartId. Without a caller-supplied
					// correlation id, a new sequential GUID is generated for this write.
					result = _revisionManager.Restore(
						id,
						revisionId,
						request?.PartId,
						correlationId ?? SequentialGuid.NewSequentialGuid());
				}
				catch (ShippedDocumentException shippedException)
				{
					// These inner catches run before the outer general catch, so these two
					// exception types become 409 and 400 instead of a logged 500.
					return StatusCode(409, ApiCollectionHelper.GetApiCollection(409, shippedException.Message));
				}
				catch (ArgumentException argumentException)
				{
					return BadRequest(ApiCollectionHelper.GetApiCollection(400, argumentException.Message));
				}

				// A null result means the revision id does not belong to this article.
				if (result == null)
				{
					return NotFound(ApiCollectionHelper.GetApiCollection(404, $"Article {id} has no revision with id {revisionId}."));
				}

				return Ok(ApiCollectionHelper.GetOkApiCollection<ArticleRevisionRestoreResult>(HttpContext, result));
			}
			catch (Exception exception)
			{
				return EndpointError(exception, $"Restore revision {revisionId} of Article {id}", nameof(Restore));
			}
		}

		[HttpDelete]
		[Route("{id:int}/Revisions/{revisionId:int}")]
		[ProducesResponseType(204)]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> Delete(int id, int revisionId, Guid? correlationId = null)
		{
			try
			{
				// The && short-circuits, so Delete is never called for an unknown or child
				// article. That case and a false return from Delete give the same 404.
				if (RootOrNull(id) != null &&
					_revisionManager.Delete(id, revisionId, correlationId ?? SequentialGuid.NewSequentialGuid()))
				{
					return NoContent();
				}

				return NotFound(ApiCollectionHelper.GetApiCollection(404, $"Article {id} has no revision with id {revisionId}."));
			}
			catch (Exception exception)
			{
				return EndpointError(exception, $"Delete revision {revisionId} of Article {id}", nameof(Delete));
			}
		}

		#endregion

		#region Counts

		[HttpGet]
		[Route("Revisions/Counts")]
		[ProducesResponseType(200, Type = typeof(ApiCollection))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		public ActionResult<ApiCollection> Counts([FromQuery] List<int> ids)
		{
			try
			{
				// Each pair returned by the manager becomes one row. Sorting by ArticleId makes
				// the order independent of the manager's ordering, so ids 5 and 2 come back as
				// rows for 2 and then 5.
				var rows = _revisionManager.CountByArticleIds(ids ?? new List<int>())
					.Select(pair => new ArticleRevisionCount { ArticleId = pair.Key, RevisionCount = pair.Value })
					.OrderBy(c => c.ArticleId)
					.ToList();

				return Ok(ApiCollectionHelper.GetOkApiCollection<ArticleRevisionCount>(
									HttpContext,
									rows,
									pagination: new Pagination(rows.Count, -1, -1)
								));
			}
			catch (Exception exception)
			{
				return EndpointError(exception, "Count the revisions of Articles", nameof(Counts));
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Returns the article only when the id points at a root article; revisions are root-only.
		/// </summary>
		private Article RootOrNull(int id)
		{
			var article = _articleManager.GetById(id);
			return article != null && article.ParentId == null ? article : null;
		}

		private ObjectResult EndpointError(Exception ex, string what, string action)
		{
			var error = ApiCollectionHelper.GetApiCollection(500, what, ex);

			// The placeholder names are built from the action name, so an error in List logs the
			// properties ArticleRevisions_List_RequestUri and ArticleRevisions_List_ErrorMessage.
			_logger.LogError(ex, "Uri: '{ArticleRevisions_" + action + "_RequestUri}', {ArticleRevisions_" + action + "_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

			return StatusCode(500, error);
		}

		#endregion
	}
}

/*
 * Exposes REST endpoints under one diagram node that list, create and delete links between the
 * node and articles, and that suggest articles to link. Every action loads the diagram first and
 * checks that the node id is among the diagram's nodes, so a wrong diagram or node ends in a 404
 * before any link data is read or written. Reads pass their results through the article manager's
 * hidden-article check for the caller's visibility. Writes stamp each insert or delete with a new
 * sequential GUID as the transaction id. Known SQL errors on insert map to 409 or 404, and all
 * other exceptions go through one helper that logs them and answers 500.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Microsoft.Data.SqlClient;
using Gallerel.WebAPICore.Filters;

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// API controller for managing article links on C4 diagram nodes
	/// </summary>
	[ApiController]
	[Route("api/C4Diagrams/{diagramId:int}/nodes/{nodeId:int}/articles")]
	[ServiceFilter(typeof(MapifyFeatureRequiredFilter))]
    [ServiceFilter(typeof(C4RepositoryAccessRequiredFilter))]
    [C4RepositoryAccess(Libraries.Model.Config.Permissions.C4RepositoryUse.Read)]
    [ServiceFilter(typeof(C4DiagramAccessRequiredFilter))]
	[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
	public class C4NodeArticleLinksController : ControllerBase
	{
		/// <summary>
		/// Written to only by the duplicate-link warning and by EndpointError.
		/// </summary>
		private readonly ILogger<C4NodeArticleLinksController> _logger;
		private readonly C4DiagramRepository _diagramRepository;
		/// <summary>
		/// Supplies the node's link rows and the candidate lists, and performs the inserts and
		/// deletes.
		/// </summary>
		private readonly IC4DiagramNodeArticlesRepository _nodeArticlesRepository;

		public C4NodeArticleLinksController(ILogger<C4NodeArticleLinksController> logger,
			C4DiagramRepository diagramRepository,
			IC4DiagramNodeArticlesRepository nodeArticlesRepository)
		{
			_logger = logger;
			_diagramRepository = diagramRepository;
			_nodeArticlesRepository = nodeArticlesRepository;
		}

		/// <summary>
		/// Gets all article links for a specific node.
		/// </summary>
		[ProducesResponseType(typeof(System.Collections.Generic.List<Libraries.Model.Config.C4NodeArticleLinkModel>), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 404)]
		[ProducesResponseType(typeof(Error), 500)]
		[HttpGet()]
		[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
		public async Task<ActionResult> GetArticles(int diagramId, int nodeId, [FromServices] ArticleManager articleManager, [FromServices] Gallerel.WebAPICore.Services.IArticleLinkReadAccess linkAccess)
		{
			// The flow is: load the diagram, check node membership, read the links, then remove
			// the hidden ones. Any exception along the way becomes a logged 500.
			try
			{
				var diagram = await _diagramRepository.GetByIdAsync(diagramId);

				if (diagram is null)
				{
					return DiagramNotFound(diagramId);
				}

				// Membership is judged only from the loaded diagram's node list. A node id that
				// exists in another diagram still gets a 404 here.
				if (!NodeBelongsToDiagram(diagram, nodeId))
				{
					return NodeNotFound(diagramId, nodeId);
				}

				var links = await _nodeArticlesRepository.SelectByC4DiagramNodeIdAsync(nodeId);
                // Drop rows whose underlying article is currently hidden for the caller.
                C4DiagramsController.RemoveHiddenArticleLinks([links], articleManager, linkAccess.Visibility());
				// The list may be empty when the node has no links or when all of them are hidden.
				return Ok(links);
			}
			catch (Exception exception)
			{
				return EndpointError(exception, "Could not load article links for node", nameof(GetArticles), diagramId, nodeId);
			}
		}

		/// <summary>
		/// Links an article to a node.
		/// </summary>
		[ProducesResponseType(typeof(Libraries.Model.Config.C4NodeArticleLinkModel), 201)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 404)]
		[ProducesResponseType(typeof(Error), 409)]
		[ProducesResponseType(typeof(Error), 500)]
		[HttpPost()]
		[Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
		[C4RepositoryAccess(Libraries.Model.Config.Permissions.C4RepositoryUse.Modify)]
		public async Task<ActionResult> AddArticle(int diagramId, int nodeId, [FromBody] AddNodeArticleRequest data)
		{
			try
			{
				var diagram = await _diagramRepository.GetByIdAsync(diagramId);

				if (diagram is null)
				{
					return DiagramNotFound(diagramId);
				}

				if (!NodeBelongsToDiagram(diagram, nodeId))
				{
					return NodeNotFound(diagramId, nodeId);
				}

				// A fresh sequential GUID per write is passed to the repository together with the
				// change.
				var transactionId = SequentialGuid.NewSequentialGuid();
				var linkId = await _nodeArticlesRepository.InsertAsync(nodeId, data.ArticleId, transactionId);

				// Return the created link with basic info
				var allLinks = await _nodeArticlesRepository.SelectByC4DiagramNodeIdAsync(nodeId);
				// The full list for the node is read again, and the new row is picked out by the
				// id that the insert returned. This gives the 201 body every field that the select
				// fills.
				var createdLink = allLinks.FirstOrDefault(l => l.C4DiagramNodeArticleId == linkId);

				// If the new row is not in the re-read list, the body is built from only the three
				// ids known here.
				if (createdLink is null)
				{
					// Fallback if not found – safety net only, should not normally happen
					createdLink = new Libraries.Model.Config.C4NodeArticleLinkModel
					{
						C4DiagramNodeArticleId = linkId,
						C4DiagramNodeId = nodeId,
						ArticleId = data.ArticleId
					};
				}

				// The Location path is the collection route with the new link id appended.
				return Created($"/api/C4Diagrams/{diagramId}/nodes/{nodeId}/articles/{linkId}", createdLink);
			}
			catch (SqlException sqlException) when (sqlException.Number is 2601 or 2627)
			{
				// Unique constraint violation – the article is already linked to this node
				var apiError = ApiCollectionHelper.GetApiCollection(
					409,
					$"Article {data.ArticleId} is already linked to node {nodeId}.");
				// SQL Server error 2601 means a duplicate key in a unique index and 2627 a
				// unique-constraint violation. Either case is logged as a warning and answered
				// with 409 instead of 500.
				_logger.LogWarning(sqlException, "Duplicate article link: DiagramId={DiagramId}, NodeId={NodeId}, ArticleId={ArticleId}", diagramId, nodeId, data.ArticleId);
				// Error 547 is a constraint conflict, caught next and reported as a missing
				// article. Any other SqlException falls through to the general handler.
				return Conflict(apiError);
			}
			catch (SqlException sqlException) when (sqlException.Number == 547)
			{
				// Foreign key violation – the articleId does not reference an existing article
				return NotFound(ApiCollectionHelper.GetApiCollection(
					404,
					$"The article with id '{data.ArticleId}' does not exist."));
			}
			catch (Exception exception)
			{
				// This handler receives every exception not matched by the filtered SqlException
				// catches above.
				return EndpointError(exception, "Could not create article link for node", nameof(AddArticle), diagramId, nodeId);
			}
		}

		/// <summary>
		/// Removes an article link from a node.
		/// </summary>
		[ProducesResponseType(204)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 404)]
		[ProducesResponseType(typeof(Error), 500)]
		[HttpDelete("{linkId:int}")]
		[Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
		[C4RepositoryAccess(Libraries.Model.Config.Permissions.C4RepositoryUse.Modify)]
		public async Task<ActionResult> DeleteArticle(int diagramId, int nodeId, int linkId)
		{
			try
			{
				var diagram = await _diagramRepository.GetByIdAsync(diagramId);

				if (diagram is null)
				{
					return DiagramNotFound(diagramId);
				}

				if (!NodeBelongsToDiagram(diagram, nodeId))
				{
					return NodeNotFound(diagramId, nodeId);
				}

				// Verify the link belongs to this node before deleting
				var existingLinks = await _nodeArticlesRepository.SelectByC4DiagramNodeIdAsync(nodeId);
				// The link is looked up among this node's links only. A link id that belongs to
				// another node therefore gets a 404 and is never deleted through this route.
				var linkToDelete = existingLinks.FirstOrDefault(l => l.C4DiagramNodeArticleId == linkId);

				if (linkToDelete is null)
				{
					var apiError = ApiCollectionHelper.GetApiCollection(
						404,
						$"Article link '{linkId}' does not exist or does not belong to node '{nodeId}'.");
					return NotFound(apiError);
				}

				var transactionId = SequentialGuid.NewSequentialGuid();
				// The delete uses its own new transaction id, just as the insert does.
				await _nodeArticlesRepository.DeleteAsync(linkId, transactionId);
				return NoContent();
			}
			catch (Exception exception)
			{
				// For this action the link id, not the node id, is passed as the entity id written
				// to the log.
				return EndpointError(exception, "Could not delete article link from node", nameof(DeleteArticle), diagramId, linkId);
			}
		}

		/// <summary>
		/// Gets candidate suggestions for linking to a node, based on the diagram's tags.
		/// </summary>
		[ProducesResponseType(typeof(System.Collections.Generic.List<Libraries.Model.Config.C4NodeArticleCandidateModel>), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 404)]
		[ProducesResponseType(typeof(Error), 500)]
		[HttpGet("candidates")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
		public async Task<ActionResult> GetCandidates(int diagramId, int nodeId, [FromServices] ArticleManager articleManager, [FromServices] Gallerel.WebAPICore.Services.IArticleLinkReadAccess linkAccess)
		{
			try
			{
				var diagram = await _diagramRepository.GetByIdAsync(diagramId);

				if (diagram is null)
				{
					return DiagramNotFound(diagramId);
				}

				if (!NodeBelongsToDiagram(diagram, nodeId))
				{
					return NodeNotFound(diagramId, nodeId);
				}

				// Tags without a TagId are skipped. For example, tags with ids 3, null and 7 give
				// the list [3, 7].
				var tagIds = diagram.Tags
					.Where(t => t.TagId.HasValue)
					.Select(t => t.TagId.Value)
					.ToList();

				System.Collections.Generic.List<Libraries.Model.Config.C4NodeArticleCandidateModel> candidates;

				// If no tag has an id, for example when the diagram has no tags, the
				// recent-article query is used instead of the tag query.
				if (tagIds.Count > 0)
				{
					// Both queries ask for at most 20 rows. Hidden articles are removed
					// afterwards, so the response can hold fewer than 20.
					candidates = await _nodeArticlesRepository.SelectCandidatesByTagsAsync(tagIds, nodeId, 20);
				}
				else
				{
					// Fallback: return recent candidates when the diagram has no tags
					candidates = await _nodeArticlesRepository.SelectRecentCandidatesAsync(nodeId, 20);
				}

				// Filter out candidates whose article is currently hidden for the caller.
				var hidden = articleManager.GetHiddenByLinks(candidates.Select(c => c.ArticleId), linkAccess.Visibility());
				// Candidates whose ArticleId is in the hidden set are dropped, and the original
				// order is kept.
				candidates = candidates.Where(c => !hidden.Contains(c.ArticleId)).ToList();

				return Ok(candidates);
			}
			catch (Exception exception)
			{
				return EndpointError(exception, "Could not load article candidates for node", nameof(GetCandidates), diagramId, nodeId);
			}
		}

		/// <summary>
		/// Returns false when the diagram has no nodes, so every node id is then reported as not
		/// found.
		/// </summary>
		private static bool NodeBelongsToDiagram(Libraries.Model.Config.C4DiagramModel diagram, int nodeId)
		{
			return diagram.Nodes.Any(n => n.C4DiagramNodeId == nodeId);
		}

		/// <summary>
		/// Builds the error collection with status 404 and wraps it in a NotFound result.
		/// </summary>
		private Microsoft.AspNetCore.Mvc.NotFoundObjectResult DiagramNotFound(int diagramId)
		{
			var apiError = ApiCollectionHelper.GetApiCollection(
				404,
				$"The provided C4 diagram id '{diagramId}' does not match with any of the existing diagrams.");
			return NotFound(apiError);
		}

		/// <summary>
		/// Used when the diagram exists but its node list does not contain nodeId.
		/// </summary>
		private Microsoft.AspNetCore.Mvc.NotFoundObjectResult NodeNotFound(int diagramId, int nodeId)
		{
			var apiError = ApiCollectionHelper.GetApiCollection(
				404,
				$"Node '{nodeId}' does not belong to diagram '{diagramId}'.");
			return NotFound(apiError);
		}

		/// <summary>
		/// Shared by all four actions for unexpected exceptions. Its entityId is optional and logs
		/// as null when it is left out.
		/// </summary>
		private Microsoft.AspNetCore.Mvc.ObjectResult EndpointError(
			Exception ex,
			string message,
			string action,
			int diagramId,
			int? entityId = null)
		{
			// The exception is passed into the error collection, and its log message is taken from
			// that collection.
			var error = ApiCollectionHelper.GetApiCollection(500, message, ex);
			// The placeholder names contain the action name. For example, action "GetArticles"
			// gives "C4NodeArticleLinks_GetArticles_RequestUri", so each action's entries carry
			// their own property names.
			_logger.LogError(ex, "Uri: '{C4NodeArticleLinks_" + action + "_RequestUri}', {C4NodeArticleLinks_" + action + "_ErrorMessage}, C4DiagramId: '{C4DiagramId}', C4EntityId: '{C4EntityId}'",
				HttpContext.GetRequestUriString(),
				error.GetErrorMessageForLog(),
				diagramId,
				entityId);
			return StatusCode(500, error);
		}
	}

	/// <summary>
	/// Request model for adding an article link to a C4 diagram node
	/// </summary>
	public class AddNodeArticleRequest
	{
		/// <summary>
		/// The ID of the article to link to this node
		/// </summary>
		public int ArticleId { get; set; }
	}
}

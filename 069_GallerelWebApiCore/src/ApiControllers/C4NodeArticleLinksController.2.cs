/*
 * Serves HTTP endpoints that list, add and delete links between articles and one node of a C4
 * diagram, and that suggest candidate articles to link. Each action first loads the diagram by id
 * and checks that the node is one of its nodes before it uses the node-article repository, so a
 * wrong diagram or node gives 404. The read actions and the write actions carry different
 * authorization policy strings. SQL Server duplicate-key errors on insert become 409, and
 * constraint errors become 404. Any other exception is logged and returned as 500 through a shared
 * helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.DAL.Config;

namespace Gallerel.WebApiCore.ApiControllers
{
  /// <summary>
  /// The int route constraints make non-numeric diagram or node segments fail route matching
  /// instead of reaching these actions.
  /// </summary>
  [ApiController]
  [Route("api/C4Diagrams/{diagramId:int}/nodes/{nodeId:int}/articles")]
  [ServiceFilter(typeof(WebAPICore.Filters.MapifyFeatureRequiredFilter))]
  [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
  public class C4NodeArticleLinksController : ControllerBase
  {
    private readonly ILogger<C4NodeArticleLinksController> _logger;
    private readonly C4DiagramRepository _diagramRepository;
    private readonly IC4DiagramNodeArticlesRepository _nodeArticlesRepository;

    public C4NodeArticleLinksController(
      ILogger<C4NodeArticleLinksController> logger,
      C4DiagramRepository diagramRepository,
      IC4DiagramNodeArticlesRepository nodeArticlesRepository)
    {
      _logger = logger;
      _diagramRepository = diagramRepository;
      _nodeArticlesRepository = nodeArticlesRepository;
    }

    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [ProducesResponseType(typeof(List<C4NodeArticleLinkModel>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public async Task<ActionResult> GetArticles(int diagramId, int nodeId)
    {
      try
      {
        var diagram = await _diagramRepository.GetByIdAsync(diagramId);

        if (diagram == null)
        {
          return DiagramNotFound(diagramId);
        }

        // The node id is checked against the loaded diagram's own nodes, so a node that exists
        // under a different diagram is reported as not found here and its links are not returned.
        if (!NodeBelongsToDiagram(diagram, nodeId))
        {
          return NodeNotFound(diagramId, nodeId);
        }

        var links = await _nodeArticlesRepository.SelectByC4DiagramNodeIdAsync(nodeId);

        return Ok(links);
      }
      catch (Exception ex)
      {
        return EndpointError(ex, "Could not load article links for node", nameof(GetArticles), diagramId, nodeId);
      }
    }

    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [ProducesResponseType(typeof(C4NodeArticleLinkModel), 201)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 409)]
    [ProducesResponseType(typeof(Error), 500)]
    public async Task<ActionResult> AddArticle(int diagramId, int nodeId, [FromBody] AddNodeArticleRequest data)
    {
      try
      {
        var diagram = await _diagramRepository.GetByIdAsync(diagramId);

        if (diagram == null)
        {
          return DiagramNotFound(diagramId);
        }

        if (!NodeBelongsToDiagram(diagram, nodeId))
        {
          return NodeNotFound(diagramId, nodeId);
        }

        // A new sequential GUID is made for each insert and passed to the repository together with
        // the link.
        var rowGuid = SequentialGuid.NewSequentialGuid();

        var linkId = await _nodeArticlesRepository.InsertAsync(nodeId, data.ArticleId, rowGuid);

        // The node's links are reloaded so the 201 body holds the inserted link as the select
        // returns it, found by the id that InsertAsync returned.
        var links = await _nodeArticlesRepository.SelectByC4DiagramNodeIdAsync(nodeId);
        var link = links.FirstOrDefault(l => l.C4DiagramNodeArticleId == linkId);
        
        // If the reload does not contain the new id, a minimal model is built from the known ids
        // so Created still has a body.
        link ??= new C4NodeArticleLinkModel
        {
          C4DiagramNodeArticleId = linkId,
          C4DiagramNodeId = nodeId,
          ArticleId = data.ArticleId
        };

        // The Location path ends in the new link id, the same segment the DELETE route takes.
        return Created($"/api/C4Diagrams/{diagramId}/nodes/{nodeId}/articles/{linkId}", link);
      }
      catch (SqlException exception) when (exception.Number == 2601 || exception.Number == 2627)
      {
        // In SQL Server, 2601 and 2627 are duplicate-key violations on a unique index or
        // constraint. They are reported as the article already being linked, and they are logged
        // as a warning rather than an error.
        var error = ApiCollectionHelper.GetApiCollection(409, $"Article {data.ArticleId} is already linked to node {nodeId}.");
        _logger.LogWarning(exception, "Duplicate article link: DiagramId={DiagramId}, NodeId={NodeId}, ArticleId={ArticleId}", diagramId, nodeId, data.ArticleId);
        return Conflict(error);
      }
      catch (SqlException exception) when (exception.Number == 547)
      {
        // Error 547 is a SQL Server constraint conflict. It is answered as a missing article with
        // 404 and is not logged.
        return NotFound(ApiCollectionHelper.GetApiCollection(404, $"The article with id '{data.ArticleId}' does not exist."));
      }
      catch (Exception ex)
      {
        return EndpointError(ex, "Could not create article link for node", nameof(AddArticle), diagramId, nodeId);
      }
    }

    [HttpDelete("{linkId:int}")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [ProducesResponseType(204)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public async Task<ActionResult> DeleteArticle(int diagramId, int nodeId, int linkId)
    {
      try
      {
        var diagram = await _diagramRepository.GetByIdAsync(diagramId);

        if (diagram == null)
        {
          return DiagramNotFound(diagramId);
        }

        if (!NodeBelongsToDiagram(diagram, nodeId))
        {
          return NodeNotFound(diagramId, nodeId);
        }

        // The link must appear among this node's links. A link id that belongs to another node
        // therefore returns 404 and is never passed to DeleteAsync.
        var links = await _nodeArticlesRepository.SelectByC4DiagramNodeIdAsync(nodeId);
        var link = links.FirstOrDefault(l => l.C4DiagramNodeArticleId == linkId);

        if (link == null)
        {
          return NotFound(ApiCollectionHelper.GetApiCollection(404, $"Article link '{linkId}' does not exist or does not belong to node '{nodeId}'."));
        }

        // As with insert, a fresh sequential GUID goes with the delete call.
        var rowGuid = SequentialGuid.NewSequentialGuid();

        await _nodeArticlesRepository.DeleteAsync(linkId, rowGuid);

        return NoContent();
      }
      catch (Exception ex)
      {
        // The link id, not the node id, is logged as the entity id for this action.
        return EndpointError(ex, "Could not delete article link from node", nameof(DeleteArticle), diagramId, linkId);
      }
    }

    [HttpGet("candidates")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [ProducesResponseType(typeof(List<C4NodeArticleCandidateModel>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public async Task<ActionResult> GetCandidates(int diagramId, int nodeId)
    {
      try
      {
        var diagram = await _diagramRepository.GetByIdAsync(diagramId);

        if (diagram == null)
        {
          return DiagramNotFound(diagramId);
        }

        if (!NodeBelongsToDiagram(diagram, nodeId))
        {
          return NodeNotFound(diagramId, nodeId);
        }

        // Get tag IDs from diagram
        var tagIds = diagram.ArticleTags
          .Where(t => t.ArticleTagId.HasValue)
          .Select(t => t.ArticleTagId!.Value)
          .ToList();

        List<C4NodeArticleCandidateModel> candidates;

        // Tags with no ArticleTagId are dropped first. For example, tags with ids 5, null and 9
        // give tagIds [5, 9] and use the tag query, while a diagram whose tags are all null, or
        // that has no tags, uses the recent-articles query. Both queries get the node id and a
        // limit of 20.
        if (tagIds.Count > 0)
        {
          // Find articles matching the diagram's tags
          candidates = await _nodeArticlesRepository.SelectCandidatesByTagsAsync(tagIds, nodeId, 20);
        }
        else
        {
          // No tags — fall back to recent articles
          candidates = await _nodeArticlesRepository.SelectRecentCandidatesAsync(nodeId, 20);
        }

        return Ok(candidates);
      }
      catch (Exception ex)
      {
        return EndpointError(ex, "Could not load article candidates for node", nameof(GetCandidates), diagramId, nodeId);
      }
    }

    // ── Helpers ──

    private static bool NodeBelongsToDiagram(C4DiagramModel diagram, int nodeId)
    {
      // A diagram with an empty node list makes every node id fail this check.
      return diagram.Nodes.Any(n => n.C4DiagramNodeId == nodeId);
    }

    private NotFoundObjectResult DiagramNotFound(int diagramId)
    {
      // Shared 404 body for a diagram id that GetByIdAsync did not find.
      return NotFound(ApiCollectionHelper.GetApiCollection(404, $"The provided C4 diagram id '{diagramId}' does not match with any of the existing diagrams."));
    }

    private NotFoundObjectResult NodeNotFound(int diagramId, int nodeId)
    {
      // Shared 404 body for a node id that is not among the diagram's nodes.
      return NotFound(ApiCollectionHelper.GetApiCollection(404, $"Node '{nodeId}' does not belong to diagram '{diagramId}'."));
    }

    private ObjectResult EndpointError(Exception ex, string message, string action, int diagramId, int? entityId = null)
    {
      // The exception is passed to the error collection as well as to the logger, so the 500 body
      // is built with it.
      var error = ApiCollectionHelper.GetApiCollection(500, message, ex);
      // Inside the interpolated string, doubled braces become single literal braces. The action
      // name therefore becomes part of each placeholder name while the logger still sees named
      // placeholders. For action GetArticles, the first one is
      // {C4NodeArticleLinks_GetArticles_RequestUri}.
      _logger.LogError(ex, $"Uri: '{{C4NodeArticleLinks_{action}_RequestUri}}', {{C4NodeArticleLinks_{action}_ErrorMessage}}, C4DiagramId: '{{C4DiagramId}}', C4EntityId: '{{C4EntityId}}'", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog(), diagramId, entityId);
      return StatusCode((int)HttpStatusCode.InternalServerError, error);
    }
  }

  /// <summary>
  /// Body of the add request. Only the article id is read, and it is 0 if the JSON leaves it out.
  /// </summary>
  public class AddNodeArticleRequest
  {
    public int ArticleId { get; set; }
  }
}

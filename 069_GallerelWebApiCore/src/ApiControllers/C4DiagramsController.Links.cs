/*
 * Serves the per-diagram link endpoints and the Mermaid and Sequence exports. Every endpoint first
 * resolves the diagram through ResolveDiagramAsync and answers 404 through DiagramNotFound when
 * that yields null. Link endpoints then read the diagram's stored links from _c4repository and
 * pass them to _linkCandidateService for candidates, validation or classification. The write
 * endpoints create one sequential correlation id per request and hand it to every repository
 * delete and create they issue. Link targets are checked against the user's accessible diagram
 * sets unless the user is an administrator. Any exception is turned into a response by
 * ChildEndpointError, which receives the endpoint name and ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers;

public partial class C4DiagramsController : ControllerBase
{
    #region Link candidate endpoints

    /// <summary>
    /// Returns the link candidates for a diagram, deduplicated by target diagram.
    /// Optional <paramref name="sourceNodeId"/> / <paramref name="sourceBoundaryId"/> scope suggestions to the new link's actual source node or boundary.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(List<C4LinkCandidateModel>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/link-candidates")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> GetLinkCandidates(int id, [FromQuery] int? sourceNodeId = null, [FromQuery] int? sourceBoundaryId = null)
    {
      try
      {
        var diagram = await ResolveDiagramAsync(id);
        if (diagram is null)
        {
          return DiagramNotFound(id);
        }

        // Both optional scope ids are passed through as given, null included, together with the
        // caller's navigation access, so the service decides how they narrow the list.
        var candidates = await _linkCandidateService.GetCandidatesAsync(id, sourceNodeId, sourceBoundaryId, await GetNavigationAccessAsync());

        // The service's list can hold several candidates for the same target diagram, and they are
        // collapsed here so each target appears once.
        return Ok(DeduplicateCandidatesByTarget(candidates));
      }
      catch (Exception ex)
      {
        return ChildEndpointError(ex, "Could not load link candidates for C4 diagram", nameof(GetLinkCandidates), id);
      }
    }

    /// <summary>
    /// Returns the replacement candidates for an existing link, using the link's stored source node,
    /// source boundary and target diagram, deduplicated by target diagram.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(List<C4LinkCandidateModel>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/links/{linkId:int}/replacements")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> GetLinkReplacements(int id, int linkId)
    {
      try
      {
        var diagram = await ResolveDiagramAsync(id);
        if (diagram is null)
        {
          return DiagramNotFound(id);
        }

        var links = await _c4repository.GetLinksForDiagramAsync(id);
        // The link is looked up only among this diagram's own links, so a linkId that belongs to
        // another diagram gets the 404 below instead of reaching the service.
        var link = links.FirstOrDefault(l => l.C4DiagramLinkId == linkId);
        if (link is null)
        {
          return NotFound(ApiCollectionHelper.GetApiCollection(404, $"Link {linkId} not found on diagram {id}"));
        }

        // The argument order differs from GetCandidatesAsync: the stored target diagram id comes
        // before the source boundary id.
        var candidates = await _linkCandidateService.GetReplacementCandidatesAsync(
            id, link.SourceC4DiagramNodeId, link.TargetC4DiagramId, link.SourceC4DiagramBoundaryId, await GetNavigationAccessAsync());

        return Ok(DeduplicateCandidatesByTarget(candidates));
      }
      catch (Exception ex)
      {
        return ChildEndpointError(ex, "Could not load replacement candidates for link", nameof(GetLinkReplacements), id, linkId);
      }
    }

    /// <summary>
    /// Atomically replaces the target diagram, and optionally the link type, of an existing link
    /// while keeping its original source node and boundary. Works for links of any status.
    /// The old link's C4DiagramLinkId is replaced.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(C4DiagramLinkModel))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/links/{linkId:int}/replace")]
    [HttpPut]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.ReadWrite)]
    public async Task<ActionResult> ReplaceLink(int id, int linkId, [FromBody] C4LinkReplaceRequest data)
    {
      // Created before the try so that the delete and the create of one replacement share the same
      // correlation id.
      var correlationId = SequentialGuid.NewSequentialGuid();

      try
      {
        var diagram = await ResolveDiagramAsync(id);
        if (diagram is null)
        {
          return DiagramNotFound(id);
        }

        var links = await _c4repository.GetLinksForDiagramAsync(id);
        var existingLink = links.FirstOrDefault(l => l.C4DiagramLinkId == linkId);
        if (existingLink is null)
        {
          return NotFound(ApiCollectionHelper.GetApiCollection(404, $"Link {linkId} not found on diagram {id}"));
        }

        // Build the new link preserving the source shape, replacing only the target diagram and link type
        var newLink = new C4DiagramLinkModel
        {
          SourceC4DiagramId = id,
          SourceC4DiagramNodeId = existingLink.SourceC4DiagramNodeId,
          SourceC4DiagramBoundaryId = existingLink.SourceC4DiagramBoundaryId,
          TargetC4DiagramId = data.NewTargetDiagramId,
          LinkType = data.NewLinkType ?? existingLink.LinkType,
          IsAutoCreated = false // User-created replacement is not auto-created
        };

        // Validate the new link against the diagram's other links and the readable target diagram
        var existingWithoutOld = links.Where(l => l.C4DiagramLinkId != linkId).ToList();
        // This is null when the new target does not exist or lies in a diagram set the user cannot
        // access, and ValidateLink receives that null as it is.
        var newTargetDiagram = await GetReadableLinkTargetAsync(data.NewTargetDiagramId, diagram);
        // The link being replaced is left out of the comparison set, so the new link is not
        // checked against the link it replaces.
        var validation = _linkCandidateService.ValidateLink(newLink, existingWithoutOld, diagram, newTargetDiagram);

        if (!validation.IsValid)
        {
          // All validation errors are joined with single spaces into one message, for example "A.
          // B." for the two errors "A." and "B.".
          return BadRequest(ApiCollectionHelper.GetApiCollection(400,
              string.Join(" ", validation.Errors)));
        }

        // Perform the atomic replacement in a transaction
        using (var scope = new TransactionScope(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled))
        {
          // Delete the old link
          await _c4repository.DeleteLinkAsync(linkId, correlationId);

          // Create the replacement link
          var createdLinkId = await _c4repository.CreateLinkAsync(newLink, correlationId);
          // The id returned by the repository is written back, so the response carries the new id
          // and the caller must stop using linkId.
          newLink.C4DiagramLinkId = createdLinkId;

          // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction follow the awaits
          // above. If an exception skips this call, disposing the scope aborts the transaction
          // instead of committing it.
          scope.Complete();
        }

        // The returned model shows the resolved LinkType, which is the existing type whenever
        // NewLinkType was null.
        return Ok(newLink);
      }
      catch (Exception ex)
      {
        return ChildEndpointError(ex, "Could not replace link for C4 diagram", nameof(ReplaceLink), id, linkId);
      }
    }
    #endregion

    #region Link helpers

    /// <summary>
    /// Resolves the target diagram of a link, reusing the source diagram when both ids match.
    /// Returns null when the target does not exist or the current user cannot access its diagram set.
    /// </summary>
    private async Task<C4DiagramModel> GetReadableLinkTargetAsync(int targetDiagramId, C4DiagramModel sourceDiagram)
    {
      // A self-link reuses the already loaded source diagram instead of fetching it a second time.
      var target = targetDiagramId == sourceDiagram.C4DiagramId
          ? sourceDiagram
          : await _c4repository.GetByIdAsync(targetDiagramId);

      if (target is null)
      {
        return null;
      }

      // Administrators skip the diagram-set check entirely.
      if (_c4DiagramSetSecurityService.CurrentUserIsAdministrator())
      {
        return target;
      }

      var accessibleDiagramSetIds = await _c4DiagramSetSecurityService.GetAccessibleC4DiagramSetIdsAsync();

      // For example, a target in set 4 is returned only when 4 is among the accessible set ids;
      // otherwise the caller sees the same null as for a missing diagram.
      return accessibleDiagramSetIds.Contains(target.C4DiagramSetId)
          ? target
          : null;
    }

    /// <summary>404 response for a link whose source node or boundary is not on the diagram.</summary>
    private NotFoundObjectResult LinkSourceShapeNotFound(int id)
    {
      return NotFound(ApiCollectionHelper.GetApiCollection(404, $"The link's source node or boundary is not on C4 diagram {id}."));
    }

    /// <summary>
    /// Resolves an existing link's <see cref="C4LinkSourceType"/>: <see cref="C4LinkSourceType.Shape"/>
    /// when the link has a <c>SourceC4DiagramNodeId</c> and an OpenDownwards or OpenUpwards link type,
    /// otherwise <see cref="C4LinkSourceType.Source"/>.
    /// </summary>
    private static C4LinkSourceType ResolveLinkSourceType(C4DiagramLinkModel link)
    {
      var sourceType = link.SourceC4DiagramNodeId.HasValue
          && (link.LinkType == C4DiagramLinkType.OpenDownwards || link.LinkType == C4DiagramLinkType.OpenUpwards)
              ? C4LinkSourceType.Shape
              : C4LinkSourceType.Source;
      return sourceType;
    }

    private static string GetLinkSourceLabel(C4LinkSourceType sourceType)
    {
      return sourceType == C4LinkSourceType.Shape
          ? "shape-bound"
          : "repository-bound";
    }

    private static List<C4LinkCandidateModel> DeduplicateCandidatesByTarget(List<C4LinkCandidateModel> candidates)
    {
      // Within each target the first choice is a Shape source, then the lower RankTier, then the
      // name ignoring case. For example, a Source candidate with tier 1 and a Shape candidate with
      // tier 2 for target 7 leave only the Shape one. The surviving candidates are then ordered by
      // RankTier and name alone.
      return candidates
          .GroupBy(candidate => candidate.TargetDiagramId)
          .Select(group => group
              .OrderBy(candidate => candidate.LinkSourceType == C4LinkSourceType.Shape ? 0 : 1)
              .ThenBy(candidate => candidate.RankTier)
              .ThenBy(candidate => candidate.DiagramName, System.StringComparer.OrdinalIgnoreCase)
              .First())
          .OrderBy(candidate => candidate.RankTier)
          .ThenBy(candidate => candidate.DiagramName, System.StringComparer.OrdinalIgnoreCase)
          .ToList();
    }
    #endregion

    /// <summary>
    /// Permanently deletes all links classified as Invalid (NotAllowed) on the specified C4 diagram.
    /// </summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/links/invalid")]
    [HttpDelete]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.ReadWrite)]
    public async Task<ActionResult> BulkRemoveInvalidLinks(int id)
    {
      // One correlation id covers every delete made by this bulk removal.
      var correlationId = SequentialGuid.NewSequentialGuid();

      try
      {
        var diagram = await ResolveDiagramAsync(id);
        if (diagram is null)
        {
          return DiagramNotFound(id);
        }

        // No transaction wraps the loop, so each delete stands on its own, and a failure partway
        // leaves the earlier deletes in place while the error response reports no count.
        var links = await _c4repository.GetLinksForDiagramAsync(id);
        var removedCount = 0;

        foreach (var link in links)
        {
          C4DiagramModel targetDiagram = null;
          try
          {
            // Each link's target is fetched separately, and any exception is swallowed so that
            // ClassifyLink receives a null target diagram instead of the request failing.
            targetDiagram = await _c4repository.GetByIdAsync(link.TargetC4DiagramId);
          }
          catch {  /* Target may not exist */ }

          // Only the status is used, and the second element of the classification result is
          // discarded.
          var (status, _) = _linkCandidateService.ClassifyLink(link, diagram, targetDiagram);

          // Links with any other status are kept, whether their target was found or not.
          if (status == C4LinkStatus.NotAllowed)
          {
            await _c4repository.DeleteLinkAsync(link.C4DiagramLinkId, correlationId);
            removedCount++;
          }

          targetDiagram = null;
        }

        // RemovedCount is 0 when the diagram has no links or none are classified NotAllowed.
        return Ok(new { RemovedCount = removedCount });
      }
      catch (Exception ex)
      {
        return ChildEndpointError(ex, "Could not bulk-remove invalid links for C4 diagram", nameof(BulkRemoveInvalidLinks), id);
      }
    }

    /// <summary>
    /// Gets the Mermaid C4Context representation of the specified C4 diagram.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(string))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/mermaid")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> GetMermaid(int id)
    {
      try
      {
        var diagram = await ResolveDiagramAsync(id);
        if (diagram is null)
        {
          return DiagramNotFound(id);
        }

        // The Mermaid text is built purely from the resolved diagram model, with no further
        // repository calls.
        var mermaid = C4MermaidGenerator.Generate(diagram);

        // The text is returned as text/plain, so it reaches the client as raw Mermaid rather than
        // as a JSON-quoted string.
        return Content(mermaid, "text/plain");
      }
      catch (Exception ex)
      {
        return ChildEndpointError(ex, "Could not generate Mermaid diagram", nameof(GetMermaid), id);
      }
    }

    /// <summary>
    /// Gets the palette-driven Sequence participants and directed interactions of the specified C4 diagram.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(ApiCollection))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Sequence")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> GetSequence(int id)
    {
      try
      {
        var diagram = await ResolveDiagramAsync(id);
        if (diagram is null)
        {
          return DiagramNotFound(id);
        }

        // The participants and interactions are built from the resolved diagram and wrapped in an
        // ApiCollection, which also receives the current HttpContext.
        return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, C4SequenceBuilder.FromDiagram(diagram)));
      }
      catch (Exception ex)
      {
        // Failures in building the Sequence are reported through the same error path as the other
        // endpoints.
        return ChildEndpointError(ex, "Could not read the diagram's Sequence", nameof(GetSequence), id);
      }
    }
}

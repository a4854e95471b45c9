/*
 * Serves the C4 diagram link and Mermaid endpoints of this controller. Each endpoint first
 * resolves the diagram through ResolveDiagramAsync and returns DiagramNotFound when that yields
 * null. The link endpoints then load the diagram's links and act on one or all of them through
 * _linkCandidateService and _c4repository. ReplaceLink validates a proposed link against the
 * remaining links and swaps it inside a transaction scope. The Mermaid endpoints render text, and
 * GetDynamic first gathers Service ids, log databases and flow data, with every endpoint sending
 * exceptions to ChildEndpointError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Log.Search;

namespace Gallerel.WebApiCore.ApiControllers
{
    public partial class C4DiagramsController : ControllerBase
    {
        /// <summary>
        /// Lists replacement candidates for one link, found from the link's source node, current
        /// target diagram and source boundary, then reduced to one candidate per target diagram.
        /// </summary>
        [ProducesResponseType(typeof(List<C4LinkCandidateModel>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status500InternalServerError)]
        [Route("{id:int}/links/{linkId:int}/replacements")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> GetLinkReplacements(int id, int linkId)
        {
            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                {
                    return DiagramNotFound(id);
                }

                var links = await _c4repository.GetLinksForDiagramAsync(id);
                // The link is searched only among this diagram's links, so a linkId that belongs
                // to another diagram still produces a 404 here.
                var link = links.FirstOrDefault(l => l.C4DiagramLinkId == linkId);

                if (link == null)
                {
                    return NotFound(ApiCollectionHelper.GetApiCollection(
                        (int)System.Net.HttpStatusCode.NotFound,
                        $"Link {linkId} not found on diagram {id}"));
                }

                // The arguments are the diagram id, the link's source node id, its current target
                // diagram id and its source boundary id, in that order.
                var candidates = await _linkCandidateService.GetReplacementCandidatesAsync(
                    id,
                    link.SourceC4DiagramNodeId,
                    link.TargetC4DiagramId,
                    link.SourceC4DiagramBoundaryId);

                // Deduplicate by target diagram — multiple paths to the same diagram produce one result
                var deduplicated = DeduplicateCandidatesByTarget(candidates);

                return Ok(deduplicated);
            }
            catch (Exception exception)
            {
                // Any exception from the lookups or the candidate service ends here, with both
                // route ids passed along for the error response.
                return ChildEndpointError(exception, "Could not load replacement candidates for link", nameof(GetLinkReplacements), id, linkId);
            }
        }

        /// <summary>
        /// Replaces a link by deleting it and creating a new one that keeps the source node and
        /// boundary but points at data.NewTargetDiagramId, so the returned link carries a new id
        /// rather than linkId.
        /// </summary>
        [ProducesResponseType(typeof(C4DiagramLinkModel), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status500InternalServerError)]
        [Route("{id:int}/links/{linkId:int}/replace")]
        [HttpPut]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        public async Task<ActionResult> ReplaceLink(int id, int linkId, [FromBody] C4LinkReplaceRequest data)
        {
            // One correlation id is shared by the delete and the create, so both writes of this
            // replacement carry the same value.
            var correlationId = Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

            try
            {
                // 1. Load current link
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                {
                    return DiagramNotFound(id);
                }

                var links = await _c4repository.GetLinksForDiagramAsync(id);
                var currentLink = links.FirstOrDefault(l => l.C4DiagramLinkId == linkId);

                if (currentLink == null)
                {
                    return NotFound(ApiCollectionHelper.GetApiCollection(
                        (int)System.Net.HttpStatusCode.NotFound,
                        $"Link {linkId} not found on diagram {id}"));
                }

                // 2. Build proposed replacement link — source is always the diagram being edited.
                var newLink = new C4DiagramLinkModel
                {
                    SourceC4DiagramId = id,
                    SourceC4DiagramNodeId = currentLink.SourceC4DiagramNodeId,
                    SourceC4DiagramBoundaryId = currentLink.SourceC4DiagramBoundaryId,
                    TargetC4DiagramId = data.NewTargetDiagramId,
                    LinkType = data.NewLinkType ?? currentLink.LinkType,
                    IsAutoCreated = false,
                };

                // 3. Exclude old link from structural checks
                var existingWithoutOld = links.Where(l => l.C4DiagramLinkId != linkId).ToList();
                // The target diagram is passed to ValidateLink as returned, with no null check in
                // this method.
                var targetDiagram = await _c4repository.GetByIdAsync(data.NewTargetDiagramId);
                // Validation runs against the links minus the one being replaced, so it judges the
                // diagram as it will look after the delete; the link type falls back to the
                // current one when NewLinkType is null.
                var validation = _linkCandidateService.ValidateLink(newLink, existingWithoutOld, diagram, targetDiagram);

                if (!validation.IsValid)
                {
                    // All validation errors are joined with single spaces into one message, and
                    // nothing has been written yet at this point.
                    return BadRequest(ApiCollectionHelper.GetApiCollection(
                        (int)System.Net.HttpStatusCode.BadRequest,
                        string.Join(" ", validation.Errors)));
                }

                // 4. Atomic delete + create
                using (var scope = new System.Transactions.TransactionScope(
                    System.Transactions.TransactionScopeOption.Required,
                    System.Transactions.TransactionScopeAsyncFlowOption.Enabled))
                {
                    // With async flow enabled the ambient transaction follows the awaits; if
                    // either call throws, Complete is skipped and disposing the scope rolls back
                    // work from connections that enlisted, so the old link stays.
                    await _c4repository.DeleteLinkAsync(linkId, correlationId);
                    var newLinkId = await _c4repository.CreateLinkAsync(newLink, correlationId);
                    // The id from CreateLinkAsync is copied onto the model so that the response
                    // shows the stored link's new id.
                    newLink.C4DiagramLinkId = newLinkId;
                    scope.Complete();
                }

                // The response is sent only after the scope has been completed and disposed.
                return Ok(newLink);
            }
            catch (Exception exception)
            {
                return ChildEndpointError(exception, "Could not replace link for C4 diagram", nameof(ReplaceLink), id, linkId);
            }
        }

        /// <summary>Resolves the source type for a link: shape-bound (created from a diagram shape) or repository-bound (manually drawn).</summary>
        private static C4LinkSourceType ResolveLinkSourceType(C4DiagramLinkModel link)
        {
            // Both conditions must hold: a link with a source node but another link type, or a
            // shape link type without a source node, counts as repository-bound.
            var isShapeBound = link.SourceC4DiagramNodeId.HasValue
                && (link.LinkType == C4DiagramLinkType.C4ShapeQuery
                    || link.LinkType == C4DiagramLinkType.C4ShapeRelation);

            return isShapeBound
                ? C4LinkSourceType.ShapeBound
                : C4LinkSourceType.RepositoryBound;
        }

        /// <summary>Returns a human-readable label for the link source type.</summary>
        private static string GetLinkSourceLabel(C4LinkSourceType sourceType)
        {
            // Any value other than ShapeBound gets the repository-bound label.
            return sourceType == C4LinkSourceType.ShapeBound ? "shape-bound" : "repository-bound";
        }

        /// <summary>
        /// Keeps a single candidate per target diagram: shape-bound candidates first, then by lowest tier and name.
        /// </summary>
        private static List<C4LinkCandidateModel> DeduplicateCandidatesByTarget(List<C4LinkCandidateModel> candidates)
        {
            // Example: for target 7, a repository-bound candidate of tier 1 named "A" and a
            // shape-bound candidate of tier 3 named "B" leave only "B", because source type is
            // compared before tier. The final list is sorted by tier and then by name, ignoring
            // case, with source type no longer taking part. An empty input gives an empty list.
            return candidates
                .GroupBy(c => c.TargetDiagramId)
                .Select(group => group
                    .OrderBy(candidate => candidate.LinkSourceType == C4LinkSourceType.ShapeBound ? 0 : 1)
                    .ThenBy(candidate => candidate.RankTier)
                    .ThenBy(candidate => candidate.DiagramName, StringComparer.OrdinalIgnoreCase)
                    .First())
                .OrderBy(candidate => candidate.RankTier)
                .ThenBy(candidate => candidate.DiagramName, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Deletes every link of the diagram that the candidate service classifies as Invalid and
        /// reports how many it removed.
        /// </summary>
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status500InternalServerError)]
        [Route("{id:int}/links/invalid")]
        [HttpDelete]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        public async Task<ActionResult> BulkRemoveInvalidLinks(int id)
        {
            // A single correlation id is used for every delete made by this call.
            var correlationId = Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                {
                    return DiagramNotFound(id);
                }

                var links = await _c4repository.GetLinksForDiagramAsync(id);
                var removedCount = 0;

                // The deletes do not run in a transaction. If a delete throws, the loop stops at
                // the outer catch, earlier deletes remain, and the response is the error result
                // without a count.
                foreach (var link in links)
                {
                    C4DiagramModel targetDiagram = null;

                    // A failure to load the target skips the link and leaves it in place. A missing
                    // target leaves targetDiagram null and ClassifyLink treats the link as Invalid,
                    // so links to deleted diagrams are the ones this endpoint removes.
                    try
                    {
                        targetDiagram = await _c4repository.GetByIdAsync(link.TargetC4DiagramId);
                    }
                    catch
                    {
                        // Target could not be loaded → keep the link
                        continue;
                    }

                    // Only the status is used; the second value of the tuple is discarded.
                    var (status, _) = _linkCandidateService.ClassifyLink(link, diagram, targetDiagram);

                    if (status == C4LinkStatus.Invalid)
                    {
                        // Links with any status other than Invalid are left untouched.
                        await _c4repository.DeleteLinkAsync(link.C4DiagramLinkId, correlationId);
                        removedCount++;
                    }
                }

                // The count is returned as an object with a single removedCount property, which is
                // zero when no link matched or the diagram has no links.
                return Ok(new { removedCount });
            }
            catch (Exception exception)
            {
                return ChildEndpointError(exception, "Could not bulk-remove invalid links for C4 diagram", nameof(BulkRemoveInvalidLinks), id);
            }
        }

        /// <summary>
        /// Returns a Mermaid rendering of the diagram as plain text.
        /// </summary>
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status500InternalServerError)]
        [Route("{id:int}/mermaid")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> GetMermaid(int id)
        {
            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                {
                    return DiagramNotFound(id);
                }

                // The text is built from the resolved diagram alone, without reading its links or
                // any log data.
                var mermaidText = C4MermaidGenerator.Generate(diagram);
                return Content(mermaidText, "text/plain");
            }
            catch (Exception exception)
            {
                return ChildEndpointError(exception, "Could not generate Mermaid diagram", nameof(GetMermaid), id);
            }
        }

        /// <summary>
        /// Builds a dynamic Mermaid diagram from logged flow events of the Services mapped in the
        /// diagram, within the from–to interval.
        /// </summary>
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), StatusCodes.Status500InternalServerError)]
        [Route("{id:int}/dynamic")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> GetDynamic(int id, [FromQuery] DateTime from, [FromQuery] DateTime to, [FromQuery] int? logViewId = default)
        {
            try
            {
                // Equal times are rejected as well, so the interval must have a positive length.
                if (from >= to)
                {
                    var validationEntity = ApiCollectionHelper.GetApiCollection(
                            (int)System.Net.HttpStatusCode.BadRequest,
                            "'from' date must be before 'to' date.");

                    return BadRequest(validationEntity);
                }

                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                {
                    return DiagramNotFound(id);
                }

                // Only Service nodes that carry a repository entity id count, and duplicates are
                // collapsed. For example, three nodes mapped to ids 5, 5 and 9 give the list [5,
                // 9].
                var serviceIds = diagram.Nodes
                    .Where(n => n.RepositoryEntityType == C4NodeEntityType.Service && n.RepositoryEntityId.HasValue)
                    .Select(n => n.RepositoryEntityId.Value)
                    .Distinct()
                    .ToList();

                if (serviceIds.Count == 0)
                {
                    // Missing prerequisites return 200 with an explanatory plain-text message, not
                    // an error status, so clients must read the text to tell these outcomes from a
                    // diagram.
                    return Content(
                        "Dynamic diagram requires mapped Services in this C4 diagram. Add one or more Node elements linked to real Repository Services and try again.",
                        "text/plain");
                }

                // Only log databases that the manager selects for the interval are searched, and a
                // null or empty result also ends the request with a message.
                var logDatabases = _logDatabasesManager.SelectLogDatabasesInInterval(from, to, true);

                if (logDatabases == null || logDatabases.Count == 0)
                {
                    return Content(
                        "No available log databases were found for the selected date range. Expand the date interval or verify log database availability.",
                        "text/plain");
                }

                // The DateTime values are wrapped with a zero offset, so their clock times are
                // read as UTC. A fresh correlation id is used for each search, and only the first
                // page of up to 1000 items is requested.
                var searchParameters = new SearchParameters
                {
                    CorrelationId = Guid.NewGuid(),
                    From = new DateTimeOffset(from, TimeSpan.Zero),
                    To = new DateTimeOffset(to, TimeSpan.Zero),
                    LogDatabases = logDatabases,
                    NumberOfItems = 1000,
                    Page = 1,
                };

                // CancellationToken.None means the search is not cancelled when the client
                // disconnects.
                var services = await _logSearchManager.FlowSearch_ServicesByTransportContractAsync(searchParameters, serviceIds, CancellationToken.None);

                if (services == null || services.Count == 0)
                {
                    return Content(
                        "No flow events were found for Services mapped in this C4 diagram within the selected date range. Dynamic diagrams are built from transport-contract flows tied to those ServiceIds.",
                        "text/plain");
                }

                var mermaidText = C4DynamicMermaidGenerator.Generate(diagram, services);

                // A null, empty or whitespace-only result is treated as no diagram, even though
                // flow data was found.
                if (string.IsNullOrWhiteSpace(mermaidText))
                {
                    return Content(
                        "Flow data was found but no dynamic Mermaid diagram could be generated. Verify the diagram has connected Service participants and retry.",
                        "text/plain");
                }

                return Content(mermaidText, "text/plain");
            }
            catch (Exception exception)
            {
                // Exceptions from the date handling, the log lookups or the generator all end here
                // with only the diagram id.
                return ChildEndpointError(exception, "Could not generate dynamic diagram", nameof(GetDynamic), id);
            }
        }
    }
}

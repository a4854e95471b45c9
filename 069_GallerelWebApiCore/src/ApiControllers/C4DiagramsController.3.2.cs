/*
 * Handles node deletion, logical-node candidate lookup, connector create/update/delete and
 * connector member listing for one C4 diagram, as part of a partial controller. Every action first
 * loads the diagram with ResolveDiagramAsync and returns DiagramNotFound when that yields null.
 * Any exception is turned into an error response by ChildEndpointError, with the route ids passed
 * along for context. Each mutating action creates one sequential correlation GUID and hands it to
 * every repository write it makes. DeleteNode is the most involved path: in Logical mode it
 * spreads one deletion across matching draft diagrams of the same set inside a single
 * TransactionScope, removing connectors and view-mode elements before each node.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// C4 Diagrams REST API Controller.
    /// </summary>
    public partial class C4DiagramsController : ControllerBase
    {
        /// <summary>
        /// Deletes a specific C4Diagram node.
        /// </summary>
        /// <param name="id">The C4Diagram ID.</param>
        /// <param name="nodeId">The node ID.</param>
        [ProducesResponseType(204)]
        [ProducesResponseType(401, Type = typeof(Collection_Json.Error))]
        [ProducesResponseType(404, Type = typeof(Collection_Json.Error))]
        [ProducesResponseType(500, Type = typeof(Collection_Json.Error))]
        [Route("{id:int}/nodes/{nodeId:int}")]
        [HttpDelete]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        public async Task<ActionResult> DeleteNode(int id, int nodeId)
        {
            // One correlation id per request, so every connector and node delete made by this
            // call, possibly across several diagrams, shares the same value.
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                    return DiagramNotFound(id);

                // The node is looked up among the loaded diagram's own Nodes. A node id that
                // exists but belongs to another diagram therefore also ends here as a plain 404
                // with no error body.
                var node = diagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == nodeId);
                if (node == null)
                    return NotFound();

                // Only Logical diagrams are locked outside Draft; other modes skip this check and
                // go straight to the single-diagram delete below. The 409 body carries the
                // bracketed code so callers can tell this case apart from other failures.
                if (diagram.DiagramMode == C4DiagramMode.Logical && diagram.DiagramState != C4DiagramState.Draft)
                {
                    var error = ApiCollectionHelper.GetApiCollection(
                        409,
                        $"[C4_LAYERED_DRAFT_ONLY] Layered structural updates are restricted to Draft diagrams. Diagram '{id}' is currently '{diagram.DiagramState}'.");

                    return Conflict(error);
                }

                // AsyncFlowOption.Enabled lets the ambient transaction follow the awaits below. If
                // an exception or early exit skips Complete, disposal rolls back whatever work
                // enlisted in the scope.
                using (var transaction = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    // Logical mode: the deletion is applied to every draft logical diagram in the
                    // same set that passes HasSameArchitecturalScope against the requested one.
                    if (diagram.DiagramMode == C4DiagramMode.Logical)
                    {
                        var setDiagrams = new List<C4DiagramModel>();
                        // The set listing is used only to filter; each qualifying diagram is
                        // reloaded with GetByIdAsync, and its Nodes and Connectors are read from
                        // that reload. The requested diagram is processed only if it passes this
                        // same filter.
                        var setDiagramEnvelopes = await _c4repository.GetAllAsync(c4DiagramSetId: diagram.C4DiagramSetId);
                        foreach (var setDiagramEnvelope in setDiagramEnvelopes)
                        {
                            if (setDiagramEnvelope.DiagramMode == C4DiagramMode.Logical &&
                                setDiagramEnvelope.DiagramState == C4DiagramState.Draft &&
                                HasSameArchitecturalScope(diagram, setDiagramEnvelope))
                            {
                                var setDiagram = await _c4repository.GetByIdAsync(setDiagramEnvelope.C4DiagramId);
                                if (setDiagram != null)
                                    setDiagrams.Add(setDiagram);
                            }
                        }

                        // A node counts as bound only when it has both a non-None entity type and
                        // an entity id; either one alone is ignored.
                        var hasRepositoryBinding =
                            node.RepositoryEntityType != C4NodeEntityType.None &&
                            node.RepositoryEntityId.HasValue;

                        // Counts nodes bound to the same entity across all collected diagrams,
                        // including the requested node itself. Example: entity 7 appears in three
                        // diagrams, giving a count of 3. An unbound node gets 0.
                        var repositoryCandidateCount = hasRepositoryBinding
                            ? setDiagrams.Sum(setDiagram =>
                                setDiagram.Nodes.Count(n =>
                                    n.RepositoryEntityType == node.RepositoryEntityType &&
                                    n.RepositoryEntityId == node.RepositoryEntityId))
                            : 0;

                        // Alias matching is allowed only for a non-blank alias, and then only when
                        // the node is unbound or its binding is unique (count 0 or 1). With the
                        // count of 3 above, alias matching is off, so only the binding decides
                        // which nodes go.
                        var canUseAliasFallback =
                            !string.IsNullOrWhiteSpace(node.Alias) &&
                            (!hasRepositoryBinding || repositoryCandidateCount <= 1);

                        // Keys have the form "diagramId:nodeId", for example "12:40". The set
                        // keeps the same node from being processed twice within this request.
                        var deletedNodeKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var setDiagram in setDiagrams)
                        {
                            // Matches for one diagram are collected from up to three sources: the
                            // same binding, the same alias compared case-insensitively, and, in
                            // the requested diagram, the requested node itself.
                            var matchingNodes = new List<C4DiagramNodeModel>();

                            if (hasRepositoryBinding)
                            {
                                matchingNodes.AddRange(setDiagram.Nodes.Where(n =>
                                    n.RepositoryEntityType == node.RepositoryEntityType &&
                                    n.RepositoryEntityId == node.RepositoryEntityId));
                            }

                            if (canUseAliasFallback)
                            {
                                matchingNodes.AddRange(setDiagram.Nodes.Where(n =>
                                    string.Equals(n.Alias, node.Alias, StringComparison.OrdinalIgnoreCase)));
                            }

                            // Adding the requested node directly guarantees that it is deleted
                            // from its own diagram, even when it has no binding and a blank alias
                            // so neither rule above selects it.
                            if (setDiagram.C4DiagramId == diagram.C4DiagramId)
                            {
                                var requestedDiagramNode = setDiagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == nodeId);
                                if (requestedDiagramNode != null)
                                    matchingNodes.Add(requestedDiagramNode);
                            }

                            // A node can be picked up by more than one source, such as by binding
                            // and by alias. Grouping by node id keeps the first occurrence so each
                            // node is deleted once.
                            matchingNodes = matchingNodes
                                .GroupBy(n => n.C4DiagramNodeId)
                                .Select(group => group.First())
                                .ToList();

                            foreach (var matchingNode in matchingNodes)
                            {
                                // The key combines diagram and node id, so matching nodes in
                                // different diagrams never collide.
                                var deletedNodeKey = $"{setDiagram.C4DiagramId}:{matchingNode.C4DiagramNodeId}";
                                if (!deletedNodeKeys.Add(deletedNodeKey))
                                    continue;

                                // The connector list is copied with ToList before any delete runs.
                                // Connectors that start or end at the node are removed first, so
                                // none is left pointing at a deleted node.
                                foreach (var connector in setDiagram.Connectors.Where(c =>
                                             c.SourceC4DiagramNodeId == matchingNode.C4DiagramNodeId ||
                                             c.TargetC4DiagramNodeId == matchingNode.C4DiagramNodeId).ToList())
                                {
                                    await _c4repository.DeleteConnectorAsync(connector.C4DiagramConnectorId, correlationId);
                                }

                                // View-mode elements tied to the node are cleared before the node
                                // row itself is deleted.
                                await RemoveViewModeElementsForNodeAsync(setDiagram.C4DiagramId, matchingNode.C4DiagramNodeId);
                                await _nodeRepository.DeleteAsync(matchingNode.C4DiagramNodeId, correlationId);
                            }
                        }
                    }
                    else
                    {
                        // Non-logical modes touch only the requested diagram: its connectors at
                        // either end, its view-mode elements, then the node.
                        foreach (var connector in diagram.Connectors.Where(c =>
                                     c.SourceC4DiagramNodeId == nodeId || c.TargetC4DiagramNodeId == nodeId).ToList())
                        {
                            await _c4repository.DeleteConnectorAsync(connector.C4DiagramConnectorId, correlationId);
                        }

                        await RemoveViewModeElementsForNodeAsync(diagram.C4DiagramId, nodeId);
                        await _nodeRepository.DeleteAsync(nodeId, correlationId);
                    }

                    // Reached only when every delete succeeded; the commit then happens when the
                    // using block disposes the scope.
                    transaction.Complete();
                }

                return NoContent();
            }
            catch (Exception ex)
            {
                // An exception raised inside the using block leaves the scope uncompleted, so any
                // enlisted deletes roll back before the error response is built.
                return ChildEndpointError(ex, "Could not delete node", nameof(DeleteNode), id, nodeId);
            }
        }

        /// <summary>
        /// Gets candidate existing Container containers that can become logical diagram nodes.
        /// </summary>
        /// <param name="id">The target C4Diagram ID.</param>
        /// <param name="filter">Optional alias/name/description filter.</param>
        [ProducesResponseType(200, Type = typeof(List<C4LogicalNodeCandidate>))]
        [ProducesResponseType(401, Type = typeof(Collection_Json.Error))]
        [ProducesResponseType(404, Type = typeof(Collection_Json.Error))]
        [ProducesResponseType(500, Type = typeof(Collection_Json.Error))]
        [Route("{id:int}/nodes/logical-candidates")]
        [ActionName("GetLogicalNodeCandidates")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> GetLogicalNodeCandidates(int id, [FromQuery] string filter = null)
        {
            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                    return DiagramNotFound(id);

                // Candidates are searched across the diagram's whole set, not just this diagram.
                // The optional filter is passed through unchanged, including null.
                var candidates = await _nodeRepository.GetContainerNodesBySetAsync(diagram.C4DiagramSetId, filter);
                return Ok(candidates);
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not search logical node candidates", nameof(GetLogicalNodeCandidates), id);
            }
        }

        /// <summary>
        /// Creates a new C4DiagramConnector.
        /// </summary>
        /// <param name="id">C4Diagrams ID.</param>
        /// <param name="data">The C4Diagram Connector in JSON format.</param>
        [ProducesResponseType(201, Type = typeof(C4DiagramConnectorModel))]
        [ProducesResponseType(400, Type = typeof(Collection_Json.Error))]
        [ProducesResponseType(401, Type = typeof(Collection_Json.Error))]
        [ProducesResponseType(404, Type = typeof(Collection_Json.Error))]
        [ProducesResponseType(500, Type = typeof(Collection_Json.Error))]
        [Route("{id:int}/connectors")]
        [HttpPost]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        public async Task<ActionResult> AddConnector(int id, C4DiagramConnectorModel data)
        {
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                    return DiagramNotFound(id);

                // A non-null string from ValidateConnectorEndpoints means the source or target
                // node is rejected. That message becomes the 400 body.
                var validationError = ValidateConnectorEndpoints(diagram, data.SourceC4DiagramNodeId, data.TargetC4DiagramNodeId);
                if (validationError != null)
                    return BadRequest(ApiCollectionHelper.GetApiCollection(400, validationError));

                // The diagram id from the route overwrites any value in the body, so the connector
                // is always inserted under the addressed diagram.
                data.C4DiagramId = id;
                var result = await _c4repository.InsertConnectorAsync(data, correlationId);

                // The Location header is built from the route id and the id returned by the
                // insert.
                return Created($"/api/C4Diagrams/{id}/connectors/{result.C4DiagramConnectorId}", result);
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not insert connector", nameof(AddConnector), id);
            }
        }

        /// <summary>
        /// Updates an existing C4DiagramConnector.
        /// </summary>
        /// <param name="id">C4Diagrams ID.</param>
        /// <param name="connectorId">Connector ID.</param>
        /// <param name="data">The C4Diagram Connector in JSON format.</param>
        [ProducesResponseType(200, Type = typeof(C4DiagramConnectorModel))]
        [ProducesResponseType(400, Type = typeof(Collection_Json.Error))]
        [ProducesResponseType(401, Type = typeof(Collection_Json.Error))]
        [ProducesResponseType(404, Type = typeof(Collection_Json.Error))]
        [ProducesResponseType(500, Type = typeof(Collection_Json.Error))]
        [Route("{id:int}/connectors/{connectorId:int}")]
        [HttpPut]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        public async Task<ActionResult> EditConnector(int id, int connectorId, C4DiagramConnectorModel data)
        {
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                    return DiagramNotFound(id);

                // The connector must belong to the loaded diagram; an id from another diagram gets
                // ConnectorNotFound.
                if (!diagram.Connectors.Exists(c => c.C4DiagramConnectorId == connectorId))
                    return ConnectorNotFound(id, connectorId);

                // Unlike AddConnector, this call also passes connectorId, so validation knows
                // which existing connector is being replaced.
                var validationError = ValidateConnectorEndpoints(diagram, data.SourceC4DiagramNodeId, data.TargetC4DiagramNodeId, connectorId);
                if (validationError != null)
                    return BadRequest(ApiCollectionHelper.GetApiCollection(400, validationError));

                // Both ids come from the route and override the body, so an update cannot move a
                // connector to another id or diagram.
                data.C4DiagramConnectorId = connectorId;
                data.C4DiagramId = id;
                var result = await _c4repository.UpdateConnectorAsync(data, correlationId);
                return Ok(result);
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not update connector", nameof(EditConnector), id, connectorId);
            }
        }

        /// <summary>
        /// Deletes a specific C4Diagram connector.
        /// </summary>
        /// <param name="id">The C4Diagram ID.</param>
        /// <param name="connectorId">The connector ID.</param>
        [ProducesResponseType(204)]
        [ProducesResponseType(401, Type = typeof(Collection_Json.Error))]
        [ProducesResponseType(404, Type = typeof(Collection_Json.Error))]
        [ProducesResponseType(500, Type = typeof(Collection_Json.Error))]
        [Route("{id:int}/connectors/{connectorId:int}")]
        [HttpDelete]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        public async Task<ActionResult> DeleteConnector(int id, int connectorId)
        {
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                    return DiagramNotFound(id);

                // This membership check keeps a connector of another diagram from being deleted
                // through this diagram's route.
                if (!diagram.Connectors.Exists(c => c.C4DiagramConnectorId == connectorId))
                    return ConnectorNotFound(id, connectorId);

                await _c4repository.DeleteConnectorAsync(connectorId, correlationId);
                return NoContent();
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not delete connector", nameof(DeleteConnector), id, connectorId);
            }
        }

        /// <summary>
        /// Gets stored directional relation members contained by a connector.
        /// </summary>
        /// <param name="id">C4Diagrams ID.</param>
        /// <param name="connectorId">Connector ID.</param>
        [ProducesResponseType(200, Type = typeof(List<C4ViewModeConnectorRelationMemberModel>))]
        [ProducesResponseType(401, Type = typeof(Collection_Json.Error))]
        [ProducesResponseType(404, Type = typeof(Collection_Json.Error))]
        [ProducesResponseType(500, Type = typeof(Collection_Json.Error))]
        [Route("{id:int}/connectors/{connectorId:int}/members")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> GetConnectorMembers(int id, int connectorId)
        {
            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                    return DiagramNotFound(id);

                var connector = diagram.Connectors.Find(c => c.C4DiagramConnectorId == connectorId);
                if (connector == null)
                    return ConnectorNotFound(id, connectorId);

                // Members are every connector in this diagram whose NormalizePair result equals
                // this connector's, compared item by item. The requested connector always
                // qualifies, so the list is never empty here.
                var pair = NormalizePair(connector.SourceC4DiagramNodeId, connector.TargetC4DiagramNodeId);
                var members = diagram.Connectors
                    .Where(c =>
                    {
                        var candidatePair = NormalizePair(c.SourceC4DiagramNodeId, c.TargetC4DiagramNodeId);
                        return candidatePair.Item1 == pair.Item1 &&
                               candidatePair.Item2 == pair.Item2;
                    })
                    .OrderBy(c => c.C4DiagramConnectorId)
                    .Select(ToMemberModel)
                    .ToList();

                return Ok(members);
            }
            catch (Exception ex)
            {
                // Any failure during lookup or mapping is reported with both the diagram id and
                // the connector id.
                return ChildEndpointError(ex, "Could not list connector members", nameof(GetConnectorMembers), id, connectorId);
            }
        }
    }
}

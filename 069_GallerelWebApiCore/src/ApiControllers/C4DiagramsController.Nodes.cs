/*
 * Handles the node and connector child routes of one diagram. Each action first loads the diagram,
 * with its nodes and connectors, through ResolveDiagramAsync and returns a not-found result when
 * it is missing. It then checks the request against that loaded snapshot before calling the node
 * or diagram repository, and any exception is turned into a response by ChildEndpointError. Node
 * deletion runs inside an ambient TransactionScope; for layered drafts it widens to matching nodes
 * in other draft diagrams of the same set and scope. The logical-candidate search needs only the
 * read policy and carries no repository-write attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebAPICore.Filters;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Diagram node editing, deletion, logical-parent, and connector endpoints (NEW-510 / NEW-660).
/// Authorization pattern: GET = Administrator | Repository_A, mutating = Administrator | Repository_M.
/// </summary>
public partial class C4DiagramsController : ControllerBase
{
    // Name holders for the policy strings below, e.g. "Repository_M:Repository_C4DiagramSets".
    private enum Repository { C4DiagramSets }
    private enum RepositoryAccessRight { M, A }

    /// <summary>
    /// Updates editable node metadata and visual placement.
    /// </summary>
    /// <remarks>
    /// Supplied display name and technology values override repository names and technical metadata.
    /// </remarks>
    /// <param name="id">Diagram identifier</param>
    /// <param name="nodeId">Node identifier</param>
    /// <param name="data">Node metadata and optional visual placement to persist</param>
    [ProducesResponseType(typeof(C4DiagramNodeModel), 200)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 400)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [Route("{id:int}/nodes/{nodeId:int}")]
    [HttpPatch]
    [Authorize(
        Policy = "Administrator | " +
                 $"{nameof(Repository)}_{nameof(RepositoryAccessRight.M)}:{nameof(Repository)}_{nameof(Repository.C4DiagramSets)}")]
    [C4RepositoryAccess(C4RepositoryUse.Write)]
    public async Task<ActionResult> UpdateNode(int id, int nodeId, [FromBody] C4DiagramNodeModel data)
    {
        // One sequential GUID per request, passed to every repository write below so that all
        // writes of this edit share the same correlation id.
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            // Resolve the diagram with its owning set's C4RepositoryId so the C4RepositoryAccessRequiredFilter
            // can enforce the per-repository write scope before the body runs.
            var diagram = await ResolveDiagramAsync(id);

            if (diagram == null)
                return DiagramNotFound(id);

            // The node is looked up only in the loaded diagram, so a node id that belongs to
            // another diagram yields 404 here even if that node exists.
            var node = diagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == nodeId);

            if (node == null)
                return NotFound();

            var isComposite = diagram.DiagramMode == C4DiagramMode.Composite;
            // Both the requested and the stored binding go through the same normalization and are
            // compared item by item; when both items match, the binding is unchanged and the rule
            // check below is skipped.
            var requestedReference = NormalizeRequestedBinding((int)data.RepositoryEntityType, data.RepositoryEntityId);
            var currentReference = NormalizeRequestedBinding((int)node.RepositoryEntityType, node.RepositoryEntityId);
            var metadataOnlyUpdate = requestedReference.Item1 == currentReference.Item1
                && requestedReference.Item2 == currentReference.Item2;

            if (!metadataOnlyUpdate)
            {
                // The probe pairs the stored kind and alias with the requested binding, so
                // GetNodeRuleError judges the new binding as it would apply to this node. The
                // display name falls back to the stored one when the request omits it.
                var validationProbe = new C4DiagramNodeModel
                {
                    C4ElementKind = node.C4ElementKind,
                    RepositoryEntityType = data.RepositoryEntityType,
                    RepositoryEntityId = data.RepositoryEntityId,
                    DisplayName = data.DisplayName ?? node.DisplayName,
                    Alias = node.Alias
                };
                var nodeRuleError = GetNodeRuleError(diagram, validationProbe);

                if (nodeRuleError != null)
                    return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, nodeRuleError));
            }

            // From here the node's fields are replaced wholesale from the body, so a field the
            // client leaves null or zero overwrites the stored value. Technology outside composite
            // mode is the only field that keeps its old value when blank.
            node.RepositoryEntityType = data.RepositoryEntityType;
            node.RepositoryEntityId = data.RepositoryEntityId;
            node.DisplayName = data.DisplayName;
            // Override flags are honoured only in composite diagrams; in every other mode they are
            // forced to false whatever the request says.
            node.IsTechnologyOverridden = isComposite && data.IsTechnologyOverridden;

            if (isComposite)
            {
                // Composite Shadow Nodes apply overrides only when the matching toggle is on; otherwise inherit live metadata.
                node.Technology = node.IsTechnologyOverridden ? data.Technology : null;
            }
            else if (!string.IsNullOrWhiteSpace(data.Technology))
            {
                // In non-composite diagrams a null, empty or whitespace Technology leaves the
                // stored value untouched rather than clearing it.
                node.Technology = data.Technology;
            }

            node.Description = data.Description;
            node.LogicalC4DiagramNodeId = data.LogicalC4DiagramNodeId;
            node.IsComponentTypeOverridden = isComposite && data.IsComponentTypeOverridden;

            // Because the flag is always false outside composite mode, the component type is
            // cleared there. For example, a layered diagram given C4ComponentTypeId 7 stores null.
            node.C4ComponentTypeId = node.IsComponentTypeOverridden ? data.C4ComponentTypeId : null;
            node.X = data.X;
            node.Y = data.Y;
            node.Width = data.Width;
            node.Height = data.Height;

            // Enterprise diagram edits mutate stable node rows in place to preserve downstream node and connector references.
            await _nodeRepository.UpdateAsync(node, correlationId);

            // NEW-527: persist Service container type against the underlying Service row when a node edit
            // touches a Service-bound shape with a non-null container type. When ContainerType is null
            // (unspecified), we leave the Service row untouched so callers without the property pass through.
            if (data.C4ContainerType.HasValue && node.RepositoryEntityType == C4NodeEntityType.Service && node.RepositoryEntityId.HasValue)
            {
                // This write targets the bound service row by its RepositoryEntityId rather than
                // the node row, and runs only after the node update has succeeded.
                await _nodeRepository.UpdateServiceC4ContainerTypeAsync(node.RepositoryEntityId.Value,
                    data.C4ContainerType.Value, correlationId);
            }

            // The node list is reloaded so the response reflects what was stored; if the node is
            // not in the reload, the in-memory node is returned instead.
            var nodes = await _nodeRepository.GetByC4DiagramIdAsync(id);
            var refreshedNode = nodes.FirstOrDefault(n => n.C4DiagramNodeId == nodeId);

            return Ok(refreshedNode ?? node);
        }
        catch (Exception ex)
        {
            // Any exception from resolving, validating or writing ends here. Not-found and rule
            // failures have already returned their own results above.
            return ChildEndpointError(ex, "Could not update node", "UpdateNode", id, nodeId);
        }
    }

    /// <summary>
    /// Deletes a node from the diagram and all connectors referencing it.
    /// </summary>
    [ProducesResponseType(204)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [Route("{id:int}/nodes/{nodeId:int}")]
    [HttpDelete]
    [Authorize(
        Policy = "Administrator | " +
                 $"{nameof(Repository)}_{nameof(RepositoryAccessRight.M)}:{nameof(Repository)}_{nameof(Repository.C4DiagramSets)}")]
    [C4RepositoryAccess(C4RepositoryUse.Write)]
    public async Task<ActionResult> DeleteNode(int id, int nodeId)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            // Resolve the diagram with its owning set's C4RepositoryId so the C4RepositoryAccessRequiredFilter
            // can enforce the per-repository write scope before the body runs.
            var diagram = await ResolveDiagramAsync(id);

            if (diagram == null)
                return DiagramNotFound(id);

            // As in UpdateNode, the node must belong to the loaded diagram or the request ends
            // with 404 before anything is deleted.
            var node = diagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == nodeId);

            if (node == null)
                return NotFound();

            // Layered diagrams outside Draft are rejected with 409 before the transaction opens,
            // so no connector or node is touched.
            if (diagram.DiagramMode == C4DiagramMode.Layered && diagram.DiagramState != C4DiagramState.Draft)
            {
                var conflictResponse = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status409Conflict,
                    $"[C4_LAYERED_DRAFT_ONLY] Layered structural updates are restricted to Draft diagrams. Diagram '{id}' is currently '{diagram.DiagramState}'.");

                return Conflict(conflictResponse);
            }

            // Async flow is enabled so the ambient transaction follows the awaits below. Without
            // it the scope would not reach the continuations, and disposing it on another thread
            // throws.
            using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled))
            {
                if (diagram.DiagramMode == C4DiagramMode.Layered)
                {
                    var setDiagrams = new List<C4DiagramModel>();
                    // Only brief records come back for the set. Each one that is layered, in Draft
                    // and shares the initiating diagram's architectural scope is then loaded in
                    // full so that its nodes and connectors can be matched.
                    var setDiagramBriefs = await _c4repository.GetAllAsync(c4DiagramSetId: diagram.C4DiagramSetId);

                    foreach (var setDiagramBrief in setDiagramBriefs)
                    {
                        if (setDiagramBrief.DiagramMode != C4DiagramMode.Layered ||
                            setDiagramBrief.DiagramState != C4DiagramState.Draft ||
                            !HasSameArchitecturalScope(diagram, setDiagramBrief))
                        {
                            continue;
                        }

                        var setDiagram = await _c4repository.GetByIdAsync(setDiagramBrief.C4DiagramId);

                        // A diagram that disappears between the brief list and the full load is
                        // skipped rather than failing the whole delete.
                        if (setDiagram != null)
                            setDiagrams.Add(setDiagram);
                    }

                    // A node counts as bound only when it has both an entity type other than None
                    // and an entity id.
                    var hasRepositoryBinding = node.RepositoryEntityType != C4NodeEntityType.None && node.RepositoryEntityId.HasValue;

                    // Counts how many nodes across all collected drafts share this node's binding,
                    // including the node itself. If a service bound to id 12 sits in three drafts
                    // the count is 3; an unbound node gets 0.
                    var physicalMatchCount = hasRepositoryBinding
                        ? setDiagrams.Sum(setDiagram => setDiagram.Nodes.Count(n =>
                            n.RepositoryEntityType == node.RepositoryEntityType && n.RepositoryEntityId == node.RepositoryEntityId))
                        : 0;

                    // Alias matching is allowed only for a non-blank alias on a node that is
                    // unbound or whose binding occurs at most once. With a count of 3 in the
                    // example above, only binding matches are deleted and the alias is ignored.
                    var canUseAliasFallback = !string.IsNullOrWhiteSpace(node.Alias) && (!hasRepositoryBinding || physicalMatchCount <= 1);

                    // Keys combine diagram id and node id, for example "40:715", so a node reached
                    // more than once is deleted only once.
                    var deletedNodeKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    foreach (var setDiagram in setDiagrams)
                    {
                        var setNodes = new List<C4DiagramNodeModel>();

                        // Nodes in this draft that share the same entity type and id are collected
                        // for deletion.
                        if (hasRepositoryBinding)
                        {
                            setNodes.AddRange(setDiagram.Nodes.Where(n =>
                                n.RepositoryEntityType == node.RepositoryEntityType &&
                                n.RepositoryEntityId == node.RepositoryEntityId));
                        }

                        if (canUseAliasFallback)
                        {
                            // Aliases are compared without regard to case, so "api" and "API"
                            // match.
                            setNodes.AddRange(setDiagram.Nodes.Where(n =>
                                string.Equals(n.Alias, node.Alias, StringComparison.OrdinalIgnoreCase)));
                        }

                        if (setDiagram.C4DiagramId == diagram.C4DiagramId)
                        {
                            // The node the request named is always added from its own diagram,
                            // even when it matches neither by binding nor by alias.
                            var initiatingNode = setDiagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == nodeId);

                            if (initiatingNode != null)
                                setNodes.Add(initiatingNode);
                        }

                        // A node matched both by binding and by alias, or also added as the
                        // initiating node, is reduced to a single entry by node id.
                        var uniqueNodes = setNodes
                            .GroupBy(n => n.C4DiagramNodeId)
                            .Select(group => group.First())
                            .ToList();

                        foreach (var matchingNode in uniqueNodes)
                        {
                            var deletedNodeKey = $"{setDiagram.C4DiagramId}:{matchingNode.C4DiagramNodeId}";

                            if (!deletedNodeKeys.Add(deletedNodeKey))
                                continue;

                            // Connectors are taken from the snapshot loaded before the loop and
                            // deleted before the node, so that none is left pointing at the node
                            // when its row goes.
                            foreach (var connector in setDiagram.Connectors.Where(c =>
                                         c.SourceC4DiagramNodeId == matchingNode.C4DiagramNodeId ||
                                         c.TargetC4DiagramNodeId == matchingNode.C4DiagramNodeId))
                            {
                                await _c4repository.DeleteConnectorAsync(connector.C4DiagramConnectorId, correlationId);
                            }

                            // View state for the node is removed in the same transaction, before
                            // the node row itself.
                            await DeleteViewStateAsync(setDiagram.C4DiagramId, matchingNode.C4DiagramNodeId);

                            await _nodeRepository.DeleteAsync(matchingNode.C4DiagramNodeId, correlationId);
                        }
                    }
                }
                else
                {
                    // Outside layered mode only this diagram is affected: its connectors touching
                    // the node are materialized first, then deleted one by one.
                    var connectors = diagram.Connectors.Where(c => c.SourceC4DiagramNodeId == nodeId || c.TargetC4DiagramNodeId == nodeId).ToList();

                    foreach (var connector in connectors)
                    {
                        await _c4repository.DeleteConnectorAsync(connector.C4DiagramConnectorId, correlationId);
                    }

                    await DeleteViewStateAsync(diagram.C4DiagramId, nodeId);

                    await _nodeRepository.DeleteAsync(nodeId, correlationId);
                }

                // Complete is reached only when every delete has succeeded. An exception skips it,
                // so disposing the scope rolls back whatever enlisted in it.
                transactionScope.Complete();
            }

            // The 204 result is returned only after the scope has been disposed.
            return NoContent();
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, "Could not delete node", "DeleteNode", id, nodeId);
        }
    }

    /// <summary>
    /// Searches container-capable nodes in the diagram's set that can serve as logical parents for
    /// Services and Queues (NEW-664 arch-slice-9).
    /// </summary>
    /// <param name="id">Diagram identifier. Used to resolve the diagram's <c>C4DiagramSetId</c>; does not need to be in Draft state.</param>
    /// <param name="filter">Optional filter text for the candidate search.</param>
    [ProducesResponseType(typeof(List<C4LogicalNodeCandidate>), 200)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [Route("{id:int}/nodes/logical-candidates")]
    [ActionName(nameof(GetLogicalNodeCandidates))]
    [HttpGet]
    [Authorize(
        Policy = "Administrator | " +
                 $"{nameof(Repository)}_{nameof(RepositoryAccessRight.A)}:{nameof(Repository)}_{nameof(Repository.C4DiagramSets)}")]
    public async Task<ActionResult> GetLogicalNodeCandidates(int id, [FromQuery] string filter = null)
    {
        try
        {
            // The diagram is resolved here only to obtain its set id; its mode and state are not
            // checked.
            var diagram = await ResolveDiagramAsync(id);

            if (diagram == null)
                return DiagramNotFound(id);

            // The search runs across the whole set, not just this diagram, and the filter is
            // passed through unchanged, null included.
            var candidates = await _nodeRepository.GetContainerNodesBySetAsync(diagram.C4DiagramSetId, filter);

            return Ok(candidates);
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, "Could not search logical node candidates", "GetLogicalNodeCandidates", id);
        }
    }

    /// <summary>
    /// Inserts a connector between two diagram nodes in the same diagram.
    /// </summary>
    [ProducesResponseType(typeof(C4DiagramConnectorModel), 201)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 400)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [Route("{id:int}/connectors")]
    [HttpPost]
    [Authorize(
        Policy = "Administrator | " +
                 $"{nameof(Repository)}_{nameof(RepositoryAccessRight.M)}:{nameof(Repository)}_{nameof(Repository.C4DiagramSets)}")]
    [C4RepositoryAccess(C4RepositoryUse.Write)]
    public async Task<ActionResult> AddConnector(int id, C4DiagramConnectorModel data)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            // Resolve the diagram with its owning set's C4RepositoryId so the C4RepositoryAccessRequiredFilter
            // can enforce the per-repository write scope before the body runs.
            var diagram = await ResolveDiagramAsync(id);

            if (diagram == null)
                return DiagramNotFound(id);

            // The endpoints are checked against the loaded diagram; a non-null result is the
            // message returned with 400.
            var endpointError = ValidateConnectorEndpoints(diagram, data.SourceC4DiagramNodeId, data.TargetC4DiagramNodeId);

            if (endpointError != null)
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, endpointError));

            // The route id overrides any diagram id in the body, so the connector is always
            // inserted into the diagram named in the URL.
            data.C4DiagramId = id;

            var insertedConnector = await _c4repository.InsertConnectorAsync(data, correlationId);

            // The Location path is built from the id the repository assigned on insert.
            return Created($"/api/C4Diagrams/{id}/connectors/{insertedConnector.C4DiagramConnectorId}", insertedConnector);
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, "Could not insert connector", "AddConnector", id);
        }
    }

    /// <summary>
    /// Updates an existing connector on the diagram.
    /// </summary>
    [ProducesResponseType(typeof(C4DiagramConnectorModel), 200)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 400)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [Route("{id:int}/connectors/{connectorId:int}")]
    [HttpPut]
    [Authorize(
        Policy = "Administrator | " +
                 $"{nameof(Repository)}_{nameof(RepositoryAccessRight.M)}:{nameof(Repository)}_{nameof(Repository.C4DiagramSets)}")]
    [C4RepositoryAccess(C4RepositoryUse.Write)]
    public async Task<ActionResult> EditConnector(int id, int connectorId, C4DiagramConnectorModel data)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            // Resolve the diagram with its owning set's C4RepositoryId so the C4RepositoryAccessRequiredFilter
            // can enforce the per-repository write scope before the body runs.
            var diagram = await ResolveDiagramAsync(id);

            if (diagram == null)
                return DiagramNotFound(id);

            // The connector must already belong to this diagram; an id from another diagram yields
            // the connector-not-found result.
            var existing = diagram.Connectors.Find(c => c.C4DiagramConnectorId == connectorId);

            if (existing == null)
                return ConnectorNotFound(id, connectorId);

            // Unlike AddConnector, the id of the connector being edited is passed to the endpoint
            // check as well.
            var endpointError = ValidateConnectorEndpoints(diagram, data.SourceC4DiagramNodeId, data.TargetC4DiagramNodeId, connectorId);

            if (endpointError != null)
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, endpointError));

            // The route ids override the body, and GenerationSource is copied from the stored
            // connector, so the client cannot change it through this endpoint.
            data.C4DiagramConnectorId = connectorId;
            data.C4DiagramId = id;
            data.GenerationSource = existing.GenerationSource;

            // The repository's updated connector, not the request body, is returned with 200.
            var updatedConnector = await _c4repository.UpdateConnectorAsync(data, correlationId);

            return Ok(updatedConnector);
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, "Could not update connector", "EditConnector", id, connectorId);
        }
    }
}

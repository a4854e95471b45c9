// Cut from C4DiagramsController.Nodes.cs: DeleteNode, which calls DeleteViewStateAsync.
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
}

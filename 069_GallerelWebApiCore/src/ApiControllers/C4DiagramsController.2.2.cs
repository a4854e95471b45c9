/*
 * Partial API controller for C4 diagram boundaries and nodes. Each endpoint loads the diagram with
 * ResolveDiagramAsync and returns DiagramNotFound or NotFound when the diagram or child is
 * missing. It then writes through the boundary or node repository, tagging every write in the
 * request with one sequential correlation id, and hands any exception to ChildEndpointError.
 * Boundary deletion detaches nodes, links and child boundaries inside one TransactionScope before
 * removing the boundary. Private helpers pick a representative node for a boundary, gather lineage
 * node references from sibling diagrams in a set, and normalize or apply a repository binding.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Common.Exceptions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebAPICore.Filters;

namespace Gallerel.WebApiCore.ApiControllers
{
    public partial class C4DiagramsController : ControllerBase
    {
        #region "Private Members"

        /// <summary>
        /// Picks one node to stand for a boundary, returning null when the boundary holds no nodes.
        /// A node bound to a repository entity (type not None and an id present) is preferred,
        /// otherwise the first node in diagram order is used; e.g. nodes A (unbound) then B
        /// (Application, id 5) yields B.
        /// </summary>
        private static C4DiagramNodeModel ResolveBoundaryRepresentativeNode(C4DiagramModel diagram, int boundaryId)
        {
            var boundaryNodes = diagram.Nodes.Where(node => node.C4DiagramBoundaryId == boundaryId).ToList();
            if (boundaryNodes.Count == 0)
            {
                return null;
            }

            var repositoryBoundNode = boundaryNodes.FirstOrDefault(node =>
                node.RepositoryEntityType != C4NodeEntityType.None
                && node.RepositoryEntityId.HasValue);

            return repositoryBoundNode ?? boundaryNodes[0];
        }

        /// <summary>
        /// Collects (diagram id, source node id) pairs for nodes on other diagrams of set
        /// currentSetId whose links target the current diagram. The HashSet drops duplicate pairs,
        /// and an unknown current diagram yields an empty set.
        /// </summary>
        private async Task<HashSet<(int DiagramId, int NodeId)>> ResolveLinkedLineageNodeReferencesAsync(
            int currentDiagramId,
            int currentSetId
        )
        {
            var refs = new HashSet<(int DiagramId, int NodeId)>();
            var currentDiagram = await _c4repository.GetByIdAsync(currentDiagramId);
            if (currentDiagram == null)
            {
                return refs;
            }

            // Only the set id narrows this query; every other filter argument is null or empty,
            // and sorting is by Name.
            var diagrams = await _c4repository.GetAllAsync(
                setOfPackages: null,
                archived: null,
                page: -1,
                pageSize: -1,
                filterArgument: "",
                sortingColumn: "Name",
                readDepth: null,
                userAccountId: null,
                roleIds: null,
                overidingFilters: null,
                customMetaDataFilters: null,
                expandParam: null,
                c4DiagramSetId: currentSetId);

            // A candidate counts only if it is another diagram, in Grouped mode, Committed, and of
            // the same architectural scope; each survivor costs one extra link query.
            foreach (var candidateDiagram in diagrams)
            {
                if (candidateDiagram.C4DiagramId == currentDiagramId)
                {
                    continue;
                }

                if (candidateDiagram.DiagramMode != C4DiagramMode.Grouped)
                {
                    continue;
                }

                if (candidateDiagram.DiagramState != C4DiagramState.Committed)
                {
                    continue;
                }

                if (!HasSameArchitecturalScope(currentDiagram, candidateDiagram))
                {
                    continue;
                }

                var links = await _c4repository.GetLinksForDiagramAsync(candidateDiagram.C4DiagramId);
                foreach (var link in links)
                {
                    // Only links pointing at the current diagram and starting from a node (not
                    // just a boundary) can produce a reference.
                    if (link.TargetC4DiagramId != currentDiagramId)
                    {
                        continue;
                    }

                    if (!link.SourceC4DiagramNodeId.HasValue)
                    {
                        continue;
                    }

                    // Of all link types, only these two mark lineage; other types are ignored even
                    // when they target this diagram.
                    if (link.LinkType == C4DiagramLinkType.DerivedFromLogical
                        || link.LinkType == C4DiagramLinkType.PromotedFromRepository)
                    {
                        refs.Add((candidateDiagram.C4DiagramId, link.SourceC4DiagramNodeId.Value));
                    }
                }
            }

            return refs;
        }

        /// <summary>
        /// Reduces a raw type/id pair to a consistent binding: missing type, missing id, id of zero
        /// or less, an integer with no enum member, or the None member all give (None, null). So
        /// any returned type other than None always carries a positive id, e.g. (type, 0) becomes
        /// (None, null).
        /// </summary>
        private static (C4NodeEntityType EntityType, int? EntityId) NormalizeRequestedBinding(int? requestedType, int? requestedId)
        {
            if (!requestedType.HasValue || !requestedId.HasValue || requestedId <= 0)
            {
                return (C4NodeEntityType.None, null);
            }

            var requestedValue = requestedType.Value;
            if (!Enum.IsDefined(typeof(C4NodeEntityType), requestedValue))
            {
                return (C4NodeEntityType.None, null);
            }

            var normalizedType = (C4NodeEntityType)requestedValue;
            return normalizedType == C4NodeEntityType.None
                ? (C4NodeEntityType.None, null)
                : (normalizedType, requestedId);
        }

        /// <summary>
        /// Applies the repository/library reference to the node while leaving context semantics unchanged.
        /// </summary>
        private static void ApplyRepositoryBinding(C4DiagramNodeModel node, C4NodeEntityType entityType, int? entityId)
        {
            // Type and id are set together so the node never keeps a type from one binding and an
            // id from another.
            node.RepositoryEntityType = entityType;
            node.RepositoryEntityId = entityId;
        }

        #endregion

        #region "Boundaries and Nodes"

        [ProducesResponseType(204)]
        [ProducesResponseType(401, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(404, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(500, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [Route("{id:int}/boundaries/{boundaryId:int}/parent")]
        [HttpPut]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        public async Task<ActionResult> UpdateBoundaryParent(int id, int boundaryId, [FromBody] C4DiagramBoundaryModel data)
        {
            // One id per request, passed to every repository write below so they can be
            // correlated.
            var correlationId = SequentialGuid.NewSequentialGuid();
            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                {
                    return DiagramNotFound(id);
                }

                // The boundary must belong to the routed diagram; a boundary id from another
                // diagram gets 404.
                C4DiagramBoundaryModel? boundary = diagram.Boundaries.FirstOrDefault(b => b.C4DiagramBoundaryId == boundaryId);
                if (boundary == null)
                {
                    return NotFound();
                }

                // Only ParentC4DiagramBoundaryId is read from the body; a null value is passed
                // through as is.
                await _boundaryRepository.UpdateParentAsync(boundaryId, data.ParentC4DiagramBoundaryId, correlationId);
                return NoContent();
            }
            catch (Exception exception)
            {
                // The error helper receives the message, action name and route ids to build the
                // failure response.
                return ChildEndpointError(exception, "Could not update boundary parent", nameof(UpdateBoundaryParent), id, boundaryId);
            }
        }

        [ProducesResponseType(204)]
        [ProducesResponseType(401, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(404, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(500, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [Route("{id:int}/boundaries/{boundaryId:int}")]
        [HttpDelete]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        public async Task<ActionResult> DeleteBoundary(int id, int boundaryId)
        {
            var correlationId = SequentialGuid.NewSequentialGuid();
            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                {
                    return DiagramNotFound(id);
                }

                C4DiagramBoundaryModel? boundary = diagram.Boundaries.FirstOrDefault(existingBoundary =>
                    existingBoundary.C4DiagramBoundaryId == boundaryId);
                if (boundary == null)
                {
                    return NotFound();
                }

                // Async flow is enabled so the ambient transaction follows the awaits below; if
                // anything throws before Complete, the scope is disposed without committing.
                using (var transactionScope = new System.Transactions.TransactionScope(
                           System.Transactions.TransactionScopeOption.Required,
                           System.Transactions.TransactionScopeAsyncFlowOption.Enabled))
                {
                    // Links whose source is the boundary are removed first; links merely targeting
                    // it are left alone.
                    var links = await _c4repository.GetLinksForDiagramAsync(id);
                    foreach (var link in links.Where(link => link.SourceC4DiagramBoundaryId == boundaryId))
                    {
                        await _c4repository.DeleteLinkAsync(link.C4DiagramLinkId, correlationId);
                    }

                    // Contained nodes are kept and detached (boundary set to null), not deleted.
                    foreach (var node in diagram.Nodes.Where(n => n.C4DiagramBoundaryId == boundaryId))
                    {
                        node.C4DiagramBoundaryId = null;
                        await _nodeRepository.UpdateAsync(node, correlationId);
                    }

                    // Children are lifted to the deleted boundary's parent: boundary 7 with parent
                    // 3 and children 8 and 9 leaves 8 and 9 under 3; if 7 had no parent they
                    // become top level.
                    foreach (var childBoundary in diagram.Boundaries.Where(b => b.ParentC4DiagramBoundaryId == boundaryId))
                    {
                        childBoundary.ParentC4DiagramBoundaryId = boundary.ParentC4DiagramBoundaryId;
                        await _boundaryRepository.UpdateAsync(childBoundary, correlationId);
                    }

                    // Deleted last, once no link, node or child boundary still refers to it.
                    await _boundaryRepository.DeleteAsync(boundaryId, correlationId);
                    transactionScope.Complete();
                }

                return NoContent();
            }
            catch (Exception exception)
            {
                return ChildEndpointError(exception, "Could not delete boundary", nameof(DeleteBoundary), id, boundaryId);
            }
        }

        [ProducesResponseType(201, Type = typeof(C4DiagramNodeModel))]
        [ProducesResponseType(401, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(404, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(500, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [Route("{id:int}/nodes")]
        [HttpPost]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        public async Task<ActionResult> AddNode(int id, C4DiagramNodeModel data)
        {
            var correlationId = SequentialGuid.NewSequentialGuid();
            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                {
                    return DiagramNotFound(id);
                }

                // The routed diagram id wins over any diagram id in the body.
                data.C4DiagramId = id;
                // Default C4 properties are seeded before the insert so they are stored with the
                // row.
                SeedNodeC4Properties(data);
                var nodeId = await _nodeRepository.InsertAsync(data, correlationId);
                data.C4DiagramNodeId = nodeId;

                // A blank alias is filled after the insert because it needs the generated id (id
                // 42 gives "node_42"), which costs a second write outside any transaction.
                if (string.IsNullOrWhiteSpace(data.Alias))
                {
                    data.Alias = $"node_{nodeId}";
                    await _nodeRepository.UpdateAsync(data, correlationId);
                }

                // The location header points at the new node under its diagram.
                return Created($"/api/C4Diagrams/{id}/nodes/{nodeId}", data);
            }
            catch (Exception exception)
            {
                return ChildEndpointError(exception, "Could not insert node", nameof(AddNode), id);
            }
        }

        [ProducesResponseType(204)]
        [ProducesResponseType(401, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(404, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(500, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [Route("{id:int}/nodes/{nodeId:int}/boundary")]
        [HttpPut]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        public async Task<ActionResult> UpdateNodeBoundary(int id, int nodeId, [FromBody] C4DiagramNodeModel data)
        {
            var correlationId = SequentialGuid.NewSequentialGuid();
            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                {
                    return DiagramNotFound(id);
                }

                // The node must belong to the routed diagram, otherwise 404.
                var node = diagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == nodeId);
                if (node == null)
                {
                    return NotFound();
                }

                // The body's boundary id is stored unchanged; null takes the node out of any
                // boundary.
                node.C4DiagramBoundaryId = data.C4DiagramBoundaryId;
                await _nodeRepository.UpdateAsync(node, correlationId);
                return NoContent();
            }
            catch (Exception exception)
            {
                return ChildEndpointError(exception, "Could not update node boundary", nameof(UpdateNodeBoundary), id, nodeId);
            }
        }

        [ProducesResponseType(200, Type = typeof(C4DiagramNodeModel))]
        [ProducesResponseType(401, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(404, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(500, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [Route("{id:int}/nodes/{nodeId:int}")]
        [HttpPatch]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        public async Task<ActionResult> UpdateNode(int id, int nodeId, [FromBody] C4DiagramNodeModel data)
        {
            var correlationId = SequentialGuid.NewSequentialGuid();
            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                {
                    return DiagramNotFound(id);
                }

                var node = diagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == nodeId);
                if (node == null)
                {
                    return NotFound();
                }

                // Context mode decides whether the technology and component-type overrides are
                // honoured.
                var isContext = diagram.DiagramMode == C4DiagramMode.Context;

                // These fields are copied from the body as sent, including null values.
                node.RepositoryEntityType = data.RepositoryEntityType;
                node.RepositoryEntityId = data.RepositoryEntityId;
                node.DisplayName = data.DisplayName;
                // In Context mode the flag comes from the body and Technology is kept only when
                // overridden, else cleared to null. In other modes the flag is always false and
                // Technology changes only when the body gives a non-blank value, e.g. an empty
                // string leaves the stored value.
                node.IsTechnologyOverridden = isContext && data.IsTechnologyOverridden;
                if (isContext)
                {
                    node.Technology = node.IsTechnologyOverridden ? data.Technology : null;
                }
                else if (!string.IsNullOrWhiteSpace(data.Technology))
                {
                    node.Technology = data.Technology;
                }
                node.Description = data.Description;
                node.LogicalC4DiagramNodeId = data.LogicalC4DiagramNodeId;
                // Outside Context mode the override flag is false, so C4ComponentTypeId is always
                // cleared there.
                node.IsComponentTypeOverridden = isContext && data.IsComponentTypeOverridden;
                node.C4ComponentTypeId = node.IsComponentTypeOverridden ? data.C4ComponentTypeId : null;
                node.X = data.X;
                node.Y = data.Y;
                node.Width = data.Width;
                node.Height = data.Height;

                await _nodeRepository.UpdateAsync(node, correlationId);

                // The container type is written to the referenced application entity, not the
                // node, and only when the node is bound to an Application with an id.
                if (data.C4ContainerType.HasValue
                    && node.RepositoryEntityType == C4NodeEntityType.Application
                    && node.RepositoryEntityId.HasValue)
                {
                    await _nodeRepository.UpdateServiceC4ContainerTypeAsync(
                        node.RepositoryEntityId.Value,
                        data.C4ContainerType.Value,
                        correlationId);
                }

                // The node list is reloaded so the response reflects stored values; the in-memory
                // node is returned if the reload does not find it.
                var savedNodes = await _nodeRepository.GetByC4DiagramIdAsync(id);
                var savedNode = savedNodes.FirstOrDefault(n => n.C4DiagramNodeId == nodeId);
                return Ok(savedNode ?? node);
            }
            catch (Exception exception)
            {
                return ChildEndpointError(exception, "Could not update node", nameof(UpdateNode), id, nodeId);
            }
        }

        #endregion
    }
}

/*
 * Partial controller actions that edit the boundaries and nodes of one existing diagram. Each
 * action makes a correlation id, loads the diagram with ResolveDiagramAsync and answers not-found
 * when the diagram or the addressed child is missing. Any exception is turned into an error
 * response by ChildEndpointError. EditBoundary and AddNode check input against C4ModelRules
 * through private helpers, which all first pass the requested entity binding through
 * NormalizeRequestedBinding. DeleteBoundary detaches links, nodes and child boundaries inside one
 * ambient transaction before it removes the boundary. AddNode inserts first and then back-fills an
 * alias that needs the generated id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.WebAPICore.Filters;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;

namespace Gallerel.WebApiCore.ApiControllers
{
    public partial class C4DiagramsController : ControllerBase
    {
        /// <summary>Updates the domain and business organisation value for an existing boundary.</summary>
        [ProducesResponseType(200, Type = typeof(C4DiagramBoundaryModel))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/boundaries/{boundaryId:int}")]
        [HttpPut]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        [C4RepositoryAccess(C4RepositoryUse.Manage)]
        public async Task<ActionResult> EditBoundary(int id, int boundaryId, C4DiagramBoundaryModel data)
        {
            // One id per request, made before the try block, so every repository write in the
            // request carries the same correlation value.
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                var diagram = await ResolveDiagramAsync(id);

                if (diagram is null)
                {
                    return DiagramNotFound(id);
                }

                // Only Layered diagrams outside Draft are rejected, with a 409 naming the diagram
                // id and its current state; Standard diagrams pass in any state.
                if (diagram.DiagramMode == C4DiagramMode.Layered && diagram.DiagramState != C4DiagramState.Draft)
                {
                    var layeredLifecycle = ApiCollectionHelper.GetApiCollection(
                        (int)System.Net.HttpStatusCode.Conflict,
                        "[C4_LAYERED_DRAFT_ONLY] Layered structural updates are restricted to Draft diagrams. " +
                        $"Diagram '{id}' is currently '{diagram.DiagramState}'.");

                    return Conflict(layeredLifecycle);
                }

                var isStandardMode = diagram.DiagramMode == C4DiagramMode.Standard;
                // The override flag is forced to false in any mode but Standard, whatever the
                // client sent.
                data.IsComponentTypeOverridden = isStandardMode && data.IsComponentTypeOverridden;

                // Without an override no component type id is kept, so a stale value from the
                // client is not stored.
                if (!data.IsComponentTypeOverridden)
                {
                    data.C4ComponentTypeId = null;
                }

                // A boundary id that is not in this diagram returns 404 before any rule check or
                // save.
                var existingBoundary = diagram.Boundaries.FirstOrDefault(b => b.C4DiagramBoundaryId == boundaryId);
                if (existingBoundary is null)
                {
                    return NotFound();
                }

                if (existingBoundary is not null)
                {
                    // The subject flag always comes from the stored boundary, so the subject rule
                    // check below uses the stored value, not the client's.
                    data.IsSubjectBoundary = existingBoundary.IsSubjectBoundary;
                }

                bool typeChanged;
                // Starts true so that a changed binding always runs the general rule check.
                var domainChanged = true;
                string boundaryError;

                if (existingBoundary is null)
                {
                    typeChanged = true;
                }
                else
                {
                    // Both bindings are normalised before comparing. A defined type with id 0 and
                    // a null type with a null id both become (Unknown, null), so changing one into
                    // the other does not count as a change.
                    var existingBinding = NormalizeRequestedBinding(existingBoundary.RepositoryEntityType, existingBoundary.RepositoryEntityId);
                    var patchedBinding = NormalizeRequestedBinding(data.RepositoryEntityType, data.RepositoryEntityId);
                    typeChanged = existingBinding.EntityType != patchedBinding.EntityType
                                  || existingBinding.EntityId != patchedBinding.EntityId;
                }

                // A missing stored boundary has already returned 404 above.
                if (!typeChanged)
                {
                    // With the binding unchanged, the general rule check runs only if the boundary
                    // type or the domain differs from the stored values.
                    domainChanged = existingBoundary!.BoundaryType != data.BoundaryType ||
                                    existingBoundary.DomainId != data.DomainId;
                }

                // A changed binding keeps domainChanged true, so the general check runs first. The
                // subject check then runs only if that check found no error and the binding
                // changed.
                boundaryError = domainChanged
                    ? GetBoundaryRuleError(diagram, data)
                    : null;

                boundaryError ??= typeChanged
                    ? GetSubjectBoundaryRuleError(diagram, data)
                    : null;

                if (boundaryError is not null)
                {
                    return BadRequest(ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.BadRequest, boundaryError));
                }

                // Ids from the route overwrite any ids in the body, so the save targets the
                // boundary named in the URL.
                data.C4DiagramBoundaryId = boundaryId;
                data.C4DiagramId = id;

                // typeChanged tells the lineage manager whether the entity binding moved.
                await _boundaryLineageManager.SaveAsync(diagram, data, typeChanged, correlationId);

                return Ok(data);
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not update boundary", nameof(EditBoundary), id, boundaryId);
            }
        }

        /// <summary>
        /// Returns null when the boundary is valid. The rules see only whether a domain is set, not
        /// which one, plus the normalised entity type.
        /// </summary>
        private static string GetBoundaryRuleError(C4DiagramModel diagram, C4DiagramBoundaryModel boundary)
        {
            var binding = NormalizeRequestedBinding(boundary.RepositoryEntityType, boundary.RepositoryEntityId);

            return C4ModelRules.GetBoundaryError(
                diagram.DiagramType,
                (C4BoundaryType)boundary.BoundaryType,
                boundary.DomainId is not null,
                binding.EntityType,
                boundary.DisplayName);
        }

        /// <summary>
        /// The subject binding rule applies only to boundaries that C4ModelRules counts as derived
        /// subject boundaries; any other boundary yields null.
        /// </summary>
        private static string GetSubjectBoundaryRuleError(C4DiagramModel diagram, C4DiagramBoundaryModel boundary)
        {
            if (!C4ModelRules.IsDerivedSubjectBoundary(diagram.DiagramType, (C4BoundaryType)boundary.BoundaryType, boundary.IsSubjectBoundary))
            {
                return null;
            }

            var binding = NormalizeRequestedBinding(boundary.RepositoryEntityType, boundary.RepositoryEntityId);

            // Compares the diagram's scope and subject entities with the boundary's normalised
            // binding.
            return C4ModelRules.GetSubjectBoundaryBindingError(
                diagram.DiagramType,
                diagram.ScopeEntityType,
                diagram.ScopeEntityId,
                diagram.SubjectEntityType,
                diagram.SubjectEntityId,
                binding.EntityType,
                binding.EntityId,
                boundary.DisplayName);
        }

        private static string GetNodeRuleError(C4DiagramModel diagram, C4DiagramNodeModel node)
        {
            // The node's entity type is cast to int so it goes through the same normalisation as a
            // boundary binding.
            var binding = NormalizeRequestedBinding(
                ((int)node.RepositoryEntityType),
                node.RepositoryEntityId);

            return C4ModelRules.GetNodeError(
                diagram.DiagramType,
                node.C4ElementKind,
                binding.EntityType,
                node.DisplayName ?? node.Alias);
        }

        /// <summary>
        /// Returns (Unknown, null) when the type or id is missing, the id is zero or negative, the
        /// type is not a defined enum value, or the type is Unknown. Otherwise both values are
        /// kept: a defined, known type with id 5 stays as it is, and the same type with id -1
        /// becomes (Unknown, null).
        /// </summary>
        private static (C4NodeEntityType EntityType, int? EntityId) NormalizeRequestedBinding(int? requestedType, int? requestedId)
        {
            if (requestedType is null || requestedId is null or <= 0)
            {
                return (C4NodeEntityType.Unknown, null);
            }

            var mappedType = requestedType.Value;
            // Guards against integers that would cast to an enum value with no name.
            if (!Enum.IsDefined(typeof(C4NodeEntityType), mappedType))
            {
                return (C4NodeEntityType.Unknown, null);
            }

            var entityType = (C4NodeEntityType)mappedType;
            return entityType == C4NodeEntityType.Unknown
                ? (C4NodeEntityType.Unknown, null)
                : (entityType, requestedId);
        }

        /// <summary>Moves an existing boundary under another parent boundary.</summary>
        [ProducesResponseType(204)]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/boundaries/{boundaryId:int}/parent")]
        [HttpPut]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        [C4RepositoryAccess(C4RepositoryUse.Manage)]
        public async Task<ActionResult> UpdateBoundaryParent(int id, int boundaryId, [FromBody] C4DiagramBoundaryModel data)
        {
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                var diagram = await ResolveDiagramAsync(id);

                if (diagram is null)
                {
                    return DiagramNotFound(id);
                }

                // The boundary must belong to this diagram; a miss gives a bare 404 rather than
                // the diagram-not-found response.
                var boundary = diagram.Boundaries.FirstOrDefault(b => b.C4DiagramBoundaryId == boundaryId);

                if (boundary is null)
                {
                    return NotFound();
                }

                // Only the parent id is read from the body; the other fields of the model are
                // ignored.
                await _boundaryRepository.UpdateParentAsync(boundaryId, data.ParentC4DiagramBoundaryId, correlationId);

                return NoContent();
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not update boundary parent", nameof(UpdateBoundaryParent), id, boundaryId);
            }
        }

        /// <summary>Deletes an existing boundary directly from the Architecture Diagram.</summary>
        [ProducesResponseType(204)]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/boundaries/{boundaryId:int}")]
        [HttpDelete]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        [C4RepositoryAccess(C4RepositoryUse.Manage)]
        public async Task<ActionResult> DeleteBoundary(int id, int boundaryId)
        {
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                var diagram = await ResolveDiagramAsync(id);

                if (diagram is null)
                {
                    return DiagramNotFound(id);
                }

                var boundary = diagram.Boundaries.FirstOrDefault(b => b.C4DiagramBoundaryId == boundaryId);
                if (boundary is null)
                {
                    return NotFound();
                }

                // Async flow is enabled so that the awaited repository calls after each await
                // still see the same ambient transaction. If Complete is not reached, disposing
                // the scope rolls every step back.
                using (var transaction = new TransactionScope(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled))
                {
                    var links = await _c4repository.GetLinksForDiagramAsync(id);
                    // Only links whose source is this boundary are deleted.
                    foreach (var link in links.Where(link => link.SourceC4DiagramBoundaryId == boundaryId))
                    {
                        await _c4repository.DeleteLinkAsync(link.C4DiagramLinkId, correlationId);
                    }

                    // Nodes inside the boundary are kept but taken out of any boundary.
                    foreach (var node in diagram.Nodes.Where(n => n.C4DiagramBoundaryId == boundaryId))
                    {
                        node.C4DiagramBoundaryId = null;
                        await _nodeRepository.UpdateAsync(node, correlationId);
                    }

                    // Child boundaries move up one level. With A containing B and B containing C,
                    // deleting B leaves C under A; if B had no parent, C gets none.
                    foreach (var childBoundary in diagram.Boundaries.Where(b => b.ParentC4DiagramBoundaryId == boundaryId))
                    {
                        childBoundary.ParentC4DiagramBoundaryId = boundary.ParentC4DiagramBoundaryId;
                        await _boundaryRepository.UpdateAsync(childBoundary, correlationId);
                    }

                    // The boundary is removed last, after every reference to it has been cleared.
                    await _boundaryRepository.DeleteAsync(boundaryId, correlationId);
                    // Marks the scope to commit; an exception in any earlier step skips this, and
                    // the whole delete is rolled back.
                    transaction.Complete();
                }

                return NoContent();
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not delete boundary", nameof(DeleteBoundary), id, boundaryId);
            }
        }

        /// <summary>Creates a new node in the Architecture Diagram.</summary>
        [ProducesResponseType(201, Type = typeof(C4DiagramNodeModel))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/nodes")]
        [HttpPost]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        [C4RepositoryAccess(C4RepositoryUse.Manage)]
        public async Task<ActionResult> AddNode(int id, C4DiagramNodeModel data)
        {
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                var diagram = await ResolveDiagramAsync(id);

                if (diagram is null)
                {
                    return DiagramNotFound(id);
                }

                // The diagram id from the route overrides the body before validation and insert.
                data.C4DiagramId = id;
                // Nodes are validated before anything is written, so a rule error leaves the store
                // untouched.
                var nodeError = GetNodeRuleError(diagram, data);

                if (nodeError is not null)
                {
                    return BadRequest(ApiCollectionHelper.GetApiCollection((int)System.Net.HttpStatusCode.BadRequest, nodeError));
                }

                SeedNodeC4Properties(data);
                // The insert returns the generated node id, which is copied back into the response
                // model.
                var nodeId = await _nodeRepository.InsertAsync(data, correlationId);
                data.C4DiagramNodeId = nodeId;

                // A blank alias becomes node_ plus the new id; id 42 gives node_42. It needs a
                // second update because the id exists only after the insert.
                if (string.IsNullOrWhiteSpace(data.Alias))
                {
                    data.Alias = $"node_{nodeId}";
                    await _nodeRepository.UpdateAsync(data, correlationId);
                }

                // Answers 201 with the new node's path and the saved model, including the alias
                // filled in above.
                return Created($"/api/C4Diagrams/{id}/nodes/{nodeId}", data);
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not insert node", nameof(AddNode), id);
            }
        }

        /// <summary>Updates Domain scope for an existing Architecture Diagram node.</summary>
        [ProducesResponseType(204)]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/nodes/{nodeId:int}/boundary")]
        [HttpPut]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        [C4RepositoryAccess(C4RepositoryUse.Manage)]
        public async Task<ActionResult> UpdateNodeBoundary(int id, int nodeId, [FromBody] C4DiagramNodeModel data)
        {
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                var diagram = await ResolveDiagramAsync(id);

                if (diagram is null)
                {
                    return DiagramNotFound(id);
                }

                var node = diagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == nodeId);

                if (node is null)
                {
                    return NotFound();
                }

                // Only the boundary id is taken from the body; a null value moves the node out of
                // any boundary.
                node.C4DiagramBoundaryId = data.C4DiagramBoundaryId;

                await _nodeRepository.UpdateAsync(node, correlationId);

                return NoContent();
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not update node boundary", nameof(UpdateNodeBoundary), id, nodeId);
            }
        }
    }
}

/*
 * Clones a C4 diagram within its own diagram set. The Clone action loads the source, picks the
 * clone's state and a name that is free in the set, and can refuse a second Active diagram. It
 * then copies the diagram row, its boundaries, nodes and connectors inside one transaction.
 * Children are inserted in dependency order (boundaries, then nodes, then connectors), and each
 * pass records old-ID to new-ID pairs that later passes use to point references at the copy. After
 * commit the clone is read back and returned in a 201 response.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Models;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Api controller for the Gallerel endpoint <see cref="C4DiagramModel"/>s.
/// </summary>
[ApiController]
[Route("api/C4Diagrams")]
[ServiceFilter(typeof(MapifyFeatureRequiredFilter))]
[ServiceFilter(typeof(C4DiagramAccessRequiredFilter))]
[ServiceFilter(typeof(C4DiagramExportCacheFilter))]
[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
public partial class C4DiagramsController : ControllerBase
{
    /// <summary>
    /// Clones an existing diagram as a new draft with a new name.
    /// </summary>
    [HttpPost("{id}/clone")]
    public async Task<ActionResult<ApiCollection>> Clone(int id, ItemName data, C4DiagramState? diagramState = null)
    {
        // Created once per request, before any work, and the same value is passed to every insert
        // below.
        var sequentialGuid = SequentialGuid.NewSequentialGuid();

        try
        {
            // A null result ends the request through DiagramNotFound before any name check or
            // write happens.
            C4DiagramModel source = await ResolveDiagramAsync(id);
            if (source is null)
            {
                return DiagramNotFound(id);
            }

            // Determine target state for the clone.
            // If the caller explicitly provides a state, honor it.
            // Otherwise, interactive clone of an Active diagram defaults to Draft.
            var resolvedState = diagramState ??
                (source.DiagramState == C4DiagramState.Active
                    ? C4DiagramState.Draft
                    : null);

            // Resolve a valid name for the clone.
            // Step 1: Strip any existing state prefix so we derive the clean friendly name.
            var cleanSourceName = Regex.Replace(source.Name, @"^\[(Draft|Active|Deleted|Archived)\]\s*", string.Empty, RegexOptions.IgnoreCase);

            // Step 2: If the caller provided a name, sanitize it and validate uniqueness.
            var hasProvidedName = !string.IsNullOrWhiteSpace(data?.Name);

            // data is known to be non-null here, because hasProvidedName is only true when
            // data?.Name has non-whitespace text. Trimming means " Payments " is checked and
            // stored as "Payments".
            string providedName = hasProvidedName ? data.Name.Trim() : null;

            // An explicit name always wins. Otherwise, for a source named "[Active] Payments" with
            // no state argument, resolvedState is Draft and the base becomes "[Draft] Payments".
            // For a Draft source with no state argument, resolvedState is null and the base
            // becomes "[Draft] Payments (Copy)", built from the unstripped source name.
            var baseName = providedName ?? resolvedState switch
            {
                C4DiagramState.Draft => $"[Draft] {cleanSourceName}",
                C4DiagramState.Active => $"[Active] {cleanSourceName}",
                _ => $"{source.Name} (Copy)"
            };

            // Holds the name the clone will get, whether that is the base itself or a suffixed
            // variant found below.
            var availableName = baseName;

            // Availability is checked only against the source's diagram set.
            var isAvailable = await IsDiagramNameAvailableInternalAsync(availableName, null, source.C4DiagramSetId);

            if (!isAvailable)
            {
                // When the user explicitly provides a name, fail on conflict.
                if (hasProvidedName)
                {
                    // A name the caller chose is never altered. A clash returns 400 with a
                    // field-level error instead of falling through to suffixing.
                    var conflictResult = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(
                        StatusCodes.Status400BadRequest,
                        "Input error(s)",
                        new List<Libraries.Models.Generic.Api.Collection_Json.Error>
                        {
                            new() { Title = "C4 Diagram name", Message = "The C4 Diagram name is already in use" }
                        });
                    return BadRequest(conflictResult);
                }

                // Auto-suffix if the name is unavailable.
                for (var suffix = 2; suffix <= 100; suffix++)
                {
                    // Tries "[Draft] Payments (2)" through "[Draft] Payments (100)", 99
                    // candidates, and stops at the first free one.
                    availableName = $"{baseName} ({suffix})";
                    if (await IsDiagramNameAvailableInternalAsync(availableName, null, source.C4DiagramSetId))
                    {
                        isAvailable = true;
                        break;
                    }
                }

                if (!isAvailable)
                {
                    // Reached only when the base name and all 99 suffixed names are taken in the
                    // set.
                    var tooManyDrafts = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(
                        StatusCodes.Status409Conflict,
                        "Too many drafts exist for this diagram. Please delete an existing draft before creating a new one.");
                    return StatusCode(StatusCodes.Status409Conflict, tooManyDrafts);
                }
            }
            // Step 3: Safety guard — prevent multiple Active diagrams per
            // ScopeEntityType+ScopeEntityId when cloning to Active state.
            if (diagramState == C4DiagramState.Active)
            {
                // Checks the caller's argument, which is the only way resolvedState can be Active.
                // Every diagram in the source's set is loaded, and the Active filter runs in
                // memory.
                var existingActiveDiagrams = await _c4repository.GetAllAsync(
                    null, null, -1, -1, string.Empty, "Name", null, null, null, null, null,
                    null, c4DiagramSetId: source.C4DiagramSetId);

                // The source is not excluded, so an Active source blocks the clone as any other
                // Active diagram in the set does.
                var activeMatches = existingActiveDiagrams
                    .Where(d => d.DiagramState == C4DiagramState.Active)
                    .ToList();

                if (activeMatches.Count > 0)
                {
                    var conflict = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(
                        StatusCodes.Status409Conflict,
                        "Cannot clone the diagram as Active because an Active diagram already exists for the same scope.");
                    return StatusCode(StatusCodes.Status409Conflict, conflict);
                }
            }

            // Set, scope, owner and the other header fields come from the source. When
            // resolvedState is null the source's state is kept, so a Draft cloned without a state
            // argument stays Draft.
            var model = new C4DiagramModel
            {
                Name = availableName,
                Description = source.Description,
                DiagramType = source.DiagramType,
                C4DiagramSetId = source.C4DiagramSetId,
                ScopeEntityType = source.ScopeEntityType,
                ScopeEntityId = source.ScopeEntityId,
                DiagramState = resolvedState ?? source.DiagramState,
                DiagramMode = source.DiagramMode,
                IsShared = source.IsShared,
                OwnerId = source.OwnerId,
                WebSite = source.WebSite
            };

            // Declared outside the transaction scope so the re-fetch after commit can use it. The
            // scope is created with async flow enabled so the ambient transaction follows the
            // awaited repository calls. Disposing it without Complete rolls every insert back,
            // which leaves no partial clone.
            int clonedDiagramId;

            // Steps 1-4: Insert the root diagram and its children within a transaction.
            using (var tx = new System.Transactions.TransactionScope(
                System.Transactions.TransactionScopeOption.Required,
                System.Transactions.TransactionScopeAsyncFlowOption.Enabled))
            {
                // Step 1: Insert the root diagram to get a new ID.
                var inserted = await _c4repository.InsertAsync(model, sequentialGuid);
                // This new ID becomes the C4DiagramId of every boundary, node and connector
                // inserted below.
                clonedDiagramId = inserted.C4DiagramId;

                // Step 2: Clone boundaries and build old-ID → new-ID mapping.
                var boundaryIdMap = new Dictionary<int, int>();

                // A boundary's parent is remapped only if that parent was already inserted earlier
                // in this loop. Boundaries are therefore enumerated parents first, so parent links
                // within the diagram point into the clone.
                var boundariesById = source.Boundaries.ToDictionary(b => b.C4DiagramBoundaryId);

                // Counts how many ancestors a boundary has by following parent IDs through this
                // diagram's boundaries. For example, root A has depth 0, B under A has depth 1,
                // and C under B has depth 2. The walk stops at a parent ID that is not in this
                // diagram. It is also capped at the boundary count, so a cycle of parent links
                // cannot loop forever.
                int BoundaryDepth(int? startParentId)
                {
                    var depth = 0;
                    var nextParentId = startParentId;
                    while (nextParentId.HasValue && depth < boundariesById.Count &&
                        boundariesById.TryGetValue(nextParentId.Value, out var parentBoundary))
                    {
                        depth++;
                        nextParentId = parentBoundary.ParentC4DiagramBoundaryId;
                    }
                    return depth;
                }

                // OrderBy is stable, so boundaries of equal depth keep their source order. ToList
                // materialises the order before the awaited inserts begin.
                foreach (var boundary in source.Boundaries.OrderBy(b => BoundaryDepth(b.ParentC4DiagramBoundaryId)).ToList())
                {
                    int oldBoundaryId = boundary.C4DiagramBoundaryId;

                    // Starts with the source's parent ID. The check below replaces it only when
                    // that parent has already been cloned.
                    var clonedBoundary = new C4DiagramBoundaryModel()
                    {
                        C4DiagramId = clonedDiagramId,
                        Alias = boundary.Alias,
                        DisplayName = boundary.DisplayName,
                        BoundaryType = boundary.BoundaryType,
                        ParentC4DiagramBoundaryId = boundary.ParentC4DiagramBoundaryId,
                        DomainId = boundary.DomainId,
                        BoundaryOrder = boundary.BoundaryOrder,
                        Description = boundary.Description,
                        Width = boundary.Width,
                        Height = boundary.Height,
                        X = boundary.X,
                        Y = boundary.Y,
                        IsSubjectBoundary = boundary.IsSubjectBoundary,
                        C4ComponentTypeId = boundary.C4ComponentTypeId,
                        IsComponentTypeOverridden = boundary.IsComponentTypeOverridden,
                        GenerationKey = boundary.GenerationKey,
                        GenerationSource = boundary.GenerationSource,
                        RepositoryEntityType = boundary.RepositoryEntityType,
                        RepositoryEntityId = boundary.RepositoryEntityId
                    };

                    // Remap parent boundary reference using already-cloned boundary IDs.
                    if (boundary.ParentC4DiagramBoundaryId.HasValue &&
                        boundaryIdMap.TryGetValue(boundary.ParentC4DiagramBoundaryId.Value, out var newParentId))
                    {
                        // Because parents come first in the ordering, a parent inside this diagram
                        // is already in the map when its child arrives.
                        clonedBoundary.ParentC4DiagramBoundaryId = newParentId;
                    }

                    // The repository returns the new boundary ID, stored under the source ID so
                    // nodes can be remapped.
                    var insertedBoundary = await _boundaryRepository.InsertAsync(clonedBoundary, sequentialGuid);
                    boundaryIdMap[oldBoundaryId] = insertedBoundary;
                }

                // Step 3: Clone nodes and build old-ID → new-ID mapping.
                var nodeIdMap = new Dictionary<int, int>();

                // Runs after all boundaries exist, so boundaryIdMap is complete for the node
                // remapping.
                foreach (var node in source.Nodes)
                {
                    int oldNodeId = node.C4DiagramNodeId;

                    var clonedNode = new C4DiagramNodeModel()
                    {
                        C4DiagramId = clonedDiagramId,
                        // Remap the boundary reference to the newly created boundary.
                        C4DiagramBoundaryId = node.C4DiagramBoundaryId.HasValue &&
                            boundaryIdMap.TryGetValue(node.C4DiagramBoundaryId.Value, out var newBId)
                            ? newBId
                            : node.C4DiagramBoundaryId,
                        Alias = node.Alias,
                        DisplayName = node.DisplayName,
                        C4ElementKind = node.C4ElementKind,
                        RepositoryEntityType = node.RepositoryEntityType,
                        RepositoryEntityId = node.RepositoryEntityId,
                        Technology = node.Technology,
                        IsTechnologyOverridden = node.IsTechnologyOverridden,
                        Description = node.Description,
                        X = node.X,
                        Y = node.Y,
                        Width = node.Width,
                        Height = node.Height,
                        C4ComponentTypeId = node.C4ComponentTypeId,
                        IsComponentTypeOverridden = node.IsComponentTypeOverridden,
                        LifecycleState = node.LifecycleState,
                        NodeOrder = node.NodeOrder,
                        LogicalC4DiagramNodeId = node.LogicalC4DiagramNodeId,
                        GenerationKey = node.GenerationKey,
                        GenerationSource = node.GenerationSource
                    };

                    var insertedNode = await _nodeRepository.InsertAsync(clonedNode, sequentialGuid);
                    // Nodes are keyed by source ID here so connector endpoints can be rewritten in
                    // the next pass.
                    nodeIdMap[oldNodeId] = insertedNode;
                }

                // Step 4: Clone connectors with remapped endpoint references.
                foreach (var connector in source.Connectors)
                {
                    // For example, a source connector from node 10 to node 12 becomes one between
                    // the clones of 10 and 12, using nodeIdMap.
                    var clonedConnector = new C4DiagramConnectorModel()
                    {
                        C4DiagramId = clonedDiagramId,
                        SourceC4DiagramNodeId = nodeIdMap.TryGetValue(connector.SourceC4DiagramNodeId, out var newSourceId)
                            ? newSourceId : connector.SourceC4DiagramNodeId,
                        TargetC4DiagramNodeId = nodeIdMap.TryGetValue(connector.TargetC4DiagramNodeId, out var newTargetId)
                            ? newTargetId : connector.TargetC4DiagramNodeId,
                        Label = connector.Label,
                        Protocol = connector.Protocol,
                        Direction = connector.Direction,
                        RelOrder = connector.RelOrder,
                        X1 = connector.X1,
                        Y1 = connector.Y1,
                        X2 = connector.X2,
                        Y2 = connector.Y2,
                        IsBidirectional = connector.IsBidirectional,
                        IsDashed = connector.IsDashed,
                        MessageTypeId = connector.MessageTypeId,
                        WaypointsJson = connector.WaypointsJson,
                        GenerationSource = connector.GenerationSource
                    };

                    // No ID is kept for connectors, because nothing later refers to them.
                    await _c4repository.InsertConnectorAsync(clonedConnector, sequentialGuid);
                }

                // Marks the work as complete. The actual commit happens when the scope is disposed
                // at the end of the using block.
                tx.Complete();
            } // End of transaction scope.

            // Step 5: Re-fetch the complete cloned diagram with all children.
            var clonedDiagram = await _c4repository.GetByIdAsync(clonedDiagramId);
            // The clone is read back after commit, so the response shows the stored diagram with
            // all its children rather than the in-memory model.
            var result = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, clonedDiagram);

            // Returns 201 with the collection's Href as the Location of the new diagram.
            return Created(result.Collection.Href, result);
        }
        catch (Exception ex)
        {
            // Any exception, including one thrown inside the transaction scope after its rollback
            // on dispose, becomes the response built by EndpointError with this message.
            return EndpointError(ex, "Could not clone the C4 diagram");
        }
    }
}

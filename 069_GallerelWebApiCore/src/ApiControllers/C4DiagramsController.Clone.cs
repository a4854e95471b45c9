/*
 * Clones a C4 diagram through a POST endpoint. It loads the source, works out the clone's state
 * and name, and rejects a request that would create a second Active diagram for the same set, type
 * and scope. Only after those checks does it open a transaction. Inside it, the diagram row,
 * boundaries, nodes, connectors and manual links are inserted in that order, because each later
 * kind refers to IDs produced by an earlier one; two dictionaries map source IDs to new IDs along
 * the way. Every validation exit happens before any write, and any exception becomes an error
 * response, so a failure inside the transaction leaves nothing committed.
 */
using System.Net;
using System.Text.RegularExpressions;
using System.Transactions;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Plugins;
using Gallerel.Libraries.Utils;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Models;
using Microsoft.AspNetCore.OutputCaching;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Public (non-<c>/console/</c>) management API for C4 diagrams.
/// </summary>
public partial class C4DiagramsController : ControllerBase
{
    /// <summary>
    /// Creates a new C4 diagram row by copying a source diagram.
    /// </summary>
    /// <param name="id">The C4 diagram ID of the source diagram.</param>
    /// <param name="diagramState">
    /// Optional state for the new clone. When omitted, an <see cref="C4DiagramState.Active"/> source is cloned
    /// as a <see cref="C4DiagramState.Draft"/>; any other source keeps its state.
    /// When set to <see cref="C4DiagramState.Active"/>, the clone is rejected if an Active diagram already
    /// exists for the same scope.
    /// </param>
    /// <param name="data">
    /// Optional name supplied by the client. When it is already in use the request fails;
    /// otherwise a generated name gets a numeric suffix until a free name is found.
    /// </param>
    /// <response code="201">The diagram was cloned successfully.</response>
    /// <response code="400">Name validation failed (an explicitly supplied client name is already in use).</response>
    /// <response code="404">Source diagram not found.</response>
    /// <response code="409">An Active diagram already exists for the same scope, or no free name could be found.</response>
    /// <returns>The cloned diagram envelope.</returns>
    [HttpPost("{id:int}/Clone")]
    [C4RepositoryAccess(C4RepositoryUse.ReadWrite)]
    [OutputCache(NoStore = true)]
    [Consumes("application/json")]
    [Produces("application/json", Type = typeof(ApiCollection))]
    [ProducesResponseType(typeof(ApiCollection), (int)HttpStatusCode.Created)]
    [ProducesResponseType(typeof(ApiCollection), (int)HttpStatusCode.BadRequest)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    [ProducesResponseType(typeof(ApiCollection), (int)HttpStatusCode.Conflict)]
    public async Task<ActionResult<ApiCollection>> CloneDiagramAsync([FromRoute] int id,
        [FromQuery] C4DiagramState? diagramState = null,
        [FromBody] ItemName? data = null)
    {
        // One sequential GUID is created per request and passed to every insert below, so all rows
        // written by one clone share the same event ID.
        var eventId = SequentialGuid.NewSequentialGuid();

        try
        {
            // The copy loops later read Boundaries, Nodes, Connectors and Links straight from this
            // object rather than querying again, so whatever it carries is exactly what gets
            // cloned.
            var source = await ResolveDiagramAsync(id).ConfigureAwait(false);
            if (source == null)
            {
                return (ActionResult<ApiCollection>)DiagramNotFound(id);
            }

            // An explicit query value always wins. Without one, an Active source becomes Draft and
            // any other source yields null, which later means the source's state is kept; for
            // example, an Archived source with no diagramState stays Archived.
            var resolvedState = diagramState
                ?? (source.DiagramState == C4DiagramState.Active ? C4DiagramState.Draft : (C4DiagramState?)null);

            // Strips one leading state tag, case-insensitively, together with the spaces after it,
            // so "[active]  Payments" becomes "Payments"; only the Active and Draft name patterns
            // below use this result.
            var cleanedName = Regex.Replace(
                source.Name,
                @"^\[(Draft|Active|Deleted|Archived)\]\s*",
                string.Empty,
                RegexOptions.IgnoreCase);
            var requestedName = data?.Name;
            // A null, empty or whitespace-only name counts as not supplied. A supplied name is
            // trimmed and is never suffixed, so a clash with it ends in 400 rather than a
            // generated alternative.
            var hasRequestedName = !string.IsNullOrWhiteSpace(requestedName);
            var usesExplicitName = hasRequestedName;
            // Generated names: Active gives "[Active] Payments" and Draft gives "[Draft]
            // Payments". The null state uses the untouched source name, so "[Archived] Payments"
            // becomes "[Archived] Payments (Copy)".
            var newName = hasRequestedName
                ? requestedName!.Trim()
                : resolvedState switch
                {
                    C4DiagramState.Active => $"[Active] {cleanedName}",
                    C4DiagramState.Draft => $"[Draft] {cleanedName}",
                    _ => $"{source.Name} (Copy)",
                };

            // Availability is checked within the source's diagram set, with no diagram excluded
            // because the clone has no ID yet.
            var nameAvailable = await IsDiagramNameAvailableInternalAsync(
                newName,
                id: null,
                c4DiagramSetId: source.C4DiagramSetId).ConfigureAwait(false);
            if (!nameAvailable)
            {
                // A client-chosen name is never altered; if it is taken, the request ends here as
                // an input error with no write.
                if (usesExplicitName)
                {
                    var badRequest = ApiCollectionHelper.GetApiCollection(
                        (int)HttpStatusCode.BadRequest,
                        "Input error(s)",
                        new List<Error>
                        {
                            new()
                            {
                                Title = "C4 Diagram name",
                                Message = "The C4 Diagram name is already in use",
                            },
                        });
                    return (ActionResult<ApiCollection>)BadRequest(badRequest);
                }

                // Probe suffixed names up to a bounded limit (100) and surface HTTP 409 Conflict
                // if every slot is already taken.
                var baseName = newName;
                var resolved = false;
                // Each try appends to the unsuffixed base, not to the previous try. "[Draft]
                // Payments" is followed by "[Draft] Payments (2)", then "(3)", up to "(100)",
                // which is at most 99 extra lookups.
                for (var suffix = 2; suffix <= 100; suffix++)
                {
                    newName = $"{baseName} ({suffix})";
                    var availableProbe = await IsDiagramNameAvailableInternalAsync(
                        newName,
                        id: null,
                        c4DiagramSetId: source.C4DiagramSetId).ConfigureAwait(false);
                    if (availableProbe)
                    {
                        resolved = true;
                        break;
                    }
                }
                // If resolved is still false, every name from "(2)" to "(100)" was taken; newName
                // then holds the "(100)" try but is never used.
                if (!resolved)
                {
                    var conflict = ApiCollectionHelper.GetApiCollection(
                        (int)HttpStatusCode.Conflict,
                        "Too many drafts exist for this diagram. Please delete an existing draft before creating a new one.");
                    return (ActionResult<ApiCollection>)StatusCode((int)HttpStatusCode.Conflict, conflict);
                }
            }

            // resolvedState can only be Active when the client asked for it, because the default
            // mapping never produces Active. This check runs after name resolution, so a name
            // error is reported first. System diagrams skip the check entirely.
            if (resolvedState == C4DiagramState.Active && source.DiagramType != C4DiagramType.System)
            {
                // All diagrams in the set are loaded and filtered in memory, matching on Active
                // state, diagram type and both scope fields. When the source itself is Active, it
                // is in this list, so explicitly cloning an Active source as Active always ends in
                // 409.
                var existingActive = (await _c4repository.GetAllAsync(
                    c4DiagramSetId: source.C4DiagramSetId)
                    .ConfigureAwait(false))
                    .Where(d => d.DiagramState == C4DiagramState.Active
                             && d.DiagramType == source.DiagramType
                             && d.ScopeEntityType == source.ScopeEntityType
                             && d.ScopeEntityId == source.ScopeEntityId)
                    .ToList();

                if (existingActive.Count > 0)
                {
                    var conflict = ApiCollectionHelper.GetApiCollection(
                        (int)HttpStatusCode.Conflict,
                        "Cannot clone the diagram as Active because an Active diagram already exists for the same scope.");
                    return (ActionResult<ApiCollection>)StatusCode((int)HttpStatusCode.Conflict, conflict);
                }
            }

            // Copies the diagram's own fields. A null resolvedState falls back to the source
            // state, and ClonedFromC4DiagramId records the source. Nothing is stored until the
            // transaction below completes.
            var entityToInsert = new C4DiagramModel
            {
                Name = newName,
                Description = source.Description,
                DiagramType = source.DiagramType,
                DiagramState = resolvedState ?? source.DiagramState,
                C4DiagramSetId = source.C4DiagramSetId,
                ScopeEntityType = source.ScopeEntityType,
                ScopeEntityId = source.ScopeEntityId,
                SubjectEntityType = source.SubjectEntityType,
                SubjectEntityId = source.SubjectEntityId,
                DiagramMode = source.DiagramMode,
                IsShared = source.IsShared,
                OwnerId = source.OwnerId,
                WebSite = source.WebSite,
                ClonedFromC4DiagramId = source.C4DiagramId,
            };

            int newDiagramId;
            // AsyncFlowOption.Enabled lets the ambient transaction follow the awaits inside the
            // block; without it, the transaction would not flow across await continuations.
            // Leaving the block without reaching Complete, for instance through an exception,
            // rolls back every insert.
            using (var tx = new TransactionScope(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled))
            {
                var created = await _c4repository.InsertAsync(entityToInsert, (Guid)eventId).ConfigureAwait(false);
                newDiagramId = created.C4DiagramId;

                // Maps each source boundary ID to its new ID. Boundary parents, node boundaries
                // and the link copy all use it to re-point their references.
                var boundaryIdMap = new Dictionary<int, int>();
                // Boundaries are written parents first, so each parent's new ID is in the map
                // before any of its children is inserted.
                var boundariesById = source.Boundaries.ToDictionary(b => b.C4DiagramBoundaryId);
                foreach (var boundary in source.Boundaries.OrderBy(b => C4LayoutService.GetBoundaryDepth(b, boundariesById)))
                {
                    var oldBoundaryId = boundary.C4DiagramBoundaryId;
                    // ParentC4DiagramBoundaryId starts as the source's value and is replaced just
                    // below only when the parent's new ID is already in the map.
                    var insert = new C4DiagramBoundaryModel
                    {
                        C4DiagramId = newDiagramId,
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
                        RepositoryEntityId = boundary.RepositoryEntityId,
                    };

                    // Resolve parent reference against the map.
                    if (boundary.ParentC4DiagramBoundaryId.HasValue
                        && boundaryIdMap.TryGetValue(boundary.ParentC4DiagramBoundaryId.Value, out var newParent))
                    {
                        insert.ParentC4DiagramBoundaryId = newParent;
                    }

                    var newBoundaryId = await _boundaryRepository.InsertAsync(insert, (Guid)eventId).ConfigureAwait(false);
                    // Recorded only after the insert, so only boundaries written later can find
                    // this one as their parent; the parents-first order guarantees children come later.
                    boundaryIdMap[oldBoundaryId] = newBoundaryId;
                }

                var nodeIdMap = new Dictionary<int, int>();
                foreach (var node in source.Nodes)
                {
                    var oldNodeId = node.C4DiagramNodeId;
                    // The boundary reference goes through boundaryIdMap: null stays null, and an
                    // ID not in the map is kept as in the source. LogicalC4DiagramNodeId is copied
                    // unchanged, not mapped.
                    var insert = new C4DiagramNodeModel
                    {
                        C4DiagramId = newDiagramId,
                        C4DiagramBoundaryId = node.C4DiagramBoundaryId.HasValue
                            && boundaryIdMap.TryGetValue(node.C4DiagramBoundaryId.Value, out var newBoundaryId)
                                ? newBoundaryId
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
                        GenerationSource = node.GenerationSource,
                    };

                    var newNodeId = await _nodeRepository.InsertAsync(insert, (Guid)eventId).ConfigureAwait(false);
                    // nodeIdMap is complete before any connector is written, so connector ends
                    // resolve whatever order the nodes came in.
                    nodeIdMap[oldNodeId] = newNodeId;
                }

                foreach (var connector in source.Connectors)
                {
                    // Both ends are translated through nodeIdMap. An end whose ID is not in the
                    // map keeps the source node ID.
                    var insert = new C4DiagramConnectorModel
                    {
                        C4DiagramId = newDiagramId,
                        SourceC4DiagramNodeId = nodeIdMap.TryGetValue(connector.SourceC4DiagramNodeId, out var newSource) ? newSource : connector.SourceC4DiagramNodeId,
                        TargetC4DiagramNodeId = nodeIdMap.TryGetValue(connector.TargetC4DiagramNodeId, out var newTarget) ? newTarget : connector.TargetC4DiagramNodeId,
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
                        GenerationSource = connector.GenerationSource,
                        // C4DiagramConnectorId / UpstreamDiagramLinkId / DownstreamDiagramLinkId are intentionally NOT copied.
                    };

                    await _c4repository.InsertConnectorAsync(insert, (Guid)eventId).ConfigureAwait(false);
                }

                // CopyForClone receives the source links, both diagram IDs and both maps, so it
                // runs only after every boundary and node exists. Each link it yields is written
                // in the same transaction.
                foreach (var link in C4ManualLinks.CopyForClone(source.Links, source.C4DiagramId, newDiagramId, nodeIdMap, boundaryIdMap))
                {
                    await _c4repository.CreateLinkAsync(link, (Guid)eventId).ConfigureAwait(false);
                }

                // Marks the scope as successful; the commit itself happens when the using block
                // disposes the scope.
                tx.Complete();
            }

            // Re-read after the scope is disposed, so the response is built from what the
            // repository returns for the stored diagram, not from the insert model.
            var createdModel = await _c4repository.GetByIdAsync(newDiagramId).ConfigureAwait(false);
            var createdCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, createdModel);
            // The Location header of the 201 response takes the collection's Href.
            return (ActionResult<ApiCollection>)Created(createdCollection.Collection.Href, createdCollection);
        }
        catch (Exception ex)
        {
            // Catches every exception, including ones thrown inside the transaction block. By then
            // the scope has been disposed without Complete, so that clone's inserts are rolled
            // back.
            return (ActionResult<ApiCollection>)EndpointError(ex, "Could not clone the C4 diagram", "Clone");
        }
    }
}

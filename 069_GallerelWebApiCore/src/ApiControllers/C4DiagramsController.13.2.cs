/*
 * Turns one node or one boundary of an existing C4 diagram into a new draft diagram of a chosen
 * next-layer type. The request is checked first, then a preview is built from the source diagram.
 * Inside a single transaction the action inserts the draft, a subject boundary, a seed node,
 * projected copies of related nodes and deduplicated connectors. It then lays out the seeded
 * nodes, creates links between source and draft, and returns a 201 that points to the draft's
 * design page. One sequential GUID is passed to every insert, and a shared lookup keyed by
 * repository entity keeps projected nodes unique.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.AspNetCore.Attributes;
using Gallerel.Libraries.AspNetCore.BaseClasses;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.Models.Topology;
using Gallerel.Libraries.AspNetCore.Utils;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Regexp;
using Gallerel.Libraries.Model.Settings;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Filters;

using System.Transactions;

namespace Gallerel.WebApiCore.ApiControllers;

public partial class C4DiagramsController : ControllerBase
{
  /// <summary>
  /// Creates a next-layer C4 draft diagram from a node or boundary of a source diagram.
  /// </summary>
  /// <param name="id">The source diagram identifier.</param>
  /// <param name="request">The next-layer generation request.</param>
  /// <returns>The created draft diagram reference.</returns>
  /// <response code="201">Next-layer draft created successfully.</response>
  /// <response code="400">Request could not be processed.</response>
  /// <response code="422">Request is valid but the selected next-layer target cannot be generated.</response>
  /// <response code="404">Source diagram or selected node/boundary was not found.</response>
  [HttpPost]
  [Route("{id:int}/NextLayer/Apply")]
  [ProducesResponseType(typeof(ApiCollection), (int)Microsoft.AspNetCore.Http.StatusCodes.Status201Created)]
  [ProducesResponseType(typeof(ApiCollection), (int)Microsoft.AspNetCore.Http.StatusCodes.Status400BadRequest)]
  [ProducesResponseType(typeof(ApiCollection), (int)Microsoft.AspNetCore.Http.StatusCodes.Status422UnprocessableEntity)]
  [ProducesResponseType(typeof(ApiCollection), (int)Microsoft.AspNetCore.Http.StatusCodes.Status404NotFound)]
  public async Task<ActionResult<ApiCollection>> ApplyNextLayer(int id, [FromBody] C4GenerateNextLayerPreviewRequestDto request)
  {
    // One value is created per request and passed to every repository insert below.
    var sequentialGuid = (Guid)SequentialGuid.NewSequentialGuid();
    try
    {
      // Request checks run before any data access, so a malformed body costs no lookup.
      if (request == null) return this.BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "request is required."));
      // The two HasValue flags are equal when both ids or neither id is given, and either case is
      // rejected with 400.
      if (request.SourceNodeId.HasValue == request.SourceBoundaryId.HasValue) return this.BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Exactly one of SourceNodeId or SourceBoundaryId must be provided."));

      var sourceDiagram = await ResolveDiagramAsync(id);
      // A missing source diagram ends the request here, before the target type is validated.
      if (sourceDiagram == null) return this.DiagramNotFound(id);

      // A cast to an enum accepts any integer, so the value is checked against the defined members
      // first.
      if (!Enum.IsDefined(typeof(C4DiagramType), request.TargetDiagramType)) return this.BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Unsupported target diagram type '{request.TargetDiagramType}'."));

      var targetDiagramType = (C4DiagramType)request.TargetDiagramType;
      // A non-null message means the source-to-target type step is not allowed, which is a 422
      // rather than a 400.
      var transitionError = ValidateNextLayerTransition(sourceDiagram.DiagramType, targetDiagramType);
      if (transitionError != null) return this.UnprocessableEntity(ApiCollectionHelper.GetApiCollection(StatusCodes.Status422UnprocessableEntity, transitionError));

      // The target type may demand a boundary or a node as the source, and a mismatch also yields
      // 422.
      var sourceShapeError = ValidateNextLayerSourceShape(targetDiagramType, request.SourceBoundaryId.HasValue);
      if (sourceShapeError != null) return this.UnprocessableEntity(ApiCollectionHelper.GetApiCollection(StatusCodes.Status422UnprocessableEntity, sourceShapeError));

      var previewResult = BuildNextLayerPreview(sourceDiagram, targetDiagramType, request.SourceNodeId, request.SourceBoundaryId, this._useContracts);
      // Any error from the preview is reported as 404, because the selected node or boundary could
      // not be resolved.
      if (previewResult.Error != null) return this.NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, previewResult.Error));
      var preview = previewResult.Preview;

      var requiredScopeEntityType = preview.RequiredScopeEntityType;
      var requiredScopeEntityTypeName = preview.RequiredScopeEntityTypeName;
      // Each request field overrides its preview suggestion on its own, so a request may supply
      // only an id and still inherit the suggested type and name.
      var suggestedScopeEntityType = request.TargetScopeEntityType ?? preview.SuggestedScopeEntityType;
      var suggestedScopeEntityId = request.TargetScopeEntityId ?? preview.SuggestedScopeEntityId;
      var suggestedScopeEntityName = request.TargetScopeEntityName ?? preview.SuggestedScopeEntityName;

      // Example: when the required type is 1 and the suggested type is 1 but no id is given, the
      // draft is refused with 422. The same happens when the suggested type differs from the
      // required one.
      if (requiredScopeEntityType.HasValue && (suggestedScopeEntityType != requiredScopeEntityType || !suggestedScopeEntityId.HasValue))
      {
        return this.UnprocessableEntity(ApiCollectionHelper.GetApiCollection(StatusCodes.Status422UnprocessableEntity, $"Target {targetDiagramType} diagrams require a {requiredScopeEntityTypeName} scope before the draft can be created."));
      }

      // The subject name falls back in order: trimmed scope name, then "<required type name>
      // #<id>" (for example "Application #42"), then the preview's focus name.
      var subjectName = !string.IsNullOrWhiteSpace(suggestedScopeEntityName)
        ? suggestedScopeEntityName.Trim()
        : requiredScopeEntityTypeName != null && suggestedScopeEntityId.HasValue
          ? $"{requiredScopeEntityTypeName} #{suggestedScopeEntityId.Value}"
          : preview.SourceFocusName;

      // Anonymous callers are recorded as "unknown" in the created and changed fields.
      var user = this.HttpContext.User?.Identity?.Name ?? "unknown";
      // Async flow lets the ambient transaction follow the awaits below. If the scope is disposed
      // without Complete, for example through an exception, enlisted work is rolled back.
      using var applyScope = new TransactionScope(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled);

      var draft = new C4DiagramModel()
      {
        C4DiagramSetId = sourceDiagram.C4DiagramSetId,
        Name = BuildNextLayerDraftName(targetDiagramType, subjectName),
        Description = BuildNextLayerDraftDescription(sourceDiagram, preview, subjectName),
        DiagramType = targetDiagramType,
        DiagramState = C4DiagramState.Draft,
        DiagramMode = sourceDiagram.DiagramMode,
        ScopeEntityType = suggestedScopeEntityType,
        ScopeEntityId = suggestedScopeEntityId,
        ScopeEntityName = suggestedScopeEntityName,
        IsShared = sourceDiagram.IsShared,
        CreatedBy = user,
        ChangedBy = user
      };

      // The returned model replaces the draft, and its C4DiagramId becomes the foreign key for
      // every later insert.
      draft = await this._c4repository.InsertAsync(draft, sequentialGuid);

      var boundaryAlias = BuildNextLayerSubjectAlias(targetDiagramType, subjectName, suggestedScopeEntityId);
      // Alias and boundary type depend on the target. The boundary type is 2 for a Container
      // target and 4 otherwise, and this is the single subject boundary that all seeded nodes
      // join.
      var subjectBoundary = new C4DiagramBoundaryModel()
      {
        C4DiagramId = draft.C4DiagramId,
        Alias = boundaryAlias,
        DisplayName = subjectName,
        BoundaryType = targetDiagramType == C4DiagramType.Container ? 2 : 4,
        BoundaryOrder = 0,
        Description = "Subject boundary",
        IsSubjectBoundary = true,
        RepositoryEntityType = suggestedScopeEntityType,
        RepositoryEntityId = suggestedScopeEntityId
      };

      // The stored id is needed by the seed node, by the projected nodes and by the layout step.
      subjectBoundary.C4DiagramBoundaryId = await this._boundaryRepository.InsertAsync(subjectBoundary, sequentialGuid);

      // Cold start happens only for Container targets. Then the seed is a placeholder with no
      // repository identity, and boundary members collapse onto it.
      var useColdStartSeed = targetDiagramType == C4DiagramType.Container;

      // The seed's kind is SoftwareSystem for Container targets and Container for every other
      // target.
      var seedElementKind = targetDiagramType == C4DiagramType.Container ? C4ElementKind.SoftwareSystem : C4ElementKind.Container;

      // Outside cold start, the seed takes the scope entity: type 1 maps to Application, 4 to
      // Integration and anything else to Subject. Its alias is the sanitized scope name, or the
      // subject name when that is null.
      var seedNode = new C4DiagramNodeModel()
      {
        C4DiagramId = draft.C4DiagramId,
        C4DiagramBoundaryId = subjectBoundary.C4DiagramBoundaryId,
        Alias = SanitizeToken(suggestedScopeEntityName ?? subjectName),
        DisplayName = subjectName,
        C4ElementKind = seedElementKind,
        RepositoryEntityType = useColdStartSeed ? C4NodeEntityType.None : suggestedScopeEntityType switch
        {
          1 => C4NodeEntityType.Application,
          4 => C4NodeEntityType.Integration,
          _ => C4NodeEntityType.Subject
        },
        RepositoryEntityId = useColdStartSeed ? null : suggestedScopeEntityId,
        Technology = null,
        Description = useColdStartSeed ? $"Placeholder entry for this {targetDiagramType} diagram." : $"Scope entity for this {targetDiagramType} diagram",
        LifecycleState = 2,
        NodeOrder = 0
      };

      seedNode.C4DiagramNodeId = await this._nodeRepository.InsertAsync(seedNode, sequentialGuid);

      // Every node inserted for the draft is gathered here so the layout step can place them all
      // together.
      var seededNodes = new List<C4DiagramNodeModel>();
      seededNodes.Add(seedNode);

      var copiedConnectors = new List<C4DiagramConnectorModel>();
      // Order 0 belongs to the seed, so projected nodes count up from 1. The lambdas passed below
      // return the current value and then advance it.
      var nodeOrder = 1;
      // Projected nodes are keyed by repository entity type and id, so several source nodes
      // pointing to one entity map to a single draft node.
      var projectedNodesByRuntimeIdentity = new Dictionary<(C4NodeEntityType EntityType, int EntityId), C4DiagramNodeModel>();
      // A cold-start seed has no entity id and is therefore never registered in the lookup.
      if (seedNode.RepositoryEntityId.HasValue)
      {
        projectedNodesByRuntimeIdentity[(seedNode.RepositoryEntityType, seedNode.RepositoryEntityId.Value)] = seedNode;
      }

      if (request.SourceNodeId.HasValue)
      {
        // If the focus node is not in the source diagram, no connectors are copied and the draft
        // keeps only its seed.
        var sourceFocusNode = sourceDiagram.Nodes.FirstOrDefault(node => node.C4DiagramNodeId == request.SourceNodeId.Value);
        if (sourceFocusNode != null)
        {
          // In cold start the focus is the seed itself. Otherwise the helper resolves or creates
          // its projection, using the shared lookup, the node list and the order counter.
          var sourceFocusProjectedNode = useColdStartSeed
            ? seedNode
            : await EnsureProjectedSeedNodeAsync(false, sourceFocusNode, draft.C4DiagramId, subjectBoundary.C4DiagramBoundaryId, targetDiagramType, seedNode, projectedNodesByRuntimeIdentity, seededNodes, () => nodeOrder++, sequentialGuid);
          // A null projection compares unequal here, which counts as the focus not being on the
          // seed.
          var sourceFocusAlreadyPresent = sourceFocusProjectedNode?.C4DiagramNodeId == seedNode.C4DiagramNodeId;
          // ToDictionary throws on a duplicate key, so source node ids must be unique.
          var sourceNodesById = sourceDiagram.Nodes.ToDictionary(node => node.C4DiagramNodeId);
          var connectedEdges = sourceDiagram.Connectors
            .Where(edge => edge.SourceC4DiagramNodeId == sourceFocusNode.C4DiagramNodeId || edge.TargetC4DiagramNodeId == sourceFocusNode.C4DiagramNodeId)
            .ToList();
          var seenConnectorSignatures = new HashSet<string>(StringComparer.Ordinal);
          foreach (var connectedEdge in connectedEdges)
          {
            // Picks whichever endpoint of the edge is not the focus node.
            var otherNodeId = connectedEdge.SourceC4DiagramNodeId == sourceFocusNode.C4DiagramNodeId ? connectedEdge.TargetC4DiagramNodeId : connectedEdge.SourceC4DiagramNodeId;
            // Edges whose other endpoint is missing from the source nodes are dropped.
            if (!sourceNodesById.TryGetValue(otherNodeId, out var otherNode))
            {
              continue;
            }

            // In cold start every endpoint resolves to the seed, so each edge becomes a self-loop
            // and is skipped below. As a result no connectors are copied in that mode.
            var otherProjectedNode = useColdStartSeed
              ? seedNode
              : await EnsureProjectedSeedNodeAsync(false, otherNode, draft.C4DiagramId, subjectBoundary.C4DiagramBoundaryId, targetDiagramType, seedNode, projectedNodesByRuntimeIdentity, seededNodes, () => nodeOrder++, sequentialGuid);
            // A null projection means the other node has no place in the draft, so its edge is
            // dropped.
            if (otherProjectedNode == null)
            {
              continue;
            }

            var otherAlreadyPresent = otherProjectedNode.C4DiagramNodeId == seedNode.C4DiagramNodeId;
            // Only edges that touch the seed are kept: either the focus or the other endpoint must
            // project onto the seed node.
            if (!sourceFocusAlreadyPresent && !otherAlreadyPresent)
            {
              continue;
            }

            // A reused seed node already represents the focused subject. Never add
            // a self-loop when the connector's other endpoint resolves to the same node.
            var sourceIsSubjectSeed = connectedEdge.SourceC4DiagramNodeId == sourceFocusNode.C4DiagramNodeId;
            // The original direction is preserved. The focus side uses its projection, with the
            // seed as fallback, and the other side uses the seed or its own projection.
            var persistedSource = sourceIsSubjectSeed
              ? (sourceFocusProjectedNode?.C4DiagramNodeId ?? seedNode.C4DiagramNodeId)
              : (otherAlreadyPresent ? seedNode.C4DiagramNodeId : otherProjectedNode.C4DiagramNodeId);
            var persistedTarget = sourceIsSubjectSeed
              ? (otherAlreadyPresent ? seedNode.C4DiagramNodeId : otherProjectedNode.C4DiagramNodeId)
              : (sourceFocusProjectedNode?.C4DiagramNodeId ?? seedNode.C4DiagramNodeId);

            // This covers the case where both ends resolve to one draft node, for example in cold
            // start.
            if (persistedSource == persistedTarget)
            {
              continue;
            }

            // The signature covers the endpoints and all copied attributes, for example
            // "12:15:reads:..." for nodes 12 and 15. Identical edges collapse into one connector,
            // while edges that differ only in MessageTypeId still collapse.
            var signature = $"{persistedSource}:{persistedTarget}:{connectedEdge.Label}:{connectedEdge.Protocol}:{connectedEdge.Direction}:{connectedEdge.IsBidirectional}:{connectedEdge.IsDashed}";
            if (!seenConnectorSignatures.Add(signature))
            {
              continue;
            }

            // Connectors are only gathered here and are inserted after the layout step.
            copiedConnectors.Add(new C4DiagramConnectorModel()
            {
              C4DiagramId = draft.C4DiagramId,
              SourceC4DiagramNodeId = persistedSource,
              TargetC4DiagramNodeId = persistedTarget,
              Label = connectedEdge.Label,
              Protocol = connectedEdge.Protocol,
              Direction = connectedEdge.Direction,
              IsBidirectional = connectedEdge.IsBidirectional,
              IsDashed = connectedEdge.IsDashed,
              MessageTypeId = connectedEdge.MessageTypeId
            });
          }
        }
      }
      else if (request.SourceBoundaryId.HasValue)
      {
        // If the boundary is not found, nothing is copied and the draft keeps only its seed.
        var sourceBoundary = sourceDiagram.Boundaries.FirstOrDefault(boundary => boundary.C4DiagramBoundaryId == request.SourceBoundaryId.Value);
        if (sourceBoundary != null)
        {
          var sourceNodesById = sourceDiagram.Nodes.ToDictionary(node => node.C4DiagramNodeId);
          // Boundary membership is taken from each node's C4DiagramBoundaryId.
          var boundaryNodes = sourceDiagram.Nodes.Where(node => node.C4DiagramBoundaryId == sourceBoundary.C4DiagramBoundaryId).ToList();
          var boundaryNodeIds = boundaryNodes.Select(node => node.C4DiagramNodeId).ToHashSet();
          var seenConnectorSignatures = new HashSet<string>(StringComparer.Ordinal);
          // Outside cold start, each boundary member with a repository identity is copied into the
          // subject boundary up front, even when it has no connectors.
          if (!useColdStartSeed)
          {
            foreach (var boundaryNode in boundaryNodes)
            {
              // Members without an entity id, or with type None, are skipped by this loop.
              if (!boundaryNode.RepositoryEntityId.HasValue || boundaryNode.RepositoryEntityType == C4NodeEntityType.None)
              {
                continue;
              }

              // A member that is the same entity as the seed is already represented by the seed.
              if (boundaryNode.RepositoryEntityType == seedNode.RepositoryEntityType && boundaryNode.RepositoryEntityId == seedNode.RepositoryEntityId)
              {
                continue;
              }

              var runtimeIdentity = (boundaryNode.RepositoryEntityType, boundaryNode.RepositoryEntityId.Value);
              // Entities already projected are skipped, which keeps each repository entity to one
              // draft node.
              if (projectedNodesByRuntimeIdentity.ContainsKey(runtimeIdentity))
              {
                continue;
              }

              // The alias falls back from Alias to DisplayName to "node_<id>", for example
              // "node_37", and is then sanitized. The element kind is converted for the target
              // diagram type.
              var copiedBoundaryNode = new C4DiagramNodeModel()
              {
                C4DiagramId = draft.C4DiagramId,
                C4DiagramBoundaryId = subjectBoundary.C4DiagramBoundaryId,
                Alias = SanitizeToken(boundaryNode.Alias ?? boundaryNode.DisplayName ?? $"node_{boundaryNode.C4DiagramNodeId}"),
                DisplayName = boundaryNode.DisplayName,
                C4ElementKind = ToInternalElementKind(boundaryNode.C4ElementKind, targetDiagramType),
                RepositoryEntityType = boundaryNode.RepositoryEntityType,
                RepositoryEntityId = boundaryNode.RepositoryEntityId,
                Technology = boundaryNode.Technology,
                Description = boundaryNode.Description,
                LifecycleState = boundaryNode.LifecycleState,
                NodeOrder = nodeOrder++
              };

              copiedBoundaryNode.C4DiagramNodeId = await this._nodeRepository.InsertAsync(copiedBoundaryNode, sequentialGuid);
              // Registering the node before edges are handled lets the helper reuse it rather than
              // insert a duplicate.
              projectedNodesByRuntimeIdentity[runtimeIdentity] = copiedBoundaryNode;
              seededNodes.Add(copiedBoundaryNode);
            }
          }

          // Edges with at least one endpoint inside the boundary are considered, so edges that
          // cross the boundary are included.
          var connectedEdges = sourceDiagram.Connectors.Where(edge => boundaryNodeIds.Contains(edge.SourceC4DiagramNodeId) || boundaryNodeIds.Contains(edge.TargetC4DiagramNodeId)).ToList();
          foreach (var connectedEdge in connectedEdges)
          {
            var sourceBelongsToBoundary = boundaryNodeIds.Contains(connectedEdge.SourceC4DiagramNodeId);
            var targetBelongsToBoundary = boundaryNodeIds.Contains(connectedEdge.TargetC4DiagramNodeId);
            // Both endpoints must exist among the source nodes, or the edge is dropped.
            if (!sourceNodesById.TryGetValue(connectedEdge.SourceC4DiagramNodeId, out var sourceNode) || !sourceNodesById.TryGetValue(connectedEdge.TargetC4DiagramNodeId, out var targetNode))
            {
              continue;
            }

            // In cold start, boundary members map to the seed while outside endpoints still go
            // through the helper. So an edge between two members becomes a self-loop and is
            // skipped, but a boundary-to-outside edge survives.
            var sourceProjectedNode = useColdStartSeed && sourceBelongsToBoundary
              ? seedNode
              : await EnsureProjectedSeedNodeAsync(sourceBelongsToBoundary, sourceNode, draft.C4DiagramId, subjectBoundary.C4DiagramBoundaryId, targetDiagramType, seedNode, projectedNodesByRuntimeIdentity, seededNodes, () => nodeOrder++, sequentialGuid);
            var targetProjectedNode = useColdStartSeed && targetBelongsToBoundary
              ? seedNode
              : await EnsureProjectedSeedNodeAsync(targetBelongsToBoundary, targetNode, draft.C4DiagramId, subjectBoundary.C4DiagramBoundaryId, targetDiagramType, seedNode, projectedNodesByRuntimeIdentity, seededNodes, () => nodeOrder++, sequentialGuid);
            // An endpoint that cannot be projected drops the edge.
            if (sourceProjectedNode == null || targetProjectedNode == null)
            {
              continue;
            }

            // Rejects self-loops, including those caused by several members collapsing onto one
            // node.
            if (sourceProjectedNode.C4DiagramNodeId == targetProjectedNode.C4DiagramNodeId)
            {
              continue;
            }

            // Uses the same signature format as the node path, so repeated projected edges are
            // copied once.
            var signature = $"{sourceProjectedNode.C4DiagramNodeId}:{targetProjectedNode.C4DiagramNodeId}:{connectedEdge.Label}:{connectedEdge.Protocol}:{connectedEdge.Direction}:{connectedEdge.IsBidirectional}:{connectedEdge.IsDashed}";
            if (!seenConnectorSignatures.Add(signature))
            {
              continue;
            }

            copiedConnectors.Add(new C4DiagramConnectorModel()
            {
              C4DiagramId = draft.C4DiagramId,
              SourceC4DiagramNodeId = sourceProjectedNode.C4DiagramNodeId,
              TargetC4DiagramNodeId = targetProjectedNode.C4DiagramNodeId,
              Label = connectedEdge.Label,
              Protocol = connectedEdge.Protocol,
              Direction = connectedEdge.Direction,
              IsBidirectional = connectedEdge.IsBidirectional,
              IsDashed = connectedEdge.IsDashed,
              MessageTypeId = connectedEdge.MessageTypeId
            });
          }
        }
      }

      // Layout runs after every node has been inserted and before connectors, with all ids already
      // assigned.
      await AssignAndPersistNextLayerSeedLayoutAsync(draft.DiagramType, subjectBoundary, seededNodes, sequentialGuid);

      // Connectors are inserted after the layout step, and each one refers to draft node ids set
      // earlier.
      foreach (var copiedConnector in copiedConnectors)
      {
        await this._c4repository.InsertConnectorAsync(copiedConnector, sequentialGuid);
      }

      // The boundary path passes a null node id. The subject boundary id ties the links to the
      // draft's subject.
      await this.CreateNextLayerLinksAsync(sourceDiagram, draft, request.SourceNodeId, subjectBoundary.C4DiagramBoundaryId, sequentialGuid);

      // Nothing is committed unless every step above succeeded.
      applyScope.Complete();

      // PlaceholderCreated tells the caller the seed is a cold-start placeholder rather than a
      // scope entity.
      var result = new C4GenerateNextLayerApplyResponseDto()
      {
        C4DiagramId = draft.C4DiagramId,
        C4DiagramSetId = draft.C4DiagramSetId,
        Name = draft.Name,
        DiagramType = (int)draft.DiagramType,
        RedirectUrl = $"/Repository/C4DiagramSets/{draft.C4DiagramSetId}/Diagrams/{draft.C4DiagramId}/design",
        PlaceholderCreated = useColdStartSeed
      };

      // Example: set 3 and diagram 17 give the location
      // "/Repository/C4DiagramSets/3/Diagrams/17/design", which is used as the 201 Location
      // header.
      var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, result);
      return this.Created(result.RedirectUrl, apiCollection);
    }
    catch (Exception ex)
    {
      // The transaction scope is declared inside the try, so it is disposed uncompleted before
      // this handler runs.
      return this.EndpointError(ex, "Could not create next-layer C4 draft", nameof(ApplyNextLayer));
    }
  }
}

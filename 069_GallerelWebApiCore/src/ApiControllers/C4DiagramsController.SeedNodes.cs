/*
 * Holds the helpers that seed a newly created next-level diagram, plus two endpoints and connector
 * validation for C4 diagrams. During seeding, EnsureProjectedSeedNodeAsync decides whether each
 * source node is reused or created. New nodes are built by BuildProjectedSeedNode, which uses
 * ToInternalElementKind or ToExternalElementKind depending on whether the node lands inside the
 * subject boundary. AssignAndPersistNextLayerSeedLayoutAsync then runs the layout service over the
 * collected seed nodes and saves their geometry. IsNameAvailable trims the name and hands it to
 * the diagram repository. AutoLayout loads a diagram's nodes and boundaries, lays them out,
 * optionally saves them and returns their geometry, while ValidateConnectorEndpoints returns
 * either null or the message of the first broken rule.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApiCore.Extensions;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Models;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Gallerel.WebApiCore.ApiControllers;

public partial class C4DiagramsController : ControllerBase
{
    /// <summary>
    /// Projects a source-layer node into a newly created diagram.
    /// Nodes placed inside the boundary get the subject boundary; all others are persisted at root level.
    /// </summary>
    private async Task<C4DiagramNodeModel> EnsureProjectedSeedNodeAsync(
        bool isInsideBoundary,
        C4DiagramNodeModel sourceNode,
        int createdDiagramId,
        int subjectBoundaryId,
        C4DiagramType targetDiagramType,
        C4DiagramNodeModel scopeEntityNode,
        Dictionary<(C4NodeEntityType Type, int Id), C4DiagramNodeModel> seededByRepository,
        List<C4DiagramNodeModel> seedNodes,
        Func<int> nextNodeOrder,
        Guid correlationId)
    {
        // Only nodes with a repository entity id and a type other than Unknown are deduplicated by
        // (type, id). Other actors fall to the alias branch below, and every other unlinked node
        // returns null, so callers must skip a null result.
        if (sourceNode.RepositoryEntityId != null && sourceNode.RepositoryEntityType != C4NodeEntityType.Unknown)
        {
            // The scope entity is already represented in the new diagram by scopeEntityNode, so a
            // source node pointing at the same entity maps onto it instead of creating a second
            // copy.
            if (sourceNode.RepositoryEntityType == scopeEntityNode.RepositoryEntityType &&
                sourceNode.RepositoryEntityId == scopeEntityNode.RepositoryEntityId)
            {
                return scopeEntityNode;
            }

            // The .Value call cannot fail here because the null check above has already passed.
            var sourceKey = (sourceNode.RepositoryEntityType, sourceNode.RepositoryEntityId.Value);
            // seededByRepository and seedNodes are shared across every call for one created
            // diagram. For example, two source nodes that both reference (type X, 42) produce a
            // single inserted node, and the second call returns the first one.
            if (seededByRepository.TryGetValue(sourceKey, out var existingSeedNode))
            {
                return existingSeedNode;
            }

            // nextNodeOrder() runs only when a node is actually created, so reused nodes do not
            // consume an order value.
            var projectedNode = BuildProjectedSeedNode(sourceNode, createdDiagramId, subjectBoundaryId, isInsideBoundary, targetDiagramType, nextNodeOrder());
            // The insert returns the new key, which is written back onto the model so later steps
            // can refer to the persisted node.
            var createdProjectedId = await _nodeRepository.InsertAsync(projectedNode, correlationId);
            projectedNode.C4DiagramNodeId = createdProjectedId;

            // Both registries are updated: the dictionary serves repository-key lookups, and the
            // list feeds actor matching and the later layout pass.
            seededByRepository[sourceKey] = projectedNode;
            seedNodes.Add(projectedNode);

            return projectedNode;
        }

        // Unlinked actors are matched by alias, ignoring case, and only against seed nodes in the
        // same placement. Inside the boundary the match needs subjectBoundaryId, and outside it
        // needs a null boundary, so the same alias used in both places yields two nodes.
        if (sourceNode.C4ElementKind is C4ElementKind.Actor_Internal or C4ElementKind.Actor_External)
        {
            var matchingSeedActor = seedNodes.FirstOrDefault(n =>
                string.Equals(n.Alias, SanitizeToken(sourceNode.Alias ?? sourceNode.DisplayName ?? $"node_{sourceNode.C4DiagramNodeId}"), StringComparison.OrdinalIgnoreCase) &&
                n.C4DiagramBoundaryId == (isInsideBoundary ? subjectBoundaryId : (int?)null));

            if (matchingSeedActor != null)
            {
                return matchingSeedActor;
            }

            var projectedActor = BuildProjectedSeedNode(sourceNode, createdDiagramId, subjectBoundaryId, isInsideBoundary, targetDiagramType, nextNodeOrder());

            var actorId = await _nodeRepository.InsertAsync(projectedActor, correlationId);
            projectedActor.C4DiagramNodeId = actorId;
            seedNodes.Add(projectedActor);

            return projectedActor;
        }

        // A node that is neither repository-linked nor an actor is not projected into the new
        // diagram.
        return null;
    }

    private static C4DiagramNodeModel BuildProjectedSeedNode(
        C4DiagramNodeModel sourceNode,
        int createdDiagramId,
        int subjectBoundaryId,
        bool isInsideBoundary,
        C4DiagramType targetDiagramType,
        int nodeOrder)
    {
        // The alias falls back from Alias to DisplayName to node_{id} and is always sanitized. The
        // boundary is set only for inside placement, and the element kind is converted by
        // placement, for example SoftwareSystem_Internal placed outside becomes
        // SoftwareSystem_External.
        return new C4DiagramNodeModel
        {
            C4DiagramId = createdDiagramId,
            C4DiagramBoundaryId = isInsideBoundary ? subjectBoundaryId : null,
            Alias = SanitizeToken(sourceNode.Alias ?? sourceNode.DisplayName ?? $"node_{sourceNode.C4DiagramNodeId}"),
            DisplayName = sourceNode.DisplayName,
            C4ElementKind = isInsideBoundary
                ? ToInternalElementKind(sourceNode.C4ElementKind, targetDiagramType)
                : ToExternalElementKind(sourceNode.C4ElementKind, targetDiagramType),
            RepositoryEntityType = sourceNode.RepositoryEntityType,
            RepositoryEntityId = sourceNode.RepositoryEntityId,
            Technology = sourceNode.Technology,
            Description = sourceNode.Description,
            LifecycleState = sourceNode.LifecycleState,
            NodeOrder = nodeOrder
        };
    }

    /// <summary>
    /// Converts a source element kind to its internal counterpart in the next layer
    /// — used when a source node gets embedded inside the newly created subject boundary
    /// (e.g. Container_External → Container_Internal).
    /// </summary>
    private static C4ElementKind ToInternalElementKind(C4ElementKind sourceKind, C4DiagramType targetDiagramType)
    {
        // Only Container and Component target diagrams remap kinds, and every other target type
        // returns the source kind unchanged. Both the internal and external higher-level kinds
        // collapse into the target level's internal kind, for example SystemDatabase_External
        // becomes ContainerDatabase_Internal in a container diagram. Kinds not listed, such as
        // actors, pass through unchanged.
        return targetDiagramType switch
        {
            C4DiagramType.ContainerDiagram => sourceKind switch
            {
                C4ElementKind.SoftwareSystem_Internal => C4ElementKind.Container_Internal,
                C4ElementKind.SoftwareSystem_External => C4ElementKind.Container_Internal,
                C4ElementKind.SystemDatabase_Internal => C4ElementKind.ContainerDatabase_Internal,
                C4ElementKind.SystemDatabase_External => C4ElementKind.ContainerDatabase_Internal,
                C4ElementKind.SystemQueue_Internal => C4ElementKind.ContainerQueue_Internal,
                C4ElementKind.SystemQueue_External => C4ElementKind.ContainerQueue_Internal,
                C4ElementKind.Container_External => C4ElementKind.Container_Internal,
                C4ElementKind.ContainerDatabase_External => C4ElementKind.ContainerDatabase_Internal,
                C4ElementKind.ContainerQueue_External => C4ElementKind.ContainerQueue_Internal,
                _ => sourceKind
            },
            C4DiagramType.ComponentDiagram => sourceKind switch
            {
                C4ElementKind.SoftwareSystem_Internal => C4ElementKind.Component_Internal,
                C4ElementKind.SoftwareSystem_External => C4ElementKind.Component_Internal,
                C4ElementKind.Container_Internal => C4ElementKind.Component_Internal,
                C4ElementKind.Container_External => C4ElementKind.Component_Internal,
                C4ElementKind.SystemDatabase_Internal => C4ElementKind.ComponentDatabase_Internal,
                C4ElementKind.SystemDatabase_External => C4ElementKind.ComponentDatabase_Internal,
                C4ElementKind.ContainerDatabase_Internal => C4ElementKind.ComponentDatabase_Internal,
                C4ElementKind.ContainerDatabase_External => C4ElementKind.ComponentDatabase_Internal,
                C4ElementKind.SystemQueue_Internal => C4ElementKind.ComponentQueue_Internal,
                C4ElementKind.SystemQueue_External => C4ElementKind.ComponentQueue_Internal,
                C4ElementKind.ContainerQueue_Internal => C4ElementKind.ComponentQueue_Internal,
                C4ElementKind.ContainerQueue_External => C4ElementKind.ComponentQueue_Internal,
                C4ElementKind.Component_External => C4ElementKind.Component_Internal,
                C4ElementKind.ComponentDatabase_External => C4ElementKind.ComponentDatabase_Internal,
                C4ElementKind.ComponentQueue_External => C4ElementKind.ComponentQueue_Internal,
                _ => sourceKind
            },
            _ => sourceKind
        };
    }

    /// <summary>
    /// Converts an internal element kind to its external counterpart — used when a node
    /// remains outside the newly created subject boundary (e.g. SoftwareSystem_Internal → SoftwareSystem_External).
    /// </summary>
    private static C4ElementKind ToExternalElementKind(C4ElementKind sourceKind, C4DiagramType targetDiagramType)
    {
        // Internal kinds flip to their external counterparts and external kinds stay as they are,
        // regardless of the target type. Any unlisted kind falls to the default:
        // SoftwareSystem_External for a container diagram target and Container_External for any
        // other target.
        return sourceKind switch
        {
            C4ElementKind.Actor_Internal => C4ElementKind.Actor_External,
            C4ElementKind.SoftwareSystem_Internal => C4ElementKind.SoftwareSystem_External,
            C4ElementKind.SystemDatabase_Internal => C4ElementKind.SystemDatabase_External,
            C4ElementKind.SystemQueue_Internal => C4ElementKind.SystemQueue_External,
            C4ElementKind.Container_Internal => C4ElementKind.Container_External,
            C4ElementKind.ContainerDatabase_Internal => C4ElementKind.ContainerDatabase_External,
            C4ElementKind.ContainerQueue_Internal => C4ElementKind.ContainerQueue_External,
            C4ElementKind.Component_Internal => C4ElementKind.Component_External,
            C4ElementKind.ComponentDatabase_Internal => C4ElementKind.ComponentDatabase_External,
            C4ElementKind.ComponentQueue_Internal => C4ElementKind.ComponentQueue_External,
            C4ElementKind.Actor_External => C4ElementKind.Actor_External,
            C4ElementKind.SoftwareSystem_External => C4ElementKind.SoftwareSystem_External,
            C4ElementKind.SystemDatabase_External => C4ElementKind.SystemDatabase_External,
            C4ElementKind.SystemQueue_External => C4ElementKind.SystemQueue_External,
            C4ElementKind.Container_External => C4ElementKind.Container_External,
            C4ElementKind.ContainerDatabase_External => C4ElementKind.ContainerDatabase_External,
            C4ElementKind.ContainerQueue_External => C4ElementKind.ContainerQueue_External,
            C4ElementKind.Component_External => C4ElementKind.Component_External,
            C4ElementKind.ComponentDatabase_External => C4ElementKind.ComponentDatabase_External,
            C4ElementKind.ComponentQueue_External => C4ElementKind.ComponentQueue_External,
            _ => targetDiagramType == C4DiagramType.ContainerDiagram ? C4ElementKind.SoftwareSystem_External : C4ElementKind.Container_External
        };
    }

    private static string BuildNextLayerSubjectAlias(
        C4DiagramType targetDiagramType,
        string scopeEntityLabel,
        int? scopeEntityId)
    {
        // Container diagrams get the sys prefix and all other target types get ctr.
        var prefix = targetDiagramType == C4DiagramType.ContainerDiagram ? "sys" : "ctr";
        // The id is preferred over the label. With id 17 the result is sys_17, and with no id and
        // the label "Order Service" it is sys_order_service.
        var token = scopeEntityId.HasValue ? scopeEntityId.Value.ToString() : scopeEntityLabel;
        return $"{prefix}_{SanitizeToken(token)}";
    }

    /// <summary>
    /// Runs the layout algorithm on the new diagram's nodes and boundaries so they are saved
    /// with concrete position, width and height from the start.
    /// Skipped when the layout service is unavailable or there are no nodes.
    /// </summary>
    private async Task AssignAndPersistNextLayerSeedLayoutAsync(
        C4DiagramType diagramType,
        C4DiagramBoundaryModel boundary,
        List<C4DiagramNodeModel> nodes,
        Guid correlationId)
    {
        // When the layout is skipped, the nodes and the boundary keep whatever geometry they were
        // inserted with.
        if (_layoutService == null || nodes.Count == 0)
        {
            return;
        }

        // Only the single subject boundary takes part in the layout. The models are saved
        // afterwards as they stand, so the positions assigned here must already be written onto
        // them.
        var boundaries = new List<C4DiagramBoundaryModel> { boundary };
        _layoutService.AssignLayout(nodes, boundaries, diagramType);

        foreach (var node in nodes)
        {
            // Updates run one at a time under the caller's correlationId, one call per node,
            // before the boundary is saved.
            await _nodeRepository.UpdateAsync(node, correlationId);
        }

        await _boundaryRepository.UpdateAsync(boundary, correlationId);
    }

    private static string NextLayerFlowKey(int createdSourceNodeId,int createdTargetNodeId, C4DiagramConnectorModel flow)
    {
        // Two flows give the same key only when the created endpoints and every listed attribute
        // match, for example 12:15:calls:HTTPS:... Because of string interpolation, a null Label
        // and an empty Label produce the same text.
        return $"{createdSourceNodeId}:{createdTargetNodeId}:{flow.Label}:{flow.Protocol}:{flow.Direction}:{flow.IsBidirectional}:{flow.IsDashed}:{flow.MessageTypeId}:{flow.RelOrder}";
    }

    private static string SanitizeToken(string value)
    {
        // Each input character adds at most one output character, so a buffer the length of the
        // input is always large enough.
        var chars = new char[value.Length];
        var count = 0;
        foreach (var c in value)
        {
            // Letters and digits are kept and lowercased, including non-ASCII letters, because
            // char.IsLetterOrDigit accepts them.
            if (char.IsLetterOrDigit(c))
            {
                chars[count++] = char.ToLowerInvariant(c);
                continue;
            }

            // A run of other characters collapses into a single underscore, so "a--b" becomes a_b.
            if (count > 0 && chars[count - 1] == '_')
            {
                continue;
            }

            chars[count++] = '_';
        }

        // Edge underscores are trimmed: "  Order--API v2 " builds _order_api_v2_ and returns
        // order_api_v2. An all-symbol input such as "--" trims to an empty string.
        var token = count == 0 ? string.Empty : new string(chars, 0, count).Trim('_');
        // Empty input and symbol-only input both end up as item, so the returned token is never
        // empty.
        return token.Length == 0 ? "item" : token;
    }

    private static bool IsCompareCandidate(C4DiagramModel currentDiagram, C4DiagramModel candidate)
    {
        // A candidate must share the set, the diagram type, the scope type and the scope id, so
        // the current diagram itself also satisfies this test.
        return candidate.C4DiagramSetId == currentDiagram.C4DiagramSetId
            && candidate.DiagramType == currentDiagram.DiagramType
            && candidate.ScopeEntityType == currentDiagram.ScopeEntityType
            && candidate.ScopeEntityId == currentDiagram.ScopeEntityId;
    }

    private static bool HasSameArchitecturalScope(C4DiagramModel left, C4DiagramModel right)
    {
        // Only the scope is compared; the set and the diagram type are ignored here.
        return left.ScopeEntityType == right.ScopeEntityType
            && left.ScopeEntityId == right.ScopeEntityId;
    }

    private static int GetCompareCandidateSortRank(C4DiagramState diagramState)
    {
        // A lower rank sorts first: Published is 0, ReadyForReview is 1, Draft is 2, and any other
        // state is 3.
        return diagramState switch
        {
            C4DiagramState.Published => 0,
            C4DiagramState.ReadyForReview => 1,
            C4DiagramState.Draft => 2,
            _ => 3
        };
    }

    /// <summary>
    ///     Determines whether a proposed diagram name is available, optionally within a diagram set.
    /// </summary>
    /// <param name="name">Proposed diagram name.</param>
    /// <param name="id">Diagram identifier being updated. Optional.</param>
    /// <param name="c4DiagramSetId">Diagram set identifier. Optional.</param>
    /// <returns>True when the name is available.</returns>
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("IsNameAvailable")]
    [Route("{id:int}/IsNameAvailable")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccessExempt]
    public async Task<ActionResult<ApiCollection>> IsNameAvailable(
        string name,
        int? id = null,
        int? c4DiagramSetId = null)
    {
        try
        {
            // A blank or whitespace-only name is reported as unavailable without a repository
            // call.
            if (string.IsNullOrWhiteSpace(name))
            {
                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, false));
            }

            // The id and c4DiagramSetId values pass through unchanged, and how they narrow the
            // check is decided by the repository.
            var result = await IsDiagramNameAvailableInternalAsync(name, id, c4DiagramSetId);

            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, result));
        }
        catch (Exception e)
        {
            // Any exception, including a repository failure, becomes an error response rather than
            // a false result.
            return EndpointError(e, "Could not determine if C4 diagram name is available", nameof(IsNameAvailable));
        }
    }

    private async Task<bool> IsDiagramNameAvailableInternalAsync(
        string name,
        int? id = null,
        int? c4DiagramSetId = null)
    {
        // Trimming means " Sales " and "Sales" are checked as the same name, while their casing is
        // left as given.
        var normalizedName = name.Trim();

        var result = await _c4repository.IsNameAvailableAsync(normalizedName, id, c4DiagramSetId);

        return result;
    }

    /// <summary>
    /// Computes a fresh auto-layout for the diagram's nodes and boundaries and
    /// persists it when requested.
    /// </summary>
    /// <param name="id">Diagram identifier.</param>
    /// <returns>Arranged node and boundary geometry.</returns>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/auto-layout")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.DiagramsManage)]
    public async Task<ActionResult> AutoLayout(int id, [FromBody] AutoLayoutRequest body)
    {
        // One correlation id covers every update made during this request.
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            var diagram = await ResolveDiagramAsync(id);
            if (diagram == null)
            {
                // A diagram that does not resolve returns 404 before any nodes or boundaries are
                // loaded.
                return DiagramNotFound(id);
            }

            var nodes = await _nodeRepository.GetByC4DiagramIdAsync(id);
            var boundaries = await _boundaryRepository.GetByC4DiagramIdAsync(id);

            // The layout is computed even when Persist is false, so callers can preview the
            // geometry without saving it.
            _layoutService.AssignLayout(nodes, boundaries, diagram.DiagramType);

            if (body.Persist)
            {
                // Nodes are saved before boundaries, one awaited update each, and all share the
                // request's correlationId.
                foreach (var node in nodes)
                {
                    await _nodeRepository.UpdateAsync(node, correlationId);
                }

                foreach (var boundary in boundaries)
                {
                    await _boundaryRepository.UpdateAsync(boundary, correlationId);
                }
            }

            // The response reports the geometry left on the models by the layout, whether or not
            // it was saved.
            return Ok(new
            {
                nodes = nodes.Select(n => new { id = n.C4DiagramNodeId, x = n.X, y = n.Y, width = n.Width, height = n.Height }),
                boundaries = boundaries.Select(b => new { id = b.C4DiagramBoundaryId, x = b.X, y = b.Y, width = b.Width, height = b.Height })
            });
        }
        catch (Exception e)
        {
            // ChildEndpointError also receives the diagram id along with the message and the
            // endpoint name.
            return ChildEndpointError(e, "Could not auto-layout diagram", nameof(AutoLayout), id);
        }
    }

    /// <summary>
    /// Validates C4 connector endpoint rules:
    /// - Connectors cannot link a node to itself.
    /// - Source and target nodes must exist in the diagram.
    /// - Both endpoints must have element kinds allowed in the diagram type.
    /// - Except for dynamic diagrams, no duplicate connector (in either direction) may already exist.
    /// </summary>
    private static string ValidateConnectorEndpoints(C4DiagramModel diagram, int sourceNodeId, int targetNodeId, int? excludeConnectorId = null)
    {
        // The rules are checked in order and the first failure's message is returned, so a
        // self-link is reported even when the node id does not exist.
        if (sourceNodeId == targetNodeId)
        {
            return "A connector cannot link a node to itself.";
        }

        // Both endpoints are looked up by id only among this diagram's nodes, so a node from
        // another diagram counts as not found.
        var sourceNode = diagram.Nodes.Find(n => n.C4DiagramNodeId == sourceNodeId);
        var targetNode = diagram.Nodes.Find(n => n.C4DiagramNodeId == targetNodeId);

        if (sourceNode == null || targetNode == null)
        {
            return "Source or target node not found in the diagram.";
        }

        var sourceKindAllowed = IsConnectorAllowedForDiagramType(sourceNode.C4ElementKind, diagram.DiagramType);
        var targetKindAllowed = IsConnectorAllowedForDiagramType(targetNode.C4ElementKind, diagram.DiagramType);

        // The message names the groups of both kinds even when only one of them is disallowed.
        if (!sourceKindAllowed || !targetKindAllowed)
        {
            return $"{diagram.DiagramType} diagrams do not allow connections involving {KindGroupLabel(sourceNode.C4ElementKind)} → {KindGroupLabel(targetNode.C4ElementKind)}.";
        }

        // Except for dynamic diagrams, connectors are not allowed in either direction between the same pair of nodes.
        if (diagram.DiagramType != C4DiagramType.Dynamic && diagram.Connectors != null)
        {
            // excludeConnectorId lets an edit skip comparing a connector against itself; when it
            // is null, no connector is excluded. For example, if A→B already exists, adding B→A is
            // rejected, but re-saving A→B with its own id passes.
            var duplicateConnector = diagram.Connectors.Exists(c =>
                c.C4DiagramConnectorId != excludeConnectorId
                // Forward direction: source→target
                && (c.SourceC4DiagramNodeId == sourceNodeId && c.TargetC4DiagramNodeId == targetNodeId
                    // Reverse direction: target→source
                    || c.SourceC4DiagramNodeId == targetNodeId && c.TargetC4DiagramNodeId == sourceNodeId));

            if (duplicateConnector)
            {
                return "A connector already exists between these nodes. To reverse the direction, edit the existing connector's Direction property.";
            }
        }

        return null;
    }

    private static bool IsConnectorAllowedForDiagramType(C4ElementKind kind, C4DiagramType diagramType)
    {
        // Landscape and context diagrams allow persons and systems. Container diagrams add
        // containers and container instances, while component and dynamic diagrams allow persons,
        // systems, containers and components. Deployment diagrams allow containers, container
        // instances and DeploymentNode, and any other diagram type accepts every kind.
        return diagramType switch
        {
            C4DiagramType.Landscape or C4DiagramType.ContextDiagram => IsPerson(kind) || IsSystem(kind),
            C4DiagramType.ContainerDiagram => IsPerson(kind) || IsSystem(kind) || IsContainer(kind) || IsContainerInstance(kind),
            C4DiagramType.ComponentDiagram or C4DiagramType.Dynamic =>
                IsPerson(kind) || IsSystem(kind) || IsContainer(kind) || IsComponent(kind),
            C4DiagramType.Deployment => IsContainer(kind) || IsContainerInstance(kind) || kind == C4ElementKind.DeploymentNode,
            _ => true
        };
    }
}

/*
 * Supporting logic for the C4 diagram controller, plus two endpoints: a diagram-name availability
 * check and an auto-layout run. The kind-mapping helpers, alias builder and token sanitizer turn
 * elements of one diagram into the element kinds and identifiers of the next layer down (Container
 * or Component). Next-layer creation writes a drill-down/drill-up link pair and persists a seed
 * layout. Connector validation decides, by diagram type, which element kinds may be joined and
 * blocks duplicate connectors. Node seeding copies denormalized properties from a bound System,
 * Service, Integration or Contract record, and a failure there is only logged.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Models;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// API controller for C4 diagram operations
    /// </summary>
    public partial class C4DiagramsController : ControllerBase
    {
        /// <summary>
        /// Maps a kind to the internal kind used one layer down, keeping its flavour (plain,
        /// service or integration). For a Container target, systems of either side and external
        /// containers become internal containers. For a Component target, systems and containers
        /// become internal components. For example, ExternalService with a Component target gives
        /// InternalServiceComponent. Persons, deployment kinds and every other target type return
        /// the source kind unchanged.
        /// </summary>
        private static C4ElementKind ToInternalElementKind(C4ElementKind sourceKind, C4DiagramType targetDiagramType)
        {
            return targetDiagramType switch
            {
                C4DiagramType.Container => sourceKind switch
                {
                    C4ElementKind.InternalSystem or C4ElementKind.ExternalSystem => C4ElementKind.InternalContainer,
                    C4ElementKind.InternalService or C4ElementKind.ExternalService => C4ElementKind.InternalServiceContainer,
                    C4ElementKind.InternalIntegration or C4ElementKind.ExternalIntegration => C4ElementKind.InternalIntegrationContainer,
                    C4ElementKind.ExternalContainer => C4ElementKind.InternalContainer,
                    C4ElementKind.ExternalServiceContainer => C4ElementKind.InternalServiceContainer,
                    C4ElementKind.ExternalIntegrationContainer => C4ElementKind.InternalIntegrationContainer,
                    _ => sourceKind
                },
                C4DiagramType.Component => sourceKind switch
                {
                    C4ElementKind.InternalSystem or C4ElementKind.ExternalSystem
                        or C4ElementKind.InternalContainer or C4ElementKind.ExternalContainer => C4ElementKind.InternalComponent,
                    C4ElementKind.InternalService or C4ElementKind.ExternalService
                        or C4ElementKind.InternalServiceContainer or C4ElementKind.ExternalServiceContainer => C4ElementKind.InternalServiceComponent,
                    C4ElementKind.InternalIntegration or C4ElementKind.ExternalIntegration
                        or C4ElementKind.InternalIntegrationContainer or C4ElementKind.ExternalIntegrationContainer => C4ElementKind.InternalIntegrationComponent,
                    C4ElementKind.ExternalComponent => C4ElementKind.InternalComponent,
                    C4ElementKind.ExternalServiceComponent => C4ElementKind.InternalServiceComponent,
                    C4ElementKind.ExternalIntegrationComponent => C4ElementKind.InternalIntegrationComponent,
                    _ => sourceKind
                },
                _ => sourceKind
            };
        }
        /// <summary>
        /// Maps internal kinds to their external counterpart at the same level, and EmployeePerson
        /// to Person. External kinds and Person map to themselves. Only kinds matched by no arm,
        /// such as ContainerInstance or InfrastructureNode, use targetDiagramType: ExternalSystem
        /// for a Container target, otherwise ExternalContainer.
        /// </summary>
        private static C4ElementKind ToExternalElementKind(C4ElementKind sourceKind, C4DiagramType targetDiagramType)
        {
            return sourceKind switch
            {
                C4ElementKind.EmployeePerson => C4ElementKind.Person,
                C4ElementKind.InternalSystem => C4ElementKind.ExternalSystem,
                C4ElementKind.InternalService => C4ElementKind.ExternalService,
                C4ElementKind.InternalIntegration => C4ElementKind.ExternalIntegration,
                C4ElementKind.InternalContainer => C4ElementKind.ExternalContainer,
                C4ElementKind.InternalServiceContainer => C4ElementKind.ExternalServiceContainer,
                C4ElementKind.InternalIntegrationContainer => C4ElementKind.ExternalIntegrationContainer,
                C4ElementKind.InternalComponent => C4ElementKind.ExternalComponent,
                C4ElementKind.InternalServiceComponent => C4ElementKind.ExternalServiceComponent,
                C4ElementKind.InternalIntegrationComponent => C4ElementKind.ExternalIntegrationComponent,
                C4ElementKind.Person => C4ElementKind.Person,
                C4ElementKind.ExternalSystem => C4ElementKind.ExternalSystem,
                C4ElementKind.ExternalService => C4ElementKind.ExternalService,
                C4ElementKind.ExternalIntegration => C4ElementKind.ExternalIntegration,
                C4ElementKind.ExternalContainer => C4ElementKind.ExternalContainer,
                C4ElementKind.ExternalServiceContainer => C4ElementKind.ExternalServiceContainer,
                C4ElementKind.ExternalIntegrationContainer => C4ElementKind.ExternalIntegrationContainer,
                C4ElementKind.ExternalComponent => C4ElementKind.ExternalComponent,
                C4ElementKind.ExternalServiceComponent => C4ElementKind.ExternalServiceComponent,
                C4ElementKind.ExternalIntegrationComponent => C4ElementKind.ExternalIntegrationComponent,
                _ => targetDiagramType == C4DiagramType.Container ? C4ElementKind.ExternalSystem : C4ElementKind.ExternalContainer
            };
        }

        /// <summary>
        /// Builds the alias for the subject of a new layer. A Container target gets "sys", any
        /// other target gets "ctr". The scope entity id wins over the label when present. Container
        /// with id 42 gives "sys_42"; Component with no id and label "Order API" gives
        /// "ctr_order_api".
        /// </summary>
        private static string BuildNextLayerSubjectAlias(C4DiagramType targetDiagramType, string scopeEntityLabel, int? scopeEntityId)
        {
            var prefix = targetDiagramType == C4DiagramType.Container ? "sys" : "ctr";
            var scope = scopeEntityId.HasValue ? scopeEntityId.Value.ToString() : scopeEntityLabel;
            return $"{prefix}_{SanitizeToken(scope)}";
        }

        /// <summary>
        /// Writes the two auto-created navigation links between a diagram and the diagram just
        /// created from it. The DrillDown link can be anchored at a node of the source. The DrillUp
        /// link can be anchored at the created subject boundary. Each link is checked by the link
        /// candidate service against its source diagram's current links, and an invalid link is
        /// skipped without raising an error.
        /// </summary>
        private async Task CreateNextLayerLinksAsync(C4DiagramModel sourceDiagram, C4DiagramModel createdDiagram, int? sourceNodeId, int? createdSubjectBoundaryId, Guid correlationId)
        {
            var sourceLinks = await _c4repository.GetLinksForDiagramAsync(sourceDiagram.C4DiagramId);
            var sourceToCreated = new C4DiagramLinkModel
            {
                SourceC4DiagramId = sourceDiagram.C4DiagramId,
                SourceC4DiagramNodeId = sourceNodeId,
                TargetC4DiagramId = createdDiagram.C4DiagramId,
                LinkType = C4DiagramLinkType.DrillDown,
                IsAutoCreated = true
            };
            if (_linkCandidateService.ValidateLink(sourceToCreated, sourceLinks, sourceDiagram, createdDiagram).IsValid)
            {
                await _c4repository.CreateLinkAsync(sourceToCreated, correlationId);
            }

            // This read comes after the drill-down link may have been written, so the second
            // validation sees repository state from after the first write.
            var createdLinks = await _c4repository.GetLinksForDiagramAsync(createdDiagram.C4DiagramId);
            var createdToSource = new C4DiagramLinkModel
            {
                SourceC4DiagramId = createdDiagram.C4DiagramId,
                SourceC4DiagramBoundaryId = createdSubjectBoundaryId,
                TargetC4DiagramId = sourceDiagram.C4DiagramId,
                LinkType = C4DiagramLinkType.DrillUp,
                IsAutoCreated = true
            };
            if (_linkCandidateService.ValidateLink(createdToSource, createdLinks, createdDiagram, sourceDiagram).IsValid)
            {
                await _c4repository.CreateLinkAsync(createdToSource, correlationId);
            }
        }

        /// <summary>
        /// Lays out a freshly created next-layer diagram and saves the positions. With no layout
        /// service or no nodes, nothing is laid out or saved, and the boundary is left as is.
        /// </summary>
        private async Task AssignAndPersistNextLayerSeedLayoutAsync(C4DiagramType diagramType, C4DiagramBoundaryModel boundary, List<C4DiagramNodeModel> nodes, Guid correlationId)
        {
            if (_layoutService == null || nodes.Count == 0)
            {
                return;
            }

            // AssignLayout takes a list of boundaries, so the single subject boundary is wrapped.
            // The positions it assigns are read back from these same node and boundary objects
            // when they are saved below.
            var boundaries = new List<C4DiagramBoundaryModel> { boundary };
            _layoutService.AssignLayout(nodes, boundaries, diagramType);

            // Each node is saved separately under the shared correlation id, then the boundary is
            // saved last.
            foreach (var node in nodes)
            {
                await _nodeRepository.UpdateAsync(node, correlationId);
            }

            await _boundaryRepository.UpdateAsync(boundary, correlationId);
        }

        /// <summary>
        /// Turns free text into a lowercase identifier token. Letters and digits are kept in
        /// lowercase, and any run of other characters collapses to one underscore. Leading and
        /// trailing underscores are then trimmed. For example, "  Order-API v2!" builds
        /// "_order_api_v2_" and returns "order_api_v2". Empty input returns "item", but input made
        /// only of separators, such as "--", builds "_" and trims to an empty string.
        /// </summary>
        private static string SanitizeToken(string value)
        {
            // Each input character adds at most one output character, so a buffer the size of the
            // input is always large enough.
            var chars = new char[value.Length];
            var length = 0;
            foreach (var ch in value)
            {
                if (char.IsLetterOrDigit(ch))
                {
                    chars[length++] = char.ToLowerInvariant(ch);
                }
                else if (length == 0 || chars[length - 1] != '_')
                {
                    chars[length++] = '_';
                }
            }

            return length == 0 ? "item" : new string(chars, 0, length).Trim('_');
        }

        /// <summary>
        /// A candidate qualifies only if it matches the current diagram on all four fields: diagram
        /// set, diagram type, scope entity type and scope entity id.
        /// </summary>
        private static bool IsCompareCandidate(C4DiagramModel currentDiagram, C4DiagramModel candidate)
        {
            return candidate.C4DiagramSetId == currentDiagram.C4DiagramSetId
                && candidate.DiagramType == currentDiagram.DiagramType
                && candidate.ScopeEntityType == currentDiagram.ScopeEntityType
                && candidate.ScopeEntityId == currentDiagram.ScopeEntityId;
        }

        /// <summary>
        /// Compares scope entity type and id only, ignoring diagram set and diagram type.
        /// </summary>
        private static bool HasSameArchitecturalScope(C4DiagramModel left, C4DiagramModel right)
        {
            return left.ScopeEntityType == right.ScopeEntityType
                && left.ScopeEntityId == right.ScopeEntityId;
        }

        /// <summary>
        /// Draft ranks 0, Review 1 and Accepted 2, and every other state ranks 3, so an ascending
        /// sort on this rank lists drafts first.
        /// </summary>
        private static int GetCompareCandidateSortRank(C4DiagramState diagramState)
        {
            return diagramState switch
            {
                C4DiagramState.Draft => 0,
                C4DiagramState.Review => 1,
                C4DiagramState.Accepted => 2,
                _ => 3
            };
        }

        /// <summary>
        /// Check if C4 diagram name is available (No side effects)
        /// </summary>
        /// <param name="name">Diagram name to check</param>
        /// <param name="id">Optional diagram ID to exclude from check (for updates)</param>
        /// <param name="c4DiagramSetId">Optional diagram set ID to scope the check</param>
        /// <returns>True if name is available, false otherwise</returns>
        /// <response code="200">Name check completed</response>
        /// <response code="401">Unauthorized access</response>
        /// <response code="500">Internal server error</response>
        [HttpGet]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<ApiCollection>> IsNameAvailable(string name, int? id = null, int? c4DiagramSetId = null)
        {
            try
            {
                // A blank or whitespace-only name is reported as unavailable without querying the
                // repository.
                if (string.IsNullOrWhiteSpace(name))
                {
                    // The result is wrapped in the standard collection envelope with a 200 status,
                    // the same as a real lookup.
                    return Ok(ApiCollectionHelper.GetOkApiCollection<bool>(HttpContext, false));
                }

                bool isAvailable = await IsDiagramNameAvailableInternalAsync(name, id, c4DiagramSetId);
                return Ok(ApiCollectionHelper.GetOkApiCollection<bool>(HttpContext, isAvailable));
            }
            catch (Exception exception)
            {
                // Any failure, including one from the repository, becomes a standard error
                // response instead of propagating.
                return EndpointError(exception, "Could not determine if C4 diagram name is available", "IsNameAvailable");
            }
        }

        private async Task<bool> IsDiagramNameAvailableInternalAsync(string name, int? id = null, int? c4DiagramSetId = null)
        {
            // The name is trimmed before the lookup, so "  Billing " is checked as "Billing". The
            // id to exclude and the set scope are passed through to the repository unchanged.
            var trimmed = name.Trim();
            var isAvailable = await _c4repository.IsNameAvailableAsync(trimmed, id, c4DiagramSetId);
            return isAvailable;
        }

        /// <summary>
        /// Run auto-layout for a specific C4 diagram, optionally persisting the result.
        /// </summary>
        /// <param name="id">C4 diagram id</param>
        /// <param name="body">Auto-layout request payload</param>
        /// <returns>The resulting positions and sizes of nodes and boundaries</returns>
        [HttpPost]
        [Route("{id:int}/auto-layout")]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> AutoLayout(int id, [FromBody] AutoLayoutRequest body)
        {
            // One correlation id is created per request and shared by every update the request
            // persists.
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null)
                {
                    // An id that matches no diagram produces the not-found response before any
                    // node or boundary is loaded.
                    return DiagramNotFound(id);
                }

                var nodes = await _nodeRepository.GetByC4DiagramIdAsync(id);
                var boundaries = await _boundaryRepository.GetByC4DiagramIdAsync(id);

                // The layout is assigned onto the loaded models in place, so the response below
                // reflects it whether or not it is persisted.
                _layoutService.AssignLayout(nodes, boundaries, diagram.DiagramType);

                // When Persist is false the call is only a preview, and nothing is written.
                if (body.Persist)
                {
                    foreach (var node in nodes)
                        await _nodeRepository.UpdateAsync(node, correlationId);
                    foreach (var boundary in boundaries)
                        await _boundaryRepository.UpdateAsync(boundary, correlationId);
                }

                // Only ids, positions and sizes are returned, not the full node and boundary
                // models.
                return Ok(new { nodes = nodes.Select(n => new { n.C4DiagramNodeId, n.X, n.Y, n.Width, n.Height }), boundaries = boundaries.Select(b => new { b.C4DiagramBoundaryId, b.X, b.Y, b.Width, b.Height }) });
            }
            catch (Exception exception)
            {
                // Errors are reported through the child-endpoint error path with the diagram id
                // attached.
                return ChildEndpointError(exception, "Could not auto-layout diagram", "AutoLayout", id, null);
            }
        }

        /// <summary>
        /// Centralised endpoint-combination check for a new connector.
        /// Returns an actionable error message (or null if the combination is valid).
        ///   - Both endpoints must be allowed on the diagram's type.
        ///   - Duplicate connectors between the same nodes are blocked, except on Process diagrams.
        /// </summary>
        private static string ValidateConnectorEndpoints(C4DiagramModel diagram, int sourceNodeId, int targetNodeId, int? excludeConnectorId = null)
        {
            // A self-link is rejected first, before any node lookup.
            if (sourceNodeId == targetNodeId)
            {
                return "A connector cannot link a node to itself.";
            }

            // Both endpoints must be present in the diagram's loaded Nodes list; ids from other
            // diagrams count as not found.
            C4DiagramNodeModel? source = diagram.Nodes.Find(n => n.C4DiagramNodeId == sourceNodeId);
            C4DiagramNodeModel? target = diagram.Nodes.Find(n => n.C4DiagramNodeId == targetNodeId);

            if (source == null || target == null)
            {
                return "Source or target node not found in the diagram.";
            }

            bool sourceAllowed = IsConnectorAllowedForDiagramType(source.C4ElementKind, diagram.DiagramType);
            bool targetAllowed = IsConnectorAllowedForDiagramType(target.C4ElementKind, diagram.DiagramType);

            // Both ends must be allowed. For example, on a Context diagram, Person to
            // InternalContainer fails with "Context diagrams do not allow connections involving
            // Person → Container."
            if (!sourceAllowed || !targetAllowed)
            {
                return $"{diagram.DiagramType} diagrams do not allow connections involving {KindGroupLabel(source.C4ElementKind)} → {KindGroupLabel(target.C4ElementKind)}.";
            }

            // Duplicate check: symmetric (either direction counts).
            if (diagram.DiagramType != C4DiagramType.Process && diagram.Connectors != null)
            {
                // Direction is ignored, so if connector 5 already joins node 1 to node 2, a new
                // 2→1 connector is rejected. Passing excludeConnectorId 5 while editing connector
                // 5 lets that connector pass its own check.
                bool duplicateExists = diagram.Connectors.Exists(c =>
                    c.C4DiagramConnectorId != excludeConnectorId &&
                    ((c.SourceC4DiagramNodeId == sourceNodeId && c.TargetC4DiagramNodeId == targetNodeId) ||
                     (c.SourceC4DiagramNodeId == targetNodeId && c.TargetC4DiagramNodeId == sourceNodeId)));

                if (duplicateExists)
                {
                    return "A connector already exists between these nodes. To reverse the direction, edit the existing connector's Direction property.";
                }
            }

            // A null return means the combination is valid.
            return null;
        }

        /// <summary>
        /// Which element kinds may take part in connectors per diagram type:
        ///   - Landscape/Context : Person, System
        ///   - Container         : Person, System, Container
        ///   - Component/Process : Person, System, Container, Component
        ///   - Deployment        : Container, Container Instance, Infrastructure Node
        /// </summary>
        private static bool IsConnectorAllowedForDiagramType(C4ElementKind kind, C4DiagramType diagramType)
        {
            // Diagram types not listed here allow every kind. Deployment diagrams are the only
            // listed type that excludes persons and systems.
            return diagramType switch
            {
                C4DiagramType.SystemLandscape or C4DiagramType.Context => IsPerson(kind) || IsSystem(kind),
                C4DiagramType.Container => IsPerson(kind) || IsSystem(kind) || IsContainer(kind),
                C4DiagramType.Component or C4DiagramType.Process => IsPerson(kind) || IsSystem(kind) || IsContainer(kind) || IsComponent(kind),
                C4DiagramType.Deployment => IsContainer(kind) || kind is C4ElementKind.ContainerInstance or C4ElementKind.InfrastructureNode,
                _ => true
            };
        }

        /// <summary>
        /// These four group tests share no member kind, so each kind belongs to at most one group.
        /// </summary>
        private static bool IsPerson(C4ElementKind k) => k is C4ElementKind.EmployeePerson or C4ElementKind.Person;
        private static bool IsSystem(C4ElementKind k) => k is C4ElementKind.InternalSystem or C4ElementKind.ExternalSystem
            or C4ElementKind.InternalService or C4ElementKind.ExternalService
            or C4ElementKind.InternalIntegration or C4ElementKind.ExternalIntegration;
        private static bool IsContainer(C4ElementKind k) => k is C4ElementKind.InternalContainer
            or C4ElementKind.InternalServiceContainer
            or C4ElementKind.InternalIntegrationContainer
            or C4ElementKind.ExternalContainer
            or C4ElementKind.ExternalServiceContainer
            or C4ElementKind.ExternalIntegrationContainer;
        private static bool IsComponent(C4ElementKind k) => k is C4ElementKind.InternalComponent
            or C4ElementKind.InternalServiceComponent
            or C4ElementKind.InternalIntegrationComponent
            or C4ElementKind.ExternalComponent
            or C4ElementKind.ExternalServiceComponent
            or C4ElementKind.ExternalIntegrationComponent;
        /// <summary>
        /// Groups are tested in order and the first match supplies the label used in error
        /// messages. Kinds outside every group, other than the two deployment kinds, are labelled
        /// "Unknown".
        /// </summary>
        private static string KindGroupLabel(C4ElementKind k) => IsPerson(k) ? "Person" :
            IsSystem(k) ? "System" :
            IsContainer(k) ? "Container" :
            IsComponent(k) ? "Component" :
            k == C4ElementKind.ContainerInstance ? "Container Instance" :
            k == C4ElementKind.InfrastructureNode ? "Infrastructure Node" :
            "Unknown";

        /// <summary>
        /// Seeds C4-specific denormalized properties on a node if it is bound
        /// to a repository entity.
        /// </summary>
        private void SeedNodeC4Properties(C4DiagramNodeModel data)
        {
            // Nodes not bound to a repository entity are left untouched.
            if (!data.RepositoryEntityId.HasValue || data.RepositoryEntityType == C4NodeEntityType.None)
            {
                return;
            }

            try
            {
                // Each entity type is loaded through its own manager and copied onto the node by
                // the matching seeding helper. If the lookup returns null, the node keeps its
                // current values.
                switch (data.RepositoryEntityType)
                {
                    case C4NodeEntityType.System:
                        Gallerel.Libraries.Model.Config.System? sys = _systemManager.GetById(data.RepositoryEntityId.Value);
                        if (sys != null) Gallerel.Libraries.Core.C4NodeSeedingHelper.SeedFromSystem(data, sys);
                        break;
                    case C4NodeEntityType.Service:
                        Gallerel.Libraries.Model.Config.Service? svc = _serviceManager.GetById(data.RepositoryEntityId.Value);
                        if (svc != null) Gallerel.Libraries.Core.C4NodeSeedingHelper.SeedFromService(data, svc);
                        break;
                    case C4NodeEntityType.Integration:
                        // The integration is loaded with decrypt set to false.
                        Gallerel.Libraries.Model.Config.Integration? inf = _integrationManager.GetById(data.RepositoryEntityId.Value, decrypt: false);
                        if (inf != null) Gallerel.Libraries.Core.C4NodeSeedingHelper.SeedFromIntegration(data, inf);
                        break;
                    case C4NodeEntityType.Contract:
                        Gallerel.Libraries.Model.Config.Contract? cnt = _contractManager.GetById(data.RepositoryEntityId.Value);
                        if (cnt != null) Gallerel.Libraries.Core.C4NodeSeedingHelper.SeedFromContract(data, cnt);
                        break;
                    default:
                        // An unrecognised entity type throws here, but the catch below turns it
                        // into a logged warning, so the caller never receives it.
                        throw new ArgumentOutOfRangeException(nameof(data.RepositoryEntityType), data.RepositoryEntityType, $"Unrecognised {nameof(C4NodeEntityType)} value: {data.RepositoryEntityType}");
                }
            }
            catch (Exception ex)
            {
                // Seeding is best-effort - failures are logged and do not fail the caller.
                _logger.LogWarning(ex, "Failed to seed C4 properties for node (EntityType={EntityType}, EntityId={EntityId})", data.RepositoryEntityType, data.RepositoryEntityId);
            }
        }
    }
}

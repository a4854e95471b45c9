/*
 * Partial ASP.NET Core API controller for C4 diagrams that serves assistance suggestions and
 * previews, returns an informational AI-assistance response, and creates or edits diagram
 * boundaries. Every endpoint first loads the diagram through ResolveDiagramAsync and returns a 404
 * collection when it is absent, so later steps can rely on an existing diagram. Exceptions are
 * caught per endpoint and turned into logged 500 responses by EndpointError or ChildEndpointError.
 * Static helpers mask runtime entity details according to the caller's view rights. Editing a
 * boundary also copies its repository binding to the boundary's representative node and to linked
 * lineage nodes in other diagrams of the set.
 */
#pragma warning disable S1135 // Track uses of "TODO" tags

using Dapper;

using global::Dapper;

using LazyCache;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;

using Newtonsoft.Json;

using Gallerel.Libraries.AspNetCore.Authorization;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi.Search;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Models.Generic.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Api.Siren;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Utils;
using Gallerel.WebAPICore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// File used to Call RestAPI methods related to C4 diagram management.
/// </summary>
[ApiController]
[Route("api/C4Diagrams")]
[ServiceFilterAttribute(typeof(Gallerel.WebAPICore.Filters.MapifyFeatureRequiredFilter))]
[ServiceFilterAttribute(typeof(Gallerel.WebAPICore.Filters.C4DiagramAccessRequiredFilter))]
[ServiceFilterAttribute(typeof(Gallerel.WebAPICore.Filters.C4DiagramExportCacheFilter))]
[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
public partial class C4DiagramsController : ControllerBase
{
    private readonly ILogger<C4DiagramsController> _logger;

    /// <summary>
    /// Repositories used below: the diagram repository loads diagrams by id, the boundary
    /// repository inserts and updates boundaries, and the node repository saves nodes whose
    /// repository binding changed.
    /// </summary>
    private readonly Gallerel.Libraries.Core.C4DiagramRepository _c4repository;
    private readonly Gallerel.Libraries.Core.C4DiagramBoundaryRepository _boundaryRepository;
    private readonly Gallerel.Libraries.Core.C4DiagramNodeRepository _nodeRepository;
    private readonly IMermaidRenderingService _mermaidRenderer;
    private readonly IAppCache _cache;
    private readonly PermissionsService _permissionsService;
    private readonly ScopedSettings _scopedSettings;

    /// <summary>Access log.</summary>
    private readonly LogSearchManager _logSearchManager;

    /// <summary>Access log.</summary>
    private readonly LogDatabasesManager _logDatabasesManager;        
    private readonly LogViewService _logViewService;
    private readonly UserService _userService;
    private readonly MonitorViewManager _monitorViewManager;
    private readonly ResourceManager _resourceManager;
    private readonly CustomMetaDataManager _customMetaDataManager;
    private readonly CustomMetaDataService _customMetaDataService;
    private readonly IC4LinkCandidateService _linkCandidateService;
    private readonly IC4DiagramLinkSyncService _linkSyncService;
    private readonly IC4LayoutService _layoutService;
    private readonly IC4DiagramSetSecurityService _c4DiagramSetSecurityService;
    private readonly DomainManager _domainManager;
    private readonly Libraries.Core.SystemManager _systemManager;
    private readonly ServiceManager _serviceManager;
    private readonly IntegrationManager _integrationManager;
    private readonly ContractManager _contractManager;
    private readonly IC4DiagramAssistanceService _assistanceService;

    private readonly bool _useContracts = false;

    /// <summary>
    /// Returns the assistance service's suggestions for an existing diagram. The optional query
    /// values are passed through unchanged, so the service decides what null entity filters or
    /// includeDismissed=false mean. The loaded diagram only guards existence; the service receives
    /// the id, not the model.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(List<C4DiagramAssistanceSuggestion>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{diagramId:int}/assistance/suggestions")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<List<C4DiagramAssistanceSuggestion>>> GetAssistanceSuggestions(
        int diagramId,
        [FromQuery] int? repositoryEntityType = null,
        [FromQuery] int? repositoryEntityId = null,
        [FromQuery] bool includeDismissed = false)
    {
        try
        {
            var diagram = await ResolveDiagramAsync(diagramId);
            if (diagram is null)
            {
                return DiagramNotFound(diagramId);
            }

            var suggestions = await _assistanceService.GetSuggestionsAsync(
                diagramId,
                repositoryEntityType,
                repositoryEntityId,
                includeDismissed);

            return Ok(suggestions);
        }
        catch (Exception ex)
        {
            // Any exception from the lookup or the service becomes a logged 500;
            // "AssistanceSuggestions" becomes part of the structured log placeholder names.
            return EndpointError(ex, "Could not get assistance suggestions for the diagram", "AssistanceSuggestions");
        }
    }

    /// <summary>
    /// Previews assistance changes for a diagram. The body is optional, and a missing body passes
    /// null rule ids to the service.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(C4DiagramAssistancePreviewResult))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{diagramId:int}/assistance/preview")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<C4DiagramAssistancePreviewResult>> PreviewAssistance(
        int diagramId,
        [FromBody] C4DiagramAssistanceApplyRequest? request = null)
    {
        try
        {
            var diagram = await ResolveDiagramAsync(diagramId);
            if (diagram is null)
            {
                return DiagramNotFound(diagramId);
            }

            var preview = await _assistanceService.PreviewAssistanceAsync(diagramId, request?.RuleIds);
            // A null preview from the service is reported with the same 404 message as a missing
            // diagram, so callers cannot tell the two cases apart.
            if (preview is null)
            {
                return DiagramNotFound(diagramId);
            }

            return Ok(preview);
        }
        catch (Exception ex)
        {
            return EndpointError(ex, "Could not preview assistance changes for the diagram", "PreviewAssistance");
        }
    }

    /// <summary>
    /// Placeholder endpoint for AI-powered assistance.
    /// </summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{diagramId:int}/ai-assistance")]
    [HttpPost]
    [Authorize(Policy = "Administrator")]
    public async Task<ActionResult> RequestAiAssistance(
        int diagramId,
        [FromBody] AiAssistanceRequestDto? request = null)
    {
        try
        {
            var diagram = await ResolveDiagramAsync(diagramId);
            if (diagram is null)
            {
                return DiagramNotFound(diagramId);
            }

            // Fixed list of three capability entries, the same for every diagram.
            var availableCapabilities = new List<object>
            {
                new
                {
                    action = "coverage",
                    description = "View Coverage Matrix"
                },
                new
                {
                    action = "additions",
                    description = "View Addition Suggestions"
                },
                new
                {
                    action = "impacts",
                    description = "Review Impacts"
                }
            };

            // The response echoes the route id and the resolved diagram's name next to the
            // message.
            return Ok(new
            {
                message = $"AI assistance for diagram '{diagram.Name}' is available. Use the built-in coverage matrix and suggestion engine for deterministic analysis. AI-powered insights will be available when the MCP provider integration is fully wired.",
                capabilities = availableCapabilities,
                diagramId,
                diagramName = diagram.Name
            });
        }
        catch (Exception ex)
        {
            return EndpointError(ex, "Could not process AI assistance request for the diagram", "AiAssistance");
        }
    }

    /// <summary>
    /// Returns the diagram stored in HttpContext.Items under "C4:ResolvedDiagram" only when it is a
    /// C4DiagramModel whose id equals the requested one; otherwise it queries the repository. For
    /// example, with diagram 7 stored, a request for id 7 skips the database, while id 8 triggers
    /// GetByIdAsync(8). The id check keeps a stored diagram from being used for a different route
    /// value.
    /// </summary>
    private async Task<C4DiagramModel?> ResolveDiagramAsync(int id)
    {
        if (HttpContext.Items.TryGetValue("C4:ResolvedDiagram", out var resolvedDiagram))
        {
            var cachedDiagram = resolvedDiagram as C4DiagramModel;
            if (cachedDiagram is not null && cachedDiagram.C4DiagramId == id)
            {
                return cachedDiagram;
            }
        }

        return await _c4repository.GetByIdAsync(id);
    }

    /// <summary>
    /// Builds an API collection carrying status 404 and a message that names the missing id,
    /// wrapped in a NotFoundObjectResult.
    /// </summary>
    private NotFoundObjectResult DiagramNotFound(int id)
    {
        var gallerelCollection = ApiCollectionHelper.GetApiCollection(404, $"The provided C4 diagram id '{id}' does not match with any of the existing diagrams.");

        return NotFound(gallerelCollection);
    }

    /// <summary>
    /// Variant of EndpointError for child resources that also logs the diagram id and an optional
    /// entity id; a null entityId is logged as null. The action name is interpolated into the
    /// template while doubled braces stay literal, so "AddBoundary" yields placeholders such as
    /// {C4Diagrams_AddBoundary_RequestUri}. The four arguments fill the four placeholders in order.
    /// </summary>
    private ObjectResult ChildEndpointError(System.Exception ex, string message, string action, int diagramId, int? entityId = null)
    {
        var gallerelCollection = ApiCollectionHelper.GetApiCollection(500, message, ex);

        _logger.LogError(ex, $"Uri: '{{C4Diagrams_{action}_RequestUri}}', {{C4Diagrams_{action}_ErrorMessage}}, C4DiagramId: '{{C4DiagramId}}', C4EntityId: '{{C4EntityId}}'", new object[] { HttpContext.GetRequestUriString(), gallerelCollection.GetErrorMessageForLog(), diagramId, entityId });

        return StatusCode(500, gallerelCollection);
    }

    /// <summary>
    /// Creates a 500 collection from the message and exception, logs it with the request URI under
    /// two action-specific placeholders, and returns it with status 500.
    /// </summary>
    private ObjectResult EndpointError(System.Exception ex, string message, string action)
    {
        var gallerelCollection = ApiCollectionHelper.GetApiCollection(500, message, ex);

        _logger.LogError(ex, $"Uri: '{{C4Diagrams_{action}_RequestUri}}', {{C4Diagrams_{action}_ErrorMessage}}", new object[] { HttpContext.GetRequestUriString(), gallerelCollection.GetErrorMessageForLog() });

        return StatusCode(500, gallerelCollection);
    }

    /// <summary>
    /// Drops zero and negative ids and removes duplicates, and a null input yields an empty list
    /// rather than null. For example, 3, 0, 3, -1, 5 gives a list holding 3 and 5.
    /// </summary>
    private static List<int> DistinctPositiveIds(IEnumerable<int>? entityIds)
    {
        return entityIds?
            .Where(id => id > 0)
            .Distinct()
            .ToList() ?? new List<int>();
    }

    /// <summary>
    /// Decides what a caller may see of one runtime entity. Systems and contracts come back as the
    /// same instance when the matching view right is held and as null otherwise. Services come back
    /// as a new, masked copy. Any other entity type always yields null. The monitoring flags affect
    /// only services.
    /// </summary>
    private static C4RuntimeEntityDetailsModel? FilterRuntimeEntityDetail(
        C4RuntimeEntityDetailsModel detail,
        bool canViewSystems,
        bool canViewServices,
        bool canViewContracts,
        bool canViewMonitoring,
        bool canExecuteMonitoringActions)
    {
        switch (detail.RepositoryEntityType)
        {
            case C4NodeEntityType.System:
                return canViewSystems ? detail : null;
            case C4NodeEntityType.Contract:
                return canViewContracts ? detail : null;
            case C4NodeEntityType.Service:
                // A service stays visible when either service or monitoring view rights are held;
                // a monitoring-only caller gets monitoring fields but no description.
                if (!canViewServices && !canViewMonitoring)
                {
                    return null;
                }

                return new C4RuntimeEntityDetailsModel
                {
                    RepositoryEntityType = detail.RepositoryEntityType,
                    RepositoryEntityId = detail.RepositoryEntityId,
                    EntityDescription = canViewServices ? detail.EntityDescription : null,
                    Enrichment = FilterServiceEnrichment(detail.Enrichment, detail.OperationalSummary as C4ServiceOperationalSummary, canViewServices, canViewMonitoring, canExecuteMonitoringActions),
                    OperationalSummary = FilterServiceOperationalSummary(detail.OperationalSummary as C4ServiceOperationalSummary, canViewServices, canViewMonitoring, canExecuteMonitoringActions)
                };
            default:
                return null;
        }
    }

    /// <summary>
    /// Builds a masked copy of a service's enrichment. Remote actions require both the monitoring
    /// view and execute rights. When the enrichment is null, an entry is still created if those
    /// rights are held and the operational summary reports a remote action. For example, null
    /// enrichment, both rights true and RemoteActionAvailable true yields CustomMetaDataCount 0,
    /// ExternalUrl null and HasRemoteActions true.
    /// </summary>
    private static C4ViewModeNodeEnrichmentModel? FilterServiceEnrichment(
        C4ViewModeNodeEnrichmentModel? enrichment,
        C4ServiceOperationalSummary? operationalSummary,
        bool canViewServices,
        bool canViewMonitoring,
        bool canExecuteMonitoringActions)
    {
        var hasRemoteActions = canViewMonitoring && canExecuteMonitoringActions;

        if (enrichment is null
            && (!hasRemoteActions || operationalSummary?.RemoteActionAvailable != true))
        {
            return null;
        }

        // Article links are always returned empty from this method.
        return new C4ViewModeNodeEnrichmentModel
        {
            CustomMetaDataCount = canViewServices ? enrichment?.CustomMetaDataCount ?? 0 : 0,
            ExternalUrl = canViewServices ? enrichment?.ExternalUrl : null,
            HasRemoteActions = hasRemoteActions && (enrichment?.HasRemoteActions == true || operationalSummary?.RemoteActionAvailable == true),
            ArticleLinks = new List<C4NodeArticleLinkModel>()
        };
    }

    /// <summary>
    /// Returns a new summary in which the monitoring state and resource count fall back to
    /// "NotConfigured" and 0 without monitoring rights, and the service counts fall to 0 without
    /// service rights. Direction is copied in every case. A null summary gives null.
    /// </summary>
    private static C4OperationalSummaryBase? FilterServiceOperationalSummary(
        C4ServiceOperationalSummary? operationalSummary,
        bool canViewServices,
        bool canViewMonitoring,
        bool canExecuteMonitoringActions)
    {
        if (operationalSummary is null)
        {
            return null;
        }

        var hasRemoteActions = canViewMonitoring && canExecuteMonitoringActions;

        return new C4ServiceOperationalSummary
        {
            MonitoringState = canViewMonitoring ? operationalSummary.MonitoringState : "NotConfigured",
            ResourceCount = canViewMonitoring ? operationalSummary.ResourceCount : 0,
            RemoteActionAvailable = hasRemoteActions && operationalSummary.RemoteActionAvailable,
            TransportContractsCount = canViewServices ? operationalSummary.TransportContractsCount : 0,
            BpmsCount = canViewServices ? operationalSummary.BpmsCount : 0,
            IntegrationsCount = canViewServices ? operationalSummary.IntegrationsCount : 0,
            C4DiagramUsageCount = canViewServices ? operationalSummary.C4DiagramUsageCount : 0,
            CustomMetaDataCount = canViewServices ? operationalSummary.CustomMetaDataCount : 0,
            Direction = operationalSummary.Direction
        };
    }

    // ======================================================================
    // BOUNDARIES
    // ======================================================================

    /// <summary>Create a new boundary in a C4 diagram.</summary>
    /// <param name="id">C4 diagram id.</param>
    /// <param name="data">New boundary data.</param>
    [ProducesResponseType(201, Type = typeof(C4DiagramBoundaryModel))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/boundaries")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult> AddBoundary(int id, C4DiagramBoundaryModel data)
    {
        // One correlation id is shared by the insert and the optional alias update, so both writes
        // carry the same id.
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            var diagram = await ResolveDiagramAsync(id);
            if (diagram is null)
            {
                return DiagramNotFound(id);
            }

            // The route id overrides any diagram id sent in the body.
            data.C4DiagramId = id;

            // Domain defaults fill only values the caller left unset: a None boundary type takes
            // the domain's default type, and an empty description takes its default type label. An
            // unknown domain id leaves the data unchanged.
            if (data.DomainId.HasValue)
            {
                var domain = _domainManager.GetById(data.DomainId.Value);
                if (domain is not null)
                {
                    if (domain.DefaultBoundaryType.HasValue && data.BoundaryType == Gallerel.Libraries.Model.Config.Types.C4BoundaryType.None)
                    {
                        data.BoundaryType = domain.DefaultBoundaryType.Value;
                    }
                    if (!string.IsNullOrEmpty(domain.DefaultTypeLabel) && string.IsNullOrEmpty(data.Description))
                    {
                        data.Description = domain.DefaultTypeLabel;
                    }
                }
            }

            // The new id is written back so the alias below, the Location header and the response
            // body all carry it.
            var boundaryId = await _boundaryRepository.InsertAsync(data, correlationId);
            data.C4DiagramBoundaryId = boundaryId;

            // A blank alias is derived from the generated id, which exists only after the insert,
            // hence a second write; boundary 42 becomes "bnd_42".
            if (string.IsNullOrWhiteSpace(data.Alias))
            {
                data.Alias = $"bnd_{boundaryId}";
                await _boundaryRepository.UpdateAsync(data, correlationId);
            }

            // Responds 201 with a Location of /api/C4Diagrams/{id}/boundaries/{boundaryId} and the
            // saved data.
            return Created($"/api/C4Diagrams/{id}/boundaries/{boundaryId}", data);
        }
        catch (System.Exception ex)
        {
            return ChildEndpointError(ex, "Could not insert boundary", "AddBoundary", id);
        }
    }

    /// <summary>Edit a boundary in a C4 diagram.</summary>
    /// <param name="id">C4 diagram id.</param>
    /// <param name="boundaryId">Boundary id.</param>
    /// <param name="data">Updated boundary data.</param>
    [ProducesResponseType(200, Type = typeof(C4DiagramBoundaryModel))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/boundaries/{boundaryId:int}")]
    [HttpPut]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult> EditBoundary(int id, int boundaryId, C4DiagramBoundaryModel data)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            var diagram = await ResolveDiagramAsync(id);
            if (diagram is null)
            {
                return DiagramNotFound(id);
            }

            // Layered diagrams accept structural updates only in the Draft state; any other state
            // returns 409 with a message tagged C4_LAYERED_DRAFT_ONLY.
            if (diagram.DiagramMode == C4DiagramMode.Layered && diagram.DiagramState != C4DiagramState.Draft)
            {
                var gallerelCollection = ApiCollectionHelper.GetApiCollection(
                    409,
                    $"[C4_LAYERED_DRAFT_ONLY] Layered structural updates are restricted to Draft diagrams. Diagram '{id}' is currently '{diagram.DiagramState}'.");
                return Conflict(gallerelCollection);
            }

            // A component type override is kept only in Flat mode; otherwise the flag is forced
            // false and the type id cleared. For example, a Layered draft sent with override true
            // and type 5 is saved with override false and a null type.
            var isFlatComponentTypeOverrideAllowed = diagram.DiagramMode == C4DiagramMode.Flat;
            data.IsComponentTypeOverridden = isFlatComponentTypeOverrideAllowed && data.IsComponentTypeOverridden;
            if (!data.IsComponentTypeOverridden)
            {
                data.C4ComponentTypeId = null;
            }

            // Route values overwrite any ids in the body, so the update always targets the
            // boundary named in the URL.
            data.C4DiagramBoundaryId = boundaryId;
            data.C4DiagramId = id;

            await _boundaryRepository.UpdateAsync(data, correlationId);

            // Binding propagation runs only when an entity type is supplied; the entity id may
            // still be null and goes through NormalizeRequestedBinding.
            if (data.RepositoryEntityType.HasValue)
            {
                await SynchronizeBoundaryLineageBindingAsync(
                    diagram,
                    boundaryId,
                    data.RepositoryEntityType,
                    data.RepositoryEntityId,
                    correlationId);
            }

            return Ok(data);
        }
        catch (System.Exception ex)
        {
            // The boundary id is logged as the entity id.
            return ChildEndpointError(ex, "Could not update boundary", "EditBoundary", id, boundaryId);
        }
    }

    /// <summary>
    /// Copies a requested repository binding from a boundary onto its representative node, then
    /// onto each linked lineage node found for the diagram and its set. If no representative node
    /// is found, it returns before touching any lineage node. Each node is saved separately with
    /// the shared correlation id. An exception from any load or update propagates to EditBoundary's
    /// handler, and this method does not undo updates already made.
    /// </summary>
    private async Task SynchronizeBoundaryLineageBindingAsync(
        C4DiagramModel currentDiagram,
        int boundaryId,
        int? requestedRepositoryEntityType,
        int? requestedRepositoryEntityId,
        Guid correlationId)
    {
        var normalizedBinding = NormalizeRequestedBinding(requestedRepositoryEntityType, requestedRepositoryEntityId);

        var representativeNode = ResolveBoundaryRepresentativeNode(currentDiagram, boundaryId);
        if (representativeNode is null)
        {
            return;
        }

        ApplyRepositoryBinding(representativeNode, normalizedBinding.EntityType, normalizedBinding.EntityId);
        await _nodeRepository.UpdateAsync(representativeNode, correlationId);

        // Lineage references are looked up from the diagram id and its set id, and each one names
        // a diagram and a node within it.
        var lineageNodeReferences = await ResolveLinkedLineageNodeReferencesAsync(currentDiagram.C4DiagramId, currentDiagram.C4DiagramSetId);
        foreach (var nodeRef in lineageNodeReferences)
        {
            // Target diagrams are loaded straight from the repository, since the diagram stored
            // for this request belongs only to the route id.
            var targetDiagram = await _c4repository.GetByIdAsync(nodeRef.DiagramId);
            if (targetDiagram is null)
            {
                // A reference whose diagram or node no longer exists is skipped instead of failing
                // the whole propagation.
                continue;
            }

            var targetNode = targetDiagram.Nodes.FirstOrDefault(node => node.C4DiagramNodeId == nodeRef.NodeId);
            if (targetNode is null)
            {
                continue;
            }

            ApplyRepositoryBinding(targetNode, normalizedBinding.EntityType, normalizedBinding.EntityId);
            await _nodeRepository.UpdateAsync(targetNode, correlationId);
        }
    }
}

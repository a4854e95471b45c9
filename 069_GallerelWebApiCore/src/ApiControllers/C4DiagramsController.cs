/*
 * Exposes HTTP endpoints that list improvement suggestions for a C4 diagram, preview them, and
 * write the suggested nodes, connectors and boundaries into a draft diagram, plus static helpers
 * that trim runtime entity details to what a caller's rights allow. Each endpoint first resolves
 * the diagram, reusing one already placed in the request items before querying the repository, and
 * answers 404 when none is found. Apply does not take items from the client: it re-runs the
 * preview with the same request values and writes what that returns, all writes sharing one
 * correlation id. Failures are caught per endpoint and turned into a logged 500 collection
 * response.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Utils;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers;

[ApiController]
[Route("api/C4Diagrams")]
[ServiceFilter(typeof(MapifyFeatureRequiredFilter))]
[ServiceFilter(typeof(C4RepositoryAccessRequiredFilter))]
[C4RepositoryAccess(C4RepositoryUse.View)]
[ServiceFilter(typeof(C4DiagramAccessRequiredFilter))]
[ServiceFilter(typeof(C4DiagramExportCacheFilter))]
[ServiceFilter(typeof(C4DiagramSetCacheFilter))]
[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
public partial class C4DiagramsController : ControllerBase
{
    public const string BatchStatusDeleted = "Deleted";
    public const string BatchStatusUnchanged = "Unchanged";
    public const string BatchStatusFailed = "Fail";
    public const string BatchRefusalReferenced = "Referenced";

    private readonly ILogger<C4DiagramsController> _logger;
    /// <summary>
    /// Serves both diagram lookups that miss the request cache and the connector inserts made
    /// during apply.
    /// </summary>
    private readonly C4DiagramRepository _c4repository;
    private readonly C4DiagramBoundaryRepository _boundaryRepository;
    private readonly C4DiagramNodeRepository _nodeRepository;
    private readonly C4BoundaryLineageManager _boundaryLineageManager;
    private readonly Libraries.Core.Interfaces.IMermaidRenderingService _mermaidRenderer;
    private readonly IAppCache _cache;
    private readonly PermissionsService _permissionsService;
    private readonly ScopedSettings _scopedSettings;
    private readonly LogSearchManager _logSearchManager;
    private readonly LogDatabasesManager _logDatabasesManager;
    private readonly LogViewService _logViewService;
    private readonly LogViewSearchRestrictions _logViewSearchRestrictions;
    private readonly UserService _userService;
    private readonly MonitorViewManager _monitorViewManager;
    private readonly ResourceManager _resourceManager;
    private readonly CustomMetaDataManager _customMetaDataManager;
    private readonly CustomMetaDataService _customMetaDataService;
    private readonly Libraries.Core.Interfaces.IC4LinkCandidateService _linkCandidateService;
    private readonly Libraries.Core.Interfaces.IC4LayoutService _layoutService;
    private readonly IC4DiagramSetSecurityService _c4DiagramSetSecurityService;
    private readonly DomainManager _domainManager;
    private readonly SystemManager _systemManager;
    private readonly ServiceManager _serviceManager;
    private readonly ContractManager _contractManager;
    /// <summary>
    /// Produces both the suggestion lists and the previews; apply trusts its preview output as the
    /// exact set of items to write.
    /// </summary>
    private readonly Libraries.Core.Interfaces.IC4DiagramAssistanceService _assistanceService;
    private readonly bool _useContracts;
    private readonly TransportContractManager _transportContractManager;

    #region Assistance endpoints

    [HttpGet("{diagramId:int}/assistance/suggestions")]
    [ProducesResponseType(typeof(List<C4DiagramAssistanceSuggestion>), 200)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<List<C4DiagramAssistanceSuggestion>>> GetAssistanceSuggestions(
        int diagramId,
        [FromQuery] int? repositoryEntityType = null,
        [FromQuery] int? repositoryEntityId = null,
        [FromQuery] bool includeDismissed = false)
    {
        // The diagram is resolved before the service is called, so an unknown id yields a 404
        // rather than whatever the service would return for it.
        try
        {
            var diagram = await ResolveDiagramAsync(diagramId);
            if (diagram == null)
                return DiagramNotFound(diagramId);

            // The optional entity filters and the dismissed flag are passed through unchanged;
            // omitting them leaves the filters null and excludes dismissed suggestions.
            var suggestions = await _assistanceService.GetSuggestionsAsync(diagramId, repositoryEntityType, repositoryEntityId, includeDismissed);
            return Ok(suggestions);
        }
        catch (System.Exception ex)
        {
            return EndpointError(ex, "Could not get assistance suggestions for the diagram", "AssistanceSuggestions");
        }
    }

    [HttpPost("{diagramId:int}/assistance/preview")]
    [ProducesResponseType(typeof(C4DiagramAssistancePreviewResult), 200)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<C4DiagramAssistancePreviewResult>> PreviewAssistance(
        int diagramId,
        [FromBody] C4DiagramAssistanceApplyRequest request = null)
    {
        try
        {
            // Same existence check as the suggestions endpoint, so a missing diagram is reported
            // as 404 before any preview work.
            var diagram = await ResolveDiagramAsync(diagramId);
            if (diagram == null)
                return DiagramNotFound(diagramId);

            // The body is optional; with no body every argument is null, and the service is asked
            // for a preview over all of its rules with no entity restriction.
            var preview = await _assistanceService.PreviewAssistanceAsync(diagramId, request?.RuleIds, request?.AffectedEntityId, request?.TargetEntityId);
            // A null preview is treated as the diagram having disappeared and mapped to the same
            // 404 as a failed lookup.
            if (preview == null)
                return DiagramNotFound(diagramId);

            return Ok(preview);
        }
        catch (System.Exception ex)
        {
            return EndpointError(ex, "Could not preview assistance changes for the diagram", "PreviewAssistance");
        }
    }

    /// <summary>
    /// Unlike the read endpoints, which inherit the class policy with Repository_A and View access,
    /// this one demands Repository_M and Manage repository access because it inserts rows.
    /// </summary>
    [HttpPost("{diagramId:int}/assistance/apply")]
    [ProducesResponseType(typeof(C4DiagramAssistanceApplyResult), 200)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 409)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 422)]
    [ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Manage)]
    public async Task<ActionResult<C4DiagramAssistanceApplyResult>> ApplyAssistance(
        int diagramId,
        [FromBody] C4DiagramAssistanceApplyRequest request = null)
    {
        // One sequential GUID is created per request and passed to every insert and update below,
        // so all rows written by one apply call carry the same correlation id.
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            var diagram = await ResolveDiagramAsync(diagramId);
            if (diagram == null)
                return DiagramNotFound(diagramId);

            // Only Draft diagrams accept new items; any other state is answered with 409 and the
            // current state in the message, before any preview or write happens.
            if (diagram.DiagramState != C4DiagramState.Draft)
            {
                var conflictCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.Conflict,
                    $"Cannot apply assistance to diagram '{diagramId}' because it is not in Draft state. Current state: {diagram.DiagramState}.", null);
                return StatusCode((int)HttpStatusCode.Conflict, conflictCollection);
            }

            // The rule check runs only for a non-empty list; a null or empty list skips it and the
            // preview below runs with no rule restriction.
            if (request?.RuleIds is { Count: > 0 })
            {
                // Every requested rule that IsSafeAddRule rejects is collected, so a single 422
                // response names all rejected ids at once instead of stopping at the first.
                var unsafeRules = request.RuleIds.Where(r => !C4DiagramAssistanceService.IsSafeAddRule(r)).ToList();
                if (unsafeRules.Count > 0)
                {
                    var rejected = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.UnprocessableEntity,
                        $"The following rule IDs are not safe add-only actions and cannot be applied: {string.Join(", ", unsafeRules)}.", null);
                    return UnprocessableEntity(rejected);
                }
            }

            // The preview is recomputed here with the same arguments as the preview endpoint, so
            // what gets written reflects the current diagram rather than a preview the client
            // fetched earlier.
            var preview = await _assistanceService.PreviewAssistanceAsync(diagramId, request?.RuleIds, request?.AffectedEntityId, request?.TargetEntityId);
            if (preview == null)
                return DiagramNotFound(diagramId);

            var applyResult = new C4DiagramAssistanceApplyResult();
            // A set because several items can come from the same rule; each rule id is reported
            // once however many items it produced.
            var appliedRules = new System.Collections.Generic.HashSet<string>();

            // Nodes are written first, then connectors, then boundaries.
            foreach (var nodeItem in preview.Nodes)
            {
                // Null entity type or element kind from the preview is cast from 0, so the node
                // receives the zero value of each enum.
                var nodeData = new C4DiagramNodeModel
                {
                    C4DiagramId = diagramId,
                    DisplayName = nodeItem.EntityName,
                    RepositoryEntityType = (C4NodeEntityType)(nodeItem.RepositoryEntityType ?? 0),
                    RepositoryEntityId = nodeItem.RepositoryEntityId,
                    C4ElementKind = (C4ElementKind)(nodeItem.C4ElementKind ?? 0),
                    Description = nodeItem.Description
                };

                SeedNodeC4Properties(nodeData);
                // The alias depends on the database-generated id, so each node needs an insert
                // followed by an update; for a returned id of 42 the alias becomes node_42.
                var newId = await _nodeRepository.InsertAsync(nodeData, correlationId);
                nodeData.C4DiagramNodeId = newId;
                nodeData.Alias = $"node_{newId}";
                await _nodeRepository.UpdateAsync(nodeData, correlationId);
                applyResult.AddedNodeCount++;
                appliedRules.Add(nodeItem.RuleId);
            }

            foreach (var connItem in preview.Connectors)
            {
                // A connector without both endpoint ids cannot be stored, so it is skipped with a
                // warning instead of failing the whole apply; the rest of the items are still
                // written.
                if (connItem.SourceNodeId == null || connItem.TargetNodeId == null)
                {
                    applyResult.Warnings.Add($"Skipped connector '{connItem.EntityName}': missing source or target node ID.");
                    continue;
                }

                // Endpoint ids are taken from the preview as given. Missing display values default
                // to direction 1, not bidirectional and not dashed.
                var connectorData = new C4DiagramConnectorModel
                {
                    C4DiagramId = diagramId,
                    SourceC4DiagramNodeId = connItem.SourceNodeId.Value,
                    TargetC4DiagramNodeId = connItem.TargetNodeId.Value,
                    Label = connItem.ConnectorLabel,
                    Protocol = connItem.ConnectorProtocol,
                    Direction = connItem.ConnectorDirection ?? 1,
                    IsBidirectional = connItem.ConnectorIsBidirectional ?? false,
                    IsDashed = connItem.ConnectorIsDashed ?? false
                };

                await _c4repository.InsertConnectorAsync(connectorData, correlationId);
                applyResult.AddedConnectorCount++;
                appliedRules.Add(connItem.RuleId);
            }

            foreach (var boundaryItem in preview.Boundaries)
            {
                // Every boundary added this way gets BoundaryType 1; only the display name comes
                // from the preview.
                var boundaryData = new C4DiagramBoundaryModel
                {
                    C4DiagramId = diagramId,
                    DisplayName = boundaryItem.EntityName,
                    BoundaryType = 1
                };

                // Same two-step write as nodes: insert to get the id, then update with the derived
                // alias, e.g. id 7 gives bnd_7.
                var newId = await _boundaryRepository.InsertAsync(boundaryData, correlationId);
                boundaryData.C4DiagramBoundaryId = newId;
                boundaryData.Alias = $"bnd_{newId}";
                await _boundaryRepository.UpdateAsync(boundaryData, correlationId);
                applyResult.AddedBoundaryCount++;
                appliedRules.Add(boundaryItem.RuleId);
            }

            // Preview warnings are appended after the skipped-connector warnings raised above, so
            // the response keeps both kinds.
            applyResult.Warnings.AddRange(preview.Warnings);
            // Ordinal sorting gives a culture-independent order; rules R2, R10, R2 come out as
            // R10, R2.
            applyResult.AppliedRuleIds = appliedRules.OrderBy(r => r, System.StringComparer.Ordinal).ToList();
            return Ok(applyResult);
        }
        catch (System.Exception ex)
        {
            return EndpointError(ex, "Could not apply assistance changes to the diagram", "ApplyAssistance");
        }
    }

    #endregion
    #region Route helpers

    /// <summary>Returns the pre-resolved diagram from HttpContext items if available, or falls through to DB.</summary>
    private async Task<C4DiagramModel> ResolveDiagramAsync(int id)
    {
        // The stored diagram is reused only when its id equals the requested one; otherwise, or
        // when the item is missing or of another type, the repository is queried.
        if (HttpContext.Items.TryGetValue("C4:ResolvedDiagram", out var item) &&
            item is C4DiagramModel resolved && resolved.C4DiagramId == id)
            return resolved;
        return await _c4repository.GetByIdAsync(id);
    }

    /// <summary>Removes a node's view state in one diagram; DeleteNode calls it inside its transaction, before the node row.</summary>
    private Task DeleteViewStateAsync(int c4DiagramId, int nodeId)
        => _nodeRepository.DeleteViewStateAsync(c4DiagramId, nodeId);

    private NotFoundObjectResult DiagramNotFound(int id)
    {
        // The 404 body is built as an API collection like every other error here, carrying only
        // the requested id.
        var collection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound,
            $"The provided C4 diagram id '{id}' does not match with any of the existing diagrams.", null);
        return NotFound(collection);
    }
    #endregion

    #region Shared error helpers

    /// <summary>Child-entity endpoint error: includes DiagramId + EntityId context in log.</summary>
    private ObjectResult ChildEndpointError(System.Exception ex, string message, string action, int diagramId, int? entityId = null)
    {
        // The exception is passed to the collection builder, and the resulting error text is what
        // gets logged.
        var collection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, message, ex);
        // The doubled braces survive interpolation as literal braces, so the action becomes part
        // of the placeholder names; for action "UpdateNode" the template contains
        // {C4Diagrams_UpdateNode_RequestUri}. Diagram and entity ids fill the last two
        // placeholders, and the entity id may be null.
        _logger.LogError(ex, $"Uri: '{{C4Diagrams_{action}_RequestUri}}', {{C4Diagrams_{action}_ErrorMessage}}, C4DiagramId: '{{C4DiagramId}}', C4EntityId: '{{C4EntityId}}'",
            HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog(), diagramId, entityId);
        return StatusCode((int)HttpStatusCode.InternalServerError, collection);
    }

    /// <summary>Standard endpoint error: logs Uri + error summary.</summary>
    private ObjectResult EndpointError(System.Exception ex, string message, string action)
    {
        var collection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, message, ex);
        // Same structured template as the child variant, but without the diagram and entity ids;
        // the action name still becomes part of each placeholder name.
        _logger.LogError(ex, $"Uri: '{{C4Diagrams_{action}_RequestUri}}', {{C4Diagrams_{action}_ErrorMessage}}",
            HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());
        return StatusCode((int)HttpStatusCode.InternalServerError, collection);
    }

    /// <summary>
    /// A null input gives an empty list rather than null. Zero and negative ids are dropped and
    /// duplicates removed in first-seen order, so 3, 0, 3, -1, 5 becomes 3, 5.
    /// </summary>
    private static List<int> DistinctPositiveIds(IEnumerable<int> entityIds)
        => entityIds?.Where(id => id > 0).Distinct().ToList() ?? new List<int>();

    public static C4RuntimeEntityDetailsModel FilterRuntimeEntityDetail(
        C4RuntimeEntityDetailsModel detail,
        bool canViewSystems,
        bool canViewServices,
        bool canViewContracts,
        bool canViewMonitoring,
        bool canExecuteMonitoringActions)
    {
        // Systems are returned unchanged but only with system view rights. Services and contracts
        // also pass with monitoring rights alone, and then get a trimmed copy. Every other case,
        // including unknown entity types, returns null so the caller can drop the entry.
        return detail.RepositoryEntityType switch
        {
            C4NodeEntityType.System when canViewSystems => detail,
            C4NodeEntityType.Service when canViewServices || canViewMonitoring =>
                FilterMonitoredEntityDetail(detail, canViewServices, canViewMonitoring, canExecuteMonitoringActions),
            C4NodeEntityType.Contract when canViewContracts || canViewMonitoring =>
                FilterMonitoredEntityDetail(detail, canViewContracts, canViewMonitoring, canExecuteMonitoringActions),
            _ => null
        };
    }

    private static C4RuntimeEntityDetailsModel FilterMonitoredEntityDetail(
        C4RuntimeEntityDetailsModel detail,
        bool canViewEntity,
        bool canViewMonitoring,
        bool canExecuteMonitoringActions)
    {
        // Remote actions may be exposed only when the caller can both view monitoring and execute
        // monitoring actions; either right alone is not enough.
        var remoteActionSource = canViewMonitoring && canExecuteMonitoringActions;
        // The availability flag lives on the typed summary; any other summary type, or a null
        // summary, counts as unavailable.
        var remoteActionAvailable = detail.OperationalSummary switch
        {
            C4ServiceOperationalSummary serviceSummary => serviceSummary.RemoteActionAvailable,
            C4ContractOperationalSummary contractSummary => contractSummary.RemoteActionAvailable,
            _ => false
        };

        // A new object is built instead of editing the input, so the unfiltered detail is left as
        // it was. Without entity view the description is removed; with monitoring rights only,
        // e.g. canViewEntity false and canViewMonitoring true, type and id survive but the
        // description is null.
        return new C4RuntimeEntityDetailsModel
        {
            RepositoryEntityType = detail.RepositoryEntityType,
            RepositoryEntityId = detail.RepositoryEntityId,
            EntityDescription = canViewEntity ? detail.EntityDescription : null,
            Enrichment = FilterMonitoredEntityEnrichment(detail.Enrichment, remoteActionAvailable, canViewEntity, remoteActionSource),
            OperationalSummary = FilterMonitoredEntityOperationalSummary(detail.OperationalSummary, canViewEntity, canViewMonitoring, remoteActionSource)
        };
    }

    private static C4ViewModeNodeEnrichmentModel FilterMonitoredEntityEnrichment(
        C4ViewModeNodeEnrichmentModel enrichment,
        bool remoteActionAvailable,
        bool canViewEntity,
        bool canExposeRemoteActions)
    {
        // Nothing is returned when there is no enrichment and no remote action to expose. If the
        // summary reports an available action that the caller may expose, a model is still created
        // from nothing.
        if (enrichment == null && !(canExposeRemoteActions && remoteActionAvailable))
            return null;

        // Without entity view the count is 0 and the link is null. HasRemoteActions needs exposure
        // rights plus either the stored flag or summary availability; with null enrichment,
        // exposure allowed and availability true, the result has count 0, no link and
        // HasRemoteActions true. Article links are never copied and always come back as an empty
        // list.
        return new C4ViewModeNodeEnrichmentModel
        {
            CustomMetaDataCount = canViewEntity ? enrichment?.CustomMetaDataCount ?? 0 : 0,
            ExternalUrl = canViewEntity ? enrichment?.ExternalUrl : null,
            HasRemoteActions = canExposeRemoteActions && ((enrichment?.HasRemoteActions ?? false) || remoteActionAvailable),
            ArticleLinks = new List<C4NodeArticleLinkModel>()
        };
    }
    #endregion
}

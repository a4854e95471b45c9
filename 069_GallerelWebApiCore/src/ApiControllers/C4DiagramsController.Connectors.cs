/*
 * Exposes HTTP endpoints that delete a diagram connector and that list, add, edit or delete the
 * connectors sharing one node pair. The constructor stores the injected services and settles the
 * UseContracts flag once per instance. Every endpoint follows the same order: resolve the diagram
 * from the route id, find the anchor connector in that diagram's own connector list, and only then
 * read or write through the diagram repository. The member endpoints use NormalizePair to compare
 * node pairs regardless of direction, ToMemberModel to shape response rows, and shared helpers to
 * build 404, 400 and 500 responses. Each write gets a fresh sequential correlation id that is
 * passed to the repository.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebAPICore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Extensions;
using Gallerel.WebAPICore.Filters;
using LazyCache;
using System.Text.Json;
using Gallerel.WebAPICore.Services;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Provides CRUD operations for C4 architecture diagrams.
/// </summary>
public partial class C4DiagramsController : ControllerBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="C4DiagramsController"/> class.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="repository">The C4 diagram repository instance.</param>
    /// <param name="boundaryRepository">The C4 boundary repository instance.</param>
    /// <param name="nodeRepository">The C4 node repository instance.</param>
    /// <param name="mermaidRenderer">The Mermaid renderer service instance.</param>
    /// <param name="cache">The application cache instance.</param>
    /// <param name="permissionsService">The permissions service instance.</param>
    /// <param name="logSearchManager">The log search manager instance.</param>
    /// <param name="logDatabasesManager">The log databases manager instance.</param>
    /// <param name="logViewService">The log view service instance.</param>
    /// <param name="userService">The user service instance.</param>
    /// <param name="monitorViewManager">The monitor view manager instance.</param>
    /// <param name="resourceManager">The resource manager instance.</param>
    /// <param name="customMetaDataManager">The custom metadata manager instance.</param>
    /// <param name="customMetaDataService">The custom metadata validation service instance.</param>
    /// <param name="linkCandidateService">The curated C4 link candidate service.</param>
    /// <param name="systemParameterManager">The system parameter manager instance.</param>
    /// <param name="layoutService">C4 layout service instance.</param>
    /// <param name="domainManager">Domain manager used for domain browse proxy calls.</param>
    /// <param name="systemManager">Managed system manager used for system browse proxy calls.</param>
    /// <param name="serviceManager">Managed service manager used for service browse proxy calls.</param>
    /// <param name="contractManager">Managed endpoint-contract manager used for contract browse proxy calls.</param>
    /// <param name="scopedSettings">Scoped settings for accessing Application Insights configuration.</param>
    /// <param name="assistanceService">C4 diagram assistance service for proxying Azure Log Analytics queries.</param>
    /// <param name="c4DiagramSetSecurityService">Security service for repository-scoped C4 DiagramSet access checks.</param>
    /// <param name="useContractsOverride">Optional override for the <c>UseContracts</c> system parameter. Pass <c>null</c> to read live value; pass <c>true</c> or <c>false</c> for deterministic unit tests.</param>
    /// <param name="transportContractManager">The optional <see cref="TransportContractManager"/> instance. When <c>null</c> and the <c>UseTransportContracts</c> parameter is <c>true</c>, the transport-contract lookup graph is disabled. Pass an instance or a mock in unit tests.</param>
    public C4DiagramsController(
        ILogger<C4DiagramsController> logger,
        C4DiagramRepository repository,
        C4DiagramBoundaryRepository boundaryRepository,
        C4DiagramNodeRepository nodeRepository,
        IMermaidRenderingService mermaidRenderer,
        IAppCache cache,
        PermissionsService permissionsService,
        LogSearchManager logSearchManager,
        LogDatabasesManager logDatabasesManager,
        LogViewService logViewService,
        UserService userService,
        MonitorViewManager monitorViewManager,
        ResourceManager resourceManager,
        CustomMetaDataManager customMetaDataManager,
        CustomMetaDataService customMetaDataService,
        IC4LinkCandidateService linkCandidateService,
        SystemParameterManager systemParameterManager,
        IC4LayoutService layoutService,
        DomainManager domainManager,
        SystemManager systemManager,
        ServiceManager serviceManager,
        ContractManager contractManager,
        ScopedSettings scopedSettings,
        IC4DiagramAssistanceService assistanceService,
        IC4DiagramSetSecurityService c4DiagramSetSecurityService,
        LogViewSearchRestrictions logViewSearchRestrictions,
        C4BoundaryLineageManager boundaryLineageManager,
        bool? useContractsOverride = null,
        TransportContractManager? transportContractManager = null)
    {
        // All dependencies are assigned before the UseContracts lookup below, so _logger is
        // already set when the catch block logs a warning.
        _logger = logger;
        _c4repository = repository;
        _boundaryRepository = boundaryRepository;
        _nodeRepository = nodeRepository;
        _boundaryLineageManager = boundaryLineageManager;
        _mermaidRenderer = mermaidRenderer;
        _cache = cache;
        _permissionsService = permissionsService;
        _scopedSettings = scopedSettings;
        _logSearchManager = logSearchManager;
        _logDatabasesManager = logDatabasesManager;
        _logViewService = logViewService;
        _logViewSearchRestrictions = logViewSearchRestrictions;
        _userService = userService;
        _monitorViewManager = monitorViewManager;
        _resourceManager = resourceManager;
        _customMetaDataManager = customMetaDataManager;
        _customMetaDataService = customMetaDataService;
        _linkCandidateService = linkCandidateService;
        _layoutService = layoutService;
        _c4DiagramSetSecurityService = c4DiagramSetSecurityService;
        _domainManager = domainManager;
        _systemManager = systemManager;
        _serviceManager = serviceManager;
        _contractManager = contractManager;
        _assistanceService = assistanceService;
        _transportContractManager = transportContractManager;

        // An explicit override wins and the system parameter is never read, so the result does not
        // depend on cache contents or stored parameters.
        if (useContractsOverride.HasValue)
        {
            // Caller supplied an explicit value — skip the BaseApiController dependency so that
            // C4DiagramsController can be constructed without a live HTTP request context (e.g. in unit tests).
            _useContracts = useContractsOverride.Value;
        }
        else
        {
            try
            {
                // The flag is cached under a fixed key, so the parameter manager and bool.Parse
                // run only when the cache has no entry for that key. bool.Parse accepts only
                // "true" or "false", ignoring case and surrounding whitespace; any other stored
                // text throws and lands in the catch.
                _useContracts = cache.GetOrAdd("BaseApiController_UseContracts",
                    () => bool.Parse(systemParameterManager.GetByKey(SystemParameterKeys.UseContracts).Value));
            }
            catch (Exception ex)
            {
                // Any failure, whether a missing parameter, an unparsable value or a cache error,
                // leaves the controller usable with contracts treated as off instead of failing
                // construction.
                _logger.LogWarning(ex, "Could not read the {SystemParameterKey} system parameter, assuming false", SystemParameterKeys.UseContracts);
                _useContracts = false;
            }
        }
    }

    /// <summary>
    /// Deletes a connector from the diagram.
    /// </summary>
    /// <param name="id">The unique identifier of the diagram.</param>
    /// <param name="connectorId">The unique identifier of the connector.</param>
    /// <returns>No content if deleted; 404 if not found.</returns>
    [ProducesResponseType(204)]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpDelete("{id:int}/connectors/{connectorId:int}")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Manage)]
    public async Task<ActionResult> DeleteConnector(int id, int connectorId)
    {
        // A new sequential GUID is made for each delete request and passed to the repository with
        // the delete.
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            // A null result is treated as an unknown diagram and ends the request with 404 before
            // any connector is examined.
            var diagram = await ResolveDiagramAsync(id);

            if (diagram is null)
            {
                return DiagramNotFound(id);
            }

            // The connector must appear in this diagram's own list, so an id that exists only in
            // another diagram returns 404 instead of being deleted. A null connector list is
            // handled the same way as a missing connector.
            if (diagram.Connectors is null || !diagram.Connectors.Exists(c => c.C4DiagramConnectorId == connectorId))
            {
                return ConnectorNotFound(id, connectorId);
            }

            // Deletion is by connector id alone; the membership check above is what ties it to the
            // route's diagram.
            await _c4repository.DeleteConnectorAsync(connectorId, correlationId);
            return NoContent();
        }
        catch (Exception ex)
        {
            // Any exception, including one thrown by the repository, becomes the error response
            // built by ChildEndpointError, which receives the operation name and both route ids.
            return ChildEndpointError(ex, "Could not delete connector", nameof(DeleteConnector), id, connectorId);
        }
    }

    /// <summary>
    /// Lists all connectors that belong to the same source/target node pair as the anchor connector.
    /// </summary>
    /// <param name="id">The unique identifier of the diagram.</param>
    /// <param name="connectorId">The anchor connector identifier used to resolve the node pair.</param>
    /// <returns>Relation member rows for all concrete connectors of the pair, in either direction.</returns>
    [ProducesResponseType(200, Type = typeof(List<C4ViewModeConnectorRelationMemberModel>))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpGet("{id:int}/connectors/{connectorId:int}/members")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> GetConnectorMembers(int id, int connectorId)
    {
        try
        {
            var diagram = await ResolveDiagramAsync(id);

            if (diagram is null)
            {
                return DiagramNotFound(id);
            }

            // The anchor is looked up only in the resolved diagram's connectors, so an anchor from
            // another diagram gives 404.
            var anchor = diagram.Connectors.Find(c => c.C4DiagramConnectorId == connectorId);

            if (anchor is null)
            {
                return ConnectorNotFound(id, connectorId);
            }

            // Normalising makes the comparison ignore direction: an anchor from node 7 to node 3
            // becomes (3, 7), and so does a connector from 3 to 7, so connectors in both
            // directions count as members.
            var normalized = NormalizePair(anchor.SourceC4DiagramNodeId, anchor.TargetC4DiagramNodeId);

            // The anchor matches its own normalised pair, so the list always contains at least the
            // anchor. Sorting by connector id ascending gives a stable order: connectors 12, 5 and
            // 9 on the same pair come back as 5, 9, 12.
            var members = diagram.Connectors
                .Where(c =>
                {
                    var candidate = NormalizePair(c.SourceC4DiagramNodeId, c.TargetC4DiagramNodeId);
                    return candidate.Source == normalized.Source
                        && candidate.Target == normalized.Target;
                })
                .OrderBy(c => c.C4DiagramConnectorId)
                .Select(ToMemberModel)
                .ToList();

            // The result holds ToMemberModel rows, which keep each connector's stored source and
            // target, so callers can still see the direction of each member.
            return Ok(members);
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, "Could not list connector members", nameof(GetConnectorMembers), id, connectorId);
        }
    }

    /// <summary>
    /// Adds a concrete connector member to the same node pair as the anchor connector.
    /// </summary>
    /// <param name="id">The unique identifier of the diagram.</param>
    /// <param name="connectorId">The anchor connector identifier that resolves the node pair.</param>
    /// <param name="data">Concrete member values.</param>
    /// <returns>Created member connector row.</returns>
    [ProducesResponseType(201, Type = typeof(C4ViewModeConnectorRelationMemberModel))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpPost("{id:int}/connectors/{connectorId:int}/members")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Manage)]
    public async Task<ActionResult> AddConnectorMember(int id, int connectorId, [FromBody] C4ConnectorMemberRequestDto data)
    {
        // A new correlation id is made for each add request and passed with the insert.
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            var diagram = await ResolveDiagramAsync(id);

            if (diagram is null)
            {
                return DiagramNotFound(id);
            }

            // The anchor serves only to fix the node pair. The new member never takes any other
            // value from it.
            var anchor = diagram.Connectors.Find(c => c.C4DiagramConnectorId == connectorId);

            if (anchor is null)
            {
                return ConnectorNotFound(id, connectorId);
            }

            // Source and target are copied as stored on the anchor, not normalised, so the new
            // member keeps the anchor's direction. The diagram id comes from the route, and no
            // connector id is set; the saved row returned below carries it.
            var member = new C4DiagramConnectorModel
            {
                C4DiagramId = id,
                SourceC4DiagramNodeId = anchor.SourceC4DiagramNodeId,
                TargetC4DiagramNodeId = anchor.TargetC4DiagramNodeId,
                Label = data.Label,
                Protocol = data.Protocol,
                Direction = data.Direction,
                RelOrder = data.RelOrder,
                IsBidirectional = data.IsBidirectional,
                IsDashed = data.IsDashed,
                MessageTypeId = data.MessageTypeId
            };

            // The saved row, not the request object, supplies the new connector id and any values
            // the repository fills in, such as MessageTypeName in the response.
            var savedMember = await _c4repository.InsertConnectorAsync(member, correlationId);
            var memberModel = ToMemberModel(savedMember);

            // The Location path is built from the route ids plus the new id; diagram 5, anchor 12
            // and new connector 40 give /api/C4Diagrams/5/connectors/12/members/40.
            return Created($"/api/C4Diagrams/{id}/connectors/{connectorId}/members/{savedMember.C4DiagramConnectorId}", memberModel);
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, "Could not create connector member", nameof(AddConnectorMember), id, connectorId);
        }
    }

    /// <summary>
    /// Updates one concrete connector member row in the target node pair.
    /// </summary>
    /// <param name="id">The unique identifier of the diagram.</param>
    /// <param name="connectorId">The anchor connector identifier.</param>
    /// <param name="memberConnectorId">The concrete member connector identifier.</param>
    /// <param name="data">Concrete member values.</param>
    /// <returns>400 when pair mismatches, 404 when not found, otherwise updated entity.</returns>
    [ProducesResponseType(200, Type = typeof(C4ViewModeConnectorRelationMemberModel))]
    [ProducesResponseType(400, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpPut("{id:int}/connectors/{connectorId:int}/members/{memberConnectorId:int}")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Manage)]
    public async Task<ActionResult> EditConnectorMember(int id, int connectorId, int memberConnectorId, [FromBody] C4ConnectorMemberRequestDto data)
    {
        // A new correlation id is made for each edit request and passed with the update.
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            var diagram = await ResolveDiagramAsync(id);

            if (diagram is null)
            {
                return DiagramNotFound(id);
            }

            // Both the anchor and the member must be found in this diagram's connector list; a
            // missing one gives 404 naming that id.
            var anchor = diagram.Connectors.Find(c => c.C4DiagramConnectorId == connectorId);

            if (anchor is null)
            {
                return ConnectorNotFound(id, connectorId);
            }

            // The member may be the anchor itself. Its pair always matches, so the anchor can be
            // edited through this endpoint.
            var member = diagram.Connectors.Find(c => c.C4DiagramConnectorId == memberConnectorId);

            if (member is null)
            {
                return ConnectorNotFound(id, memberConnectorId);
            }

            // Both pairs are normalised before comparing, so a member from 7 to 3 passes for an
            // anchor from 3 to 7, while a member from 3 to 8 is rejected with 400.
            var anchorPair = NormalizePair(anchor.SourceC4DiagramNodeId, anchor.TargetC4DiagramNodeId);
            var memberPair = NormalizePair(member.SourceC4DiagramNodeId, member.TargetC4DiagramNodeId);

            if (anchorPair.Source != memberPair.Source || anchorPair.Target != memberPair.Target)
            {
                return PairMismatch(connectorId, memberConnectorId);
            }

            // Only these seven descriptive fields are overwritten. Source, target and diagram id
            // stay as stored, so an edit can never move a member to another node pair or diagram.
            member.Label = data.Label;
            member.Protocol = data.Protocol;
            member.Direction = data.Direction;
            member.RelOrder = data.RelOrder;
            member.IsBidirectional = data.IsBidirectional;
            member.IsDashed = data.IsDashed;
            member.MessageTypeId = data.MessageTypeId;

            // The entity changed above is the one loaded with the diagram, and it is sent to the
            // repository with the new values; the returned row is what gets mapped into the
            // response.
            var savedMember = await _c4repository.UpdateConnectorAsync(member, correlationId);
            var memberModel = ToMemberModel(savedMember);

            return Ok(memberModel);
        }
        catch (Exception ex)
        {
            // The error response carries the member id rather than the anchor id.
            return ChildEndpointError(ex, "Could not update connector member", nameof(EditConnectorMember), id, memberConnectorId);
        }
    }

    /// <summary>
    /// Deletes one concrete connector member row in the target node pair.
    /// </summary>
    /// <param name="id">The unique identifier of the diagram.</param>
    /// <param name="connectorId">The anchor connector identifier.</param>
    /// <param name="memberConnectorId">The concrete member connector identifier.</param>
    /// <returns>400 when pair mismatches, 404 when not found, otherwise No Content.</returns>
    [ProducesResponseType(204)]
    [ProducesResponseType(400, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
    [HttpDelete("{id:int}/connectors/{connectorId:int}/members/{memberConnectorId:int}")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Manage)]
    public async Task<ActionResult> DeleteConnectorMember(int id, int connectorId, int memberConnectorId)
    {
        // A new correlation id is made for each member delete and passed with the delete.
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            var diagram = await ResolveDiagramAsync(id);

            if (diagram is null)
            {
                return DiagramNotFound(id);
            }

            var anchor = diagram.Connectors.Find(c => c.C4DiagramConnectorId == connectorId);

            if (anchor is null)
            {
                return ConnectorNotFound(id, connectorId);
            }

            // Lookup and pair checks match the edit endpoint, so the same 404 and 400 rules apply.
            var member = diagram.Connectors.Find(c => c.C4DiagramConnectorId == memberConnectorId);

            if (member is null)
            {
                return ConnectorNotFound(id, memberConnectorId);
            }

            // With the member equal to the anchor the pairs always match, so this endpoint can
            // also delete the anchor connector.
            var anchorPair = NormalizePair(anchor.SourceC4DiagramNodeId, anchor.TargetC4DiagramNodeId);
            var memberPair = NormalizePair(member.SourceC4DiagramNodeId, member.TargetC4DiagramNodeId);

            if (anchorPair.Source != memberPair.Source || anchorPair.Target != memberPair.Target)
            {
                return PairMismatch(connectorId, memberConnectorId);
            }

            // Only the member row is deleted. The anchor and the other members of the pair remain.
            await _c4repository.DeleteConnectorAsync(memberConnectorId, correlationId);

            return NoContent();
        }
        catch (Exception ex)
        {
            // The error response carries the member id, matching the edit endpoint.
            return ChildEndpointError(ex, "Could not delete connector member", nameof(DeleteConnectorMember), id, memberConnectorId);
        }
    }

    /// <summary>
    /// Orders the two node ids with the smaller first, so both directions of a link map to one key:
    /// (9, 4) and (4, 9) both give (4, 9). Equal ids, a connector from a node to itself, stay as
    /// they are.
    /// </summary>
    private static (int Source, int Target) NormalizePair(int sourceNodeId, int targetNodeId)
    {
        return sourceNodeId <= targetNodeId
            ? (sourceNodeId, targetNodeId)
            : (targetNodeId, sourceNodeId);
    }

    /// <summary>
    /// Copies the connector fields one to one into the response row, including MessageTypeName,
    /// which the member request does not carry and which therefore comes only from the stored
    /// connector.
    /// </summary>
    private static C4ViewModeConnectorRelationMemberModel ToMemberModel(C4DiagramConnectorModel connector)
    {
        return new C4ViewModeConnectorRelationMemberModel
        {
            C4DiagramConnectorId = connector.C4DiagramConnectorId,
            SourceC4DiagramNodeId = connector.SourceC4DiagramNodeId,
            TargetC4DiagramNodeId = connector.TargetC4DiagramNodeId,
            Label = connector.Label,
            Protocol = connector.Protocol,
            Direction = connector.Direction,
            RelOrder = connector.RelOrder,
            IsBidirectional = connector.IsBidirectional,
            IsDashed = connector.IsDashed,
            MessageTypeId = connector.MessageTypeId,
            MessageTypeName = connector.MessageTypeName
        };
    }

    /// <summary>
    /// Builds a 404 with the API collection error body. It is used for both anchor and member
    /// lookups, so the message names whichever id was not found.
    /// </summary>
    private NotFoundObjectResult ConnectorNotFound(int diagramId, int connectorId)
    {
        return NotFound(ApiCollectionHelper.GetApiCollection(
            404,
            $"Connector '{connectorId}' was not found in diagram '{diagramId}'."));
    }

    /// <summary>
    /// Builds a 400 with the API collection error body when the member's normalised node pair
    /// differs from the anchor's, naming both connector ids.
    /// </summary>
    private BadRequestObjectResult PairMismatch(int anchorConnectorId, int memberConnectorId)
    {
        return BadRequest(ApiCollectionHelper.GetApiCollection(
            400,
            $"Connector '{memberConnectorId}' does not belong to the same node pair as anchor connector '{anchorConnectorId}'."));
    }
}

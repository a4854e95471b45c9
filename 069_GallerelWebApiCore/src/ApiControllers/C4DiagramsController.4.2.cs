using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Security;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Exceptions.C4Diagram;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Dto;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Utils.C4Diagram;
using Gallerel.Libraries.Utils.Log;
using Gallerel.Libraries.Utils.Log.Dto;
using Gallerel.WebAPICore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Exceptions;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Model;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// API Controller to get C4 diagram information.
/// </summary>
[ApiController]
[Route("api/C4Diagrams")]
[ServiceFilter(typeof(MapifyFeatureRequiredFilter))]
[ServiceFilter(typeof(C4DiagramAccessRequiredFilter))]
[ServiceFilter(typeof(C4DiagramExportCacheFilter))]
[Authorize(Policy = Policies.IS_ADMINISTRATOR_OR_HAS_C4DIAGRAMSETS_READ_ACCESS)]
public partial class C4DiagramsController : ControllerBase
{
    private readonly ILogger<C4DiagramsController> _logger;
    private readonly C4DiagramRepository _c4repository;
    private readonly C4DiagramBoundaryRepository _boundaryRepository;
    private readonly C4DiagramNodeRepository _nodeRepository;
    private readonly IMermaidRenderingService _mermaidRenderer;
    private readonly LazyCache.IAppCache _cache;
    private readonly PermissionsService _permissionsService;
    private readonly ScopedSettings _scopedSettings;
    private readonly LogSearchManager _logSearchManager;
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
    private readonly SystemManager _systemManager;
    private readonly ServiceManager _serviceManager;
    private readonly IntegrationManager _integrationManager;
    private readonly ContractManager _contractManager;
    private readonly IC4DiagramAssistanceService _assistanceService;
    private readonly bool _useContracts;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="useContractsOverride">Test constructor override for the global contracts runtime gate. When omitted, resolves from SystemParameterManager + cache (matching other controllers).</param>
    public C4DiagramsController(
        ILogger<C4DiagramsController> logger,
        C4DiagramRepository repository,
        C4DiagramBoundaryRepository boundaryRepository,
        C4DiagramNodeRepository nodeRepository,
        IMermaidRenderingService mermaidRenderer,
        LazyCache.IAppCache cache,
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
        IC4DiagramLinkSyncService linkSyncService,
        SystemParameterManager systemParameterManager,
        IC4LayoutService layoutService,
        DomainManager domainManager,
        SystemManager systemManager,
        ServiceManager serviceManager,
        IntegrationManager integrationManager,
        ContractManager contractManager,
        ScopedSettings scopedSettings,
        IC4DiagramAssistanceService assistanceService,
        IC4DiagramSetSecurityService c4DiagramSetSecurityService,
        bool? useContractsOverride = default)
    {
        this._logger = logger;
        this._c4repository = repository;
        this._boundaryRepository = boundaryRepository;
        this._nodeRepository = nodeRepository;
        this._mermaidRenderer = mermaidRenderer;
        this._cache = cache;
        this._permissionsService = permissionsService;
        this._scopedSettings = scopedSettings;
        this._logSearchManager = logSearchManager;
        this._logDatabasesManager = logDatabasesManager;
        this._logViewService = logViewService;
        this._userService = userService;
        this._monitorViewManager = monitorViewManager;
        this._resourceManager = resourceManager;
        this._customMetaDataManager = customMetaDataManager;
        this._customMetaDataService = customMetaDataService;
        this._linkCandidateService = linkCandidateService;
        this._linkSyncService = linkSyncService;
        this._layoutService = layoutService;
        this._c4DiagramSetSecurityService = c4DiagramSetSecurityService;
        this._domainManager = domainManager;
        this._systemManager = systemManager;
        this._serviceManager = serviceManager;
        this._integrationManager = integrationManager;
        this._contractManager = contractManager;
        this._assistanceService = assistanceService;

        // An explicit override skips the system parameter and the cache entirely. The value is
        // therefore fixed for this instance and has no effect on what other controllers read from
        // the cache.
        if (useContractsOverride.HasValue)
        {
            this._useContracts = useContractsOverride.Value;
            return;
        }

        try
        {
            // The flag is read through a cache key shared with other controllers, so every
            // controller sees the same value until the cache entry goes away.
            this._useContracts = cache.GetOrAdd(
                "BaseApiController_UseContracts",
                () => bool.Parse(systemParameterManager.GetByKey(SystemParameterKeys.UseContracts).Value));
        }
        catch (Exception ex)
        {
            // A missing parameter, a null value or text that bool.Parse rejects falls back to
            // false. The constructor therefore never throws on a bad setting.
            logger.LogWarning(ex, "Could not read the {SystemParameterKey} system parameter, assuming false", SystemParameterKeys.UseContracts);
            this._useContracts = false;
        }
    }

    /// <summary>
    /// Get all C4 diagrams.
    /// </summary>
    /// <remarks>Returns paginated list of diagrams</remarks>
    /// <param name="filter">Search filter for diagram name or description.</param>
    /// <param name="diagramState">Filter by diagram state (0=Draft, 1=Approved, 2=Launched, 3=Archived).</param>
    /// <param name="level">Filter by C4 level (0=context, 1=container, 2=component, 3=deployment).</param>
    /// <param name="isShared">Filter by shared visibility (specification repository vs user repository).</param>
    /// <param name="numberOfItems">Defines the number of items per GET response page). <para cref="System.Int32"/> Default: 25.</param>
    /// <param name="page">The page to get from specified index.<para cref="System.Int32"/> Default: 1 (first page)</param>
    /// <param name="orderBy">Specify the order (Name, Author, Created etc).</param>
    /// <param name="tagIds">Optional comma-separated tag ids for tag-aware filtering parity.</param>
    /// <param name="scopeEntityKeys">Optional comma-separated scope entity keys in canonical format (<c>entityTypeId_entityId</c>), e.g. <c>1_42</c> or <c>1_42,3_7</c>. Returns diagrams that have explicit <c>C4DiagramEntities</c> rows matching at least one key (OR semantics). Diagrams with no entity rows are never returned. Wildcard diagram 0 is excluded in all cases.</param>
    /// <param name="customMetaDataFiltersJson">Optional custom metadata filter payload.</param>
    /// <response code="200">Usage: Rest API returns a JSON array with C4 diagrams.</response>
    /// <response code="204">Usage: Rest API returns no C4 diagrams due to filter and/or pagination.</response>
    /// <response code="401">Usage: Rest API returns status code 401 Unauthorized when contacted by anonymous user.</response>
    /// <response code="500">Usage: Rest API returns status code 500 Internal Server Error when having connection issues etc to SQL database or other internal problems.</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<C4DiagramModel>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("")]
    [HttpGet]
    [Authorize(Policy = Policies.IS_ADMINISTRATOR_OR_HAS_C4DIAGRAMSETS_READ_ACCESS)]
    public async Task<ActionResult<ApiCollection>> List(
        [FromQuery] string filter = "",
        [FromQuery] int? diagramState = null,
        [FromQuery] int? level = null,
        [FromQuery] bool? isShared = null,
        [FromQuery] int numberOfItems = 25,
        [FromQuery] int page = 1,
        [FromQuery] string orderBy = "Name",
        [FromQuery] string tagIds = null,
        [FromQuery] string scopeEntityKeys = null,
        [FromQuery] string customMetaDataFiltersJson = null,
        [FromQuery] string diagramSetName = null,
        [FromQuery] int? c4DiagramSetId = null,
        [FromQuery] bool includeRestricted = false)
    {
        try
        {
            // A page size of 0 falls back to the default of 25, as does anything below -1. The
            // value -1 itself is passed through unchanged to the count and the query. Positive
            // values are not capped here.
            if (numberOfItems == 0)
            {
                numberOfItems = 25;
            }
            else if (numberOfItems < -1)
            {
                numberOfItems = 25;
            }

            // A page of zero or less falls back to the first page, so a negative page never
            // reaches the repository.
            if (page <= 0)
            {
                page = 1;
            }

            List<int> articleTagIds = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(tagIds);

            // A malformed scope key is rejected with 400 before any repository call. It is not
            // silently ignored, which would have widened the result set.
            if (!TryParseScopeEntityKeys(scopeEntityKeys, out List<KeyValuePair<int, int>> scopeEntities, out List<string> invalidTokens))
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(
                    400,
                    $"Invalid scopeEntityKeys value(s): {string.Join(", ", invalidTokens)}. Expected comma-separated type_id pairs such as 1_42 or 3_7."));
            }

            // A blank metadata filter string is passed on as null, not as an empty list, so no
            // metadata filtering applies.
            List<CustomMetaDataFilter> customMetaDataFilters = string.IsNullOrWhiteSpace(customMetaDataFiltersJson)
                ? null
                : this._customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

            int totalCount;
            List<C4DiagramModel> diagrams;

            // The security service decides whether this request may see restricted diagram sets,
            // based on the includeRestricted flag. When it may, the unrestricted repository
            // queries are used. Otherwise both the count and the page are limited to the caller's
            // role ids. Count and page must use the same branch, so totalCount matches the items
            // that can actually be returned.
            if (this._c4DiagramSetSecurityService.CanIncludeRestrictedC4DiagramSets(includeRestricted))
            {
                totalCount = await this._c4repository.CountAllAsync(filter, diagramState, level, isShared, articleTagIds, scopeEntities, customMetaDataFilters, diagramSetName, c4DiagramSetId);

                // The page is fetched only when the requested page lies within totalCount. If it
                // does not, an empty list is returned together with the real total, so paging
                // metadata remains correct even for a page past the end.
                if (ValidationHelper.ValidPaginationGetAll(totalCount, numberOfItems, page))
                {
                    diagrams = await this._c4repository.GetAllAsync(null, isShared, numberOfItems, page, filter, orderBy, diagramState, level, articleTagIds, scopeEntities, customMetaDataFilters, diagramSetName, c4DiagramSetId);
                }
                else
                {
                    diagrams = [];
                }
            }
            else
            {
                List<int> roleIds = this._c4DiagramSetSecurityService.GetCurrentUserRoleIds();
                totalCount = await this._c4repository.CountAllByRolesAsync(roleIds, filter, diagramState, level, isShared, articleTagIds, scopeEntities, customMetaDataFilters, diagramSetName, c4DiagramSetId);

                if (ValidationHelper.ValidPaginationGetAll(totalCount, numberOfItems, page))
                {
                    diagrams = await this._c4repository.GetAllByRolesAsync(roleIds, isShared, numberOfItems, page, filter, orderBy, diagramState, level, articleTagIds, scopeEntities, customMetaDataFilters, diagramSetName, c4DiagramSetId);
                }
                else
                {
                    diagrams = [];
                }
            }

            // The paging metadata uses the page and page size after they have been adjusted above,
            // not the raw values from the query.
            ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, diagrams, new(totalCount, page, numberOfItems));
            return Ok(result);
        }
        catch (Exception e)
        {
            return this.EndpointError(e, "Could not get C4 diagrams");
        }
    }

    /// <summary>
    /// Parses canonical comma-separated scope entity keys of the form <c>entityTypeId_entityId</c>
    /// (for example <c>1_42</c> or <c>1_42,3_7</c>).
    /// </summary>
    /// <param name="scopeEntityKeys">Raw query value, or <c>null</c> when absent.</param>
    /// <param name="scopeEntities">Parsed <c>(entityTypeId, entityId)</c> pairs, or <c>null</c> when the input was blank.</param>
    /// <param name="invalidTokens">Tokens that failed to parse (empty when fully valid).</param>
    /// <returns><c>true</c> when every supplied token is well-formed (including empty/blank input); otherwise <c>false</c>.</returns>
    private static bool TryParseScopeEntityKeys(string scopeEntityKeys, out List<KeyValuePair<int, int>> scopeEntities, out List<string> invalidTokens)
    {
        scopeEntities = null;
        invalidTokens = null;

        if (string.IsNullOrWhiteSpace(scopeEntityKeys))
        {
            return true;
        }

        // Tokens are trimmed, blank entries are dropped, and duplicates are removed ignoring case
        // before parsing. For example, " 1_42, ,1_42,3_7" gives the tokens "1_42" and "3_7".
        // Tokens that differ only in leading zeros, such as "01_42", are not merged here and both
        // parse to (1, 42).
        List<string> tokens = scopeEntityKeys
            .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Input made only of commas and spaces, such as ", ,", leaves no tokens. It is treated
        // like an absent value: the method returns true with null scopeEntities, meaning no scope
        // filter.
        if (tokens.Count == 0)
        {
            return true;
        }

        scopeEntities = [];

        foreach (string token in tokens)
        {
            // RemoveEmptyEntries makes "1__42" split into two parts and parse as (1, 42). "1_42_5"
            // and "_42" fail because they do not give exactly two parts.
            string[] parts = token.Split('_', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);

            // Both ids must be positive integers within int range. "0_5", "-1_5", "1_x" and values
            // that overflow int are each collected as invalid.
            if (parts.Length != 2 ||
                !int.TryParse(parts[0], out int entityTypeId) ||
                !int.TryParse(parts[1], out int entityId) ||
                entityTypeId <= 0 ||
                entityId <= 0)
            {
                invalidTokens ??= [];
                invalidTokens.Add(token);
                // Parsing goes on after a bad token so that the 400 response lists every invalid
                // token at once, not just the first one.
                continue;
            }

            scopeEntities.Add(new KeyValuePair<int, int>(entityTypeId, entityId));
        }

        // Any invalid token discards the pairs that did parse, so the caller never filters on a
        // partial list. On success with input that is not blank, scopeEntities holds at least one
        // pair. For blank input it stays null.
        if (invalidTokens is { Count: > 0 })
        {
            scopeEntities = null;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Get single C4 diagram.
    /// </summary>
    /// <param name="id">C4 diagram id.</param>
    /// <response code="200">Usage: Rest API returns a C4 diagram.</response>
    /// <response code="401">Usage: Rest API returns status code 401 Unauthorized when contacted by anonymous user.</response>
    /// <response code="404">Usage: Rest API returns status code 404 Not Found when C4 diagram cannot be found.</response>
    /// <response code="500">Usage: Rest API returns status code 500 Internal Server Error when having connection issues etc to SQL database or other internal problems.</response>
    [ProducesResponseType(200, Type = typeof(C4DiagramModel))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [ActionName("GetById")]
    [HttpGet]
    [Authorize(Policy = Policies.IS_ADMINISTRATOR_OR_HAS_C4DIAGRAMSETS_READ_ACCESS)]
    public async Task<ActionResult<ApiCollection>> Get(int id)
    {
        try
        {
            // The diagram is resolved through a helper in another part of this partial class. A
            // null result gives 404, and any exception is reported under the GetById action name.
            C4DiagramModel c4Diagram = await this.ResolveDiagramAsync(id);

            if (c4Diagram is null)
            {
                return this.DiagramNotFound(id);
            }

            ApiCollection result = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, c4Diagram);
            return Ok(result);
        }
        catch (Exception e)
        {
            return this.EndpointError(e, "Could not get C4 diagram by id", "GetById");
        }
    }

    /// <summary>
    /// Adds a new connector member relation to an existing connector anchor relation.
    /// </summary>
    /// <param name="id">C4 diagram id that owns the connector relation.</param>
    /// <param name="connectorId">Connector anchor relation id used to resolve source and target pair.</param>
    /// <param name="data">Member values for the new connector member.</param>
    /// <response code="201">Usage: Rest API returns status code 201 Created when the connector member is added successfully.</response>
    /// <response code="400">Usage: Rest API returns status code 400 Bad Request when contacted with invalid data.</response>
    /// <response code="401">Usage: Rest API returns status code 401 Unauthorized when contacted by anonymous user or user lacking modify rights.</response>
    /// <response code="404">Usage: Rest API returns status code 404 Not Found when diagram or anchor connector cannot be found.</response>
    /// <response code="500">Usage: Rest API returns status code 500 Internal Server Error when having connection issues etc to SQL database or other internal problems.</response>
    [ProducesResponseType(201, Type = typeof(C4ViewModeConnectorRelationMemberModel))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/connectors/{connectorId:int}/members")]
    [HttpPost]
    [Authorize(Policy = Policies.IS_ADMINISTRATOR_OR_HAS_C4DIAGRAMSETS_MODIFY_ACCESS)]
    public async Task<ActionResult> AddConnectorMember(int id, int connectorId, [FromBody] C4ConnectorMemberRequestDto data)
    {
        SequentialGuid correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            C4DiagramModel c4Diagram = await this.ResolveDiagramAsync(id);
            if (c4Diagram is null)
            {
                return this.DiagramNotFound(id);
            }

            // The anchor must be a connector of this same diagram. An anchor id from another
            // diagram returns 404 even if that id exists elsewhere.
            C4DiagramConnectorModel anchorConnector = c4Diagram.Connectors.Find(c => c.C4DiagramConnectorId == connectorId);
            if (anchorConnector is null)
            {
                return this.ConnectorNotFound(id, connectorId);
            }

            // Source and target are always copied from the anchor and never taken from the request
            // body. This keeps the new member on the anchor's node pair by construction, so no
            // pair check is needed here. Direction is kept exactly as the anchor has it, not
            // normalised.
            C4DiagramConnectorModel memberConnectorToInsert = new()
            {
                C4DiagramId = id,
                SourceC4DiagramNodeId = anchorConnector.SourceC4DiagramNodeId,
                TargetC4DiagramNodeId = anchorConnector.TargetC4DiagramNodeId,
                Label = data.Label,
                Protocol = data.Protocol,
                Direction = data.Direction,
                RelOrder = data.RelOrder,
                IsBidirectional = data.IsBidirectional,
                IsDashed = data.IsDashed,
                MessageTypeId = data.MessageTypeId,
            };

            // The repository result is used for the response and the Location header, so the id in
            // the header is the one that was actually assigned. The header includes the anchor id
            // from the route.
            C4DiagramConnectorModel inserted = await this._c4repository.InsertConnectorAsync(memberConnectorToInsert, correlationId);
            C4ViewModeConnectorRelationMemberModel result = ToMemberModel(inserted);

            // Returns 201 with the location of the new member, nested under its anchor connector.
            return Created($"/api/C4Diagrams/{id}/connectors/{connectorId}/members/{inserted.C4DiagramConnectorId}", result);
        }
        catch (Exception e)
        {
            // The failing connector id is passed to the error helper under the nodeId argument
            // name.
            return this.ChildEndpointError(e, "Could not create connector member", diagramId: id, nodeId: connectorId);
        }
    }

    /// <summary>
    /// Edits a connector member relation while validating node-pair ownership against an anchor connector relation.
    /// </summary>
    /// <param name="id">C4 diagram id that owns the connector relations.</param>
    /// <param name="connectorId">Anchor connector relation id used for pair validation.</param>
    /// <param name="memberConnectorId">Connector member relation id to update.</param>
    /// <param name="data">Updated member connector values.</param>
    /// <response code="200">Usage: Rest API returns status code 200 OK with updated connector member.</response>
    /// <response code="400">Usage: Rest API returns status code 400 Bad Request for invalid payload or connector pair mismatch.</response>
    /// <response code="401">Usage: Rest API returns status code 401 Unauthorized when contacted by anonymous user or user lacking modify rights.</response>
    /// <response code="404">Usage: Rest API returns status code 404 Not Found when diagram or either connector relation cannot be found.</response>
    /// <response code="500">Usage: Rest API returns status code 500 Internal Server Error when having connection issues etc to SQL database or other internal problems.</response>
    [ProducesResponseType(200, Type = typeof(C4ViewModeConnectorRelationMemberModel))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/connectors/{connectorId:int}/members/{memberConnectorId:int}")]
    [HttpPut]
    [Authorize(Policy = Policies.IS_ADMINISTRATOR_OR_HAS_C4DIAGRAMSETS_MODIFY_ACCESS)]
    public async Task<ActionResult> EditConnectorMember(int id, int connectorId, int memberConnectorId, [FromBody] C4ConnectorMemberRequestDto data)
    {
        SequentialGuid correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            C4DiagramModel c4Diagram = await this.ResolveDiagramAsync(id);
            if (c4Diagram is null)
            {
                return this.DiagramNotFound(id);
            }

            C4DiagramConnectorModel anchorConnector = c4Diagram.Connectors.Find(c => c.C4DiagramConnectorId == connectorId);
            if (anchorConnector is null)
            {
                return this.ConnectorNotFound(id, connectorId);
            }

            // The member is looked up only in this diagram's connectors. An id that belongs to
            // another diagram therefore gives 404 here and never reaches the pair check or the
            // repository.
            C4DiagramConnectorModel memberConnector = c4Diagram.Connectors.Find(c => c.C4DiagramConnectorId == memberConnectorId);
            if (memberConnector is null)
            {
                return this.ConnectorNotFound(id, memberConnectorId);
            }

            (int left, int right) anchorPair = NormalizePair(anchorConnector.SourceC4DiagramNodeId, anchorConnector.TargetC4DiagramNodeId);
            (int left, int right) memberPair = NormalizePair(memberConnector.SourceC4DiagramNodeId, memberConnector.TargetC4DiagramNodeId);

            // Compares the two pairs after normalisation, so a member is accepted when it joins
            // the same two nodes as the anchor in either direction. Any other pair returns 400
            // rather than 404, because both relations exist in the diagram but are unrelated. This
            // check runs before the update so that a mismatched member is never written.
            if (anchorPair.left != memberPair.left || anchorPair.right != memberPair.right)
            {
                return this.PairMismatch(connectorId, memberConnectorId);
            }

            // Only the member's presentation fields are overwritten. Its id, diagram and
            // source/target node ids keep their loaded values, so an edit cannot move a member to
            // another node pair.
            memberConnector.Label = data.Label;
            memberConnector.Protocol = data.Protocol;
            memberConnector.Direction = data.Direction;
            memberConnector.RelOrder = data.RelOrder;
            memberConnector.IsBidirectional = data.IsBidirectional;
            memberConnector.IsDashed = data.IsDashed;
            memberConnector.MessageTypeId = data.MessageTypeId;

            C4DiagramConnectorModel updated = await this._c4repository.UpdateConnectorAsync(memberConnector, correlationId);
            C4ViewModeConnectorRelationMemberModel result = ToMemberModel(updated);

            return Ok(result);
        }
        catch (Exception e)
        {
            // Errors are reported against the member id, not the anchor id.
            return this.ChildEndpointError(e, "Could not update connector member", diagramId: id, nodeId: memberConnectorId);
        }
    }

    /// <summary>
    /// Deletes a connector member relation while validating node-pair ownership against an anchor connector relation.
    /// </summary>
    /// <param name="id">C4 diagram id that owns the connector relations.</param>
    /// <param name="connectorId">Anchor connector relation id used for pair validation.</param>
    /// <param name="memberConnectorId">Connector member relation id to delete.</param>
    /// <response code="204">Usage: Rest API returns status code 204 No Content on successful delete.</response>
    /// <response code="400">Usage: Rest API returns status code 400 Bad Request for connector pair mismatch.</response>
    /// <response code="401">Usage: Rest API returns status code 401 Unauthorized when contacted by anonymous user or user lacking modify rights.</response>
    /// <response code="404">Usage: Rest API returns status code 404 Not Found when diagram or either connector relation cannot be found.</response>
    /// <response code="500">Usage: Rest API returns status code 500 Internal Server Error when having connection issues etc to SQL database or other internal problems.</response>
    [ProducesResponseType(204)]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/connectors/{connectorId:int}/members/{memberConnectorId:int}")]
    [HttpDelete]
    [Authorize(Policy = Policies.IS_ADMINISTRATOR_OR_HAS_C4DIAGRAMSETS_MODIFY_ACCESS)]
    public async Task<ActionResult> DeleteConnectorMember(int id, int connectorId, int memberConnectorId)
    {
        SequentialGuid correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            C4DiagramModel c4Diagram = await this.ResolveDiagramAsync(id);
            if (c4Diagram is null)
            {
                return this.DiagramNotFound(id);
            }

            C4DiagramConnectorModel anchorConnector = c4Diagram.Connectors.Find(c => c.C4DiagramConnectorId == connectorId);
            if (anchorConnector is null)
            {
                return this.ConnectorNotFound(id, connectorId);
            }

            C4DiagramConnectorModel memberConnector = c4Diagram.Connectors.Find(c => c.C4DiagramConnectorId == memberConnectorId);
            if (memberConnector is null)
            {
                return this.ConnectorNotFound(id, memberConnectorId);
            }

            (int left, int right) anchorPair = NormalizePair(anchorConnector.SourceC4DiagramNodeId, anchorConnector.TargetC4DiagramNodeId);
            (int left, int right) memberPair = NormalizePair(memberConnector.SourceC4DiagramNodeId, memberConnector.TargetC4DiagramNodeId);

            // Uses the same pair rule as the edit endpoint. The delete runs only when anchor and
            // member join the same two nodes, so the anchor id cannot be used to remove a relation
            // from a different node pair. The anchor id may equal the member id, in which case the
            // anchor itself is deleted.
            if (anchorPair.left != memberPair.left || anchorPair.right != memberPair.right)
            {
                return this.PairMismatch(connectorId, memberConnectorId);
            }

            // Only the member id goes to the repository. The pair rule is enforced entirely by the
            // checks above, inside this controller.
            await this._c4repository.DeleteConnectorAsync(memberConnectorId, correlationId);
            return NoContent();
        }
        catch (Exception e)
        {
            return this.ChildEndpointError(e, "Could not delete connector member", diagramId: id, nodeId: memberConnectorId);
        }
    }

    /// <summary>
    /// Puts the two node ids in ascending order so that pair comparison ignores direction. For
    /// example, source 7 and target 3 become (3, 7), and so do source 3 and target 7. A member
    /// drawn the other way still counts as the same node pair as its anchor. A self-loop such as
    /// (5, 5) stays (5, 5).
    /// </summary>
    private static (int left, int right) NormalizePair(int sourceNodeId, int targetNodeId)
    {
        return sourceNodeId <= targetNodeId ? (sourceNodeId, targetNodeId) : (targetNodeId, sourceNodeId);
    }

    /// <summary>
    /// Maps a stored connector to the member response shape. MessageTypeName is taken from the
    /// connector as it is, so it carries whatever value the repository returned with it.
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
            MessageTypeName = connector.MessageTypeName,
        };
    }

    private NotFoundObjectResult ConnectorNotFound(int diagramId, int connectorId)
    {
        return this.NotFound(ApiCollectionHelper.GetApiCollection(
            404,
            $"Connector '{connectorId}' was not found in diagram '{diagramId}'."));
    }

    /// <summary>
    /// Builds the 400 response for a relation that exists in the diagram but joins a different pair
    /// of nodes than the anchor.
    /// </summary>
    private BadRequestObjectResult PairMismatch(int anchorConnectorId, int memberConnectorId)
    {
        return this.BadRequest(ApiCollectionHelper.GetApiCollection(
            400,
            $"Connector '{memberConnectorId}' does not belong to the same node pair as anchor connector '{anchorConnectorId}'."));
    }

}

/*
 * Serves an administrator-only HTTP GET endpoint that returns a graph of nodes and edges around
 * one chosen entity. A request naming a component type is answered from that type's direct
 * assignments to integrations, systems, services, domains, contracts, message types and endpoints.
 * Any other name must parse as a MapType and, for types the relations service flags, pass a BPM
 * licence check; a single exact-match filter on the entity's id and type then drives a
 * depth-limited map search whose objects and relations become nodes and edges. The focal node is
 * then given its description and web site, and linked to its assigned component type when it has
 * one. Node ids are the type name, an underscore and the numeric id, and every helper that finds
 * nodes depends on that form.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.ProductKeysCore;
using Gallerel.WebAPICore.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Error = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error;
using ResourceManager = Gallerel.Libraries.Core.ResourceManager;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
///  Mapify class for Mapify generation
/// </summary>
[ApiController]
[Route("api/Mapify")]
public class MapifyController : ControllerBase {
    /// <summary>
    /// Collaborators are injected through the constructor and kept for the controller's lifetime;
    /// the relations code reads the managers to search the map and to fetch single entities by id
    /// for metadata and component type links.
    /// </summary>
    private readonly ILogger<MapifyController> _logger;
    private readonly IMemoryCache _cache;
    private readonly RepositoryManager _repositoryManager;
    private readonly MonitorAgentManager _monitorAgentManager;
    private readonly AlarmManager _alarmManager;
    private readonly MonitorViewManager _monitorViewManager;
    private readonly StylesheetManager _stylesheetManager;
    private readonly SearchFieldManager _searchFieldManager;
    private readonly MessageTypeManager _messageTypeManager;
    private readonly EndPointManager _endPointManager;
    private readonly TransportContractManager _transportContractManager;
    private readonly LogViewManager _logViewManager;
    private readonly ResourceManager _resourceManager;
    private readonly CustomMetaDataManager _customMetaDataManager;
    private readonly CategoryManager _categoryManager;
    private readonly ApplicationManager _applicationManager;
    private readonly LogAgentManager _logAgentManager;
    private readonly FilterGroupManager _filterGroupManager;
    private readonly DisplayFieldManager _displayFieldManager;
    private readonly EventDetailManager _eventDetailManager;
    private readonly Libraries.Core.Interfaces.IC4DiagramService _c4DiagramService;
    private readonly UserNotificationManager _userNotificationManager;
    private readonly DisplayFieldConfigurationManager _displayFieldConfigurationManager;
    private readonly TimeIntervalConfigManager _timeIntervalConfigManager;
    private readonly TimeIntervalManager _timeIntervalManager;
    private readonly RoleManager _roleManager;
    private readonly IC4DiagramNodeArticlesRepository _nodeArticlesRepository;
    private readonly ArticleManager _articleManager;
    private readonly ArticleTagManager _articleTagManager;
    private readonly MapifyFieldManager _mapifyFieldManager;
    private readonly MathematicalOperatorsManager _mathematicalOperatorsManager;
    private readonly IntegrationManager _integrationManager;
    private readonly SystemManager _systemManager;
    private readonly ServiceManager _serviceManager;
    private readonly ContractManager _contractManager;
    private readonly BPMManager _bpmManager;
    private readonly DomainManager _domainManager;
    private readonly MapManager _mapManager;
    private readonly C4ComponentTypeRepository _componentTypeRepository;
    private const string UniversalMapCacheKey = "Mapify_UniversalMap";
    /// <summary>
    /// Name accepted in entityType for the component type branch, and also used as the node Type
    /// and as the node id prefix, so component type 7 becomes the node ComponentType_7.
    /// </summary>
    private const string ComponentTypeEntityTypeName = "ComponentType";

    /// <summary>
    /// Display names of operators removed from a DateTime field's operator list in
    /// ApplyKnownSearchFieldDataType, so those two choices are not offered for that data type.
    /// </summary>
    private readonly List<string> notOperatorsForLogDateTime = new List<string> {
        "Not Empty",
        "Empty"
    };

    /// <summary>
    /// Receives every dependency from the service container and stores each in its matching field;
    /// no work is done here beyond assignment.
    /// </summary>
    public MapifyController(
        ILogger<MapifyController> logger,
        IMemoryCache cache,
        RepositoryManager repositoryManager,
        MonitorAgentManager monitorAgentManager,
        AlarmManager alarmManager,
        MonitorViewManager monitorViewManager,
        StylesheetManager stylesheetManager,
        SearchFieldManager searchFieldManager,
        MessageTypeManager messageTypeManager,
        EndPointManager endPointManager,
        TransportContractManager transportContractManager,
        LogViewManager logViewManager,
        ResourceManager resourceManager,
        CustomMetaDataManager customMetaDataManager,
        CategoryManager categoryManager,
        ApplicationManager applicationManager,
        LogAgentManager logAgentManager,
        FilterGroupManager filterGroupManager,
        DisplayFieldManager displayFieldManager,
        EventDetailManager eventDetailManager,
        Libraries.Core.Interfaces.IC4DiagramService c4DiagramService,
        UserNotificationManager userNotificationManager,
        DisplayFieldConfigurationManager displayFieldConfigurationManager,
        TimeIntervalConfigManager timeIntervalConfigManager,
        TimeIntervalManager timeIntervalManager,
        RoleManager roleManager,
        IC4DiagramNodeArticlesRepository nodeArticlesRepository,
        ArticleManager articleManager,
        ArticleTagManager articleTagManager,
        MapifyFieldManager mapifyFieldManager,
        MathematicalOperatorsManager mathematicalOperatorsManager,
        IntegrationManager integrationManager,
        ServiceManager serviceManager,
        SystemManager systemManager,
        ContractManager contractManager,
        BPMManager bpmManager,
        DomainManager domainManager,
        MapManager mapManager,
        C4ComponentTypeRepository componentTypeRepository) {
        _logger = logger;
        _cache = cache;
        _repositoryManager = repositoryManager;
        _monitorAgentManager = monitorAgentManager;
        _alarmManager = alarmManager;
        _monitorViewManager = monitorViewManager;
        _stylesheetManager = stylesheetManager;
        _searchFieldManager = searchFieldManager;
        _messageTypeManager = messageTypeManager;
        _endPointManager = endPointManager;
        _transportContractManager = transportContractManager;
        _logViewManager = logViewManager;
        _resourceManager = resourceManager;
        _customMetaDataManager = customMetaDataManager;
        _categoryManager = categoryManager;
        _applicationManager = applicationManager;
        _logAgentManager = logAgentManager;
        _filterGroupManager = filterGroupManager;
        _displayFieldManager = displayFieldManager;
        _eventDetailManager = eventDetailManager;
        _c4DiagramService = c4DiagramService;
        _userNotificationManager = userNotificationManager;
        _displayFieldConfigurationManager = displayFieldConfigurationManager;
        _timeIntervalConfigManager = timeIntervalConfigManager;
        _timeIntervalManager = timeIntervalManager;
        _roleManager = roleManager;
        _nodeArticlesRepository = nodeArticlesRepository;
        _articleManager = articleManager;
        _articleTagManager = articleTagManager;
        _mapifyFieldManager = mapifyFieldManager;
        _mathematicalOperatorsManager = mathematicalOperatorsManager;
        _integrationManager = integrationManager;
        _systemManager = systemManager;
        _serviceManager = serviceManager;
        _contractManager = contractManager;
        _bpmManager = bpmManager;
        _domainManager = domainManager;
        _mapManager = mapManager;
        _componentTypeRepository = componentTypeRepository;
    }

    /// <summary>
    /// Gets related objects for any supported Mapify entity and returns graph nodes and edges.
    /// </summary>
    /// <param name="entityType">Entity type string matching a value in MapType enum. Examples of values: Integration, System, Service and Domain.</param>
    /// <param name="entityId">Entity identifier for the selected entity type. Examples of values: 1, 2, 3, 56.</param>
    /// <param name="depth">Depth to search for relations. Values below 1 are treated as 1. Defaults to 9. Examples of values: 1, 2, 4, 9.</param>
    /// <param name="relationLimit">Maximum number of related objects returned. Examples of values: 10, 50, 100.</param>
    /// <returns>Mapify graph response containing nodes and edges for relations.</returns>
    /// <response code="200">Return Mapify graph response.</response>
    /// <response code="400">Bad Request. Returned when entity type or query parameters are invalid.</response>
    /// <response code="403">Forbidden. Returned when required licence is missing for selected response content.</response>
    /// <response code="404">Not Found. Returned when the requested entity does not exist.</response>
    [HttpGet]
    [Route("Relations")]
    [ActionName("Relations")]
    [ProducesResponseType(typeof(MapifyRelationsResponse), (int)System.Net.HttpStatusCode.OK)]
    [ProducesResponseType(typeof(Error), (int)System.Net.HttpStatusCode.BadRequest)]
    [ProducesResponseType(typeof(Error), (int)System.Net.HttpStatusCode.Forbidden)]
    [ProducesResponseType(typeof(Error), (int)System.Net.HttpStatusCode.NotFound)]
    [Authorize(Policy = "Administrator")]
    public async Task<ActionResult<ApiCollection>> Relations([FromQuery] string entityType, [FromQuery] int entityId, [FromServices]ProductKeyService productKeyService, [FromQuery] int depth = 9, [FromQuery] int relationLimit = 100) {
        // Everything below runs inside one try, so an unexpected failure becomes a logged 500,
        // while the early returns inside produce 400, 403 or 404.
        try {
            // Component types are handled first and return early, so the names ComponentType and
            // C4ComponentType never reach the MapType parse or the licence checks below.
            if (IsComponentTypeEntityType(entityType)) {
                return await GetComponentTypeRelationsAsync(entityId, relationLimit);
            }

            // The non-generic Enum.TryParse used here matches names case-sensitively, so System
            // parses but system does not; on failure the 400 message lists every MapType name
            // except None.
            if (!Enum.TryParse(typeof(MapType), entityType, out var mapTypeObject)) {
                var supportedEntityTypeValues = string.Join(", ", Enum
                    .GetNames(typeof(MapType))
                    .Where(t => t != "None"));

                // Rejections are logged as warnings with all request parameters before the error
                // body is built and returned.
                LogRelationsClientError(
                    400,
                    $"Unsupported entity type '{entityType}'.",
                    entityType,
                    entityId,
                    depth,
                    relationLimit);

                var invalidEntityError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400, $"Unsupported entity type '{entityType}'. Supported types: {supportedEntityTypeValues}.", null);
                return BadRequest(invalidEntityError);
            }

            // From here on the request is a map search rooted at one entity of this type.
            var selectedMapType = (MapType)mapTypeObject;

            bool hasMapifyLicense;
            try {
                hasMapifyLicense = productKeyService.HasFeature("Mapify");
            } catch (Exception ex) {
                _logger.LogWarning(ex, "Failed to validate Mapify licence; denying Mapify access");
                hasMapifyLicense = false;
            }
            // Only map types the relations service flags need the BPM check; for those the product
            // key's Data must contain a BPM entry or the request ends with 403.
            if (MapifyRelationsService.RequiresBpmLicence(selectedMapType)) {
                try {
                    // The product key is read on every request that needs it, and only the
                    // presence of the BPM key in Data is tested, not its value.
                    var productKeyAes = productKeyService.GetProductKey();
                    if (!productKeyAes.Data.ContainsKey("BPM")) {
                        LogRelationsClientError(
                            403,
                            $"BPM licence missing for '{selectedMapType}'.",
                            entityType,
                            entityId,
                            depth,
                            relationLimit);

                        var licenceNotFoundError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(403, "A BPM licence is required to view BPM and Domain relations.", null);
                        return StatusCode(403, licenceNotFoundError);
                    }
                } catch (Exception ex) {
                    // Any failure while reading the product key is treated as a missing licence
                    // and answered with 403, not with the 500 of the outer catch.
                    _logger.LogWarning(ex, "Failed to validate BPM licence; denying access");

                    LogRelationsClientError(
                        403,
                        $"Unable to verify BPM licence for '{selectedMapType}'.",
                        entityType,
                        entityId,
                        depth,
                        relationLimit);

                    var licenceValidationError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(403, "Unable to verify BPM licence.", null);
                    return StatusCode(403, licenceValidationError);
                }
            }

            // The ExactMatch Mapify field and the full operator list are loaded on each request;
            // the field object is then changed in place by ApplyKnownSearchFieldDataType.
            var mapifyField = _mapifyFieldManager.GetByName("ExactMatch");
            var mathematicalOperators = _mathematicalOperatorsManager.GetAll();
            // Depth is clamped to at least 1, so 0 or -3 search one level while 9 searches nine.
            var maxDepth = Math.Max(depth, 1);
            // A relation limit of 0 or below falls back to 100; a positive value such as 50 is
            // used as is.
            var resultLimit = relationLimit > 0 ? relationLimit : 100;

            // Setup params
            ApplyKnownSearchFieldDataType(mapifyField, mathematicalOperators);
            // Must run after ApplyKnownSearchFieldDataType because it searches the filtered
            // operator list; if no operator is displayed exactly as = the
            // InvalidOperationException ends in the outer 500 response.
            var operatorEqualsId = GetRequiredEqualsOperatorId(mapifyField);

            // One AND group holding one Mapify filter: the ExactMatch field compared with equals
            // against the focal entity. The value packs id and enum number as [id,type], so entity
            // 56 of a type whose MapType value is N becomes [56,N].
            var filterGroups = new List<FilterGroup>() {
                new() {
                    FilterGroupId = 0,
                    LogicalOperatorId = (int)LogicalOperators.AND,
                    Filters = new List<Filter>() {
                        new() {
                            FilterId = 0,
                            FilterType = FilterType.MapifyFilter,
                            MapifyFieldId = mapifyField.MapifyFieldId,
                            MathematicalOperatorId = operatorEqualsId,
                            LogicalOperatorId = (int)LogicalOperators.AND,
                            DisplayOrder = 0,
                            Placeholder = mapifyField.Name,
                            Value = $"[{entityId},{(int) selectedMapType}]"
                        }
                    }
                }
            };

            // Search options: deleted items excluded, related items included, forward traversal
            // only, first page of resultLimit items, and every map type and relation structure the
            // map manager reports.
            var sqlParameters = new SearchMapRelationsParameters {
                IncludeDeleted = false,
                IncludeRelated = true,
                SearchDepth = maxDepth,
                AllowBackwardsTraversal = false,
                NumberOfItems = resultLimit,
                Page = 1,
                FilterGroups = filterGroups,
                SelectedMapTypes = _mapManager.GetAllMapTypes().ToList(),
                SelectedRelations = _mapManager.GetAllRelationStructure().ToList()
            };

            // The search result supplies MapObjects, MapRelations and the Pagination that is
            // passed on with the response.
            var map = _mapManager.SearchMapRelations(sqlParameters);

            // Nodes and edges both go through BuildMapifyNodeId, so an edge's Source and Target
            // use the same id form as nodes, for example System_12 to Service_4; a null edge label
            // becomes an empty string.
            var response = new MapifyRelationsResponse {
                Nodes = map.MapObjects
                    .Select(n => new MapifyNode {
                        Id = BuildMapifyNodeId(n.Type, n.Id),
                        Label = n.Name,
                        Type = GetMapifyApiTypeName(n.Type),
                        IsDeleted = n.IsDeleted,
                        IconSource = n.IconSource,
                        IconReference = n.IconReference
                    })
                    .ToList(),
                Edges = map.MapRelations
                    .Select(e => new MapifyEdge {
                        Source = BuildMapifyNodeId(e.Type, e.Id),
                        Target = BuildMapifyNodeId(e.OtherType, e.OtherId),
                        Label = e.Label ?? string.Empty
                    })
                    .ToList()
            };

            // Enrichment runs before the component type link is appended, and both find the focal
            // node by id; enrichment swallows its own errors, while a failure in the append step
            // reaches the outer catch.
            EnrichResponseMetadata(response, selectedMapType, entityId);
            AppendAssignedComponentTypeIfAny(response, selectedMapType, entityId);

            // The OK envelope carries the search pagination, unlike the component type branch,
            // which passes none.
            var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, response, map.Pagination);
            return Ok(apiCollection);
        } catch (Exception ex) {
            // Any unhandled exception in the steps above, such as the missing = operator, is
            // logged with the request path and answered as 500 with the entity type and id in the
            // message.
            var exError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, $"Could not get mapify relations for {entityType} with id {entityId}", ex);
            _logger.LogError(ex, "Uri: '{Mapify_Relations_RequestUri}', {Mapify_Relations_ErrorMessage}", HttpContext.Request.Path, exError.GetErrorMessageForLog());
            return StatusCode(500, exError);
        }
    }

    /// <summary>
    /// Matches either ComponentType or C4ComponentType in any letter case; a null entityType
    /// matches neither and goes on to the enum parse.
    /// </summary>
    private static bool IsComponentTypeEntityType(string entityType) {
        return string.Equals(entityType, ComponentTypeEntityTypeName, StringComparison.OrdinalIgnoreCase)
               || string.Equals(entityType, "C4ComponentType", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Component type node ids use the fixed prefix, so id 7 gives ComponentType_7;
    /// AppendAssignedComponentType uses the same form, so nodes from both paths agree.
    /// </summary>
    private static string BuildComponentTypeNodeId(int componentTypeId) {
        return $"{ComponentTypeEntityTypeName}_{componentTypeId}";
    }

    /// <summary>
    /// Builds a one-level star around a component type: the focal node, then one node and one
    /// Assigned to edge per entity directly assigned to it, with no map search, depth or pagination
    /// involved.
    /// </summary>
    private async Task<ActionResult<ApiCollection>> GetComponentTypeRelationsAsync(int entityId, int relationLimit) {
        // The lookup is asynchronous; a null result ends the request with 404 naming the requested
        // id.
        var componentType = await _componentTypeRepository.GetByIdAsync(entityId);
        if (componentType == null) {
            var notFoundError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(404, $"The provided C4 component type id '{entityId}' does not match with any existing component type.", null);
            return NotFound(notFoundError);
        }

        // The focal description is set on the response directly, since EnrichResponseMetadata is
        // not used on this path.
        var response = new MapifyRelationsResponse {
            FocalDescription = componentType.Description
        };

        var focalNodeId = BuildComponentTypeNodeId(componentType.C4ComponentTypeId);
        // The focal node carries the component type's icon, with IconSource cast to int for the
        // node.
        response.Nodes.Add(
            new MapifyNode {
                Id = focalNodeId,
                Label = componentType.Name,
                Type = ComponentTypeEntityTypeName,
                Description = componentType.Description,
                IconSource = (int)componentType.IconSource,
                IconReference = componentType.IconReference
            });

        // The focal node counts toward the limit, so relationLimit 10 allows 9 associations and 1
        // allows none; 0 or below means no limit, unlike the map search path where it means 100.
        var remainingAssociations = relationLimit > 0 ? Math.Max(0, relationLimit - 1) : int.MaxValue;
        // Tracks node ids case-insensitively so an entity met twice adds one node and one edge; it
        // is seeded with the focal id so that id is already taken.
        var addedNodeIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            focalNodeId
        };

        // Adds an associated entity unless its id is null, the budget is spent, or its node
        // already exists; it captures response, the budget and the id set from the enclosing
        // method.
        void AddAssociation(MapType mapType, int? id, string label, bool isDeleted, string? description) {
            if (!id.HasValue || remainingAssociations <= 0) {
                return;
            }

            var associatedId = id.Value;
            var nodeId = BuildMapifyNodeId(mapType, associatedId);
            // HashSet.Add returns false for an id already present, so a duplicate returns here and
            // leaves the budget untouched.
            if (!addedNodeIds.Add(nodeId)) {
                return;
            }

            // An empty or whitespace name falls back to the type and id, for example System 12;
            // each edge points from the component type to the assigned entity.
            response.Nodes.Add(
                new MapifyNode {
                    Id = nodeId,
                    Label = string.IsNullOrWhiteSpace(label) ? $"{mapType} {associatedId}" : label,
                    Type = mapType.ToString(),
                    IsDeleted = isDeleted,
                    Description = description
                });

            response.Edges.Add(
                new MapifyEdge {
                    Source = focalNodeId,
                    Target = nodeId,
                    Label = "Assigned to"
                });

            // Decremented only after both node and edge are added, so skipped entities never use
            // up the limit.
            remainingAssociations--;
        }

        // Types are visited in a fixed order, integrations, systems, services, domains, contracts,
        // message types, endpoints, so when the limit runs out the later types are the ones cut.
        // Integrations come from GetAll, while systems, services, contracts, message types and
        // endpoints come from GetAllActive.
        var integrations = _integrationManager.GetAll(componentTypeId: entityId);
        foreach (var integration in integrations) {
            AddAssociation(MapType.Integration, integration.IntegrationId, integration.Name, integration.IsDeleted, integration.Description);
        }

        var systems = _systemManager.GetAllActive(componentTypeId: entityId);
        foreach (var system in systems) {
            AddAssociation(MapType.System, system.SystemId, system.Name, system.IsDeleted, system.Description);
        }

        var services = _serviceManager.GetAllActive(componentTypeId: entityId);
        foreach (var service in services) {
            AddAssociation(MapType.Service, service.ServiceId, service.Name, service.IsDeleted, service.Description);
        }

        // Domains come from the general GetAll overload, with entityId passed as its last
        // argument.
        var domains = _domainManager.GetAll(false, -1, -1, string.Empty, null, null, "Name ASC", null, entityId);
        foreach (var domain in domains) {
            AddAssociation(MapType.Domain, domain.DomainId, domain.Name, domain.IsDeleted, domain.Description);
        }

        // Contracts are added only when the map manager lists Contract among its map types.
        if (_mapManager.GetAllMapTypes().Contains(MapType.Contract)) {
            var contracts = _contractManager.GetAllActive(componentTypeId: entityId);
            foreach (var contract in contracts) {
                AddAssociation(MapType.Contract, contract.ContractId, contract.Name, contract.IsDeleted, contract.Description);
            }
        }

        var messageTypes = _messageTypeManager.GetAllActive(componentTypeId: entityId);
        foreach (var messageType in messageTypes) {
            AddAssociation(MapType.MessageType, messageType.MessageTypeId, messageType.Name, messageType.IsDeleted, messageType.Description);
        }

        var endPoints = _endPointManager.GetAllActive(componentTypeId: entityId);
        foreach (var endPoint in endPoints) {
            AddAssociation(MapType.EndPoint, endPoint.EndPointId, endPoint.Name, endPoint.IsDeleted, endPoint.Description);
        }

        // No pagination is passed, since this list is built in memory in one pass.
        var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, response);
        return Ok(apiCollection);
    }

    /// <summary>
    /// Sets the field's SearchFieldDataType from its known data type and replaces its
    /// MathematicalOperators with those carrying the same data type id; for DateTime, operators
    /// whose display name matches an entry in notOperatorsForLogDateTime are removed as well. The
    /// change is made to the passed field object itself.
    /// </summary>
    private void ApplyKnownSearchFieldDataType(MapifyField mapifyField, IList<MathematicalOperator> mathematicalOperators) {
        var searchFieldDataType = mapifyField.GetKnownSearchFieldDataType();
        mapifyField.SearchFieldDataType = new SearchFieldDataType {
            SearchFieldDataTypeId = (int)searchFieldDataType
        };

        if (searchFieldDataType == KnownSearchFieldDataTypes.DateTime) {
            mapifyField.MathematicalOperators = mathematicalOperators
                .Where(mo => mo.SearchFieldDataTypeId == (int)searchFieldDataType && !notOperatorsForLogDateTime.Any(o => Strings.Compare(o, mo.DisplayName, true)))
                .ToList();
        } else {
            mapifyField.MathematicalOperators = mathematicalOperators
                .Where(mo => mo.SearchFieldDataTypeId == (int)searchFieldDataType)
                .ToList();
        }
    }

    /// <summary>
    /// Returns the id of the first operator whose DisplayName is exactly =, an ordinal
    /// case-sensitive match, and throws when none is present, which stops the request before a
    /// filter without an operator is built.
    /// </summary>
    private static int GetRequiredEqualsOperatorId(MapifyField mapifyField) {
        var operatorEquals = mapifyField.MathematicalOperators.FirstOrDefault(op => op.DisplayName == "=");
        if (operatorEquals == null) {
            throw new InvalidOperationException($"Mapify field '{mapifyField.Name}' is missing the '=' mathematical operator.");
        }

        return operatorEquals.MathematicalOperatorId;
    }

    /// <summary>
    /// Joins the MapType name and id with an underscore, for example Integration_3; node lookups
    /// elsewhere depend on this exact form.
    /// </summary>
    private static string BuildMapifyNodeId(MapType mapType, int entityId) {
        return $"{GetMapifyApiTypeName(mapType)}_{entityId}";
    }

    /// <summary>
    /// For the seven types that carry component type fields, loads the focal entity and passes its
    /// component type data on; any other map type adds nothing. A null entity passes null fields,
    /// which AppendAssignedComponentType treats as having no component type.
    /// </summary>
    private void AppendAssignedComponentTypeIfAny(MapifyRelationsResponse response, MapType mapType, int entityId) {
        switch (mapType) {
            case MapType.Integration: {
                    var integration = _integrationManager.GetById(entityId);
                    AppendAssignedComponentType(
                        response,
                        mapType,
                        entityId,
                        integration?.ComponentTypeId,
                        integration?.ComponentTypeName,
                        integration?.ComponentTypeIconSource,
                        integration?.ComponentTypeIconReference,
                        integration?.ComponentTypeDescription);
                    break;
                }
            case MapType.System: {
                    var system = _systemManager.GetById(entityId);
                    AppendAssignedComponentType(
                        response,
                        mapType,
                        entityId,
                        system?.ComponentTypeId,
                        system?.ComponentTypeName,
                        system?.ComponentTypeIconSource,
                        system?.ComponentTypeIconReference,
                        system?.ComponentTypeDescription);
                    break;
                }
            case MapType.Service: {
                    var service = _serviceManager.GetById(entityId);
                    AppendAssignedComponentType(
                        response,
                        mapType,
                        entityId,
                        service?.ComponentTypeId,
                        service?.ComponentTypeName,
                        service?.ComponentTypeIconSource,
                        service?.ComponentTypeIconReference,
                        service?.ComponentTypeDescription);
                    break;
                }
            case MapType.Contract: {
                    var contract = _contractManager.GetById(entityId);
                    AppendAssignedComponentType(
                        response,
                        mapType,
                        entityId,
                        contract?.ComponentTypeId,
                        contract?.ComponentTypeName,
                        contract?.ComponentTypeIconSource,
                        contract?.ComponentTypeIconReference,
                        contract?.ComponentTypeDescription);
                    break;
                }
            case MapType.MessageType: {
                    var messageType = _messageTypeManager.GetById(entityId);
                    AppendAssignedComponentType(
                        response,
                        mapType,
                        entityId,
                        messageType?.ComponentTypeId,
                        messageType?.ComponentTypeName,
                        messageType?.ComponentTypeIconSource,
                        messageType?.ComponentTypeIconReference,
                        messageType?.ComponentTypeDescription);
                    break;
                }
            case MapType.EndPoint: {
                    var endPoint = _endPointManager.GetById(entityId);
                    AppendAssignedComponentType(
                        response,
                        mapType,
                        entityId,
                        endPoint?.ComponentTypeId,
                        endPoint?.ComponentTypeName,
                        endPoint?.ComponentTypeIconSource,
                        endPoint?.ComponentTypeIconReference,
                        endPoint?.ComponentTypeDescription);
                    break;
                }
            case MapType.Domain: {
                    var domain = _domainManager.GetById(entityId);
                    AppendAssignedComponentType(
                        response,
                        mapType,
                        entityId,
                        domain?.ComponentTypeId,
                        domain?.ComponentTypeName,
                        domain?.ComponentTypeIconSource,
                        domain?.ComponentTypeIconReference,
                        domain?.ComponentTypeDescription);
                    break;
                }
        }
    }

    /// <summary>
    /// Adds a ComponentType node and an owner-to-component edge labelled Component type, creating
    /// each only if absent. Does nothing when the component type id is null, 0 or negative, or when
    /// the owner's node is not in the response, so a link never hangs off a node the graph lacks.
    /// For owner System_12 and component type 7 it adds ComponentType_7 if missing, then the edge
    /// System_12 to ComponentType_7 unless one exists.
    /// </summary>
    private void AppendAssignedComponentType(MapifyRelationsResponse response, MapType ownerType, int ownerId, int? componentTypeId, string? componentTypeName, int? componentTypeIconSource, string? componentTypeIconReference, string? componentTypeDescription) {
        if (!componentTypeId.HasValue || componentTypeId.Value <= 0) {
            return;
        }

        var ownerNodeId = BuildMapifyNodeId(ownerType, ownerId);
        var ownerNodeExists = response.Nodes.Any(node => string.Equals(node.Id, ownerNodeId, StringComparison.OrdinalIgnoreCase));
        if (!ownerNodeExists) {
            return;
        }

        var componentNodeId = BuildComponentTypeNodeId(componentTypeId.Value);
        var componentNodeExists = response.Nodes.Any(node => string.Equals(node.Id, componentNodeId, StringComparison.OrdinalIgnoreCase));
        if (!componentNodeExists) {
            // A blank name falls back to Component Type followed by the id, for example Component
            // Type 7.
            response.Nodes.Add(new MapifyNode {
                Id = componentNodeId,
                Label = string.IsNullOrWhiteSpace(componentTypeName) ? $"Component Type {componentTypeId.Value}" : componentTypeName,
                Type = ComponentTypeEntityTypeName,
                Description = componentTypeDescription,
                IconSource = componentTypeIconSource,
                IconReference = componentTypeIconReference
            });
        }

        // Edge matching is case-insensitive on both ends, so repeated calls never add a second
        // identical link.
        var edgeExists = response.Edges.Any(edge => string.Equals(edge.Source, ownerNodeId, StringComparison.OrdinalIgnoreCase)
                                                    && string.Equals(edge.Target, componentNodeId, StringComparison.OrdinalIgnoreCase));
        if (edgeExists) {
            return;
        }

        response.Edges.Add(new MapifyEdge {
            Source = ownerNodeId,
            Target = componentNodeId,
            Label = "Component type"
        });
    }
    /// <summary>
    /// Node Type values and node id prefixes both come from here, as the plain enum name.
    /// </summary>
    private static string GetMapifyApiTypeName(MapType mapType) {
        return mapType.ToString();
    }

    /// <summary>
    /// Logs client-side Mapify relations failures (4xx) with request parameters.
    /// </summary>
    private void LogRelationsClientError(int statusCode, string reason, string entityType, int entityId, int depth, int relationLimit) {
        // The query string is logged after the path so the recorded Uri shows the full request.
        _logger.LogWarning(
            "Mapify relations request rejected with status {StatusCode}. Reason: {Reason}. EntityType: {EntityType}. EntityId: {EntityId}. Depth: {Depth}. RelationLimit: {RelationLimit}. Uri: {RequestPath}{RequestQueryString}",
            statusCode,
            reason,
            entityType,
            entityId,
            depth,
            relationLimit,
            HttpContext.Request.Path,
            HttpContext.Request.QueryString);
    }

    /// <summary>
    /// Looks up metadata from the repository entity for the focal node and applies it to the response
    /// and the matching node in the nodes collection.
    /// </summary>
    private void EnrichResponseMetadata(MapifyRelationsResponse response, MapType mapType, int entityId) {
        // The switch picks the manager for the focal type; types whose entities convert to
        // RepositoryItem go through that overload, the rest copy Description and WebSite by hand,
        // with Stylesheet copying only the description. Unlisted map types leave the response
        // unchanged.
        try {
            switch (mapType) {
                case MapType.Integration:
                    SetFocalNodeDescription(response, mapType, entityId, _integrationManager.GetById(entityId));
                    break;
                case MapType.System:
                    SetFocalNodeDescription(response, mapType, entityId, _systemManager.GetById(entityId));
                    break;
                case MapType.Service:
                    SetFocalNodeDescription(response, mapType, entityId, _serviceManager.GetById(entityId));
                    break;
                case MapType.Contract:
                    SetFocalNodeDescription(response, mapType, entityId, _contractManager.GetById(entityId));
                    break;
                case MapType.MessageType:
                    SetFocalNodeDescription(response, mapType, entityId, _messageTypeManager.GetById(entityId));
                    break;
                case MapType.EndPoint:
                    SetFocalNodeDescription(response, mapType, entityId, _endPointManager.GetById(entityId));
                    break;
                case MapType.BPM:
                    SetFocalNodeDescription(response, mapType, entityId, _bpmManager.GetById(entityId));
                    break;
                case MapType.Domain:
                    SetFocalNodeDescription(response, mapType, entityId, _domainManager.GetById(entityId));
                    break;
                case MapType.TransportContract: {
                        var transportContract = _transportContractManager.GetById(entityId);
                        if (transportContract != null) {
                            response.FocalDescription = transportContract.Description;
                            response.FocalWebSite = transportContract.WebSite;
                        }
                        break;
                    }
                case MapType.Resource: {
                        var resource = _resourceManager.GetById(entityId);
                        if (resource != null) {
                            response.FocalDescription = resource.Description;
                            response.FocalWebSite = resource.WebSite;
                        }
                        break;
                    }
                case MapType.MonitorAgent: {
                        var monitorAgent = _monitorAgentManager.GetById(entityId, true);
                        if (monitorAgent != null) {
                            response.FocalDescription = monitorAgent.Description;
                            response.FocalWebSite = monitorAgent.WebSite;
                        }
                        break;
                    }
                case MapType.Application: {
                        var application = _applicationManager.GetById(entityId);
                        if (application != null) {
                            response.FocalDescription = application.Description;
                            response.FocalWebSite = application.WebSite;
                        }
                        break;
                    }
                case MapType.Category: {
                        var category = _categoryManager.GetById(entityId);
                        if (category != null) {
                            response.FocalDescription = category.Description;
                            response.FocalWebSite = category.WebSite;
                        }
                        break;
                    }
                case MapType.CustomMetaData: {
                        var customMetaData = _customMetaDataManager.GetById(entityId, true, false);
                        if (customMetaData != null) {
                            response.FocalDescription = customMetaData.Description;
                            response.FocalWebSite = customMetaData.WebSite;
                        }
                        break;
                    }
                case MapType.Alarm: {
                        var alarm = _alarmManager.GetById(entityId, true);
                        if (alarm != null) {
                            response.FocalDescription = alarm.Description;
                            response.FocalWebSite = alarm.WebSite;
                        }
                        break;
                    }
                case MapType.View: {
                        var view = _monitorViewManager.GetById(entityId);
                        if (view != null) {
                            response.FocalDescription = view.Description;
                            response.FocalWebSite = view.WebSite;
                        }
                        break;
                    }
                case MapType.Stylesheet: {
                        var stylesheet = _stylesheetManager.GetById(entityId);
                        if (stylesheet != null) {
                            response.FocalDescription = stylesheet.Description;
                        }
                        break;
                    }
                case MapType.LogView: {
                        var logView = _logViewManager.GetById(entityId);
                        if (logView != null) {
                            response.FocalDescription = logView.Description;
                            response.FocalWebSite = logView.WebSite;
                        }
                        break;
                    }
            }

            // For the hand-copied cases this is what puts the description on the focal node; for
            // the RepositoryItem cases it sets the same value again.
            if (!string.IsNullOrEmpty(response.FocalDescription)) {
                SetFocalNodeDescription(response, mapType, entityId, response.FocalDescription);
            }
        } catch (Exception ex) {
            // Errors are logged and swallowed, so missing metadata never fails the request; fields
            // set before the failure stay on the response.
            _logger.LogWarning(ex, "Mapify: Failed to enrich metadata for {MapType} {EntityId}", mapType, entityId);
        }
    }

    /// <summary>
    /// Sets description from a repository item on both the response and the focal node.
    /// </summary>
    private void SetFocalNodeDescription(MapifyRelationsResponse response, MapType mapType, int entityId, RepositoryItem? repoMeta) {
        // A null item leaves the response unchanged; otherwise both focal fields are overwritten,
        // null values included, and the string overload then updates the node.
        if (repoMeta != null) {
            response.FocalDescription = repoMeta.Description;
            response.FocalWebSite = repoMeta.WebSite;
            SetFocalNodeDescription(response, mapType, entityId, repoMeta.Description);
        }
    }

    /// <summary>
    /// Sets description on the focal node in the response nodes collection.
    /// </summary>
    private static void SetFocalNodeDescription(MapifyRelationsResponse response, MapType mapType, int entityId, string? description) {
        // A blank description does not overwrite the node, and a null Nodes list is tolerated.
        if (string.IsNullOrWhiteSpace(description) || response.Nodes == null) {
            return;
        }

        // Builds the same id as BuildMapifyNodeId, since both use the enum name, and Find compares
        // it case-sensitively; if the search did not return the focal entity nothing changes.
        var focalNodeId = mapType + "_" + entityId;
        var focalNode = response.Nodes.Find(n => n.Id == focalNodeId);
        if (focalNode != null) {
            focalNode.Description = description;
        }
    }
}

/*
 * Serves dynamic C4 views built from log search results, and manages tags and custom metadata on a
 * stored C4 diagram. GetDynamicByInterchange searches the log databases by transport contract for
 * one interchange. It turns the services it finds into a temporary diagram and returns Mermaid
 * text from the shared generator. PostDynamicLogView parses a Log View's search JSON, runs a flow
 * search, resolves transport-contract edge candidates and returns a projected payload. Both
 * dynamic endpoints require the two permissions checked by CanAccessDynamicLogView. The tag and
 * metadata endpoints look up the diagram first, return not found when it is missing, and send
 * exceptions to ChildEndpointError.
 */
namespace Gallerel.WebApiCore.ApiControllers;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;

using global::Gallerel.Libraries.Contracts.LogRestApi;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

    public partial class C4DiagramsController : ControllerBase
    {
        /// <summary>
        /// Generates the dynamic "what actually happened" diagram for an interchange.
        /// Searches the services that took part in the interchange by transport contract,
        /// synthesizes an in-memory <c>C4DiagramModel</c> with one node per distinct
        /// service and hands it to the shared <c>C4DynamicMermaidGenerator</c>.
        /// Returns a guidance message (not an error) when no matching flows are
        /// found, so the caller knows the interchange simply has no logged traffic
        /// in the available log databases rather than experiencing a server fault.
        /// Requires the <c>Mapify</c> product key edition.
        /// </summary>
        [HttpGet("dynamic-interchange")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        [ProducesResponseType(typeof(string), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ApiCollection), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        public async Task<ActionResult> GetDynamicByInterchange([FromQuery] Guid interchangeId)
        {
            // Covers every step below, including the search and the generator, so any exception is
            // logged with the interchange id and returned as a 500 with an ApiCollection body.
            try
            {
                // The permission check runs before input validation, so a caller without either
                // permission gets 403 even when the id is empty.
                if (!CanAccessDynamicLogView())
                {
                    return Forbid();
                }

                // A missing interchangeId query value binds to the default Guid.Empty, so this
                // rejects requests that leave the id out.
                if (interchangeId == Guid.Empty)
                {
                    var validationError = ApiCollectionHelper.GetApiCollection(
                        (int)HttpStatusCode.BadRequest,
                        "A valid interchangeId must be provided.");
                    return BadRequest(validationError);
                }

                // The search window is fixed: from two years before now to one day after now, both
                // in UTC. Each bound reads the clock separately.
                var from = DateTime.UtcNow.AddYears(-2);
                var to = DateTime.UtcNow.AddDays(1);
                var logDatabases = _logDatabasesManager.SelectLogDatabasesInInterval(from, to, true);

                // A null or empty database list returns 200 with guidance text rather than an
                // error status.
                if (logDatabases == null || logDatabases.Count == 0)
                {
                    return Content("No available log databases were found. Verify log database availability.", "text/plain");
                }

                // Each request gets a new correlation id. Only the first page, with at most 1000
                // items, is requested, so later pages do not add nodes.
                var parameters = new global::Gallerel.Libraries.Model.Log.Search.SearchParameters
                {
                    CorrelationId = Guid.NewGuid(),
                    From = new DateTimeOffset(from, TimeSpan.Zero),
                    To = new DateTimeOffset(to, TimeSpan.Zero),
                    LogDatabases = logDatabases,
                    NumberOfItems = 1000,
                    Page = 1,
                    LocalInterchangeId = interchangeId
                };

                var searchResult = await _logSearchManager.FlowSearch_ServicesByTransportContractAsync(parameters);

                // As with the database check, an empty result is reported as 200 with plain
                // guidance text.
                if (searchResult == null || searchResult.Count == 0)
                {
                    return Content("No flow events were found for this interchange. The interchange may not contain transport-contract-based flows, or the log data may have been purged.", "text/plain");
                }

                // Synthesise an in-memory dynamic C4 diagram from the actual log flow,
                // then delegate Mermaid generation to the shared generator.
                var synthetic = new global::Gallerel.Libraries.Model.Config.C4DiagramModel
                {
                    // The N format writes the GUID as 32 hex digits without hyphens.
                    Name = $"Interchange {interchangeId:N}",
                    DiagramType = global::Gallerel.Libraries.Model.Config.Types.C4DiagramType.Dynamic,
                    Nodes = new System.Collections.Generic.List<global::Gallerel.Libraries.Model.Config.C4DiagramNodeModel>()
                };

                // Create one synthetic node per distinct service in the result
                int nextNodeId = 1;
                // Node ids start at 1 and grow only when a node is added, so they stay contiguous
                // in first-seen order. For example, results for services 7, 7 and 9 give node 1
                // (svc_7) and node 2 (svc_9).
                foreach (var svc in searchResult)
                {
                    // Entries with no service or no service id get no node, but they stay in
                    // searchResult, which is passed to the generator unchanged.
                    if (svc.Service?.ServiceId == null)
                    {
                        continue;
                    }

                    // The duplicate check scans the nodes added so far, so it matches on service
                    // id and the Service entity type, and the cost grows with the square of the
                    // result count.
                    if (synthetic.Nodes.Any(n =>
                            n.RepositoryEntityId == svc.Service.ServiceId
                            && n.RepositoryEntityType == global::Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Service))
                    {
                        continue;
                    }

                    synthetic.Nodes.Add(new global::Gallerel.Libraries.Model.Config.C4DiagramNodeModel
                    {
                        // The alias is built from the service id, and a missing name falls back to
                        // "Service {id}", so every node has both an alias and a display name.
                        C4DiagramNodeId = nextNodeId++,
                        Alias = $"svc_{svc.Service.ServiceId}",
                        DisplayName = svc.Service.Name ?? $"Service {svc.Service.ServiceId}",
                        C4ElementKind = global::Gallerel.Libraries.Model.Config.Types.C4ElementKind.Container,
                        RepositoryEntityType = global::Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Service,
                        RepositoryEntityId = svc.Service.ServiceId.Value
                    });
                }

                // The generator receives both the synthetic node list and the raw search results,
                // and derives the relationships from them.
                var content = global::Gallerel.Libraries.Core.C4DynamicMermaidGenerator.Generate(
                    synthetic,
                    searchResult);

                // Null, empty or whitespace-only output means no relationship was produced, which
                // is reported as 200 guidance text.
                if (string.IsNullOrWhiteSpace(content))
                {
                    return Content("Log events were found for this interchange but no dynamic relationships could be generated. The participating services may not have directed flows between them.", "text/plain");
                }

                return Content(content, "text/plain");
            }
            catch (Exception ex)
            {
                // The interchange id is logged as a structured InterchangeId property, while the
                // client gets only a generic message.
                _logger.LogError(ex, "Could not generate dynamic interchange diagram for {InterchangeId}", interchangeId);
                return StatusCode(
                    StatusCodes.Status500InternalServerError,
                    ApiCollectionHelper.GetApiCollection(
                        StatusCodes.Status500InternalServerError,
                        "Could not generate dynamic interchange diagram."));
            }
        }

        /// <summary>
        /// Generates the C4 Dynamic Log View payload from an existing Log View's
        /// filter configuration. The body identifies the Log View and carries its
        /// search JSON with the filter groups.
        /// When both From and To are given they are interpreted as UTC; otherwise
        /// a default window is used.
        /// </summary>
        [HttpPost("dynamic-log-view")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        [ProducesResponseType(typeof(global::Gallerel.Libraries.Model.Config.C4DiagramViewModeModel), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ApiCollection), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        public async Task<ActionResult> PostDynamicLogView([FromBody] DynamicLogViewRequest request)
        {
            // Every exception after the null-body check ends in the catch below, which reads
            // request.LogViewId. This is reachable only once request is known to be non-null.
            try
            {
                if (request == null)
                {
                    var noBody = ApiCollectionHelper.GetApiCollection(
                        (int)HttpStatusCode.BadRequest,
                        "A valid dynamic log view request body is required.");
                    return BadRequest(noBody);
                }

                // Only negative ids are rejected. Zero passes this check and goes on to the Log
                // View lookup.
                if (request.LogViewId < 0)
                {
                    var noLogView = ApiCollectionHelper.GetApiCollection(
                        (int)HttpStatusCode.BadRequest,
                        "A valid non-negative logViewId is required for the C4 Dynamic Log View.");
                    return BadRequest(noLogView);
                }

                // When no Log View service is available, the Log View access lookup is skipped and
                // only the permission check below applies.
                if (_logViewService != null)
                {
                    // A null logView means access failed. The status code and message returned by
                    // the service become the HTTP response as they are.
                    var (logViewAccessStatus, logViewAccessMessage, logView) =
                        _logViewService.GetLogViewIfUserHaveAccess(request.LogViewId);

                    if (logView == null)
                    {
                        var logViewAccessError = ApiCollectionHelper.GetApiCollection(
                            logViewAccessStatus,
                            logViewAccessMessage);

                        return StatusCode(logViewAccessStatus, logViewAccessError);
                    }
                }

                // Here the permission check follows the Log View lookup, so a caller without the
                // permissions may get the Log View service's status instead of 403.
                if (!CanAccessDynamicLogView())
                {
                    return Forbid();
                }

                if (string.IsNullOrWhiteSpace(request.SearchJson))
                {
                    var missingFilter = ApiCollectionHelper.GetApiCollection(
                        (int)HttpStatusCode.BadRequest,
                        "searchJson must be provided.");
                    return BadRequest(missingFilter);
                }

                // Parse the Log View's search JSON sent with the request.
                global::Gallerel.Libraries.Model.Api.v4.FlowSearch.FlowSearchJson flowSearchJson;
                // A malformed document raises a Newtonsoft JsonException, which is logged as a
                // warning and returned as 400 with the parser's message.
                try
                {
                    flowSearchJson = Newtonsoft.Json.JsonConvert
                        .DeserializeObject<global::Gallerel.Libraries.Model.Api.v4.FlowSearch.FlowSearchJson>(request.SearchJson);
                }
                catch (Newtonsoft.Json.JsonException jsonEx)
                {
                    _logger.LogWarning(jsonEx, "Invalid searchJson in dynamic-log-view request");
                    var invalidFilter = ApiCollectionHelper.GetApiCollection(
                        (int)HttpStatusCode.BadRequest,
                        "Invalid searchJson: " + jsonEx.Message);
                    return BadRequest(invalidFilter);
                }

                // Valid JSON can still deserialize to null, for example the literal null, so this
                // needs its own 400.
                if (flowSearchJson == null)
                {
                    var nullFilter = ApiCollectionHelper.GetApiCollection(
                        (int)HttpStatusCode.BadRequest,
                        "searchJson could not be parsed.");
                    return BadRequest(nullFilter);
                }

                // From/to values are treated as UTC and are only used when both are given.
                var hasTimeWindow = flowSearchJson.From.HasValue && flowSearchJson.To.HasValue;
                // UtcDateTime converts by the value's offset, so 10:00 at +02:00 becomes 08:00
                // UTC.
                var from = hasTimeWindow
                    ? flowSearchJson.From.Value.UtcDateTime
                    : DateTime.UtcNow.AddYears(-2);
                var to = hasTimeWindow
                    ? flowSearchJson.To.Value.UtcDateTime
                    : DateTime.UtcNow.AddDays(1);

                // The chosen window also decides which log databases are searched, so a narrow
                // window can leave none.
                var logDatabases = _logDatabasesManager.SelectLogDatabasesInInterval(from, to, true);

                // Missing databases give 200 with the empty model built by the repository rather
                // than an error.
                if (logDatabases == null || logDatabases.Count == 0)
                {
                    var emptyNoDb = global::Gallerel.Libraries.Core.C4DiagramRepository.BuildEmptyDynamicLogViewModel();
                    return Ok(emptyNoDb);
                }

                // Build search parameters from the parsed flowSearchJson.
                var searchParameters = new global::Gallerel.Libraries.Model.Log.Search.SearchParameters
                {
                    // Values of zero or below fall back to defaults: NumberOfItems 0 becomes 1000
                    // and Page 0 becomes 1.
                    CorrelationId = Guid.NewGuid(),
                    From = new DateTimeOffset(from, TimeSpan.Zero),
                    To = new DateTimeOffset(to, TimeSpan.Zero),
                    LogDatabases = logDatabases,
                    NumberOfItems = flowSearchJson.NumberOfItems > 0 ? flowSearchJson.NumberOfItems : 1000,
                    Page = flowSearchJson.Page > 0 ? flowSearchJson.Page : 1,
                    FilterGroups = global::Gallerel.Libraries.Core.C4DiagramRepository.ConvertFlowSearchFilterGroups(flowSearchJson.FilterGroups),
                    SearchFieldsToDisplay = new List<global::Gallerel.Libraries.Model.Config.SearchField>(),
                    EventCommentsToDisplay = new List<global::Gallerel.Libraries.Model.Config.EventComment>()
                };

                // The filter group count uses ?? 0, so the debug line still works when the
                // conversion returns null.
                _logger.LogDebug(
                    "FlowSearch for dynamic log view: LogViewId={LogViewId}, From={From}, To={To}, LogDatabases={LogDatabaseCount}, FilterGroups={FilterGroupCount}",
                    request.LogViewId,
                    from,
                    to,
                    logDatabases.Count,
                    searchParameters.FilterGroups?.Count ?? 0);

                var searchResult = await _logSearchManager.FlowSearchAsync(searchParameters);

                // An empty search result also gives 200 with the empty model, so the client
                // handles no data the same way as no databases.
                if (searchResult == null || searchResult.Count == 0)
                {
                    var emptyPayload = global::Gallerel.Libraries.Core.C4DiagramRepository.BuildEmptyDynamicLogViewModel();
                    return Ok(emptyPayload);
                }

                // Extract distinct IDs and resolve edge candidates from TransportContractRelationship.
                var endpointIds = searchResult.Select(e => e.EndpointId).Distinct().ToList();
                var transportContractIds = searchResult.Select(e => e.MessageTypeId).Distinct().ToList();

                // This lookup is synchronous and takes both id lists, so its candidates are
                // limited to the endpoints and message types in this result page.
                var flowCandidates = _logSearchManager.RuntimeTrace_ResolveTransportContractCandidates(
                    endpointIds,
                    transportContractIds);

                // Final Dynamic Log View projection is owned by the core.
                var flowProjection = global::Gallerel.Libraries.Core.RuntimeTraceProjection.Project(searchResult, flowCandidates);
                // Building the payload happens in two steps: the runtime trace projection combines
                // events with candidates, then the repository shapes it for the requested
                // DiagramMode.
                var response = global::Gallerel.Libraries.Core.C4DiagramRepository.BuildDynamicLogViewPayload(
                    flowProjection,
                    request.DiagramMode);

                return Ok(response);
            }
            catch (Exception ex)
            {
                // The Log View id is logged as a structured property, while the client gets a
                // generic 500 body.
                _logger.LogError(ex, "Could not generate dynamic log view for LogViewId {LogViewId}", request.LogViewId);
                return StatusCode(
                    StatusCodes.Status500InternalServerError,
                    ApiCollectionHelper.GetApiCollection(
                        StatusCodes.Status500InternalServerError,
                        "Could not generate dynamic log view."));
            }
        }

        /// <summary>
        /// Access needs both log read permission and the dynamic log view permission. Either one
        /// alone returns false.
        /// </summary>
        private bool CanAccessDynamicLogView()
        {
            // Permissions come from the scoped settings, so they are those of the current
            // request's user.
            var permissions = _scopedSettings.Settings.UserPermissions;
            return Gallerel.Libraries.Model.Config.Permission.IsPermitted(permissions, Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.LogRead_Log)
                   && Gallerel.Libraries.Model.Config.Permission.IsPermitted(permissions, Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.UserMayAccess_DynamicLogView_C4);
        }

        /// <summary>
        /// Lists the tags for the C4 diagram.
        /// </summary>
        [HttpGet("{id:int}/tags")]
        [ActionName("GetTags")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        [ProducesResponseType(typeof(List<Gallerel.Libraries.Model.Config.ArticleTag>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        public async Task<ActionResult> GetTags(int id)
        {
            // Every child endpoint below follows the same steps: resolve the diagram, return
            // DiagramNotFound when it is null, then act on the id.
            try
            {
                var c4diagramModel = await ResolveDiagramAsync(id);
                if (c4diagramModel is null)
                {
                    return DiagramNotFound(id);
                }

                // Tags are fetched by the route id only after the diagram is known to exist.
                return Ok(await _c4repository.GetTagsByC4DiagramIdAsync(id));
            }
            catch (Exception ex)
            {
                // ChildEndpointError receives the message, the action name and the route ids, and
                // it builds the failure response.
                return ChildEndpointError(ex, "Could not load tags for C4 diagram", nameof(GetTags), id);
            }
        }

        /// <summary>
        /// Adds a tag to the C4 diagram.
        /// </summary>
        [HttpPost("{id:int}/tags/{tagId:int}")]
        [ActionName("AddTag")]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        [ProducesResponseType((int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        public async Task<ActionResult> AddTag(int id, int tagId)
        {
            try
            {
                var c4diagramModel = await ResolveDiagramAsync(id);
                if (c4diagramModel is null)
                {
                    return DiagramNotFound(id);
                }

                // Each change creates a new sequential GUID, which is passed to the repository as
                // the orchestration id.
                var orchestrationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
                // The argument order here is tag id first, then diagram id.
                // ReplaceTagsInC4DiagramAsync below takes the diagram id first.
                await _c4repository.InsertTagInC4DiagramAsync(tagId, id, orchestrationId);

                return Ok();
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not add tag to C4 diagram", nameof(AddTag), id, tagId);
            }
        }

        /// <summary>
        /// Removes a tag from the C4 diagram.
        /// </summary>
        [HttpDelete("{id:int}/tags/{tagId:int}")]
        [ActionName("DeleteTag")]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        [ProducesResponseType((int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        public async Task<ActionResult> DeleteTag(int id, int tagId)
        {
            try
            {
                var c4diagramModel = await ResolveDiagramAsync(id);
                if (c4diagramModel is null)
                {
                    return DiagramNotFound(id);
                }

                var orchestrationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
                // The argument order matches the insert call, tag id first and diagram id second,
                // with a new orchestration id.
                await _c4repository.DeleteTagInC4DiagramAsync(tagId, id, orchestrationId);

                return Ok();
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not remove tag from C4 diagram", nameof(DeleteTag), id, tagId);
            }
        }

        /// <summary>
        /// Replaces the entire tag set on the C4 diagram.
        /// </summary>
        [HttpPut("{id:int}/tags")]
        [ActionName("ReplaceTags")]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        [ProducesResponseType((int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        public async Task<ActionResult> ReplaceTags(int id, [FromBody] int[] tagIds)
        {
            try
            {
                var c4diagramModel = await ResolveDiagramAsync(id);
                if (c4diagramModel is null)
                {
                    return DiagramNotFound(id);
                }

                var orchestrationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
                // A missing or null body is sent as an empty array, so the repository never
                // receives null.
                await _c4repository.ReplaceTagsInC4DiagramAsync(id, tagIds ?? Array.Empty<int>(), orchestrationId);

                return Ok();
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not replace tags for C4 diagram", nameof(ReplaceTags), id);
            }
        }

        /// <summary>
        /// Gets the C4 diagram's own CustomMetaDatas, wrapped in a collection+json
        /// <see cref="ApiCollection"/> envelope by <see cref="ApiCollectionHelper"/>.
        /// </summary>
        [HttpGet("{id:int}/CustomMetaDatas")]
        [ActionName("GetCustomMetaDatas")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        [ProducesResponseType(typeof(IEnumerable<Gallerel.Libraries.Model.Config.CustomMetaData>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        public async Task<ActionResult<ApiCollection>> GetCustomMetaDatas(int id)
        {
            try
            {
                var c4diagramModel = await ResolveDiagramAsync(id);
                if (c4diagramModel is null)
                {
                    return DiagramNotFound(id);
                }

                // Metadata is loaded synchronously by diagram id. Its count is the first
                // Pagination argument below.
                var items = _customMetaDataManager.GetCustomMetaDatasByC4DiagramId(id);
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(
                    HttpContext,
                    items,
                    new Pagination(items.Count, -1, -1));
                // The items are wrapped in a collection+json envelope built from the current
                // HttpContext before being returned.
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not load Custom Meta Datas for C4 diagram", nameof(GetCustomMetaDatas), id);
            }
        }
    }

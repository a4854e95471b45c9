/*
 * Serves diagram endpoints that read logged message flows and either render them as Mermaid text
 * or return a dynamic log view model, and also read and change a diagram's tags and custom
 * metadata values. Both dynamic endpoints follow the same path: pick the log databases for a time
 * window, build SearchParameters, run a flow search, then hand the results to a generator or
 * projection. They share the CanAccessDynamicLogView permission check. The tag and metadata
 * endpoints first confirm that the diagram exists through ResolveDiagramAsync and only then touch
 * the repository or the metadata manager. Failures are caught per action, logged, and returned as
 * an error ApiCollection.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Log.Search;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers;

public partial class C4DiagramsController : ControllerBase
{
    [HttpGet("dynamic-interchange")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [ProducesResponseType(200, Type = typeof(string))]
    [ProducesResponseType(400, Type = typeof(ApiCollection))]
    [ProducesResponseType(401, Type = typeof(Error))]
    public async Task<ActionResult> GetDynamicByInterchange([FromQuery] Guid interchangeId)
    {
        try
        {
            // The permission check runs before the interchangeId is validated, so a caller without
            // View and LogSearch permissions gets Forbid even for an empty Guid.
            if (!CanAccessDynamicLogView())
            {
                return Forbid();
            }

            if (interchangeId == Guid.Empty)
            {
                var emptyApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "A valid interchangeId must be provided.");
                return BadRequest(emptyApiCollection);
            }

            // With no time range supplied, the search window runs from two years before now to one
            // day after now, in UTC.
            var from = DateTime.UtcNow.AddYears(-2);
            var to = DateTime.UtcNow.AddDays(1);
            var logDatabases = _logDatabasesManager.SelectLogDatabasesInInterval(from, to, true);

            if (logDatabases is null || logDatabases.Count == 0)
            {
                // Empty outcomes in this action come back as 200 plain-text messages rather than
                // error codes, so callers must tell them apart from Mermaid output by their
                // content.
                return Content("No available log databases were found. Verify log database availability.", "text/plain");
            }

            // A fresh CorrelationId is made for each request, and the search returns at most 1000
            // items from page 1.
            var searchParameters = new SearchParameters
            {
                CorrelationId = Guid.NewGuid(),
                From = new DateTimeOffset(from, TimeSpan.Zero),
                To = new DateTimeOffset(to, TimeSpan.Zero),
                LogDatabases = logDatabases,
                NumberOfItems = 1000,
                Page = 1,
                LocalInterchangeId = interchangeId
            };

            var searchResults = await _logSearchManager.FlowSearch_ServicesByTransportContractAsync(searchParameters);

            if (searchResults is null || searchResults.Count == 0)
            {
                // This message is returned whenever the transport-contract flow search gives null
                // or no results.
                return Content("No flow events were found for this interchange. The interchange may not contain transport-contract-based flows, or the log data may have been purged.", "text/plain");
            }

            // Build a dynamic model of all services found in the interchange
            var dynamicModel = new C4DiagramModel
            {
                Name = $"Interchange {interchangeId:N}",
                DiagramType = C4DiagramType.Component,
                Nodes = []
            };

            // Node ids start at 1 and increase only when a node is added, so they stay contiguous.
            // For example, results for services 7, null, 7 and 9 give svc_7 with id 1 and svc_9
            // with id 2.
            var aliasIndex = 1;
            foreach (var svc in searchResults)
            {
                // Results without a service id cannot become a node and are skipped.
                if (svc.Service?.ServiceId is null)
                {
                    continue;
                }

                // A service that appears in several flow results gets only one node. The check
                // scans the nodes added so far for each result.
                if (dynamicModel.Nodes.Any(n => n.RepositoryEntityId == svc.Service.ServiceId && n.RepositoryEntityType == C4NodeEntityType.Service))
                {
                    continue;
                }

                dynamicModel.Nodes.Add(new C4DiagramNodeModel
                {
                    C4DiagramNodeId = aliasIndex++,
                    Alias = $"svc_{svc.Service.ServiceId}",
                    DisplayName = svc.Service.Name ?? $"Service {svc.Service.ServiceId}",
                    C4ElementKind = C4ElementKind.SoftwareSystem,
                    RepositoryEntityType = C4NodeEntityType.Service,
                    RepositoryEntityId = svc.Service.ServiceId
                });
            }

            // The generator receives both the de-duplicated nodes and the raw search results,
            // since the relationships come from the results rather than from the nodes.
            var mermaid = C4DynamicMermaidGenerator.Generate(dynamicModel, searchResults);

            if (string.IsNullOrWhiteSpace(mermaid))
            {
                // A null or whitespace result from the generator is taken to mean that no
                // relationships could be drawn between the found services.
                return Content("Log events were found for this interchange but no dynamic relationships could be generated. The participating services may not have directed flows between them.", "text/plain");
            }

            return Content(mermaid, "text/plain");
        }
        catch (Exception ex)
        {
            // The exception is logged together with the interchange id, but the response body
            // carries only a generic message.
            _logger.LogError(ex, "Could not generate dynamic interchange diagram for {InterchangeId}", interchangeId);

            return StatusCode(StatusCodes.Status500InternalServerError,
                ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not generate dynamic interchange diagram."));
        }
    }

    [HttpPost("dynamic-log-view")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [ProducesResponseType(200, Type = typeof(C4DiagramViewModeModel))]
    [ProducesResponseType(400, Type = typeof(ApiCollection))]
    [ProducesResponseType(401, Type = typeof(Error))]
    public async Task<ActionResult> PostDynamicLogView([FromBody] DynamicLogViewRequest request)
    {
        try
        {
            if (request is null)
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest,
                    "A valid dynamic log view request body is required."));
            }

            // Zero is accepted here; only negative ids are rejected.
            if (request.LogViewId < 0)
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest,
                    "A valid non-negative logViewId is required for the C4 Dynamic Log View."));
            }

            // When the log view is missing or not accessible, the status code and message from the
            // service are returned unchanged.
            var (statusCode, statusMessage, logView) = _logViewService.GetLogViewIfUserHaveAccess(request.LogViewId);

            if (logView is null)
            {
                return StatusCode(statusCode, ApiCollectionHelper.GetApiCollection(statusCode, statusMessage));
            }

            // In this action the permission check comes after the log view lookup, so a missing or
            // inaccessible view reports the service's status before any Forbid.
            if (!CanAccessDynamicLogView())
            {
                return Forbid();
            }

            if (string.IsNullOrWhiteSpace(request.SearchJson))
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "searchJson must be provided."));
            }

            FlowSearchJson searchJson;

            try
            {
                // Newtonsoft returns null for a JSON literal null, and that case is caught by the
                // null check below rather than by this catch.
                searchJson = Newtonsoft.Json.JsonConvert.DeserializeObject<FlowSearchJson>(request.SearchJson);
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                _logger.LogWarning(ex, "Invalid searchJson in dynamic-log-view request");
                // The parser's exception message is included in the 400 response.
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Invalid searchJson: " + ex.Message));
            }

            if (searchJson is null)
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "searchJson could not be parsed."));
            }

            // A custom window is used only when both From and To are present. If just From is
            // given, both ends fall back to the defaults of two years back and one day ahead.
            var from = searchJson.From.HasValue && searchJson.To.HasValue
                ? searchJson.From.Value.UtcDateTime
                : DateTime.UtcNow.AddYears(-2);

            var to = searchJson.From.HasValue && searchJson.To.HasValue
                ? searchJson.To.Value.UtcDateTime
                : DateTime.UtcNow.AddDays(1);

            var logDatabases = _logDatabasesManager.SelectLogDatabasesInInterval(from, to, true);

            if (logDatabases is null || logDatabases.Count == 0)
            {
                // Unlike the interchange endpoint, empty outcomes here return 200 with an empty
                // model instead of a text message.
                return Ok(C4DiagramRepository.BuildEmptyDynamicLogViewModel());
            }

            var searchParameters = new SearchParameters
            {
                CorrelationId = Guid.NewGuid(),
                From = new DateTimeOffset(from, TimeSpan.Zero),
                To = new DateTimeOffset(to, TimeSpan.Zero),
                LogDatabases = logDatabases,
                NumberOfItems = searchJson.NumberOfItems > 0 ? searchJson.NumberOfItems : 1000,
                Page = searchJson.Page > 0 ? searchJson.Page : 1,
                FilterGroups = LogViewSearchRestrictions.CombineWithRestrictions(
                    _logViewSearchRestrictions.GetRestrictions(logView),
                    C4DiagramRepository.ConvertFlowSearchFilterGroups(searchJson.FilterGroups)),
                SearchFieldsToDisplay = [],
                EventCommentsToDisplay = []
            };

            // This step receives the fully built searchParameters, so it has to run after they are
            // assembled and before the search.
            var repositoryItems = _logViewSearchRestrictions.TryApplyRepositoryItems(logView, searchJson, searchParameters);

            if (!repositoryItems.IsValid)
            {
                // Logging the four repository item collections shows why the view had nothing to
                // search before the empty model is returned.
                _logger.LogWarning("Dynamic log view for LogViewId {LogViewId} has nothing to search: MessageTypes={MessageTypes}, EndPoints={EndPoints}, LogAgents={LogAgents}, TransportContracts={TransportContracts}",
                    request.LogViewId, repositoryItems.MessageTypes, repositoryItems.EndPoints, repositoryItems.LogAgents, repositoryItems.TransportContracts);

                return Ok(C4DiagramRepository.BuildEmptyDynamicLogViewModel());
            }

            _logger.LogDebug("FlowSearch for dynamic log view: LogViewId={LogViewId}, From={From}, To={To}, LogDatabases={LogDatabaseCount}, FilterGroups={FilterGroupCount}",
                request.LogViewId, from, to, logDatabases.Count, searchParameters.FilterGroups?.Count ?? 0);

            var flowEvents = await _logSearchManager.FlowSearchAsync(searchParameters);

            if (flowEvents is null || flowEvents.Count == 0)
            {
                return Ok(C4DiagramRepository.BuildEmptyDynamicLogViewModel());
            }

            // The distinct endpoint and message type ids from the events are used to resolve
            // transport contract candidates, which the projection then matches against the events.
            var endPointIds = flowEvents.Select(e => e.EndpointId).Distinct().ToList();
            var messageTypeIds = flowEvents.Select(e => e.MessageTypeId).Distinct().ToList();

            var candidates = _logSearchManager.RuntimeTrace_ResolveTransportContractCandidates(endPointIds, messageTypeIds);
            var trace = RuntimeTraceProjection.Project(flowEvents, candidates);

            // The caller's DiagramMode is applied only at this last step, when the projected trace
            // is turned into the payload.
            var model = C4DiagramRepository.BuildDynamicLogViewPayload(trace, request.DiagramMode);

            return Ok(model);
        }
        catch (Exception ex)
        {
            // The request is known to be non-null at this point, because the null body case
            // returned earlier.
            _logger.LogError(ex, "Could not generate dynamic log view for LogViewId {LogViewId}", request.LogViewId);

            return StatusCode(StatusCodes.Status500InternalServerError,
                ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not generate dynamic log view."));
        }
    }

    /// <summary>
    /// Both the View and the LogSearch permission must be present. Either one alone is refused.
    /// </summary>
    private bool CanAccessDynamicLogView()
    {
        var userPermissions = _scopedSettings.Settings.UserPermissions;
        return Permission.IsPermitted(userPermissions, PermissionObjectTypes.View)
            && Permission.IsPermitted(userPermissions, PermissionObjectTypes.LogSearch);
    }

    [HttpGet("{id:int}/tags")]
    [ActionName("GetTags")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [ProducesResponseType(200, Type = typeof(List<Tag>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public async Task<ActionResult> GetTags(int id)
    {
        try
        {
            // Every child endpoint below first checks that the diagram exists and answers with
            // DiagramNotFound when it does not.
            var c4Diagram = await ResolveDiagramAsync(id);
            if (c4Diagram is null)
            {
                return DiagramNotFound(id);
            }

            var tags = await _c4repository.GetTagsByC4DiagramIdAsync(id);
            return Ok(tags);
        }
        catch (Exception ex)
        {
            // Errors from the child endpoints go through one helper with the action name and
            // diagram id, so logging and error responses look the same for each.
            return ChildEndpointError(ex, "Could not load tags for C4 diagram", nameof(GetTags), id);
        }
    }

    [HttpPut("{id:int}/tags")]
    [ActionName("ReplaceTags")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Mutate)]
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public async Task<ActionResult> ReplaceTags(int id, [FromBody] int[] tagIds)
    {
        try
        {
            var c4Diagram = await ResolveDiagramAsync(id);
            if (c4Diagram is null)
            {
                return DiagramNotFound(id);
            }

            var modifiedBy = (Guid)SequentialGuid.NewSequentialGuid();
            // A missing or null body is passed on as an empty array instead of null.
            await _c4repository.ReplaceTagsInC4DiagramAsync(id, tagIds ?? [], modifiedBy);

            return Ok();
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, "Could not replace tags for C4 diagram", nameof(ReplaceTags), id);
        }
    }

    [HttpGet("{id:int}/CustomMetaDatas")]
    [ActionName("GetCustomMetaDatas")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [ProducesResponseType(200, Type = typeof(IEnumerable<CustomMetaData>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public async Task<ActionResult<ApiCollection>> GetCustomMetaDatas(int id)
    {
        try
        {
            var c4Diagram = await ResolveDiagramAsync(id);
            if (c4Diagram is null)
            {
                return DiagramNotFound(id);
            }

            // Metadata is read synchronously from the manager, even though the action is async.
            var customMetaData = _customMetaDataManager.GetCustomMetaDatasByC4DiagramId(id);
            // The count in the pagination is the number of metadata entries returned.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, customMetaData, new Pagination(customMetaData.Count, -1));
            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, "Could not load Custom Meta Datas for C4 diagram", nameof(GetCustomMetaDatas), id);
        }
    }

    [HttpPost("{id:int}/CustomMetaDatas")]
    [ActionName("AttachCustomMetaData")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Mutate)]
    [ProducesResponseType(200, Type = typeof(IEnumerable<CustomMetaData>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public async Task<ActionResult<ApiCollection>> AttachCustomMetaData(int id, [FromQuery] int customValueId, [FromQuery] bool isActive = true)
    {
        try
        {
            var c4Diagram = await ResolveDiagramAsync(id);
            if (c4Diagram is null)
            {
                return DiagramNotFound(id);
            }

            var modifiedBy = (Guid)SequentialGuid.NewSequentialGuid();
            // The value is upserted, then the full metadata list is read back, so the response
            // shows every value on the diagram after the change and not only the attached one.
            _customMetaDataManager.UpsertCustomValueInC4Diagram(customValueId, id, isActive, modifiedBy);

            var customMetaData = _customMetaDataManager.GetCustomMetaDatasByC4DiagramId(id);
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, customMetaData, new Pagination(customMetaData.Count, -1));
            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            // The customValueId is passed along with the diagram id, so a failure can be traced to
            // the specific value that was being attached.
            return ChildEndpointError(ex, "Could not attach Custom Meta Data to C4 diagram", nameof(AttachCustomMetaData), id, customValueId);
        }
    }
}

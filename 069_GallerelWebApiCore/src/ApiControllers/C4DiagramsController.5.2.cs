/*
 * Adds four endpoints to the C4 diagram controller: one serves a markdown guide read from disk,
 * one lists diagrams that can be compared with a given one, one previews generating the next C4
 * layer from a node or boundary, and one creates a diagram. Each endpoint wraps its work in
 * try/catch and passes unexpected exceptions to EndpointError. Successful results are wrapped in
 * an ApiCollection by ApiCollectionHelper. The endpoints bound to a diagram id load it through
 * ResolveDiagramAsync and answer with DiagramNotFound when it is null. Add takes the diagram mode
 * from the target set and, for layered Container and Component diagrams, requires a scope unless
 * the caller opts out.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Services;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.WebApiCore.ApiControllers
{
    public partial class C4DiagramsController : ControllerBase
    {
        /// <summary>Returns the C4 designer guide as a single markdown document.</summary>
        [HttpGet("designer-help")]
        [ProducesResponseType(typeof(object), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        public ActionResult<ApiCollection> GetDesignerHelp()
        {
            try
            {
                // The path is built from AppContext.BaseDirectory, not the working directory, so
                // the Content folder must be deployed next to the application binaries.
                var guidePath = Path.Combine(AppContext.BaseDirectory, "Content", "C4DesignerGuide.md");
                // A missing file is answered with 404 instead of 500. Errors while reading an
                // existing file still fall through to the catch block and EndpointError.
                if (!System.IO.File.Exists(guidePath))
                {
                    var apiError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, "The C4 designer guide content file was not found.");
                    return NotFound(apiError);
                }

                var markdown = System.IO.File.ReadAllText(guidePath);
                // This anonymous object is serialized as it stands, so its property names become
                // the response field names. Every flag is a constant and nothing here depends on
                // the request.
                var document = new
                {
                    AppName = "C4 Designer Guide",
                    Content = markdown,
                    MainMenu = 1,
                    IsWebsite = true,
                    IsAPI = false,
                    IsDocumentation = false
                };
                
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, document);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                return EndpointError(ex, "Could not load the C4 designer guide");
            }
        }

        /// <summary>Get compare candidates for a C4 diagram (metadata only).</summary>
        [HttpGet("{id:int}/compare-candidates")]
        [ProducesResponseType(typeof(IEnumerable<C4DiagramCompareCandidateDto>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult<ApiCollection>> GetCompareCandidates(int id)
        {
            try
            {
                // The resolved diagram supplies the id to exclude and the reference that
                // IsCompareCandidate compares each candidate against.
                var currentDiagram = await ResolveDiagramAsync(id);
                if (currentDiagram == null)
                {
                    return DiagramNotFound(id);
                }

                // This loads diagrams from every set, with no paging and no id filter, ordered
                // newest-changed first. The whole result is held in memory for the filtering
                // below.
                var candidates = await _c4repository.GetAllAsync(
                    c4DiagramSetId: null,
                    managementModeExternalSync: null,
                    statusId: -1,
                    addStatusRows: 1,
                    searchString: "",
                    orderBy: "Changed desc",
                    top: null,
                    skip: null,
                    idsFilter: null,
                    statusIdsWithOptionalContexts: null,
                    customMetaDataFilters: null,
                    statesFilter: null,
                    lifecycleId: null);

                // GroupBy keeps the source order, so First keeps the most recently changed row for
                // each C4DiagramId when ids repeat. Next, the current diagram is dropped and
                // IsCompareCandidate filters the rest. Only metadata is projected. The list is
                // sorted by state rank, then newest change, then name. Example: two candidates
                // with the same rank, changed yesterday and today, come out today's first. If rank
                // and time are equal, they come out alphabetically.
                var compareCandidates = candidates
                    .GroupBy(candidate => candidate.C4DiagramId)
                    .Select(group => group.First())
                    .Where(candidate => candidate.C4DiagramId != currentDiagram.C4DiagramId)
                    .Where(candidate => IsCompareCandidate(currentDiagram, candidate))
                    .Select(candidate => new C4DiagramCompareCandidateDto
                    {
                        C4DiagramId = candidate.C4DiagramId,
                        Name = candidate.Name,
                        DiagramState = candidate.DiagramState,
                        Changed = candidate.Changed,
                        ChangedBy = candidate.ChangedBy
                    })
                    .OrderBy(candidate => GetCompareCandidateSortRank(candidate.DiagramState))
                    .ThenByDescending(candidate => candidate.Changed)
                    .ThenBy(candidate => candidate.Name)
                    .ToList();

                // All candidates go back in one page, so the pagination total is just the list
                // count.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, compareCandidates, new Pagination(compareCandidates.Count));
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                return EndpointError(ex, "Could not get compare candidates for the C4 diagram");
            }
        }

        /// <summary>Preview deterministic generation of the next C4 layer from a node or boundary.</summary>
        [HttpPost("{id:int}/next-layer/preview")]
        [ProducesResponseType(typeof(C4GenerateNextLayerPreviewResponseDto), 200)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 422)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult<ApiCollection>> PreviewNextLayer(int id, [FromBody] C4GenerateNextLayerPreviewRequestDto request)
        {
            try
            {
                // A missing or unreadable JSON body binds as null and is rejected here, before any
                // lookup.
                if (request == null)
                {
                    var apiError = ApiCollectionHelper.GetApiCollection(400, "request is required.");
                    return BadRequest(apiError);
                }

                var hasNodeFocus = request.SourceNodeId.HasValue;
                var hasBoundaryFocus = request.SourceBoundaryId.HasValue;
                // Equal flags mean both ids were sent or neither was. Example: node 5 with
                // boundary 7 gives true == true, and no ids gives false == false. Both cases are a
                // 400.
                if (hasNodeFocus == hasBoundaryFocus)
                {
                    var apiError = ApiCollectionHelper.GetApiCollection(400, "Exactly one of SourceNodeId or SourceBoundaryId must be provided.");
                    return BadRequest(apiError);
                }

                // The diagram is only loaded after the request checks above pass, so malformed
                // requests never reach the lookup.
                var currentDiagram = await ResolveDiagramAsync(id);
                if (currentDiagram == null)
                {
                    return DiagramNotFound(id);
                }

                // TargetDiagramType arrives as a number. Casting an undefined number to an enum
                // does not fail, so the value is checked here before the cast below.
                if (!Enum.IsDefined(typeof(C4DiagramType), request.TargetDiagramType))
                {
                    var apiError = ApiCollectionHelper.GetApiCollection(400, $"Unsupported target diagram type '{request.TargetDiagramType}'.");
                    return BadRequest(apiError);
                }

                var targetDiagramType = (C4DiagramType)request.TargetDiagramType;
                // Each validator returns null when the case is allowed and otherwise returns a
                // message. A refused layer transition or source shape is a 422, because the
                // request is well formed but does not apply to this diagram.
                var transitionError = ValidateNextLayerTransition(currentDiagram.DiagramType, targetDiagramType);
                if (transitionError != null)
                {
                    var apiError = ApiCollectionHelper.GetApiCollection(422, transitionError);
                    return UnprocessableEntity(apiError);
                }

                var sourceShapeError = ValidateNextLayerSourceShape(targetDiagramType, hasBoundaryFocus);
                if (sourceShapeError != null)
                {
                    var apiError = ApiCollectionHelper.GetApiCollection(422, sourceShapeError);
                    return UnprocessableEntity(apiError);
                }

                // The builder returns a preview or an error in a tuple, and _useContracts is
                // passed on unchanged. Any error returned by the builder is reported as 404.
                var previewResult = BuildNextLayerPreview(currentDiagram, targetDiagramType, request.SourceNodeId, request.SourceBoundaryId, _useContracts);
                if (previewResult.error != null)
                {
                    var apiError = ApiCollectionHelper.GetApiCollection(404, previewResult.error);
                    return NotFound(apiError);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, previewResult.preview);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                return EndpointError(ex, "Could not preview next-layer C4 generation");
            }
        }

        /// <summary>Add a C4 diagram</summary>
        [HttpPost("")]
        [ActionName("Add")]
        [ProducesResponseType(typeof(C4DiagramModel), 201)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 422)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
        public async Task<ActionResult<ApiCollection>> Add(C4DiagramModel data, [FromQuery] bool allowLayeredScopeOverride = false)
        {
            // The correlation id is created before validation and is used only by InsertAsync.
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                if (data == null)
                {
                    var apiError = ApiCollectionHelper.GetApiCollection(400, "data is required");
                    return BadRequest(apiError);
                }

                if (string.IsNullOrWhiteSpace(data.Name))
                {
                    var apiError = ApiCollectionHelper.GetApiCollection(400, $"Name is required");
                    return BadRequest(apiError);
                }

                // Zero and negative ids are both refused here, before the access check runs.
                if (data.C4DiagramSetId <= 0)
                {
                    var apiError = ApiCollectionHelper.GetApiCollection(400, $"C4DiagramSetId is required and must be greater than 0");
                    return BadRequest(apiError);
                }

                // Validate diagram-set mode and enforce it for new diagrams.
                if (!Enum.IsDefined(typeof(C4DiagramMode), (int)data.DiagramMode))
                {
                    // This only refuses undefined numeric modes sent by the client. The mode that
                    // gets stored is replaced below by the mode of the target set.
                    var apiError = ApiCollectionHelper.GetApiCollection(400, $"Invalid DiagramMode '{data.DiagramMode}'. Allowed values are {(int)C4DiagramMode.FreeDraw} (Free Draw) and {(int)C4DiagramMode.Layered} (Layered).");
                    return BadRequest(apiError);
                }

                // The security service is optional. When it is present, a null set means access
                // was refused or the set was not found, and its status code and text are returned
                // unchanged.
                if (_c4DiagramSetSecurityService != null)
                {
                    var (successOrFailure, httpResponseText, validatedDiagramSet) = await _c4DiagramSetSecurityService.GetC4DiagramSetIfUserHaveAccessAsync(data.C4DiagramSetId, false);

                    if (validatedDiagramSet == null)
                    {
                        var apiError = ApiCollectionHelper.GetApiCollection(successOrFailure, httpResponseText);
                        return StatusCode(successOrFailure, apiError);
                    }

                    data.DiagramMode = validatedDiagramSet.DiagramMode;
                }

                // This lookup runs whether or not the security service was used. When it finds the
                // set, its mode wins over both the request and the security service. When it
                // returns null, the earlier mode is kept.
                var diagramSet = await _c4repository.GetSetAsync(data.C4DiagramSetId);
                if (diagramSet != null)
                {
                    data.DiagramMode = diagramSet.DiagramMode;
                }

                // Set state to Preview when creating new diagram.
                data.DiagramState = C4DiagramState.Preview;

                // BLOCK Container/Component diagram creation without scope definition in Layered mode.
                // Layered Container/Component diagrams MUST have scope so users can generate the next layer later.
                var isLayeredContainerOrComponent = data.DiagramMode == C4DiagramMode.Layered && 
                    (data.DiagramType == C4DiagramType.Container || data.DiagramType == C4DiagramType.Component);

                // Scope needs both a type and an id. Sending only one of them counts as no scope.
                var hasScope = data.ScopeEntityType.HasValue && data.ScopeEntityId.HasValue;

                // BLOCK LayeredComponent/Container without scope. Recommended flow: open parent and generate next layer.
                // Callers can opt out via allowLayeredScopeOverride=true (logged).
                if (isLayeredContainerOrComponent && !hasScope && !allowLayeredScopeOverride)
                {
                    // Only Container or Component diagrams can reach this branch, so the two-way
                    // choice of label covers every case.
                    var diagramTypeText = data.DiagramType == C4DiagramType.Container ? "Container" : "Component";
                    var apiError = ApiCollectionHelper.GetApiCollection(422, $"[C4_LAYERED_SCOPE_REQUIRED] Cannot create layered {diagramTypeText} diagram without scope. Recommended path: open the parent layer and use Generate next layer from a focused node or boundary to infer scope. If this is intentional, retry with query parameter allowLayeredScopeOverride=true.");
                    return UnprocessableEntity(apiError);
                }

                // With the override, creation goes ahead without a scope, and the log entry
                // records which diagram skipped the rule.
                if (isLayeredContainerOrComponent && !hasScope && allowLayeredScopeOverride)
                {
                    _logger.LogInformation("Creating layered diagram with explicit scope override. DiagramType: {DiagramType}, SetId: {SetId}, Name: {Name}", data.DiagramType, data.C4DiagramSetId, data.Name);
                }

                // The diagram is inserted with DiagramState forced to Preview and the mode taken
                // from the set.
                var addedC4Diagram = await _c4repository.InsertAsync(data, correlationId);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, addedC4Diagram);

                // Created returns 201 and uses the collection's Href as the Location header.
                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                return EndpointError(ex, "Could not create the C4 diagram");
            }
        }
    }
}

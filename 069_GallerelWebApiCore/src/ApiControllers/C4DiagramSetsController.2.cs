/*
 * Exposes HTTP endpoints under api/C4DiagramSets for listing, reading, creating, editing and
 * deleting C4 diagram sets, managing their tags and diagram links, exporting their diagrams as ZIP
 * archives, and reading or updating assistance data. Most set-specific actions first call
 * GetC4DiagramSetForRequestAsync, which asks the security service for the set and turns a refusal
 * into the matching error response, so the rest of the action only runs with a loaded set. List
 * and Get cache their responses for ten seconds under keys that include the caller's role key, and
 * Add, Edit and Delete call InvalidateResponseCaches after writing. Exports share two pipelines:
 * ExportRenderedZip renders Mermaid markup to SVG or PNG with a per-diagram byte cache, while
 * ExportTextZip runs a text generator per diagram; both build the archive in memory and skip
 * diagrams that fail. Each action catches its own exceptions and answers 500, in most cases with a
 * collection body and a log line carrying the request URI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Transactions;

using Dapper;

using LazyCache;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// The class-level Authorize policy applies to every action; an action that adds its own Authorize
/// policy must satisfy both, because ASP.NET Core combines stacked authorization attributes. The
/// MapifyFeatureRequiredFilter is resolved from dependency injection and runs ahead of every action
/// in this controller.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[ServiceFilter(typeof(MapifyFeatureRequiredFilter))]
[Authorize(Policy = "Authenticated")]
public class C4DiagramSetsController : ControllerBase
{
    /// <summary>
    /// Injected collaborators, set once in the constructor and read-only afterwards. _repository
    /// works on set rows, _diagramRepository on diagrams and links, and the single _cache holds
    /// both the list/get response entries and the rendered export bytes.
    /// </summary>
    readonly ILogger<C4DiagramSetsController> _logger;
    readonly IAppCache _cache;
    readonly C4DiagramSetRepository _repository;
    readonly IC4DiagramSetSecurityService _securityService;
    readonly C4DiagramRepository _diagramRepository;
    /// <summary>
    /// May hold an UnavailableMermaidRenderingService instance; ExportRenderedZip checks for that
    /// exact type before rendering and answers 503 instead of calling it.
    /// </summary>
    readonly IMermaidRenderingService _mermaidRenderer;
    readonly IC4DiagramLinkSyncService _linkSyncService;
    readonly IC4ILGeneratorService _generatorService;
    readonly IC4DiagramAssistanceService _assistanceService;
    readonly IC4DiagramAssistanceSuppressionStore _suppressionStore;
    readonly IC4DiagramAssistanceImpactService _impactService;

    /// <summary>
    /// Receives every dependency through constructor injection; nothing is checked here, so a null
    /// dependency only shows up when an action first uses it.
    /// </summary>
    public C4DiagramSetsController(
        ILogger<C4DiagramSetsController> logger,
        IAppCache cache,
        C4DiagramSetRepository repository,
        IC4DiagramSetSecurityService securityService,
        C4DiagramRepository diagramRepository,
        IMermaidRenderingService mermaidRenderer,
        IC4DiagramLinkSyncService linkSyncService,
        IC4ILGeneratorService generatorService,
        IC4DiagramAssistanceService assistanceService,
        IC4DiagramAssistanceSuppressionStore suppressionStore,
        IC4DiagramAssistanceImpactService impactService)
    {
        _logger = logger;
        _cache = cache;
        _repository = repository;
        _securityService = securityService;
        _diagramRepository = diagramRepository;
        _mermaidRenderer = mermaidRenderer;
        _linkSyncService = linkSyncService;
        _generatorService = generatorService;
        _assistanceService = assistanceService;
        _suppressionStore = suppressionStore;
        _impactService = impactService;
    }

    /// <summary>
    /// Loads a set through the security service and fills exactly one half of the tuple: (null,
    /// set) when access is granted, or (error result, null) when it is not. Callers test the
    /// ActionResult first and return it unchanged, so the code after that test always has a
    /// non-null set. A 404 from the service becomes NotFound; every other status code, such as 403,
    /// is passed through StatusCode with the same message body.
    /// </summary>
    private async Task<(ActionResult ActionResult, C4DiagramSetModel DiagramSet)> GetC4DiagramSetForRequestAsync(
        int id,
        bool includeRestricted)
    {
        var (statusCode, errorMessage, diagramSet) =
            await _securityService.GetC4DiagramSetIfUserHaveAccessAsync(id, includeRestricted);

        // A non-null set means access was granted, whatever status code came back alongside it.
        if (diagramSet != null)
            return (null, diagramSet);

        var errorResult = ApiCollectionHelper.GetApiCollection(statusCode, errorMessage);

        return (statusCode == 404 ? NotFound(errorResult) : StatusCode(statusCode, errorResult), null);
    }

    ///<summary>
    /// Lists the C4 diagram sets
    ///</summary>
    [ProducesResponseType(200, Type = typeof(IEnumerable<C4DiagramSetModel>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("")]
    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult<ApiCollection>> List(
        [FromQuery] int numberOfItems = 25,
        [FromQuery] int page = 1,
        [FromQuery] string filter = "",
        [FromQuery] string tagIds = null,
        [FromQuery] string orderBy = null,
        [FromQuery] bool includeRestricted = false)
    {
        List<int> articleTagIds;

        try
        {
            // tagIds arrives as one query string and is turned into a list inside the try, so a
            // parse exception ends as the 500 response below. The raw string, not the parsed list,
            // goes into the cache key.
            articleTagIds = Other.GetIntListFromString(tagIds);

            // Clamps the page size: 0 and anything below -1 fall back to 25, while -1 and positive
            // values pass through unchanged to pagination and to the cache key.
            if (numberOfItems < -1 || numberOfItems == 0)
                numberOfItems = 25;

            // Pages start at 1; zero or negative page numbers are moved to the first page.
            if (page < 1)
                page = 1;

            var normalizedOrderBy = NormalizeOrderBy(orderBy);

            // The key joins every input that changes the result plus the caller's role cache key,
            // so callers with different roles never share an entry. Example: numberOfItems 10,
            // page 2, filter "abc", no tags, no orderBy, includeRestricted false gives
            // "10_2_abc___<roleKey>_False", stored under
            // "C4DiagramSets_List_10_2_abc___<roleKey>_False".
            var cacheKey = string.Join(
                "_",
                numberOfItems.ToString(),
                page.ToString(),
                filter,
                tagIds ?? string.Empty,
                normalizedOrderBy ?? string.Empty,
                _securityService.GetCurrentRoleCacheKey(),
                includeRestricted.ToString());

            // GetOrAddAsync runs the factory only on a miss and keeps the result until ten seconds
            // after this call. The "C4DiagramSets_List_" prefix is the same one
            // InvalidateResponseCaches passes, so Add, Edit and Delete target these entries.
            var itemCollection = await _cache.GetOrAddAsync("C4DiagramSets_List_" + cacheKey, async () =>
            {
                // Callers allowed to see restricted sets get the unrestricted count and page;
                // everyone else falls through to the role-filtered queries further down.
                if (_securityService.CanIncludeRestrictedC4DiagramSets(includeRestricted))
                {
                    // The count is fetched first because it both decides whether the page is worth
                    // querying and is reported in the Pagination block.
                    var totalCount = await _repository.CountAllAsync(filter, articleTagIds);

                    // When ValidPaginationGetAll rejects the page for this total, the page query
                    // is skipped and an empty list is returned while the real total is still
                    // reported.
                    var items = ValidationHelper.ValidPaginationGetAll(totalCount, numberOfItems, page)
                        ? await _repository.GetAllAsync(numberOfItems, page, filter, normalizedOrderBy, articleTagIds)
                        : new List<C4DiagramSetModel>();

                    return HttpContext.GetOkApiCollection(items, new Pagination(totalCount, page, numberOfItems));
                }

                // Role-scoped path: the same count-then-page sequence, but each query is limited
                // to the current user's role IDs.
                var roleIds = _securityService.GetCurrentUserRoleIds();

                var userTotalCount = await _repository.CountAllByRolesAsync(
                    roleIds,
                    filter,
                    articleTagIds);

                var userItems = ValidationHelper.ValidPaginationGetAll(userTotalCount, numberOfItems, page)
                    ? await _repository.GetAllByRolesAsync(
                        roleIds,
                        numberOfItems,
                        page,
                        filter,
                        normalizedOrderBy,
                        articleTagIds)
                    : new List<C4DiagramSetModel>();

                return HttpContext.GetOkApiCollection(userItems, new Pagination(userTotalCount, page, numberOfItems));
            }, DateTimeOffset.UtcNow.AddSeconds(10));

            // The cached collection is returned as-is, so within the ten-second window a repeat
            // request with the same parameters and role key gets the stored response without
            // touching the repository.
            return Ok(itemCollection);
        }
        catch (Exception exception)
        {
            // Any failure, including tag parsing or repository errors, is logged with the request
            // URI and answered with a 500 collection body.
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not get C4 diagram sets", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_List_RequestUri}', {C4DiagramSets_List_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    private static string NormalizeOrderBy(string orderBy)
    {
        return orderBy;
    }

    ///<summary>
    /// Gets all of the C4 diagram set View roles which can be uses in other views.
    ///</summary>
    [ProducesResponseType(200, Type = typeof(IEnumerable<Role>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("DefaultRolesInViews")]
    [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
    public ActionResult<ApiCollection> DefaultRolesInViews()
    {
        // Synchronous: the default roles come straight from the security service with no
        // repository call, and any exception becomes a 500 collection body.
        try
        {
            var result = _securityService.GetDefaultRolesInViews();
            // Pagination is filled with the list's count and -1 for both page and page size.
            var apiResult = HttpContext.GetOkApiCollection(result, new Pagination(result.Count, -1, -1));

            return Ok(apiResult);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not get default roles for C4 diagram sets", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_DefaultRolesInViews_RequestUri}', {C4DiagramSets_DefaultRolesInViews_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    /// <summary>
    /// Invalidates all C4 diagram set related response caches after a mutation.
    /// </summary>
    private void InvalidateResponseCaches()
    {
        // The first two prefixes are the ones List and Get build their keys with; the third is
        // passed alongside them so all three groups are invalidated together after Add, Edit or
        // Delete.
        _cache.Invalidate("C4DiagramSets_List_");
        _cache.Invalidate("C4DiagramSets_Get_");
        _cache.Invalidate("C4DiagramSetSecurityService_");
    }

    /// <summary>
    /// Returns HTTP 503 when server-side Mermaid rendering is not available.
    /// </summary>
    private ActionResult MermaidRendererUnavailable(string exportFormat, int id)
    {
        // 503 tells the client that rendering is not available on this instance, as opposed to a
        // rendering failure; the warning log records which format was skipped and for which set.
        var errorResult = ApiCollectionHelper.GetApiCollection(
            503,
            "Server-side Mermaid rendering is unavailable in this Web API instance. " +
            "C4 SVG/PNG export requires a registered IMermaidRenderingService implementation.");

        _logger.LogWarning(
            "Uri: '{C4DiagramSets_MermaidUnavailable_RequestUri}', skipped {C4DiagramSets_MermaidUnavailable_ExportFormat} export for C4 diagram set {C4DiagramSets_MermaidUnavailable_SetId} because no IMermaidRenderingService implementation is registered",
            HttpContext.GetRequestUriString(),
            exportFormat,
            id);

        return StatusCode(503, errorResult);
    }

    ///<summary>
    /// Gets the C4 diagram set Count.
    ///</summary>
    [ProducesResponseType(200, Type = typeof(int))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("count")]
    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult<int>> Count(
        string filter = "",
        bool includeRestricted = false)
    {
        try
        {
            // Unlike List, the count ignores tag IDs and pagination and is not cached; it only
            // splits on whether restricted sets may be included. Failures return a bare 500 with
            // no body.
            var count = _securityService.CanIncludeRestrictedC4DiagramSets(includeRestricted)
                ? await _repository.CountAllAsync(filter)
                : await _repository.CountAllByRolesAsync(_securityService.GetCurrentUserRoleIds(), filter);

            return Ok(count);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Could not count C4 diagram sets");

            return StatusCode(500);
        }
    }

    ///<summary>
    /// Lets you check if a C4 diagram set name already exists.
    ///</summary>
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("IsNameAvailable")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<bool>> IsNameAvailable(string name, int? excludeId = null)
    {
        try
        {
            // Blank or whitespace-only names are rejected with 400 before any database call.
            if (string.IsNullOrWhiteSpace(name))
                return BadRequest(
                    ApiCollectionHelper.GetApiCollection(400, "Name is required"));

            // excludeId is forwarded unchanged to the repository. The answer is a plain boolean
            // rather than an API collection, and errors give a bare 500.
            var isAvailable = await _repository.IsNameAvailableAsync(name, excludeId);

            return Ok(isAvailable);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Could not check C4 diagram set name availability");

            return StatusCode(500);
        }
    }

    ///<summary>
    /// Lets you get a specific C4 diagram set
    ///</summary>
    [ProducesResponseType(200, Type = typeof(C4DiagramSetModel))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(403, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("{id:int}")]
    [ActionName("GetById")]
    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult<ApiCollection>> Get(
        int id,
        bool includeRestricted = false)
    {
        C4DiagramSetModel diagramSet;

        try
        {
            // Access is checked on every request before the cache is consulted, so a caller who
            // has lost access gets the error even while a cached entry for the set exists. Unlike
            // GetC4DiagramSetForRequestAsync, a 404 here also goes through StatusCode with the
            // same collection body.
            var (statusCode, errorMessage, getResult) =
                await _securityService.GetC4DiagramSetIfUserHaveAccessAsync(id, includeRestricted);

            diagramSet = getResult;

            if (diagramSet == null)
            {
                var errorResult = ApiCollectionHelper.GetApiCollection(statusCode, errorMessage);

                return StatusCode(statusCode, errorResult);
            }

            // The key includes the set id, the role cache key and the includeRestricted flag. The
            // factory only wraps the set already loaded above, so on a hit within ten seconds the
            // stored collection is returned and the set just loaded is not used.
            var itemCollection = await _cache.GetOrAddAsync(
                $"C4DiagramSets_Get_{id}_{_securityService.GetCurrentRoleCacheKey()}_{includeRestricted}",
                () =>
                {
                    return Task.FromResult(
                        HttpContext.GetOkApiCollection(diagramSet));
                }, DateTimeOffset.UtcNow.AddSeconds(10));

            return Ok(itemCollection);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not get C4 diagram set by id", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_GetById_RequestUri}', {C4DiagramSets_GetById_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    ///<summary>
    /// Creates a new C4 diagram set.
    ///</summary>
    [ProducesResponseType(201, Type = typeof(C4DiagramSetModel))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpPost("")]
    [ActionName("Add")]
    [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
    public async Task<ActionResult<ApiCollection>> Add(C4DiagramSetModel data)
    {
        // A sequential GUID is created per request and handed to the repository insert as its
        // correlation id.
        var correlationId = SequentialGuid.NewSequentialGuid();
        try
        {
            // Checks run in a fixed order: missing name (400), then duplicate name (409), then
            // unknown DiagramMode (400); the first failing check decides the response and nothing
            // is written.
            if (string.IsNullOrWhiteSpace(data.Name))
            {
                var badRequestError = ApiCollectionHelper.GetApiCollection(400, "Name is required");

                return BadRequest(badRequestError);
            }

            // An existing name produces 409 with that name quoted in the message.
            var isNameAvailable = await _repository.IsNameAvailableAsync(data.Name);

            if (!isNameAvailable)
            {
                var conflictError = ApiCollectionHelper.GetApiCollection(
                    409,
                    $"A C4 diagram set with the name '{data.Name}' already exists.");

                return StatusCode(409, conflictError);
            }

            // Enum.IsDefined rejects any integer that is not a declared C4DiagramMode member;
            // model binding alone accepts undeclared numeric values for an enum.
            if (!Enum.IsDefined(typeof(C4DiagramMode), data.DiagramMode))
            {
                var invalidModeError = ApiCollectionHelper.GetApiCollection(
                    400,
                    $"Invalid DiagramMode '{data.DiagramMode}'. Allowed values are {(int)C4DiagramMode.FreeDraw} (Free Draw) and {(int)C4DiagramMode.Layered} (Layered).");

                return BadRequest(invalidModeError);
            }

            // Auto-set default Roles from configuration if none were provided.
            if (data.Roles == null || data.Roles.Count == 0)
            {
                // A null list and an empty list both count as no roles, so a set created through
                // this action never ends up with zero roles.
                data.Roles = _securityService.GetDefaultRolesInViews();
            }

            // Caches are invalidated only after the insert returns; if the insert throws, the
            // catch runs and no invalidation happens.
            var diagramSet = await _repository.InsertAsync(data, correlationId);
            InvalidateResponseCaches();

            var apiResult = HttpContext.GetOkApiCollection(diagramSet);

            // The Href of the generated collection becomes the Location of the 201 response.
            return Created(apiResult.Collection.Href, apiResult);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not create the C4 diagram set", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_Add_RequestUri}', {C4DiagramSets_Add_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    ///<summary>
    /// Updates a C4 diagram set.
    ///</summary>
    [ProducesResponseType(200, Type = typeof(C4DiagramSetModel))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpPut("{id:int}")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult<ApiCollection>> Edit(
        int id,
        C4DiagramSetModel data,
        bool includeRestricted = false)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();
        try
        {
            // Edit needs the stored set, not only an access check, because its Roles and
            // DiagramMode are copied into or compared with the incoming data below.
            var (errorResult, existing) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);

            if (errorResult != null)
                return errorResult;

            if (!Enum.IsDefined(typeof(C4DiagramMode), data.DiagramMode))
            {
                var invalidModeError = ApiCollectionHelper.GetApiCollection(
                    400,
                    $"Invalid DiagramMode '{data.DiagramMode}'. Allowed values are {(int)C4DiagramMode.FreeDraw} (Free Draw) and {(int)C4DiagramMode.Layered} (Layered).");

                return BadRequest(invalidModeError);
            }

            // The route id always wins over any id in the body. A null Roles list keeps the stored
            // roles, while an empty list is passed on as given.
            data.C4DiagramSetId = id;
            data.Roles ??= existing.Roles;

            // The set row is written before the cascade; if a diagram update below throws, the set
            // update has already been made and the catch returns 500.
            var diagramSet = await _repository.UpdateAsync(data, correlationId);

            // If DiagramMode changed, cascade to all diagrams in this set
            if (existing.DiagramMode != data.DiagramMode)
            {
                // Diagrams are fetched by set id and each one is written back with the new mode
                // and this request's correlation id; a set with no diagrams skips the loop.
                var diagrams = await _diagramRepository.GetAllAsync(
                    diagramSetId: id);
                foreach (var diagram in diagrams)
                {
                    diagram.DiagramMode = data.DiagramMode;
                    await _diagramRepository.UpdateAsync(diagram, correlationId);
                }
            }

            // Invalidation runs after both the set update and any cascade, so later list and get
            // requests rebuild their entries from the new data.
            InvalidateResponseCaches();

            var apiResult = HttpContext.GetOkApiCollection(diagramSet);

            return Ok(apiResult);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not update the C4 diagram set", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_Edit_RequestUri}', {C4DiagramSets_Edit_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    ///<summary>
    /// Deletes a C4 diagram set.
    ///</summary>
    [ProducesResponseType(204)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(409, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpDelete("{id:int}")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult> Delete(
        int id,
        bool includeRestricted = false)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();
        try
        {
            var (errorResult, existing) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);

            if (errorResult != null)
                return errorResult;

            // Active diagrams block deletion up front with a 409 that states their count; sets
            // whose remaining diagrams are not active reach DeleteAsync, where the database can
            // still refuse.
            if (existing.ActiveDiagramCount > 0)
            {
                var conflictError = ApiCollectionHelper.GetApiCollection(
                    409,
                    $"Cannot delete C4 diagram set '{id}' because it still contains {existing.ActiveDiagramCount} active diagram(s). Remove all diagrams from the set before deleting.");

                return StatusCode(409, conflictError);
            }

            await _repository.DeleteAsync(id, correlationId);
            InvalidateResponseCaches();

            // Success is 204 with no body.
            return NoContent();
        }
        catch (SqlException exception) when (exception.Number is 547 or 50000)
        {
            var dependencyError = ApiCollectionHelper.GetApiCollection(
                409,
                "Cannot delete this C4 diagram set because it still contains one or more diagrams (including drafts/versions) or other dependent records. Remove the dependent diagrams first, then retry.");

            _logger.LogWarning(
                exception,
                "Uri: '{C4DiagramSets_Delete_RequestUri}', {C4DiagramSets_Delete_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                dependencyError.GetErrorMessageForLog());

            return StatusCode(409, dependencyError);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not delete the C4 diagram set", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_Delete_RequestUri}', {C4DiagramSets_Delete_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    ///<summary>
    /// Gets all roles for a specific C4 diagram set.
    ///</summary>
    [ProducesResponseType(200, Type = typeof(IEnumerable<Role>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("{id:int}/Roles")]
    [ActionName("Roles")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult<ApiCollection>> GetRoles(
        int id,
        bool includeRestricted = false)
    {
        try
        {
            var (errorResult, diagramSet) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);

            if (errorResult != null)
                return errorResult;

            // A set whose Roles is null answers with an empty list instead of null.
            var apiResult = HttpContext.GetOkApiCollection(diagramSet.Roles ?? new List<Role>());

            return Ok(apiResult);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not get C4 diagram set roles", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_GetRoles_RequestUri}', {C4DiagramSets_GetRoles_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    ///<summary>
    /// Exports all C4 Component diagrams in a set as a ZIP archive of individual .svg files.
    /// Optionally filter by diagram state using the "states" query parameter (comma-separated: "active,draft").
    ///</summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(503, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("{id:int}/export/svg.zip")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> ExportSvgZip(int id, string states = null, bool includeRestricted = false)
    {
        // Delegates to ExportRenderedZip; "svg" becomes the file extension, the ZIP name suffix
        // and the format part of the export cache key, and the lambda selects the SVG rendering
        // call.
        return await ExportRenderedZip(
            id,
            states,
            includeRestricted,
            "svg",
            "SVG ZIP",
            nameof(ExportSvgZip),
            markup => _mermaidRenderer.RenderToSvgAsync(markup));
    }

    ///<summary>
    /// Exports all C4 Component diagrams in a set as a ZIP archive of individual .png files.
    /// Optionally filter by diagram state using the "states" query parameter (comma-separated: "active,draft").
    ///</summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(503, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("{id:int}/export/png.zip")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> ExportPngZip(int id, string states = null, bool includeRestricted = false)
    {
        // Same pipeline as the SVG export with "png" as extension, ZIP suffix and cache-key
        // format, and the PNG rendering call.
        return await ExportRenderedZip(
            id,
            states,
            includeRestricted,
            "png",
            "PNG ZIP",
            nameof(ExportPngZip),
            markup => _mermaidRenderer.RenderToPngAsync(markup));
    }

    /// <summary>
    /// Shared pipeline for rendered formats. Order: access check, state-filter parsing, renderer
    /// availability, diagram lookup, then rendering. Each diagram is rendered or taken from the
    /// cache and written as one ZIP entry; per-diagram failures are logged and skipped so one bad
    /// diagram does not sink the archive, and only when no entry was written does the whole request
    /// fail.
    /// </summary>
    private async Task<ActionResult> ExportRenderedZip(
        int id,
        string states,
        bool includeRestricted,
        string formatLabel,
        string rendererLabel,
        string action,
        Func<string, Task<byte[]>> render)
    {
        try
        {
            var (errorResult, diagramSet) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);

            if (errorResult != null)
                return errorResult;

            // An invalid token produces 400 naming every unrecognised token; a blank states value
            // means no state filtering.
            if (!TryParseStateFilter(states, out var stateFilter, out var invalidStateTokens))
            {
                var invalidStateError = ApiCollectionHelper.GetApiCollection(
                    400,
                    BuildInvalidStateFilterMessage(invalidStateTokens));

                return BadRequest(invalidStateError);
            }

            // The renderer check comes after validation, so a bad state filter is reported as 400
            // even on an instance that cannot render.
            if (_mermaidRenderer is UnavailableMermaidRenderingService)
                return MermaidRendererUnavailable(rendererLabel, id);

            // An empty result, either no diagrams in the set or none in the requested states,
            // returns 404 before any archive is built.
            var setDiagrams = await GetFilteredSetDiagramsAsync(id, stateFilter);

            if (setDiagrams.Count == 0)
            {
                var notFoundError = ApiCollectionHelper.GetApiCollection(404, "No diagrams found in this set matching the specified filter.");
                return NotFound(notFoundError);
            }

            // leaveOpen true keeps memoryStream usable after the archive is disposed; disposing
            // the archive at the end of the inner using block writes the ZIP central directory, so
            // the bytes are only read after that block.
            using var memoryStream = new MemoryStream();
            var entriesAdded = 0;

            using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
            {
                foreach (var diagram in setDiagrams)
                {
                    try
                    {
                        // Rendered bytes are cached per format and diagram id, so the SVG and PNG
                        // of one diagram never share an entry.
                        var cacheKey = C4ExportCache.Key(formatLabel, diagram.C4DiagramId);

                        // On a cache hit the stored bytes are written directly and the loading and
                        // content checks below are skipped.
                        if (_cache.Get<byte[]>(cacheKey) is not { } renderedBytes)
                        {
                            var fullDiagram = await GetFullDiagramForExportAsync(diagram.C4DiagramId);

                            // A diagram that cannot be loaded by id is skipped silently and adds
                            // no entry.
                            if (fullDiagram == null)
                                continue;

                            // Diagrams without renderable content are skipped with a debug log
                            // instead of being sent to the renderer.
                            if (!C4MermaidGenerator.HasRenderableContent(fullDiagram))
                            {
                                _logger.LogDebug(
                                    "Skipping {Format} export for diagram {DiagramId} {DiagramName} — no renderable content",
                                    rendererLabel,
                                    diagram.C4DiagramId,
                                    diagram.Name);

                                continue;
                            }

                            // Icon tokens are stripped from the generated Mermaid before
                            // rendering; the Mermaid text export applies the same stripping.
                            var mermaidMarkup = C4MermaidGenerator.StripIconTokensForExport(C4MermaidGenerator.Generate(fullDiagram));
                            renderedBytes = await render(mermaidMarkup);
                            // Only successful renders are cached, for sixty seconds; a render
                            // exception jumps to the catch below and nothing is stored.
                            _cache.Add(cacheKey, renderedBytes, DateTimeOffset.Now.AddSeconds(60));
                        }

                        // Example: a diagram named "Orders/API" gets the entry "OrdersAPI.svg" in
                        // an SVG export.
                        var fileName = SanitizeFileName(diagram.Name) + "." + formatLabel;

                        var entry = archive.CreateEntry(fileName, CompressionLevel.Optimal);

                        using var entryStream = entry.Open();
                        await entryStream.WriteAsync(renderedBytes);
                        // The counter rises only after the bytes are written, so skipped or failed
                        // diagrams never count.
                        entriesAdded++;
                    }
                    catch (Exception exception)
                    {
                        _logger.LogWarning(
                            exception,
                            "Failed to export {Format} for diagram {DiagramId} {DiagramName} in set {SetId}",
                            rendererLabel,
                            diagram.C4DiagramId,
                            diagram.Name,
                            id);
                    }
                }
            }

            // Zero entries means every diagram was skipped or threw; this includes sets whose
            // diagrams all lacked renderable content, which get the same 500 message about
            // rendering.
            if (entriesAdded == 0)
            {
                _logger.LogError(
                    "{Format} export produced no entries for set {SetId} ({SetName}). All {DiagramCount} diagram(s) failed to render. Check that Playwright Chromium is installed.",
                    rendererLabel,
                    id,
                    diagramSet.Name,
                    setDiagrams.Count);

                var renderingError = ApiCollectionHelper.GetApiCollection(
                    500,
                    $"All {setDiagrams.Count} diagram(s) failed {rendererLabel} rendering. " +
                    "This typically means the server-side Chromium browser is not installed or not operational.");

                return StatusCode(500, renderingError);
            }

            memoryStream.Seek(0, SeekOrigin.Begin);

            // Example: a set named "Core Platform" exported as PNG downloads as "Core
            // Platform-png.zip".
            var zipFileName = SanitizeFileName(diagramSet.Name) + "-" + formatLabel + ".zip";

            return File(memoryStream.ToArray(), "application/zip", zipFileName);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not export diagram set as " + rendererLabel, exception);

            // The template is built by interpolation so the action name becomes part of the
            // placeholder names; the doubled braces leave real placeholders, such as
            // {C4DiagramSets_ExportSvgZip_RequestUri}.
            _logger.LogError(
                exception,
                $"Uri: '{{C4DiagramSets_{action}_RequestUri}}', {{C4DiagramSets_{action}_ErrorMessage}}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    ///<summary>
    /// Exports all C4 Component diagrams in a set as a ZIP archive of individual .md (Mermaid) files.
    /// Optionally filter by diagram state using the "states" query parameter (comma-separated: "active,draft").
    ///</summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("{id:int}/export/mermaid.zip")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> ExportMermaidZip(int id, string states = null, bool includeRestricted = false)
    {
        // Uses the same generation and icon stripping as the rendered exports but writes the
        // Mermaid markup itself into .md entries.
        return await ExportTextZip(id, states, includeRestricted, "mermaid", ".md",
            d => C4MermaidGenerator.StripIconTokensForExport(C4MermaidGenerator.Generate(d)));
    }

    ///<summary>
    /// Exports all C4 Component diagrams in a set as a ZIP archive of individual .dsl (Structurizr) files.
    /// Optionally filter by diagram state using the "states" query parameter (comma-separated: "active,draft").
    ///</summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("{id:int}/export/dsl.zip")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> ExportDslZip(int id, string states = null, bool includeRestricted = false)
    {
        // One Structurizr DSL text per diagram in .dsl entries; "dsl" names the archive and the
        // log entries.
        return await ExportTextZip(id, states, includeRestricted, "dsl", ".dsl",
            d => StructurizrDslGenerator.Generate(d));
    }

    ///<summary>
    /// Exports all C4 Component diagrams in a set as a ZIP archive of individual .puml (PlantUML / C4-PlantUML) files.
    /// Optionally filter by diagram state using the "states" query parameter (comma-separated: "active,draft").
    ///</summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("{id:int}/export/puml.zip")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> ExportPlantUmlZip(int id, string states = null, bool includeRestricted = false)
    {
        // The format label is "plantuml" while entries use .puml, so the archive downloads as
        // "<set name>-plantuml.zip".
        return await ExportTextZip(id, states, includeRestricted, "plantuml", ".puml",
            d => PlantUmlC4Generator.Generate(d));
    }

    ///<summary>
    /// Exports all C4 Component diagrams in a set as a ZIP archive of individual .drawio (draw.io / mxGraph XML) files.
    /// Optionally filter by diagram state using the "states" query parameter (comma-separated: "active,draft").
    ///</summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("{id:int}/export/drawio.zip")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> ExportDrawioZip(int id, string states = null, bool includeRestricted = false)
    {
        // One draw.io document per diagram in .drawio entries, with "drawio" as the archive
        // suffix.
        return await ExportTextZip(id, states, includeRestricted, "drawio", ".drawio",
            d => C4DrawioGenerator.Generate(d));
    }

    /// <summary>
    /// Text counterpart of ExportRenderedZip with the same checks minus the renderer test: access,
    /// state filter, diagram lookup, then one UTF-8 entry per generated string. Nothing is cached,
    /// so every diagram is loaded and generated on each request, and per-diagram failures are
    /// logged and skipped.
    /// </summary>
    private async Task<ActionResult> ExportTextZip(
        int id,
        string states,
        bool includeRestricted,
        string formatLabel,
        string fileExtension,
        Func<C4DiagramModel, string> generator)
    {
        try
        {
            var entriesAdded = 0;
            var (errorResult, diagramSet) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);

            if (errorResult != null)
                return errorResult;

            if (!TryParseStateFilter(states, out var stateFilter, out var invalidStateTokens))
            {
                var invalidStateError = ApiCollectionHelper.GetApiCollection(
                    400,
                    BuildInvalidStateFilterMessage(invalidStateTokens));

                return BadRequest(invalidStateError);
            }

            var setDiagrams = await GetFilteredSetDiagramsAsync(id, stateFilter);

            if (setDiagrams.Count == 0)
            {
                var notFoundError = ApiCollectionHelper.GetApiCollection(404, "No diagrams found in this set matching the specified filter.");
                return NotFound(notFoundError);
            }

            using var memoryStream = new MemoryStream();

            using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
            {
                foreach (var diagram in setDiagrams)
                {
                    try
                    {
                        // Each listed diagram is loaded again by id before generation; a null
                        // result skips it without a log line.
                        var fullDiagram = await GetFullDiagramForExportAsync(diagram.C4DiagramId);

                        if (fullDiagram == null)
                            continue;

                        var content = generator(fullDiagram);
                        // Encoding.UTF8.GetBytes never emits a byte-order mark, so the entries
                        // hold bare UTF-8 text.
                        var contentBytes = Encoding.UTF8.GetBytes(content);

                        var fileName = SanitizeFileName(diagram.Name) + fileExtension;

                        var entry = archive.CreateEntry(fileName, CompressionLevel.Optimal);

                        using var entryStream = entry.Open();
                        await entryStream.WriteAsync(contentBytes);
                        entriesAdded++;
                    }
                    catch (Exception exception)
                    {
                        _logger.LogWarning(
                            exception,
                            "Failed to export {Format} for diagram {DiagramId} '{DiagramName}' in set {SetId}",
                            formatLabel,
                            diagram.C4DiagramId,
                            diagram.Name,
                            id);
                    }
                }
            }

            // If every diagram was skipped or threw, a 500 is returned instead of an empty
            // archive.
            if (entriesAdded == 0)
            {
                _logger.LogError(
                    "{Format} export produced no entries for set {SetId}. All {DiagramCount} diagram(s) failed to export.",
                    formatLabel,
                    id,
                    setDiagrams.Count);

                var exportError = ApiCollectionHelper.GetApiCollection(
                    500,
                    $"All {setDiagrams.Count} diagram(s) failed {formatLabel} export.");

                return StatusCode(500, exportError);
            }

            memoryStream.Seek(0, SeekOrigin.Begin);

            var zipFileName = SanitizeFileName(diagramSet.Name) + "-" + formatLabel + ".zip";

            return File(memoryStream.ToArray(), "application/zip", zipFileName);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not export diagram set as " + formatLabel + " ZIP", exception);

            // Unlike the other actions, this log uses the generic placeholder names RequestUri and
            // ErrorMessage.
            _logger.LogError(
                exception,
                "Uri: '{RequestUri}', {ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    ///<summary>
    /// Synchronizes diagram links for a limited selection of component diagrams in a set.
    /// Links are validated against direct and integration containers in the same diagram set.
    ///</summary>
    [ProducesResponseType(200, Type = typeof(C4DiagramSetSyncLinksResult))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpPost]
    [Route("{id:int}/sync-links")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult<C4DiagramSetSyncLinksResult>> SyncLinks(
        int id,
        [FromBody] C4DiagramSetSyncLinksRequest request,
        bool includeRestricted = false)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();
        try
        {
            // A null body or an empty DiagramIds list is rejected before the access check.
            if (request?.DiagramIds == null || request.DiagramIds.Count == 0)
            {
                var badRequestError = ApiCollectionHelper.GetApiCollection(400, "At least one diagram ID must be provided.");
                return BadRequest(badRequestError);
            }

            var (errorResult, _) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);

            if (errorResult != null)
                return errorResult;

            var aggregated = new C4DiagramSetSyncLinksResult();
            // The de-duplicated set limits link resolution to the selected diagrams; the loop
            // below still walks the raw list, so an ID listed twice is synchronized and counted
            // twice.
            var selectedDiagramIds = request.DiagramIds.Distinct().ToHashSet();

            // AsyncFlowOption.Enabled lets the ambient transaction follow the awaits inside the
            // loop; without it the scope does not flow across continuations and disposing it on
            // another thread throws. Complete is reached only if every diagram syncs, so any
            // exception leaves the scope uncompleted and writes enlisted in it roll back.
            using (var transactionScope = new TransactionScope(
                       TransactionScopeOption.Required,
                       TransactionScopeAsyncFlowOption.Enabled))
            {
                foreach (var diagramId in request.DiagramIds)
                {
                    var syncResult = await _linkSyncService.SynchronizeLinksAsync(
                        diagramId,
                        id,
                        request.AddOnly,
                        correlationId,
                        resolveReverseMapLinks: false,
                        resolveAgainstDiagramIds: selectedDiagramIds);

                    // Totals are summed across diagrams; DiagramsSynced counts loop iterations.
                    aggregated.DiagramsSynced++;
                    aggregated.LinksCreated += syncResult.LinksCreated;
                    aggregated.LinksRemoved += syncResult.LinksRemoved;
                    aggregated.DuplicatesSkipped += syncResult.DuplicatesSkipped;

                    // Warnings are merged without blanks or exact duplicates, keeping first-seen
                    // order. Example: diagram A warns ["x"] and diagram B warns ["x", "y"], giving
                    // ["x", "y"].
                    if (syncResult.Warnings?.Count > 0)
                    {
                        foreach (var warning in syncResult.Warnings)
                        {
                            if (!string.IsNullOrWhiteSpace(warning)
                                && !aggregated.Warnings.Contains(warning))
                                aggregated.Warnings.Add(warning);
                        }
                    }
                }

                transactionScope.Complete();
            }

            return Ok(aggregated);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not synchronize diagram links for the set", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_SyncLinks_RequestUri}', {C4DiagramSets_SyncLinks_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    ///<summary>
    /// Removes diagram links for a limited selection of component diagrams in a set.
    ///</summary>
    [ProducesResponseType(200, Type = typeof(C4DiagramSetSyncLinksResult))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpPost]
    [Route("{id:int}/sync-links/clear")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult<C4DiagramSetSyncLinksResult>> ClearLinks(
        int id,
        [FromBody] C4DiagramSetSyncLinksRequest request,
        bool includeRestricted = false)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();
        try
        {
            if (request?.DiagramIds == null || request.DiagramIds.Count == 0)
            {
                var badRequestError = ApiCollectionHelper.GetApiCollection(400, "At least one diagram ID must be provided.");
                return BadRequest(badRequestError);
            }

            var (errorResult, _) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);

            if (errorResult != null)
                return errorResult;

            // Every diagram is checked for set membership before anything is deleted; the first
            // one that is missing or belongs to another set ends the request with 400 and no
            // deletions.
            foreach (var diagramId in request.DiagramIds)
            {
                var diagram = await _diagramRepository.GetByIdAsync(diagramId);

                if (diagram == null || diagram.C4DiagramSetId != id)
                {
                    var notInSetError = ApiCollectionHelper.GetApiCollection(400, $"Diagram '{diagramId}' does not belong to C4 diagram set '{id}'.");
                    return BadRequest(notInSetError);
                }
            }

            var aggregated = new C4DiagramSetSyncLinksResult();

            using (var transactionScope = new TransactionScope(
                       TransactionScopeOption.Required,
                       TransactionScopeAsyncFlowOption.Enabled))
            {
                foreach (var diagramId in request.DiagramIds)
                {
                    var links = await _diagramRepository.GetLinksForDiagramAsync(diagramId);
                    // Without IncludeManualLinks only links flagged IsAutoCreated are removed, so
                    // manual links survive. Example: 5 links of which 3 are auto-created give
                    // LinksRemoved 3, or 5 when IncludeManualLinks is true.
                    var candidateLinks = request.IncludeManualLinks
                        ? links
                        : links.Where(link => link.IsAutoCreated).ToList();

                    aggregated.DiagramsSynced++;
                    // LinksRemoved is counted before the deletes run; if a delete throws, the
                    // response is 500 and the count is discarded.
                    aggregated.LinksRemoved += candidateLinks.Count;

                    foreach (var link in candidateLinks)
                    {
                        // Links are deleted one at a time inside the transaction scope, all with
                        // this request's correlation id.
                        await _diagramRepository.DeleteLinkAsync(link.C4DiagramLinkId, correlationId);
                    }
                }

                // Completing the scope after every diagram commits the deletions together; a
                // failure anywhere leaves it uncompleted.
                transactionScope.Complete();
            }

            return Ok(aggregated);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not remove diagram links for the set", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_ClearLinks_RequestUri}', {C4DiagramSets_ClearLinks_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    /// <summary>
    /// Generates or refreshes C4 diagrams for a given diagram set from the current Integration Landscape.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(C4ILGenerationResult))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpPost]
    [Route("{setId:int}/generate-from-landscape")]
    [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
    public async Task<ActionResult<C4ILGenerationResult>> GenerateFromLandscape(
        int setId,
        [FromBody] C4ILGenerationRequest request)
    {
        try
        {
            // A null body and a non-positive IntegrationId are rejected with 400 before the
            // generator is called.
            if (request == null)
            {
                var badRequestError = ApiCollectionHelper.GetApiCollection(400, "request is required");
                return BadRequest(badRequestError);
            }

            if (request.IntegrationId <= 0)
            {
                var badRequestError = ApiCollectionHelper.GetApiCollection(400, "IntegrationId must be greater than zero");
                return BadRequest(badRequestError);
            }

            // Always use the route's setId — never trust the body value from a client.
            request.DiagramSetId = setId;

            // Errors reported through the result are not exceptions: a result with Success false
            // is logged as a warning and still returned with 200, so clients must read Success
            // themselves.
            var result = await _generatorService.GenerateAsync(request);

            if (!result.Success)
            {
                _logger.LogWarning(
                    "C4 generation partial failure for set {SetId}, integration {IntegrationId}: {ErrorMessage}",
                    setId,
                    request.IntegrationId,
                    result.ErrorMessage);
            }

            return Ok(result);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not generate C4 diagrams from Integration Landscape", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_GenerateFromLandscape_RequestUri}', {C4DiagramSets_GenerateFromLandscape_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    ///<summary>
    /// Gets all tags for a C4 diagram set.
    ///</summary>
    [ProducesResponseType(200, Type = typeof(List<ArticleTag>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("{id:int}/tags")]
    [ActionName("GetTags")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> GetTags(
        int id,
        bool includeRestricted = false)
    {
        try
        {
            var (errorResult, _) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);

            if (errorResult != null)
                return errorResult;

            // The loaded set is discarded; tags come from a separate repository query and are
            // returned without an API collection wrapper.
            var tags = await _repository.GetTagsByC4DiagramSetIdAsync(id);

            return Ok(tags);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not load tags for C4 diagram set", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_GetTags_RequestUri}', {C4DiagramSets_GetTags_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    ///<summary>
    /// Adds a tag to a C4 diagram set.
    ///</summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpPost]
    [Route("{id:int}/tags/{tagId:int}")]
    [ActionName("AddTag")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult> AddTag(
        int id,
        int tagId,
        bool includeRestricted = false)
    {
        try
        {
            var (errorResult, _) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);

            if (errorResult != null)
                return errorResult;

            // The correlation id is created only after access is confirmed and goes to the tag
            // insert. Success is an empty 200, and none of the tag actions invalidate the response
            // caches.
            var correlationId = SequentialGuid.NewSequentialGuid();

            await _repository.InsertTagInC4DiagramSetAsync(tagId, id, correlationId);

            return Ok();
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not add tag to C4 diagram set", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_AddTag_RequestUri}', {C4DiagramSets_AddTag_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    ///<summary>
    /// Removes a tag from a C4 diagram set.
    ///</summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpDelete]
    [Route("{id:int}/tags/{tagId:int}")]
    [ActionName("DeleteTag")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult> DeleteTag(
        int id,
        int tagId,
        bool includeRestricted = false)
    {
        try
        {
            var (errorResult, _) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);

            if (errorResult != null)
                return errorResult;

            var correlationId = SequentialGuid.NewSequentialGuid();

            // Removes the tag from this set with a new correlation id; success is an empty 200.
            await _repository.DeleteTagInC4DiagramSetAsync(tagId, id, correlationId);

            return Ok();
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not remove tag from C4 diagram set", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_DeleteTag_RequestUri}', {C4DiagramSets_DeleteTag_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    ///<summary>
    /// Replaces all tags of a C4 diagram set with the provided tag id list.
    ///</summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpPut]
    [Route("{id:int}/tags")]
    [ActionName("ReplaceTags")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult> ReplaceTags(
        int id,
        [FromBody] int[] tagIds,
        bool includeRestricted = false)
    {
        try
        {
            var (errorResult, _) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);

            if (errorResult != null)
                return errorResult;

            var correlationId = SequentialGuid.NewSequentialGuid();

            // A missing body becomes an empty array, so the repository always receives a non-null
            // replacement list.
            await _repository.ReplaceTagsInC4DiagramSetAsync(id, tagIds ?? Array.Empty<int>(), correlationId);

            return Ok();
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not replace tags for C4 diagram set", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_ReplaceTags_RequestUri}', {C4DiagramSets_ReplaceTags_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    /// <summary>
    /// Path.GetInvalidFileNameChars depends on the host OS, so a Windows host strips more
    /// characters than Linux. Example: "Orders/API " becomes "OrdersAPI" after removal and
    /// trimming; a name made only of removed characters or spaces, such as "/", becomes "diagram".
    /// </summary>
    private static string SanitizeFileName(string name)
    {
        var invalidChars = Path.GetInvalidFileNameChars();
        var sanitized = new string(name.Where(c => !invalidChars.Contains(c)).ToArray()).Trim();
        return string.IsNullOrWhiteSpace(sanitized) ? "diagram" : sanitized;
    }

    /// <summary>
    /// Reads one page of up to 10000 diagrams across all sets, ordered by name, and filters by set
    /// id and state in memory; a set's diagrams beyond that first page are not seen. A null
    /// stateFilter keeps every state.
    /// </summary>
    private async Task<List<C4DiagramModel>> GetFilteredSetDiagramsAsync(int setId, HashSet<C4DiagramState> stateFilter)
    {
        var allDiagrams = await _diagramRepository.GetAllAsync(
            diagramSetId: null,
            includeDeleted: null,
            numberOfItems: 10000,
            page: 1,
            orderBy: "Name");

        return allDiagrams
            .Where(d => d.C4DiagramSetId == setId)
            .Where(d =>
                stateFilter == null
                || stateFilter.Contains(d.DiagramState))
            .ToList();
    }

    /// <summary>
    /// Both export pipelines load diagrams through this method; it returns the repository result
    /// unchanged, null included.
    /// </summary>
    private Task<C4DiagramModel> GetFullDiagramForExportAsync(int diagramId)
    {
        return _diagramRepository.GetByIdAsync(diagramId);
    }

    private static HashSet<C4DiagramState> ParseStateFilter(string states)
    {
        if (!TryParseStateFilter(states, out var stateFilter, out _))
            return null;

        return stateFilter;
    }

    /// <summary>
    /// Blank input returns true with a null filter, meaning no filtering. Otherwise each
    /// comma-separated, trimmed, non-empty token is parsed; any unknown token makes the call return
    /// false with a null filter and the list of bad tokens. Example: "active, draft" gives {Active,
    /// Draft}; "active,foo" gives false with ["foo"].
    /// </summary>
    private static bool TryParseStateFilter(string states, out HashSet<C4DiagramState> stateFilter, out List<string> invalidTokens)
    {
        stateFilter = null;
        invalidTokens = null;

        if (string.IsNullOrWhiteSpace(states))
            return true;

        stateFilter = new HashSet<C4DiagramState>();

        var tokens = states.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        foreach (var token in tokens)
        {
            if (TryParseStateToken(token, out var parsedState))
            {
                stateFilter.Add(parsedState);
                continue;
            }

            // The invalid list is created on the first bad token only, so it stays null when every
            // token parses.
            invalidTokens ??= new List<string>();
            invalidTokens.Add(token);
        }

        if (invalidTokens is { Count: > 0 })
        {
            stateFilter = null;
            return false;
        }

        // Input made only of commas and spaces leaves no tokens; null here means no filtering,
        // whereas an empty set would match no diagram.
        if (stateFilter.Count == 0)
            stateFilter = null;

        return true;
    }

    /// <summary>
    /// Lists every bad token in input order; ["foo", "bar"] gives "Invalid diagram state token(s):
    /// foo, bar." followed by the supported tokens.
    /// </summary>
    private static string BuildInvalidStateFilterMessage(List<string> invalidTokens)
    {
        return "Invalid diagram state token(s): "
            + string.Join(", ", invalidTokens)
            + ". Supported tokens are active, draft, deleted (legacy archived), or numeric enum values.";
    }

    /// <summary>
    /// Numeric tokens are tried first and accepted only if they are a defined C4DiagramState value;
    /// anything else is matched case-insensitively by name, with "deleted" and "archived" both
    /// mapping to Archived. On failure the state is set to Unknown and false is returned.
    /// </summary>
    private static bool TryParseStateToken(string token, out C4DiagramState state)
    {
        if (int.TryParse(token, out var rawState) && Enum.IsDefined(typeof(C4DiagramState), rawState))
        {
            state = (C4DiagramState)rawState;
            return true;
        }

        switch (token.Trim().ToLowerInvariant())
        {
            case "active":
                state = C4DiagramState.Active;
                return true;
            case "draft":
                state = C4DiagramState.Draft;
                return true;
            case "deleted":
            case "archived":
                state = C4DiagramState.Archived;
                return true;
            default:
                state = C4DiagramState.Unknown;
                return false;
        }
    }

    // ==========================================================
    // C4 Diagram Assistance endpoints
    // ==========================================================

    /// <summary>
    /// Gets the latest assistance summary for each component diagram in a set.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(List<C4DiagramAssistanceSummary>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("{setId:int}/assistance/summary")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<List<C4DiagramAssistanceSummary>>> GetAssistanceSummary(int setId)
    {
        try
        {
            // Every assistance endpoint passes includeRestricted true to the access check; whether
            // a restricted set is then reachable is decided by the security service for the
            // current user.
            var (accessResult, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: true);
            if (accessResult != null)
                return accessResult;

            // The summary comes from the assistance service using the set id alone and is returned
            // without an API collection wrapper.
            var result = await _assistanceService.GetSetSummaryAsync(setId);
            return Ok(result);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not get assistance summary for the diagram set", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_AssistanceSummary_RequestUri}', {C4DiagramSets_AssistanceSummary_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    /// <summary>
    /// Gets the expected versus present architecture coverage rollup for a diagram set.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(List<C4DiagramAssistanceCoverageCell>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("{setId:int}/assistance/coverage")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<List<C4DiagramAssistanceCoverageCell>>> GetAssistanceCoverage(int setId)
    {
        try
        {
            var (accessResult, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: true);
            if (accessResult != null)
                return accessResult;

            // The coverage cells come from one service call and are returned unwrapped.
            var result = await _assistanceService.GetCoverageAsync(setId);
            return Ok(result);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not get assistance coverage for the diagram set", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_AssistanceCoverage_RequestUri}', {C4DiagramSets_AssistanceCoverage_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    /// <summary>
    /// Gets all recommendation suggestions aggregated across every diagram in a set.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(List<C4DiagramAssistanceSuggestion>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("{setId:int}/assistance/recommendations")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<List<C4DiagramAssistanceSuggestion>>> GetAssistanceRecommendations(int setId)
    {
        try
        {
            var (accessResult, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: true);
            if (accessResult != null)
                return accessResult;

            // Recommendations for the whole set come from one service call keyed by the set id.
            var result = await _assistanceService.GetSetRecommendationsAsync(setId);
            return Ok(result);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not get assistance recommendations for the diagram set", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_AssistanceRecommendations_RequestUri}', {C4DiagramSets_AssistanceRecommendations_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    /// <summary>
    /// Gets the expected-versus-present container coverage rollup for a diagram set.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(C4DiagramSetScopeCoverageResponse))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("{setId:int}/scope-coverage")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<C4DiagramSetScopeCoverageResponse>> GetScopeCoverage(int setId)
    {
        try
        {
            var (accessResult, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: true);
            if (accessResult != null)
                return accessResult;

            // Scope coverage is a single response object from the assistance service.
            var result = await _assistanceService.GetSetScopeCoverageAsync(setId);
            return Ok(result);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not get scope coverage for the diagram set", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_ScopeCoverage_RequestUri}', {C4DiagramSets_ScopeCoverage_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    /// <summary>
    /// Creates (or refreshes) a suppression for a specific assistance rule on a diagram.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(C4DiagramAssistanceSuppression))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpPost]
    [Route("{setId:int}/assistance/suppressions")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult<C4DiagramAssistanceSuppression>> UpsertAssistanceSuppression(
        int setId,
        [FromBody] C4DiagramAssistanceSuppressionRequestDto request)
    {
        try
        {
            // Body validation runs before the access check, so malformed requests get 400 even for
            // sets the caller cannot reach.
            if (request == null)
            {
                var badRequestError = ApiCollectionHelper.GetApiCollection(400, "request is required");
                return BadRequest(badRequestError);
            }

            if (string.IsNullOrWhiteSpace(request.RuleId))
            {
                var badRequestError = ApiCollectionHelper.GetApiCollection(400, "RuleId is required");
                return BadRequest(badRequestError);
            }

            // Only rule ids contained in C4DiagramAssistanceRuleIds.GetAll are accepted; the
            // comparison is that collection's own Contains.
            var allowedRuleIds = C4DiagramAssistanceRuleIds.GetAll();
            if (!allowedRuleIds.Contains(request.RuleId))
            {
                var badRequestError = ApiCollectionHelper.GetApiCollection(400, $"The provided rule id '{request.RuleId}' is not a valid assistance rule identifier.");
                return BadRequest(badRequestError);
            }

            // An expiry is optional, but when given it must be strictly later than the current UTC
            // time; a value equal to now is rejected.
            if (request.ExpiresUtc.HasValue && request.ExpiresUtc.Value <= DateTime.UtcNow)
            {
                var badRequestError = ApiCollectionHelper.GetApiCollection(400, "ExpiresUtc must be a future UTC timestamp when provided.");
                return BadRequest(badRequestError);
            }

            var (accessResult, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: true);
            if (accessResult != null)
                return accessResult;

            // The authenticated user's name is recorded as the changer, falling back to "unknown"
            // when no identity name is available.
            var changedBy = HttpContext.User?.Identity?.Name ?? "unknown";
            var correlationId = SequentialGuid.NewSequentialGuid();

            // The store creates or refreshes the suppression; diagram, entity, rule, type and
            // reason come straight from the body, and setId from the route.
            var result = await _suppressionStore.UpsertAsync(
                setId,
                request.C4DiagramId,
                request.RepositoryEntityType,
                request.RepositoryEntityId,
                request.RuleId,
                request.SuppressionType,
                request.Reason,
                changedBy,
                correlationId,
                request.ExpiresUtc);

            return Ok(result);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not upsert assistance suppression for the diagram set", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_AssistanceSuppression_RequestUri}', {C4DiagramSets_AssistanceSuppression_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    // ==========================================================
    // C4 Assistance Impact endpoints
    // ==========================================================

    /// <summary>
    /// Gets all impact records for a C4 diagram set, with optional status and risk level filters.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(List<C4DiagramAssistanceImpactRecord>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("{setId:int}/assistance/impacts")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<List<C4DiagramAssistanceImpactRecord>>> GetAssistanceImpacts(
        int setId,
        [FromQuery] string status = null,
        [FromQuery] string riskLevel = null)
    {
        try
        {
            var (accessResult, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: true);
            if (accessResult != null)
                return accessResult;

            // Status and riskLevel query values are passed through unvalidated; how they filter is
            // up to the impact service.
            var result = await _impactService.GetImpactsAsync(setId, status, riskLevel);
            return Ok(result);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not get assistance impacts for the diagram set", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_AssistanceImpacts_RequestUri}', {C4DiagramSets_AssistanceImpacts_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    /// <summary>
    /// Updates the status of an impact record (e.g. acknowledge, act, dismiss, resolve, reopen).
    /// </summary>
    [ProducesResponseType(200, Type = typeof(C4DiagramAssistanceImpactRecord))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpPost]
    [Route("{setId:int}/assistance/impacts/{impactId:int}/status")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult<C4DiagramAssistanceImpactRecord>> UpdateAssistanceImpactStatus(
        int setId,
        int impactId,
        [FromBody] C4DiagramAssistanceImpactStatusUpdateDto request)
    {
        try
        {
            if (request == null)
            {
                var badRequestError = ApiCollectionHelper.GetApiCollection(400, "request is required");
                return BadRequest(badRequestError);
            }

            if (string.IsNullOrWhiteSpace(request.Status))
            {
                var badRequestError = ApiCollectionHelper.GetApiCollection(400, "Status is required");
                return BadRequest(badRequestError);
            }

            // The status must be one of the service's allowed values, checked before access; the
            // 400 message lists all of them.
            if (!C4DiagramAssistanceImpactService.IsValidStatus(request.Status))
            {
                var badRequestError = ApiCollectionHelper.GetApiCollection(400, $"The provided status '{request.Status}' is not a valid impact status. " +
                    $"Allowed values: {string.Join(", ", C4DiagramAssistanceImpactService.AllowedStatuses)}.");
                return BadRequest(badRequestError);
            }

            var (accessResult, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: true);
            if (accessResult != null)
                return accessResult;

            var changedBy = HttpContext.User?.Identity?.Name ?? "unknown";

            // The impact must appear among this set's impacts before it is updated, so an impact
            // id from another set returns 404 and is not changed. A null result from the update
            // itself also ends as 404.
            var result = (await _impactService.GetImpactsAsync(setId)).Any(i => i.C4DiagramAssistanceImpactId == impactId)
                ? await _impactService.UpdateImpactStatusAsync(impactId, request.Status, changedBy)
                : null;

            if (result == null)
            {
                var notFoundError = ApiCollectionHelper.GetApiCollection(404, $"The provided impact id '{impactId}' does not match with any of the existing impacts.");
                return NotFound(notFoundError);
            }

            return Ok(result);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not update assistance impact status", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_AssistanceImpactStatus_RequestUri}', {C4DiagramSets_AssistanceImpactStatus_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }

    // ==========================================================
    // Create Draft from a binding-shape suggestion
    // ==========================================================

    /// <summary>
    /// Creates a Draft C4 diagram (L2 Container for System bindings, L3 Component for Service bindings)
    /// linked to an existing Repository entity.
    /// </summary>
    [ProducesResponseType(201, Type = typeof(C4DiagramModel))]
    [ProducesResponseType(400, Type = typeof(ApiCollection))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(ApiCollection))]
    [ProducesResponseType(500, Type = typeof(ApiCollection))]
    [HttpPost]
    [Route("{setId:int}/drafts/from-binding")]
    [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
    public async Task<ActionResult<C4DiagramModel>> CreateDraftFromBinding(
        int setId,
        [FromBody] CreateDraftFromBindingRequestDto request)
    {
        // Correlation id handed to the diagram insert below.
        var correlationId = SequentialGuid.NewSequentialGuid();
        try
        {
            if (request == null)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(400, "Request body is required.");
                return BadRequest(badRequest);
            }

            // Only entity types 1 and 2 are accepted; the message names them System and Service.
            if (request.RepositoryEntityType != 1
                && request.RepositoryEntityType != 2)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(400, $"Unsupported binding entity type '{request.RepositoryEntityType}'. Only System (1) and Service (2) are eligible.");
                return BadRequest(badRequest);
            }

            // Non-positive entity ids are rejected before the access check.
            if (request.RepositoryEntityId <= 0)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(400, "RepositoryEntityId must be a positive integer.");
                return BadRequest(badRequest);
            }

            var (accessResult, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: true);
            if (accessResult != null)
                return accessResult;

            // L2 Container drafts for System bindings, L3 Component drafts for Service bindings.
            // Both start in the Draft state.
            var diagramType = request.RepositoryEntityType == 1
                ? C4DiagramType.Container
                : C4DiagramType.Component;

            // Both labels follow from the entity type. Example: type 2, id 42, no EntityName,
            // SourceDiagramId 7, SourceRuleId "r1" gives name "Service #42", diagram name "L3
            // Draft — Service #42" and description "Auto-created L3 Draft from Service binding
            // 'Service #42' (EntityId=42) on diagram #7, rule: r1.".
            var scopeLabel = diagramType == C4DiagramType.Container ? "L2" : "L3";
            var entityLabel = request.RepositoryEntityType == 1 ? "System" : "Service";
            var name = string.IsNullOrWhiteSpace(request.EntityName)
                ? $"{entityLabel} #{request.RepositoryEntityId}"
                : request.EntityName.Trim();

            var description = $"Auto-created {scopeLabel} Draft from {entityLabel} binding '{name}' (EntityId={request.RepositoryEntityId})";
            if (request.SourceDiagramId.HasValue)
                description += $" on diagram #{request.SourceDiagramId.Value}";
            if (!string.IsNullOrWhiteSpace(request.SourceRuleId))
                description += $", rule: {request.SourceRuleId}";
            description += ".";

            var changedBy = HttpContext.User?.Identity?.Name ?? "unknown";
            // The new diagram is always shared, starts in Draft and records the binding as its
            // scope entity; CreatedBy and ChangedBy both get the caller's name.
            var diagram = new C4DiagramModel
            {
                C4DiagramSetId = setId,
                Name = $"{scopeLabel} Draft — {name}",
                Description = description,
                DiagramType = diagramType,
                DiagramState = C4DiagramState.Draft,
                ScopeEntityType = request.RepositoryEntityType,
                ScopeEntityId = request.RepositoryEntityId,
                IsShared = true,
                CreatedBy = changedBy,
                ChangedBy = changedBy
            };

            // No response caches are invalidated here; the Location is a drafts path built from
            // the set id and the new diagram's id.
            var created = await _diagramRepository.InsertAsync(diagram, correlationId);

            return Created($"/api/C4DiagramSets/{setId}/drafts/{created.C4DiagramId}", created);
        }
        catch (Exception exception)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(500, "Could not create Draft from binding", exception);

            _logger.LogError(
                exception,
                "Uri: '{C4DiagramSets_CreateDraftFromBinding_RequestUri}', {C4DiagramSets_CreateDraftFromBinding_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorResult.GetErrorMessageForLog());

            return StatusCode(500, errorResult);
        }
    }
}

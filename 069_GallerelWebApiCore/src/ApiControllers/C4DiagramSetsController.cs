/*
 * Serves the REST endpoints for C4 diagram sets: a paged and cached list, single reads, create,
 * edit, delete, permanent delete, restore, tags, link sync, ZIP exports in rendered and text formats,
 * generation from landscape or BPM data, assistance reads and writes, and Draft creation from
 * bindings. Almost every set-scoped action first calls GetC4DiagramSetForRequestAsync, which asks
 * the security service whether the caller may see the set and turns a refusal into the matching
 * error response. List and single-set responses are kept in the shared IAppCache for ten seconds
 * under keys that include the caller's role key, and writes that change sets call
 * InvalidateResponseCaches afterwards. All exports share one path: resolve the set, parse the
 * state filter, load and filter the set's diagrams, run a per-format generator, then write a ZIP
 * in memory. Unexpected exceptions are caught per action, logged with the request URI and returned
 * as a 500 ApiCollection.
 */
using System.Transactions;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// This controller is used to manage C4 diagram sets in Gallerel
/// </summary>
[ApiController]
[Route("api/C4DiagramSets")]
[ServiceFilter(typeof(MapifyFeatureRequiredFilter))]
[ServiceFilter(typeof(C4RepositoryAccessRequiredFilter))]
[ServiceFilter(typeof(C4DiagramSetCacheFilter))]
[Authorize(Policy = "Authenticated")]
public class C4DiagramSetsController : ControllerBase
{
    /// <summary>
    /// Uses the controller's own type as its category, so every message from these actions is
    /// logged under one name.
    /// </summary>
    private readonly ILogger<C4DiagramSetsController> _logger;
    /// <summary>
    /// One cache holds two kinds of entries: the short-lived List and Get responses, and the
    /// rendered SVG or PNG bytes per diagram under C4ExportCache keys. InvalidateResponseCaches
    /// passes this instance to C4DiagramSetCaches.Invalidate.
    /// </summary>
    private readonly IAppCache _cache;
    /// <summary>
    /// Reads and writes the sets themselves (counts, pages, insert, update, delete, restore, tags).
    /// The diagrams inside a set are reached through _diagramRepository instead.
    /// </summary>
    private readonly C4DiagramSetRepository _repository;
    /// <summary>
    /// Makes every access decision here: the single-set lookup with its status and reason, the ids
    /// of readable sets, the role cache key, the modify check and the default roles. No action
    /// reads a set for a caller without going through it first.
    /// </summary>
    private readonly IC4DiagramSetSecurityService _securityService;
    /// <summary>
    /// Used by Edit to push a changed DiagramMode onto every diagram of the set, by the exports to
    /// list and load diagrams, and by CreateDraftFromBinding to insert the new Draft.
    /// </summary>
    private readonly C4DiagramRepository _diagramRepository;
    /// <summary>
    /// May be an UnavailableMermaidRenderingService. ExportRenderedZip tests for that exact type
    /// and answers 503 before it loads any diagrams.
    /// </summary>
    private readonly IMermaidRenderingService _mermaidRenderer;
    /// <summary>
    /// Finds and adds the links between a set's diagrams for SyncLinks.
    /// </summary>
    private readonly IC4DiagramLinkSyncService _linkSyncService;
    private readonly IC4ILGeneratorService _generatorService;
    private readonly IC4DiagramAssistanceService _assistanceService;
    private readonly IC4DiagramAssistanceSuppressionStore _suppressionStore;
    private readonly IC4DiagramAssistanceImpactService _impactService;
    /// <summary>
    /// Both managers are optional constructor parameters that default to null.
    /// ResolveOwningSystemId reaches them only through null-conditional calls, so a missing manager
    /// yields no owning system instead of an exception.
    /// </summary>
    private readonly ServiceManager _serviceManager;
    private readonly ContractManager _contractManager;

    /// <summary>
    /// Write permission policy for C4 diagram sets, used to gate edit, delete and the other
    /// modifying actions.
    /// </summary>
    private const string SetModifyPolicy = "Administrator | Repository_M:Repository_C4DiagramSets";

    /// <summary>
    /// BPM read permission. Generating a Dynamic from a BPM is additionally gated on this
    /// permission in <see cref="GenerateFromBpm"/>.
    /// </summary>
    public const string BpmReadPolicy = "Administrator | Repository_A:Repository_BPMs";

    /// <summary>
    /// Initializes a new instance of the <see cref= "C4DiagramSetsController" /> class.
    /// </summary>
    public C4DiagramSetsController(ILogger<C4DiagramSetsController> logger, IAppCache cache, C4DiagramSetRepository repository,
        IC4DiagramSetSecurityService securityService, C4DiagramRepository diagramRepository,
        IMermaidRenderingService mermaidRenderer, IC4ILGeneratorService generatorService,
        IC4DiagramAssistanceService assistanceService, IC4DiagramAssistanceSuppressionStore suppressionStore,
        IC4DiagramAssistanceImpactService impactService, IC4DiagramLinkSyncService linkSyncService,
        Gallerel.Libraries.Core.ServiceManager serviceManager = null,
        Gallerel.Libraries.Core.ContractManager contractManager = null)
    {
        _logger = logger;
        _cache = cache;
        _repository = repository;
        _securityService = securityService;
        _diagramRepository = diagramRepository;
        _mermaidRenderer = mermaidRenderer;
        _generatorService = generatorService;
        _assistanceService = assistanceService;
        _suppressionStore = suppressionStore;
        _impactService = impactService;
        _linkSyncService = linkSyncService;
        _serviceManager = serviceManager;
        _contractManager = contractManager;
    }

    /// <summary>
    /// Pairs an error response with the set, and exactly one of the two is non-null. Callers return
    /// errorResponse unchanged whenever it is set. includeRestricted is passed straight to the
    /// security service, so restricted sets are visible only when the caller asks for them and the
    /// service allows it.
    /// </summary>
    private async Task<(ActionResult errorResponse, C4DiagramSetModel diagramSet)> GetC4DiagramSetForRequestAsync(int id, bool includeRestricted)
    {
        var (status, reason, accessibleDiagramSet) = await _securityService.GetC4DiagramSetIfUserHaveAccessAsync(id, includeRestricted);
        if (accessibleDiagramSet is not null)
            return (null, accessibleDiagramSet);

        var apiCollection = ApiCollectionHelper.GetApiCollection(status, reason);
        // A 404 goes through NotFound and any other refusal status, such as 403, through
        // StatusCode. Both carry the same ApiCollection built from the service's status and
        // reason.
        var errorResponse = status == 404 ? (ActionResult)NotFound(apiCollection) : StatusCode(status, apiCollection);
        return (errorResponse, null);
    }

    /// <summary>
    /// Returns all the C4 diagram sets in Gallerel.
    /// </summary>
    [ProducesResponseType(typeof(IEnumerable<C4DiagramSetModel>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("")]
    [HttpGet]
    [Authorize(Policy = "Authenticated")]
    [C4RepositoryAccessExempt]
    public async Task<ActionResult<ApiCollection>> List([FromQuery] int numberOfItems = 25, [FromQuery] int page = 1, [FromQuery] string filter = "", [FromQuery] string tagIds = null, [FromQuery] string orderBy = null, [FromQuery] bool includeRestricted = false, [FromQuery] bool includeDeleted = false)
    {
        try
        {
            // The raw tagIds string goes into the cache key below, and its parsed int list goes to
            // the repository filters.
            var articleTagIds = Other.GetIntListFromString(tagIds);
            // Only values below -1 and zero fall back to 25, so -1 and any positive size pass
            // through. Examples: -7 becomes 25, 0 becomes 25, -1 stays -1 and 50 stays 50. Pages
            // below 1 are clamped to 1 on the next check.
            if (numberOfItems is < -1 or 0)
                numberOfItems = 25;

            if (page < 1)
                page = 1;

            // The same normalized value feeds the cache key and both repository page calls, so a
            // cached page always matches the order it was queried with.
            var normalizedOrderBy = NormalizeOrderBy(orderBy);
            // The key joins every input that changes the result, including the caller's role key,
            // so callers with different roles never share an entry. Example: 25 items, page 1,
            // empty filter, no tags, no order and both flags false give 25_1____ROLE_False_False,
            // with ROLE being the role key.
            var cacheKey = string.Join("_",
                numberOfItems.ToString(),
                page.ToString(),
                filter,
                tagIds ?? string.Empty,
                normalizedOrderBy ?? string.Empty,
                _securityService.GetCurrentRoleCacheKey(),
                includeRestricted.ToString(),
                includeDeleted.ToString());

            // The factory runs only when no entry exists under the key. The entry then expires ten
            // seconds after it was added, whatever later reads happen. The factory builds the
            // collection from the HttpContext of the request that first misses, so later hits
            // within those ten seconds get that request's collection.
            var apiCollection = await _cache.GetOrAddAsync(
                "C4DiagramSets_List_" + cacheKey,
                async () =>
                {
                    // Callers allowed to include restricted sets are counted and paged over all
                    // sets. Everyone else goes through the scoped branch below, which limits both
                    // the count and the page to the set ids the security service reports as
                    // readable.
                    if (_securityService.CanIncludeRestrictedC4DiagramSets(includeRestricted))
                    {
                        var totalCount = await _repository.CountAllAsync(filter, articleTagIds, includeDeleted);
                        // The page is fetched only when ValidationHelper accepts the total, size
                        // and page together. Otherwise the page is an empty list but the real
                        // total is still reported in the Pagination.
                        var diagramSets = ValidationHelper.ValidPaginationGetAll(totalCount, numberOfItems, page)
                            ? await _repository.GetAllAsync(numberOfItems, page, filter, normalizedOrderBy, articleTagIds, includeDeleted)
                            : [];

                        return ApiCollectionHelper.GetOkApiCollection(HttpContext, diagramSets, new Pagination(totalCount, page, numberOfItems));
                    }

                    // Scoped path: the readable ids are fetched inside the factory, so they are
                    // evaluated only on a cache miss and are then shared by every caller with the
                    // same role key for ten seconds.
                    var readableSetIds = await _securityService.GetAccessibleC4DiagramSetIdsAsync();
                    var scopedTotalCount = await _repository.CountAllInSetsAsync(readableSetIds, filter, articleTagIds, includeDeleted);
                    var scopedDiagramSets = ValidationHelper.ValidPaginationGetAll(scopedTotalCount, numberOfItems, page)
                        ? await _repository.GetAllInSetsAsync(readableSetIds, numberOfItems, page, filter, normalizedOrderBy, articleTagIds, includeDeleted)
                        : [];

                    return ApiCollectionHelper.GetOkApiCollection(HttpContext, scopedDiagramSets, new Pagination(scopedTotalCount, page, numberOfItems));
                },
                DateTimeOffset.UtcNow.AddSeconds(10));

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            // Any failure in parsing, security lookups or repository calls, including one raised
            // inside the cache factory and rethrown by the await, ends here as a 500.
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get C4 diagram sets", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_List_RequestUri}', {C4DiagramSets_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Returns its input unchanged. List uses the result both in the cache key and in the
    /// repository calls, so both always see the same value.
    /// </summary>
    private static string NormalizeOrderBy(string orderBy)
    {
        return orderBy;
    }

    /// <summary>
    /// Returns the roles that are preselected on a new C4 diagram set configured with the
    /// WebAPI users group as a default role in views. Needed client side because the
    /// administrator only group used to populate the select control is not readable for
    /// non-administrator users, so the users group is not available from that list.
    /// </summary>
    [ProducesResponseType(typeof(IEnumerable<Role>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("DefaultRolesInViews")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
    [C4RepositoryAccessExempt]
    public ActionResult<ApiCollection> DefaultRolesInViews()
    {
        try
        {
            // The roles come from the security service and are also what Add applies when a new
            // set arrives without roles. The Pagination uses the role count as total, with -1 for
            // page and size.
            var roles = _securityService.GetDefaultRolesInViews();
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, roles, new Pagination(roles.Count, -1, -1));
            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get default roles for C4 diagram sets", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_DefaultRolesInViews_RequestUri}', {C4DiagramSets_DefaultRolesInViews_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Invalidates the response caches that hold C4 diagram sets after a set or diagram change.
    /// </summary>
    private void InvalidateResponseCaches()
    {
        C4DiagramSetCaches.Invalidate(_cache);
    }

    private ActionResult MermaidRendererUnavailable(string exportFormat, int id)
    {
        var apiCollection = ApiCollectionHelper.GetApiCollection(503,
            "Server-side Mermaid rendering is unavailable in this Web API instance. " +
            "C4 SVG/PNG export requires a registered IMermaidRenderingService implementation.");
        _logger.LogWarning(@"Uri: '{C4DiagramSets_MermaidUnavailable_RequestUri}', skipped {C4DiagramSets_MermaidUnavailable_ExportFormat} export for C4 diagram set {C4DiagramSets_MermaidUnavailable_SetId} because no IMermaidRenderingService implementation is registered", HttpContext.GetRequestUriString(), exportFormat, id);
        return StatusCode(503, apiCollection);
    }

    /// <summary>
    /// Checks if a C4 diagram set name is available.
    /// </summary>
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("IsNameAvailable")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccessExempt]
    public async Task<ActionResult<bool>> IsNameAvailable(string name, int? excludeId = null)
    {
        try
        {
            // A null, empty or whitespace name is refused before any database call.
            if (string.IsNullOrWhiteSpace(name))
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(400, "Name is required"));
            }

            // excludeId is passed to the repository unchanged. Add calls the same method without
            // it.
            var available = await _repository.IsNameAvailableAsync(name, excludeId);
            return Ok(available);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Could not check C4 diagram set name availability");
            // Unlike the other actions, this failure path returns a bare 500 with no ApiCollection
            // body. The exception is only logged.
            return StatusCode(500);
        }
    }

    /// <summary>
    /// Gets a C4 diagram set by its identity.
    /// </summary>
    [ProducesResponseType(typeof(C4DiagramSetModel), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 403)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}")]
    [ActionName("GetById")]
    [HttpGet]
    [Authorize(Policy = "Authenticated")]
    [C4RepositoryAccessExempt]
    public async Task<ActionResult<ApiCollection>> Get(int id, bool includeRestricted = false)
    {
        C4DiagramSetModel diagramSet = null;

        try
        {
            // The access check runs on every request before the cache is consulted, so a cached
            // response is never returned to a caller who fails it.
            var (status, reason, accessibleDiagramSet) = await _securityService.GetC4DiagramSetIfUserHaveAccessAsync(id, includeRestricted);
            diagramSet = accessibleDiagramSet;

            // The refusal goes through StatusCode for every status, 404 included, carrying the
            // service's status and reason in the body.
            if (diagramSet is null)
                return StatusCode(status, ApiCollectionHelper.GetApiCollection(status, reason));

            // The key combines set id, role key and the restricted flag. The factory wraps the set
            // loaded just above. Within ten seconds, later callers with the same role and flag get
            // the first cached collection even though their own lookup ran again.
            var apiCollection = await _cache.GetOrAddAsync(
                $"C4DiagramSets_Get_{id}_{_securityService.GetCurrentRoleCacheKey()}_{includeRestricted}",
                () => Task.FromResult(ApiCollectionHelper.GetOkApiCollection(HttpContext, diagramSet)),
                DateTimeOffset.UtcNow.AddSeconds(10));

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get C4 diagram set by id", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_GetById_RequestUri}', {C4DiagramSets_GetById_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Can the user modify this C4 diagram set?
    /// </summary>
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 403)]
    [ProducesResponseType(typeof(Error), 404)]
    [Route("{id:int}/CanModify")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccessExempt]
    public async Task<ActionResult<ApiCollection>> CanModify(int id, bool includeRestricted = false)
    {
        // The visibility check runs first, so a set the caller cannot see gets the same error as
        // Get. Only after that is the modify decision computed from the set id alone.
        var (errorResponse, _) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);
        if (errorResponse is not null)
            return errorResponse;

        return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, _securityService.CanModifyC4DiagramSet(id)));
    }

    /// <summary>
    /// Add a new C4 diagram set.
    /// </summary>
    [ProducesResponseType(typeof(C4DiagramSetModel), 201)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("")]
    [ActionName("Add")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
    [C4RepositoryAccessExempt]
    public async Task<ActionResult<ApiCollection>> Add(C4DiagramSetModel data)
    {
        // Every write in this action uses the same sequential GUID, handed to the repository as
        // the correlation id.
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            // Checks run in this order: name present (400), name unused (409), DiagramMode defined
            // (400), then default roles. The uniqueness check is a separate query made before the
            // insert.
            if (string.IsNullOrWhiteSpace(data.Name))
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(400, "Name is required");
                return BadRequest(apiCollection);
            }

            var nameAvailable = await _repository.IsNameAvailableAsync(data.Name);
            if (!nameAvailable)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(409, $"A C4 diagram set with the name '{data.Name}' already exists.");
                return StatusCode(409, apiCollection);
            }

            // Enum.IsDefined rejects any numeric value that is not a declared C4DiagramMode
            // member. The message lists the FreeDraw and Layered values as allowed.
            if (!Enum.IsDefined(typeof(C4DiagramMode), data.DiagramMode))
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(
                    400,
                    $"Invalid DiagramMode '{data.DiagramMode}'. Allowed values are {(int)C4DiagramMode.FreeDraw} (Free Draw) and {(int)C4DiagramMode.Layered} (Layered).");
                return BadRequest(apiCollection);
            }

            // Both null and an empty list are replaced with the default roles, so this endpoint
            // never stores a new set without roles. Edit replaces only a null list.
            if (data.Roles is null || data.Roles.Count == 0)
            {
                data.Roles = _securityService.GetDefaultRolesInViews();
            }

            // The response caches are invalidated only after the insert succeeds. The Created
            // location is the Href of the collection built for the new set.
            var diagramSet = await _repository.InsertAsync(data, correlationId);
            InvalidateResponseCaches();
            var createdApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, diagramSet);
            return Created(createdApiCollection.Collection.Href, createdApiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not create the C4 diagram set", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_Add_RequestUri}', {C4DiagramSets_Add_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Edit an existing C4 diagram set.
    /// </summary>
    [ProducesResponseType(typeof(C4DiagramSetModel), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}")]
    [HttpPut]
    [Authorize(Policy = SetModifyPolicy)]
    [C4RepositoryAccessExempt]
    public async Task<ActionResult<ApiCollection>> Edit(int id, C4DiagramSetModel data, bool includeRestricted = false)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            // The access check also returns the set as it is stored. Its DiagramMode and Roles are
            // read below after the update, so they keep the pre-update values.
            var (errorResponse, existing) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);
            if (errorResponse is not null)
                return errorResponse;

            // The mode is validated after the access check, so an invalid body for a hidden set
            // still gets that set's access error.
            if (!Enum.IsDefined(typeof(C4DiagramMode), data.DiagramMode))
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(
                    400,
                    $"Invalid DiagramMode '{data.DiagramMode}'. Allowed values are {(int)C4DiagramMode.FreeDraw} (Free Draw) and {(int)C4DiagramMode.Layered} (Layered).");
                return BadRequest(apiCollection);
            }

            // The route id overwrites any id in the body, so the update always targets the set
            // that passed the access check.
            data.C4DiagramSetId = id;
            // Only a null role list keeps the stored roles. An empty list is sent to the
            // repository as given.
            if (data.Roles is null)
            {
                data.Roles = existing.Roles;
            }

            var diagramSet = await _repository.UpdateAsync(data, correlationId);

            // If the mode changed, propagate to all diagrams in the set
            if (existing.DiagramMode != data.DiagramMode)
            {
                // existing.DiagramMode still holds the value from before UpdateAsync, so the
                // comparison detects a real change. The set's diagrams are loaded by set id in
                // name order and updated one at a time, all with the same correlation id as the
                // set update.
                var diagrams = await _diagramRepository.GetAllAsync(orderBy: "Name", c4DiagramSetId: id);
                foreach (var diagram in diagrams)
                {
                    diagram.DiagramMode = data.DiagramMode;
                    await _diagramRepository.UpdateAsync(diagram, correlationId);
                }
            }

            // Invalidation comes after both the set update and any diagram updates. An exception
            // in either step skips it and leads to a 500.
            InvalidateResponseCaches();
            var apiCollection2 = ApiCollectionHelper.GetOkApiCollection(HttpContext, diagramSet);
            return Ok(apiCollection2);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not update the C4 diagram set", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_Edit_RequestUri}', {C4DiagramSets_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Delete an existing C4 diagram set.
    /// </summary>
    [ProducesResponseType(204)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 409)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}")]
    [HttpDelete]
    [Authorize(Policy = SetModifyPolicy)]
    [C4RepositoryAccessExempt]
    public async Task<ActionResult> Delete(int id, bool includeRestricted = false)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            var (errorResponse, _) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);
            if (errorResponse is not null)
                return errorResponse;

            // If the repository throws a SqlException numbered 547 or 50000, the first catch
            // answers 409 with a warning. Any other SqlException falls to the general catch and
            // yields 500.
            await _repository.DeleteAsync(id, correlationId);
            InvalidateResponseCaches();
            return NoContent();
        }
        catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number is 547 or 50000)
        {
            // The set still holds diagrams or other dependent records; surface it as a conflict.
            var apiCollection = ApiCollectionHelper.GetApiCollection(409,
                "Cannot delete this C4 diagram set because it still contains one or more diagrams (including drafts/versions) or other dependent records. Remove the dependent diagrams first, then retry.");
            _logger.LogWarning(ex, @"Uri: '{C4DiagramSets_Delete_RequestUri}', {C4DiagramSets_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(409, apiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not delete the C4 diagram set", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_Delete_RequestUri}', {C4DiagramSets_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Gets the roles of a C4 diagram set.
    /// </summary>
    [ProducesResponseType(typeof(IEnumerable<Role>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}/Roles")]
    [ActionName("Roles")]
    [HttpGet]
    [Authorize(Policy = SetModifyPolicy)]
    [C4RepositoryAccessExempt]
    public async Task<ActionResult<ApiCollection>> GetRoles(int id, bool includeRestricted = false)
    {
        try
        {
            var (errorResponse, diagramSet) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);
            if (errorResponse is not null)
                return errorResponse;

            // A set with a null role list answers with an empty list instead of null.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, diagramSet.Roles ?? new List<Role>());
            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get C4 diagram set roles", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_GetRoles_RequestUri}', {C4DiagramSets_GetRoles_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Permanently deletes one C4 diagram set that holds no diagrams.
    /// A set that still holds diagrams is refused with 409.
    /// </summary>
    [ProducesResponseType(204)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 409)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}/HardDelete")]
    [HttpDelete]
    [Authorize(Policy = "Administrator")]
    [C4RepositoryAccessExempt]
    public async Task<ActionResult> HardDelete(int id, bool includeRestricted = false)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            // The set loaded by the access check is passed on, so HardDeleteOneAsync can read its
            // diagram counts without loading the set again.
            var (errorResponse, existing) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);
            if (errorResponse is not null)
                return errorResponse;

            // A null status means the set was deleted. Any other value is the refusal string from
            // HardDeleteOneAsync and becomes a 409 naming the set. The caches are invalidated only
            // on the success path.
            var status = await HardDeleteOneAsync(existing, correlationId);
            if (status is not null)
            {
                return StatusCode(409, ApiCollectionHelper.GetApiCollection(409,
                    $"Cannot permanently delete C4 diagram set '{existing.Name}' because it still contains diagrams. " +
                    "Permanently delete or move all of its diagrams first."));
            }

            InvalidateResponseCaches();
            return NoContent();
        }
        catch (Exception ex)
        {
            return SetError(ex, "Could not permanently delete the C4 diagram set", "HardDelete");
        }
    }

    /// <summary>
    /// Deletes many C4 diagram sets in one operation.
    /// </summary>
    [ProducesResponseType(typeof(ApiCollection), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [Route("Delete/Batch")]
    [HttpPost]
    [Authorize(Policy = SetModifyPolicy)]
    [C4RepositoryAccessExempt]
    public Task<ActionResult<ApiCollection>> DeleteBatch([FromBody] IdListRequestDto request, bool includeRestricted = false)
    {
        // Each id is checked on its own by RunOnAccessibleAsync. An id the caller cannot see
        // reports "NotFound" and nothing runs for it. Deleted ids report the ActionStatus.Deleted
        // name.
        return this.RunBatchAsync(request, "C4 Diagram Set", _logger,
            (id, correlationId) => RunOnAccessibleAsync(id, includeRestricted,
                () => _repository.DeleteAsync(id, correlationId), ActionStatus.Deleted),
            nameof(DeleteBatch));
    }

    /// <summary>
    /// Restores many soft-deleted C4 diagram sets in one operation.
    /// </summary>
    [ProducesResponseType(typeof(ApiCollection), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [Route("Restore/Batch")]
    [HttpPost]
    [Authorize(Policy = SetModifyPolicy)]
    [C4RepositoryAccessExempt]
    public Task<ActionResult<ApiCollection>> RestoreBatch([FromBody] IdListRequestDto request, bool includeRestricted = false)
    {
        // Same shape as DeleteBatch, with RestoreAsync as the action and ActionStatus.Restored as
        // the success status.
        return this.RunBatchAsync(request, "C4 Diagram Set", _logger,
            (id, correlationId) => RunOnAccessibleAsync(id, includeRestricted,
                () => _repository.RestoreAsync(id, correlationId), ActionStatus.Restored),
            nameof(RestoreBatch));
    }

    /// <summary>
    /// Permanently deletes C4 diagram sets; sets that are not found or still hold diagrams are refused with a reason per id.
    /// </summary>
    [ProducesResponseType(typeof(HardDeleteBatchOutcome), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("HardDelete/Batch")]
    [HttpPost]
    [Authorize(Policy = "Administrator")]
    [C4RepositoryAccessExempt]
    public async Task<ActionResult<ApiCollection>> HardDeleteBatch([FromBody] IdListRequestDto request, bool includeRestricted = false)
    {
        // A missing body or an empty id list is refused with 400 before a correlation id is made
        // or any set is looked up.
        var ids = request?.Ids;
        if (ids is null || ids.Count == 0)
        {
            return BadRequest(ApiCollectionHelper.GetApiCollection(400, "No C4 diagram set ids were given."));
        }

        var correlationId = SequentialGuid.NewSequentialGuid();
        try
        {
            var refusals = new List<HardDeleteRefusal>();
            // Distinct means a repeated id is handled once. The status and reason from the
            // security lookup are discarded, so any refusal, 403 included, is recorded as
            // "NotFound". The refusal keeps the set name only when the set was found.
            foreach (var id in ids.Distinct())
            {
                var (_, _, set) = await _securityService.GetC4DiagramSetIfUserHaveAccessAsync(id, includeRestricted);
                var status = set is null ? "NotFound" : await HardDeleteOneAsync(set, correlationId);
                if (status is not null)
                {
                    refusals.Add(new HardDeleteRefusal { Id = id, Name = set?.Name ?? string.Empty, Reason = status });
                }
            }

            // Invalidation happens once after the loop, whether or not any set was deleted. The
            // outcome is built from the original request.Ids, duplicates included, together with
            // the collected refusals.
            InvalidateResponseCaches();
            var outcome = new HardDeleteOutcome { Completed = true, Refusals = refusals };
            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, HardDeleteBatchOutcome.From(request.Ids, outcome)));
        }
        catch (Exception ex)
        {
            return SetError(ex, "Could not permanently delete the C4 diagram sets", "HardDeleteBatch");
        }
    }

    /// <summary>
    /// Permanently deletes one set when it holds no diagrams.
    /// Returns null on success or "InUse" when refused.
    /// </summary>
    private async Task<string> HardDeleteOneAsync(C4DiagramSetModel set, Guid correlationId)
    {
        // The counts on the loaded model are checked first, so a set with diagrams is refused
        // without a database call. Example: ActiveDiagramCount 0 and DraftDiagramCount 2 give
        // "InUse". The SQL catch below covers dependent rows that these counts do not show.
        if (set.ActiveDiagramCount > 0 || set.DraftDiagramCount > 0)
            return "InUse";

        try
        {
            await _repository.HardDeleteAsync(set.C4DiagramSetId, correlationId);
            return null;
        }
        catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number is 547 or 50000)
        {
            // The set still holds diagrams; surface it as an "in use" refusal.
            _logger.LogWarning(ex, "C4 diagram set {C4DiagramSetId} still holds diagrams and was not permanently deleted.", set.C4DiagramSetId);
            // Only SQL errors 547 and 50000 become "InUse". Every other exception goes up to the
            // calling action's handler.
            return "InUse";
        }
    }

    /// <summary>
    /// Runs an action for an id only when the caller has access to the set, otherwise
    /// returns "NotFound". On success it invalidates the response caches and returns the
    /// result value.
    /// </summary>
    private async Task<string> RunOnAccessibleAsync(int id, bool includeRestricted, Func<Task> action, ActionStatus success)
    {
        // The status and reason are discarded, so any refusal is reported as "NotFound".
        // Exceptions from the action go up to the batch runner. Because caches are invalidated
        // after each success, a batch of five accessible ids invalidates five times.
        var (_, _, set) = await _securityService.GetC4DiagramSetIfUserHaveAccessAsync(id, includeRestricted);
        if (set is null)
            return "NotFound";

        await action();
        InvalidateResponseCaches();
        return success.ToString();
    }

    /// <summary>
    /// Shared 500 builder for HardDelete, HardDeleteBatch and Restore. The action name is logged as
    /// its own structured field instead of being built into the placeholder names.
    /// </summary>
    private ActionResult SetError(Exception ex, string message, string action)
    {
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, message, ex);
        _logger.LogError(ex, @"Uri: '{C4DiagramSets_RequestUri}', {C4DiagramSets_Action}: {C4DiagramSets_ErrorMessage}", HttpContext.GetRequestUriString(), action, apiCollection.GetErrorMessageForLog());
        return StatusCode(500, apiCollection);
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
            if (request?.DiagramIds == null || request.DiagramIds.Count == 0)
            {
                var badRequestError = ApiCollectionHelper.GetApiCollection(400, "At least one diagram ID must be provided.");
                return BadRequest(badRequestError);
            }

            var (errorResult, _) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);

            if (errorResult != null)
                return errorResult;

            var aggregated = new C4DiagramSetSyncLinksResult();
            var selectedDiagramIds = request.DiagramIds.Distinct().ToHashSet();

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
                        allowedTargetDiagramIds: selectedDiagramIds);

                    aggregated.DiagramsSynced++;
                    aggregated.LinksCreated += syncResult.LinksCreated;
                    aggregated.LinksRemoved += syncResult.LinksRemoved;
                    aggregated.DuplicatesSkipped += syncResult.DuplicatesSkipped;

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
                    var candidateLinks = request.IncludeManualLinks
                        ? links
                        : links.Where(link => link.IsAutoCreated).ToList();

                    aggregated.DiagramsSynced++;
                    aggregated.LinksRemoved += candidateLinks.Count;

                    foreach (var link in candidateLinks)
                    {
                        await _diagramRepository.DeleteLinkAsync(link.C4DiagramLinkId, correlationId);
                    }
                }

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


    // ===========================
    // === IL Integration
    // ===========================

    /// <summary>
    /// Generates or refreshes one Dynamic diagram per integration from Integration Landscape data.
    /// </summary>
    [ProducesResponseType(typeof(C4ILGenerationResult), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{setId:int}/generate-from-landscape")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Modify)]
    public async Task<ActionResult<C4ILGenerationResult>> GenerateFromLandscape(int setId, [FromBody] C4ILGenerationRequest request)
    {
        try
        {
            // The set is checked before the request body, and always without restricted sets. A
            // hidden or restricted set therefore gets its access error even when the body is
            // missing or invalid.
            var (errorResponse, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: false);
            if (errorResponse is not null)
                return errorResponse;

            if (request is null)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(400, "request is required");
                return BadRequest(badRequest);
            }

            // Only positive integration ids reach the generator. Zero and negative values get 400.
            if (request.IntegrationId <= 0)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(400, "IntegrationId must be greater than zero");
                return BadRequest(badRequest);
            }

            // The route id overwrites the body's DiagramSetId, so the generator always writes into
            // the set that passed the access check.
            request.DiagramSetId = setId;

            var result = await _generatorService.GenerateAsync(request);

            // A result with Success false is still returned as 200 with its ErrorMessage. The
            // warning only records the set, the integration and that message.
            if (!result.Success)
            {
                // Partial failure is non-fatal; return 200 with the result
                _logger.LogWarning(
                    "C4 generation partial failure for set {SetId}, integration {IntegrationId}: {ErrorMessage}",
                    setId, request.IntegrationId, result.ErrorMessage);
            }

            return Ok(result);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not generate C4 diagrams from Integration Landscape", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_GenerateFromLandscape_RequestUri}', {C4DiagramSets_GenerateFromLandscape_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    // ===========================
    // === Tags ==================
    // ===========================

    /// <summary>
    /// Add many tags to many C4 diagram sets in one operation (bulk edit).
    /// </summary>
    [ProducesResponseType(typeof(List<string>), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 403)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("Tags/Batch")]
    [HttpPost]
    [Authorize(Policy = SetModifyPolicy)]
    [C4RepositoryAccessExempt]
    public async Task<ActionResult<ApiCollection>> TagsBatch([FromBody] BulkTagChangeRequestDto request, bool includeRestricted = false)
    {
        // A missing body or an empty id list is refused with 400 before any set is looked up.
        if (request?.Ids is null || request.Ids.Count == 0)
        {
            return BadRequest(ApiCollectionHelper.GetApiCollection(400, "No C4 diagram set ids were given."));
        }

        try
        {
            // Resolve the sets once up front so a set id that does not exist (or that the caller
            // cannot see) is reported as NotFound and never tag-changed.
            var missing = new HashSet<int>();
            // Pre-pass over the distinct ids. Sets answered with 404 are collected in missing, and
            // any other refusal ends the whole batch before a tag changes. Example: ten ids where
            // one gets 403 return that 403 and change nothing.
            foreach (var id in request.Ids.Distinct())
            {
                var (status, reason, set) = await _securityService.GetC4DiagramSetIfUserHaveAccessAsync(id, includeRestricted);
                if (set is null)
                {
                    if (status == 404)
                        missing.Add(id);
                    else
                        return StatusCode(status, ApiCollectionHelper.GetApiCollection(status, reason));
                }
            }

            // The third delegate reports "NotFound" for ids collected above and null for the rest.
            // The repository tag methods take the tag id first and the set id second, which is why
            // the lambdas swap the order.
            var result = await this.RunTagChangeBatchAsync(request, "C4 Diagram Set", _logger,
                new TagChangeActions(
                    (id, tagId, correlationId) => _repository.AddTagAsync(tagId, id, correlationId),
                    (id, tagId, correlationId) => _repository.RemoveTagAsync(tagId, id, correlationId),
                    id => Task.FromResult(missing.Contains(id) ? "NotFound" : null)),
                nameof(TagsBatch));
            // Invalidation runs after the batch runner returns, whatever result it produced for
            // the individual ids.
            InvalidateResponseCaches();
            return result;
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not change the tags of the C4 diagram sets", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_TagsBatch_RequestUri}', {C4DiagramSets_TagsBatch_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Gets the tags on a C4 diagram set.
    /// </summary>
    [ProducesResponseType(typeof(List<Tag>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}/tags")]
    [ActionName("GetTags")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccessExempt]
    public async Task<ActionResult> GetTags(int id, bool includeRestricted = false)
    {
        try
        {
            var (errorResponse, _) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);
            if (errorResponse is not null)
                return errorResponse;

            // The tag list is returned directly, not wrapped in an ApiCollection as most other
            // reads are.
            var tags = await _repository.GetTagsByC4DiagramSetIdAsync(id);
            return Ok(tags);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not load tags for C4 diagram set", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_GetTags_RequestUri}', {C4DiagramSets_GetTags_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Replaces all tags on a C4 diagram set with the given tags.
    /// </summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}/tags")]
    [ActionName("ReplaceTags")]
    [HttpPut]
    [Authorize(Policy = SetModifyPolicy)]
    [C4RepositoryAccessExempt]
    public async Task<ActionResult> ReplaceTags(int id, [FromBody] int[] tagIds, bool includeRestricted = false)
    {
        try
        {
            var (errorResponse, _) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);
            if (errorResponse is not null)
                return errorResponse;

            var correlationId = SequentialGuid.NewSequentialGuid();
            // A null body is passed as an empty array.
            await _repository.ReplaceTagsInC4DiagramSetAsync(id, tagIds ?? [], correlationId);
            return Ok();
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not replace tags for C4 diagram set", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_ReplaceTags_RequestUri}', {C4DiagramSets_ReplaceTags_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

        /// <summary>
    /// Exports the diagrams in a set, optionally filtered by state, as a single SVG ZIP.
    /// </summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 503)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}/export/svg.zip")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.View)]
    public async Task<ActionResult> ExportSvgZip(int id, string states = null, bool includeRestricted = false)
    {
        // "svg" serves as the entry extension, the export cache format and the ZIP name suffix.
        // "SVG ZIP" appears only in messages.
        return await ExportRenderedZip(id, states, includeRestricted, "svg", "SVG ZIP", nameof(ExportSvgZip),
            markup => _mermaidRenderer.RenderToSvgAsync(markup));
    }

    /// <summary>
    /// Exports the diagrams in a set, optionally filtered by state, as a single PNG ZIP.
    /// </summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 503)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}/export/png.zip")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.View)]
    public async Task<ActionResult> ExportPngZip(int id, string states = null, bool includeRestricted = false)
    {
        return await ExportRenderedZip(id, states, includeRestricted, "png", "PNG ZIP", nameof(ExportPngZip),
            markup => _mermaidRenderer.RenderToPngAsync(markup));
    }

    /// <summary>
    /// Shared body for the server-rendered C4 ZIP exports (SVG and PNG). Packages every diagram in
    /// the set in the requested state using the supplied renderer, caches each rendered entry per
    /// format and diagram id, and emits a ZIP.
    /// </summary>
    private async Task<ActionResult> ExportRenderedZip(int id, string states, bool includeRestricted, string formatLabel, string rendererLabel, string action, Func<string, Task<byte[]>> render)
    {
        try
        {
            // Checks run in this order: access, state filter (400), renderer available (503),
            // diagrams present (404). A bad filter therefore gets 400 even on an instance without
            // a renderer.
            var (errorResponse, diagramSet) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);
            if (errorResponse is not null)
                return errorResponse;

            if (!TryParseStateFilter(states, out var stateFilter, out var invalidTokens))
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(400, BuildInvalidStateFilterMessage(invalidTokens)));
            }

            if (_mermaidRenderer is UnavailableMermaidRenderingService)
            {
                return MermaidRendererUnavailable(rendererLabel, id);
            }

            var setDiagrams = await GetFilteredSetDiagramsAsync(id, stateFilter);
            if (setDiagrams.Count == 0)
            {
                return NotFound(ApiCollectionHelper.GetApiCollection(404, "No diagrams found in this set matching the specified filter."));
            }

            // The archive is opened with leaveOpen true so the memory stream survives the
            // archive's disposal. The archive's using block must close before the bytes are read,
            // because the ZIP's central directory is written when the archive is disposed.
            using var memoryStream = new MemoryStream();
            var entriesAdded = 0;
            using (var archive = new System.IO.Compression.ZipArchive(memoryStream, System.IO.Compression.ZipArchiveMode.Create, true))
            {
                foreach (var diagram in setDiagrams)
                {
                    try
                    {
                        // Rendered bytes are cached by format and diagram id only, not by set or
                        // filter. A hit skips the load, the content check and the rendering.
                        // Entries live sixty seconds from the first render.
                        var cacheKey = C4ExportCache.Key(formatLabel, diagram.C4DiagramId);
                        var rendered = _cache.Get<byte[]>(cacheKey);
                        if (rendered is null)
                        {
                            // The full diagram is fetched by id for generation. When the lookup
                            // returns null, the diagram is skipped without an entry and without
                            // counting toward entriesAdded.
                            var fullDiagram = await GetFullDiagramForExportAsync(diagram.C4DiagramId);
                            if (fullDiagram is null)
                                continue;

                            // Skip diagrams with no renderable content.
                            if (!C4MermaidGenerator.HasRenderableContent(fullDiagram))
                            {
                                _logger.LogDebug("Skipping {Format} export for diagram {DiagramId} {DiagramName} — no renderable content", rendererLabel, diagram.C4DiagramId, diagram.Name);
                                continue;
                            }

                            // Strip icon tokens before rendering.
                            var mermaidMarkup = C4MermaidGenerator.StripIconTokensForExport(C4MermaidGenerator.Generate(fullDiagram));
                            // Only freshly rendered bytes are cached, and they are cached before
                            // the ZIP entry is written, so a later failure while writing the entry
                            // does not undo the cache entry.
                            rendered = await render(mermaidMarkup);
                            _cache.Add(cacheKey, rendered, DateTimeOffset.Now.AddSeconds(60));
                        }

                        // The entry name is the sanitized diagram name plus the format, so "Order
                        // Flow" becomes Order Flow.svg. SanitizeFileName falls back to "diagram"
                        // when nothing is left.
                        var entryName = $"{SanitizeFileName(diagram.Name)}.{formatLabel}";
                        var entry = archive.CreateEntry(entryName, System.IO.Compression.CompressionLevel.Optimal);
                        using var entryStream = entry.Open();
                        await entryStream.WriteAsync(rendered);
                        entriesAdded++;
                    }
                    catch (Exception renderEx)
                    {
                        // A failure on one diagram, in loading, rendering, caching or writing,
                        // only logs a warning, and the loop goes on to the next diagram.
                        _logger.LogWarning(renderEx, "Failed to export {Format} for diagram {DiagramId} {DiagramName} in set {SetId}", rendererLabel, diagram.C4DiagramId, diagram.Name, id);
                    }
                }
            }

            // The count covers written entries, cache hits included. It also stays zero when every
            // diagram was skipped as missing or without renderable content, not only when
            // rendering threw. Example: three empty diagrams give "All 3 diagram(s) failed" with
            // 500.
            if (entriesAdded == 0)
            {
                _logger.LogError("{Format} export produced no entries for set {SetId} ({SetName}). All {DiagramCount} diagram(s) failed to render. Check that Playwright Chromium is installed.", rendererLabel, id, diagramSet.Name, setDiagrams.Count);
                var renderError = ApiCollectionHelper.GetApiCollection(500,
                    $"All {setDiagrams.Count} diagram(s) failed {rendererLabel} rendering. " +
                    "This typically means the server-side Chromium browser is not installed or not operational.");
                return StatusCode(500, renderError);
            }

            memoryStream.Seek(0, SeekOrigin.Begin);
            // A set named Payments exported as SVG downloads as Payments-svg.zip.
            var fileName = $"{SanitizeFileName(diagramSet.Name)}-{formatLabel}.zip";
            return File(memoryStream.ToArray(), "application/zip", fileName);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not export diagram set as " + rendererLabel, ex);
            // The action name is concatenated into the placeholder names. For example,
            // ExportPngZip yields the template fields C4DiagramSets_ExportPngZip_RequestUri and
            // C4DiagramSets_ExportPngZip_ErrorMessage.
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_" + action + @"_RequestUri}', {C4DiagramSets_" + action + @"_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Exports the diagrams in a set, optionally filtered by state, as a Mermaid ZIP (client-side rendering).
    /// </summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}/export/mermaid.zip")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.View)]
    public async Task<ActionResult> ExportMermaidZip(int id, string states = null, bool includeRestricted = false)
    {
        // The Mermaid text goes through the same Generate and StripIconTokensForExport steps as
        // the SVG and PNG path, so the text export matches what the server renders. Entries get
        // the .md extension.
        return await ExportTextZip(id, states, includeRestricted, "mermaid", ".md",
            diagram =>
            {
                var md = C4MermaidGenerator.Generate(diagram);
                // Strip icon tokens from the exported markup.
                return C4MermaidGenerator.StripIconTokensForExport(md);
            });
    }

    /// <summary>
    /// Exports the diagrams in a set, optionally filtered by state, as a Structurizr DSL ZIP.
    /// </summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}/export/dsl.zip")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.View)]
    public async Task<ActionResult> ExportDslZip(int id, string states = null, bool includeRestricted = false)
    {
        // The DSL, PlantUML and Draw.io exports differ only in label, extension and generator.
        // Each generator turns one full C4DiagramModel into a string.
        return await ExportTextZip(id, states, includeRestricted, "dsl", ".dsl",
            diagram => StructurizrDslGenerator.Generate(diagram));
    }

    /// <summary>
    /// Exports the diagrams in a set, optionally filtered by state, as a PlantUML ZIP.
    /// </summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}/export/puml.zip")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.View)]
    public async Task<ActionResult> ExportPlantUmlZip(int id, string states = null, bool includeRestricted = false)
    {
        return await ExportTextZip(id, states, includeRestricted, "plantuml", ".puml",
            diagram => PlantUmlC4Generator.Generate(diagram));
    }

    /// <summary>
    /// Exports the diagrams in a set, optionally filtered by state, as a Draw.io ZIP.
    /// </summary>
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}/export/drawio.zip")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.View)]
    public async Task<ActionResult> ExportDrawioZip(int id, string states = null, bool includeRestricted = false)
    {
        return await ExportTextZip(id, states, includeRestricted, "drawio", ".drawio",
            diagram => C4DrawioGenerator.Generate(diagram));
    }

    /// <summary>
    /// Shared body of the four text exports. formatLabel has no dot and names the ZIP and the log
    /// entries, while fileExtension includes its dot and is appended to each entry name.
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
            var (errorResponse, diagramSet) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);
            if (errorResponse is not null)
                return errorResponse;

            // Same check order as the rendered exports, minus the renderer check: access, then
            // state filter (400), then at least one matching diagram (404).
            if (!TryParseStateFilter(states, out var stateFilter, out var invalidTokens))
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(400, BuildInvalidStateFilterMessage(invalidTokens)));
            }

            var setDiagrams = await GetFilteredSetDiagramsAsync(id, stateFilter);
            if (setDiagrams.Count == 0)
            {
                return NotFound(ApiCollectionHelper.GetApiCollection(404, "No diagrams found in this set matching the specified filter."));
            }

            // Written entries are counted. If every diagram fails or is missing, the response is
            // 500 as in the rendered exports.
            var entriesAdded = 0;
            using var memoryStream = new MemoryStream();
            using (var archive = new System.IO.Compression.ZipArchive(memoryStream, System.IO.Compression.ZipArchiveMode.Create, true))
            {
                foreach (var diagram in setDiagrams)
                {
                    try
                    {
                        var fullDiagram = await GetFullDiagramForExportAsync(diagram.C4DiagramId);
                        if (fullDiagram is null)
                            continue;

                        // The generator runs synchronously, and its text is encoded as UTF-8 by
                        // GetBytes, which writes no byte order mark.
                        var content = generator(fullDiagram);
                        var bytes = System.Text.Encoding.UTF8.GetBytes(content);
                        var entryName = $"{SanitizeFileName(diagram.Name)}{fileExtension}";
                        var entry = archive.CreateEntry(entryName, System.IO.Compression.CompressionLevel.Optimal);
                        using var entryStream = entry.Open();
                        await entryStream.WriteAsync(bytes);
                        entriesAdded++;
                    }
                    catch (Exception exportEx)
                    {
                        // A failing diagram is logged and skipped, and the remaining diagrams are
                        // still exported.
                        _logger.LogWarning(exportEx, "Failed to export {Format} for diagram {DiagramId} '{DiagramName}' in set {SetId}",
                            formatLabel, diagram.C4DiagramId, diagram.Name, id);
                    }
                }
            }

            if (entriesAdded == 0)
            {
                _logger.LogError("{Format} export produced no entries for set {SetId}. All {DiagramCount} diagram(s) failed to export.", formatLabel, id, setDiagrams.Count);
                return StatusCode(500, ApiCollectionHelper.GetApiCollection(500, $"All {setDiagrams.Count} diagram(s) failed {formatLabel} export."));
            }

            memoryStream.Seek(0, SeekOrigin.Begin);
            var fileName = $"{SanitizeFileName(diagramSet.Name)}-{formatLabel}.zip";
            return File(memoryStream.ToArray(), "application/zip", fileName);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not export diagram set as " + formatLabel + " ZIP", ex);
            // The template uses the generic placeholders RequestUri and ErrorMessage, not the
            // action-prefixed names the other actions use.
            _logger.LogError(ex, @"Uri: '{RequestUri}', {ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Removes every character in the platform's invalid file name set, then trims. That set is
    /// larger on Windows than on Linux, so results can differ by host. Example: "Sales/Orders "
    /// becomes SalesOrders, and "//" becomes empty and falls back to "diagram".
    /// </summary>
    private static string SanitizeFileName(string name)
    {
        var invalidChars = Path.GetInvalidFileNameChars();
        var sanitized = new string(name.Where(c => !invalidChars.Contains(c)).ToArray()).Trim();
        return string.IsNullOrWhiteSpace(sanitized) ? "diagram" : sanitized;
    }

    /// <summary>
    /// Loads this set's diagrams, ordered by name, then applies the state filter in memory. A null
    /// filter keeps every state. The name order carries through to the order of ZIP entries.
    /// </summary>
    private async Task<List<C4DiagramModel>> GetFilteredSetDiagramsAsync(int setId, HashSet<C4DiagramState> stateFilter)
    {
        var allDiagrams = await _diagramRepository.GetAllAsync(orderBy: "Name", c4DiagramSetId: setId);

        var setDiagrams = allDiagrams
            .Where(d => d.C4DiagramSetId == setId)
            .Where(d => stateFilter is null || stateFilter.Contains(d.DiagramState))
            .ToList();

        return setDiagrams;
    }

    private async Task<C4DiagramModel> GetFullDiagramForExportAsync(int diagramId)
    {
        // The export paths call this once per listed diagram.
        return await _diagramRepository.GetByIdAsync(diagramId);
    }

    private static HashSet<C4DiagramState> ParseStateFilter(string states)
    {
        // Both "no filter" and "invalid tokens" become null here. GetFilteredSetDiagramsAsync
        // treats null as every state.
        return TryParseStateFilter(states, out var stateFilter, out _) ? stateFilter : null;
    }

    /// <summary>
    /// A null or blank string returns true with a null filter, meaning all states. Otherwise tokens
    /// are split on commas, trimmed and stripped of empties. Example: "Draft, ARCHIVED" gives Draft
    /// and Deleted, while "active, foo" returns false with foo as the only invalid token.
    /// </summary>
    private static bool TryParseStateFilter(string states, out HashSet<C4DiagramState> stateFilter, out List<string> invalidTokens)
    {
        stateFilter = null;
        invalidTokens = null;

        if (string.IsNullOrWhiteSpace(states))
        {
            return true;
        }

        // The set is empty at this point and being a HashSet collapses repeats, so "draft,draft"
        // yields a single Draft entry.
        stateFilter = [];
        foreach (var token in states.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (TryParseStateToken(token, out var parsedState))
            {
                stateFilter.Add(parsedState);
            }
            else
            {
                invalidTokens ??= [];
                invalidTokens.Add(token);
            }
        }

        // One invalid token discards all the valid ones too. The caller gets only false and the
        // list of bad tokens.
        if (invalidTokens is { Count: > 0 })
        {
            stateFilter = null;
            return false;
        }

        // Reached when the string had only separators or blanks, such as ", ,". No tokens survive
        // the split, and the filter becomes null, meaning all states.
        if (stateFilter.Count == 0)
        {
            stateFilter = null;
        }

        return true;
    }

    private static string BuildInvalidStateFilterMessage(List<string> invalidTokens)
    {
        return $"Invalid diagram state token(s): {string.Join(", ", invalidTokens)}. Supported tokens are active, draft, deleted (legacy archived), or numeric enum values.";
    }

    private static bool TryParseStateToken(string token, out C4DiagramState state)
    {
        // A numeric token is accepted only if it is a declared C4DiagramState value. An undeclared
        // number falls through to the name switch and fails there.
        if (int.TryParse(token, out var numericState) && Enum.IsDefined(typeof(C4DiagramState), numericState))
        {
            state = (C4DiagramState)numericState;
            return true;
        }

        // Names are matched case-insensitively after trimming. "archived" is accepted as a second
        // name for Deleted.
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
                state = C4DiagramState.Deleted;
                return true;
            default:
                state = default;
                return false;
        }
    }

    // ===========================
    // === Assistance
    // ===========================

    /// <summary>
    /// Returns per-diagram assistance counters for a complete C4 diagram set.
    /// </summary>
    [ProducesResponseType(typeof(List<C4DiagramAssistanceSummary>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{setId:int}/assistance/summary")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.View)]
    public async Task<ActionResult<List<C4DiagramAssistanceSummary>>> GetAssistanceSummary(int setId)
    {
        try
        {
            // The assistance, scope coverage, suppression and impact actions always pass
            // includeRestricted false, so a restricted set cannot be reached through them.
            var (errorResponse, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: false);
            if (errorResponse is not null)
                return errorResponse;

            // The service's summary list is returned as is, without an ApiCollection wrapper,
            // which matches the declared 200 type.
            var summaries = await _assistanceService.GetSetSummaryAsync(setId);
            return Ok(summaries);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get assistance summary for the diagram set", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_AssistanceSummary_RequestUri}', {C4DiagramSets_AssistanceSummary_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Returns set-level assistance recommendations for the whole C4 diagram set.
    /// </summary>
    [ProducesResponseType(typeof(List<C4DiagramAssistanceSuggestion>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{setId:int}/assistance/recommendations")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.View)]
    public async Task<ActionResult<List<C4DiagramAssistanceSuggestion>>> GetAssistanceRecommendations(int setId)
    {
        try
        {
            var (errorResponse, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: false);
            if (errorResponse is not null)
                return errorResponse;

            // Only visibility of the set is checked here. Producing the set-level recommendations
            // is left entirely to the assistance service.
            var recommendations = await _assistanceService.GetSetRecommendationsAsync(setId);
            return Ok(recommendations);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get assistance recommendations for the diagram set", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_AssistanceRecommendations_RequestUri}', {C4DiagramSets_AssistanceRecommendations_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    // ===========================
    // === Scope coverage
    // ===========================

    /// <summary>
    /// Returns the combined set-level scope coverage overview for assistance triage.
    /// </summary>
    [ProducesResponseType(typeof(C4DiagramSetScopeCoverageResponse), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{setId:int}/scope-coverage")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.View)]
    public async Task<ActionResult<C4DiagramSetScopeCoverageResponse>> GetScopeCoverage(int setId)
    {
        try
        {
            var (errorResponse, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: false);
            if (errorResponse is not null)
                return errorResponse;

            // The combined coverage response from the assistance service is returned directly as
            // the 200 body.
            var response = await _assistanceService.GetSetScopeCoverageAsync(setId);
            return Ok(response);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get scope coverage for the diagram set", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_ScopeCoverage_RequestUri}', {C4DiagramSets_ScopeCoverage_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Creates or refreshes an assistance suppression for a rule and repository entity on a
    /// C4 diagram set, optionally with a future expiry.
    /// </summary>
    [ProducesResponseType(typeof(C4DiagramAssistanceSuppression), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{setId:int}/assistance/suppressions")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Modify)]
    public async Task<ActionResult<C4DiagramAssistanceSuppression>> UpsertAssistanceSuppression(int setId, [FromBody] C4DiagramAssistanceSuppressionRequestDto request)
    {
        try
        {
            // All body checks run before the access check, so a malformed request gets 400 even
            // for a set the caller cannot see.
            if (request is null)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(400, "request is required");
                return BadRequest(badRequest);
            }

            if (string.IsNullOrWhiteSpace(request.RuleId))
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(400, "RuleId is required");
                return BadRequest(badRequest);
            }

            // RuleId must be one of the identifiers from C4DiagramAssistanceRuleIds.GetAll. Any
            // other string is refused before the store is touched.
            var knownRuleIds = C4DiagramAssistanceRuleIds.GetAll();
            if (!knownRuleIds.Contains(request.RuleId))
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(400,
                    $"The provided rule id '{request.RuleId}' is not a valid assistance rule identifier.");
                return BadRequest(badRequest);
            }

            // A given expiry must be strictly later than the current UTC time, so a value equal to
            // now is refused. Without an expiry, null is passed to the store.
            if (request.ExpiresUtc.HasValue && request.ExpiresUtc.Value <= DateTime.UtcNow)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(400,
                    "ExpiresUtc must be a future UTC timestamp when provided.");
                return BadRequest(badRequest);
            }

            var (errorResponse, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: false);
            if (errorResponse is not null)
                return errorResponse;

            // The caller's identity name is recorded as the author. "unknown" is used when the
            // request has no identity name.
            var changedBy = HttpContext.User?.Identity?.Name ?? "unknown";
            var correlationId = SequentialGuid.NewSequentialGuid();

            // Every request field is passed to the store together with the set id from the route,
            // so the suppression is always attached to the set that passed the access check.
            var suppression = await _suppressionStore.UpsertAsync(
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

            return Ok(suppression);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not upsert assistance suppression for the diagram set", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_AssistanceSuppression_RequestUri}', {C4DiagramSets_AssistanceSuppression_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

        // ===========================
    // === Impact
    // ===========================

    /// <summary>
    /// Returns persisted assistance impact records for a C4 diagram set.
    /// Supports optional status and risk-level query filtering.
    /// </summary>
    [ProducesResponseType(typeof(List<C4DiagramAssistanceImpactRecord>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{setId:int}/assistance/impacts")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.View)]
    public async Task<ActionResult<List<C4DiagramAssistanceImpactRecord>>> GetAssistanceImpacts(
        int setId,
        [FromQuery] string status = null,
        [FromQuery] string riskLevel = null)
    {
        try
        {
            var (errorResponse, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: false);
            if (errorResponse is not null)
                return errorResponse;

            // status and riskLevel are passed unchanged. A query value that was not supplied
            // arrives as null.
            var impacts = await _impactService.GetImpactsAsync(setId, status, riskLevel);
            return Ok(impacts);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get assistance impacts for the diagram set", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_AssistanceImpacts_RequestUri}', {C4DiagramSets_AssistanceImpacts_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Updates the status of a persisted impact record.
    /// </summary>
    [ProducesResponseType(typeof(C4DiagramAssistanceImpactRecord), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{setId:int}/assistance/impacts/{impactId:int}/status")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Modify)]
    public async Task<ActionResult<C4DiagramAssistanceImpactRecord>> UpdateAssistanceImpactStatus(
        int setId,
        int impactId,
        [FromBody] C4DiagramAssistanceImpactStatusUpdateDto request)
    {
        try
        {
            if (request is null)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(400, "request is required");
                return BadRequest(badRequest);
            }

            if (string.IsNullOrWhiteSpace(request.Status))
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(400, "Status is required");
                return BadRequest(badRequest);
            }

            // The status is checked with the service's static IsValidStatus, and the 400 message
            // lists AllowedStatuses, so the allowed set is defined by the service.
            if (!C4DiagramAssistanceImpactService.IsValidStatus(request.Status))
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(400,
                    $"The provided status '{request.Status}' is not a valid impact status. " +
                    $"Allowed values: {string.Join(", ", C4DiagramAssistanceImpactService.AllowedStatuses)}.");
                return BadRequest(badRequest);
            }

            // The access check runs only after the body is valid, so a malformed request gets 400
            // even for a set the caller cannot see.
            var (errorResponse, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: false);
            if (errorResponse is not null)
                return errorResponse;

            var changedBy = HttpContext.User?.Identity?.Name ?? "unknown";
            // The impact is updated only when it is one of this set's impacts. The service receives
            // the impact id, the new status and the caller name, and a null result becomes 404.
            var updatedImpact = (await _impactService.GetImpactsAsync(setId)).Any(i => i.C4DiagramAssistanceImpactId == impactId)
                ? await _impactService.UpdateImpactStatusAsync(impactId, request.Status, changedBy)
                : null;

            if (updatedImpact is null)
            {
                var notFound = ApiCollectionHelper.GetApiCollection(404,
                    $"The provided impact id '{impactId}' does not match with any of the existing impacts.");
                return NotFound(notFound);
            }

            return Ok(updatedImpact);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not update assistance impact status", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_AssistanceImpactStatus_RequestUri}', {C4DiagramSets_AssistanceImpactStatus_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Creates one Draft diagram for a bound system, service or contract. A system binding
    /// gives an L2 Draft scoped on that system; a service or contract binding gives an L3 Draft
    /// scoped on its owning system with the bound entity as subject.
    /// </summary>
    [ProducesResponseType(typeof(C4DiagramModel), 201)]
    [ProducesResponseType(typeof(ApiCollection), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(ApiCollection), 404)]
    [ProducesResponseType(typeof(ApiCollection), 500)]
    [Route("{setId:int}/drafts/from-binding")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Modify)]
    public async Task<ActionResult<C4DiagramModel>> CreateDraftFromBinding(int setId, [FromBody] CreateDraftFromBindingRequestDto request)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();
        try
        {
            // The set is checked before the body, so a hidden set gets its access error even when
            // the request body is missing.
            var (errorResponse, diagramSet) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: false);
            if (errorResponse is not null)
                return errorResponse;

            if (request is null)
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(400, "Request body is required."));
            }

            // Only System, Service and Contract bindings are accepted. Any other entity type value
            // gets 400 before the set is loaded again.
            if (request.RepositoryEntityType != (int)C4NodeEntityType.System
                && request.RepositoryEntityType != (int)C4NodeEntityType.Service
                && request.RepositoryEntityType != (int)C4NodeEntityType.Contract)
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(400,
                    $"Unsupported binding entity type '{request.RepositoryEntityType}'. Only System (1), Service (2) and Contract (4) are eligible."));
            }

            if (request.RepositoryEntityId <= 0)
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(400, "RepositoryEntityId must be a positive integer."));
            }

            // The set is loaded a second time from the repository, and a null result here gets its
            // own 404 message.
            var diagramSetExists = await _repository.GetByIdAsync(setId);
            if (diagramSetExists is null)
            {
                return NotFound(ApiCollectionHelper.GetApiCollection(404,
                    $"The provided C4 diagram set id '{setId}' does not match with any of the existing sets."));
            }

            // A System binding gives an L2 diagram, and a Service or Contract binding gives an L3
            // diagram.
            var diagramType = request.RepositoryEntityType == (int)C4NodeEntityType.System
                ? C4DiagramType.L2
                : C4DiagramType.L3;
            var levelLabel = diagramType == C4DiagramType.L2 ? "L2" : "L3";
            var entityTypeLabel = ((C4NodeEntityType)request.RepositoryEntityType).ToString();
            // Example: Service 42 with no EntityName, SourceDiagramId 7 and SourceRuleId R gives
            // the subject "Service #42" and the description "Auto-created L3 Draft from Service
            // binding 'Service #42' (EntityId=42) on diagram #7, rule: R."
            var subjectName = string.IsNullOrWhiteSpace(request.EntityName) ? $"{entityTypeLabel} #{request.RepositoryEntityId}" : request.EntityName.Trim();
            var description = $"Auto-created {levelLabel} Draft from {entityTypeLabel} binding '{subjectName}' (EntityId={request.RepositoryEntityId})";
            if (request.SourceDiagramId.HasValue)
            {
                description += $" on diagram #{request.SourceDiagramId.Value}";
            }
            if (!string.IsNullOrWhiteSpace(request.SourceRuleId))
            {
                description += $", rule: {request.SourceRuleId}";
            }
            description += ".";

            var changedBy = HttpContext.User?.Identity?.Name ?? "unknown";
            // L3 Drafts are scoped on the owning System with the bound entity as subject;
            // L2 Drafts are scoped on the bound System and have no subject.
            var isL3Draft = diagramType == C4DiagramType.L3;
            // For L2 the bound System itself is the scope. For L3 the owner is looked up and may
            // be null, in which case the Draft is saved with no scope at all.
            var ownerSystemId = isL3Draft
                ? ResolveOwningSystemId((C4NodeEntityType)request.RepositoryEntityType, request.RepositoryEntityId)
                : (int?)request.RepositoryEntityId;
            // ScopeEntityType is set only when an owning system id is known. Subject fields are
            // filled only for L3. Every Draft created here is shared and lists the caller as both
            // creator and last changer.
            var draft = new C4DiagramModel
            {
                C4DiagramSetId = setId,
                Name = $"{levelLabel} Draft — {subjectName}",
                Description = description,
                DiagramType = diagramType,
                DiagramState = C4DiagramState.Draft,
                ScopeEntityType = ownerSystemId.HasValue ? (int?)C4NodeEntityType.System : null,
                ScopeEntityId = ownerSystemId,
                SubjectEntityType = isL3Draft ? (C4NodeEntityType?)request.RepositoryEntityType : null,
                SubjectEntityId = isL3Draft ? request.RepositoryEntityId : null,
                IsShared = true,
                CreatedBy = changedBy,
                ChangedBy = changedBy
            };

            // The insert uses the same correlation id for the new Draft. The set's response caches
            // are not invalidated on this path.
            var created = await _diagramRepository.InsertAsync(draft, correlationId);
            // The Location is built by hand from the set id and the new diagram id. The body is
            // the created model itself, not an ApiCollection.
            return Created($"/api/C4DiagramSets/{setId}/drafts/{created.C4DiagramId}", created);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not create Draft from binding", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_CreateDraftFromBinding_RequestUri}', {C4DiagramSets_CreateDraftFromBinding_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <summary>
    /// Called only for Service and Contract bindings, so anything that is not a Service is treated
    /// as a Contract.
    /// </summary>
    private int? ResolveOwningSystemId(C4NodeEntityType entityType, int entityId)
    {
        if (entityType == C4NodeEntityType.Service)
        {
            // A service's owner is its System. A missing manager, service or system yields null.
            var service = _serviceManager?.GetById(entityId);
            return service?.System?.SystemId;
        }

        var contract = _contractManager?.GetById(entityId);
        // A contract uses its own System first. Failing that, it uses its Service's id to load
        // that service and take the service's System. Example: a contract with no System but
        // Service 9 resolves to the System of service 9.
        return contract?.System?.SystemId ?? (contract?.Service?.ServiceId is int owningServiceId
            ? _serviceManager?.GetById(owningServiceId)?.System?.SystemId
            : null);
    }

    // ===========================
    // === Restore ===
    // ===========================

    /// <summary>
    /// Restore a Soft-deleted C4 diagram set back to Active.
    /// </summary>
    [ProducesResponseType(204)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}/Restore")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccessExempt]
    public async Task<ActionResult> Restore(int id, bool includeRestricted = false)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            // The access check runs before the restore, so a set the caller cannot see is answered
            // with its access error and is never restored.
            var (errorResponse, _) = await GetC4DiagramSetForRequestAsync(id, includeRestricted);
            if (errorResponse is not null)
                return errorResponse;

            // The caches are invalidated only after RestoreAsync succeeds. Failures go through
            // SetError with the action name Restore.
            await _repository.RestoreAsync(id, correlationId);
            InvalidateResponseCaches();
            return NoContent();
        }
        catch (Exception ex)
        {
            return SetError(ex, "Could not restore the C4 diagram set", "Restore");
        }
    }

    /// <summary>
    /// Generates a Dynamic diagram from a BPM into the C4 diagram set. Besides the set create
    /// permission, the caller needs the BPM read permission.
    /// </summary>
    [ProducesResponseType(typeof(C4ILGenerationResult), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 403)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{setId:int}/generate-from-bpm")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Modify)]
    public async Task<ActionResult<C4ILGenerationResult>> GenerateFromBpm(int setId, [FromBody] C4BpmDynamicGenerationRequest request, [FromServices] IAuthorizationService authorizationService)
    {
        try
        {
            var (errorResponse, _) = await GetC4DiagramSetForRequestAsync(setId, includeRestricted: false);
            if (errorResponse is not null)
                return errorResponse;

            // A missing body and a non-positive BpmId share the same 400 message.
            if (request is null || request.BpmId <= 0)
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(400, "BpmId must be greater than zero"));
            }

            // The BPM read policy is checked at run time with the HttpContext as resource, on top
            // of the create permission required on the action. A failed check answers 403 before
            // the generator runs.
            var authorization = await authorizationService.AuthorizeAsync(User, HttpContext, BpmReadPolicy);
            if (!authorization.Succeeded)
            {
                return StatusCode(403, ApiCollectionHelper.GetApiCollection(403, "Generating a Dynamic from a BPM needs the right to read BPMs."));
            }

            // The route id overwrites the body's DiagramSetId, so the Dynamic is generated into
            // the set that passed the access check.
            request.DiagramSetId = setId;

            var result = await _generatorService.GenerateFromBpmAsync(request);
            // The result becomes 404 only when it failed and produced no diagrams at all. A
            // failure that still produced some diagrams is returned as 200 with the full result.
            if (!result.Success && result.GeneratedDiagrams.Count == 0)
            {
                return NotFound(ApiCollectionHelper.GetApiCollection(404, result.ErrorMessage));
            }

            return Ok(result);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not generate the Dynamic diagram from the BPM", ex);
            _logger.LogError(ex, @"Uri: '{C4DiagramSets_GenerateFromBpm_RequestUri}', {C4DiagramSets_GenerateFromBpm_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }
}

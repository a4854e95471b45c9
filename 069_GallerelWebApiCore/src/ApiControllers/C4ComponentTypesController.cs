/*
 * Exposes HTTP endpoints for administering component types. Each action calls the injected
 * repository, wraps the result or error in a Collection+JSON envelope through ApiCollectionHelper,
 * and returns it with a matching status code. Reads use one authorization policy string, single
 * and batch changes use another, and permanent batch deletion requires the Administrator policy
 * alone. Single-item changes first load the row by id so they can answer 404 before touching it.
 * Every change gets a fresh sequential GUID as its correlation id. Specific SQL Server error
 * numbers are mapped to 409 or 400 before a final catch turns any other failure into a logged 500.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// API controller for managing C4 diagram set components.
/// </summary>
[ApiController]
[Route("api/C4ComponentTypes")]
[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
[ServiceFilter(typeof(MapifyFeatureRequiredFilter))]
public class C4ComponentTypesController(
    ILogger<C4ComponentTypesController> logger,
    C4ComponentTypeRepository repository) : ControllerBase
{
    private readonly ILogger<C4ComponentTypesController> _logger = logger;
    /// <summary>
    /// The only data source for every action; the controller holds no other per-instance state
    /// besides the logger, so each request depends only on its own input and on what the repository
    /// returns.
    /// </summary>
    private readonly C4ComponentTypeRepository _repository = repository;

    // =====================================================================================
    // READ
    // =====================================================================================

    /// <summary>
    /// List all component types, optionally filtered by search text and category.
    /// </summary>
    /// <param name="search">Optional search term.</param>
    /// <param name="category">Optional category filter.</param>
    /// <param name="numberOfItems">Number of items per page.</param>
    /// <param name="page">Page index (zero-based).</param>
    /// <param name="orderBy">Sort expression.</param>
    /// <param name="includeDeleted">Whether to include deleted items.</param>
    /// <returns>Collection+JSON plus list of component types.</returns>
    [ProducesResponseType(typeof(IEnumerable<C4ComponentTypeModel>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [HttpGet("")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<ApiCollection>> List(
        [FromQuery] string? search = null,
        [FromQuery] string? category = null,
        [FromQuery] int numberOfItems = -1,
        [FromQuery] int page = -1,
        [FromQuery] string? orderBy = "Category ASC, SortOrder ASC, Name ASC",
        [FromQuery] bool includeDeleted = false)
    {
        // An exception from either the count or the page query lands in the catch below, so a
        // failing count also fails the whole list with 500 rather than returning items without a
        // total.
        try
        {
            // The total is counted with the same search, category and includeDeleted filters as
            // the page query, but without paging, so it reports every matching row; for example,
            // 45 matches with numberOfItems 20 and page 0 return 20 items and a totalCount of 45.
            var totalCount = await _repository.CountAllAsync(
                search: search,
                category: category,
                includeDeleted: includeDeleted).ConfigureAwait(false);

            // numberOfItems and page are forwarded unchanged, including their -1 defaults, and
            // orderBy is passed as the raw query string value, which by default orders by
            // category, then sort order, then name.
            var items = await _repository.GetAllAsync(
                search: search,
                category: category,
                numberOfItems: numberOfItems,
                page: page,
                orderBy: orderBy,
                includeDeleted: includeDeleted).ConfigureAwait(false);

            // Pagination is built from the same page and numberOfItems the repository received, so
            // the paging metadata describes the slice that was actually returned.
            var pagination = new Pagination(totalCount, page, numberOfItems);
            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, items, pagination: pagination);

            return Ok(collection);
        }
        catch (Exception ex)
        {
            // The exception is attached to the error collection, and that collection's log form is
            // what gets written below together with the request URI.
            var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get C4 component types", ex);

            _logger.LogError(ex, "Uri: '{C4ComponentTypes_List_RequestUri}', {C4ComponentTypes_List_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorCollection);
        }
    }

    /// <summary>
    /// Get a specific component type by id.
    /// </summary>
    /// <param name="id">Component type id.</param>
    /// <returns>The component type, or 404 if not found.</returns>
    [ProducesResponseType(typeof(C4ComponentTypeModel), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [HttpGet("{id:int}")]
    [ActionName("GetById")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<ApiCollection>> Get(int id)
    {
        try
        {
            // The controller does no filtering of its own here; a null result from the repository
            // is the only signal used for not found.
            var componentType = await _repository.GetByIdAsync(id).ConfigureAwait(false);

            if (componentType == null)
            {
                var notFound = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status404NotFound,
                    $"The provided C4 component type id '{id}' does not match with any of the existing types.");

                return NotFound(notFound);
            }

            // A single model is wrapped in the same envelope shape as the list, but without
            // pagination data.
            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, componentType);
            return Ok(collection);
        }
        catch (Exception ex)
        {
            var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get C4 component type by id", ex);

            _logger.LogError(ex, "Uri: '{C4ComponentTypes_GetById_RequestUri}', {C4ComponentTypes_GetById_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorCollection);
        }
    }

    /// <summary>
    /// Get the diagram sets that use a specific component type, filtered by what the caller can read.
    /// </summary>
    /// <param name="id">Component type id.</param>
    /// <param name="c4DiagramSetSecurity">Diagram-set row security filter.</param>
    /// <returns>One entry per referencing diagram set the caller can read; 404 if the type does not exist.</returns>
    [ProducesResponseType(typeof(IEnumerable<C4ComponentTypeUsageModel>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [HttpGet("{id:int}/Usage")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<ApiCollection>> Usage(int id, [FromServices] IC4DiagramSetSecurityService c4DiagramSetSecurity)
    {
        try
        {
            // The type is loaded first only to tell a missing id, answered with 404, apart from an
            // existing type that nothing uses, which yields an empty list with 200.
            var componentType = await _repository.GetByIdAsync(id).ConfigureAwait(false);

            if (componentType == null)
            {
                return NotFound(ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status404NotFound,
                    $"The provided C4 component type id '{id}' does not match with any of the existing types."));
            }

            // Usage rows are fetched for the type without regard to the caller, so the security
            // filter below must run before anything is returned.
            var usage = await _repository.GetUsageAsync(id).ConfigureAwait(false);

            // Hide diagram sets the caller cannot read.
            var usage2 = await c4DiagramSetSecurity.KeepReadableC4DiagramSetsAsync(
                usage,
                row => row.C4DiagramSetId).ConfigureAwait(false);

            // Only the filtered usage2 goes into the response; sending usage instead would expose
            // diagram sets the caller cannot read.
            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, usage2);

            return Ok(collection);
        }
        catch (Exception ex)
        {
            var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get the usage of the C4 component type", ex);

            _logger.LogError(ex, "Uri: '{C4ComponentTypes_Usage_RequestUri}', {C4ComponentTypes_Usage_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorCollection);
        }
    }

    /// <summary>
    /// Determine if the provided C4 component type name is available.
    /// Optionally exclude a specific id (used when editing existing types).
    /// </summary>
    /// <param name="name">Name to check.</param>
    /// <param name="id">Optional id to exclude (used in edit scenarios).</param>
    /// <returns><c>true</c> when available; otherwise <c>false</c>.</returns>
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [HttpGet("IsNameAvailable")]
    [HttpGet("{id:int}/IsNameAvailable")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<ApiCollection>> IsNameAvailable(string name, int? id = null)
    {
        try
        {
            // Null, empty or whitespace-only names are answered as unavailable (false with 200)
            // without a database call, rather than as a validation error.
            if (string.IsNullOrWhiteSpace(name))
                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, false));

            // The name is trimmed first, so '  Web App ' is checked as 'Web App'; id is null on
            // the plain route and set on the id route, and is passed so the repository can leave
            // that row out of the check when editing.
            var isAvailable = await _repository.IsNameAvailableAsync(name.Trim(), id).ConfigureAwait(false);
            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, isAvailable));
        }
        catch (Exception ex)
        {
            var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not determine if C4 component type name is available", ex);

            _logger.LogError(
                ex,
                "Uri: '{C4ComponentTypes_IsNameAvailable_RequestUri}', {C4ComponentTypes_IsNameAvailable_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorCollection);
        }
    }

    // =====================================================================================
    // CREATE
    // =====================================================================================

    /// <summary>
    /// Create a new component type.
    /// </summary>
    /// <param name="data">Component type payload.</param>
    /// <returns>201 Created with Collection+JSON body; 400/401 on validation or auth errors; 409 on duplicate name; 500 on unexpected errors.</returns>
    [ProducesResponseType(typeof(C4ComponentTypeModel), 201)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [HttpPost("")]
    [ActionName("Add")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult<ApiCollection>> Add(C4ComponentTypeModel data)
    {
        try
        {
            // A null body is answered with 400 before any other check, which keeps the property
            // checks below from dereferencing null.
            if (data == null)
            {
                var nullPayloadCollection = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status400BadRequest,
                    "Payload is required.");

                _logger.LogWarning(
                    "Uri: '{C4ComponentTypes_Add_RequestUri}', Validation failed: payload was null.",
                    HttpContext.GetRequestUriString());

                return BadRequest(nullPayloadCollection);
            }

            // A name that is null, empty or only whitespace counts as missing and stops the
            // request with 400 before any database call.
            if (string.IsNullOrWhiteSpace(data.Name))
            {
                var nameRequiredCollection = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status400BadRequest,
                    "Name is required");

                // The warning logs the icon fields instead of the name, since the name is the
                // value that is missing.
                _logger.LogWarning(
                    "Uri: '{C4ComponentTypes_Add_RequestUri}', Validation failed: missing Name. IconSource={C4ComponentType_IconSource}, IconReference='{C4ComponentType_IconReference}'.",
                    HttpContext.GetRequestUriString(),
                    data.IconSource,
                    data.IconReference);

                return BadRequest(nameRequiredCollection);
            }

            // Zero is allowed; any negative sort order, such as -1, is rejected here before the
            // database is touched.
            if (data.SortOrder < 0)
            {
                var sortOrderCollection = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status400BadRequest,
                    "Sort order must be zero or a positive number.");

                _logger.LogWarning(
                    "Uri: '{C4ComponentTypes_Add_RequestUri}', Validation failed: invalid SortOrder={C4ComponentType_SortOrder} for Name='{C4ComponentType_Name}'.",
                    HttpContext.GetRequestUriString(),
                    data.SortOrder,
                    data.Name);

                return BadRequest(sortOrderCollection);
            }

            // Custom icons must reference a positive integer asset id: '42' passes, while '0',
            // '-3', 'abc' or null fail; other icon sources skip this check and keep whatever
            // reference text they carry.
            if (data.IconSource == IconSourceType.Custom &&
                (!int.TryParse(data.IconReference, out var customIconAssetId) || customIconAssetId <= 0))
            {
                var customReferenceCollection = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status400BadRequest,
                    "For custom icons, IconReference must be a valid Custom IconAssetId. Upload/select a custom icon first.");

                _logger.LogWarning(
                    "Uri: '{C4ComponentTypes_Add_RequestUri}', Validation failed: invalid custom IconReference='{C4ComponentType_IconReference}' for Name='{C4ComponentType_Name}'.",
                    HttpContext.GetRequestUriString(),
                    data.IconReference,
                    data.Name);

                return BadRequest(customReferenceCollection);
            }

            // Each write gets its own new sequential GUID, which is handed to the repository
            // together with the data.
            var correlationId = SequentialGuid.NewSequentialGuid();
            // The repository returns the stored model, and both the response body and the Location
            // value are built from it rather than from the incoming payload.
            var inserted = await _repository.InsertAsync(data, correlationId).ConfigureAwait(false);

            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, inserted);

            // The 201 response uses the collection's own href as its Location value.
            return Created(collection.Collection.Href, collection);
        }
        catch (SqlException ex) when (ex.Number == 2601 || ex.Number == 2627)
        {
            var duplicateCollection = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status409Conflict,
                "A component type with name '" + data.Name + "' already exists.");

            _logger.LogWarning(
                ex,
                "Uri: '{C4ComponentTypes_Add_RequestUri}', {C4ComponentTypes_Add_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                duplicateCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status409Conflict, duplicateCollection);
        }
        catch (SqlException ex)
        {
            // Any other SQL error is answered as a client error with 400, and the SQL error number
            // and message are placed in the response text; the filtered catch above must stay
            // ahead of this one for duplicates to reach 409.
            var sqlCollection = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status400BadRequest,
                $"Could not create component type '{data.Name}'. SQL error {ex.Number}: {ex.Message}");

            _logger.LogWarning(
                ex,
                "Uri: '{C4ComponentTypes_Add_RequestUri}', {C4ComponentTypes_Add_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                sqlCollection.GetErrorMessageForLog());

            return BadRequest(sqlCollection);
        }
        catch (Exception ex)
        {
            // Only failures that are not SqlException reach this point and become 500.
            var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not create the C4 component type", ex);

            _logger.LogError(ex, "Uri: '{C4ComponentTypes_Add_RequestUri}', {C4ComponentTypes_Add_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorCollection);
        }
    }

    // =====================================================================================
    // UPDATE
    // =====================================================================================

    /// <summary>
    /// Update an existing component type by id.
    /// </summary>
    /// <param name="id">Component type id.</param>
    /// <param name="data">Payload.</param>
    /// <returns>200 or error.</returns>
    [ProducesResponseType(typeof(C4ComponentTypeModel), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [HttpPut("{id:int}")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult<ApiCollection>> Edit(int id, C4ComponentTypeModel data)
    {
        try
        {
            // Same null body guard as Add, so the checks below can read data safely.
            if (data == null)
            {
                var nullPayloadCollection = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status400BadRequest,
                    "Payload is required.");

                _logger.LogWarning(
                    "Uri: '{C4ComponentTypes_Edit_RequestUri}', Validation failed: payload was null.",
                    HttpContext.GetRequestUriString());

                return BadRequest(nullPayloadCollection);
            }

            // The row is looked up before the payload is validated, so an unknown id gets 404 even
            // when the payload would also fail validation.
            var existing = await _repository.GetByIdAsync(id).ConfigureAwait(false);
            if (existing == null)
            {
                var notFound = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status404NotFound,
                    $"The provided C4 component type id '{id}' does not match with any of the existing types.");

                return NotFound(notFound);
            }

            // Same rule as Add: a name that is null, empty or only whitespace returns 400.
            if (string.IsNullOrWhiteSpace(data.Name))
            {
                var nameRequiredCollection = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status400BadRequest,
                    "Name is required");

                _logger.LogWarning(
                    "Uri: '{C4ComponentTypes_Edit_RequestUri}', Validation failed: missing Name for TypeId={C4ComponentType_TypeId}. IconSource={C4ComponentType_IconSource}, IconReference='{C4ComponentType_IconReference}'.",
                    HttpContext.GetRequestUriString(),
                    id,
                    data.IconSource,
                    data.IconReference);

                return BadRequest(nameRequiredCollection);
            }

            // Same rule as Add: zero or any positive sort order is accepted and negatives return
            // 400.
            if (data.SortOrder < 0)
            {
                var sortOrderCollection = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status400BadRequest,
                    "Sort order must be zero or a positive number.");

                _logger.LogWarning(
                    "Uri: '{C4ComponentTypes_Edit_RequestUri}', Validation failed: invalid SortOrder={C4ComponentType_SortOrder} for TypeId={C4ComponentType_TypeId}, Name='{C4ComponentType_Name}'.",
                    HttpContext.GetRequestUriString(),
                    data.SortOrder,
                    id,
                    data.Name);

                return BadRequest(sortOrderCollection);
            }

            // Same custom icon rule as Add: a custom source needs IconReference to parse as a
            // positive integer, otherwise 400 is returned and nothing is written.
            if (data.IconSource == IconSourceType.Custom &&
                (!int.TryParse(data.IconReference, out var customIconAssetId) || customIconAssetId <= 0))
            {
                var customReferenceCollection = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status400BadRequest,
                    "For custom icons, IconReference must be a valid Custom IconAssetId. Upload/select a custom icon first.");

                _logger.LogWarning(
                    "Uri: '{C4ComponentTypes_Edit_RequestUri}', Validation failed: invalid custom IconReference='{C4ComponentType_IconReference}' for TypeId={C4ComponentType_TypeId}, Name='{C4ComponentType_Name}'.",
                    HttpContext.GetRequestUriString(),
                    data.IconReference,
                    id,
                    data.Name);

                return BadRequest(customReferenceCollection);
            }

            // Ensure route id is authoritative
            data.C4ComponentTypeId = id;

            // Because the body id was overwritten with the route id just above, the update always
            // targets the row named in the URL, whatever id the payload carried.
            var correlationId = SequentialGuid.NewSequentialGuid();
            // The model returned by the repository after the update becomes the response body.
            var updated = await _repository.UpdateAsync(data, correlationId).ConfigureAwait(false);

            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, updated);
            return Ok(collection);
        }
        catch (SqlException ex) when (ex.Number == 2601 || ex.Number == 2627)
        {
            // Duplicate key errors from the update are mapped to 409 exactly as in Add.
            var duplicateCollection = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status409Conflict,
                "A component type with name '" + data.Name + "' already exists.");

            _logger.LogWarning(
                ex,
                "Uri: '{C4ComponentTypes_Edit_RequestUri}', {C4ComponentTypes_Edit_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                duplicateCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status409Conflict, duplicateCollection);
        }
        catch (SqlException ex)
        {
            // Other SQL errors during the update become 400 with the SQL error number and message
            // in the text, as in Add.
            var sqlCollection = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status400BadRequest,
                $"Could not update component type '{data.Name}'. SQL error {ex.Number}: {ex.Message}");

            _logger.LogWarning(
                ex,
                "Uri: '{C4ComponentTypes_Edit_RequestUri}', {C4ComponentTypes_Edit_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                sqlCollection.GetErrorMessageForLog());

            return BadRequest(sqlCollection);
        }
        catch (Exception ex)
        {
            var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not update the C4 component type", ex);

            _logger.LogError(ex, "Uri: '{C4ComponentTypes_Edit_RequestUri}', {C4ComponentTypes_Edit_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorCollection);
        }
    }

    // =====================================================================================
    // DELETE (soft delete) / RESTORE
    // =====================================================================================

    /// <summary>
    /// Soft delete a component type by id.
    /// Built-in types cannot be deleted.
    /// </summary>
    /// <param name="id">Component type id.</param>
    /// <returns>204 No Content on success; 404 if not found; 400 if built-in.</returns>
    [ProducesResponseType(204)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 409)]
    [ProducesResponseType(typeof(Error), 500)]
    [HttpDelete("{id:int}")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult> Delete(int id)
    {
        try
        {
            // Loading the row first gives 404 for unknown ids and supplies the IsBuiltIn flag
            // checked next.
            var existing = await _repository.GetByIdAsync(id).ConfigureAwait(false);

            if (existing == null)
            {
                var notFoundCollection = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status404NotFound,
                    $"The provided C4 component type id '{id}' does not match with any of the existing types.");
                return NotFound(notFoundCollection);
            }

            // Built-in types are refused with 400 and the repository delete is never called for
            // them.
            if (existing.IsBuiltIn)
            {
                var badRequestCollection = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status400BadRequest,
                    $"Cannot delete built-in component type '{existing.Name}' (TypeId: {id}).");
                return BadRequest(badRequestCollection);
            }

            var correlationId = SequentialGuid.NewSequentialGuid();
            // Success returns 204 with no body; the repository call returns nothing that is used
            // here.
            await _repository.DeleteAsync(id, correlationId).ConfigureAwait(false);
            return NoContent();
        }
        catch (SqlException ex) when (ex.Number == 547)
        {
            var conflictCollection = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status409Conflict,
                $"Cannot delete component type '{id}' because it is still referenced by other repository items. Remove the associations first.");

            _logger.LogWarning(
                ex,
                "Uri: '{C4ComponentTypes_Delete_RequestUri}', {C4ComponentTypes_Delete_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                conflictCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status409Conflict, conflictCollection);
        }
        catch (Exception ex)
        {
            var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not delete the C4 component type", ex);

            _logger.LogError(ex, "Uri: '{C4ComponentTypes_Delete_RequestUri}', {C4ComponentTypes_Delete_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorCollection);
        }
    }

    /// <summary>
    /// Restore a soft-deleted component type.
    /// </summary>
    /// <param name="id">Component type id.</param>
    /// <returns>204 No Content on success; 404 if not found.</returns>
    [ProducesResponseType(204)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [HttpPost("{id:int}/Restore")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult> Restore(int id)
    {
        try
        {
            // Restore checks only that the row exists; built-in types are not blocked, matching
            // the batch restore below.
            var existing = await _repository.GetByIdAsync(id).ConfigureAwait(false);

            if (existing == null)
            {
                var notFoundCollection = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status404NotFound,
                    $"The provided C4 component type id '{id}' does not match with any of the existing types.");
                return NotFound(notFoundCollection);
            }

            var correlationId = SequentialGuid.NewSequentialGuid();
            // As with Delete, success is answered with 204 and no body.
            await _repository.RestoreAsync(id, correlationId).ConfigureAwait(false);
            return NoContent();
        }
        catch (Exception ex)
        {
            var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not restore the C4 component type", ex);

            _logger.LogError(ex, "Uri: '{C4ComponentTypes_Restore_RequestUri}', {C4ComponentTypes_Restore_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorCollection);
        }
    }

    // ------------------------------------------------------------------
    // Batch-actions endpoints.
    // Built-ins are protected from DeleteBatch via a per-id pre-check.
    // ------------------------------------------------------------------

    /// <summary>Batch soft-delete C4 component types; built-ins are protected.</summary>
#pragma warning disable ASP0014
    [HttpPost("Delete/Batch")]
    [ProducesResponseType(200, Type = typeof(ApiCollection))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public Task<ActionResult<ApiCollection>> DeleteBatch([FromBody] IdListRequestDto request)
        => this.RunBatchAsync(request, "C4 Component Type", _logger, async (id, correlationId) =>
        {
            // Per-id work passed to RunBatchAsync, which supplies the id and correlation id; the
            // known outcomes of not found and built-in are returned as status strings instead of
            // being raised as errors.
            var existing = await _repository.GetByIdAsync(id).ConfigureAwait(false);

            if (existing == null)
            {
                // A missing id is reported with the literal status 'NotFound' and nothing is
                // deleted for it.
                return "NotFound";
            }

            // Built-ins get the status 'Protected', matching the 400 from single Delete, and the
            // repository delete is skipped for them.
            if (existing.IsBuiltIn)
            {
                return "Protected";
            }

            await _repository.DeleteAsync(id, correlationId).ConfigureAwait(false);

            // The success status is the ActionStatus enum name, so for each id the caller sees
            // 'Deleted' alongside the literal strings 'NotFound' and 'Protected'.
            return Gallerel.Libraries.Model.Api.v1_0.ActionStatus.Deleted.ToString();
        }, "DeleteBatch");

    /// <summary>Batch restore soft-deleted C4 component types. All component types are restorable, incl built-ins.</summary>
    [HttpPost("Restore/Batch")]
    [ProducesResponseType(200, Type = typeof(ApiCollection))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public Task<ActionResult<ApiCollection>> RestoreBatch([FromBody] IdListRequestDto request)
        => this.RunBatchAsync(request, "C4 Component Type", _logger, async (id, correlationId) =>
        {
            // Restoring in a batch checks only existence, so built-in types can be restored like
            // any other type.
            var existing = await _repository.GetByIdAsync(id).ConfigureAwait(false);

            if (existing == null)
            {
                return "NotFound";
            }

            await _repository.RestoreAsync(id, correlationId).ConfigureAwait(false);

            // 'Restored' likewise comes from the ActionStatus enum name, next to the literal
            // 'NotFound' used above.
            return Gallerel.Libraries.Model.Api.v1_0.ActionStatus.Restored.ToString();
        }, "RestoreBatch");

    /// <summary>Batch hard-delete C4 component types.</summary>
    [HttpPost("HardDelete/Batch")]
    [ProducesResponseType(200, Type = typeof(HardDeleteBatchOutcome))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = "Administrator")]
    public async Task<ActionResult<ApiCollection>> HardDeleteBatch([FromBody] IdListRequestDto request)
    {
        // The property pattern rejects a null request, a null Ids list and an empty list alike
        // with 400, before any database work or try block.
        if (request?.Ids is not { Count: > 0 })
        {
            return BadRequest(ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status400BadRequest, "No C4 component type ids were given."));
        }

        try
        {
            // All ids go to the repository in a single call with one correlation id, unlike the
            // two batch endpoints above, which work id by id; the controller does no per-id lookup
            // here.
            var outcome = await _repository.HardDeleteAsync(
                request.Ids,
                SequentialGuid.NewSequentialGuid()).ConfigureAwait(false);

            // HardDeleteBatchOutcome.From combines the requested ids with the repository outcome
            // to build the response body.
            return Ok(ApiCollectionHelper.GetOkApiCollection(
                HttpContext,
                HardDeleteBatchOutcome.From(request.Ids, outcome)));
        }
        catch (Exception ex)
        {
            // Any failure of the single repository call becomes 500 for the whole request, logged
            // together with the request URI.
            var errorCollection = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status500InternalServerError, "Permanently delete C4 component types", ex);

            _logger.LogError(ex, "Uri: '{C4ComponentTypes_HardDeleteBatch_RequestUri}', {C4ComponentTypes_HardDeleteBatch_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                errorCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorCollection);
        }
    }
#pragma warning restore ASP0014
}

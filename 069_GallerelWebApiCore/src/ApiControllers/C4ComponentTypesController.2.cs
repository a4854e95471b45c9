/*
 * Serves C4 component types over HTTP with actions to list, look up, check name availability,
 * create, update and delete, each handing storage to the injected C4ComponentTypeRepository.
 * Results and errors are wrapped in an ApiCollection built by ApiCollectionHelper. Each action
 * follows the same shape: check the input, call the repository, return the wrapped result, and
 * turn exceptions into an error collection that is logged with the request URI and returned with a
 * matching status code. Each create, update and delete generates a fresh sequential GUID as a
 * correlation id for its repository call. SQL Server error numbers are mapped to client statuses:
 * duplicate-key errors become 409 on create and update, other SQL errors there become 400, and a
 * constraint error becomes 409 on delete.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Common.Generic;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.Libraries.AspNetCore.Helpers;
using Microsoft.Data.SqlClient;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Controller for C4 Component Types.
/// </summary>
[ApiController]
[Route("api/C4ComponentTypes")]
[ServiceFilter(typeof(MapifyFeatureRequiredFilter))]
[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
public class C4ComponentTypesController : ControllerBase
{
    private readonly ILogger<C4ComponentTypesController> _logger;
    private readonly C4ComponentTypeRepository _repository;

    /// <summary>
    /// Both dependencies come from the dependency injection container, and the controller keeps no
    /// other state, so each request reaches data only through the repository.
    /// </summary>
    public C4ComponentTypesController(
        ILogger<C4ComponentTypesController> logger, 
        C4ComponentTypeRepository repository)
    {
        _logger = logger;
        _repository = repository;
    }

    /// <summary>
    /// Get all C4 component types (paginated).
    /// </summary>
    [ProducesResponseType(typeof(IEnumerable<C4ComponentTypeModel>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [HttpGet("")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<ApiCollection>> List(
        [FromQuery] string search = null,
        [FromQuery] string category = null,
        [FromQuery] int numberOfItems = -1,
        [FromQuery] int page = -1,
        [FromQuery] string orderBy = "Category ASC, SortOrder ASC, Name ASC")
    {
        try
        {
            // The count receives the same search and category filters as the page query but not
            // the paging or ordering, so the total describes every matching row while data holds
            // only the requested page.
            int totalCount = await _repository.CountAllAsync(search, category);
            // orderBy is forwarded as the raw client string; the default sorts by category, then
            // sort order, then name.
            var data = await _repository.GetAllAsync(search, category, numberOfItems, page, orderBy);

            // The -1 defaults for page and numberOfItems reach both the repository and Pagination
            // unchanged, so what "no paging" means is decided there; for example
            // ?page=2&numberOfItems=20 yields Pagination(totalCount, 2, 20).
            var pagination = new Pagination(totalCount, (int)page, (int)numberOfItems);
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, data, pagination);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            // A failure in either the count or the fetch lands here; the exception is passed into
            // the error collection, and the message derived from it is reused for the log entry.
            var error = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status500InternalServerError,
                "Could not get C4 component types",
                ex);

            // The placeholder names are unique to this action, so log sinks that keep
            // message-template properties can filter entries by action and operation.
            _logger.LogError(
                ex,
                "Uri: '{C4ComponentTypes_List_RequestUri}', {C4ComponentTypes_List_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                error.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, error);
        }
    }

    /// <summary>
    /// Get a C4 component type by id.
    /// </summary>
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
            var data = await _repository.GetByIdAsync(id);
            // A null result is the only not-found signal; it returns 404 without logging, while
            // exceptions from the lookup go to the 500 handler instead.
            if (data == null)
            {
                var notFound = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status404NotFound,
                    $"The provided C4 component type id '{id}' does not match with any of the existing types.");

                return NotFound(notFound);
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, data);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var error = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get C4 component type by id", ex);

            _logger.LogError(
                ex,
                "Uri: '{C4ComponentTypes_GetById_RequestUri}', {C4ComponentTypes_GetById_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                error.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, error);
        }
    }

    /// <summary>
    /// Check if a C4 component type name is available.
    /// </summary>
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [HttpGet("IsNameAvailable")]
    [HttpGet("{id:int}/IsNameAvailable")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<ApiCollection>> IsNameAvailable(
        string name,
        int? id = null)
    {
        try
        {
            // Blank or whitespace-only names are reported as unavailable without a repository
            // call, so the client gets a plain false rather than a validation error.
            if (string.IsNullOrWhiteSpace(name))
            {
                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, false));
            }

            // The name is trimmed first, so " Web App " is checked as "Web App". On the route
            // without an id, id stays null unless the query string supplies one, and it is
            // forwarded as is. The answer can go stale before a later Add or Edit, which is why
            // those actions still map duplicate-key SQL errors to 409.
            var available = await _repository.IsNameAvailableAsync(name.Trim(), id);
            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, available));
        }
        catch (Exception ex)
        {
            var error = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status500InternalServerError,
                "Could not determine if C4 component type name is available",
                ex);

            _logger.LogError(
                ex,
                "Uri: '{C4ComponentTypes_IsNameAvailable_RequestUri}', {C4ComponentTypes_IsNameAvailable_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                error.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, error);
        }
    }

    /// <summary>
    /// Create a new C4 component type.
    /// </summary>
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
            // Add, Edit and Delete use a different authorization policy from the read actions, and
            // the class-level policy applies as well, so a caller must satisfy both. Checks run in
            // a fixed order (payload, name, sort order, custom icon), and the first failure
            // returns 400 with a logged warning, so a body with a blank name and a negative sort
            // order reports only the missing name.
            if (data == null)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status400BadRequest,
                    "Payload is required.");

                _logger.LogWarning(
                    "Uri: '{C4ComponentTypes_Add_RequestUri}', Validation failed: payload was null.",
                    HttpContext.GetRequestUriString());

                return BadRequest(badRequest);
            }

            if (string.IsNullOrWhiteSpace(data.Name))
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status400BadRequest,
                    "Name is required");

                _logger.LogWarning(
                    "Uri: '{C4ComponentTypes_Add_RequestUri}', Validation failed: missing Name. IconSource={C4ComponentType_IconSource}, IconReference='{C4ComponentType_IconReference}'.",
                    HttpContext.GetRequestUriString(),
                    data.IconSource,
                    data.IconReference);

                return BadRequest(badRequest);
            }

            // Zero is allowed; only negative values such as -1 are rejected.
            if (data.SortOrder < 0)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status400BadRequest,
                    "Sort order must be zero or a positive number.");

                _logger.LogWarning(
                    "Uri: '{C4ComponentTypes_Add_RequestUri}', Validation failed: invalid SortOrder={C4ComponentType_SortOrder} for Name='{C4ComponentType_Name}'.",
                    HttpContext.GetRequestUriString(),
                    data.SortOrder,
                    data.Name);

                return BadRequest(badRequest);
            }

            // Only custom icons are checked; for any other IconSource, IconReference is passed on
            // without a check.
            if (data.IconSource == IconSourceType.Custom)
            {
                // IconReference must parse as a positive integer asset id: "42" passes, while "0",
                // "-3", "abc", an empty string or null all fail, because TryParse returns false or
                // the parsed value is not above zero.
                if (!int.TryParse(data.IconReference, out var assetId) || assetId <= 0)
                {
                    var invalidAssetId = ApiCollectionHelper.GetApiCollection(
                        StatusCodes.Status400BadRequest,
                        "For custom icons, IconReference must be a valid Custom IconAssetId. Upload/select a custom icon first.");

                    _logger.LogWarning(
                        "Uri: '{C4ComponentTypes_Add_RequestUri}', Validation failed: invalid custom IconReference='{C4ComponentType_IconReference}' for Name='{C4ComponentType_Name}'.",
                        HttpContext.GetRequestUriString(),
                        data.IconReference,
                        data.Name);

                    return BadRequest(invalidAssetId);
                }
            }

            // A new sequential GUID is generated for each write and handed to the repository along
            // with the entity.
            var correlationId = SequentialGuid.NewSequentialGuid();
            var inserted = await _repository.InsertAsync(data, correlationId);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, inserted);
            // The 201 response uses the collection's Href as the Location header and also returns
            // the collection as the body.
            return Created(apiCollection.Collection.Href, apiCollection);
        }
        catch (SqlException ex) when (ex.Number == 2601 || ex.Number == 2627)
        {
            // 2601 = UNIQUE INDEX violation, 2627 = UNIQUE KEY violation
            var conflict = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status409Conflict,
                "A component type with name '" + data.Name + "' already exists.");

            // The conflict message reads data.Name, which relies on the null check having returned
            // earlier, since only InsertAsync after it runs SQL. Duplicates are logged at warning
            // level, the same as validation failures.
            _logger.LogWarning(
                ex,
                "Uri: '{C4ComponentTypes_Add_RequestUri}', {C4ComponentTypes_Add_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                conflict.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status409Conflict, conflict);
        }
        catch (SqlException ex)
        {
            // Surface other SQL errors to the client as a 400.
            var badRequest = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status400BadRequest,
                $"Could not create component type '{data.Name}'. SQL error {ex.Number}: {ex.Message}");

            // Any other SQL error reaches this handler only after the duplicate-key filter above
            // fails, and it returns 400 with the SQL error number and message copied into the
            // response body. This handler has to stay below the filtered one, or the filtered one
            // would never be reached.
            _logger.LogWarning(
                ex,
                "Uri: '{C4ComponentTypes_Add_RequestUri}', {C4ComponentTypes_Add_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                badRequest.GetErrorMessageForLog());

            return BadRequest(badRequest);
        }
        catch (Exception ex)
        {
            // Non-SQL exceptions from any step become 500 and are logged at error level, unlike
            // the warning-level SQL cases above.
            var error = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status500InternalServerError,
                "Could not create the C4 component type",
                ex);

            _logger.LogError(
                ex,
                "Uri: '{C4ComponentTypes_Add_RequestUri}', {C4ComponentTypes_Add_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                error.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, error);
        }
    }

    /// <summary>
    /// Update a C4 component type (entire entity required).
    /// </summary>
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
            // The validation order differs from Add: after the payload check, the stored row is
            // looked up before any field is checked.
            if (data == null)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status400BadRequest,
                    "Payload is required.");

                _logger.LogWarning(
                    "Uri: '{C4ComponentTypes_Edit_RequestUri}', Validation failed: payload was null.",
                    HttpContext.GetRequestUriString());

                return BadRequest(badRequest);
            }

            // Because the existence check runs first, an unknown id returns 404 even when the body
            // would fail validation, and each update costs one extra read.
            var existing = await _repository.GetByIdAsync(id);
            if (existing == null)
            {
                var notFound = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status404NotFound,
                    $"The provided C4 component type id '{id}' does not match with any of the existing types.");

                return NotFound(notFound);
            }

            // The same sort-order and custom-icon rules as in Add apply here.
            if (data.SortOrder < 0)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status400BadRequest,
                    "Sort order must be zero or a positive number.");

                _logger.LogWarning(
                    "Uri: '{C4ComponentTypes_Edit_RequestUri}', Validation failed: invalid SortOrder={C4ComponentType_SortOrder} for TypeId={C4ComponentType_TypeId}, Name='{C4ComponentType_Name}'.",
                    HttpContext.GetRequestUriString(),
                    data.SortOrder,
                    id,
                    data.Name);

                return BadRequest(badRequest);
            }

            if (data.IconSource == IconSourceType.Custom)
            {
                if (!int.TryParse(data.IconReference, out var assetId) || assetId <= 0)
                {
                    var invalidAssetId = ApiCollectionHelper.GetApiCollection(
                        StatusCodes.Status400BadRequest,
                        "For custom icons, IconReference must be a valid Custom IconAssetId. Upload/select a custom icon first.");

                    _logger.LogWarning(
                        "Uri: '{C4ComponentTypes_Edit_RequestUri}', Validation failed: invalid custom IconReference='{C4ComponentType_IconReference}' for TypeId={C4ComponentType_TypeId}, Name='{C4ComponentType_Name}'.",
                        HttpContext.GetRequestUriString(),
                        data.IconReference,
                        id,
                        data.Name);

                    return BadRequest(invalidAssetId);
                }
            }

            // The route id overwrites whatever id the body carried, so PUT api/C4ComponentTypes/5
            // with a body id of 7 updates type 5.
            data.C4ComponentTypeId = id;
            var correlationId = SequentialGuid.NewSequentialGuid();
            // The entity returned by the repository, not the request body, is sent back with 200.
            var updated = await _repository.UpdateAsync(data, correlationId);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, updated);
            return Ok(apiCollection);
        }
        catch (SqlException ex) when (ex.Number == 2601 || ex.Number == 2627)
        {
            // data is non-null here because every SQL call in this try block comes after the null
            // check. Other SQL errors go to the next handler and return 400 with the SQL error
            // number and message.
            var conflict = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status409Conflict,
                "A component type with name '" + data.Name + "' already exists.");

            _logger.LogWarning(
                ex,
                "Uri: '{C4ComponentTypes_Edit_RequestUri}', {C4ComponentTypes_Edit_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                conflict.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status409Conflict, conflict);
        }
        catch (SqlException ex)
        {
            var badRequest = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status400BadRequest,
                $"Could not update component type '{data.Name}'. SQL error {ex.Number}: {ex.Message}");

            _logger.LogWarning(
                ex,
                "Uri: '{C4ComponentTypes_Edit_RequestUri}', {C4ComponentTypes_Edit_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                badRequest.GetErrorMessageForLog());

            return BadRequest(badRequest);
        }
        catch (Exception ex)
        {
            // Non-SQL exceptions from any step return 500; a SqlException from the existence
            // lookup lands in the 400 handler above instead.
            var error = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status500InternalServerError,
                "Could not update the C4 component type",
                ex);

            _logger.LogError(
                ex,
                "Uri: '{C4ComponentTypes_Edit_RequestUri}', {C4ComponentTypes_Edit_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                error.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, error);
        }
    }

    /// <summary>
    /// Delete a C4 component type (cannot delete built-in types).
    /// </summary>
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
            // The not-found and built-in refusals both return before any delete runs, and neither
            // one is logged.
            var existing = await _repository.GetByIdAsync(id);
            if (existing == null)
            {
                var notFound = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status404NotFound,
                    $"The provided C4 component type id '{id}' does not match with any of the existing types.");

                return NotFound(notFound);
            }

            // IsBuiltIn is read from the stored row, not from the request, so a built-in type
            // cannot be removed through this action; the refusal is a 400, distinct from the 409
            // used for referenced types.
            if (existing.IsBuiltIn)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(
                    StatusCodes.Status400BadRequest,
                    $"Cannot delete built-in component type '{existing.Name}' (TypeId: {id}).");

                return BadRequest(badRequest);
            }

            // A new correlation id is generated for this delete, as for inserts and updates.
            var correlationId = SequentialGuid.NewSequentialGuid();
            await _repository.DeleteAsync(id, correlationId);

            // Success returns 204 with no body, unlike the other actions, which wrap their result
            // in an ApiCollection.
            return NoContent();
        }
        catch (SqlException ex) when (ex.Number == 547)
        {
            // 547 = constraint violation (e.g. foreign key)
            var conflict = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status409Conflict,
                $"Cannot delete component type '{id}' because it is still referenced by other repository items. Remove the associations first.");

            // Error 547 reports a constraint conflict, such as rows that still reference this
            // type; it becomes 409 and a warning. There is no general SqlException handler here,
            // unlike in Add and Edit, so other SQL errors fall to the 500 handler below.
            _logger.LogWarning(
                ex,
                "Uri: '{C4ComponentTypes_Delete_RequestUri}', {C4ComponentTypes_Delete_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                conflict.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status409Conflict, conflict);
        }
        catch (Exception ex)
        {
            // Any other failure, including SQL errors other than 547, is wrapped with the
            // exception, logged at error level and returned as 500.
            var error = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status500InternalServerError,
                "Could not delete the C4 component type",
                ex);

            _logger.LogError(
                ex,
                "Uri: '{C4ComponentTypes_Delete_RequestUri}', {C4ComponentTypes_Delete_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                error.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, error);
        }
    }
}

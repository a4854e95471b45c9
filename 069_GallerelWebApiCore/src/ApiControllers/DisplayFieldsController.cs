/*
 * Serves read-only HTTP GET endpoints for display field definitions, delegating storage queries to
 * the display field manager and wrapping every result or error in an ApiCollection. List turns
 * either one explicit field type or the view type's flags into a list of field types through
 * GetDisplayFieldTypes. It then counts the matching rows, computes an unfiltered count through
 * UnfilteredCount, and fetches a page only when the pagination check accepts it.
 * GetByFieldIdAndType checks the requested type against MapReaderMayLoad and the administrator
 * flag before fetching, then applies known search field data types and may redact custom metadata.
 * Every action catches any exception, logs it with the request URI and returns a 500 collection.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
///     Controller that contains API endpoints for viewing and administering Display Fields.
/// </summary>
[ApiController]
[Route("api/DisplayFields")]
public class DisplayFieldsController : ControllerBase
{
    private readonly DisplayFieldManager _displayFieldManager;
    private readonly ILogger<DisplayFieldsController> _logger;
    private readonly MathematicalOperatorsManager _mathematicalOperatorsManager;
    private readonly ScopedSettings _scopedSettings;
    private readonly UserService _userService;

    /// <summary>
    ///     Constructor.
    /// </summary>
    public DisplayFieldsController(ILogger<DisplayFieldsController> logger, DisplayFieldManager displayFieldManager,
        MathematicalOperatorsManager mathematicalOperatorsManager, ScopedSettings scopedSettings, UserService userService)
    {
        _logger = logger;
        _displayFieldManager = displayFieldManager;
        _mathematicalOperatorsManager = mathematicalOperatorsManager;
        _scopedSettings = scopedSettings;
        _userService = userService;
    }

    /// <summary>
    /// Holds the same segment as the controller's route attribute, without its api prefix.
    /// </summary>
    internal static string RoutePrefix = "DisplayFields";

    /// <summary>
    ///     List all DisplayFields.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IEnumerable<DisplayField>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> List(DisplayFieldViewType viewType, bool? includeDeleted = null, int numberOfItems = 25,
        int page = 1, string filter = "", DisplayFieldType? displayFieldType = null, string orderBy = null)
    {
        try
        {
            // Get all inside ViewType parameter.
            var displayFieldTypes = new List<DisplayFieldType>();

            // An explicit type becomes the only type queried, and viewType's flags are then unused
            // for the query. UnfilteredCount below still resolves viewType and throws when it
            // yields no types, so an explicit type with an unrecognised viewType ends in the 500
            // branch.
            if (displayFieldType.HasValue)
            {
                displayFieldTypes.Add(displayFieldType.Value);
            }
            else
            {
                displayFieldTypes = GetDisplayFieldTypes(viewType);

                // An empty list means none of the AdministrationView, LogSearchView or LogCallView
                // flags is set, for example a viewType of 0.
                if (displayFieldTypes.Count == 0)
                {
                    var error = ApiCollectionHelper.GetApiCollection(400, "ViewType, Not a valid View Type");
                    return BadRequest(error);
                }
            }

            var items = new List<DisplayField>();
            var totalNumberOfItems = 0;
            var unfilteredNumberOfItems = 0;

            // A null or false includeDeleted both take the active-only branch below.
            if (includeDeleted.HasValue && includeDeleted.Value == true)
            {
                totalNumberOfItems = _displayFieldManager.CountAll(filter, displayFieldTypes);
                unfilteredNumberOfItems = UnfilteredCount(viewType, true, filter, displayFieldType, totalNumberOfItems);

                // When the helper rejects the requested page and size against the total, items
                // stays an empty list and the response is still 200 with both counts.
                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                {
                    items = _displayFieldManager.GetAll(numberOfItems, page, filter, displayFieldTypes, orderBy);
                }
            }
            else
            {
                totalNumberOfItems = _displayFieldManager.CountAllActive(filter, displayFieldTypes);
                unfilteredNumberOfItems = UnfilteredCount(viewType, false, filter, displayFieldType, totalNumberOfItems);

                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                {
                    items = _displayFieldManager.GetAllActive(numberOfItems, page, filter, displayFieldTypes, orderBy);
                }
            }

            // Pagination uses the filtered total, and the extra entry carries the count for the
            // whole view without filter or explicit type.
            var collection = ApiCollectionHelper.GetOkApiCollection(
                HttpContext, items, new Pagination(totalNumberOfItems, page, numberOfItems),
                new Dictionary<string, string> {{"X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString()}});
            return Ok(collection);
        }
        catch (Exception exception)
        {
            // The same error collection supplies both the 500 response body and the message
            // written to the log.
            var error = ApiCollectionHelper.GetApiCollection(500, "Could not get Display Fields", exception);
            _logger.LogError(exception, "Uri: '{DisplayFields_List_RequestUri}', {DisplayFields_List_ErrorMessage}",
                HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

            return StatusCode(500, error);
        }
    }

    /// <summary>
    ///     Get a specific DisplayField based on his Id.
    /// </summary>
    [HttpGet("{id:int}")]
    [ProducesResponseType(typeof(DisplayField), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Get([FromRoute] int id)
    {
        try
        {
            var item = _displayFieldManager.GetById(id);

            // GetById yields null for an unknown id, which maps to 404 rather than an exception.
            if (item == null)
            {
                var error = ApiCollectionHelper.GetApiCollection(404,
                    $"Not Found, The provided Display Field id '{id}' does not match with any of the existing Display Fields.");
                return NotFound(error);
            }

            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, item);

            return Ok(collection);
        }
        catch (Exception exception)
        {
            var error = ApiCollectionHelper.GetApiCollection(500, "Could not get Display Field", exception);
            _logger.LogError(exception, "Uri: '{DisplayFields_Get_RequestUri}', {DisplayFields_Get_ErrorMessage}",
                HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

            return StatusCode(500, error);
        }
    }

    /// <summary>
    ///     Get a Display Field by Field id and type.
    ///     Administrators may read any type; other users with map access may only read the types
    ///     allowed by <see cref="MapReaderMayLoad"/>. Custom MetaData is redacted for users
    ///     without permission to read it.
    /// </summary>
    /// <param name="fieldId">Field Id.</param>
    /// <param name="displayFieldType">Display Field type to look up.</param>
    [HttpGet("GetByFieldIdAndType")]
    [ProducesResponseType(typeof(DisplayField), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 403)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Maps")]
    public ActionResult<ApiCollection> GetByFieldIdAndType([FromQuery] int fieldId, [FromQuery] DisplayFieldType displayFieldType)
    {
        try
        {
            // Enforce allowed access before the database fetch.
            if (!MapReaderMayLoad(displayFieldType) && !_userService.CurrentUserIsAdministrator())
            {
                var error = ApiCollectionHelper.GetApiCollection(403, $"Forbidden. Only an Administrator may read a Display Field of type '{displayFieldType}'.");
                return StatusCode(403, error);
            }

            var item = _displayFieldManager.GetByFieldIdAndType(fieldId, displayFieldType);

            if (item == null)
            {
                var error = ApiCollectionHelper.GetApiCollection(404,
                    $"Not Found, The provided Field id '{fieldId}' and '{displayFieldType}' does not match with any of the existing Display Fields.");
                return NotFound(error);
            }

            // Runs for every found item, whatever its type, and before any redaction.
            _mathematicalOperatorsManager.ApplyKnownSearchFieldDataTypes(item);

            if (displayFieldType == DisplayFieldType.MapCustomMetaData)
            {
                // A missing Settings object or permission list becomes an empty list, so only the
                // administrator flag passed alongside it can still grant reading.
                var userPermissions = _scopedSettings.Settings?.UserPermissions ?? new List<Permission>();
                if (!MapTypePermissions.CanReadCustomMetaData(userPermissions, _userService.CurrentUserIsAdministrator()))
                {
                    // Redaction applies only to MapCustomMetaData, the one map type carrying
                    // custom metadata. MapMetaData is returned unredacted to any caller who passed
                    // the access check.
                    item.RedactCustomMetaData();
                }
            }

            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, item);
            return Ok(collection);
        }
        catch (Exception exception)
        {
            var error = ApiCollectionHelper.GetApiCollection(500, "Could not get Display Field", exception);
            _logger.LogError(exception, "Uri: '{DisplayFields_Get_RequestUri}', {DisplayFields_Get_ErrorMessage}",
                HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

            return StatusCode(500, error);
        }
    }

    /// <summary>
    ///     Display Field types that a non-Administrator map reader may load through
    ///     <see cref="GetByFieldIdAndType"/>.
    /// </summary>
    public static bool MapReaderMayLoad(DisplayFieldType displayFieldType)
    {
        // Exactly these two types pass; every other value, including any added to the enum later,
        // requires an administrator.
        return displayFieldType == DisplayFieldType.MapMetaData
               || displayFieldType == DisplayFieldType.MapCustomMetaData;
    }

    /// <summary>
    ///     Get all default DisplayFields.
    /// </summary>
    [HttpGet("Default")]
    [ProducesResponseType(typeof(IEnumerable<DisplayField>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Default(DisplayFieldViewType viewType)
    {
        try
        {
            // The returned list's Count feeds the pagination total below.
            var items = Other.DefaultDisplayFields(viewType, _displayFieldManager);

            // No pagination applies to the Default action, so count matches with items.
            var collection = ApiCollectionHelper.GetOkApiCollection(
                HttpContext, items, new Pagination(items.Count, -1, -1));
            return Ok(collection);
        }
        catch (Exception exception)
        {
            var error = ApiCollectionHelper.GetApiCollection(500, "Could not get Default Display Fields", exception);
            _logger.LogError(exception, "Uri: '{DisplayFields_Default_RequestUri}', {DisplayFields_Default_ErrorMessage}",
                HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

            return StatusCode(500, error);
        }
    }

    /// <summary>
    ///     Count of display fields unfiltered by pagination and filter string given viewType, includeDeleted flag, filter string, and displayfiedType.
    /// </summary>
    private int UnfilteredCount(DisplayFieldViewType viewType, bool includeDeleted, string filter, DisplayFieldType? displayFieldType, int totalNumberOfItems)
    {
        // The types come from viewType alone and ignore the explicit displayFieldType, so the
        // unfiltered count spans the whole view. The plain Exception thrown on an empty list is
        // caught by List and becomes a 500.
        var displayFieldTypes = GetDisplayFieldTypes(viewType);

        if (displayFieldTypes.Count == 0)
        {
            throw new Exception("Not a valid View Type");
        }

        var unfilteredCount = 0;
        // With no filter and no explicit type, the filtered total already covers the whole view,
        // so it is reused and a second query is avoided. For example, an empty filter and no type
        // with 40 active rows gives 40 for both counts. string.IsNullOrEmpty treats a
        // whitespace-only filter as a real filter.
        if (string.IsNullOrEmpty(filter) && !displayFieldType.HasValue)
        {
            unfilteredCount = totalNumberOfItems;
        }
        else
        {
            // The same count method is chosen as in List, so both numbers cover the same deleted
            // or active rows. For example, a filter matching 3 of 40 active rows gives a total of
            // 3 and an unfiltered count of 40.
            if (includeDeleted)
            {
                unfilteredCount = _displayFieldManager.CountAll(null, displayFieldTypes);
            }
            else
            {
                unfilteredCount = _displayFieldManager.CountAllActive(null, displayFieldTypes);
            }
        }

        return unfilteredCount;
    }

    private List<DisplayFieldType> GetDisplayFieldTypes(DisplayFieldViewType viewType)
    {
        // viewType is a flags value, so several branches can add types in one call.
        // AdministrationView alone gives Source, Address, CustomMetaData and Destination.
        // LogSearchView gives the last three of those, and LogCallView gives RawMessageHeaders and
        // Attachment. AdministrationView combined with LogCallView yields all six.
        var displayFieldTypes = new List<DisplayFieldType>();

        // Get all inside ViewType parameter by default.
        if (viewType.HasFlag(DisplayFieldViewType.AdministrationView))
        {
            displayFieldTypes.Add(DisplayFieldType.Source);
        }

        // Joining both flags in one condition adds Address, CustomMetaData and Destination once
        // even when AdministrationView and LogSearchView are both set, so the list holds no
        // duplicates.
        if (viewType.HasFlag(DisplayFieldViewType.AdministrationView) || viewType.HasFlag(DisplayFieldViewType.LogSearchView))
        {
            displayFieldTypes.Add(DisplayFieldType.Address);
            displayFieldTypes.Add(DisplayFieldType.CustomMetaData);
            displayFieldTypes.Add(DisplayFieldType.Destination);
        }

        if (viewType.HasFlag(DisplayFieldViewType.LogCallView))
        {
            displayFieldTypes.Add(DisplayFieldType.RawMessageHeaders);
            displayFieldTypes.Add(DisplayFieldType.Attachment);
        }

        return displayFieldTypes;
    }
}

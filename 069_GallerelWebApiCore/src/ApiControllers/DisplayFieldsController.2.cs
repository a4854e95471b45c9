/*
 * Serves display field records over HTTP: a paged and filtered list, lookups by id or by field id
 * and type, and the default fields for a view. A view type flag value is mapped to a list of
 * display field types, and the display field manager uses that list to count and fetch rows.
 * UnfilteredCount adds a second count, ignoring the text filter and any explicit type, which is
 * returned in a response header. Each action catches every exception, logs it with the request URI
 * and returns a 500 error collection.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Gallerel.WebApiCore.ApiControllers
{
  /// <summary>
  /// Search Fields Controller
  /// </summary>
  [ApiController]
  [Route("api/DisplayFields")]
  public class DisplayFieldsController : ControllerBase
  {
    private readonly ILogger<DisplayFieldsController> _logger;
    /// <summary>
    /// Manager used for all counts and lookups of display fields; the operators manager is used
    /// only by GetByFieldIdAndType.
    /// </summary>
    private readonly DisplayFieldManager _displayFieldManager;
    private readonly MathematicalOperatorsManager _mathematicalOperatorsManager;

    /// <summary>
    /// Search Fields Controller
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="displayFieldManager"></param>
    /// <param name="mathematicalOperatorsManager"></param>
    public DisplayFieldsController(
      ILogger<DisplayFieldsController> logger,
      DisplayFieldManager displayFieldManager,
      MathematicalOperatorsManager mathematicalOperatorsManager)
    {
      this._logger = logger;
      this._displayFieldManager = displayFieldManager;
      this._mathematicalOperatorsManager = mathematicalOperatorsManager;
    }

    /// <summary>
    /// Get Display Fields, search otherwise get all.
    /// GET: api/DisplayFields
    /// </summary>
    /// <returns>IEnumerable&lt;DisplayField&gt;</returns>
    [ProducesResponseType(typeof(IEnumerable<DisplayField>), (int)HttpStatusCode.OK)]
    [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
    [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
    [HttpGet]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> List(DisplayFieldViewType viewType, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", DisplayFieldType? displayFieldType = null, string orderBy = null)
    {
      try
      {
        var displayFieldTypes = new List<DisplayFieldType>();

        // An explicit type replaces the view type mapping for counting and fetching. The view type
        // is still mapped later in UnfilteredCount, and if it yields no types that method throws,
        // so the request ends with a 500.
        if (displayFieldType.HasValue)
        {
          displayFieldTypes.Add(displayFieldType.Value);
        }
        else
        {
          // For example, Search maps to four types (MessageDefinition, EndpointMetadata,
          // LogMetadata, TransportMdMetadata), while SearchWidget alone maps to the last three of
          // these.
          displayFieldTypes = this.GetDisplayFieldTypes(viewType);

          // A view type with none of the known flags maps to an empty list, so the response is a
          // 400 with no error list.
          if (displayFieldTypes.Count == 0)
          {
            var error = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, $"ViewType, Not a valid View Type", (List<Error>)null);
            return BadRequest(error);
          }
        }

        var displayFields = new List<DisplayField>();
        var totalNumberOfItems = 0;
        var unfilteredNumberOfItems = 0;
        // A null includeDeleted counts as false, so by default only active fields are counted and
        // returned.
        if (includeDeleted.HasValue && includeDeleted.Value)
        {
          totalNumberOfItems = this._displayFieldManager.CountAll(filter, displayFieldTypes);
          // The filtered total is passed in so UnfilteredCount can reuse it when there is neither
          // a filter nor an explicit type, which avoids a second count query.
          unfilteredNumberOfItems = this.UnfilteredCount(viewType: viewType, includeDeleted: true, filter, displayFieldType, totalNumberOfItems);

          // The page is fetched only when the helper accepts the total, size and page. Otherwise
          // displayFields stays an empty list, but both counts are still returned.
          if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
          {
            displayFields = this._displayFieldManager.GetAll(numberOfItems, page, filter, displayFieldTypes, orderBy);
          }
        }
        else
        {
          totalNumberOfItems = this._displayFieldManager.CountAllActive(filter, displayFieldTypes);
          unfilteredNumberOfItems = this.UnfilteredCount(viewType: viewType, includeDeleted: false, filter, displayFieldType, totalNumberOfItems);

          if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
          {
            displayFields = this._displayFieldManager.GetAllActive(numberOfItems, page, filter, displayFieldTypes, orderBy);
          }
        }

        // Pagination is built from the filtered total. The header carries the count without filter
        // or explicit type, so the two can differ: filter "abc" might give a total of 3 and a
        // header of 40.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, displayFields, new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string>() { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString() } });
        return Ok(apiCollection);
      }
      catch (System.Exception ex)
      {
        var error = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Could not get Display Fields", ex);

        _logger.LogError(ex, "Uri: '{DisplayFields_List_RequestUri}', {DisplayFields_List_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
        return StatusCode((int)HttpStatusCode.InternalServerError, error);
      }
    }

    /// <summary>
    /// Get Display Field by Id
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    [ProducesResponseType(typeof(DisplayField), (int)HttpStatusCode.OK)]
    [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
    [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
    [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
    [HttpGet("{id:int}")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Get(int id)
    {
      try
      {
        var displayField = this._displayFieldManager.GetById(id);

        // GetById returning null is the only path to a 404; any exception from the lookup becomes
        // a 500 instead.
        if (displayField == null)
        {
          var apiCollectionNotFound = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, $"Not Found, The provided Display Field id '{id}' does not match with any of the existing Display Fields.");

          return NotFound(apiCollectionNotFound);
        }

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, displayField);
        return Ok(apiCollection);
      }
      catch (System.Exception ex)
      {
        var error = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Could not get Display Field", ex);

        _logger.LogError(ex, $"Uri: '{{DisplayFields_Get_RequestUri}}', {{DisplayFields_Get_ErrorMessage}}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
        return StatusCode((int)HttpStatusCode.InternalServerError, error);
      }
    }

    /// <summary>
    /// Get Display Field by id and "type" (Log - LogMetadata or Endpoint - EndpointMetadata)
    /// </summary>
    /// <param name="fieldId"></param>
    /// <param name="displayFieldType"></param>
    /// <returns></returns>
    [ProducesResponseType(typeof(DisplayField), (int)HttpStatusCode.OK)]
    [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
    [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
    [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
    [HttpGet("GetByFieldIdAndType")]
    public ActionResult<ApiCollection> GetByFieldIdAndType(int fieldId, DisplayFieldType displayFieldType)
    {
      try
      {
        // Looks up by the field id within one display field type, which is a different key from
        // the record id used by Get.
        var displayField = this._displayFieldManager.GetByFieldIdAndType(fieldId, displayFieldType);

        if (displayField == null)
        {
          var apiCollectionNotFound = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, $"Not Found, The provided Field id '{fieldId}' and '{displayFieldType}' does not match with any of the existing Display Fields.");

          return NotFound(apiCollectionNotFound);
        }

        // Called on the found field before it is wrapped, so whatever it sets on the field is part
        // of the response; the Get action does not make this call.
        this._mathematicalOperatorsManager.ApplyKnownSearchFieldDataTypes(displayField);

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, displayField);
        return Ok(apiCollection);
      }
      catch (System.Exception ex)
      {
        var error = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Could not get Display Field", ex);

        // Reuses the same structured log property names as the Get action, so log entries from
        // both actions share keys.
        _logger.LogError(ex, $"Uri: '{{DisplayFields_Get_RequestUri}}', {{DisplayFields_Get_ErrorMessage}}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
        return StatusCode((int)HttpStatusCode.InternalServerError, error);
      }
    }

    /// <summary>
    /// Get Default Fields to display in Views
    /// </summary>
    /// <returns></returns>
    [ProducesResponseType(typeof(IEnumerable<DisplayField>), (int)HttpStatusCode.OK)]
    [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
    [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
    [HttpGet("Default")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Default(DisplayFieldViewType viewType)
    {
      try
      {
        // The defaults come from a shared helper that receives the manager, so this action does no
        // filtering or paging of its own.
        var displayFields = Gallerel.WebAPICore.Helpers.Other.DefaultDisplayFields(viewType, this._displayFieldManager);

        // The total is the list count, and -1 is passed for both page and page size instead of a
        // real page.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, displayFields, new Pagination((long)displayFields.Count, -1, -1));
        return Ok(apiCollection);
      }
      catch (System.Exception ex)
      {
        var error = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Could not get Default Display Fields", ex);

        _logger.LogError(ex, $"Uri: '{{DisplayFields_Default_RequestUri}}', {{DisplayFields_Default_ErrorMessage}}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
        return StatusCode((int)HttpStatusCode.InternalServerError, error);
      }
    }

    /// <summary>
    /// Counts fields for every type the view type maps to, with a null filter, ignoring any
    /// explicit displayFieldType. When an explicit type was given, this count can therefore cover
    /// more types than the total it is compared with. It respects includeDeleted so that the header
    /// matches the active-only or all-rows mode of the list.
    /// </summary>
    private int UnfilteredCount(DisplayFieldViewType viewType, bool includeDeleted, string filter, DisplayFieldType? displayFieldType, int totalNumberOfItems)
    {
      var displayFieldTypes = this.GetDisplayFieldTypes(viewType);

      if (displayFieldTypes.Count == 0)
      {
        // Thrown as a plain exception, not a 400, because callers reach this point inside their
        // try blocks; List turns it into a 500.
        throw new System.Exception($"Not a valid View Type");
      }

      var unfilteredNumberOfItems = 0;

      // Get unfiltered number of items
      if (string.IsNullOrEmpty(filter) && !displayFieldType.HasValue)
      {
        unfilteredNumberOfItems = totalNumberOfItems;
      }
      else if (includeDeleted)
      {
        unfilteredNumberOfItems = this._displayFieldManager.CountAll(filter: null, displayFieldTypes);
      }
      else
      {
        unfilteredNumberOfItems = this._displayFieldManager.CountAllActive(filter: null, displayFieldTypes);
      }

      return unfilteredNumberOfItems;
    }

    /// <summary>
    /// Each flag is tested separately, so combined flags build a union. Search together with
    /// LogEntryDisplayField gives six types. Search and SearchWidget share one OR check, so the
    /// three metadata types are added only once even when both are set. A value with none of these
    /// flags returns an empty list.
    /// </summary>
    private List<DisplayFieldType> GetDisplayFieldTypes(DisplayFieldViewType viewType)
    {
      var displayFieldTypes = new List<DisplayFieldType>();

      if (viewType.HasFlag(DisplayFieldViewType.Search))
      {
        displayFieldTypes.Add(DisplayFieldType.MessageDefinition);
      }

      if (viewType.HasFlag(DisplayFieldViewType.Search) || viewType.HasFlag(DisplayFieldViewType.SearchWidget))
      {
        displayFieldTypes.Add(DisplayFieldType.EndpointMetadata);
        displayFieldTypes.Add(DisplayFieldType.LogMetadata);
        displayFieldTypes.Add(DisplayFieldType.TransportMdMetadata);
      }

      if (viewType.HasFlag(DisplayFieldViewType.LogEntryDisplayField))
      {
        displayFieldTypes.Add(DisplayFieldType.LogEntryGenericField);
        displayFieldTypes.Add(DisplayFieldType.LogEntryMessageBodyTypeField);
      }

      return displayFieldTypes;
    }

    /// <summary>
    /// Static and not readonly, holding the same segment that follows "api/" in the Route
    /// attribute.
    /// </summary>
    internal static string RoutePrefix = "DisplayFields";
  }
}

/*
 * Exposes HTTP endpoints, all behind the "Administrator" policy, for managing alarms, their plugin
 * settings and the queue of pending alarms. Storage and business work goes to the injected
 * AlarmManager, and SystemParameterManager supplies system parameters. Every public action wraps
 * its work in try/catch, returns its result wrapped by ApiCollectionHelper, and on an exception
 * logs the request URI and returns 500. Actions that change data take an optional correlationId
 * and create a sequential GUID when it is absent. List relies on the private UnfilteredCount for a
 * response header, and SearchAlarmQueue relies on GetAlarmQueueMaxRetries. ExecuteTest forwards a
 * test run to a monitoring service that it finds through a system parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

using Error = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Microsoft.AspNetCore.Authorization;
using Gallerel.Libraries.SecretManagement;
using Newtonsoft.Json;
using System.Net.Http;
using Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.WebAPICore.ApiControllers
{
  /// <summary>
  /// A controller for Alarms
  /// </summary>
  [ApiController]
  [Route("api/Alarms")]
  public class AlarmsController : ControllerBase
  {
    /// <summary>
    /// Holds the same segment as the Route attribute on this class; it is static and internal, so
    /// other code in the assembly can read it.
    /// </summary>
    internal static string RoutePrefix = "Alarms";

    /// <summary>
    /// Carries out every alarm and alarm queue read and write made by this controller; the actions
    /// only validate input, shape responses and map outcomes to status codes.
    /// </summary>
    readonly AlarmManager _alarmManager;
    /// <summary>
    /// Read in only two places: ExecuteTest reads the product artifacts path, and
    /// GetAlarmQueueMaxRetries reads the alarm queue settings.
    /// </summary>
    readonly SystemParameterManager _systemParameterManager;
    private readonly ILogger<AlarmsController> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="AlarmsController"/> class.
    /// </summary>
    /// <param name="alarmManager">The alarm manager.</param>
    /// <param name="systemParameterManager">The system parameter manager.</param>
    /// <param name="logger">The logger.</param>
    public AlarmsController(AlarmManager alarmManager, SystemParameterManager systemParameterManager, ILogger<AlarmsController> logger)
    {
      // The dependencies are stored without checks, so a null one fails only when an action uses
      // it, and that action's catch turns the failure into a 500.
      _alarmManager = alarmManager;
      _systemParameterManager = systemParameterManager;
      _logger = logger;
    }

    #region Alarms
    /// <summary>
    /// Returns a list of Alarms. Use url parameters for filtering and ordering.
    /// </summary>
    /// <param name="includeDeleted">When null: only unhidden Alarms will be returned, when false only hidden Alarms are returned, when true both unhidden and hidden Alarms are returned</param>
    /// <param name="numberOfItems">Number of items to return</param>
    /// <param name="page">Page index</param>
    /// <param name="filter">String filter</param>
    /// <param name="orderBy">String OrderById</param>
    /// <param name="onlyDefaults">When true: only default Alarms will be returned, when false all Alarms are returned</param>
    /// <param name="monitorViewId">Int MonitorViewId</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized</response>   
    /// <response code="403">Forbidden</response>   
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json</returns>
    [HttpGet]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(IEnumerable<Alarm>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("")]
    public ActionResult<ApiCollection> List(bool includeDeleted = false, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null, bool onlyDefaults = false, int? monitorViewId = default)
    {
      // Failures while counting, paging or building the collection all land in the catch below and
      // produce a logged 500.
      try
      {
        // Starts empty, so when the page check below rejects the request, the response holds no
        // items but still carries the total and the unfiltered count.
        IList<Alarm> items = new List<Alarm>();
        // This total applies every criterion, including monitorViewId, and it drives the
        // Pagination sent back.
        var totalNumberOfAlarms = _alarmManager.CountAll(includeDeleted, filter, onlyDefaults, monitorViewId);
        // The base value passed in depends on monitorViewId. With a monitor view, a second count
        // without the text filter and without the view is passed, and it is returned as is only
        // when filter is empty. Without one, the filtered total is passed, and UnfilteredCount
        // recounts only when filter is non-empty. For example, with monitorViewId null and filter
        // "x", the count is redone with a null filter. In every case includeDeleted and
        // onlyDefaults still apply.
        var unfilteredCount = UnfilteredCount(includeDeleted, filter, onlyDefaults, monitorViewId.HasValue ? _alarmManager.CountAll(includeDeleted, null, onlyDefaults, null) : totalNumberOfAlarms);

        // The page is fetched only when the helper accepts this total, page size and page index
        // together, so a request past the end costs no GetAll call.
        if (ValidationHelper.ValidPaginationGetAll(totalNumberOfAlarms, numberOfItems, page))
          items = _alarmManager.GetAll(includeDeleted, numberOfItems, page, filter, orderBy, onlyDefaults, monitorViewId);

        // The extra header X-Unfiltered-Number-Of-Items sits beside the filtered total in
        // Pagination, so a client gets both counts from one response.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, items.ToList(), new Pagination(totalNumberOfAlarms, page, numberOfItems), new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() } });
        return Ok(apiCollection);
      }
      catch (Exception e)
      {
        // The label passed here and the exception become the error body; GetErrorMessageForLog
        // gives its text to the structured log entry, whose placeholder names are specific to this
        // action.
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
          "Get Alarms", e);
        _logger.LogError(e, "Uri: '{Alarms_List_RequestUri}', {Alarms_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());
        return StatusCode(500, apiCollectionError);
      }
    }

    /// <summary>
    /// Retrieves a list of MonitorViews indexed by Responsible Plugin Ids
    /// </summary>
    /// <param name="alarmIds">A list of Alarms plugin ids</param>
    /// <returns>A list of MonitorViews indexed by Responsible Plugin Ids</returns>
    [HttpGet]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(IEnumerable<Alarm>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("GetMonitorViewsByAlarmIds")]
    public ActionResult<ApiCollection> GetMonitorViewsByAlarmIds(string alarmIds)
    {
      try
      {
        // The helper turns the raw query value into integers, and the formats it accepts are
        // defined there.
        var alarmIntIds = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(alarmIds);
        var items = new List<KeyValuePair<int, List<MonitorView>>>();

        // When parsing gives null or no ids, the manager is never called and the caller receives
        // an empty collection with status 200.
        if (alarmIntIds != null && alarmIntIds.Count() > 0)
        {
          // The manager's result is keyed by alarm id, with that alarm's monitor views as each
          // value; HardDelete reads the same call by key.
          items = _alarmManager.GetMonitorViewsByAlarmPluginIds(alarmIntIds).ToList();
        }

        // All entries are reported as one page whose size equals the count. For example, three
        // entries give Pagination(3, 1, 3) and none give Pagination(0, 1, 0).
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, items, new Pagination(items.Count(), 1, items.Count()), null);
        return Ok(apiCollection);
      }
      catch (Exception e)
      {
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
          "GetMonitorViewsByAlarmIds", e);
        _logger.LogError(e, "Uri: '{Alarms_GetMonitorViewsByAlarmIds_RequestUri}', {Alarms_GetMonitorViewsByAlarmIds_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

        return StatusCode(500, apiCollectionError);
      }
    }


    /// <summary>
    /// Returns a single Alarm by id.
    /// </summary>
    /// <param name="id">Id to look for</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json</returns>
    [HttpGet]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(Alarm))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [ActionName("GetById")]
    public ActionResult<ApiCollection> Get(int id)
    {
      try
      {
        // Get, Edit, Restore and Delete pass true as the second argument and WithFields passes
        // false; what the flag changes is decided inside the manager.
        var item = _alarmManager.GetById(id, true);

        // A null result is reported as 404 with an explanatory body and is not logged, because
        // only exceptions reach the logger.
        if (item == null)
        {
          var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
              $"The provided Alarms id '{id}' does not match any of the existing Alarms.");

          return NotFound(notFoundApiCollection);
        }

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, item);
        return Ok(apiCollection);
      }
      catch (Exception e)
      {
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
          "Get Alarm", e);
        _logger.LogError(e, "Uri: '{Alarms_GetById_RequestUri}', {Alarms_GetById_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

        return StatusCode(500, apiCollectionError);
      }
    }


    /// <summary>
    /// Returns a single Alarm by id along with their settings schema.
    /// </summary>
    /// <param name="id">Id of the Alarm to look for</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized</response>   
    /// <response code="403">Forbidden</response>   
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json</returns>
    [HttpGet]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(Gallerel.Libraries.Model.Api.v1_0.FieldsValues))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/WithFields")]
    [ActionName("WithFields")]
    public ActionResult<ApiCollection> WithFields(int id)
    {
      try
      {
        // Passes false as the second argument, unlike Get; the alarm's SettingsSchema is read from
        // this result below.
        var item = _alarmManager.GetById(id, false);

        if (item == null)
        {
          var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
              $"The provided Alarms id '{id}' does not match any of the existing Alarms.");

          return NotFound(notFoundApiCollection);
        }

        // Sends the alarm as Values and its SettingsSchema as Fields in one object, so one
        // response carries both the data and the schema of its settings.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, new FieldsValues() { Values = item, Fields = item.SettingsSchema });
        return Ok(apiCollection);
      }
      catch (Exception e)
      {
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
          "Get Alarm with Fields", e);
        _logger.LogError(e, "Uri: '{Alarms_WithFields_RequestUri}', {Alarms_WithFields_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

        return StatusCode(500, apiCollectionError);
      }
    }
    #endregion

    #region Edit/Add/Delete/IsNameAvailable

    /// <summary>
    /// Updates an existing Alarm.
    /// </summary>
    /// <param name="id">Id of the Alarm to update</param>
    /// <param name="data">The data to be updated</param>
    /// <param name="correlationId">An identifier to track the request</param>
    /// <param name="_secretManager">Injected SecretManager</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="400">Bad Request</response>
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json result</returns>
    [HttpPut]
    [Route("{id:int}")]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(Alarm))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public ActionResult<ApiCollection> Edit(int id, [FromBody] Alarm data, [FromServices] SecretManager _secretManager, Guid? correlationId = null)
    {
      try
      {
        // The stored alarm is loaded before any validation. An unknown id therefore gets 404 even
        // when the body is invalid, and the stored copy is needed later when the alarm is a
        // default one.
        var existingData = _alarmManager.GetById(id, true);

        if (existingData == null)
        {
          var apiCollectionError =
              ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
              $"Not Found, The provided Alarm id '{id}' does not match any of the existing Alarms");
          return NotFound(apiCollectionError);
        }

        // The id from the URL replaces whatever AlarmId the body carried, before validation and
        // saving, so both act on the record named in the route.
        data.AlarmId = id;
        // When any validation errors come back, they are all returned in a 400 and nothing is
        // saved.
        var ValidationErrors = ValidationHelper.ValidateItem(data);

        if (ValidationErrors.Count > 0)
        {
          var ValidationApiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Edit Alarm", ValidationErrors);
          return BadRequest(ValidationApiCollectionError);
        }

        // One settings object serves both the parse and the rewrite below. The
        // AuthenticationConverter, built from the secret manager's encrypt and decrypt functions,
        // therefore takes part in both directions.
        var options = new JsonSerializerSettings()
        {
          Converters = new List<JsonConverter> {
              new AuthenticationConverter(_secretManager.EncryptAsync, _secretManager.DecryptAsync)
    }
        };

        // Only three plugin GUIDs get this treatment: the Settings JSON string is parsed into that
        // plugin's own model and serialized back. Alarms of any other plugin keep Settings exactly
        // as sent.
        if (data.Assembly.PluginGUID == PluginGuids.Email)
        {
          var settings = JsonConvert.DeserializeObject<Plugin.Alarm.Email.Models.SettingsModel>(data.Settings, options);
          data.Settings = JsonConvert.SerializeObject(settings, options);
        }
        else if (data.Assembly.PluginGUID == PluginGuids.EmailOptions)
        {
          var settings = JsonConvert.DeserializeObject<Plugin.Alarm.EmailOptions.Models.SettingsModel>(data.Settings, options);
          data.Settings = JsonConvert.SerializeObject(settings, options);
        }
        else if (data.Assembly.PluginGUID == PluginGuids.Webhook)
        {
          var settings = JsonConvert.DeserializeObject<Plugin.Alarm.Webhook.Models.SettingsModel>(data.Settings, options);
          data.Settings = JsonConvert.SerializeObject(settings, options);
        }

        // For a default alarm only eight request fields survive, namely Settings, Stylesheet,
        // AlarmTriggerType, MonitorViews, Recurrence, AllowRecurrence, Description and WebSite.
        // Every other field reverts to the stored copy, and both override flags are forced to
        // false. For example, a request that renames a default alarm and changes its Description
        // is saved with the old name and the new description.
        if (existingData.IsDefault)
        {
          // The request values are captured first because the assignment below points data at the
          // stored object, and the request object is no longer reachable after that.
          var currentSetting = data.Settings;
          var currentStylesheet = data.Stylesheet;
          var currentAlarmTriggerType = data.AlarmTriggerType;
          var currentMonitorViews = data.MonitorViews;
          var currentRecurrence = data.Recurrence;
          var currentAllowRecurrence = data.AllowRecurrence;
          var currentDescription = data.Description;
          var currentWebSite = data.WebSite;

          // From here on the stored alarm object itself is modified and saved, with the captured
          // request values copied onto it.
          data = existingData;
          data.AlarmId = id;
          data.OverrideMonitoringStateOptions = false;
          data.OverrideRecurrenceOptions = false;
          // This Settings value has already been through the plugin round trip above, not the raw
          // body text.
          data.Settings = currentSetting; // Move the calculated value
          data.Stylesheet = currentStylesheet;
          data.AlarmTriggerType = currentAlarmTriggerType;
          data.MonitorViews = currentMonitorViews;
          data.Recurrence = currentRecurrence;
          data.AllowRecurrence = currentAllowRecurrence;
          data.Description = currentDescription;
          data.WebSite = currentWebSite;
        }

        // Save's return value is sent back to the client, so the response reflects what the
        // manager stored.
        var result = _alarmManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);
        return (Ok(apiCollection));
      }
      catch (Exception e)
      {
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
          "Could not edit Alarm", e);
        // Unlike most actions here, the log takes the error message straight from
        // Collection.Error.Message rather than from GetErrorMessageForLog.
        _logger.LogError(e, "Uri: '{Alarms_Edit_RequestUri}', {Alarms_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.Collection.Error.Message);

        return StatusCode(500, apiCollectionError);
      }
    }

    /// <summary>
    /// Adds a new Alarm.
    /// </summary>
    /// <param name="data">The data to be added</param>
    /// <param name="correlationId">An identifier to track the request</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="400">Bad Request</response>
    /// <response code="400">Bad Request</response>
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json result</returns>
    [HttpPost]
    [Route("")]
    [ActionName("Add")]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(Alarm))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public ActionResult<ApiCollection> Add([FromBody] Alarm data, Guid? correlationId = null)
    {
      try
      {
        // Add and Edit both end in Save. Add, however, does no existence lookup, keeps the body's
        // AlarmId as given and skips the plugin settings round trip, so the validated body goes to
        // the manager unchanged.
        var ValidationErrors = ValidationHelper.ValidateItem(data);

        if (ValidationErrors.Count > 0)
        {
          var ValidationApiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Edit Alarm", ValidationErrors);
          return BadRequest(ValidationApiCollectionError);
        }

        // Without a correlationId from the caller, a fresh sequential GUID is generated for this
        // save.
        var result = _alarmManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);
        return (Ok(apiCollection));
      }
      catch (Exception e)
      {
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
          "Could not edit Alarm", e);
        _logger.LogError(e, "Uri: '{Alarms_Edit_RequestUri}', {Alarms_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

        return StatusCode(StatusCodes.Status500InternalServerError, apiCollectionError);
      }
    }

    /// <summary>
    /// Restores a deleted Alarm
    /// </summary>
    /// <param name="id">Id of the Alarm to restore</param>
    /// <param name="correlationId">An identifier to track the request</param>
    /// <param name="userAccessHelper">Injected UserAccessHelper</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json</returns>
    [HttpPut]
    [Route("{id:int}/Restore")]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = null, [FromServices] Libraries.Authorization.Helpers.UserAccessHelper userAccessHelper = null)
    {
      try
      {
        // The alarm must exist before a restore is attempted; otherwise the caller gets 404 and
        // the manager is not called.
        Alarm item = _alarmManager.GetById(id, true);

        if (item == null)
        {
          var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
              $"Not Found, The provided Alarm id '{id}' does not match any of the existing Alarms");
          return NotFound(notFoundApiCollection);
        }

        // An alarm of the Email plugin is refused while the authentication type is OpenIdAuth. The
        // refusal comes back as status 500 with an explanation, and Restore is never called.
        if (item != null && item.Assembly.PluginGUID == PluginGuids.Email && userAccessHelper.GetAuthenticationType() ==
            Libraries.Authorization.Authentication.GallerelAuthenticationType.OpenIdAuth)
        {
          var badRequestApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
            $"Unable to restore Alarm with Id {id} because the Alarm is of type 'Email' and that Alarm type is not supported when using OpenId Authentication.");
          return StatusCode(500, badRequestApiCollection);
        }

        // Restore is called with the id only; the response body is the text of
        // ActionStatus.Restored, not the alarm.
        _alarmManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Restored.ToString());
        return Ok(apiCollection);
      }
      catch (Exception e)
      {
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
          $"Unable to restore Alarm with Id: {id}", e);
        _logger.LogError(e, "Uri: '{Alarms_Restore_RequestUri}', {Alarms_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

        return StatusCode(500, apiCollectionError);
      }
    }

    /// <summary>
    /// Hides an Alarm
    /// </summary>
    /// <param name="id">Id of the Alarm to be deleted</param>
    /// <param name="correlationId">An identifier to track the request</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json</returns>
    [HttpDelete]
    [Route("{id:int}")]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = null)
    {
      try
      {
        // The lookup comes first so that an unknown id gives 404 before the default check.
        var item = _alarmManager.GetById(id, true);

        if (item == null)
        {
          var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
              $"Not Found, The provided Alarm id '{id}' does not match any of the existing Alarms");
          return NotFound(notFoundApiCollection);
        }

        // A default alarm cannot be deleted here; the HTTP status returned is 403, and the manager
        // is not called.
        if (item != null && item.IsDefault)
        {
          var badRequestApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
              $"Unable to delete Alarm with id {id} because the default Alarms can't be deleted.");
          return StatusCode(403, badRequestApiCollection);
        }

        // Unlike Restore and HardDelete, which pass only the id, this call passes the whole loaded
        // alarm to the manager.
        _alarmManager.Delete(item, correlationId ?? SequentialGuid.NewSequentialGuid());

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());
        return Ok(apiCollection);
      }
      catch (Exception e)
      {
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
          $"Unable to delete the Alarm with Id: {id}", e);
        _logger.LogError(e, "Uri: '{Alarms_Delete_RequestUri}', {Alarms_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

        return StatusCode(500, apiCollectionError);
      }
    }

    /// <summary>
    /// Hard deletes an Alarm
    /// </summary>
    /// <param name="id">Id of the Alarm to be hard deleted</param>
    /// <param name="correlationId">An identifier to track the request</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json</returns>
    [HttpDelete]
    [Route("{id:int}/HardDelete")]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public ActionResult<ApiCollection> HardDelete(int id, Guid? correlationId = null)
    {
      try
      {
        // Check if default Alarm plugin.
        if (id >= 1 && id <= 4)
        {
          // The id range is tested before anything is loaded, so ids 1 through 4 inclusive are
          // refused with HTTP 403 whether or not they exist. For example, id 4 is refused and id 5
          // moves on to the link check. Delete, by contrast, checks IsDefault.
          var badRequestApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
              $"Unable to delete Alarm with id {id} because the default Alarms can't be deleted.");
          return StatusCode(403, badRequestApiCollection);
        }

        // Reuses the batch lookup with a single id, so the result holds at most the entry for this
        // alarm.
        var monitorViews = _alarmManager.GetMonitorViewsByAlarmPluginIds(new List<int> { id });

        // The key is tested first, so the indexer is read only for an id present in the result. An
        // absent key or an empty list both let the hard delete go ahead, and any linked monitor
        // view blocks it with 403.
        if (monitorViews.ContainsKey(id) && monitorViews[id].Count() > 0)
        {
          var badRequestApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
              $"Unable to delete Alarm with id {id} because that Alarm is currently linked to one or more Monitor Views.");
          return StatusCode(403, badRequestApiCollection);
        }

        // No lookup precedes this call, so what happens for an id that does not exist is decided
        // by the manager; an exception it throws becomes a 500.
        _alarmManager.HardDelete(id, correlationId ?? SequentialGuid.NewSequentialGuid());

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());
        return Ok(apiCollection);
      }
      catch (Exception e)
      {
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
          $"Unable to hard delete the Alarm with Id: {id}", e);
        // Logs under the same placeholder names as Delete, so a log search on those names returns
        // entries from both actions.
        _logger.LogError(e, "Uri: '{Alarms_Delete_RequestUri}', {Alarms_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

        return StatusCode(500, apiCollectionError);
      }
    }

    /// <summary>
    /// Returns a boolean that shows that the provided Name is available or not
    /// </summary>
    /// <param name="name">Name</param>
    /// <param name="id">The id of the existing Alarm</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="400">Bad Request</response>
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json</returns>
    [HttpGet]
    [Route("IsNameAvailable")]
    [Route("{id:int}/IsNameAvailable")]
    [ActionName("IsNameAvailable")]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
    {
      // Two routes reach this action. id comes from the path on the second route and is null on
      // the first, and it is passed to the manager unchanged.
      try
      {
        // Only null or zero-length names are rejected with 400; a name of only whitespace is
        // passed on to the manager.
        if (name == null || name.Length == 0)
        {
          var badRequestApiCollection =
            ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest,
            $"Bad Request, name must be set");
          return BadRequest(badRequestApiCollection);
        }

        // The manager's boolean answer is returned directly as the collection's content.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, _alarmManager.IsNameAvailable(name, id));
        return Ok(apiCollection);
      }
      catch (Exception e)
      {
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
          "Could not perform the unique check by Alarm name", e);
        _logger.LogError(e, "Uri: '{Alarms_IsNameAvailable_RequestUri}', {Alarms_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.Collection.Error.Message);

        return StatusCode(500, apiCollectionError);
      }
    }
    #endregion

    #region Plugin_Settings

    /// <summary>
    /// Retrieves an Alarm configuration (settings and settings schema) in default state for the provided Plugin guid.
    /// </summary>
    /// <param name="guid">The specified Plugin guid</param>
    /// <response code="200">Collection_Json containing ISettings and ISettingsSchema</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="400">Bad Request</response>
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json</returns>
    [HttpGet]
    [Route("{guid:guid}/GetDefaultConfiguration")]
    [ActionName("GetDefaultConfiguration")]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public ActionResult<ApiCollection> GetDefaultConfiguration(Guid guid)
    {
      try
      {
        // Searches the default plugins list for the first entry whose assembly GUID matches; if
        // several match, the first one wins, and if none match the result is null and leads to the
        // 404 below.
        var correspondingPlugin = _alarmManager.GetDefaultPlugins(true).FirstOrDefault(a => a.Assembly.PluginGUID == guid);

        if (correspondingPlugin != null)
        {
          // The anonymous object sends the whole plugin under "plugin" together with Settings and
          // SettingsSchema as separate members, which take their names from the properties they
          // copy.
          var apiCollection = ApiCollectionHelper
            .GetOkApiCollection(HttpContext, new { plugin = correspondingPlugin, correspondingPlugin.Settings, correspondingPlugin.SettingsSchema });
          return Ok(apiCollection);
        }

        var notfoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
          $"The provided Alarm GUID '{guid}' does not match any of the default Alarms.");

        return NotFound(notfoundApiCollection);
      }
      catch (Exception e)
      {
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "An error occurred while getting a default alarm configuration by guid", e);
        _logger.LogError(e, "Uri: '{Alarms_GetDefaultConfiguration_RequestUri}', {Alarms_GetDefaultConfiguration_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.Collection.Error.Message);
        return StatusCode(500, apiCollectionError);
      }
    }

    /// <summary>
    /// Executes/Tests an Alarm
    /// </summary>
    /// <param name="id">The Id of the Alarm to be updated</param>
    /// <param name="data">The Alarm model</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="400">Bad Request</response>
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json result</returns>
    [HttpPost]
    [Route("{id:int}/ExecuteTest")]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(IEnumerable<SearchFieldExpressionType>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public async Task<ActionResult<ApiCollection>> ExecuteTest(int id, [FromBody] TestAlarm data, [FromServices] IHttpClientFactory httpClientFactory)
    {
      try
      {
        // Only the nested alarm in the request body is validated; any errors return 400 before the
        // monitoring service is contacted.
        var validationResult = ValidationHelper.ValidateItem(data.alarm);

        if (validationResult.Count > 0)
        {
          var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Execute Test Alarm, Input error(s)", validationResult);
          return BadRequest(apiCollectionError);
        }

        // The product artifacts parameter holds a JSON value, and the monitoring service's
        // artifact is taken from it. The connection manager below uses that value to reach the
        // service.
        var param = _systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath);
        var applicationArtifactPath = param.Value.GetArtifactFromJsonString(ArtifactTypes.MonitoringService);

        var apiConnectionMonitoring = new ApiConnectionManagerCore(httpClientFactory, applicationArtifactPath);
        // The service is probed first. When the probe reports it is not alive, the method skips
        // the post and returns the 400 at the end.
        var isAlive = await apiConnectionMonitoring.IsAlive();

        ApiResponseCore response;

        if (isAlive)
        {
          // The whole TestAlarm body is forwarded to the service's ExecuteTest action.
          response = await apiConnectionMonitoring.PostAction("ExecuteTest", data);

          // The service answers in the same collection format. A body that deserializes to null
          // leaves responseData null, and the null-conditional reads below then give a 200 with a
          // null result.
          var responseData = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiCollection>(response.Body);

          // An error reported by the service is passed back inside a 500, keeping the service's
          // own error object.
          if (responseData?.Collection.Error != null)
          {
            var result = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Execute Test Alarm, Error from Monitoring Service", new List<Error>(1) { responseData.Collection.Error });
            return StatusCode(500, result);
          }

          // The service's content is read as a string and returned as a single item, with
          // Pagination(1, 1, 1).
          var tempResult = responseData?.ToObject<string>();
          var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, tempResult, new Pagination(1, 1, 1));
          return Ok(apiResult);
        }

        var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Execute Test Alarm, Monitoring Service is not available. To perform plugin tests; The Monitoring Service must be started");
        return BadRequest(notFoundApiCollection);
      }
      catch (Exception e)
      {
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Unable to execute the Test for an Alarm", e);
        _logger.LogError(e, "Uri: '{Alarms_ExecuteTest_RequestUri}', {Alarms_ExecuteTest_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());
        return StatusCode(500, apiCollectionError);
      }
    }

    #endregion

    #region AlarmQueue Helpers

    /// <summary>
    /// Decides the value List sends in the unfiltered count header, using the last argument as the
    /// fallback. With an empty or null filter, that fallback is returned as is. Otherwise the
    /// alarms are counted again with no text filter and no monitor view, while includeDeleted and
    /// onlyDefaults still apply. For example, filter "abc" with 40 matches out of 100 returns 100.
    /// </summary>
    private int UnfilteredCount(bool includeDeleted, string filter, bool onlyDefaults, int totalNumberOfAlarms)
    {
      int unfilteredCount;

      if (string.IsNullOrEmpty(filter))
      {
        unfilteredCount = totalNumberOfAlarms;
      }
      else
      {
        unfilteredCount = _alarmManager.CountAll(includeDeleted, null, onlyDefaults, null);
      }

      return unfilteredCount;
    }

    /// <summary>
    /// Returns a list of Alarm Queues. Use url parameters for filtering and ordering.
    /// </summary>
    /// <param name="numberOfItems">Number of items to return</param>
    /// <param name="page">Page index</param>
    /// <param name="filter">String filter</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized</response>   
    /// <response code="403">Forbidden</response>   
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json</returns>
    [HttpGet]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(IEnumerable<Alarm>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("SearchAlarmQueue")]
    public ActionResult<ApiCollection> SearchAlarmQueue(int numberOfItems = 25, int page = 1, string filter = "")
    {
      try
      {
        // The filtered count, the count with an empty filter and the requested page come from
        // three separate manager calls. Unlike List, no pagination check is made, so the page is
        // always requested.
        var totalNumberOfAlarmQueues = _alarmManager.CountAlarmQueue(filter);
        var unfilteredCount = _alarmManager.CountAlarmQueue("");
        var alarmQueues = _alarmManager.SelectAlarmQueue(numberOfItems, page, filter);

        // The retry limit comes from system parameters on every request; if it cannot be read, a
        // default value is used.
        int maxRetries = GetAlarmQueueMaxRetries();
        // Two extra headers are added: the unfiltered queue size and the maximum retry count, so a
        // client can relate each entry's retries to the limit.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, alarmQueues.ToList(), new Pagination(totalNumberOfAlarmQueues, page, numberOfItems), new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() }, { "X-Alarm-Queue-Max-Retries", maxRetries.ToString() } });
        return Ok(apiCollection);
      }
      catch (Exception e)
      {
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
          "Get Alarm Queue", e);
        _logger.LogError(e, "Uri: '{Alarms_SearchAlarmQueue_RequestUri}', {Alarms_SearchAlarmQueue_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

        return StatusCode(500, apiCollectionError);
      }
    }

    /// <summary>
    /// Deletes an Alarm Queue
    /// </summary>
    /// <param name="id">Id of the Alarm Queue to be deleted</param>
    /// <param name="correlationId">An identifier to track the request</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json</returns>
    [HttpDelete]
    [Route("DeleteAlarmQueue/{id}")]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public ActionResult<ApiCollection> DeleteAlarmQueue(int id, Guid? correlationId = null)
    {
      try
      {
        // The single id is wrapped in a one-element list because the manager removes queued alarms
        // in batches. The response is true whenever the call returns without throwing.
        _alarmManager.RemoveQueuedAlarms(new(1) { id }, correlationId ?? SequentialGuid.NewSequentialGuid());

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);
        return Ok(apiCollection);
      }
      catch (Exception e)
      {
        // The exception is not put into the response body; its details appear only in the log
        // entry below.
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to delete Alarm Queue with Id: {id}");
        _logger.LogError(e, "Uri: '{Alarms_DeleteAlarmQueue_RequestUri}', {Alarms_DeleteAlarmQueue_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

        return StatusCode(500, apiCollectionError);
      }
    }

    /// <summary>
    /// Reads the alarm queue settings parameter and returns its MaxRetries. A missing parameter
    /// gives a null value to FromJsonOrDefault. Any exception is logged as a warning, and the retry
    /// limit of a newly constructed AlarmQueueSettings is returned instead, so SearchAlarmQueue
    /// never fails because of this setting.
    /// </summary>
    private int GetAlarmQueueMaxRetries()
    {
      try
      {
        var parameter = _systemParameterManager.GetByKey(SystemParameterKeys.AlarmQueueSettings);
        return AlarmQueueSettings.FromJsonOrDefault(parameter?.Value).MaxRetries;
      }
      catch (Exception e)
      {
        _logger.LogWarning(e, "Failed to read the '{Key}' System Parameter. Falling back to the default alarm queue settings.", SystemParameterKeys.AlarmQueueSettings);
        return new AlarmQueueSettings().MaxRetries;
      }
    }

    /// <summary>
    /// Resets the retry counter for a specific Alarm Queue
    /// </summary>
    /// <param name="id">Id of the Alarm Queue to reset</param>
    /// <param name="correlationId">An identifier to track the request</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json</returns>
    [HttpPut]
    [Route("ResetAlarmQueueRetries/{id}")]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public ActionResult<ApiCollection> ResetAlarmQueueRetries(int id, Guid? correlationId = null)
    {
      try
      {
        // The single id goes through the batch reset in a one-element list; true is returned
        // whenever the call does not throw.
        _alarmManager.ResetQueuedAlarmRetries(new(1) { id }, correlationId ?? SequentialGuid.NewSequentialGuid());

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);
        return Ok(apiCollection);
      }
      catch (Exception e)
      {
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to reset the retry counter for Alarm Queue with Id: {id}");
        _logger.LogError(e, "Uri: '{Alarms_ResetAlarmQueueRetries_RequestUri}', {Alarms_ResetAlarmQueueRetries_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

        return StatusCode(500, apiCollectionError);
      }
    }

    /// <summary>
    /// Resets the retry counter for all Alarm Queues
    /// </summary>
    /// <param name="correlationId">An identifier to track the request</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json</returns>
    [HttpPut]
    [Route("ResetAllAlarmQueueRetries")]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public ActionResult<ApiCollection> ResetAllAlarmQueueRetries(Guid? correlationId = null)
    {
      try
      {
        // Resets retries across the whole queue in one manager call, with no ids or filter passed.
        _alarmManager.ResetAllQueuedAlarmRetries(correlationId ?? SequentialGuid.NewSequentialGuid());

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);
        return Ok(apiCollection);
      }
      catch (Exception e)
      {
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to reset the retry counter for the Alarm Queue");
        _logger.LogError(e, "Uri: '{Alarms_ResetAllAlarmQueueRetries_RequestUri}', {Alarms_ResetAllAlarmQueueRetries_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

        return StatusCode(500, apiCollectionError);
      }
    }

    /// <summary>
    /// Purge the Alarm Queue
    /// </summary>
    /// <param name="correlationId">An identifier to track the request</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="500">Internal Server Error</response>
    /// <returns>Collection_Json</returns>
    [HttpDelete]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("PurgeAlarmQueue")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> PurgeAlarmQueue(Guid? correlationId = null)
    {
      try
      {
        // Empties the queue in one manager call; the response is true whenever the call returns
        // without throwing.
        _alarmManager.PurgeQueuedAlarms(correlationId ?? SequentialGuid.NewSequentialGuid());

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);
        return Ok(apiCollection);
      }
      catch (Exception e)
      {
        var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to purge Alarm Queue");
        _logger.LogError(e, "Uri: '{Alarms_PurgeAlarmQueue_RequestUri}', {Alarms_PurgeAlarmQueue_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

        return StatusCode(500, apiCollectionError);
      }
    }

    #endregion
  }
}

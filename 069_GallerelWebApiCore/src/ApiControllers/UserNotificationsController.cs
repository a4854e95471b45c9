/*
 * Exposes HTTP endpoints over stored user notifications. Administrators can page through, add,
 * edit, deactivate, soft-delete and restore them, while any authenticated user can fetch one by id
 * or a set matched to monitor views, subject to role checks. Every action hands storage to
 * UserNotificationManager, wraps its answer in a Collection+Json envelope through
 * ApiCollectionHelper, and turns any exception into a logged 500 response. Reads by monitor view
 * go through the shared IAppCache with a ten-second lifetime, keyed by the query and the caller's
 * roles. Writes that reach the store then call ClearCache, which drops cached entries whose keys
 * match a pattern built from RoutePrefix.
 */
namespace Gallerel.WebApiCore.ApiControllers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Base.Time;
using Gallerel.WebAPICore.Helpers;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using LazyCache;

/// <summary>
/// Access is split by policy: List and every write need the Administrator policy, while Get and
/// GetByMonitorViews need only an authenticated caller and filter by role themselves. Each action
/// has the same shape: look up, validate, call the manager, clear the cache after writes, and catch
/// everything into a 500 whose log line carries the request URI.
/// </summary>
[ApiController]
[Route("api/" + RoutePrefix)]
public class UserNotificationsController(ILogger<UserNotificationsController> logger,
    IAppCache cache,
    UserNotificationManager userNotificationManager,
    PermissionsService permissionsService,
    UserService userService): ControllerBase
{
    /// <summary>
    /// Used both by the route template and by the regex in ClearCache, so changing it moves the
    /// URLs and also changes which cache keys are purged.
    /// </summary>
    internal const string RoutePrefix = "UserNotifications";

    /// <summary>
    /// These fields hold the services passed to the primary constructor. The controller keeps no
    /// other state, so each request works only through these services and the shared cache.
    /// </summary>
    readonly ILogger<UserNotificationsController> _logger = logger;
    readonly IAppCache _cache = cache;
    readonly UserNotificationManager _userNotificationManager = userNotificationManager;
    readonly PermissionsService _permissionsService = permissionsService;
    readonly UserService _userService = userService;

    /// <summary>
    /// Gets User Notification List
    /// </summary>
    /// <param name="includeInactive">True if All, including Inactive Notifications should be returned.</param>
    /// <param name="numberOfItems">Number of Items to retrieve (used for pagination).</param>
    /// <param name="page">Page number to retrieve (used for pagination).</param>
    /// <param name="filter">Part of text of any field of any item to filter the returned items by</param>
    /// <param name="includeDeleted">True if All, including Deleted Notifications should be returned.</param>
    /// <returns>Collection+Json object with <see cref="UserNotification"/> array(s).</returns>
    [ProducesResponseType(200, Type = typeof(IEnumerable<UserNotification>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> List(bool? includeInactive = null, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
    {
        // Counts first with the same inactive, deleted and filter arguments as the page query, so
        // the total in Pagination describes the same set the page is cut from.
        try
        {
            var result = new List<UserNotification>();

            // Include Inactive Items?
            var includeInactiveItems = includeInactive.GetValueOrDefault();

            // Include Deleted Items?
            var includeDeletedItems = includeDeleted.GetValueOrDefault();

            // Count all
            var count = _userNotificationManager.CountAll(includeInactiveItems, includeDeletedItems, filter);

            // When the helper rejects this mix of count, page size and page, no page is fetched.
            // The response then holds an empty list but still reports the full count.
            if (ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                result = _userNotificationManager.GetAll(includeInactiveItems, includeDeletedItems, numberOfItems, page, filter, null, orderBy);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, result, new Pagination(count, page, numberOfItems));

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            // Any failure ends here, including one while counting. The exception goes into the
            // error envelope, and the log records the request URI.
            var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to get the List of User Notifications with specified query parameters", ex);

            _logger.LogError(ex, "Uri: '{UserNotifications_List_RequestUri}', {UserNotifications_List_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResult.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorResult);
        }
    }

    /// <summary>
    /// Gets User Notification specified by id.
    /// </summary>
    /// <param name="id">The User Notification id to retrieve.</param>
    /// <returns>Collection+Json object with User Notification object.</returns>
    [ProducesResponseType(200, Type = typeof(UserNotification))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet("{id:int}")]
    [ActionName("GetById")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> Get(int id)
    {
        try
        {
            var result = _userNotificationManager.GetById(id);

            // && binds tighter than ||, so this reads as "missing, or deleted and the caller is
            // not an administrator". Non-administrators get the same 404 for a deleted
            // notification as for an unknown id, while administrators still receive deleted ones.
            if (result == null || result.IsDeleted == true && !_userService.CurrentUserIsAdministrator())
            {
                var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided User Notification id '{id}' does not match with any of the existing User Notifications");

                return NotFound(errorResult);
            }

            // Authorized?
            // Is it Global?
            if (_userService.CurrentUserIsAdministrator() || result.IsGlobal)
            {
                // Administrators and global notifications skip the role check entirely.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, result);

                return Ok(apiCollection);
            }

            // Is it Targeted?
            if (result.Roles.Count == 0)
            {
                // A notification that is neither global nor tied to any role can be read only by
                // administrators; everyone else gets 401 rather than 404.
                var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status401Unauthorized, $"You are not Authorized to view this User Notification");

                return Unauthorized(errorResult);
            }

            // Has current user required Roles?
            var currentUser = _userService.GetCurrentUser();

            // Will return items in Parameter 1 present in Parameter 2
            var roleIntersection = currentUser.Roles.Intersect(result.Roles, new Role_Id_Comparer()).ToList();

            // One shared role is enough, with roles matched by Role_Id_Comparer. For example, a
            // user holding roles 2 and 7 can read a notification targeted at roles 7 and 9.
            if (roleIntersection.Count > 0)
            {
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, result);

                return Ok(apiCollection);
            }

            // Current user not authorized for specified id
            var errorResult401 = ApiCollectionHelper.GetApiCollection(StatusCodes.Status401Unauthorized, $"Unauthorized, You are not Authorized to view this User Notification");

            // Reached only when the user shares no role with the notification's target list.
            return Unauthorized(errorResult401);
        }
        catch (Exception ex)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to get User Notification with id '{id}'", ex);

            _logger.LogError(ex, "Uri: '{UserNotifications_GetById_RequestUri}', {UserNotifications_GetById_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResult.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorResult);
        }
    }

    /// <summary>
    /// Gets User Notification(s) specified by matching Monitor View.
    /// </summary>
    /// <param name="ids">The Monitor Views ids to match User Notifications for.</param>
    /// <param name="onlyMaintenanceMode">If true, restrict to user notifications with IsMaintenanceMode=true.</param>
    /// <param name="startsBefore">If set, only return notifications whose StartDate is on or before this UTC time (used to align Actuator snapshot pill with Notifications maintenance icon and same values as evaluator input).</param>
    /// <returns>Collection+Json object with a List of User Notification object(s).</returns>
    [ProducesResponseType(200, Type = typeof(List<UserNotification>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet("GetByMonitorViews")] // GetByMonitorViews?ids=1,2,3
    [ActionName("GetByMonitorViews")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetByMonitorViews(string ids = null, bool onlyMaintenanceMode = false, DateTime? startsBefore = null)
    {
        User currentUser;

        try
        {
            // The conversion happens before the cache key is built, so the key and the filter both
            // use the UTC form. ToUniversalTime treats a value of unspecified kind as server-local
            // time and leaves a UTC value unchanged.
            if (startsBefore.HasValue)
                startsBefore = startsBefore.Value.ToUniversalTime();

            currentUser = _userService.GetCurrentUser();
            // The key varies with everything that changes the answer: the raw id text, the
            // maintenance flag, the time bound and, for non-administrators, their role id list.
            // Administrators add an empty role part and so all share entries. For example, an
            // administrator asking ids=1,2 with no bound joins "1,2", "False", null and "" into
            // 1,2_False__, because String.Join writes null as empty. "1,2" and "2,1" get separate
            // entries.
            var paramsArray = new string[] { ids?.ToString(), onlyMaintenanceMode.ToString(), startsBefore?.ToString(), _userService.CurrentUserIsAdministrator() ? "" : Other.GetRoleIdList(currentUser) };
            var paramsHash = String.Join("_", paramsArray);

            // GetOrAdd runs the query only on a miss and keeps the result until ten seconds after
            // it was stored, an absolute expiry. For administrators null is passed instead of role
            // ids; other users pass the ids of all their roles.
            var result = _cache.GetOrAdd($"UserNotifications_GetByMonitorViews_{paramsHash}", () =>
                    _userNotificationManager.GetByMonitorViewIds(Other.GetIntListFromString(ids), _userService.CurrentUserIsAdministrator() ? null : currentUser.Roles.Select(r => r.RoleId.Value).ToList(), onlyMaintenanceMode, startsBefore), DateTimeOffset.UtcNow.AddSeconds(10));

            // All matches go out as a single page whose size equals the count, so 4 matches give
            // Pagination(4, 1, 4).
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, result, new Pagination(result.Count(), 1, result.Count()));

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to Get User Notifications: " + ids + " ", ex);

            _logger.LogError(ex, "Uri: '{UserNotifications_GetByMonitorViews_RequestUri}', {UserNotifications_GetByMonitorViews_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResult.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorResult);
        }
    }

    /// <summary>
    /// Updates a User Notification
    /// </summary>
    /// <param name="id">The id of the User Notification</param>
    /// <param name="data">The User Notification to update</param>
    /// <returns>Collection+Json object</returns>
    [ProducesResponseType(200, Type = typeof(UserNotification))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpPut("{id:int}")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Edit(int id, UserNotification data)
    {
        try
        {
            // Generated once per request and handed to Save. Delete and Restore use the same kind
            // of value as their correlation id when the caller supplies none.
            var sequentialGuid = SequentialGuid.NewSequentialGuid();

            // The route id overrides any id in the body, so the body cannot point the update at a
            // different notification.
            data.UserNotificationId = id;

            // Loaded only to prove the id exists. The stored copy is later replaced by what Save
            // returns, so no stored field is merged into the incoming data.
            var responseData = _userNotificationManager.GetById(id);

            if (responseData == null)
            {
                var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided User Notification id '{id}' does not match with any of the existing User Notifications");
                return NotFound(errorResult);
            }

            // This runs after the 404 test, so an unknown id with a bad status still gets 404.
            // Enum.IsDefined rejects numbers outside the named members, which JSON binding of an
            // enum would otherwise let through.
            if (!Enum.IsDefined(typeof(UserNotificationStatus), data.Status))
            {
                var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Bad Request, Invalid Status specified");
                return BadRequest(errorResult);
            }

            // Normalize datetimes to UTC
            data.StartDate = data.StartDate.ToUniversalTime();
            // A time sent without an offset is read as server-local time before conversion.
            data.EndDate = data.EndDate.ToUniversalTime();

            responseData = _userNotificationManager.Save(data, sequentialGuid);

            // A null from Save counts as a rejected update: the response is 400 and the cache is
            // left untouched.
            if (responseData == null)
            {
                var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Bad Request, Failed to update User Notification: {id}");
                return BadRequest(errorResult);
            }

            // Cached entries are dropped only after a save has succeeded.
            ClearCache();

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, responseData);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to update User Notification: {id}", ex);

            _logger.LogError(ex, "Uri: '{UserNotifications_Edit_RequestUri}', {UserNotifications_Edit_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResult.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorResult);
        }
    }

    /// <summary>
    /// Deactivate/Finish a User Notification
    /// </summary>
    /// <param name="id">The id of the User Notification</param>
    /// <returns>Collection+Json object</returns>
    [ProducesResponseType(200, Type = typeof(UserNotification))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpPut("Deactivate/{id:int}")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Deactivate(int id)
    {
        try
        {
            var sequentialGuid = SequentialGuid.NewSequentialGuid();

            var responseData = _userNotificationManager.GetById(id);

            if (responseData == null)
            {
                var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided User Notification id '{id}' does not match with any of the existing User Notifications");
                return NotFound(errorResult);
            }

            // Set when the notification is to be ended by pulling its window into the past, rather
            // than shifted by its recurrence interval.
            var resetTime = false;

            // Only the first configured interval decides the outcome; any later intervals are not
            // looked at here.
            if (responseData.TimeIntervalConfig != null && responseData.TimeIntervalConfig.TimeIntervals != null && responseData.TimeIntervalConfig.TimeIntervals.Count > 0)
            {
                var timeInterval = responseData.TimeIntervalConfig.TimeIntervals[0];

                // An interval of a day or more is treated as a recurrence: both dates are shifted
                // through timeInterval.Add, and the recurrence config is kept.
                if (timeInterval.ToTimeSpan().TotalDays >= 1)
                {
                    responseData.StartDate = timeInterval.Add(responseData.StartDate);
                    responseData.EndDate = timeInterval.Add(responseData.EndDate);
                }
                else
                {
                    // Remove recurring!
                    responseData.TimeIntervalConfig = null;
                    // Shorter intervals lose their recurrence config and fall through to the time
                    // reset below.
                    resetTime = true;
                }
            }
            else // No Weekday restrictions set, set the StartDate to a DateTime that will expire the notification, 
            {
                // With no interval config, the notification is ended by the time reset alone.
                resetTime = true;
            }

            if (resetTime)
            {
                // End time is in the future - reset the timespan but keep the duration!
                if (responseData.EndDate > DateTime.Now.ToUniversalTime())
                {
                    // Both dates move back by the time left plus one hour, so the end lands an
                    // hour in the past and the window keeps its length. For example, at 12:00 with
                    // start 10:00 and end 15:00 the duration is 3 h, giving a new start of 06:00
                    // and a new end of 11:00.
                    var duration = responseData.EndDate - DateTime.Now.ToUniversalTime();

                    responseData.StartDate = (responseData.StartDate.Subtract(duration)).AddHours(-1);
                    responseData.EndDate = (responseData.EndDate.Subtract(duration)).AddHours(-1);
                }
            }

            // Saved with the request's generated GUID. A null result gives 400 and leaves the
            // cache untouched.
            responseData = _userNotificationManager.Save(responseData, sequentialGuid);

            if (responseData == null)
            {
                var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Bad Request, Failed to update User Notification: {id}");
                return BadRequest(errorResult);
            }

            ClearCache();

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, responseData);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to update User Notification: {id}", ex);

            _logger.LogError(ex, "Uri: '{UserNotifications_Deactivate_RequestUri}', {UserNotifications_Deactivate_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResult.GetErrorMessageForLog());
            
            return StatusCode(StatusCodes.Status500InternalServerError, errorResult);
        }
    }

    /// <summary>
    /// Add a User Notification
    /// </summary>
    /// <param name="data">An object of the type is passed in the body of the request.</param>
    /// <returns>Collection+Json object.</returns>
    [ProducesResponseType(200, Type = typeof(UserNotification))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpPost]
    [ActionName("Add")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Add(UserNotification data)
    {
        try
        {
            // Cleared so that an id sent in the body is never passed on to Save.
            data.UserNotificationId = null;

            // An omitted non-nullable DateTime binds to DateTime.MinValue, so a missing start
            // means the current UTC time.
            if (data.StartDate == DateTime.MinValue)
                data.StartDate = DateTime.UtcNow;
            else // normalize to utc
                data.StartDate = data.StartDate.ToUniversalTime();

            // Runs after the start is settled, so a missing end becomes one day after the final
            // start. Omitting both gives now until now plus 24 hours; a start of 09:00 UTC alone
            // gives an end of 09:00 UTC the next day.
            if (data.EndDate == DateTime.MinValue)
                data.EndDate = data.StartDate.AddDays(1);
            else // normalize to utc
                data.EndDate = data.EndDate.ToUniversalTime();

            var sequentialGuid = SequentialGuid.NewSequentialGuid();

            // The saved result is returned as it is, together with the generated GUID used for
            // this insert.
            var responseData = _userNotificationManager.Save(data, sequentialGuid);

            ClearCache();

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, responseData);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to Add User Notification: " + data.Title, ex);

            _logger.LogError(ex, "Uri: '{UserNotifications_Add_RequestUri}', {UserNotifications_Add_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResult.GetErrorMessageForLog());
            
            return StatusCode(StatusCodes.Status500InternalServerError, errorResult);
        }
    }

    /// <summary>
    /// Sets a User Notification with specified id to Deleted
    /// </summary>
    /// <param name="id">The User Notification id to delete</param>
    /// <param name="correlationId">CorrelationId is used to track ChangeLog entries</param>
    /// <returns>Collection+Json object with status message.</returns>
    [ProducesResponseType(200, Type = typeof(string))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpDelete("{id:int}")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = null)
    {
        try
        {
            // Loaded only so that an unknown id gives 404. The notification's deleted flag is not
            // checked before the manager is called.
            var result = _userNotificationManager.GetById(id);

            if (result == null)
            {
                var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided User Notification id '{id}' does not match with any of the existing User Notifications");

                return NotFound(errorResult);
            }

            // A correlation id from the caller is passed through, so several changes can share one
            // change-log thread; otherwise a fresh sequential GUID is used.
            _userNotificationManager.Delete(id, correlationId.HasValue ? correlationId.GetValueOrDefault() : SequentialGuid.NewSequentialGuid());

            ClearCache();

            // The response body is the text of ActionStatus.Deleted, not the notification itself.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, ActionStatus.Deleted.ToString());

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to delete User Notification: {id}", ex);
            
            _logger.LogError(ex, "Uri: '{UserNotifications_Delete_RequestUri}', {UserNotifications_Delete_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResult.GetErrorMessageForLog());
            
            return StatusCode(StatusCodes.Status500InternalServerError, errorResult);
        }
    }

    /// <summary>
    /// Sets a User Notification with specified id to Active
    /// </summary>
    /// <param name="id">The User Notification id to restore</param>
    /// <param name="correlationId">CorrelationId is used to track ChangeLog entries</param>
    /// <returns>Collection+Json object with status message.</returns>
    [ProducesResponseType(200, Type = typeof(string))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpPut("{id:int}/Restore")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = null)
    {
        try
        {
            // Like Delete, the lookup only turns an unknown id into 404, and the current state is
            // not checked.
            var result = _userNotificationManager.GetById(id);

            if (result == null)
            {
                var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided User Notification id '{id}' does not match with any of the existing User Notifications");
                return NotFound(errorResult);
            }

            // Uses the same correlation rule as Delete: the caller's id if given, otherwise a new
            // sequential GUID.
            _userNotificationManager.Restore(id, correlationId.HasValue ? correlationId.GetValueOrDefault() : SequentialGuid.NewSequentialGuid());

            ClearCache();

            // The response body is the text of ActionStatus.Restored.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, ActionStatus.Restored.ToString());

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var errorResult = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to restore User Notification: {id}", ex);

            _logger.LogError(ex, "Uri: '{UserNotifications_Restore_RequestUri}', {UserNotifications_Restore_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResult.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorResult);
        }
    }

    /// <summary>
    /// Removes every cached entry whose key contains "User/", then any text, then
    /// "/UserNotifications" anywhere in the key, since the regex is not anchored, and every entry
    /// whose key starts with "UserNotifications_", as GetByMonitorViews stores them. A key such as
    /// User/7/UserNotifications/5 matches. RoutePrefix is inserted into the pattern as regex text.
    /// </summary>
    private void ClearCache()
    {
        // Any exception raised while enumerating or removing entries is swallowed, so a failed
        // purge never turns a completed write into an error response. Entries that were not
        // removed stay until their own expiry.
        try
        {
            foreach (var cachedItem in ((Gallerel.Libraries.Common.Cache.KeyedMemoryCacheProvider)_cache.CacheProvider).Keys.Where(k => Regex.Match(k, $@"User\/.*\/{RoutePrefix}|^{RoutePrefix}_").Success).ToList())
                _cache.Remove(cachedItem);
        }
        catch
        {
        }
    }
}

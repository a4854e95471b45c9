/*
 * Exposes REST endpoints under api/UserNotifications for listing, reading, creating, editing and
 * deactivating user notifications. Storage goes through UserNotificationManager and identity
 * checks through UserService. The read endpoints decide visibility from administrator status, a
 * notification's global flag or shared role membership. GetByMonitorViews keeps its results in the
 * shared IAppCache for ten seconds under keys starting with "UserNotifications_". Add, Edit and
 * Deactivate each create a fresh SequentialGuid for their Save call and then call ClearCache so
 * those cached lists are dropped. Each action wraps its work in a catch-all that logs the request
 * URI and answers 500 with an ApiCollection error body.
 */
namespace Gallerel.WebApiCore.ApiControllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Logging;

    using LazyCache;

    using Gallerel.Libraries.AspNetCore.Extensions;
    using Gallerel.Libraries.AspNetCore.Helpers;
    using Gallerel.Libraries.Authorization.Services;
    using Gallerel.Libraries.Core;

    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Comparers;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

    using Gallerel.WebAPICore.Helpers;

    /// <summary>
    /// API for managing User Notifications.
    /// </summary>
    [ApiController]
    [Route("api/UserNotifications")]
    public class UserNotificationsController : ControllerBase
    {
        /// <summary>
        /// Collaborators used by the actions; they are set only in the constructor and only read
        /// afterwards.
        /// </summary>
        private readonly ILogger<UserNotificationsController> _logger;
        private readonly IAppCache _cache;
        private readonly UserNotificationManager _userNotificationManager;
        private readonly PermissionsService _permissionsService;
        private readonly UserService _userService;

        /// <summary>
        /// Route Prefix for the Controller.
        /// </summary>
        internal static string RoutePrefix = "UserNotifications";

        /// <summary>
        /// Initializes a new instance of the <see cref="UserNotificationsController" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="cache">The cache.</param>
        /// <param name="userNotificationManager">The user notification manager.</param>
        /// <param name="permissionsService">The permissions service.</param>
        /// <param name="userService">The user service.</param>
        public UserNotificationsController(ILogger<UserNotificationsController> logger, 
                                           IAppCache cache,
                                           UserNotificationManager userNotificationManager,
                                           PermissionsService permissionsService,
                                           UserService userService)
        {
            // Dependencies arrive from the ASP.NET Core service container when the controller is
            // created for a request.
            this._logger = logger;
            this._cache = cache;
            this._userNotificationManager = userNotificationManager;
            this._permissionsService = permissionsService;
            this._userService = userService;
        }

        /// <summary>
        /// Gets specified User Notifications
        /// </summary>
        /// <param name="includeInactive">Optional, include inactive User Notifications</param>
        /// <param name="numberOfItems">How many items takes part in each page</param>
        /// <param name="page">The current page number</param>
        /// <param name="filter">Optional free text search filter</param>
        /// <param name="orderBy">Optional, specify name and direction by where direction can be asc or desc, multiple fields can be given as comma seperated values. Example: authenticationMethod desc, sid asc</param>
        /// <returns></returns>
        [HttpGet("")]
        [ProducesResponseType(typeof(IEnumerable<UserNotification>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> List(bool? includeInactive = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            // Only true includes inactive notifications; null and false both take the active-only
            // branch. Both branches count first with the same filter, then fetch a page only when
            // ValidationHelper.ValidPaginationGetAll accepts the count, page size and page number.
            try
            {
                List<UserNotification> userNotifications = new List<UserNotification>();
                int totalRecords = 0;

                if (includeInactive.HasValue && includeInactive.Value)
                {
                    totalRecords = _userNotificationManager.CountAll(true, filter);

                    // When this check fails the list stays empty, but totalRecords is still
                    // reported in the Pagination, so a rejected page request still tells the
                    // client how many matching records exist.
                    if (ValidationHelper.ValidPaginationGetAll(totalRecords, numberOfItems, page))
                    {
                        userNotifications = _userNotificationManager.GetAll(true, numberOfItems, page, filter, null, orderBy);
                    }
                }
                else
                {
                    totalRecords = _userNotificationManager.CountAll(false, filter);

                    if (ValidationHelper.ValidPaginationGetAll(totalRecords, numberOfItems, page))
                    {
                        userNotifications = _userNotificationManager.GetAll(false, numberOfItems, page, filter, null, orderBy);
                    }
                }

                // The Pagination is built from the requested page and page size, not from the
                // number of items actually returned.
                ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, userNotifications, new Pagination(totalRecords, page, numberOfItems));
                return Ok(apiCollection);
            }
            catch (Exception exception)
            {
                // Catches any failure from counting, fetching or building the response; the
                // exception is both logged and attached to the 500 body through GetApiCollection.
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, @"Failed to get the List of User Notifications with specified query parameters", exception);
                _logger.LogError(exception, "Uri: '{UserNotifications_List_RequestUri}', {UserNotifications_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Get a specific User Notification
        /// </summary>
        /// <param name="id">The User Notification Id</param>
        /// <returns></returns>
        [HttpGet("{id:int}")]
        [ActionName("GetById")]
        [ProducesResponseType(typeof(UserNotification), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> Get(int id)
        {
            // Unlike List, this action only needs the Authenticated policy, so which notification
            // a caller may see is decided here, per notification.
            try
            {
                var data = _userNotificationManager.GetById(id);

                // Existence is checked before visibility, so a non-administrator asking for an id
                // that does not exist gets 404, while one asking for an existing hidden
                // notification gets 401.
                if (data == null)
                {
                    ApiCollection notFound = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, $"The provided User Notification id '{id}' does not match with any of the existing User Notifications");
                    return NotFound(notFound);
                }

                // If Administrator or data.IsGlobal == true then return data
                if (this._userService.CurrentUserIsAdministrator() || data.IsGlobal)
                {
                    // Administrators see every notification, and global ones are visible to any
                    // authenticated user, without looking at roles.
                    ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, data);
                    return Ok(result);
                }

                // A non-global User Notification without any Roles is not visible to non-administrators.
                if (data.Roles.Count == 0)
                {
                    ApiCollection error = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.Unauthorized, "You are not Authorized to view this User Notification");
                    return Unauthorized(error);
                }
                else
                {
                    // Get the current user
                    var user = this._userService.GetCurrentUser();

                    // If the user has any of the roles that are connected to the User Notification
                    // then the user is authorized to see the User Notification.
                    List<Role> commonRoles = user.Roles.Intersect(data.Roles, new Role_Id_Comparer()).ToList();

                    // The intersection uses Role_Id_Comparer to decide which roles match, and one
                    // shared role is enough. Example: user roles {2, 5} and notification roles {5,
                    // 7} give one common role if the comparer matches the two role-5 entries, and
                    // the notification is returned.
                    if (commonRoles.Count > 0)
                    {
                        ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, data);
                        return Ok(result);
                    }
                    else
                    {
                        ApiCollection error = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.Unauthorized, "Unauthorized, You are not Authorized to view this User Notification");
                        return Unauthorized(error);
                    }
                }
            }
            catch (Exception exception)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, $"Failed to get User Notification with id '{id}'", exception);
                _logger.LogError(exception, "Uri: '{UserNotifications_GetById_RequestUri}', {UserNotifications_GetById_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Get User Notifications for MonitorViews
        /// </summary>
        /// <param name="ids">Serialized MonitorView Ids</param>
        /// <param name="onlyMaintenanceMode">True if only get User Notifications for MonitorViews in Maintenance Mode</param>
        /// <param name="startsBefore">Begin get User Notifications before</param>
        /// <returns></returns>
        [HttpGet("GetByMonitorViews")]
        [ActionName("GetByMonitorViews")]
        [ProducesResponseType(typeof(List<UserNotification>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetByMonitorViews(string ids = null, bool onlyMaintenanceMode = false, DateTime? startsBefore = null)
        {
            try
            {
                // Converting to UTC first makes the cache key and the manager query use the same
                // instant; a value of unspecified kind is treated as local time by
                // ToUniversalTime.
                if (startsBefore != null)
                {
                    startsBefore = startsBefore.Value.ToUniversalTime();
                }
                
                // The current user is loaded for every caller, but its roles are only used on the
                // non-administrator paths below.
                var currentUser = _userService.GetCurrentUser();

                // The key joins the ids, the mode flag, the start bound and the caller's role list
                // with underscores, and null parts become empty. Example: ids "1,2",
                // onlyMaintenanceMode false, no startsBefore, administrator gives
                // "UserNotifications_GetByMonitorViews_1,2_False__". All administrators share one
                // entry, while non-administrators are split by whatever Other.GetRoleIdList
                // returns for them.
                string cacheKey = string.Join("_",
                                              "UserNotifications_GetByMonitorViews_" + ids?.ToString(),
                                              onlyMaintenanceMode.ToString(),
                                              startsBefore?.ToString(),
                                             _userService.CurrentUserIsAdministrator() ? "" : Other.GetRoleIdList(currentUser));


                // GetOrAdd runs the factory only when the key is absent or expired, and the entry
                // expires ten seconds after it is added. Changes that do not go through ClearCache
                // can stay invisible for up to that long. Administrators pass null roles to the
                // manager, and others pass their role ids. A role whose RoleId is null makes the
                // factory throw, and the request ends in the 500 branch.
                var result = _cache.GetOrAdd(cacheKey,
                                      () => _userNotificationManager.GetByMonitorViewIds(Other.GetIntListFromString(ids),
                                                                                         _userService.CurrentUserIsAdministrator() ? null : currentUser.Roles.Select(r => r.RoleId!.Value).ToList(),
                                                                                         onlyMaintenanceMode,
                                                                                         startsBefore),
                                      DateTimeOffset.UtcNow.AddSeconds(10));


                // The whole result is reported as one page whose size equals the item count.
                // Example: 4 notifications give page 1 with size 4, and an empty result gives size
                // 0.
                ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext,
                    result,
                    new Pagination(result.Count(), 1, result.Count()));
                return Ok(apiCollection);
            }
            catch (Exception exception)
            {
                // ids is echoed into the message as received; a null value adds nothing to the
                // concatenated text.
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, @"Failed to Get User Notifications: " + ids + " ", exception);
                _logger.LogError(exception, "Uri: '{UserNotifications_GetByMonitorViews_RequestUri}', {UserNotifications_GetByMonitorViews_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Edit a User Notification
        /// </summary>
        /// <param name="id">The User Notification Id</param>
        /// <param name="data">The User Notification</param>
        /// <returns></returns>
        [HttpPut("{id:int}")]
        [ProducesResponseType(typeof(UserNotification), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Edit(int id, UserNotification data)
        {
            try
            {
                // Create one Sequental Guid for this change.
                Gallerel.Libraries.Common.Generic.SequentialGuid sequentialGuid = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

                // Override id with the id from the URL.
                data.UserNotificationId = id;

                // The route id has already replaced any id in the body, so both this lookup and
                // the later Save target the URL's record. Only the record's existence is used; its
                // stored values are not merged into data.
                var result = _userNotificationManager.GetById(id);

                if (result == null)
                {
                    ApiCollection notFound = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, $"Not Found, The provided User Notification id '{id}' does not match with any of the existing User Notifications");
                    return NotFound(notFound);
                }

                // Check if the Status value is a valid enum value.
                if (!Enum.IsDefined(typeof(UserNotificationStatus), data.Status))
                {
                    // Enum.IsDefined accepts only values declared in UserNotificationStatus, so an
                    // undeclared number, such as one past the last member, is rejected before
                    // anything is saved.
                    ApiCollection badRequest = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, "Bad Request, Invalid Status specified");
                    return BadRequest(badRequest);
                }

                // Save the User Notification.
                // Ensure UTC
                data.StartDate = data.StartDate.ToUniversalTime();
                // ToUniversalTime leaves values already marked Utc unchanged and treats
                // Unspecified values as local time, so dates without an offset are shifted by the
                // server's time zone.
                data.EndDate = data.EndDate.ToUniversalTime();
                // The value returned by Save replaces the looked-up record. A null return is
                // treated as a failed update and answered with 400, not as an exception.
                result = _userNotificationManager.Save(data, sequentialGuid);

                if (result == null)
                {
                    ApiCollection badRequest = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, $"Bad Request, Failed to update User Notification: {id}");
                    return BadRequest(badRequest);
                }

                // The cache is cleared only after a successful save, so rejected edits leave
                // cached GetByMonitorViews results in place.
                ClearCache();

                ApiCollection result1 = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);
                return Ok(result1);
            }
            catch (Exception exception)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, $"Failed to update User Notification: {id}", exception);
                _logger.LogError(exception, "Uri: '{UserNotifications_Edit_RequestUri}', {UserNotifications_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Deactivate a User Notification
        /// </summary>
        /// <param name="id">The User Notification Id</param>
        /// <returns></returns>
        [HttpPut("Deactivate/{id:int}")]
        [ProducesResponseType(typeof(UserNotification), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Deactivate(int id)
        {
            try
            {
                // Create one Sequental Guid for this change.
                Gallerel.Libraries.Common.Generic.SequentialGuid sequentialGuid = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

                // Deactivation works by moving dates rather than setting a flag. Recurring
                // notifications with an interval of at least a day are shifted by one interval,
                // and all others have their end moved into the past.
                var data = _userNotificationManager.GetById(id);

                if (data == null)
                {
                    ApiCollection notFound = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, $"Not Found, The provided User Notification id '{id}' does not match with any of the existing User Notifications");
                    return NotFound(notFound);
                }

                // Check that we don't have mulitiple TimeIntervals.
                // Fix EndDate and StartDate to Deactivate the User Notification.
                bool deactivateNow = false;

                if (data.TimeIntervalConfig != null &&
                    data.TimeIntervalConfig.TimeIntervals != null &&
                    data.TimeIntervalConfig.TimeIntervals.Count > 0)
                {
                    // Only the first interval is examined; any further entries in TimeIntervals do
                    // not affect the choice.
                    var timeInterval = data.TimeIntervalConfig.TimeIntervals[0];

                    // Example: a 7-day interval moves StartDate and EndDate through
                    // timeInterval.Add and keeps the recurrence. A 6-hour interval falls to the
                    // else branch, which drops the whole TimeIntervalConfig and deactivates at
                    // once.
                    if (timeInterval.ToTimeSpan().TotalDays >= 1)
                    {
                        // Timeintervals are handled in based on Start and EndDate, 
                        // so move both dates with the time interval to make it inactive.
                        data.StartDate = timeInterval.Add(data.StartDate);
                        data.EndDate = timeInterval.Add(data.EndDate);
                    }
                    else
                    {
                        data.TimeIntervalConfig = null;
                        deactivateNow = true;
                    }
                }
                else
                {
                    deactivateNow = true;
                }

                if (deactivateNow)
                {
                    // Then Deactivate any "Non-Repeating" User Notifications
                    // by changing the EndDate to the current time.
                    if (data.EndDate > DateTime.Now.ToUniversalTime())
                    {
                        // Subtracting the remaining time plus one hour keeps the notification's
                        // length and puts its end one hour before now. Example: now 12:00 UTC,
                        // StartDate 10:00, EndDate 15:00 gives a timeSpan of 3 hours, so StartDate
                        // becomes 06:00 and EndDate 11:00. A notification whose EndDate has
                        // already passed is saved with its dates unchanged.
                        var timeSpan = data.EndDate - DateTime.Now.ToUniversalTime();
                        data.StartDate = data.StartDate.Subtract(timeSpan).AddHours(-1);
                        data.EndDate = data.EndDate.Subtract(timeSpan).AddHours(-1);
                    }
                }

                // Save the User Notification.
                data = _userNotificationManager.Save(data, sequentialGuid);

                // As in Edit, a null from Save means the change was not stored and becomes a 400
                // with no cache clearing.
                if (data == null)
                {
                    ApiCollection badRequest = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, $"Bad Request, Failed to update User Notification: {id}");
                    return BadRequest(badRequest);
                }

                // The cache is cleared only once the deactivated record has been saved.
                ClearCache();

                ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, data);
                return Ok(result);
            }
            catch (Exception exception)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, $"Failed to update User Notification: {id}", exception);
                _logger.LogError(exception, "Uri: '{UserNotifications_Deactivate_RequestUri}', {UserNotifications_Deactivate_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Add a new User Notification.
        /// </summary>
        /// <param name="data">The User Notification.</param>
        /// <returns>The added User Notification.</returns>
        [HttpPost("")]
        [ActionName("Add")]
        [ProducesResponseType(typeof(UserNotification), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Add(UserNotification data)
        {
            try
            {
                // Create one Sequental Guid for this change.
                Gallerel.Libraries.Common.Generic.SequentialGuid sequentialGuid = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();


                // Ensure UserNotificationId is null.
                data.UserNotificationId = null;

                // Ensure UTC
                if (data.StartDate == DateTime.MinValue)
                {
                    // DateTime.MinValue marks a date the client left out, and a missing StartDate
                    // becomes the current UTC time.
                    data.StartDate = DateTime.UtcNow;
                }
                else
                {
                    data.StartDate = data.StartDate.ToUniversalTime();
                }

                if (data.EndDate == DateTime.MinValue)
                {
                    // The default end is derived from the already normalized start, whether it was
                    // supplied or defaulted. Example: a start at 08:00 UTC gives an end at 08:00
                    // UTC the next day.
                    data.EndDate = data.StartDate.AddDays(1);
                }
                else
                {
                    data.EndDate = data.EndDate.ToUniversalTime();
                }

                // Save the User Notification.
                var result = _userNotificationManager.Save(data, sequentialGuid);

                // Unlike Edit, the result of Save is not checked before the cache is cleared and
                // the 200 response is built.
                ClearCache();

                ApiCollection result1 = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);
                return Ok(result1);
            }
            catch (Exception exception)
            {
                // The title from the request body goes into the error message to identify which
                // addition failed.
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, @"Failed to Add User Notification: " + data.Title, exception);
                _logger.LogError(exception, "Uri: '{UserNotifications_Add_RequestUri}', {UserNotifications_Add_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Invalidates User Notification cache entries after a mutation (add, edit, deactivate).
        /// </summary>
        private void ClearCache()
        {
            // The pattern matches keys that contain "User/", then anything, then
            // "/UserNotifications", or that begin with "UserNotifications_". The second form
            // covers every key built in GetByMonitorViews, for example
            // "UserNotifications_GetByMonitorViews_1,2_False__".
            try
            {
                // Remove any cached entries related to UserNotifications.
                foreach (var key in _cache.ObjectCache.Select(kvp => kvp.Key)
                                          .Where(k => System.Text.RegularExpressions.Regex.Match(k, @"User\/.*\/UserNotifications|^UserNotifications_").Success))
                {
                    // Entries are removed from the underlying ObjectCache directly. Any exception
                    // while listing or removing keys is swallowed, and GetByMonitorViews entries
                    // that stay behind still expire after their ten seconds.
                    _cache.ObjectCache.Remove(key);
                }
            }
            catch
            {
                // Cache cleanup is best-effort; do not fail the request.
            }
        }
    }
}

/*
 * Serves an administrator-only GET endpoint that turns a JSON search string into a paged
 * collection of distributed notifications. It first maps the search's time window to log databases
 * and runs a count across them. It then runs the real search only on the databases that reported
 * hits, so the count gives the paging total and the search gives the page's items. Private helpers
 * turn the JSON's data-source section into alarm, monitor view and status code lists, each left
 * null when that section is absent. Any exception along the way is logged and returned as a 500
 * error collection.
 */
namespace Gallerel.WebAPICore.ApiControllers
{
    using LazyCache;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Logging;

    using Newtonsoft.Json;

    using Gallerel.Libraries.AspNetCore.Extensions;
    using Gallerel.Libraries.AspNetCore.Helpers;
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Core;
    using Gallerel.Libraries.Model.Api.v4.NotificationSearch;
    using Gallerel.Libraries.Model.Api.v4.NotificationSearchResult;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Log.NotificationSearch;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

    /// <summary>
    /// New API for Distributed Notifications
    /// </summary>
    /// <seealso cref="ControllerBase" />
    [ApiController]
    [Route("api/DistributedNotifications")]
    public class DistributedNotificationsController : ControllerBase
    {
        private readonly ILogger<DistributedNotificationsController> _logger;
        /// <summary>
        /// Shared application cache; Search uses it to keep full alarm models per alarm id for two
        /// minutes.
        /// </summary>
        private readonly LazyCache.IAppCache _cache;
        private readonly LogDatabasesManager _databasesManager;
        private readonly DistributedNotificationManager _distributedNotificationManager;
        private readonly AlarmManager _alarmManager;
        private readonly MonitorViewManager _monitorViewManager;

        /// <summary>Initializes a new instance of the <see cref="DistributedNotificationsController" /> class.</summary>
        /// <param name="logger">The logger.</param>
        /// <param name="cache">The cache.</param>
        /// <param name="databasesManager">The databases manager.</param>
        /// <param name="distributedNotificationManager">The distributed notification manager.</param>
        /// <param name="alarmManager">The alarm manager.</param>
        /// <param name="monitorViewManager">The monitor view manager.</param>
        public DistributedNotificationsController(ILogger<DistributedNotificationsController> logger, LazyCache.IAppCache cache, LogDatabasesManager databasesManager, DistributedNotificationManager distributedNotificationManager, AlarmManager alarmManager, MonitorViewManager monitorViewManager)
        {
            _logger = logger;
            _cache = cache;
            _databasesManager = databasesManager;
            _distributedNotificationManager = distributedNotificationManager;
            _alarmManager = alarmManager;
            _monitorViewManager = monitorViewManager;
        }

        /// <summary>
        /// Search for Distributed Notifications.
        /// </summary>
        /// <param name="searchJson">The search json.</param>
        /// <returns>
        /// An <see cref="ApiCollection" /> with instances of <see cref="NotificationSearchResultDistributedNotification" />; otherwise an <see cref="ApiCollection" /> with an <see cref="Error" />.
        /// </returns>
        /// <response code="200"><see cref="NotificationSearchResultDistributedNotification" /> have been found based on specified NotificationSearch.</response>
        /// <response code="401">Unauthorized to search for Distributed Notifications.</response>
        /// <response code="500">Could not search for Distributed Notifications.</response>
        /// <remarks>
        /// Sample request:
        ///
        ///     GET /api/DistributedNotifications/Search?searchJson=
        ///     {
        ///        "from":"2019-11-08T00:00:00.000Z",
        ///        "to":"2019-11-15T00:00:00.000Z",
        ///        "n":100,
        ///        "p":1,
        ///        "f":[],
        ///        "s":[],
        ///        "g":[],
        ///        "TimeMetrics":true,
        ///        "dsi":[]
        ///
        ///     }
        /// </remarks>
        [Route("Search")]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(typeof(IEnumerable<NotificationSearchResultDistributedNotification>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [HttpGet]
        [ActionName("Search")]
        [Filters.WebApiCustomContractResolver]
        public ActionResult<ApiCollection> Search(string searchJson)
        {
            // Every failure inside, including unreadable JSON or a missing value, ends in the
            // catch below, so callers get a 500 error collection rather than an unhandled
            // exception.
            try
            {
                //Init out result
                Dictionary<string, string> callerParameters = null;

                // Stays 0 unless the count step lists at least one database, so a search with no
                // hits reports a total of zero in the pagination block.
                long totalNumberOfItemsAvailable = 0;
                // The sequential GUID tags the start and end log lines and is passed into the
                // search parameters, so the log entries of one request can be matched up.
                var correlationToken = SequentialGuid.NewSequentialGuid();

                // Times the count and search work only; it is stopped before the href and
                // pagination are built.
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                this._logger.LogInformation($"{correlationToken} Start searching for Distributed Notifications");

                // A null searchJson makes JsonConvert throw, and JSON without "from" passes here
                // but fails at From.Value below; both end in the 500 branch. "to" may be left out
                // because the next statement defaults it to the current UTC time.
                var notificationSearchJson = JsonConvert.DeserializeObject<NotificationSearchJson>(searchJson);

                // Add To
                notificationSearchJson.To ??= DateTimeOffset.UtcNow;

                // Starts empty and stays empty when the count finds nothing, which still yields a
                // 200 response with no items.
                var notificationSearchResultDistributedNotifications = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection
                                                {
                                                    Items = new List<Item>(),
                                                };

                //Get databases to search
                List<LogDatabase> logDatabases = this._databasesManager.SelectLogDatabasesInInterval(notificationSearchJson.From.Value.UtcDateTime, notificationSearchJson.To.Value.UtcDateTime, true).ToList();

                // Search parameters
                var searchParameters = new SearchParameters
                {
                    From = notificationSearchJson.From.Value.UtcDateTime,
                    To = notificationSearchJson.To.Value.UtcDateTime,
                    CorrelationId = correlationToken,
                    Page = notificationSearchJson.Page,
                    NumberOfItems = notificationSearchJson.NumberOfItems,
                    LogDatabases = logDatabases,
                    Alarms = GetAlarms(notificationSearchJson),
                    MonitorViews = GetMonitorViews(notificationSearchJson),
                    StatusCodes = GetStatusCodes(notificationSearchJson)
                };

                //Search Count Notifications - Old messages
                NotificationSearchCount notificationSearchResultCountOlderBodies = this._distributedNotificationManager.NotificationSearchCount(searchParameters);

                // Example: the window covers databases 1, 2 and 3, and the count reports 1 with 40
                // hits, 2 with 0 and 3 with 7. The search below is then limited to databases 1 and
                // 3. The total is taken from the count result's own total, not from the number of
                // items on this page.
                if (notificationSearchResultCountOlderBodies.SearchCountInLogDatabases.Count > 0)
                {
                    // Total number of items
                    totalNumberOfItemsAvailable = notificationSearchResultCountOlderBodies.TotalNumberOfItemsAvailable;

                    // Get databases that contains hits for Old Messages
                    searchParameters.LogDatabases = logDatabases.Where(db => notificationSearchResultCountOlderBodies.SearchCountInLogDatabases.Any(c => c.TotalNumberOfItemsAvailable > 0 && c.LogDatabaseId == db.LogDatabaseId.Value)).ToList();

                    // Notification Search
                    List<NotificationSearchResultDistributedNotification> notificationSearchResultOlderBodies = this._distributedNotificationManager.NotificationSearch(searchParameters); ;
                    // Each result is wrapped in an Item with only Data set, keeping the order the
                    // search returned.
                    foreach (var distributedNotification in notificationSearchResultOlderBodies)
                    {
                        // AlarmId is nullable, so it is cast to int only after this check.
                        if (distributedNotification.AlarmId != null)
                        {
                            // Looks up the full alarm model (lightModel false) under a key built
                            // from the alarm id, for example ..._AlarmPlugin_12, with an absolute
                            // expiry two minutes from now. LazyCache's GetOrAdd therefore calls
                            // GetById once per id until that entry expires.
                            var alarmPlugin = _cache.GetOrAdd($"NotificationSearchResultDistributedNotification_AlarmPlugin_{distributedNotification.AlarmId}", () => _alarmManager.GetById((int)distributedNotification.AlarmId, lightModel: false), DateTimeOffset.Now.AddMinutes(2));
                        }

                        // Add to result
                        notificationSearchResultDistributedNotifications.Items.Add(
                            new Item
                            {
                                Data = distributedNotification,
                            });
                    }
                }


                // The elapsed time is logged with the same correlation token as the start message,
                // and the stopwatch is then reset.
                stopWatch.Stop();
                _logger.LogInformation($"{correlationToken} Ended history search [Total time used: {stopWatch.ElapsedMilliseconds} ms]");
                stopWatch.Reset();

                // Href
                notificationSearchResultDistributedNotifications.Href = HttpContext.GetRequestUri();

                // For paging
                notificationSearchResultDistributedNotifications.Pagination = new Pagination
                {
                    Page = notificationSearchJson.Page,
                    NumberOfItems = notificationSearchJson.NumberOfItems,
                    TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable
                };

                // callerParameters is still null here, so the helper gets no caller parameters
                // along with the collection and request context.
                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(this.HttpContext, notificationSearchResultDistributedNotifications, callerParameters);
                return Ok(apiCollection);
            }
            catch (Exception exc)
            {
                // Builds a collection holding a 500 error that wraps the exception, used both for
                // the log text and for the response body.
                var error = ApiCollectionHelper.GetApiCollection(500, "Could not search Distributed Notifications", exc);

                // Structured log with named placeholders for the request URI and the error message
                // taken from the error collection.
                _logger.LogError(exc, "Uri: '{DistributedNotifications_Search_RequestUri}', {DistributedNotifications_Search_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Gets the alarms (if any).
        /// </summary>
        /// <param name="notificationSearchJson">The notification search json.</param>
        /// <returns>List of Alarms or NULL</returns>
        private List<Alarm> GetAlarms(NotificationSearchJson notificationSearchJson)
        {
            // Returns null, not an empty list, when the data source or its alarm id list is
            // missing; an empty id list gives an empty list. Each id is loaded with the second
            // argument true, unlike the cached lookup in Search, which passes lightModel false.
            if (notificationSearchJson.DataSource != null && notificationSearchJson.DataSource.AlarmIds != null)
            {
                List<Alarm> result = new List<Alarm>();
                foreach (var id in notificationSearchJson.DataSource.AlarmIds)
                {
                    result.Add(this._alarmManager.GetById(id, true));
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the monitor views.
        /// </summary>
        /// <param name="notificationSearchJson">The notification search json.</param>
        /// <returns>List of MonitorViews or NULL</returns>
        private List<MonitorView> GetMonitorViews(NotificationSearchJson notificationSearchJson)
        {
            // Null when no monitor view ids were sent; otherwise one GetById call per id, in
            // request order.
            if (notificationSearchJson.DataSource != null && notificationSearchJson.DataSource.MonitorViewIds != null)
            {
                List<MonitorView> result = new List<MonitorView>();
                foreach (var id in notificationSearchJson.DataSource.MonitorViewIds)
                {
                    result.Add(this._monitorViewManager.GetById(id));
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the status codes.
        /// </summary>
        /// <param name="notificationSearchJson">The notification search json.</param>
        /// <returns>List of StatusCodes or NULL</returns>
        private List<Libraries.Model.Log.NotificationStatusCode> GetStatusCodes(NotificationSearchJson notificationSearchJson)
        {
            // Copies the status codes into a new list, so the search parameters hold their own
            // list rather than the deserialized one; null when none were sent.
            if (notificationSearchJson.DataSource != null && notificationSearchJson.DataSource.StatusCodes != null)
            {
                List<Libraries.Model.Log.NotificationStatusCode> result = new List<Libraries.Model.Log.NotificationStatusCode>();
                foreach (var item in notificationSearchJson.DataSource.StatusCodes)
                {
                    result.Add(item);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Converts to filter groups.
        /// </summary>
        /// <param name="filterGroups">The filter groups.</param>
        /// <returns>List of <see cref="FilterGroup"/> or NULL if passed as NULL</returns>
        private List<FilterGroup> ConvertToFilterGroups(List<NotificationSearchFilterGroup> filterGroups)
        {
            // Recursive: each group's nested groups go through this same method and its filters
            // through ConvertToFilters, so a null child list stays null at any depth. The Operator
            // enum is stored as its int value in LogicalOperatorId.
            if (filterGroups != null)
            {
                List<FilterGroup> result = new List<FilterGroup>();
                foreach (var filterGroup in filterGroups)
                {
                    result.Add(
                        new FilterGroup
                        {
                            DisplayOrder = filterGroup.Order,
                            LogicalOperatorId = (int)filterGroup.Operator,
                            Filters = ConvertToFilters(filterGroup.Filters),
                            FilterGroups = ConvertToFilterGroups(filterGroup.FilterGroups)
                        });
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Converts to filters.
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <returns>of <see cref="Filter"/> or NULL if passed as NULL</returns>
        private List<Filter> ConvertToFilters(List<NotificationSearchFilter> filters)
        {
            // Null input gives null; otherwise each search filter becomes one Filter with the same
            // type, order, operators and value.
            if (filters != null)
            {
                List<Filter> result = new List<Filter>();
                foreach (var filter in filters)
                {
                    Filter newFilter = new Filter
                    {
                        FilterType = filter.Type,
                        DisplayOrder = filter.Order,
                        LogicalOperatorId = (int)filter.Operator,
                        MathematicalOperatorId = filter.MathematicalOperatorId,
                        Value = filter.Value,
                    };

                    // Only ResourceDetail filters pass on the filter's Id, as ResourceDetailId;
                    // filters of other types leave it unset.
                    if (filter.Type == Libraries.Model.Config.FilterType.ResourceDetail)
                    {
                        newFilter.ResourceDetailId = filter.Id;
                    }

                    result.Add(newFilter);
                }

                return result;
            }

            return null;
        }
    }
}

/*
 * Detects ACK/NAK message chains that arrived late, and loads, saves and upgrades the agent's
 * configuration. For late arrivals, a search result is scanned for the first configured matching
 * event. Each following matching event is then checked against warning and error time spans
 * measured from the previously found event. A group is added to the shared view model only once
 * its first late event is found. SaveConfiguration upgrades the posted settings with
 * RefreshToLatestVersion, validates them, applies them to _settings, drops per-view cache entries,
 * writes the settings file and clears cached configuration and source data. Configuration and
 * Source serve their data from caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;
using LazyCache;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.NonEvents.Contracts;
using Gallerel.MonitoringAgent.NonEvents.Helpers;
using Gallerel.MonitoringAgent.NonEvents.Models;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings;
using Gallerel.MonitoringAgent.NonEvents.Models.ViewModels;

namespace Gallerel.MonitoringAgent.NonEvents
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase, INonEventContract, IMonitorAgentService
    {
        /// <summary>
        /// Runs a flow search for one lazily loaded group and checks its events. When
        /// GetDelayedAckNaks returns true, a true flag is stored under cacheKey for 20 minutes.
        /// True means the start event fell on an ignored date, or the chain finished with nothing
        /// late.
        /// </summary>
        private void ProcessDelayedLazyGroup(
            AckNackView ackNakView,
            DateTimeOffset utcTimeNow,
            SettingsModel settingsModel,
            string lazyGroupSearchResult,
            EventGroupListResult viewModel,
            string messageTypeUrlFormat,
            string groupByValues,
            string groupByFields,
            string cacheKey)
        {
            InternalSearchResult searchResults = FlowSearchHelper.DoFlowSearch(ackNakView, lazyGroupSearchResult, settingsModel, false, true);

            if (GetDelayedAckNaks(searchResults.Events,
                    ackNakView,
                    utcTimeNow,
                    viewModel,
                    messageTypeUrlFormat,
                    groupByValues,
                    groupByFields))
            {
                // The expiry is an absolute time taken from the local clock, so the flag expires
                // 20 minutes after this call whatever happens in between.
                _cache.Add(cacheKey, true, DateTimeOffset.Now.AddMinutes(20));
            }
        }

        private void ProcessDelayedAckNaksPreLoaded(
            AckNackView ackNakView,
            DateTimeOffset utcTimeNow,
            InternalSearchResult searchResults,
            EventGroupListResult viewModel,
            string messageTypeUrlFormat,
            string groupByFields)
        {
            // Each pre-grouped result is checked on its own, and all of them feed the same
            // viewModel. Unlike the lazy path, the completeness result is not cached.
            foreach (FlowSearchResultGroupBy item in searchResults.Groups)
            {
                // Joins the group's values with " | ", so ["A","B"] becomes "A | B". Aggregate
                // without a seed throws InvalidOperationException if Values is empty.
                string values = item.Values.Aggregate((p, n) => p + " | " + n);

                GetDelayedAckNaks(
                    item.Events.ConvertAll(x => (FlowSearchResultEvent)x),
                    ackNakView,
                    utcTimeNow,
                    viewModel,
                    messageTypeUrlFormat,
                    values,
                    groupByFields);
            }
        }

        /// <summary>
        /// Wraps the filled view model as the only item of a collection rendered with the common
        /// scripts and the delayed-events template, and answers with an OK response.
        /// </summary>
        private ApiCollection CreateDelayedAckNaksResponse(EventGroupListResult viewModel)
        {
            var apiCollection = new Collection { Items = [] };
            apiCollection.Items.Add(new Item { Data = viewModel });
            apiCollection.Template = GetTemplates(["_CommonScripts", "AckNakDelayedEvents"]);

            return Response_Ok(apiCollection);
        }

        /// <summary>
        /// Logs the exception and still answers with an OK response. The client gets the exception
        /// message in an Error item rendered by the "Exception" template, not an HTTP error status.
        /// </summary>
        private ApiCollection HandleDelayedAckNaksError(Exception ex)
        {
            _log.Error("Error while checking for delayed ACK/NAKs for Log View", ex);

            var apiCollection = new Collection { Items = [] };
            apiCollection.Items.Add(new Item
            {
                Data = new Error
                {
                    Message = ex.Message,
                    Title = "Error"
                }
            });

            apiCollection.Template = GetTemplate("Exception");

            return Response_Ok(apiCollection);
        }

        /// <summary>
        /// Finds the start event for MatchingEvents[0], which must exist, so a view with an empty
        /// MatchingEvents list throws here. It returns false when no start event is found or the
        /// chain is incomplete or late. It returns true when the start date is to be skipped, or
        /// when the final matching event was found and nothing was late.
        /// </summary>
        private bool GetDelayedAckNaks(List<FlowSearchResultEvent> events,
            AckNackView ackNackView,
            DateTimeOffset utcTimeNow,
            EventGroupListResult viewModel,
            string messageTypeUrlFormat,
            string groupByValues,
            string groupByFields)
        {
            // Try to find the start event
            FlowSearchResultEvent startEvent = SourceManager.GetMatchedEvent(events, ackNackView.MatchingEvents[0], ackNackView.EndPointMatching);

            // Check if the start event was found, if not, return false
            if (startEvent == null)
            {
                // No start event means there is nothing to measure from, so the group counts as
                // incomplete and nothing is added to the view model.
                return false;
            }

            var firstEventDateTime = startEvent.LogDateTime;

            // Check if the event starts on a date to skip and return true if it should be skipped
            if (NonEventsHelper.SkipIfStartsOnThisDate(ackNackView.IgnoreDates, utcTimeNow, firstEventDateTime))
            {
                // A skipped date counts as handled (true), so the lazy path caches it just like a
                // complete chain.
                return true;
            }

            // Create a new group and add the start event
            GroupDetails group = CreateGroupWithStartEvent(startEvent, groupByValues, groupByFields, messageTypeUrlFormat);

            // The group holds the start event but is not yet in viewModel. It is added only if
            // ProcessMatchingEvents finds a late event.
            return ProcessMatchingEvents(events, ackNackView, viewModel, messageTypeUrlFormat, groupByValues, group, firstEventDateTime);
        }

        /// <summary>
        /// Builds a group whose first event has no icon, time difference or note, since nothing
        /// precedes the start event to measure against.
        /// </summary>
        private GroupDetails CreateGroupWithStartEvent(FlowSearchResultEvent startEvent, string groupByValues, string groupByFields, string messageTypeUrlFormat)
        {
            var group = new GroupDetails
            {
                Events = [],
                Values = groupByValues,
                Fields = groupByFields
            };

            group.Events.Add(CreateEventDetails(startEvent, messageTypeUrlFormat, groupByValues, null, null, null));
            return group;
        }

        /// <summary>
        /// Walks MatchingEvents from index 1. Each step measures from lastEventDateTime, which
        /// advances only when an event is found, so a missing step does not move the baseline.
        /// Example: start at 10:00, warning 5 min, error 10 min, next at 10:07 gives warning 10:05
        /// and error 10:10, so the event is late with a warning icon.
        /// </summary>
        private bool ProcessMatchingEvents(List<FlowSearchResultEvent> events, AckNackView ackNackView, EventGroupListResult viewModel, string messageTypeUrlFormat, string groupByValues, GroupDetails group, DateTimeOffset firstEventDateTime)
        {
            var completeEvent = true;
            var isGroupAdded = false;
            var lastEventDateTime = firstEventDateTime;
            FlowSearchResultEvent nextEvent = null;

            // Loop through all remaining events in ackNackView.MatchingEvents after index 0 and add them to the group
            foreach (MatchingEvent item in ackNackView.MatchingEvents.Skip(1))
            {
                nextEvent = SourceManager.GetMatchedEvent(events, item, ackNackView.EndPointMatching);
                // Both limits are relative to the previous found event, not to the start, so the
                // time spans of later steps do not add up.
                var warningTime = lastEventDateTime.Add(item.WarningTimeSpan);
                var errorTime = lastEventDateTime.Add(item.ErrorTimeSpan);

                if (nextEvent != null)
                {
                    if (IsEventDelayed(nextEvent, errorTime, warningTime))
                    {
                        completeEvent = false;
                        // isGroupAdded is passed by reference so the group is put into viewModel
                        // at most once, however many steps turn out late.
                        ProcessDelayedEvent(nextEvent, errorTime, warningTime, lastEventDateTime, group, viewModel, messageTypeUrlFormat, groupByValues, ref isGroupAdded);
                    }
                    else
                    {
                        // On-time events are added to the group without icon or note. They appear
                        // in the output only if some other step in the same group is late.
                        group.Events.Add(CreateEventDetails(nextEvent, messageTypeUrlFormat, groupByValues, null, null, null));
                    }

                    // The next step's limits are measured from this event's own time, even if it
                    // was late.
                    lastEventDateTime = nextEvent.LogDateTime;
                }
            }

            // nextEvent holds only the result of the last loop pass, so this checks whether the
            // final matching event was found. With a single matching event, the loop never runs
            // and nextEvent stays null.
            if (nextEvent == null)
            {
                // No event could be matched, can't complete this search.
                completeEvent = false;
            }

            // A total is set only for chains of three or more configured events. It spans the
            // start to the last found event, and it is set even when the group was never added to
            // viewModel.
            if (ackNackView.MatchingEvents.Count > 2)
            {
                var totalTimeDiff = ScaleDateTimeDifference(firstEventDateTime, lastEventDateTime);
                group.TimeDifferenceTotal = totalTimeDiff.ToReadableString();
            }

            return completeEvent;
        }

        /// <summary>
        /// The comparisons are strict, so an event stamped exactly at the warning or error time is
        /// on time. Passing the warning time alone is enough to count as late.
        /// </summary>
        private static bool IsEventDelayed(FlowSearchResultEvent nextEvent, DateTimeOffset errorTime, DateTimeOffset waringTime)
        {
            return nextEvent.LogDateTime > errorTime || nextEvent.LogDateTime > waringTime;
        }

        /// <summary>
        /// On the first late event, the group gets a 1-based Index equal to its position in
        /// viewModel.Groups. The late event is added with its icon, its gap from the previous event
        /// and a note. NumberOfEvents counts only late events, not every event in the group.
        /// </summary>
        private void ProcessDelayedEvent(FlowSearchResultEvent nextEvent, DateTimeOffset errorTime, DateTimeOffset waringTime, DateTimeOffset lastEventDateTime, GroupDetails group, EventGroupListResult viewModel, string messageTypeUrlFormat, string groupByValues, ref bool isGroupAdded)
        {
            string icon = DetermineEventIcon(nextEvent, errorTime, waringTime, group);

            var timeDif = ScaleDateTimeDifference(lastEventDateTime, nextEvent.LogDateTime);

            if (!isGroupAdded)
            {
                group.Index = viewModel.Groups.Count + 1;
                viewModel.Groups.Add(group);
                isGroupAdded = true;
            }

            group.Events.Add(CreateEventDetails(nextEvent, messageTypeUrlFormat, groupByValues, icon, timeDif.ToReadableString(), "Event arrived late"));
            viewModel.NumberOfEvents++;
        }

        /// <summary>
        /// Picks the per-event icon and keeps the group icon at the worst level seen. An error
        /// always overwrites the group icon. A warning sets it only while it is empty, so a later
        /// warning never downgrades an earlier error. The last return is reached only for events
        /// that pass neither limit, which IsEventDelayed already filters out.
        /// </summary>
        private static string DetermineEventIcon(FlowSearchResultEvent nextEvent, DateTimeOffset errorTime, DateTimeOffset waringTime, GroupDetails group)
        {
            if (nextEvent.LogDateTime > errorTime)
            {
                group.Icon = "far fa-fw fa-times-circle text-danger";
                return "far fa-fw fa-times-circle text-danger";
            }

            if (nextEvent.LogDateTime > waringTime)
            {
                if (String.IsNullOrWhiteSpace(group.Icon))
                {
                    group.Icon = "far fa-fw fa-triangle-exclamation text-warning";
                }
                return "far fa-fw fa-triangle-exclamation text-warning";
            }

            return "far fa-fw fa-times-circle text-danger";
        }

        /// <summary>
        /// Times use the round-trip "o" format, once as stored and once converted to UTC. Message
        /// type and endpoint names fall back to the raw name and URI fields when the related
        /// objects are null. The link is messageTypeUrlFormat with the message type id put in place
        /// of {0}.
        /// </summary>
        private EventDetails CreateEventDetails(FlowSearchResultEvent eventItem, string messageTypeUrlFormat, string groupByValues, string icon, string timeDifference, string note)
        {
            var eventDetails = new EventDetails
            {
                LogDateTime = eventItem.LogDateTime.ToString("o"),
                LogDateTimeUTC = eventItem.LogDateTime.ToUniversalTime().ToString("o"),
                MessageType = new
                {
                    Id = eventItem.MessageTypeId,
                    Name = eventItem.MessageType == null ? eventItem.OriginalMessageTypeName : eventItem.MessageType.Name,
                    Link = string.Format(messageTypeUrlFormat, eventItem.MessageTypeId)
                },
                EndPoint = new
                {
                    Name = eventItem.EndPoint == null ? eventItem.EndpointName : eventItem.EndPoint.Name,
                    URI = eventItem.EndPoint == null ? eventItem.EndpointUri : eventItem.EndPoint.URI
                },
                SearchFieldValue = groupByValues
            };

            // A null icon, time difference or note leaves that property unset, which is how the
            // start and on-time events differ from late ones.
            if (icon != null)
            {
                eventDetails.EventIcon = icon;
            }

            if (timeDifference != null)
            {
                eventDetails.EventTimeDifference = timeDifference;
            }

            if (note != null)
            {
                eventDetails.Note = note;
            }

            return eventDetails;
        }

        /// <summary>
        /// Trims precision from the gap, using the Hours and Minutes components and not the totals.
        /// Example: 3:10:25.300 has Hours 3, so the seconds are dropped (3:10:00.300), and Minutes
        /// 10 drops the milliseconds, giving 3:10:00. A gap of 1.01:00:30 has Hours 1, so its
        /// seconds stay. Negative gaps have negative components and are never trimmed.
        /// </summary>
        private static TimeSpan ScaleDateTimeDifference(DateTimeOffset lastEventDateTime, DateTimeOffset nextEventDateTime)
        {
            var eventTimeDif = nextEventDateTime - lastEventDateTime;

            if (eventTimeDif.Hours > 2)
            {
                eventTimeDif = eventTimeDif.Subtract(new TimeSpan(0, 0, 0, eventTimeDif.Seconds));
            }

            if (eventTimeDif.Minutes > 2)
            {
                eventTimeDif = eventTimeDif.Subtract(new TimeSpan(0, 0, 0, 0, eventTimeDif.Milliseconds));
            }

            return eventTimeDif;
        }

        /// <summary>
        /// Created along with the instance; the setter is private, so only this class can replace
        /// it.
        /// </summary>
        internal DurationStatistics DurationStatistics { get; private set; } = new DurationStatistics();

        /// <inheritdoc />
        public ServiceApi(string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings) : base(version, ref apiConnection, currentUser, ref settings, typeof(ServiceApi))
        {
            // The settings passed in must actually be ExtendedServiceSettings, or the cast throws
            // InvalidCastException and the object is not built.
            _settings = (ExtendedServiceSettings)settings;
            
            // Create the in-memory cache
            _cache = new CachingService(CacheManager.Instance.GetCache(nameof(ServiceApi)));
        }

        /// <inheritdoc />
        public override ApiCollection Configuration()
        {
            // Any failure, including while building the configuration collection, becomes a 500
            // with a generic message. The details and the cache key go only to the log.
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                // Answers with an ETag so clients can tell whether the configuration changed.
                return Response_Ok_WithEtag(GetCollectionConfiguration());
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to load configuration settings. Cache key: {ConfigurationCacheKey}. Ensure Settings.json is valid and accessible.", ex);
                return Response_InternalServerError("500", "Failed to load settings.", $"Review the diagnostics log file for more details.");
            }
        }

        /// <inheritdoc />
        public override ApiCollection SaveConfiguration(string configuration)
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                // The posted JSON is upgraded before it is validated, so a body in an older format
                // is checked against the newest version's rules.
                var settingsModel = RefreshToLatestVersion(JsonToSettings<RemoteConfigurationSettingsModel>(configuration, Libraries.Models.Generic.Converters.ProtectedStringConverterSettings.None));

                // Validate
                if (!VerifyConfiguration(settingsModel, out List<Error> errors))
                {
                    // A failed validation returns the error list and leaves _settings, the caches
                    // and the settings file untouched.
                    return Response_BadRequest("400", "Error in configuration", "Correct the errors and retry the save operation again", errors);
                }

                // Update the current setting
                settingsModel = UpdateServiceSettingsFromModel(ref _settings, settingsModel);

                // Remove all existing CachedItems for AckNackViews and NonEventViews
                foreach (string ackNakViewName in settingsModel.AckNackViews.Select(item => item.Name))
                {
                    // The trailing underscore keeps a view named "View1" from clearing keys of
                    // "View10", because "View10_x" does not start with "View1_". Only names in the
                    // newly saved model are matched, so entries of views no longer in the model
                    // are not removed here.
                    InvalidateCacheByPrefix(ackNakViewName + "_");
                    SourceManager.InvalidateCache(ackNakViewName + "_");
                }

                foreach (string nonEventName in settingsModel.NonEventViews.Select(item => item.Name))
                {
                    InvalidateCacheByPrefix(nonEventName + "_");
                    SourceManager.InvalidateCache(nonEventName + "_");
                }

                // SettingsModel are always authoritative
                WriteToSettingsFileJson(settingsModel);

                // Time reset
                ClearDurationStatistics();

                // Force refresh of Source data from cache in next Source() call
                _oldSource = null;

                // This Cache instance is separate from _cache. Removing the configuration key
                // makes the next Configuration call rebuild its data from the new settings.
                var cache = new Cache();
                cache.Remove(ConfigurationCacheKey);

                // Answers with the rebuilt configuration and without an ETag, unlike
                // Configuration.
                return Response_Ok(GetCollectionConfiguration());
            }
            catch (Exception ex)
            {
                var detail = "Failed to save the configuration.";

                _log.Error(detail, ex);

                return Response_InternalServerError("500", "Error", detail + " Contact the system administrator. See the diagnostics log file for more information.");
            }
        }

        public override Source Source()
        {
            // The authentication check runs outside the try, so unauthorized calls are neither
            // logged nor wrapped.
            if (!IsAuthenticated())
            {
                return Source_Unauthorized();
            }

            try
            {
                // InternalSource runs only when SourceCacheKey is missing or expired. The result
                // is then kept for DefaultCacheTime seconds from now.
                Source source = _cache.GetOrAdd(SourceCacheKey,
                    () => InternalSource(),
                    DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));

                return Source_Ok_WithEtag(source);
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to retrieve source data. Cache key: {SourceCacheKey}, Cache time: {_settings.DefaultCacheTime}s", ex);
                // Rethrows as InvalidOperationException with the original as inner exception,
                // instead of returning an error response as Configuration does.
                throw new InvalidOperationException($"Failed to retrieve source data. Cache key: {SourceCacheKey}, Cache time: {_settings.DefaultCacheTime}s. See diagnostics log for details.", ex);
            }


        }

        /// <summary>
        /// Invalidates all cache entries that start with the specified prefix.
        /// </summary>
        /// <param name="prefix">The prefix to match cache keys against.</param>
        private void InvalidateCacheByPrefix(string prefix)
        {
            // Get all cache keys and filter by prefix
            var keysToRemove = ((KeyedMemoryCacheProvider)_cache.CacheProvider).Keys
                .Where(key => key.StartsWith(prefix, StringComparison.Ordinal))
                .ToList(); // Materialize to avoid collection modification during enumeration

            // The removals act on the copied key list, and matching is ordinal, so it is
            // case-sensitive.
            foreach (string key in keysToRemove)
            {
                _cache.Remove(key);
            }
        }

        /// <summary>
        /// Changes the given model in place and returns the same instance. Each step fires only
        /// when Version equals its predecessor and then sets the next version, so a "1.0" model
        /// climbs through every step in order. A version no step matches passes through with only
        /// collections initialized. The order matters: view collections must be non-null before the
        /// 1.3 step iterates them.
        /// </summary>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            // Initialize null collections to prevent null reference exceptions during upgrades
            InitializeNullCollections(settingsModel);

            // Upgrade to version 1.1
            UpgradeToVersion11(settingsModel);

            // Upgrade to version 1.2
            UpgradeToVersion12(settingsModel);

            // Initialize any new null collections from earlier upgrades
            InitializeNullCollections(settingsModel);

            // Initialize null collections in nested views
            InitializeViewCollections(settingsModel);

            // Upgrade to version 1.3
            UpgradeToVersion13(settingsModel);

            // Upgrade to version 1.4
            UpgradeToVersion14(settingsModel);

            // Upgrade to version 1.5
            UpgradeToVersion15(settingsModel);

            // Upgrade to version 2.0
            UpgradeToVersion20(settingsModel);

            // Upgrade to version 2.1
            UpgradeToVersion21(settingsModel);

            // Upgrade to version 2.2
            UpgradeToVersion22(settingsModel);

            // Upgrade to version 2.3
            UpgradeToVersion23(settingsModel);

            // Upgrade to version 2.4
            UpgradeToVersion24(settingsModel);

            // Upgrade to version 2.5
            UpgradeToVersion25(settingsModel);

            return settingsModel;
        }

        /// <summary>
        /// Replaces null view lists with empty ones, so the upgrade steps can enumerate them
        /// without null checks.
        /// </summary>
        private static void InitializeNullCollections(SettingsModel settingsModel)
        {
            // Ensure top-level view collections are not null
            settingsModel.AckNackViews ??= [];
            settingsModel.NonEventViews ??= [];
        }

        /// <summary>
        /// Fills in null lists and objects inside each view, including DaysOfWeek on every
        /// interval. These must run before steps that assume the nested parts exist.
        /// </summary>
        private static void InitializeViewCollections(SettingsModel settingsModel)
        {
            foreach (var ackNakView in settingsModel.AckNackViews)
            {
                ackNakView.MatchingEvents ??= [];
                ackNakView.IgnoreDates ??= [];
            }

            foreach (var nonEventView in settingsModel.NonEventViews)
            {
                nonEventView.TimeConfiguration ??= new NonEventTimeConfiguration();
                nonEventView.TimeConfiguration.Intervals ??= [];

                // Initialize DaysOfWeek in PartialIntervals
                foreach (var partialInterval in nonEventView.TimeConfiguration.Intervals)
                {
                    partialInterval.DaysOfWeek ??= new DaysOfWeek();
                }
            }
        }

        /// <summary>
        /// Steps like this one only raise the version number and change no data.
        /// </summary>
        private static void UpgradeToVersion11(SettingsModel settingsModel)
        {
            if (Strings.Compare(settingsModel.Version, "1.0"))
            {
                settingsModel.Version = "1.1";
            }
        }

        private static void UpgradeToVersion12(SettingsModel settingsModel)
        {
            if (Strings.Compare(settingsModel.Version, "1.1"))
            {
                settingsModel.Version = "1.2";
            }
        }

        /// <summary>
        /// Models coming from 1.2 get every view enabled, since the version they came from carried
        /// no Enabled flag.
        /// </summary>
        private static void UpgradeToVersion13(SettingsModel settingsModel)
        {
            if (Strings.Compare(settingsModel.Version, "1.2"))
            {
                settingsModel.Version = "1.3";

                // Add Enabled property to all NonEventViews items if needed
                settingsModel.NonEventViews.ForEach(x => x.Enabled = true);
                settingsModel.AckNackViews.ForEach(x => x.Enabled = true);
            }
        }

        /// <summary>
        /// Models coming from 1.3 get the max-events-in-group check switched off, with both
        /// thresholds set to 2.
        /// </summary>
        private static void UpgradeToVersion14(SettingsModel settingsModel)
        {
            if (Strings.Compare(settingsModel.Version, "1.3"))
            {
                settingsModel.AckNackViews.ForEach(x => x.MaxEventsInGroupEnabled = false);
                settingsModel.AckNackViews.ForEach(x => x.MaxEventsInGroupErrorThreshold = 2);
                settingsModel.AckNackViews.ForEach(x => x.MaxEventsInGroupWarningThreshold = 2);

                settingsModel.Version = "1.4";
            }
        }

        private static void UpgradeToVersion15(SettingsModel settingsModel)
        {
            if (Strings.Compare(settingsModel.Version, "1.4"))
            {
                settingsModel.Version = "1.5";
            }
        }

        private static void UpgradeToVersion20(SettingsModel settingsModel)
        {
            if (Strings.Compare(settingsModel.Version, "1.5"))
            {
                settingsModel.Version = "2.0";
            }
        }

        private static void UpgradeToVersion21(SettingsModel settingsModel)
        {
            if (!Strings.Compare(settingsModel.Version, "2.0"))
            {
                return;
            }

            // Models coming from 2.0 get the long-running-query warning switched on with a
            // duration of 60.
            settingsModel.LongRunningQueryWarningEnabled = true;
            settingsModel.LongRunningQueryDurationWarning = 60;

            foreach (var item in settingsModel.NonEventViews)
            {
                item.SchedulingIntervals ??= [];
            }

            foreach (var item in settingsModel.AckNackViews)
            {
                item.SchedulingIntervals ??= [];
            }

            // Runs before the version is set to 2.1, while still in the 2.0 step, so it only ever
            // touches models just coming from 2.0.
            FixMaxEventsGroupCasing(settingsModel);

            settingsModel.Version = "2.1";
        }

        // Fix MaxEventsinGroup Error and Warning Casing in existing configuration files
        private static void FixMaxEventsGroupCasing(SettingsModel settingsModel)
        {
            // With no ACK/NAK views there is nothing to copy, and the settings file is not read at
            // all.
            if (settingsModel.AckNackViews == null || settingsModel.AckNackViews.Count == 0)
            {
                return;
            }

            // Reads the settings file stored on disk, not the configuration being saved. Values
            // are copied from the old key spelling by exact key name.
            var jsonSettings = JObject.Parse(ReadFromSettingsFileFromDisk());

            if (jsonSettings["AckNackViews"] == null)
            {
                return;
            }

            foreach (JToken anv in jsonSettings["AckNackViews"])
            {
                // Check for old casing - Error: MaxEventsinGroupErrorThreshold (lowercase 'i'), Warning: MaxEventsinGroupWarningThreshold (lowercase 'i')
                if (anv["MaxEventsinGroupErrorThreshold"] != null && anv["MaxEventsinGroupWarningThreshold"] != null)
                {
                    // Views are matched by exact Name, and both keys must be present. The int
                    // casts throw if either value is not a number.
                    var ackNakView = settingsModel.AckNackViews.FirstOrDefault(v => v.Name == (string)anv["Name"]);

                    if (ackNakView != null)
                    {
                        ackNakView.MaxEventsInGroupErrorThreshold = (int)anv["MaxEventsinGroupErrorThreshold"];
                        ackNakView.MaxEventsInGroupWarningThreshold = (int)anv["MaxEventsinGroupWarningThreshold"];
                    }
                }
            }
        }

        /// <summary>
        /// Each NonEventView must have a non-null MonthlyIntervals list at this point, because it
        /// is iterated without a null check.
        /// </summary>
        private static void UpgradeToVersion22(SettingsModel settingsModel)
        {
            if (!Strings.Compare(settingsModel.Version, "2.1"))
            {
                return;
            }

            // Set Enabled = true for all MonthlyInterval items in NonEventViews
            foreach (var nonEventView in settingsModel.NonEventViews)
            {
                foreach (var monthlyInterval in nonEventView.MonthlyIntervals)
                {
                    monthlyInterval.Enabled = true;
                }
            }

            settingsModel.Version = "2.2";
        }

        private static void UpgradeToVersion23(SettingsModel settingsModel)
        {
            if (!Strings.Compare(settingsModel.Version, "2.2"))
            {
                return;
            }

            // Like the 2.1 step, this reads the stored file on disk and copies the value from the
            // misspelled key onto the view with the same Name. The bool cast throws if that value
            // is not a boolean.
            var jsonSettings = JObject.Parse(ReadFromSettingsFileFromDisk());

            if (jsonSettings["NonEventViews"] != null)
            {
                foreach (JToken nonEventView in jsonSettings["NonEventViews"])
                {
                    // Migrate FullIntervallEvaluationEnabled to FullIntervalEvaluationEnabled (Version 2.3)
                    if (nonEventView["FullIntervallEvaluationEnabled"] != null)
                    {
                        var nonEventViewModel = settingsModel.NonEventViews.FirstOrDefault(v => v.Name == (string)nonEventView["Name"]);

                        if (nonEventViewModel != null)
                        {
                            nonEventViewModel.FullIntervalEvaluationEnabled = (bool)nonEventView["FullIntervallEvaluationEnabled"];
                        }
                    }
                }
            }

            // The version is raised even when the file has no NonEventViews key or no view carries
            // the old key.
            settingsModel.Version = "2.3";
        }
    }
}

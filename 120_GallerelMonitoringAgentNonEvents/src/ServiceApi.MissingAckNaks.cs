/*
 * Builds and saves two monitoring views as JSON collections. For monthly intervals, it works out
 * clear-period details and assembles an edit item with its settings. SaveMonthlyInterval
 * deserializes the posted data, verifies it, copies the editable fields onto the stored interval
 * and writes the whole settings file back. ShowMissingAckNaks serves a cached collection and
 * builds it only when that collection is empty. To build it, the code computes a search window,
 * fetches grouped search results and walks each group's events through the view's chain of
 * matching events, so that groups with a missing reply are flagged with icons. _cache is shared by
 * three things: the collection (one minute), the search results (one minute) and a per-group done
 * flag (twenty minutes).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Flurl;
using LazyCache;
using log4net;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Collection_Json = Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.NonEvents.Contracts;
using Gallerel.MonitoringAgent.NonEvents.Helpers;
using Gallerel.MonitoringAgent.NonEvents.Models;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings;
using Gallerel.MonitoringAgent.NonEvents.Models.ViewModels;
using Gallerel.Libraries.Contracts.ServiceContracts;
namespace Gallerel.MonitoringAgent.NonEvents
{
	#region ServiceApi

	public partial class ServiceApi : MonitoringAgentServiceApiBase, INonEventContract, IMonitorAgentService, IBaseContract
	{
		#region Monthly INonEventView

		/// <summary>
		/// Helper method to calculate clear period information for a monthly interval.
		/// </summary>
		/// <param name="monthlyInterval">The monthly interval configuration</param>
		/// <param name="dateInterval">The date interval</param>
		/// <returns>Tuple containing (dateIntervalClearPeriod as string, isError as bool, isActiveForCurrentPeriod as bool)</returns>
		private static (string dateIntervalClearPeriod, bool isError, bool isActiveForCurrentPeriod) CalculateClearPeriodInfo(MonthlyInterval monthlyInterval, DateTimeInterval dateInterval)
		{
			// These defaults are returned unchanged when ClearDateTime is blank or does not parse:
			// an empty period, no error, and not active.
			string dateIntervalClearPeriod = string.Empty;
			bool isError = false;
			bool isActiveForCurrentPeriod = false;

			// Both checks must pass, so a non-blank value that TryParseDate rejects yields the
			// defaults instead of an exception.
			if (!string.IsNullOrWhiteSpace(monthlyInterval.ClearDateTime) && NonEventsHelper.TryParseDate(monthlyInterval.ClearDateTime, out var clearDate))
			{
				// Only the Start of the computed interval is used for display, because
				// FormatClearPeriod derives the end itself. A start on day 5 of a month shows an
				// end on day 4 of the next month.
				dateIntervalClearPeriod = FormatClearPeriod(SourceManager.GetDatesForMonthlyInterval(clearDate, monthlyInterval));

				// The comparisons use a second, invariant-culture parse of the same string. The
				// DateTime converts implicitly to DateTimeOffset, which applies the local offset
				// unless the value is UTC.
				var parsedClearDateTime = DateTime.Parse(monthlyInterval.ClearDateTime, CultureInfo.InvariantCulture);
				// The flag is an error only when the clear time falls strictly before the current
				// interval starts. A clear time equal to Start is neither an error nor active.
				isError = parsedClearDateTime < dateInterval.Start;
				isActiveForCurrentPeriod = IsClearDateTimeActive(parsedClearDateTime, dateInterval);
			}

			return (dateIntervalClearPeriod, isError, isActiveForCurrentPeriod);
		}

		/// <summary>
		/// Formats the clear period dates for display.
		/// </summary>
		private static string FormatClearPeriod(DateTimeInterval dateIntervalClearPeriod)
		{
			// The end is one month after Start minus one day and ignores the interval's own End.
			// The result is a whole month shown as two dates without times.
			return $"{dateIntervalClearPeriod.Start:yyyy-MM-dd} - {dateIntervalClearPeriod.Start.AddMonths(1).AddDays(-1):yyyy-MM-dd}";
		}

		/// <summary>
		/// Determines if the clear date time is active within the current interval.
		/// </summary>
		private static bool IsClearDateTimeActive(DateTimeOffset parsedClearDateTime, DateTimeInterval dateInterval)
		{
			// Both bounds are exclusive, so a clear time exactly at Start or exactly one month
			// later counts as inactive.
			return parsedClearDateTime > dateInterval.Start && parsedClearDateTime < dateInterval.Start.AddMonths(1);
		}

		/// <summary>
		/// Helper method to create a Collection_Json.Item for monthly interval edit display.
		/// </summary>
		private Item CreateMonthlyIntervalEditItem(
			NonEventView nonEventView,
			MonthlyInterval monthlyInterval,
			SettingsModel settingsModel,
			long count,
			string searchJson,
			DateTimeInterval dateInterval,
			(string dateIntervalClearPeriod, bool isError, bool isActiveForCurrentPeriod) clearPeriodInfo)
		{
			// The next period shifts both ends by one month. AddMonths clamps the day to the
			// target month's length, so a 31st moved into a 30-day month becomes the 30th.
			string nextPeriod = FormatMonthlyPeriod(dateInterval.Start.AddMonths(1), dateInterval.End.AddMonths(1));
			string currentPeriod = FormatMonthlyPeriod(dateInterval.Start, dateInterval.End);

			// datasourceQueryData wraps searchJson in a single-quoted JSON-like string and escapes
			// its apostrophes with a backslash so the quoting survives. logViewIdHref is a
			// double-brace expression passed through as text, not evaluated here.
			var item = new Item
			{
				Data = new
				{
					monthlyIntervalResourceName = SourceManager.GetMonthlyResourceName(nonEventView, monthlyInterval),
					count,
					datasourceQueryData = @"{'searchJson':'" + searchJson.Replace("'", "\\'") + @"' }",
					logViewIdHref = "{{actionApi.href.logView(" + nonEventView.LogViewId + ", logViewHrefSearchJson)}}",
					description = monthlyInterval.Description,
					source = NonEventsStaticValues.GetAuthenticationMethodName(nonEventView.AuthenticationType),
					dateInterval = new
					{
						start = dateInterval.Start.ToString("o"),
						end = dateInterval.End.ToString("o")
					},
					settings = CreateMonthlyIntervalSettings(monthlyInterval, settingsModel, nextPeriod, currentPeriod, clearPeriodInfo)
				}
			};

			return item;
		}

		/// <summary>
		/// Formats a monthly period string for display.
		/// </summary>
		private static string FormatMonthlyPeriod(DateTimeOffset start, DateTimeOffset end)
		{
			// Only the calendar dates are kept; the times and offsets of both ends are dropped
			// from the display string.
			return $"{start:yyyy-MM-dd} - {end:yyyy-MM-dd}";
		}

		/// <summary>
		/// Creates the settings object for monthly interval.
		/// </summary>
		private static object CreateMonthlyIntervalSettings(
			MonthlyInterval monthlyInterval,
			SettingsModel settingsModel,
			string nextPeriod,
			string currentPeriod,
			(string dateIntervalClearPeriod, bool isError, bool isActiveForCurrentPeriod) clearPeriodInfo)
		{
			// Warning and Error are dereferenced without checks, so a null threshold object throws
			// a NullReferenceException here.
			return new
			{
				environment = settingsModel.Environment,
				clearDateTime = monthlyInterval.ClearDateTime,
				startDay = monthlyInterval.StartDay,
				endDay = monthlyInterval.EndDay,
				dateIntervalNextPeriod = nextPeriod,
				dateIntervalClearPeriod = clearPeriodInfo.dateIntervalClearPeriod,
				dateIntervalCurrentPeriod = currentPeriod,
				isActiveForCurrentPeriod = clearPeriodInfo.isActiveForCurrentPeriod,
				isError = clearPeriodInfo.isError,
				warningMin = monthlyInterval.Warning.Min,
				warningMax = monthlyInterval.Warning.Max,
				warningLogText = monthlyInterval.Warning.LogText,
				errorMin = monthlyInterval.Error.Min,
				errorMax = monthlyInterval.Error.Max,
				errorLogText = monthlyInterval.Error.LogText
			};
		}

		/// <summary>
		/// Handles error for EditMonthlyInterval method.
		/// </summary>
		private ApiCollection HandleEditMonthlyIntervalError(string resourceName, Exception ex)
		{
			// The same text is logged together with the exception and also shown to the user, who
			// gets an added pointer to the diagnostics file.
			string message = $"There is a problem presenting the 'Edit' modal for the Non-Events Monthly Interval configuration: '{resourceName}'.";
			_log.Error(message, ex);

			Collection collection = new()
			{
				Items =
				[
					new() { Data = new Error { Title = "Error", Message = $"{message} Please review the diagnostics file for additional information." }}
				],
				Template = GetTemplate("Exception")
			};

			// An OK response is returned even for the failure; the client can tell it apart only
			// by the Error item and the Exception template.
			return Response_Ok(collection);
		}

		/// <summary>
		/// Takes the whole interval as JSON in data. resourceName appears only in the not-found
		/// message, and the target interval is located by the NameFromView carried inside data.
		/// </summary>
		public ApiCollection SaveMonthlyInterval(string resourceName, string categoryName, string applicationName, string data)
		{
			// Authentication is checked before anything is deserialized or the settings file is
			// read.
			if (!IsAuthenticated())
				return Response_Unauthorized();

			// The result is used without a null check, so data must hold a JSON object that maps
			// onto MonthlyInterval.
			MonthlyInterval monthlyInterval = JsonConvert.DeserializeObject<MonthlyInterval>(data);

			SettingsModel settingsModel = ReadFromSettingsFileJson<SettingsModel>();
			// applicationName is URL-decoded before it is compared, and the first view with an
			// exactly equal name is taken.
			NonEventView nonEventView = settingsModel.NonEventViews.FirstOrDefault(v => v.Name == UrlEncodedToString(applicationName));

			// VerifyMonthlyInterval appends one Error per problem to this list through the ref
			// parameter.
			List<Error> errors = [];

			if (!VerifyMonthlyInterval(nonEventView, monthlyInterval, ref errors))
			{
				// The messages are joined with ", ", so two problems give "A, B" after the fixed
				// prefix text.
				var errorResult = string.Join(", ", errors.Select(query => query.Message));
				return Response_BadRequest("400", $"Error in configuration", $"Correct the errors and save again. {errorResult}", errors);
			}

			//Update values
			var existingMonthlyInterval = GetMonthlyIntervalFromResourceName(monthlyInterval.NameFromView, nonEventView);

			// A null here means no interval currently has the name the client loaded. The response
			// tells the user to resynchronize rather than create a new interval.
			if (existingMonthlyInterval == null)
			{
				return Response_BadRequest(
					"400", 
					"Error: Resource not found in collection", 
					$"MonthlyInterval '{resourceName}' does not exists since someone either changed the name or removed the monthly interval configuration. Either wait a while or press the synchronize button and then retry the operation.", 
					null);
			}

			// The interval is removed, mutated and re-added, so it ends up last in the list. The
			// early returns below never reach WriteToSettingsFileJson, so the file is left
			// unchanged on those paths.
			nonEventView.MonthlyIntervals.Remove(existingMonthlyInterval);

			// Only these fields are copied from the posted data; the name is untouched, and
			// ClearDateTime is handled separately below.
			existingMonthlyInterval.Description = monthlyInterval.Description;
			existingMonthlyInterval.StartDay = monthlyInterval.StartDay;
			existingMonthlyInterval.EndDay = monthlyInterval.EndDay;
			existingMonthlyInterval.Warning.Min = monthlyInterval.Warning.Min;
			existingMonthlyInterval.Warning.Max = monthlyInterval.Warning.Max;
			existingMonthlyInterval.Warning.LogText = monthlyInterval.Warning.LogText;
			existingMonthlyInterval.Error.Min = monthlyInterval.Error.Min;
			existingMonthlyInterval.Error.Max = monthlyInterval.Error.Max;
			existingMonthlyInterval.Error.LogText = monthlyInterval.Error.LogText;

			// StatusOk is set up front, and Message is filled only on the invalid-date path.
			ExecutedActionMessage executedActionMessage = new()
			{
				StatusOk = true
			};

			Collection_Json.Collection collection = new()
			{
				Items = []
			};

			//Clear message
			if (!string.IsNullOrWhiteSpace(monthlyInterval.ClearDateTime))
			{ 
				//Try parse string to DateTime
				if (!NonEventsHelper.TryParseDate(monthlyInterval.ClearDateTime, out DateTime parsedDateTime))
				{
					// The rejected raw input is echoed back in the message so the user can see
					// exactly what failed to parse.
					executedActionMessage.Message = $"Invalid date time for Clear Date Time: {monthlyInterval.ClearDateTime}";
					return Response_BadRequest("400", "Error", executedActionMessage.Message, null);
				}

				// The parsed value is stored in round-trip "o" format. A blank ClearDateTime skips
				// this block and keeps whatever value is already stored.
				existingMonthlyInterval.ClearDateTime = parsedDateTime.ToString("o");
			}

			//Save
			nonEventView.MonthlyIntervals.Add(existingMonthlyInterval);
			// The entire settings model is written back, including the view with its re-added
			// interval.
			WriteToSettingsFileJson(settingsModel);

			// The resource name is recomputed from the updated interval so the client can address
			// it afterwards.
			collection.Items.Add(new Item
			{
				Data = new
				{
					executedActionMessage,
					monthlyIntervalResourceName = SourceManager.GetMonthlyResourceName(nonEventView, existingMonthlyInterval)
				}
			});

			return Response_Ok(collection);
		}

		#endregion


		#region INonEventView

		/// <summary>
		/// Returns the cached collection for this resource if it already has items; otherwise it
		/// builds the missing-transactions report into that same cached instance. categoryName and
		/// applicationName are not read.
		/// </summary>
		public ApiCollection ShowMissingAckNaks(string resourceName, string categoryName, string applicationName)
		{
			//Check cache
			var collection = GetCachedCollectionOrCreateNew(resourceName, out string cacheKeyCollection);

			// Locking the shared cached instance makes concurrent requests for one resource wait
			// for a single build. The later caller then finds Items filled and returns them.
			lock (collection)
			{

			// A non-empty collection is served as is until its one-minute cache entry expires, and
			// that includes an error item from a failed build.
			if (collection.Items.Count > 0)
				return Response_Ok(collection);

			try
			{
				// The settings file is read afresh on every build, so edits take effect once the
				// cached collection expires.
				var settingsModel = Gallerel.Libraries.Service.ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
				var ackNakView = settingsModel.AckNackViews.FirstOrDefault(anv => anv.Name == resourceName);

				// The out values feed later steps: utcTimeNow sets the deadlines, fromDate and
				// toDate go into the view model, uri drives the search, and searchJson builds the
				// log-view link.
				PrepareAckNakView(ackNakView, out DateTimeOffset utcTimeNow, out DateTimeOffset fromDate, out DateTimeOffset toDate, out string uri, out string searchJson);

				var logView = LogViewHelper.GetLogView(ackNakView);

				var groupByFields = GetGroupByFields(ackNakView, logView);

				// This choice decides both how the search is run and which processing branch runs
				// further down.
				var groupByLazyLoading = FlowSearchHelper.IsGroupByLazyLoading(logView, ackNakView.URI);

				// The search results are cached under the view name, separately from the
				// collection, for one minute.
				var searchResults = GetOrFetchSearchResults(ackNakView, uri, settingsModel, groupByLazyLoading);

				var messageTypeUrlFormat = BuildMessageTypeUrlFormat(ackNakView);

				var viewModel = CreateMissingAckNaksViewModel(ackNakView, fromDate, toDate, searchJson);

				ConfigureMissingAckNaksViewModel(ackNakView, viewModel);

				ProcessMissingAckNaksSearchResults(
					ackNakView,
					utcTimeNow,
					settingsModel,
					searchResults,
					viewModel,
					messageTypeUrlFormat,
					groupByFields,
					groupByLazyLoading);

				collection.Items.Add(new Item
				{
					Data = viewModel
				});

				// Two templates are combined: shared scripts plus the missing-events view.
				collection.Template = GetTemplates(["_CommonScripts", "AckNakMissingEvents"]);
			}
			catch (Exception ex)
			{
				// Any exception replaces whatever items were added so far with a single error
				// item; the response is still OK.
				HandleMissingAckNaksError(resourceName, collection, ex);
			}
			}

			return Response_Ok(collection);
		}

		/// <summary>
		/// Helper method to get or create the cached collection for missing ACK/NAKs.
		/// </summary>
		private Collection_Json.Collection GetCachedCollectionOrCreateNew(string resourceName, out string cacheKeyCollection)
		{
			// The cache key is built from the resource name alone, so each resource has one cached
			// collection.
			cacheKeyCollection = "Collection_ACKNAK_" + resourceName;
			var collection = _cache.Get<Collection_Json.Collection>(cacheKeyCollection);

			if (collection == null)
			{
				collection = new Collection_Json.Collection
				{
					Items = []
				};

				// The empty collection is cached before it is filled, so every request within the
				// minute gets the same instance to lock and fill.
				_cache.Add(cacheKeyCollection, collection, DateTimeOffset.Now.AddMinutes(1));
			}

			return collection;
		}

		/// <summary>
		/// Helper method to get or fetch cached search results.
		/// </summary>
		private InternalSearchResult GetOrFetchSearchResults(AckNackView ackNakView, string uri, SettingsModel settingsModel, bool groupByLazyLoading)
		{
			// The key is built from the view name, not from the uri, so a changed time window
			// within the minute still reuses the earlier results.
			string cacheKeySearchResult = "SearchResult_" + ackNakView.Name;
			var searchResults = _cache.Get<InternalSearchResult>(cacheKeySearchResult);

			if (searchResults == null)
			{
				searchResults = FlowSearchHelper.DoFlowSearch(ackNakView, uri, settingsModel, groupByLazyLoading, false);
				_cache.Add(cacheKeySearchResult, searchResults, DateTimeOffset.Now.AddMinutes(1));
			}

			return searchResults;
		}

		/// <summary>
		/// Helper method to create the missing ACK/NAKs view model.
		/// </summary>
		private EventGroupListResult CreateMissingAckNaksViewModel(AckNackView ackNakView, DateTimeOffset fromDate, DateTimeOffset toDate, string searchJson)
		{
			// GraceInfo indexes MatchingEvents[0] and [1], so the view needs at least two matching
			// events or this throws. An empty IgnoreDates list is passed on as null.
			return new EventGroupListResult
			{
				Title = "Missing transactions report",
				LogViewName = ackNakView.Name,
				MaxNumberOfGroups = ackNakView.SearchMaxNumberOfGroups,
				IgnoreDates = GetIgnoreDates(ackNakView.IgnoreDates != null && ackNakView.IgnoreDates.Count > 0 ? ackNakView.IgnoreDates : null),
				Description = ackNakView.Description,
				GraceTimeSpan = TimeSpans.ToReadableString(ackNakView.Grace, 0, Libraries.Common.Generic.TimeSpans.DisplayFormat.Full),
				GraceInfo = $"First message type is '{ackNakView.MatchingEvents[0].MessageType}' which then follows by a '{ackNakView.MatchingEvents[1].MessageType}'. The shortest monitoring time is {TimeSpans.ToReadableString(ackNakView.Grace, 0, Libraries.Common.Generic.TimeSpans.DisplayFormat.Full)}",
				HasSchedule = ackNakView.SchedulingEnabled,
				ScheduleCount = ackNakView.SchedulingEnabled ? ackNakView.SchedulingIntervals.Count : 0,
				SearchTimeSpan = new SearchTimeSpanViewModel
				{
					FromDateTime = fromDate.DateTime,
					ToDateTime = toDate.DateTime
				},
				Groups = [],
				LogViewIdHrefQuery = @"{'searchJson':'" + searchJson.Replace("'", "\\'") + @"' }",
				LogViewIdHref = "{{actionApi.href.logView(" + ackNakView.LogViewId + ", logViewHrefSearchJson)}}"
			};
		}

		/// <summary>
		/// Helper method to configure the missing ACK/NAKs view model with settings.
		/// </summary>
		private static void ConfigureMissingAckNaksViewModel(AckNackView ackNakView, EventGroupListResult viewModel)
		{
			// The thresholds are cast to int and copied only when the limit is enabled; otherwise
			// the view model's defaults stay.
			if (ackNakView.MaxEventsInGroupEnabled)
			{
				viewModel.MaxEventsPerGroupSetting.Enabled = true;
				viewModel.MaxEventsPerGroupSetting.WarningCount = (int)ackNakView.MaxEventsInGroupWarningThreshold;
				viewModel.MaxEventsPerGroupSetting.ErrorCount = (int)ackNakView.MaxEventsInGroupErrorThreshold;
			}

			// ClearDateTimeUTC is written in round-trip format only when set; otherwise the view
			// model's value is left as created.
			if (ackNakView.ClearDateTimeUTC != null)
			{
				viewModel.ClearDateTimeUTC = ackNakView.ClearDateTimeUTC != null ? ackNakView.ClearDateTimeUTC.Value.ToString("o") : null;
			}

			viewModel.Settings = ConvertSettings(ackNakView);
			// One extra table column is reserved when endpoint matching is on, since the endpoint
			// is then shown.
			viewModel.ColSpan = ackNakView.EndPointMatching ? 5 : 4;
			viewModel.ShowEndPoint = ackNakView.EndPointMatching;
		}

		/// <summary>
		/// Helper method to process search results for missing ACK/NAKs.
		/// </summary>
		private void ProcessMissingAckNaksSearchResults(
			AckNackView ackNakView,
			DateTimeOffset utcTimeNow,
			SettingsModel settingsModel,
			InternalSearchResult searchResults,
			EventGroupListResult viewModel,
			string messageTypeUrlFormat,
			string groupByFields,
			bool groupByLazyLoading)
		{
			// Group By has Lazy loading
			if (groupByLazyLoading)
			{
				// In this branch each group needs its own follow-up search, which is why
				// settingsModel is passed only here.
				ProcessMissingAckNaksLazyLoading(ackNakView, utcTimeNow, settingsModel, searchResults, viewModel, messageTypeUrlFormat, groupByFields);
			}
			else // Group By is pre-loaded
			{
				// In this branch the groups already carry their events, so no further search is
				// made.
				ProcessMissingAckNaksPreLoaded(ackNakView, utcTimeNow, searchResults, viewModel, messageTypeUrlFormat, groupByFields);
			}
		}

		/// <summary>
		/// Helper method to process Lazy Loading scenario for missing ACK/NAKs.
		/// </summary>
		private void ProcessMissingAckNaksLazyLoading(
			AckNackView ackNakView,
			DateTimeOffset utcTimeNow,
			SettingsModel settingsModel,
			InternalSearchResult searchResults,
			EventGroupListResult viewModel,
			string messageTypeUrlFormat,
			string groupByFields)
		{
			// index pairs each lazy search JSON with the LazyGroups entry at the same position, so
			// both lists must share order and length.
			int index = 0;

			foreach (var lazyGroupSearchResult in searchResults.SearchResultLazyGroupBySearchJson)
			{
				var groupByValues = GetMissingGroupByValues(searchResults, index);
				index++;

				// The key combines the view name with the joined group values, e.g. "ViewA_X | Y".
				var cacheKey = ackNakView.Name + "_" + groupByValues;

				// A flagged group is skipped for twenty minutes. Only groups whose check returned
				// true get flagged, so groups with a missing event are searched again on every
				// build.
				if (!IsGroupCached(cacheKey))
				{
					ProcessMissingLazyGroup(ackNakView, utcTimeNow, settingsModel, lazyGroupSearchResult, viewModel, messageTypeUrlFormat, groupByValues, groupByFields, cacheKey);
				}
			}
		}

		/// <summary>
		/// Helper method to get group by values for missing groups.
		/// </summary>
		private static string GetMissingGroupByValues(InternalSearchResult searchResults, int index)
		{
			// The values are joined with " | ", so ["A","B"] gives "A | B". A group with no values
			// gets the label "Missing".
			return searchResults.LazyGroups[index].Values.Count > 0
				? searchResults.LazyGroups[index].Values.Aggregate((p, n) => p + " | " + n)
				: "Missing";
		}

		/// <summary>
		/// Helper method to process a single lazy loaded group for missing ACK/NAKs.
		/// </summary>
		private void ProcessMissingLazyGroup(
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
			// A second flow search runs for this one group's search JSON, with the last two flags
			// different from the main search.
			var result = FlowSearchHelper.DoFlowSearch(ackNakView, lazyGroupSearchResult, settingsModel, false, true);

			if (GetMissingAckNacks(result.Events, ackNakView, utcTimeNow, viewModel, messageTypeUrlFormat, groupByValues, groupByFields))
			{
				// A true result (complete chain or ignored start date) means the group needs no
				// rechecking for twenty minutes.
				_cache.Add(cacheKey, true, DateTimeOffset.Now.AddMinutes(20));
			}
		}

		/// <summary>
		/// Helper method to process Pre-Loaded scenario for missing ACK/NAKs.
		/// </summary>
		private void ProcessMissingAckNaksPreLoaded(
			AckNackView ackNakView,
			DateTimeOffset utcTimeNow,
			InternalSearchResult searchResults,
			EventGroupListResult viewModel,
			string messageTypeUrlFormat,
			string groupByFields)
		{
			foreach (var group in searchResults.Groups)
			{
				// Aggregate without a seed throws on an empty Values list; unlike the lazy branch,
				// there is no "Missing" fallback here.
				var groupByValues = group.Values.Aggregate((p, n) => p + " | " + n);

				// The events are cast to the v4 event type the checker expects. The bool result is
				// ignored because nothing is cached per group in this branch.
				GetMissingAckNacks(group.Events.ConvertAll(x => (Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResultEvent)x), ackNakView, utcTimeNow, viewModel, messageTypeUrlFormat, groupByValues, groupByFields);
			}
		}

		/// <summary>
		/// Helper method to handle errors in ShowMissingAckNaks.
		/// </summary>
		private void HandleMissingAckNaksError(string resourceName, Collection_Json.Collection collection, Exception ex)
		{
			// resourceName identifies the failing view in both the log entry and the message the
			// user sees.
			string errorMessage = $"There is a problem presenting the missing ACK/NAKs for the Log View: '{resourceName}'";

			_log.Error(errorMessage, ex);

			// Clearing first discards any partial items added before the exception, leaving only
			// the error item.
			collection.Items.Clear();
			collection.Items.Add(new Item
			{
				Data = new Error
				{
					Message = $"{errorMessage}. Please review the diagnostics file for additional information. {ex.Message}",
					Title = "Error"
				}
			});

			collection.Template = GetTemplate("Exception");
		}

		/// <summary>
		/// Derives the search window and request uri from the current UTC time. toDate is returned
		/// as "now", while the uri is built with an end pulled back by Grace.
		/// </summary>
		private static void PrepareAckNakView(AckNackView ackNackView, out DateTimeOffset utcTimeNow, out DateTimeOffset fromDate, out DateTimeOffset toDate, out string uri, out string searchJson)
		{
			//Read current time
			utcTimeNow = DateTime.UtcNow;
			// With a SearchTimeSpan of 24 hours and a current time of 12:00 UTC, the window runs
			// from 12:00 the day before to 12:00.
			fromDate = utcTimeNow.Subtract(ackNackView.SearchTimeSpan);
			toDate = utcTimeNow;

			// The start is re-expressed in local time with the local offset valid at that instant,
			// so a daylight-saving change inside the window gets each end's own offset.
			var fromDateOffset = TimeZoneInfo.Local.GetUtcOffset(fromDate.UtcDateTime);
			var fromDateOffsetLocal = new DateTimeOffset(fromDate.LocalDateTime, fromDateOffset);

			// The end is moved back by Grace: with a Grace of 1 hour, the search stops at 11:00 in
			// the example, so events from the last hour are not searched.
			var toOffsetDateTime = toDate.Subtract(ackNackView.Grace);
			var toOffset = TimeZoneInfo.Local.GetUtcOffset((toDate.UtcDateTime).Subtract(ackNackView.Grace));
			var toDateOffsetLocal = new DateTimeOffset(toOffsetDateTime.LocalDateTime, toOffset);

			// FixUri builds both the uri and the searchJson used for the log-view link; its last
			// out value is discarded.
			uri = FlowSearchHelper.FixUri(ackNackView,
				fromDateOffsetLocal,
				toDateOffsetLocal,
				ackNackView.SearchMaxNumberOfGroups,
				out searchJson,
				out var _);
		}

		/// <summary>
		/// Returns false when the chain's first message type is absent and true when the first
		/// event falls on an ignored date. Otherwise it returns the chain walk's result.
		/// </summary>
		private bool GetMissingAckNacks(List<Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResultEvent> events, AckNackView ackNackView, DateTimeOffset utcTimeNow, EventGroupListResult viewModel, string messageTypeUrlFormat, string groupByValues, string groupByFields)
		{
			//Check if first event is found
			var hasFirstEvents = SourceManager.GetMatchedEvent(events, ackNackView.MatchingEvents[0], ackNackView.EndPointMatching);

			if (hasFirstEvents == null)
				return false;

			var firstEventDateTime = hasFirstEvents.LogDateTime;

			// A first event on an ignored date counts as done, so in the lazy branch the group
			// gets cached and is not reported.
			if (NonEventsHelper.SkipIfStartsOnThisDate(ackNackView.IgnoreDates, utcTimeNow, firstEventDateTime))
				return true;

			var group = CreateGroupWithStartEvent(hasFirstEvents, groupByValues, groupByFields, messageTypeUrlFormat);

			return ProcessMissingAckNacks(events, ackNackView, utcTimeNow, viewModel, messageTypeUrlFormat, groupByValues, group, firstEventDateTime);
		}

		private bool ProcessMissingAckNacks(
			List<Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResultEvent> events,
			AckNackView ackNackView,
			DateTimeOffset utcTimeNow,
			EventGroupListResult viewModel,
			string messageTypeUrlFormat,
			string groupByValues,
			GroupDetails group,
			DateTimeOffset firstEventDateTime)
		{
			// result starts true and is lowered by a missing event or through
			// CalculateMissingEventTimeDifference.
			var result = true;
			bool isGroupAdded = false;
			var lastEventDateTime = firstEventDateTime;

			Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResultEvent hasEvent = null;

			// Each later step's deadlines are measured from the previous found event. With a first
			// event at 10:00, a 15-minute warning and a 30-minute error, the deadlines are 10:15
			// and 10:30. If that step is found at 10:20, the next step counts from 10:20.
			foreach (var matchingEvent in ackNackView.MatchingEvents.Skip(1))
			{
				hasEvent = SourceManager.GetMatchedEvent(events,
					matchingEvent,
					ackNackView.EndPointMatching);

				var warningTime = lastEventDateTime.Add(matchingEvent.WarningTimeSpan);
				var errorTime = lastEventDateTime.Add(matchingEvent.ErrorTimeSpan);

				if (hasEvent == null) // Search for missing event
				{
					ProcessMissingEvent(matchingEvent, utcTimeNow, lastEventDateTime, warningTime, errorTime, group, viewModel, ref isGroupAdded, ref result);
					// The walk stops at the first missing step, so later steps in the chain are
					// not checked or shown.
					break;
				}

				// Found events, extract time differences
				ProcessExistingEvent(hasEvent, matchingEvent, lastEventDateTime, warningTime, errorTime, messageTypeUrlFormat, groupByValues, group, ref result);
				// The next step's deadlines are counted from this event's time.
				lastEventDateTime = hasEvent.LogDateTime;
			}

			// The total time runs from the first event to now, not to the last found event.
			if (ackNackView.MatchingEvents.Count > 1)
			{
				var timeDifferenceTotalFirstAndLatest = ScaleDateTimeDifference(firstEventDateTime, utcTimeNow);
				group.TimeDifferenceTotal = TimeSpans.ToReadableString(timeDifferenceTotalFirstAndLatest, 0, Libraries.Common.Generic.TimeSpans.DisplayFormat.Full);
			}

			// hasEvent holds the last lookup, so it is null after a break on a missing step. It is
			// also null when the chain has a single event and the loop never runs.
			if (hasEvent == null) // Missing event found/set result to false
			{
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Helper method to process a missing event in the workflow.
		/// </summary>
		private void ProcessMissingEvent(
			MatchingEvent matchingEvent,
			DateTimeOffset utcTimeNow,
			DateTimeOffset lastEventDateTime,
			DateTimeOffset waringTime,
			DateTimeOffset errorTime,
			GroupDetails group,
			EventGroupListResult viewModel,
			ref bool isGroupAdded,
			ref bool result)
		{
			// The icon is set on the group itself, so the whole group takes the severity of its
			// missing step.
			SetMissingEventIcon(utcTimeNow, waringTime, errorTime, group);

			// The first tuple item is discarded; the call may also lower result through ref.
			var (_, timeDifferenceToBeDisplayed) = CalculateMissingEventTimeDifference(
				utcTimeNow, lastEventDateTime, waringTime, errorTime, matchingEvent, ref result);

			// The entry copies the group's current icon and TimeDifference. IsMissing carries the
			// marker string "missing-event".
			group.Events.Add(new EventDetails
			{
				EventIcon = group.Icon,
				MessageType = new { name = matchingEvent.MessageType },
				Note = timeDifferenceToBeDisplayed,
				EventTimeDifference = group.TimeDifference,
				IsMissing = "missing-event"
			});

			// The group enters the view once, with Index as its 1-based position, e.g. 3 when two
			// groups are already listed.
			if (!isGroupAdded)
			{
				group.Index = viewModel.Groups.Count + 1;
				viewModel.Groups.Add(group);
				isGroupAdded = true;
			}

			// NumberOfEvents counts missing steps, one for each group reported here.
			viewModel.NumberOfEvents++;
		}

		/// <summary>
		/// Helper method to set the appropriate icon for a missing event based on time.
		/// </summary>
		private static void SetMissingEventIcon(DateTimeOffset utcTimeNow, DateTimeOffset waringTime, DateTimeOffset errorTime, GroupDetails group)
		{
			// The error deadline is checked first, so being past both deadlines shows danger. With
			// an error deadline of 10:30 and a warning of 10:15: at 10:40 it shows danger, at
			// 10:20 a warning, and at 10:10 the hourglass. Both comparisons are strict.
			if (utcTimeNow > errorTime)
			{
				group.Icon = "far fa-fw fa-times-circle text-danger";
			}
			else if (utcTimeNow > waringTime)
			{
				group.Icon = "far fa-fw fa-triangle-exclamation text-warning";
			}
			else
			{
				group.Icon = "far fa-fw fa-hourglass text-primary";
			}
		}

		#endregion
	}

	#endregion
}

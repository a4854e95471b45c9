/*
 * Reads Windows event logs on a given machine, turns the results into status resources, and builds
 * a filtered, paged event listing for display. QueryAsync runs GetEventLogs on a pool thread and
 * produces one EventLogData per configured option, holding match counts, an optional first-event
 * text, or a captured access error. ConvertToResources later pairs those results with the enabled
 * options by Name and LogName to set each resource to Green, Red or an error text. ActionList
 * reads one log again with user filters, sorts the events newest first, pages them and returns an
 * anonymous view model. Both reading paths change the thread culture before reading and restore it
 * in a finally block, and each disposes its EventLogSession and EventLogReader.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using log4net;

using Newtonsoft.Json;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;
using Strings = Gallerel.Libraries.Common.Generic.Strings;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers;

/// <summary>
/// Helper class for Event log.
/// </summary>
/// <seealso cref="Gallerel.MonitoringAgent.WindowsServer.Helpers.HelperBase" />
internal class EventLogHelper : HelperBase
{
	/// <summary>
	/// Queries the asynchronous.
	/// </summary>
	/// <param name="address">The address.</param>
	/// <param name="eventLogOptions">The event log options.</param>
	/// <returns></returns>
	public static async Task<IEnumerable<EventLogData>> QueryAsync(string address, List<EventLogOptions> eventLogOptions)
	{
		// The diagnostic context is captured on the calling thread and pushed again inside
		// Task.Run, so log lines written on the pool thread carry the same context.
		string ndcContext = NdcScope.Capture();
		return await Task.Run(() =>
		{
			using (NDC.Push(ndcContext))
			{
				return GetEventLogs(address, eventLogOptions);
			}
		})
		.ConfigureAwait(false);
	}

	/// <summary>
	/// Gets the event logs.
	/// </summary>
	/// <param name="address">The address.</param>
	/// <param name="eventLogOptions">The event log options.</param>
	/// <returns></returns>
	private static List<EventLogData> GetEventLogs(string address, List<EventLogOptions> eventLogOptions)
	{
		// The culture is switched so that FormatDescription returns text. The previous culture is
		// restored on every exit path, including an exception.
		CultureInfo previousCulture = StartFormatDescriptionBugFix();

		// Results are added in group order, not input order. Options for "System", "Application",
		// "System" come out as both System entries first, then Application.
		List<EventLogData> eventLogDatas = new();
		try
		{

		// Grouping by LogName only changes the order: options that read the same log run one after
		// another, and each option still opens its own session.
		foreach (IGrouping<string, EventLogOptions> options in eventLogOptions.GroupBy(e => e.LogName))
		{
			foreach (EventLogOptions eventLogOption in options)
			{
				EventLogData eventLogData = ProcessEventLogOption(address, eventLogOption);

				eventLogDatas.Add(eventLogData);
			}
		}

		}
		finally
		{
			// Restoring here also covers an exception thrown while processing an option.
			Thread.CurrentThread.CurrentCulture = previousCulture;
		}
		return eventLogDatas;
	}

	private static EventLogData ProcessEventLogOption(string address, EventLogOptions eventLogOption)
	{
		// Name, LogName and Description are copied from the option so ConvertToResources can match
		// this result back to its configuration by Name and LogName.
		var eventLogData = new EventLogData
		{
			Name = eventLogOption.Name,
			LogName = eventLogOption.LogName,
			Description = eventLogOption.Description
		};

		EventLogSession session = null;
		EventLogReader logReader = null;

		try
		{
			// The stopwatch starts before the session is created, so the 30-second budget in
			// CheckTimeout also covers connecting and creating the reader.
			Stopwatch stopwatch = Stopwatch.StartNew();

			session = new EventLogSession(address);

			// Any exception except UnauthorizedAccessException leaves this method and
			// GetEventLogs, so the whole query fails instead of only this option.
			logReader = CreateLogReader(address, session, eventLogOption, countOfEntriesToInspect: 100, countEntries: false, fromDateTime: null, toDateTime: null, out _);
			ReadEventLogEntries(address, eventLogOption, logReader, stopwatch, eventLogData);
		}
		catch (UnauthorizedAccessException exception)
		{
			// An access failure is stored on the result instead of thrown. The other options still
			// run, and ConvertToResources later reports the stored exception.
			eventLogData.Exception = exception;
		}
		finally { SafeDisposeEventLogResources(logReader, session); }

		return eventLogData;
	}

	private static void ReadEventLogEntries(string address, EventLogOptions eventLogOption, EventLogReader logReader, Stopwatch stopwatch, EventLogData eventLogData)
	{
		while (true)
		{
			// The timeout is checked before each ReadEvent, so one slow read can run past 30
			// seconds. A timeout keeps the counts gathered so far.
			if (CheckTimeout(stopwatch, eventLogOption.LogName, address))
			{
				break;
			}

			using EventRecord eventInstance = logReader.ReadEvent();

			// A false result ends the loop. That happens when the reader is exhausted, or after
			// the first matching event when ShowFirstLogText is set.
			if (!ProcessEventInstance(eventInstance, eventLogOption, eventLogData))
			{
				break;
			}
		}
	}

	private static bool CheckTimeout(Stopwatch stopwatch, string logName, string address)
	{
		if (stopwatch.ElapsedMilliseconds > 30000L)
		{
			string message = $"30 secs passed while reading the Event Log: '{logName}' on Address: '{address}'. Break and continue on the next Log configuration";
			GetLogger<EventLogHelper>().Warn(message);
			return true;
		}
		return false;
	}

	private static bool ProcessEventInstance(EventRecord eventInstance, EventLogOptions eventLogOption, EventLogData eventLogData)
	{
		if (eventInstance == null)
		{
			return false;
		}

		// When the option uses a regular expression, events that do not match are skipped without
		// being counted, and reading continues.
		if (eventLogOption.IsUsingRegEx() && !eventLogOption.IsMatch(eventInstance))
		{
			return true;
		}

		eventLogData.Count++;

		if (ShouldCountForMonitoring(eventInstance, eventLogOption))
		{
			eventLogData.MonitoringCount++;
		}

		// With ShowFirstLogText set, reading stops after the first matching event and keeps only
		// its description. Count and MonitoringCount then stay at 1.
		if (eventLogOption.ShowFirstLogText)
		{
			eventLogData.OldestLogText = eventInstance.FormatDescription();
			return false;
		}

		return true;
	}

	private static bool ShouldCountForMonitoring(EventRecord eventInstance, EventLogOptions eventLogOption)
	{
		// Levels 1 and 2 always count. Level 3 counts only when warnings are included. Levels 4
		// and 0 count only when information is included. Any other level, including a null Level,
		// counts.
		if (eventInstance.Level is 1 or 2)
		{
			return true;
		}

		if (eventInstance.Level == 3)
		{
			return eventLogOption.IncludeWarningInMonitoring;
		}

		if (eventInstance.Level is 4 or 0)
		{
			return eventLogOption.IncludeInformationInMonitoring;
		}

		return true;
	}

	private static void SafeDisposeEventLogResources(EventLogReader logReader, EventLogSession session)
	{
		if (logReader != null)
		{
			// Dispose errors are swallowed so they cannot replace the result or an exception that
			// is already leaving the caller. The reader is disposed before the session that
			// created it.
			try { logReader.Dispose(); } catch { }
		}

		if (session != null)
		{
			try { session.Dispose(); } catch { }
		}
	}

	/// <summary>
	/// One resource is built per enabled option. Each starts as Unavailable and turns Green or Red
	/// only when exactly one error-free result matches it.
	/// </summary>
	internal static List<Resource> ConvertToResources(GroupConfiguration group, WindowsServerEntry windowsServer,
		bool generalError)
	{
		List<Resource> resources = [];

		// When the collected data is a single entry carrying an exception, it is treated as a
		// failure of the whole query: every enabled option gets the same error text, and no
		// matching is done.
		EventLogData exceptionFromTask = CheckForTaskException(windowsServer);

		foreach (EventLogOptions eventLogOption in group.EventLogOptions.Where(e => e.Enabled))
		{
			Resource resource = CreateEventLogResource(windowsServer, eventLogOption);

			if (exceptionFromTask != null)
			{
				HandleTaskException(exceptionFromTask, resource);
			}
			else
			{
				ProcessEventLogData(windowsServer, eventLogOption, resource);
			}

			// The general error flag is applied last, after the event-log outcome has been set.
			PerformanceHelper.SetGeneralError(generalError, resource);

			resources.Add(resource);
		}

		return resources;
	}

	private static EventLogData CheckForTaskException(WindowsServerEntry windowsServer)
	{
		// Example: a query that failed as a whole leaves EventLogs holding one entry with
		// HasException set, and that entry is returned. Two entries, or one without an exception,
		// give null.
		return windowsServer.EventLogs.Count == 1 && windowsServer.EventLogs[0].HasException ? windowsServer.EventLogs[0] : null;
	}

	private static Resource CreateEventLogResource(WindowsServerEntry windowsServer, EventLogOptions eventLogOption)
	{
		return new Resource
		{
			ApplicationId = windowsServer.ApplicationId,
			CategoryId = WindowsServerCategories.EventLog,
			Name = eventLogOption.Name,
			StatusCode = ResourceStatusCode.Unavailable
		};
	}

	private static void HandleTaskException(EventLogData exceptionFromTask, Resource resource)
	{
		string newMessage = "Cannot retrieve event logs";
		// The full exception goes only to the log. The resource shows a fixed message that points
		// to the diagnostic files.
		GetLogger<EventLogHelper>().Error($"{newMessage}. Exception {exceptionFromTask.Exception.Message}", exceptionFromTask.Exception);
		resource.LogText = "Cannot retrieve event logs. Please review the diagnostics files for additional information.";
	}

	private static void ProcessEventLogData(WindowsServerEntry windowsServer, EventLogOptions eventLogOption, Resource resource)
	{
		// The match is lazy, so the Count, Any and Single calls below each enumerate EventLogs
		// again.
		IEnumerable<EventLogData> eventLogs = FindMatchingEventLogs(windowsServer, eventLogOption);

		// The checks run in this order: more than one match sets a duplicate error, no match looks
		// for an exception recorded under the same Name, and exactly one match goes to
		// HandleSingleEventLog.
		if (HasDuplicateEventLogs(eventLogs))
		{
			HandleDuplicateEventLogs(eventLogs, eventLogOption, windowsServer, resource);
			return;
		}

		if (NoMatchingEventLogsFound(eventLogs))
		{
			GetLogger<EventLogHelper>().DebugFormat("No matching event logs found. Looking for Name='{0}', LogName='{1}'. Collection has {2} items.", 
				eventLogOption.Name, eventLogOption.LogName, windowsServer.EventLogs.Count);
			
			foreach (EventLogData item in windowsServer.EventLogs)
			{
				GetLogger<EventLogHelper>().DebugFormat("  - EventLog: Name='{0}', LogName='{1}', HasException={2}, Exception={3}",
					item.Name, item.LogName, item.HasException, item.Exception?.Message);
			}
			
			// This lookup matches on Name only, so an exception stored under a different LogName
			// for the same option name is still reported as a retrieval error, not as "not found".
			EventLogData eventLogWithException = windowsServer.EventLogs.FirstOrDefault(el =>
				Strings.Compare(el.Name, eventLogOption.Name, true) && el.HasException);

			if (eventLogWithException != null)
			{
				HandleEventLogException(eventLogWithException, resource);
				return;
			}

			HandleNoEventLogsFound(eventLogOption, windowsServer, resource);
			return;
		}

		HandleSingleEventLog(eventLogs.Single(), resource);
	}

	private static IEnumerable<EventLogData> FindMatchingEventLogs(WindowsServerEntry windowsServer, EventLogOptions eventLogOption)
	{
		return windowsServer.EventLogs.Where(po =>
			Strings.Compare(po.Name, eventLogOption.Name, true) &&
			Strings.Compare(po.LogName, eventLogOption.LogName, true));
	}

	private static bool HasDuplicateEventLogs(IEnumerable<EventLogData> eventLogs)
	{
		return eventLogs.Count() > 1;
	}

	private static bool NoMatchingEventLogsFound(IEnumerable<EventLogData> eventLogs)
	{
		return !eventLogs.Any();
	}

	private static void HandleDuplicateEventLogs(IEnumerable<EventLogData> eventLogs, EventLogOptions eventLogOption,
		WindowsServerEntry windowsServer, Resource resource)
	{
		// Log errors directly with the new svc
		string newMessage =
			$"Duplicate error; more than one Event Log matches the name '{eventLogOption.LogName}' from configuration: '{eventLogOption.Name}'";

		// The duplicate message names the configured LogName and option Name, not the matching
		// entries.
		resource.LogText = newMessage;

		GetLogger<EventLogHelper>().Error(newMessage);
	}

	private static void HandleNoEventLogsFound(EventLogOptions eventLogOption, WindowsServerEntry windowsServer,
		Resource resource)
	{
		string newMessage =
			$"Event Log '{eventLogOption.LogName}' not found using configuration: '{eventLogOption.Name}'. There may be an issue retrieving the data or with the access rights. Please check permissions and settings";
		resource.LogText = newMessage;

		GetLogger<EventLogHelper>().Error(newMessage);
	}

	private static void HandleSingleEventLog(EventLogData eventLog, Resource resource)
	{
		// A null entry, or one carrying an exception, falls to the error path and the status stays
		// Unavailable.
		if (eventLog != null && !eventLog.HasException)
		{
			resource.Description = GetEventLogResourceDescription(eventLog);
			resource.StatusCode = ResourceStatusCode.Green;

			// Example: MonitoringCount 3 gives Red, and 0 leaves Green. The level filters in
			// ShouldCountForMonitoring decide which events add to that count.
			if (eventLog.MonitoringCount > 0)
				resource.StatusCode = ResourceStatusCode.Red;

			// A first-event text replaces any LogText only when ShowFirstLogText produced one.
			if (eventLog.OldestLogText != null)
				resource.LogText = eventLog.OldestLogText;
		}
		else
		{
			HandleEventLogException(eventLog, resource);
		}
	}

	private static void HandleEventLogException(EventLogData eventLog, Resource resource)
	{
		string message = "Cannot retrieve event logs";
		GetLogger<EventLogHelper>().Error($"{message}. Exception {eventLog.Exception.Message}", eventLog.Exception);
		resource.LogText = "Cannot retrieve event logs. Please review the diagnostics files for additional information.";
	}

	private static string GetEventLogResourceDescription(EventLogData eventLog)
	{
		// Example: Description "Core services" and LogName "System" give "Core services\r\nLog
		// name: System". A blank description gives only "Log name: System".
		string description = string.Empty;

		if (!string.IsNullOrWhiteSpace(eventLog.Description))
			description = eventLog.Description + "\r\n";

		return description + "Log name: " + eventLog.LogName;
	}

	internal static IEnumerable<Action> GetActions(List<Field> defaultFields)
	{
		// The ActionIds are fixed identifiers for the two actions, so they must stay the same.
		// Both actions share the same defaultFields list instance.
		return new List<Action> {
			new Action
			{
				ActionId = Guid.Parse("40F54F3F-3083-4FC7-A4C6-79B309A151BA"),
				Name = "EventLog_List",
				DisplayName = "List Events",
				Description = "Display a list of filtered Log Event entries",
				Method = "GET",
				Fields = defaultFields
			},
			new Action
			{
				ActionId = Guid.Parse("9CA437F2-5C56-42CA-AA53-F703F78B7CDA"),
				Name = "EventLog_Clear",
				DisplayName = "Clear",
				Description = "Ignore errors older than now",
				Method = "POST",
				Fields = defaultFields
			}
		};
	}

	internal static dynamic ActionList(GroupConfiguration group, WindowsServerEntry windowsServer, EventLogOptions eventLogOption, int page, int numberOfItems, string filterLogText, string serverName, string providerName, string eventId, string dateTimeFrom, string dateTimeTo, bool levelInformation, bool levelWarning, bool levelError, bool levelCritical, bool includeInformationInMonitoring, bool includeWarningInMonitoring)
	{
		CultureInfo previousCulture = StartFormatDescriptionBugFix();
		try
		{

		// A null serverName falls back to the agent name. An empty string is kept as given.
		if (serverName == null)
		{
			serverName = windowsServer.Name;
		}

		string filterQueryString = string.Empty;
		(DateTime? parsedFromDateTime, DateTime? parsedToDateTime) = ParseFilterDateTimes(dateTimeFrom, dateTimeTo, eventLogOption, windowsServer);

		EventLogOptions orginalEventLogOptions = eventLogOption;

		// A JSON round trip gives an independent copy, so the level overrides below do not change
		// the stored configuration. The original still feeds Configuration and EventLogContext.
		eventLogOption = JsonConvert.DeserializeObject<EventLogOptions>(JsonConvert.SerializeObject(eventLogOption));

		// This must run before GetFilteredEvents so the reader is built from the user's level
		// choices. A level that is off in the configuration stays off and is reported as locked.
		ApplyLevelFiltersToEventLogOption(eventLogOption, levelInformation, levelWarning, levelError, levelCritical,
			includeInformationInMonitoring, includeWarningInMonitoring,
			out bool levelInformationLocked,
			out bool levelWarningLocked,
			out bool levelErrorLocked,
			out bool levelCriticalLocked,
			out bool includeInformationInMonitoringLocked,
			out bool includeWarningInMonitoringLocked);

		List<EventHolder> events = GetFilteredEvents(windowsServer, eventLogOption, page, numberOfItems, filterLogText,
			providerName, eventId,
			parsedFromDateTime, parsedToDateTime,
			out filterQueryString,
			out int totalNumberOfItemsAvailable);

		// Create the pagination
		PaginationViewModel pagination = new PaginationViewModel()
		{
			NumberOfItems = numberOfItems,
			Page = page,
			TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable,
		};
		// The pages are generated from the total count before paging, which GetFilteredEvents
		// returns through its out parameter.
		pagination.Pages = pagination.GeneratePages();

		var (clearDateTime, clearDateTimeText) = GetClearDateTimeStrings(eventLogOption, windowsServer);

		// The query XML is built by plain concatenation of LogName and the filter string returned
		// by CreateLogReader. It is only returned for display in EventLogContext.
		string fullQueryPath = "<QueryList>\r\n  <Query Id=\"0\" Path=\"" + eventLogOption.LogName + "\">\r\n    <Select Path=\"" + eventLogOption.LogName + "\">\r\n" + filterQueryString + "\r\n    </Select>\r\n  </Query>\r\n</QueryList>";

		// Only enabled servers are listed. AllAgentInstancesSelected is true when more than one is
		// enabled.
		var agentInstances =
			group.Servers.Where(s => s.Enabled).Select(t => new { t.Name }).ToList();

		var result = new
		{
			// Current Action
			CurrentAction = new
			{
				filterLogText,
				agentInstances = JsonConvert.SerializeObject(agentInstances),
				serverName,
				providerName,
				eventId,
				dateTimeFrom = parsedFromDateTime?.ToString("o"),
				dateTimeTo = parsedToDateTime?.ToString("o"),
				levelInformation = eventLogOption.LevelInformation,
				levelInformationLocked,
				includeInformationInMonitoring = eventLogOption.IncludeInformationInMonitoring,
				includeInformationInMonitoringLocked,
				levelWarning = eventLogOption.LevelWarning,
				levelWarningLocked,
				includeWarningInMonitoring = eventLogOption.IncludeWarningInMonitoring,
				includeWarningInMonitoringLocked,
				levelError = eventLogOption.LevelError,
				levelErrorLocked,
				levelCritical = eventLogOption.LevelCritical,
				levelCriticalLocked
			},

			// Current Context last Call
			Group = group.Name,
			GroupDescription = group.Description,
			ServerName = windowsServer.HostName ?? windowsServer.Name,
			Agent = windowsServer.Name,
			AgentDescription = windowsServer.Description,
			ServerAddress = windowsServer.Address,
			Configuration = orginalEventLogOptions.Name,
			MenuName = "Event Log",
			Pagination = pagination,
			Events = events,
			EventLogAgentInstances = agentInstances,
			AllAgentInstancesSelected = agentInstances.Count > 1,
			EventLogContext = new
			{
				ClearDateTime = clearDateTime,
				ClearDateTimeText = clearDateTimeText,
				LogName = orginalEventLogOptions.LogName,
				orginalEventLogOptions.LevelInformation,
				orginalEventLogOptions.LevelWarning,
				orginalEventLogOptions.LevelError,
				orginalEventLogOptions.LevelCritical,
				orginalEventLogOptions.Sources,
				InstanceIds = orginalEventLogOptions.InstanceIds,
				orginalEventLogOptions.EventData,
				orginalEventLogOptions.Description,
				QueryPath = fullQueryPath
			}
		};

		return result;
		}
		finally
		{
			// The culture is restored even when GetFilteredEvents throws its
			// InvalidOperationException.
			Thread.CurrentThread.CurrentCulture = previousCulture;
		}
	}

	private static (DateTime? parsedFromDateTime, DateTime? parsedToDateTime) ParseFilterDateTimes(
		string dateTimeFrom,
		string dateTimeTo,
		EventLogOptions eventLogOption,
		WindowsServerEntry windowsServer)
	{
		DateTime? parsedFromDateTime = null;
		if (!string.IsNullOrEmpty(dateTimeFrom))
		{
			// A non-empty but unreadable value does not become null: TryParseFilterDateTime
			// returns DateTime.MinValue, so that bound then has no effect.
			parsedFromDateTime = TryParseFilterDateTime(dateTimeFrom);
		}

		DateTime? parsedToDateTime = null;
		if (!string.IsNullOrEmpty(dateTimeTo))
		{
			parsedToDateTime = TryParseFilterDateTime(dateTimeTo);
		}

		// The default start applies only when no start text was given. It is the later of the
		// clear time stored for this address and now minus MaxLookBackTime days.
		if (!parsedFromDateTime.HasValue && string.IsNullOrEmpty(dateTimeFrom))
		{
			DateTime lookBackTime = DateTime.UtcNow.AddDays(-eventLogOption.MaxLookBackTime);

			if (DateTime.TryParse(eventLogOption.ClearSettings.FirstOrDefault(s => Strings.Compare(s.Address, windowsServer.Address))?.ClearDateTime, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime eventLogClearDateTime))
			{
				// Example: with MaxLookBackTime 7, a clear time 3 days ago is used as is, while a
				// clear time 10 days ago is replaced by the point 7 days back.
				if (eventLogClearDateTime < lookBackTime)
				{
					parsedFromDateTime = lookBackTime;
				}
				else
				{
					parsedFromDateTime = eventLogClearDateTime;
				}
			}
			else
			{
				parsedFromDateTime = lookBackTime;
			}
		}

		if (!parsedToDateTime.HasValue && string.IsNullOrEmpty(dateTimeTo))
		{
			// The default end is 23:59:59 UTC of the current day, so events written later today
			// still fall inside the range.
			parsedToDateTime = DateTime.SpecifyKind(DateTime.UtcNow.Date.AddDays(1).AddSeconds(-1), DateTimeKind.Utc);
		}

		return (parsedFromDateTime, parsedToDateTime);
	}

	private static void ApplyLevelFiltersToEventLogOption(
		EventLogOptions eventLogOption,
		bool levelInformation,
		bool levelWarning,
		bool levelError,
		bool levelCritical,
		bool includeInformationInMonitoring,
		bool includeWarningInMonitoring,
		out bool levelInformationLocked,
		out bool levelWarningLocked,
		out bool levelErrorLocked,
		out bool levelCriticalLocked,
		out bool includeInformationInMonitoringLocked,
		out bool includeWarningInMonitoringLocked)
	{
		// A level or monitoring flag that is false in the copied configuration is locked, and the
		// user's value for it is ignored. Only flags that are true in the configuration can be
		// switched off by the request.
		levelInformationLocked = !eventLogOption.LevelInformation;
		levelWarningLocked = !eventLogOption.LevelWarning;
		levelErrorLocked = !eventLogOption.LevelError;
		levelCriticalLocked = !eventLogOption.LevelCritical;
		includeInformationInMonitoringLocked = !eventLogOption.IncludeInformationInMonitoring;
		includeWarningInMonitoringLocked = !eventLogOption.IncludeWarningInMonitoring;

		if (!levelInformationLocked)
		{
			eventLogOption.LevelInformation = levelInformation;
		}

		if (!levelWarningLocked)
		{
			eventLogOption.LevelWarning = levelWarning;
		}

		if (!levelErrorLocked)
		{
			eventLogOption.LevelError = levelError;
		}

		if (!levelCriticalLocked)
		{
			eventLogOption.LevelCritical = levelCritical;
		}

		if (!includeInformationInMonitoringLocked)
		{
			eventLogOption.IncludeInformationInMonitoring = includeInformationInMonitoring;
		}

		if (!includeWarningInMonitoringLocked)
		{
			eventLogOption.IncludeWarningInMonitoring = includeWarningInMonitoring;
		}
	}

	private static (string clearDateTime, string clearDateTimeText) GetClearDateTimeStrings(EventLogOptions eventLogOption, WindowsServerEntry windowsServer)
	{
		string clearDateTime = string.Empty;
		string clearDateTimeText = string.Empty;

		// The clear setting is picked by matching its Address to the server address. The first
		// match wins.
		EventLogClearSetting eventLogClearSetting = eventLogOption.ClearSettings.FirstOrDefault(s => Strings.Compare(s.Address, windowsServer.Address));

		if (eventLogClearSetting != null && DateTime.TryParse(eventLogClearSetting.ClearDateTime, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime parsedEventLogClearDateTime))
		{
			// "u" gives the sortable universal pattern with a trailing Z for machine use. The
			// second format is the same date and time without the Z, for display.
			clearDateTime = parsedEventLogClearDateTime.ToString("u");
			clearDateTimeText = parsedEventLogClearDateTime.ToString("yyyy-MM-dd HH:mm:ss");
		}

		return (clearDateTime, clearDateTimeText);
	}

	private static DateTime TryParseFilterDateTime(string dateTime)
	{
		try
		{
			// Text without an offset is taken as local time. The UTC value is returned either way.
			if (DateTimeOffset.TryParse(dateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset dateTimeOffset))
			{
				return dateTimeOffset.UtcDateTime;
			}
		}
		catch (Exception exception)
		{
			GetLogger<EventLogHelper>().Error($"Encountered an error while trying to parse the date and time: '{dateTime}'.", exception);
		}
		// DateTime.MinValue stands for "unparseable", which leaves the range open on that side
		// without failing the request.
		return DateTime.MinValue;
	}

	private static List<EventHolder> GetFilteredEvents(WindowsServerEntry windowsServer, EventLogOptions eventLogOption,
		int page, int numberOfItems, string logTextFilter, string providerName, string eventId, DateTime? fromDateTime,
		DateTime? toDateTime, out string queryString, out int totalNumberOfItemsAvailable)
	{
		List<EventHolder> events = new();
		// The out values are set before the try, so they are defined even when an exception leaves
		// the method.
		totalNumberOfItemsAvailable = 0;
		queryString = string.Empty;

		EventLogSession session = null;
		EventLogReader logReader = null;

		try
		{
			// Log what we're trying to read
			GetLogger<EventLogHelper>().DebugFormat("Attempting to read Event Log '{0}' on server '{1}', fromDateTime={2}, toDateTime={3}",
				eventLogOption.LogName, windowsServer.Address, fromDateTime, toDateTime);

			session = new EventLogSession(windowsServer.Address);
			
			GetLogger<EventLogHelper>().DebugFormat("EventLogSession created successfully for server '{0}'", windowsServer.Address);

			logReader = CreateLogReader(windowsServer.Address, session, eventLogOption, numberOfItems, countEntries: true, fromDateTime, toDateTime, out queryString);

			GetLogger<EventLogHelper>().DebugFormat("EventLogReader created successfully. Query: {0}", queryString);

			events = ReadAndFilterEvents(logReader, eventLogOption, logTextFilter, providerName, eventId,
				windowsServer.Name);
			// The total is taken after text, provider and event-id filtering but before paging, so
			// it is the count across all pages.
			totalNumberOfItemsAvailable = events.Count;

			// Comparing y with x sorts newest first. Events without a creation time carry
			// DateTime.MinValue and sort last.
			events.Sort((x, y) => y.TimeCreated.CompareTo(x.TimeCreated));

			// XML is parsed only for the events left after paging, which limits the per-event cost
			// to one page.
			ApplyPaginationToEvents(ref events, page, numberOfItems);
			ParseEventXmlAndProperties(events);
		}
		catch (EventLogNotFoundException logNotFoundException)
		{
			GetLogger<EventLogHelper>().Error(
				$"Event log '{eventLogOption.LogName}' not found on server '{windowsServer.Address}': {logNotFoundException.Message}",
				logNotFoundException);
			// A missing log is logged and then rethrown as InvalidOperationException, with a
			// message about log name and firewall settings. The original exception is kept as the
			// inner exception.
			throw new InvalidOperationException(
				$"Cannot access Event Log '{eventLogOption.LogName}' on server '{windowsServer.Address}'. The log may not exist or you may not have permission to access it. Please verify the log name and check Remote Event Log Management firewall settings.",
				logNotFoundException);
		}
		catch (UnauthorizedAccessException accessException)
		{
			GetLogger<EventLogHelper>().Error(
				$"Access denied to Event Log '{eventLogOption.LogName}' on server '{windowsServer.Address}': {accessException.Message}",
				accessException);
			throw new InvalidOperationException(
				$"Access denied to Event Log '{eventLogOption.LogName}' on server '{windowsServer.Address}'. Please verify that Remote Event Log Management firewall rule is enabled and the service account has appropriate permissions.",
				accessException);
		}
		catch (Exception exception)
		{
			GetLogger<EventLogHelper>().Error(
				$"Failed to read Event Log '{eventLogOption.LogName}' on server '{windowsServer.Address}': {exception.Message}",
				exception);
			// Any other failure is logged and rethrown unchanged. That includes FormatException
			// from int.Parse on a non-numeric eventId.
			throw;
		}
		finally
		{
			if (logReader != null)
			{
				try
				{
					logReader.Dispose();
				}
				catch
				{
				}
			}

			if (session != null)
			{
				try
				{
					session.Dispose();
				}
				catch
				{
				}
			}
		}

		return events;
	}

	private static List<EventHolder> ReadAndFilterEvents(EventLogReader logReader, EventLogOptions eventLogOption,
		string logTextFilter, string providerName, string eventId, string serverName)
	{
		List<EventHolder> events = new();

		while (true)
		{
			using EventRecord eventInstance = logReader.ReadEvent();
			if (eventInstance == null)
				break;

			if (!ShouldIncludeEvent(eventInstance, eventLogOption, logTextFilter, providerName, eventId))
				continue;

			string msg = eventInstance.FormatDescription();
			events.Add(new EventHolder(eventInstance, msg, serverName));
		}

		return events;
	}

	private static bool ShouldIncludeEvent(EventRecord eventInstance, EventLogOptions eventLogOption,
		string logTextFilter, string providerName, string eventId)
	{
		if (eventLogOption.IsUsingRegEx() && !eventLogOption.IsMatch(eventInstance))
			return false;

		if (!string.IsNullOrEmpty(logTextFilter))
		{
			string msg = eventInstance.FormatDescription();
			// Text and provider matching are case-insensitive substring checks. Example: the
			// filter "disk" matches "Disk full".
			if (msg == null || !msg.ToLower().Contains(logTextFilter.ToLower()))
				return false;
		}

		if (!string.IsNullOrEmpty(providerName) && !eventInstance.ProviderName.ToLower().Contains(providerName.ToLower()))
			return false;

		// eventId must be a whole number when it is not blank. Otherwise int.Parse throws and the
		// listing fails.
		if (!string.IsNullOrWhiteSpace(eventId) && eventInstance.Id != int.Parse(eventId))
			return false;

		return true;
	}

	private static void ApplyPaginationToEvents(ref List<EventHolder> events, int page, int numberOfItems)
	{
		// Example: 25 events with 10 per page give 3 pages. A requested page 5 is clamped to 3,
		// skips 20 events and takes 5. With no events the page becomes 0, and the result stays
		// empty.
		var numberOfPages = events.Count / numberOfItems + (events.Count % numberOfItems > 0 ? 1 : 0);
		if (page > numberOfPages)
			page = numberOfPages;

		events = events.Skip((page - 1) * numberOfItems).Take(numberOfItems).ToList();
	}

	private static void ParseEventXmlAndProperties(List<EventHolder> events)
	{
		foreach (EventHolder eventHolder in events)
		{
			var doc = new XmlDocument();
			// Removes control characters that are not allowed in XML 1.0 before loading. Tab, line
			// feed and carriage return are kept.
			string cleanedXml = Regex.Replace(eventHolder.Xml, @"[\x00-\x08\x0B\x0C\x0E-\x1F\x7F]", "");
			doc.LoadXml(cleanedXml);

			ExtractEventDataProperties(doc, eventHolder);
			eventHolder.Xml = PrettyPrintXML(cleanedXml, doc);
		}
	}

	private static void ExtractEventDataProperties(XmlDocument doc, EventHolder eventHolder)
	{
		// local-name() matches Event, EventData and Data whatever their namespace, so the event
		// schema namespace does not need registering.
		foreach (XmlNode item in doc.SelectNodes("/*[local-name()='Event']/*[local-name()='EventData']/*[local-name()='Data']"))
		{
			XmlNode attribute = item.Attributes.GetNamedItem("Name");
			// Data elements without a Name attribute are kept under "N/A", in document order.
			string name = attribute == null ? "N/A" : attribute.Value;
			eventHolder.Properties.Add((name, item.InnerText));
		}
	}

	/// <summary>
	/// Holds a copy of one event record for the listing view, because the EventRecord is disposed
	/// right after the holder is built.
	/// </summary>
	private sealed class EventHolder
	{
		private readonly byte? _level;

		public EventHolder(EventRecord eventInstance, string msg, string serverName)
		{
			// A missing creation time becomes DateTime.MinValue, which sorts last when events are
			// ordered newest first.
			TimeCreated = eventInstance.TimeCreated ?? DateTime.MinValue;
			Message = msg;
			_level = eventInstance.Level;

			InstanceId = eventInstance.Id;
			Source = eventInstance.ProviderName;
			Index = eventInstance.RecordId;
			UserName = eventInstance.UserId != null ? eventInstance.UserId.Value : "N/A";
			MachineName = eventInstance.MachineName;
			LogName = eventInstance.LogName;

			var category = "N/A";

            // Category stays "N/A" if loading provider metadata throws, because the
            // TaskDisplayName lookup comes after it in the same try block. Otherwise it is the
            // task display name, or "Task ID: n" when that name is null.
            try
            {
                using var session = new EventLogSession();
                using var providerInfo = new ProviderMetadata(eventInstance.ProviderName, session, CultureInfo.InvariantCulture);
                category = eventInstance.TaskDisplayName ?? $"Task ID: {eventInstance.Task}";
            }
			catch
			{
				// ignored
			}

			Xml = eventInstance.ToXml();
			Properties = new List<(string Name, string Value)>();
			Category = category;
			ServerName = serverName;

			// When the formatted description is blank, the message falls back to the event's
			// property values, one per line, with the same control characters removed.
			if (string.IsNullOrWhiteSpace(Message) && eventInstance.Properties is { Count: > 0 })
			{
				Message = string.Join("\r\n", eventInstance.Properties?.Select(s => Regex.Replace(s.Value?.ToString() ?? string.Empty, @"[\x00-\x08\x0B\x0C\x0E-\x1F\x7F]", "")));
			}
		}

		public string LogName { get; set; }
		public string Name { get; set; }
		public int Count { get; set; }
		public string OldestLogText { get; set; }
		public Exception Exception { get; set; }
		public string Message { get; private set; }
		public List<(string Name, string Value)> Properties { get; set; }
		public DateTime TimeCreated { get; private set; }
		public int InstanceId { get; private set; }
		public string Source { get; private set; }
		public long? Index { get; private set; }
		public string UserName { get; private set; }
		public string MachineName { get; private set; }
		public string Category { get; private set; }
		public string Xml { get; set; }
		public string ServerName { get; private set; }

		/// <summary>
		/// Round-trip ISO 8601 text, in UTC, for machine use. EventDateTimeUTC uses the current
		/// culture's default format instead.
		/// </summary>
		public string EventDateTime => TimeCreated.ToUniversalTime().ToString("o");

		public string EventDateTimeUTC => TimeCreated.ToUniversalTime().ToString();

		public string Icon
		{
			get
			{
				string icon = null;
				// Levels 0 and 4 share the information icon. Any other level, including null,
				// gives no icon.
				switch (_level)
				{
					case 0: // LogAlways
					case 4: // Informational
						icon = "fa-circle-info text-success";
						break;
					case 3: // Warning
						icon = "fa-exclamation-triangle text-warning";
						break;
					case 2: // Error
						icon = "fa-times-circle text-danger";
						break;
					case 1: // Critical
						icon = "fa-times-octagon text-black";
						break;
				}

				return icon;
			}
		}

		public string Level
		{
			get
			{
				string name = null;

				// This follows the same mapping as Icon: levels 0 and 4 read "Information", and
				// unmapped levels give null.
				switch (_level)
				{
					case 0: // LogAlways
					case 4: // Informational
						name = "Information";
						break;
					case 3: // Warning
						name = "Warning";
						break;
					case 2: // Error
						name = "Error";
						break;
					case 1: // Critical
						name = "Critical";
						break;
				}

				return name;
			}
		}
	}
}

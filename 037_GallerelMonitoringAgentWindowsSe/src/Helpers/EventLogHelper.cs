/*
 * Reads Windows event logs on a local or remote address and turns them into monitoring results and
 * an operator list view. For monitoring, QueryAsync runs GetEventLogs on a worker thread.
 * GetEventLogs opens one session and reader per configured option and feeds records through
 * ProcessEventInstance, which fills the counts and flags on an EventLogData. ConvertToResources
 * later matches those results back to the enabled options by Name and LogName and builds Resource
 * entries, with a status from EvaluateMonitoringStatus. For the list view, ActionList clones the
 * option, applies the request's level and date filters, reads every matching record through
 * GetFilteredEvents, sorts newest first, keeps one page, and wraps each record in an EventHolder
 * with parsed XML data. Both GetEventLogs and ActionList capture the thread culture at the start
 * and assign it back before returning, so formatted descriptions are produced between those two
 * points.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json;
using log4net;
using log4net.Config;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.WindowsServer.IIS;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers;

/// <summary>
/// EventLogHelper
/// </summary>
internal class EventLogHelper : HelperBase
{
    /// <summary>
    /// Runs the blocking reads on a thread-pool thread so the caller's thread is not held while
    /// remote logs are read; the returned list has one EventLogData per option.
    /// </summary>
    public static async Task<IEnumerable<EventLogData>> QueryAsync(string address, ServerAccount account, 
        List<EventLogOptions> eventLogOptions)
    {
        // The log4net NDC stack belongs to a thread, so the context has to be read here, before
        // Task.Run moves the work elsewhere; it is pushed inside the task and popped when the
        // using block ends, so messages logged during the reads carry the same context.
        var ndcContext = NdcScope.Capture();

        return await Task.Run(() =>
        {
            using (NDC.Push(ndcContext))
            {
                return GetEventLogs(address, account, eventLogOptions);
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Produces one EventLogData per option, in LogName-grouped order rather than configuration
    /// order. Each option opens its own session, so two options on the same log read that log
    /// twice. The culture captured first is assigned back after the loop.
    /// </summary>
    private static List<EventLogData> GetEventLogs(string address, ServerAccount account, 
    List<EventLogOptions> eventLogOptions)
    {
        // Fix for format description bug
        var currentCulture = StartFormatDescriptionBugFix();

        var eventLogs = new List<EventLogData>();
        try
        {

        // GroupBy keeps the order in which each LogName key is first seen, so options sharing a
        // log are processed back to back; it does not drop or merge options with equal names.
        var eventLogDataGroups = eventLogOptions.GroupBy(e => e.LogName);

        foreach (var eventLogDataGroup in eventLogDataGroups)
        {
            var eventLogDataItems = eventLogDataGroup;

            foreach (var eventLogOption in eventLogDataItems)
            {
                var eventLogData = ProcessEventLogOption(address, account, eventLogOption);
                eventLogs.Add(eventLogData);
            }
        }

        }
        finally
        {
            // Return back to previous culture
            Thread.CurrentThread.CurrentCulture = currentCulture;
        }

        return eventLogs;
    }

    /// <summary>
    /// Copies the identifying fields first so the result can still be matched to its option in
    /// FindMatchingEventLogs when reading fails. An UnauthorizedAccessException is stored on the
    /// result instead of being thrown, which later yields the generic retrieval text; other
    /// exceptions propagate after the finally block has disposed the reader and session.
    /// </summary>
    private static EventLogData ProcessEventLogOption(string address, ServerAccount account, EventLogOptions eventLogOption)
    {
        var eventLogData = new EventLogData
        {
            Name = eventLogOption.Name,
            LogName = eventLogOption.LogName,
            Description = eventLogOption.Description
        };

        EventLogSession? session = null;
        EventLogReader? logReader = null;

        try
        {
            // Started before the session is opened, so connection time counts toward the 30-second
            // read budget enforced by CheckTimeout.
            var stopwatch = Stopwatch.StartNew();

            session = ServerAccount.OpenEventLogSession(address, account);
            // The query text returned through the out parameter is not needed for counting and is
            // discarded.
            logReader = CreateLogReader(address, session, eventLogOption, 100, false, null, null, out string _);

            ReadEventLogEntries(address, eventLogOption, logReader, stopwatch, eventLogData);
        }
        catch (UnauthorizedAccessException exception)
        {
            eventLogData.Exception = exception;
        }
        finally
        {
            // Use unified SafeDisposeEventLogResources method
            SafeDisposeEventLogResources(logReader, session);
        }

        return eventLogData;
    }

    /// <summary>
    /// Pulls records one at a time until one of three exits: the 30-second budget runs out,
    /// ReadEvent returns null at the end of the result set, or ProcessEventInstance asks to stop.
    /// Each record is disposed right after it is processed, since only counts and formatted text
    /// are kept on eventLogData.
    /// </summary>
    private static void ReadEventLogEntries(string address, EventLogOptions eventLogOption, EventLogReader logReader, 
        Stopwatch stopwatch, EventLogData eventLogData)
    {
        while (true)
        {
            // The budget is checked before each read, so one slow ReadEvent call can run past 30
            // seconds before the loop notices; counts gathered up to that point are kept.
            if (CheckTimeout(stopwatch, eventLogOption.LogName, address))
                break;

            using (var eventInstance = logReader.ReadEvent())
            {
                if (!ProcessEventInstance(eventInstance, eventLogOption, eventLogData))
                    break;
            }
        }
    }

    /// <summary>
    /// Returns true only once more than 30000 ms have passed, so exactly 30000 ms still allows
    /// another read. The warning is logged each time true is returned, which is once per option
    /// because the caller then breaks.
    /// </summary>
    private static bool CheckTimeout(Stopwatch stopwatch, string logName, string address)
    {
        if (stopwatch.ElapsedMilliseconds <= 30000) return false;

        var message =
            $"30 secs passed while reading the Event Log: '{logName}' on Address: '{address}'. Break and continue on the next Log configuration";

        GetLogger<EventLogHelper>().Warn(message);

        return true;
    }

    /// <summary>
    /// Returns true to keep reading and false to stop. A null record means the reader is exhausted.
    /// Records that fail the option's regular expression are skipped without being counted. Every
    /// other record raises Count, and raises MonitoringCount as well when ShouldCountForMonitoring
    /// accepts its level.
    /// </summary>
    private static bool ProcessEventInstance(EventRecord? eventInstance, EventLogOptions eventLogOption, EventLogData eventLogData)
    {
        if (eventInstance is null) return false;

        if (eventLogOption.IsUsingRegEx() && !eventLogOption.IsMatch(eventInstance)) return true;

        eventLogData.Count++;

        if (ShouldCountForMonitoring(eventInstance, eventLogOption))
        {
            eventLogData.MonitoringCount++;

            // Level 1 raises CriticalCount, 2 raises ErrorCount and 3 raises WarningCount. A level
            // without an arm of its own, such as 5, falls to default and only sets the error flag.
            switch (eventInstance.Level)
            {
                case 1:
                    eventLogData.CriticalCount++;
                    eventLogData.HasMonitoringErrorMatch = true;

                    break;
                case 2:
                    eventLogData.ErrorCount++;
                    eventLogData.HasMonitoringErrorMatch = true;

                    break;
                case 3:
                    eventLogData.WarningCount++;
                    eventLogData.HasMonitoringWarningMatch = true;

                    break;
                case 4 or 0 when !eventLogOption.IncludeInformationInMonitoring:

                    break;
                default:
                    eventLogData.HasMonitoringErrorMatch = true;

                    break;
            }

            // Reading stops at the first error-flagged record, because the status can only be
            // Error from then on; the counts therefore cover records up to and including that one.
            // Example with warnings included and ShowFirstLogText off: records at levels 3, 3, 2,
            // 3 give WarningCount 2 and ErrorCount 1, and the fourth record is never read.
            if (eventLogData.HasMonitoringErrorMatch) return false;
        }

        // With ShowFirstLogText set, the first record that passes the regex supplies OldestLogText
        // and the read ends after that record.
        if (!eventLogOption.ShowFirstLogText) return true;

        eventLogData.OldestLogText = eventInstance.FormatDescription();
        return false;
    }

    /// <summary>
    /// Error takes precedence over Warning. Any error flag or a nonzero critical or error count
    /// gives Error; otherwise any warning flag or count gives Warning. Example: CriticalCount 0,
    /// ErrorCount 0 and WarningCount 4 give Warning. A null result is reported as OK.
    /// </summary>
    internal static ResourceStatusCode EvaluateMonitoringStatus(EventLogData eventLog,
        EventLogOptions eventLogOption)
    {
        if (eventLog == null) return ResourceStatusCode.OK;

        // Error
        if (eventLog.HasMonitoringErrorMatch
            || eventLog.CriticalCount > 0
            || eventLog.ErrorCount > 0)
        {
            return ResourceStatusCode.Error;
        }

        // Warning
        if (eventLog.HasMonitoringWarningMatch
            || eventLog.WarningCount > 0)
        {
            return ResourceStatusCode.Warning;
        }

        return ResourceStatusCode.OK;
    }

    /// <summary>
    /// Levels 1 and 2 always count. Level 3 counts only when warnings are included, and levels 4
    /// and 0 only when information is included. Level 5 and any other value always count.
    /// </summary>
    private static bool ShouldCountForMonitoring(EventRecord eventInstance, EventLogOptions eventLogOption)
    {
        return eventInstance.Level switch
        {
            1 or 2 => true,
            3 => eventLogOption.IncludeWarningInMonitoring,
            5 => true,
            4 or 0 => eventLogOption.IncludeInformationInMonitoring,
            _ => true
        };
    }

    /// <summary>
    /// Disposes the reader before the session it was opened on. Disposal exceptions are swallowed,
    /// so a failure during cleanup in a finally block cannot replace an exception that is already
    /// propagating.
    /// </summary>
    private static void SafeDisposeEventLogResources(EventLogReader? logReader, EventLogSession? session)
    {
        if (logReader != null)
        {
            try { logReader.Dispose(); }
            catch { /* ignore disposal exceptions */ }
        }

        if (session != null)
        {
            try { session.Dispose(); }
            catch { /* ignore disposal exceptions */ }
        }
    }

    /// <summary>
    /// Builds one Resource per enabled option, each starting at status Unknown. Only a single
    /// unambiguous match without an exception moves a resource to OK, Warning or Error. When the
    /// query as a whole failed, every resource gets the same failure text.
    /// </summary>
    internal static List<Resource> ConvertToResources(GroupConfiguration group, WindowsServerEntry windowsServer,
        bool generalError)
    {
        var resources = new List<Resource>();

        // Evaluated once per server, not per option, because the single exception-bearing entry it
        // looks for applies to every option.
        var exceptionFromTask = CheckForTaskException(windowsServer);

        var eventLogOptions = group.EventLogOptions.Where(e => e.Enabled);

        foreach (var eventLogOption in eventLogOptions)
        {
            var resource = CreateEventLogResource(windowsServer, eventLogOption);

            if (exceptionFromTask is not null)
            {
                HandleTaskException(exceptionFromTask, resource);
            }
            else
            {
                ProcessEventLogData(windowsServer, eventLogOption, resource);
            }

            // Runs after the event log handling, so it is applied on top of the status and text
            // already chosen for this resource.
            PerformanceHelper.SetGeneralError(generalError, resource);

            resources.Add(resource);
        }

        return resources;
    }

    /// <summary>
    /// Example: an EventLogs list holding one entry with an exception returns that entry. Two
    /// entries, one of them with an exception, return null, and each option is then matched on its
    /// own.
    /// </summary>
    private static EventLogData? CheckForTaskException(WindowsServerEntry windowsServer)
    {
        if (windowsServer.EventLogs.Count == 1 && windowsServer.EventLogs[0].HasException)
        {
            return windowsServer.EventLogs[0];
        }

        return null;
    }

    private static Resource CreateEventLogResource(WindowsServerEntry windowsServer, EventLogOptions eventLogOption)
    {
        return new Resource
        {
            ApplicationId = windowsServer.ApplicationId,
            CategoryId = WindowsServerCategories.EventLog,
            Name = eventLogOption.Name,
            StatusCode = ResourceStatusCode.Unknown
        };
    }

    private static void HandleTaskException(EventLogData exceptionFromTask, Resource resource)
    {
        var errorMessage = "Cannot retrieve event logs";
        GetLogger<EventLogHelper>().Error($"{errorMessage}. Exception {exceptionFromTask.Exception.Message}", exceptionFromTask.Exception);
        resource.LogText = "Cannot retrieve event logs. Please review the diagnostics files for additional information.";
    }

    /// <summary>
    /// Matching is case-insensitive on both Name and LogName, with three outcomes. More than one
    /// match writes a duplicate message. No match falls back to looking for an entry with the same
    /// Name that carries an exception. Exactly one match is evaluated. The status stays Unknown on
    /// every path except a single match without an exception.
    /// </summary>
    private static void ProcessEventLogData(WindowsServerEntry windowsServer, EventLogOptions eventLogOption, Resource resource)
    {
        // The sequence is lazy, so each check below, and Single, runs the filter over EventLogs
        // again.
        var matchingEventLogs = FindMatchingEventLogs(windowsServer, eventLogOption);

        if (HasDuplicateEventLogs(matchingEventLogs))
        {
            HandleDuplicateEventLogs(matchingEventLogs, eventLogOption, windowsServer, resource);
        }
        else if (NoMatchingEventLogsFound(matchingEventLogs))
        {
            // Log all available event logs for debugging
            GetLogger<EventLogHelper>().DebugFormat("No matching event logs found. Looking for Name='{0}', LogName='{1}'. Collection has {2} items.", 
                eventLogOption.Name, eventLogOption.LogName, windowsServer.EventLogs.Count);
            
            // Lists every collected entry at debug level so the mismatch between configured and
            // collected names can be read from the diagnostics.
            foreach (var el in windowsServer.EventLogs)
            {
                GetLogger<EventLogHelper>().DebugFormat("  - EventLog: Name='{0}', LogName='{1}', HasException={2}, Exception={3}", 
                    el.Name, el.LogName, el.HasException, el.Exception?.Message);
            }

            // Check if there's an exception for this specific event log
            var exceptionLog = windowsServer.EventLogs.FirstOrDefault(el => 
                Strings.Compare(el.Name, eventLogOption.Name, true) && el.HasException);
            
            // This lookup ignores LogName, so an exception stored for an entry whose log name
            // differs still reaches the resource as the retrieval error text.
            if (exceptionLog != null)
            {
                // Show the exception message
                HandleEventLogException(exceptionLog, resource);
            }
            else
            {
                // Still couldn't find it, show error message
                HandleNoEventLogsFound(eventLogOption, windowsServer, resource);
            }
        }
        else
        {
            // Single cannot throw here, because the two checks above have already ruled out zero
            // matches and several matches.
            HandleSingleEventLog(matchingEventLogs.Single(), eventLogOption, resource);
        }
    }

    private static IEnumerable<EventLogData> FindMatchingEventLogs(WindowsServerEntry windowsServer, EventLogOptions eventLogOption)
    {
        return windowsServer.EventLogs.Where(po => 
            Strings.Compare(po.Name, eventLogOption.Name, true) && 
            Strings.Compare(po.LogName, eventLogOption.LogName, true));
    }

    /// <summary>
    /// Count() walks the whole filtered sequence; two entries that differ only in letter case are
    /// enough to report a duplicate.
    /// </summary>
    private static bool HasDuplicateEventLogs(IEnumerable<EventLogData> eventLogs)
    {
        return eventLogs.Count() > 1;
    }

    private static bool NoMatchingEventLogsFound(IEnumerable<EventLogData> eventLogs)
    {
        return !eventLogs.Any();
    }

    /// <summary>
    /// The message names both the log and the option so the conflicting configuration can be found;
    /// the status is left Unknown.
    /// </summary>
    private static void HandleDuplicateEventLogs(IEnumerable<EventLogData> eventLogs, EventLogOptions eventLogOption, WindowsServerEntry windowsServer, Resource resource)
    {
        var duplicateText = $"Duplicate error; more than one Event Log matches the name '{eventLogOption.LogName}' from configuration: '{eventLogOption.Name}'";
        resource.LogText = duplicateText;
        GetLogger<EventLogHelper>().Error(duplicateText);
    }

    /// <summary>
    /// Reached when there is neither a full match nor a Name-only match with an exception; the
    /// resource keeps status Unknown and carries this text.
    /// </summary>
    private static void HandleNoEventLogsFound(EventLogOptions eventLogOption, WindowsServerEntry windowsServer, Resource resource)
    {
        var noEventLogFoundText = $"Event Log '{eventLogOption.LogName}' not found using configuration: '{eventLogOption.Name}'. There may be an issue retrieving the data or with the access rights. Please check permissions and settings";
        resource.LogText = noEventLogFoundText;
        GetLogger<EventLogHelper>().Error(noEventLogFoundText);
    }

    /// <summary>
    /// On success, OldestLogText replaces LogText only when it was captured, which happens only
    /// with ShowFirstLogText set. An entry carrying an exception keeps status Unknown and gets the
    /// generic retrieval text.
    /// </summary>
    private static void HandleSingleEventLog(EventLogData eventLog, EventLogOptions eventLogOption, Resource resource)
    {
        if (eventLog is not null && eventLog.HasException == false)
        {
            resource.Description = GetEventLogResourceDescription(eventLog);
            resource.StatusCode = EvaluateMonitoringStatus(eventLog, eventLogOption);

            if (eventLog.OldestLogText is not null)
            {
                resource.LogText = eventLog.OldestLogText;
            }
        }
        else
        {
            HandleEventLogException(eventLog, resource);
        }
    }

    /// <summary>
    /// LogText stays generic for the operator, while the exception object goes to the log through
    /// the two-argument Error call.
    /// </summary>
    private static void HandleEventLogException(EventLogData eventLog, Resource resource)
    {
        var errorMessage = "Cannot retrieve event logs";
        GetLogger<EventLogHelper>().Error($"{errorMessage}. Exception {eventLog.Exception.Message}", eventLog.Exception);
        resource.LogText = "Cannot retrieve event logs. Please review the diagnostics files for additional information.";
    }

    /// <summary>
    /// Example: Description "Main" with LogName "System" gives "Main\r\nLog name: System". A blank
    /// or whitespace-only description gives just "Log name: System".
    /// </summary>
    private static string GetEventLogResourceDescription(EventLogData eventLog)
    {
        var description = string.Empty;

        if (!string.IsNullOrWhiteSpace(eventLog.Description))
        {
            description = $"{eventLog.Description}\r\n";
        }

        description += $"Log name: {eventLog.LogName}";
        return description;
    }

    /// <summary>
    /// The action type is written in full because the Action in System, imported by using System,
    /// would otherwise clash. Both actions share the same defaultFields list instance, so a change
    /// to one action's Fields list shows in the other. The ActionId values are fixed literals, so
    /// every call produces the same identifiers.
    /// </summary>
    internal static IEnumerable<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> GetActions(List<Field> defaultFields)
    {
        return new List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>
        {
            new()
            {
                ActionId = Guid.Parse("40F54F3F-3083-4FC7-A4C6-79B309A151BA"),
                Name = "EventLog_List",
                DisplayName = "List Events",
                Description = "Display a list of filtered Log Event entries",
                Method = "GET",
                Fields = defaultFields
            },
            new()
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

    internal static object ActionList(GroupConfiguration group, WindowsServerEntry windowsServer, EventLogOptions eventLogOption, int page,
        int numberOfItems, string filterLogText, string serverName,
        string providerName, string eventId, string dateTimeFrom, string dateTimeTo, bool levelInformation, bool levelWarning,
        bool levelError, bool levelCritical, bool includeInformationInMonitoring, bool includeWarningInMonitoring)
    {
        // Fix for format description bug
        var currentCulture = StartFormatDescriptionBugFix();
        try
        {
        // Only a null serverName is replaced with this server's Name; an empty string is kept as
        // given.
        serverName ??= windowsServer.Name;

        var queryString = string.Empty;

        // Dates are resolved against the configured option before cloning; the date defaults use
        // only MaxLookBackTime and ClearSettings, which the level filters below do not change.
        var (parsedFromDateTime, parsedToDateTime) = ParseFilterDateTimes(dateTimeFrom, dateTimeTo, eventLogOption, windowsServer);

        // Keep the original configuration for the default settings
        var defaultEventLogOption = eventLogOption;

        // Clone through JSON serialization
        eventLogOption = JsonConvert.DeserializeObject<EventLogOptions>(JsonConvert.SerializeObject(eventLogOption));

        ApplyLevelFiltersToEventLogOption(eventLogOption, levelInformation, levelWarning, levelError, levelCritical,
            includeInformationInMonitoring, includeWarningInMonitoring,
            out var levelInformationLocked, out var levelWarningLocked, out var levelErrorLocked, out var levelCriticalLocked,
            out var includeInformationInMonitoringLocked, out var includeWarningInMonitoringLocked);

        // The select text built by CreateLogReader comes back through queryString and is embedded
        // in the QueryList shown as Settings.XmlQuery.
        var events = GetFilteredEvents(windowsServer, eventLogOption, page, numberOfItems, filterLogText, providerName, 
            eventId, parsedFromDateTime, parsedToDateTime, out queryString, out var totalNumberOfItemsAvailable);

        var eventLogData = new EventLogData
        {
            LogName = eventLogOption.LogName,
            Name = eventLogOption.Name,
            Count = totalNumberOfItemsAvailable
        };

        // TotalNumberOfItemsAvailable is the full match count before paging, not the length of the
        // returned page, so the page list covers every matching record.
        var paginationViewModel = new PaginationViewModel
        {
            NumberOfItems = numberOfItems,
            Page = page,
            TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable
        };

        paginationViewModel.Pages = paginationViewModel.GeneratePages();

        var (lastClearedIsoUtcString, lastClearedDisplayFormatUtc) = GetClearDateTimeStrings(eventLogOption, windowsServer);

        // Wraps the select text in the QueryList form accepted by Event Viewer custom views, with
        // LogName used as both the query path and the select path.
        var queryList =
            $"<QueryList>\r\n  <Query Id=\"0\" Path=\"{eventLogOption.LogName}\">\r\n    <Select Path=\"{eventLogOption.LogName}\">\r\n{queryString}\r\n    </Select>\r\n  </Query>\r\n</QueryList>";

        // Only enabled servers are offered. MultipleServersInGroup is derived from this count, so
        // it is false for a group with one enabled server.
        var serverNames = group.Servers.Where(s => s.Enabled).Select(t => new { Name = t.Name }).ToList();

        var viewModel = new
        {
            Filters = new
            {
                LogText = filterLogText,
                ServerNamesJSON = JsonConvert.SerializeObject(serverNames),
                ServerName = serverName,
                ProviderName = providerName,
                EventId = eventId,
                DateTimeFrom = parsedFromDateTime?.ToString("o", CultureInfo.InvariantCulture),
                DateTimeTo = string.IsNullOrEmpty(dateTimeTo) ? string.Empty : parsedToDateTime?.ToString("o", CultureInfo.InvariantCulture),
                LevelInformation = eventLogOption.LevelInformation,
                LevelInformationLocked = levelInformationLocked,
                IncludeInformationInMonitoring = eventLogOption.IncludeInformationInMonitoring,
                IncludeInformationInMonitoringLocked = includeInformationInMonitoringLocked,
                LevelWarning = eventLogOption.LevelWarning,
                LevelWarningLocked = levelWarningLocked,
                IncludeWarningInMonitoring = eventLogOption.IncludeWarningInMonitoring,
                IncludeWarningInMonitoringLocked = includeWarningInMonitoringLocked,
                LevelError = eventLogOption.LevelError,
                LevelErrorLocked = levelErrorLocked,
                LevelCritical = eventLogOption.LevelCritical,
                LevelCriticalLocked = levelCriticalLocked
            },
            GroupName = group.Name,
            GroupDescription = group.Description,
            // Server object
            ServerName = windowsServer.HostName ?? windowsServer.Name,
            ApplicationName = windowsServer.Name,
            ServerDescription = windowsServer.Description,
            // EventLog given configuration object
            ConfigurationDescription = string.IsNullOrWhiteSpace(defaultEventLogOption.Description) ? "N/A" : defaultEventLogOption.Description,
            Address = windowsServer.Address,
            ResourceName = defaultEventLogOption.Name,
            CategoryName = "Event Log",
            Pagination = paginationViewModel,
            Events = events,
            Servers = serverNames,
            MultipleServersInGroup = serverNames.Count > 1,
            Settings = new
            {
                ClearDateTime = lastClearedIsoUtcString,
                ClearDateTimeUTC = lastClearedDisplayFormatUtc,
                LogName = defaultEventLogOption.LogName,
                LevelInformation = defaultEventLogOption.LevelInformation,
                LevelWarning = defaultEventLogOption.LevelWarning,
                LevelError = defaultEventLogOption.LevelError,
                LevelCritical = defaultEventLogOption.LevelCritical,
                Sources = defaultEventLogOption.Sources,
                InstanceIds = defaultEventLogOption.InstanceIds,
                EventData = defaultEventLogOption.EventData,
                Description = defaultEventLogOption.Description,
                XmlQuery = queryList
            }
        };

        return viewModel;
        }
        finally
        {
            // Return back to previous culture
            Thread.CurrentThread.CurrentCulture = currentCulture;
        }
    }

    /// <summary>
    /// Missing bounds get defaults. The start is the later of MaxLookBackTime days before now and
    /// this server's clear time; the end is the last second of the current UTC day. Example: with
    /// MaxLookBackTime 7, a clear time two days ago becomes the start, while a clear time ten days
    /// ago is older than the seven-day limit, so seven days ago is used.
    /// </summary>
    private static (DateTime? parsedFromDateTime, DateTime? parsedToDateTime) ParseFilterDateTimes(string dateTimeFrom, 
        string dateTimeTo, EventLogOptions eventLogOption, WindowsServerEntry windowsServer)
    {
        DateTime? parsedFromDateTime = null;
        if (!string.IsNullOrEmpty(dateTimeFrom))
            parsedFromDateTime = TryParseFilterDateTime(dateTimeFrom);

        DateTime? parsedToDateTime = null;
        if (!string.IsNullOrEmpty(dateTimeTo))
            parsedToDateTime = TryParseFilterDateTime(dateTimeTo);

        // HasValue can only be false here when the input was empty, because TryParseFilterDateTime
        // always returns a value. Supplied text that cannot be parsed comes back as
        // DateTime.MinValue and gets no default.
        if (!parsedFromDateTime.HasValue && string.IsNullOrEmpty(dateTimeFrom))
        {
            var utcNow = DateTime.UtcNow;
            var defaultFilterFrom = utcNow.AddDays(-eventLogOption.MaxLookBackTime);

            // The clear setting is chosen per server by a case-insensitive Address comparison, and
            // the first match wins.
            var serverClearDaySetting = eventLogOption.ClearSettings?.FirstOrDefault(s =>
                Strings.Compare(s.Address, windowsServer.Address, true))?.ClearDateTime;

            if (HelperBase.TryParseClearDateTimeUtc(serverClearDaySetting, out var lastClearedUtc))
            {
                if (lastClearedUtc < defaultFilterFrom)
                    parsedFromDateTime = defaultFilterFrom;
                else
                    parsedFromDateTime = lastClearedUtc;
            }
            else
            {
                parsedFromDateTime = defaultFilterFrom;
            }
        }

        if (!parsedToDateTime.HasValue && string.IsNullOrEmpty(dateTimeTo))
        {
            // UtcNow.Date is midnight at the start of today in UTC; adding one day and subtracting
            // one second gives 23:59:59 of the same day.
            parsedToDateTime = DateTime.SpecifyKind(DateTime.UtcNow.Date.AddDays(1).AddSeconds(-1), DateTimeKind.Utc);
        }

        return (parsedFromDateTime, parsedToDateTime);
    }

    /// <summary>
    /// A level or monitoring flag that is disabled in the configuration is locked: the request
    /// cannot turn it on, and the Locked outputs let the view show it as fixed. Enabled flags take
    /// the request's value. Example: configured LevelWarning false with request levelWarning true
    /// leaves LevelWarning false and levelWarningLocked true. Configured LevelError true with
    /// request levelError false turns errors off for this query only.
    /// </summary>
    private static void ApplyLevelFiltersToEventLogOption(EventLogOptions eventLogOption, bool levelInformation, 
        bool levelWarning, bool levelError, bool levelCritical, bool includeInformationInMonitoring, 
        bool includeWarningInMonitoring, out bool levelInformationLocked, out bool levelWarningLocked, 
        out bool levelErrorLocked, out bool levelCriticalLocked, out bool includeInformationInMonitoringLocked, 
        out bool includeWarningInMonitoringLocked)
    {
        // The locks must be computed from the configured values before any assignment below;
        // computed afterwards, they would read the request's values instead.
        levelInformationLocked = !eventLogOption.LevelInformation;
        levelWarningLocked = !eventLogOption.LevelWarning;
        levelErrorLocked = !eventLogOption.LevelError;
        levelCriticalLocked = !eventLogOption.LevelCritical;

        includeInformationInMonitoringLocked = !eventLogOption.IncludeInformationInMonitoring;
        includeWarningInMonitoringLocked = !eventLogOption.IncludeWarningInMonitoring;

        // Only change if filter is not locked
        if (!levelInformationLocked)
            eventLogOption.LevelInformation = levelInformation;
        if (!levelWarningLocked)
            eventLogOption.LevelWarning = levelWarning;
        if (!levelErrorLocked)
            eventLogOption.LevelError = levelError;
        if (!levelCriticalLocked)
            eventLogOption.LevelCritical = levelCritical;

        if (!includeInformationInMonitoringLocked)
            eventLogOption.IncludeInformationInMonitoring = includeInformationInMonitoring;
        if (!includeWarningInMonitoringLocked)
            eventLogOption.IncludeWarningInMonitoring = includeWarningInMonitoring;
    }

    /// <summary>
    /// Returns two empty strings when this server has no clear setting or its value cannot be
    /// parsed. Otherwise the "u" form, which ends in Z, is the machine-readable value, and the
    /// second form drops the Z for display.
    /// </summary>
    private static (string lastClearedIsoUtcString, string lastClearedDisplayFormatUtc) GetClearDateTimeStrings(EventLogOptions eventLogOption, 
        WindowsServerEntry windowsServer)
    {
        string lastClearedIsoUtcString = string.Empty, lastClearedDisplayFormatUtc = string.Empty;
        var serverClearDaySetting = eventLogOption.ClearSettings?.FirstOrDefault(s =>
            Strings.Compare(s.Address, windowsServer.Address, true));

        if (serverClearDaySetting != null &&
            HelperBase.TryParseClearDateTimeUtc(serverClearDaySetting.ClearDateTime, out var lastClearedUtc))
        {
            lastClearedIsoUtcString = lastClearedUtc.ToString("u", CultureInfo.InvariantCulture);
            lastClearedDisplayFormatUtc = lastClearedUtc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        return (lastClearedIsoUtcString, lastClearedDisplayFormatUtc);
    }

    /// <summary>
    /// Accepts any text that DateTimeOffset parses under the invariant culture. Text with an offset
    /// or Z keeps that offset, text without one is read as local time, and both are converted to
    /// UTC. Text that cannot be parsed yields DateTime.MinValue rather than null.
    /// </summary>
    internal static DateTime TryParseFilterDateTime(string dateTime)
    {
        try
        {
            // Try parsing as ISO 8601 format with timezone (e.g., 2025-11-11T12:01:47.933Z)
            if (DateTimeOffset.TryParse(dateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset dto))
                return dto.UtcDateTime;
        }
        catch (Exception exception)
        {
            GetLogger<EventLogHelper>().Error(string.Format("Encountered an error while trying to parse the date and time: '{0}'.", dateTime), exception);
        }

        // Return min date for input that can't be parsed
        return DateTime.MinValue;
    }

    /// <summary>
    /// Reads every record that passes ShouldIncludeEvent, not just one page, so the total can be
    /// reported. It then sorts newest first, keeps the requested page and parses XML for that page
    /// only, so the XML work grows with the page size. Not-found and access-denied errors are
    /// logged and rethrown as InvalidOperationException, with setup guidance and the original
    /// exception as inner exception; any other exception is logged and rethrown unchanged.
    /// </summary>
    private static List<EventHolder> GetFilteredEvents(WindowsServerEntry windowsServer, EventLogOptions eventLogOption,
        int page, int numberOfItems, string logTextFilter, string providerName, string eventId,
        DateTime? fromDateTime, DateTime? toDateTime, out string queryString, out int totalNumberOfItemsAvailable)
    {
        var events = new List<EventHolder>();
        totalNumberOfItemsAvailable = 0;
        queryString = string.Empty;

        EventLogSession? session = null;
        EventLogReader? logReader = null;

        try
        {
            GetLogger<EventLogHelper>().DebugFormat("Attempting to read Event Log '{0}' on server '{1}', fromDateTime={2}, toDateTime={3}",
                eventLogOption.LogName, windowsServer.Address, fromDateTime, toDateTime);

            session = ServerAccount.OpenEventLogSession(windowsServer.Address, windowsServer.GetAccount());
            
            GetLogger<EventLogHelper>().DebugFormat("EventLogSession created successfully for server '{0}'", windowsServer.Address);

            logReader = CreateLogReader(windowsServer.Address, session, eventLogOption, numberOfItems,
                true, fromDateTime, toDateTime, out queryString);

            GetLogger<EventLogHelper>().DebugFormat("EventLogReader created successfully. Query: {0}", queryString);

            events = ReadAndFilterEvents(logReader, eventLogOption, logTextFilter, providerName, eventId, windowsServer.Name);

            totalNumberOfItemsAvailable = events.Count;

            // Sorting by TimeCreated in descending order puts the newest first; records that had
            // no creation time were given DateTime.MinValue and end up last.
            events.Sort((x, y) => y.TimeCreated.CompareTo(x.TimeCreated));

            // Paging has to follow the sort, otherwise a page would hold records in reader order
            // rather than the newest ones.
            ApplyPaginationToEvents(ref events, page, numberOfItems);

            ParseEventXmlAndProperties(events);
        }
        catch (EventLogNotFoundException exception)
        {
            GetLogger<EventLogHelper>().Error(
                $"Event log '{eventLogOption.LogName}' not found on server '{windowsServer.Address}': {exception.Message}", exception);
            
            throw new InvalidOperationException(
                $"Cannot access Event Log '{eventLogOption.LogName}' on server '{windowsServer.Address}'. The log may not exist or you may not have permission to access it. Please verify the log name and check Remote Event Log Management firewall settings.", 
                exception);
        }
        catch (UnauthorizedAccessException exception)
        {
            GetLogger<EventLogHelper>().Error(
                $"Access denied to Event Log '{eventLogOption.LogName}' on server '{windowsServer.Address}': {exception.Message}", exception);
            
            throw new InvalidOperationException(
                $"Access denied to Event Log '{eventLogOption.LogName}' on server '{windowsServer.Address}'. Please verify that Remote Event Log Management firewall rule is enabled and the service account has appropriate permissions.", 
                exception);
        }
        catch (Exception exception)
        {
            GetLogger<EventLogHelper>().Error(
                $"Failed to read Event Log '{eventLogOption.LogName}' on server '{windowsServer.Address}': {exception.Message}", exception);
            throw;
        }
        finally
        {
            // Properly dispose EventLogReader and EventLogSession
            if (logReader != null)
            {
                try { logReader.Dispose(); }
                catch { /* Ignore disposal exceptions */ }
            }
            
            if (session != null)
            {
                try { session.Dispose(); }
                catch { /* Ignore disposal exceptions */ }
            }
        }

        return events;
    }

    /// <summary>
    /// Each record is disposed at the end of its loop iteration by the using declaration, so
    /// EventHolder must copy everything it needs, including the XML, inside its constructor.
    /// </summary>
    private static List<EventHolder> ReadAndFilterEvents(EventLogReader logReader, EventLogOptions eventLogOption, 
        string logTextFilter, string providerName, string eventId, string serverName)
    {
        var events = new List<EventHolder>();

        while (true)
        {
            using var eventInstance = logReader.ReadEvent();

            if (eventInstance is null)
                break;

            if (!ShouldIncludeEvent(eventInstance, eventLogOption, logTextFilter, providerName, eventId))
                continue;

            var msg = eventInstance.FormatDescription();
            events.Add(new EventHolder(eventInstance, msg, serverName));
        }

        return events;
    }

    /// <summary>
    /// Applies the option's regex first, then the request filters, and all of them must pass; an
    /// empty filter argument skips that test. The text and provider filters are case-insensitive
    /// substring tests: provider "kernel" matches "Kernel-General".
    /// </summary>
    private static bool ShouldIncludeEvent(EventRecord eventInstance, EventLogOptions eventLogOption, 
        string logTextFilter, string providerName, string eventId)
    {
        if (eventLogOption.IsUsingRegEx() && !eventLogOption.IsMatch(eventInstance))
            return false;

        if (!string.IsNullOrEmpty(logTextFilter))
        {
            var msg = eventInstance.FormatDescription();
            if (msg is null || !msg.ToLower().Contains(logTextFilter.ToLower()))
                return false;
        }

        if (!string.IsNullOrEmpty(providerName) && !eventInstance.ProviderName.ToLower().Contains(providerName.ToLower()))
            return false;

        // eventId must be whole-number text. int.Parse throws FormatException on other text such
        // as "12a", and GetFilteredEvents logs that exception and rethrows it.
        if (!string.IsNullOrWhiteSpace(eventId) && eventInstance.Id != int.Parse(eventId))
            return false;

        return true;
    }

    /// <summary>
    /// Takes the list by ref because it replaces the caller's list with the page slice. Example: 45
    /// events at 20 per page give 2 + 1 = 3 pages, and a requested page 5 is clamped to 3, which
    /// skips 40 and returns 5 events. With no events the page becomes 0, Skip receives a negative
    /// count and skips nothing, and the result stays empty.
    /// </summary>
    private static void ApplyPaginationToEvents(ref List<EventHolder> events, int page, int numberOfItems)
    {
        var totalPages = events.Count / numberOfItems + (events.Count % numberOfItems > 0 ? 1 : 0);
        if (page > totalPages)
            page = totalPages;
        
        events = events.Skip((page - 1) * numberOfItems).Take(numberOfItems).ToList();
    }

    /// <summary>
    /// Runs only on the page slice. The cleaned text, rather than the raw record XML, is what gets
    /// parsed and then pretty-printed into Xml. The pattern keeps tab, line feed and carriage
    /// return.
    /// </summary>
    private static void ParseEventXmlAndProperties(List<EventHolder> events)
    {
        foreach (var eventInstance in events)
        {
            var doc = new XmlDocument();

            // Sanitize control characters that are not allowed in XML before loading
            var xmlClean = Regex.Replace(eventInstance.Xml, @"[\x00-\x08\x0B\x0C\x0E-\x1F\x7F]", string.Empty);
            doc.LoadXml(xmlClean);

            ExtractEventDataProperties(doc, eventInstance);

            eventInstance.Xml = PrettyPrintXML(xmlClean, doc);
        }
    }

    private static void ExtractEventDataProperties(XmlDocument doc, EventHolder eventHolder)
    {
        // local-name() makes the path match whatever namespace the event schema puts on these
        // elements; a plain /Event/EventData/Data path would not match namespaced nodes.
        var eventDataNodes = doc.SelectNodes("/*[local-name()='Event']/*[local-name()='EventData']/*[local-name()='Data']");

        if (eventDataNodes is not null)
        {
            foreach (XmlNode eventDataItem in eventDataNodes)
            {
                var node = eventDataItem.Attributes.GetNamedItem("Name");
                // Data elements without a Name attribute are listed under "N/A", so several
                // unnamed values can appear with the same label.
                var nodeValue = node is null ? "N/A" : node.Value;
                var nodeInnerText = eventDataItem.InnerText;
                eventHolder.Properties.Add((nodeValue!, nodeInnerText));
            }
        }
    }

    /// <summary>
    /// Snapshot of one EventRecord, taken while the record is still open, with display-ready
    /// properties for the list view. The level text and icon are derived from the stored level
    /// byte; a level outside 0 to 4, or a missing level, gives null for both.
    /// </summary>
    private sealed class EventHolder
    {
        private readonly byte? _level;

        public string LogName { get; set; }
        public string Name { get; set; }

        public int Count { get; set; }

        public string OldestLogText { get; set; }

        public Exception Exception { get; set; }

        public string Message { get; private set; }

        public List<(string ValueName, string Value)> Properties { get; set; }

        public DateTime TimeCreated { get; }
        public int InstanceId { get; }
        public string Source { get; }
        public long? Index { get; }
        public string UserName { get; }
        public string MachineName { get; }
        public string Category { get; }
        public string Xml { get; set; }
        public string ServerName { get; }

        /// <summary>
        /// EventDateTime is the round-trip ISO form for machine use. EventDateTimeUTC uses the
        /// default DateTime format of whatever culture is current when the property is read.
        /// </summary>
        public string EventDateTime => TimeCreated.ToUniversalTime().ToString("o");
        public string EventDateTimeUTC => TimeCreated.ToUniversalTime().ToString();
        public string Icon
        {
            get {
                return _level switch
                {
                    4 or 0 => "fa-circle-info text-success",
                    3 => "fa-exclamation-triangle text-warning",
                    2 => "fa-times-circle text-danger",
                    1 => "fa-times-octagon text-black",
                    _ => null,
                };
            }
        }
        public string Level
        {
            get
            {
                return _level switch
                {
                    4 or 0 => "Information",
                    3 => "Warning",
                    2 => "Error",
                    1 => "Critical",
                    _ => null,
                };
            }
        }

        public EventHolder(EventRecord eventInstance, string msg, string serverName)
        {
            // A record without a creation time gets DateTime.MinValue so that sorting and
            // formatting still work.
            TimeCreated = eventInstance.TimeCreated ?? DateTime.MinValue;

            Message = msg;
            _level = eventInstance.Level;
            InstanceId = eventInstance.Id;
            Source = eventInstance.ProviderName;
            Index = eventInstance.RecordId;
            // UserId is a SecurityIdentifier, and its Value is the SID string, not an account
            // name.
            UserName = eventInstance.UserId is not null ? eventInstance.UserId.Value : "N/A";
            MachineName = eventInstance.MachineName;
            LogName = eventInstance.LogName;

            // The category defaults to "N/A", and any exception while opening the local session,
            // loading provider metadata or reading TaskDisplayName leaves that default. When the
            // record has no task display name, the numeric task is shown instead, as "Task ID: 3"
            // for task 3.
            var eventCategory = "N/A";
            EventLogSession sessionForTaskName = null;
            ProviderMetadata providerMetadata = null;
            try
            {
                // Instantiate a new Session for getting Task Name
                sessionForTaskName = new EventLogSession();
                providerMetadata = new ProviderMetadata(eventInstance.ProviderName, sessionForTaskName, CultureInfo.InvariantCulture);

                // Read the associated Task Name from the EventRecord
                eventCategory = eventInstance.TaskDisplayName ?? $"Task ID: {eventInstance.Task}";
            }
            catch
            {
                // ignore
            }
            finally
            {
                // Dispose resources, ignoring disposal exceptions
                if (providerMetadata != null)
                {
                    try { providerMetadata.Dispose(); }
                    catch { /* ignore */ }
                }

                if (sessionForTaskName != null)
                {
                    try { sessionForTaskName.Dispose(); }
                    catch { /* ignore */ }
                }
            }

            // The raw XML is captured now because the caller disposes the record after
            // construction; ParseEventXmlAndProperties later cleans it and replaces it.
            Xml = eventInstance.ToXml();
            Properties = [];
            Category = eventCategory;
            ServerName = serverName;

            // Some eventlogs doesn't have a message, we can try to show the XML instead on remote servers.
            if (string.IsNullOrWhiteSpace(Message) && eventInstance.Properties != null && eventInstance.Properties.Count > 0)
            {
                // When the formatted description is empty, each property value is stripped of
                // control characters and the values are joined with CRLF; properties "A" and "42"
                // give "A\r\n42". A null property value becomes an empty line.
                Message = string.Join("\r\n", eventInstance.Properties.Select(s => Regex.Replace(s.Value?.ToString() ?? string.Empty, @"[\x00-\x08\x0B\x0C\x0E-\x1F\x7F]", string.Empty)));
            }
        }
    }
}

/*
 * Provides shared steps for Windows Server monitoring helpers: filling in Resource records and
 * their status, waiting on monitoring tasks against a time budget, building Mustache Action
 * definitions, indenting XML, and building Windows event log readers. The task wait gets its
 * deadline from WorkerItemsHelper.GetTaskTimeoutFromStartTime, so every caller that passes the
 * same startTime shares one budget. CreateLogReader calls CreateQueryString, which joins a System
 * filter (provider, level, event ID, time) and an EventData filter with "and". Each filter builder
 * returns an empty string or null when its options are empty, so that condition is left out of the
 * query. The class holds no instance state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

using log4net;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.MonitoringAgent.WindowsServer.Models;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers;

/// <summary>
/// Base class for Windows Server helper operations, providing common functionality for monitoring and reporting
/// </summary>
public abstract class HelperBase
{
    /// <summary>
    /// Gets the logger instance for the current type
    /// </summary>
    protected virtual ILog Logger => LogManager.GetLogger(GetType());

    /// <summary>
    /// Gets a logger instance for a specific type
    /// </summary>
    /// <typeparam name="T">The type for which to get the logger</typeparam>
    /// <returns>Logger instance for the specified type</returns>
    protected static ILog GetLogger<T>()
    {
        return LogManager.GetLogger(typeof(T));
    }

    /// <summary>
    /// Only category, application, name and description are set here; status and log text are left
    /// for SetGeneralError or SetResourceStatusFromException.
    /// </summary>
    protected static Resource CreateBaseResource(WindowsServerEntry windowsServer, int categoryId, string name, string description = "")
    {
        return new Resource
        {
            CategoryId = categoryId,
            ApplicationId = windowsServer.ApplicationId,
            Name = name,
            Description = description,
        };
    }

    /// <summary>
    /// Sets resource error status when the server cannot be reached
    /// </summary>
    protected static void SetGeneralError(bool generalError, Resource resource)
    {
        // When the flag is false the resource is left exactly as it was, so this can run after
        // other status setters.
        if (generalError)
        {
            resource.StatusCode = ResourceStatusCode.Error;
            resource.LogText = "Can't reach Windows Server right now";
        }
    }

    protected static void SetResourceStatusFromException<T>(Resource resource, T item, Func<T, (ResourceStatusCode Status, string LogText)> evaluateFunc) where T : class
    {
        // HasException and Exception are bound at runtime, so T needs members with those names or
        // the call fails with a binder exception instead of a compile error.
        dynamic dynamicItem = item;
        if (dynamicItem?.HasException)
        {
            resource.StatusCode = ResourceStatusCode.Error;
            resource.LogText = $"Cannot retrieve monitoring data. Exception: {dynamicItem.Exception.Message}";
            // The early return keeps evaluateFunc from ever seeing an item whose data failed to
            // load.
            return;
        }

        var (status, logText) = evaluateFunc(item);
        resource.StatusCode = status;
        resource.LogText = logText;
    }

    /// <summary>
    /// Handles timeout in task execution with proper logging
    /// </summary>
    protected bool HandleTaskTimeout<T>(Task<T> task, DateTime startTime, string serverName, string taskType, out T result)
    {
        // Set first so every false return hands the caller default(T), never a partial value.
        result = default(T);

        // Timeout is whatever remains of the shared budget counted from startTime, but never less
        // than 1000 ms.
        var timeout = WorkerItemsHelper.GetTaskTimeoutFromStartTime(startTime,
            out string timeoutMessage,
            out int elapsedTime);

        // WaitAny does not rethrow a faulted task's exception, so a fault completing within the
        // timeout reaches the check below.
        if (Task.WaitAny(new Task[] { task }, timeout) == -1)
        {
            Logger.Error($"Timeout Error. Cannot retrieve {taskType} for server: {serverName}. {timeoutMessage}, elapsed time in 'ms' is {elapsedTime}");
            // The task is not cancelled here; it may still be running when false is returned.
            return false;
        }

        // A faulted task stores an AggregateException here; reading Result on it would rethrow, so
        // the fault is logged and turned into false.
        if (task.Exception != null)
        {
            Logger.Error($"Exception occurred getting {taskType} for server: {serverName}", task.Exception);
            return false;
        }

        // Reached only when the task finished within the timeout and recorded no exception.
        result = task.Result;
        return true;
    }

    /// <summary>
    /// Creates a timeout response for various request types
    /// </summary>
    protected static T CreateTimeoutResponse<T>(string timeoutMessage) where T : new()
    {
        var response = new T();
        dynamic dynamicResponse = response;

        if (dynamicResponse != null)
        {
            // If T has no settable Exception or HasException the binder exception is swallowed and
            // a plain new T() is returned; Exception is set before HasException, so a failure on
            // the first leaves HasException unset.
            try
            {
                dynamicResponse.Exception = new System.TimeoutException(timeoutMessage);
                dynamicResponse.HasException = true;
            }
            catch
            {
                // Ignore if setting properties fails
            }
        }

        return response;
    }

    /// <summary>
    /// Guid.Parse throws FormatException when actionId is not GUID text, so action ids must be
    /// valid GUID strings.
    /// </summary>
    protected static Gallerel.Libraries.Models.Generic.Mustache.Actions.Action CreateStandardAction(string actionId, string name, string displayName, string description, string method, List<Field> defaultFields)
    {
        var serviceAction = new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action
        {
            ActionId = Guid.Parse(actionId),
            Name = name,
            DisplayName = displayName,
            Description = description,
            Method = method,
            Fields = defaultFields,
        };
        return serviceAction;
    }

    protected static Gallerel.Libraries.Models.Generic.Mustache.Actions.Action CreateDetailsAction(string uniqueActionId, List<Field> defaultFields, string entityType)
    {
        // Only the Details name carries the entity prefix: entityType "Disk" gives name
        // "Disk_Details" and description "Show Disk details".
        return CreateStandardAction(uniqueActionId, $"{entityType}_Details", "Details", $"Show {entityType} details", "GET", defaultFields);
    }

    protected static Gallerel.Libraries.Models.Generic.Mustache.Actions.Action CreateEditAction(string uniqueActionId, List<Field> defaultFields, string entityType)
    {
        // Every entity's edit action is named plain "Edit"; only the description names the entity.
        return CreateStandardAction(uniqueActionId, "Edit", "Edit", $"Edit {entityType}", "GET", defaultFields);
    }

    protected static List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> CreateStandardCrudActions(List<Field> defaultFields, string entityType, string detailsActionId, string editActionId)
    {
        // Always two actions, Details first and Edit second, sharing the same field list.
        return new List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>
        {
            CreateDetailsAction(detailsActionId, defaultFields, entityType),
            CreateEditAction(editActionId, defaultFields, entityType),
        };
    }

    protected static Gallerel.Libraries.Models.Generic.Mustache.Actions.Action CreateServiceControlAction(string uniqueActionId, string actionName, string displayName, string description, List<Field> defaultFields)
    {
        // Service control actions differ from Details and Edit only in using POST.
        return CreateStandardAction(uniqueActionId, actionName, displayName, description, "POST", defaultFields);
    }

    protected static CultureInfo StartFormatDescriptionBugFix()
    {
        //Fix known issue:
        var previousCulture = Thread.CurrentThread.CurrentCulture;
        // The previous culture is returned so the caller can put it back; nothing here restores
        // it.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

        return previousCulture;
    }

    protected static string PrettyPrintXML(string xml, XmlDocument xmlDocument = null)
    {
        try
        {
            // When a loaded document is passed, the xml text is not parsed and is only returned if
            // writing fails.
            if (xmlDocument == null)
            {
                xmlDocument = new XmlDocument();
                // Strips C0 control characters other than tab, LF and CR, plus DEL, which XML 1.0
                // does not allow and LoadXml would reject.
                xml = Regex.Replace(xml, @"[\x00-\x08\x0B\x0C\x0E-\x1F\x7F]", "");
                xmlDocument.LoadXml(xml);
            }

            var ms = new MemoryStream();
            var tw = new System.Xml.XmlTextWriter(ms, Encoding.UTF8);

            tw.Formatting = System.Xml.Formatting.Indented;

            xmlDocument.WriteContentTo(tw);
            tw.Flush();

            ms.Flush();
            // Rewinds the stream so the reader starts at the indented output's beginning.
            ms.Position = 0;
            string resultXml = new System.IO.StreamReader(ms).ReadToEnd();

            return resultXml;
        }
        catch
        {
        }
        // Any failure returns the input text; if loading failed, this is the already stripped
        // string because xml was reassigned above.
        return xml;
    }

    #region Event Log Reader

    /// <summary>
    /// queryString is handed back so callers can log the exact XPath used; reverseDirection true
    /// reads newest events first.
    /// </summary>
    protected static EventLogReader CreateLogReader(string address, EventLogSession session, EventLogOptions eventLogOption, int batchSize, bool reverseDirection, DateTime? fromDateTime, DateTime? toDateTime, out string queryString)
    {
        queryString = CreateQueryString(address, eventLogOption, fromDateTime, toDateTime);

        var eventLogQuery = new EventLogQuery(eventLogOption.LogName, PathType.LogName, queryString)
        {
            Session = session,
            ReverseDirection = reverseDirection,
        };

        return new EventLogReader(eventLogQuery) { BatchSize = batchSize };
    }

    private static string CreateQueryString(string address, EventLogOptions eventLogOption, DateTime? fromDateTime, DateTime? toDateTime)
    {
        string systemFilter = GetSystemFilter(address, eventLogOption, fromDateTime, toDateTime);
        string eventDataFilter = GetEventDataFilter(eventLogOption);

        if (systemFilter != null && eventDataFilter != null)
        {
            // Both parts are full "*[...]" expressions, so joining them with "and" requires an
            // event to match both System and EventData conditions.
            return $"{systemFilter}\r\nand\r\n{eventDataFilter}";
        }

        // With no conditions at all an empty query string is returned.
        return systemFilter ?? eventDataFilter ?? string.Empty;
    }

    /// <summary>
    /// Conditions are ANDed in the order sources, level, event ID, time; for example LevelError
    /// with one ID 4625 gives "*[System[(Level=2) and EventID=4625 and TimeCreated[...]]]".
    /// </summary>
    private static string GetSystemFilter(string address, EventLogOptions eventLogOption, DateTime? fromDateTime, DateTime? toDateTime)
    {
        string levelFilter = BuildEventLevelFilter(eventLogOption);
        string idFilter = BuildEventIdFilter(eventLogOption);
        string timeFilter = BuildDateTimeFilter(address, eventLogOption, fromDateTime, toDateTime);
        string sourcesFilter = BuildSourcesFilter(eventLogOption);

        var systemParameters = new List<string>(4);

        if (!string.IsNullOrWhiteSpace(sourcesFilter))
        {
            systemParameters.Add(sourcesFilter);
        }

        if (!string.IsNullOrWhiteSpace(levelFilter))
        {
            systemParameters.Add(levelFilter);
        }

        if (!string.IsNullOrWhiteSpace(idFilter))
        {
            systemParameters.Add(idFilter);
        }

        if (!string.IsNullOrWhiteSpace(timeFilter))
        {
            systemParameters.Add(timeFilter);
        }

        if (systemParameters.Count > 0)
        {
            // BuildDateTimeFilter returns text in both of its branches, so the time condition is
            // always present in this list.
            string systemFilter = "[" + string.Join(" and ", systemParameters) + "]";
            return "*[System" + systemFilter + "]";
        }

        return null;
    }

    /// <summary>
    /// Uses the standard event levels: 0 LogAlways, 1 Critical, 2 Error, 3 Warning, 4 Information;
    /// Information also takes Level=0 events.
    /// </summary>
    private static string BuildEventLevelFilter(EventLogOptions eventLogOption)
    {
        var levelFilters = new List<string>();

        if (eventLogOption.LevelInformation)
        {
            levelFilters.Add("Level=4 or Level=0"); // Info and Always
        }

        if (eventLogOption.LevelWarning)
        {
            levelFilters.Add("Level=3");
        }

        if (eventLogOption.LevelError)
        {
            levelFilters.Add("Level=2");
        }

        if (eventLogOption.LevelCritical)
        {
            levelFilters.Add("Level=1");
        }

        // Selecting Warning and Error gives "(Level=3 or Level=2)"; selecting nothing gives no
        // level restriction.
        return levelFilters.Count > 0 ? "(" + string.Join(" or ", levelFilters) + ")" : string.Empty;
    }

    private static string BuildEventIdFilter(EventLogOptions eventLogOption)
    {
        if (eventLogOption.InstanceIds.Count == 0)
            return string.Empty;

        var idSb = new StringBuilder();
        foreach (var id in eventLogOption.InstanceIds)
        {
            if (idSb.Length > 0)
                idSb.Append(" or ");

            idSb.Append($"EventID={id.Value}");
        }

        string idFilter = idSb.ToString();
        // Parentheses are added only for several IDs so the "or" list stays one term inside the
        // outer "and"; one ID 7 gives plain "EventID=7".
        if (eventLogOption.InstanceIds.Count > 1)
        {
            idFilter = "(" + idFilter + ")";
        }

        return idFilter;
    }

    /// <summary>
    /// Reads an event log clear time as EventLog_Clear stores it (round-trip "O" text) and gives
    /// it in UTC; false for a missing or unreadable value.
    /// </summary>
    internal static bool TryParseClearDateTimeUtc(string clearDateTime, out DateTime clearDateTimeUtc)
    {
        // RoundtripKind keeps the kind written in the "O" text, so a trailing Z stays UTC and an
        // offset is converted to local before ToUniversalTime; on failure the out value is
        // DateTime.MinValue.
        if (DateTime.TryParse(clearDateTime, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out clearDateTimeUtc))
        {
            clearDateTimeUtc = clearDateTimeUtc.ToUniversalTime();
            return true;
        }

        return false;
    }

    private static string BuildDateTimeFilter(string address, EventLogOptions eventLogOption, DateTime? fromDateTime, DateTime? toDateTime)
    {
        // This logic will be true when started from Event Collector, first time
        // and ONLY get Events from max LookBack time or Cleared DateTime for the Source.
        if (fromDateTime == null && toDateTime == null)
        {
            var now = DateTime.Now;
            var lookBackDt = now.AddDays(-eventLogOption.MaxLookBackTime);
            var fromDt = DateTime.MinValue;

            var clearOption = eventLogOption.ClearSettings
                    .FirstOrDefault(c => c.Address == address);

            if (clearOption != null)
            {
                // A missing or unreadable clear time leaves fromDt at DateTime.MinValue, so the
                // lookback limit wins below.
                DateTime.TryParse(clearOption.ClearDateTime, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out fromDt);
            }

            if (fromDt < lookBackDt)
            {
                fromDt = lookBackDt;
            }

            // SystemTime holds UTC, so the start is converted to UTC and written in round-trip "o"
            // form for the comparison.
            return "TimeCreated[@SystemTime >= '" + fromDt.ToUniversalTime().ToString("o") + "']";
        }

        // From WCF Call from Sender, getting a From, To Time span.
        string fromTime = fromDateTime.Value.ToUniversalTime().ToString("o");
        string toTime = toDateTime.Value.ToUniversalTime().ToString("o");

        return $"TimeCreated[@SystemTime >= '{fromTime}'] and TimeCreated[@SystemTime <= '{toTime}']";
    }

    private static string BuildSourcesFilter(EventLogOptions eventLogOption)
    {
        var sourceSb = new StringBuilder();
        foreach (var source in eventLogOption.Sources)
        {
            if (sourceSb.Length > 0)
            {
                sourceSb.Append(" or ");
            }

            sourceSb.Append("@Name='" + source.Name + "'");
        }

        return sourceSb.Length > 0 ? $"Provider[{sourceSb}]" : string.Empty;
    }

    private static string GetEventDataFilter(EventLogOptions eventLogOption)
    {
        if (eventLogOption.EventData.Count == 0)
            return null;

        var dataParameters = new List<string>();
        // Grouping by Name makes conditions on the same data name alternatives (OR), while
        // different names must all match (AND).
        var grouping = eventLogOption.EventData.GroupBy(ed => ed.Name);

        foreach (var eventDataGroup in grouping)
        {
            ProcessEventDataGroup(eventDataGroup, dataParameters);
        }

        if (dataParameters.Count > 0)
        {
            string dataFilter = "[" + string.Join(" and ", dataParameters) + "]";
            return "*[EventData" + dataFilter + "]";
        }

        return null;
    }

    private static void ProcessEventDataGroup(IGrouping<string, EventLogEventData> eventDataGroup, List<string> parameters)
    {
        var groupedParameters = new List<string>();
        foreach (var eventData in eventDataGroup)
        {
            string filter = BuildEventDataItemFilter(eventData);
            // Items that produce no text, such as a value-only RegEx item, are dropped here.
            if (!string.IsNullOrWhiteSpace(filter))
            {
                groupedParameters.Add(filter);
            }
        }

        if (groupedParameters.Count > 0)
        {
            AddGroupedParametersToList(eventDataGroup.Key, groupedParameters, parameters);
        }
    }

    private static string BuildEventDataItemFilter(EventLogEventData eventData)
    {
        if (!string.IsNullOrEmpty(eventData.Name) && !string.IsNullOrEmpty(eventData.Value))
        {
            return "Data[@Name='" + eventData.Name + "']" + GetEventDataOperatorValue(null, eventData);
        }

        if (!string.IsNullOrEmpty(eventData.Name))
        {
            return "Data[@Name='" + eventData.Name + "']";
        }

        if (!string.IsNullOrEmpty(eventData.Value))
        {
            return GetEventDataOperatorValue("Data", eventData);
        }

        return null;
    }

    private static void AddGroupedParametersToList(string groupKey, List<string> groupedParameters, List<string> parameters)
    {
        // Value-only items share a blank key and are ANDed one by one; a named key with a single
        // condition also goes in without parentheses.
        if (!string.IsNullOrWhiteSpace(groupKey) && groupedParameters.Count > 1)
        {
            string groupFilter = "(" + string.Join(" or ", groupedParameters) + ")";
            parameters.Add(groupFilter);
        }
        else
        {
            parameters.AddRange(groupedParameters);
        }
    }

    private static string GetEventDataOperatorValue(string prefix, EventLogEventData eventData)
    {
        // With a null prefix this yields only "='v'", which is appended after the Data[@Name=...]
        // part.
        if (eventData.Operator == EventLogEventDataOperators.Equals)
        {
            return prefix + "='" + eventData.Value + "'";
        }

        if (eventData.Operator == EventLogEventDataOperators.RegEx)
        {
            // RegEx adds no comparison, so a named RegEx item only checks that the data name
            // exists.
            return String.Empty;
        }

        // Any other operator throws, and the exception propagates out of CreateLogReader.
        throw new NotImplementedException($"Operator \'{eventData.Operator}\' is not implemented.");
    }

    #endregion
}

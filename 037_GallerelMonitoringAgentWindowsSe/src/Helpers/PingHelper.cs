/*
 * Collects ping results for a server group in one of two ways: it runs a WMI Win32_PingStatus
 * query directly, or it waits on a query task that was already started. Each reply becomes a
 * PingResponseTime holding the address, a response time (NaN when unusable) and a status code.
 * ConvertToResources later matches each enabled ping option to its reply by address. It then takes
 * that address's stored history and judges it with EvaluatePing against the option's warning and
 * error limits over its duration window. A failure of the whole query is recorded as a single
 * entry carrying an exception, which marks every enabled option Unavailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Threading.Tasks;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Query;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using IPAddress = System.Net.IPAddress;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers;

/// <summary>
/// All members are static and the class holds no state beyond two read-only tables. The first maps
/// status codes to text; its negative keys line up with the negated address resolution statuses
/// built from query-task results. The second lists the few codes that rate Unavailable instead of
/// Unhealthy.
/// </summary>
internal class PingHelper : HelperBase
{
    /// <summary>
    ///     The status code property
    /// </summary>
    private const string StatusCodeProperty = "StatusCode";
    /// <summary>
    /// The ping status descriptions
    /// </summary>
    private static readonly IReadOnlyDictionary<int, string> PingStatusDescriptions =
        new Dictionary<int, string>
        {
            {-10093, "A successful WSAStartup call must occur before using this function"},
            {-10050, "The network subsystem has failed"},
            {-11001, "Authoritative answer host not found"},
            {-11002, "Nonauthoritative host not found, or server failure"},
            {-11003, "A nonrecoverable error occurred"},
            {-11004, "Valid name, no data record of requested type"},
            {-10036, "A blocking Windows Sockets 1.1 call is in progress, or the service provider is still processing a callback function"},
            {-10014, "The name parameter is not a valid part of the user address space"},
            {-10004, "A blocking Windows Socket 1.1 call was canceled through WSACancelBlockingCall"},
            {0, "Success"},
            {11001, "Buffer Too Small"},
            {11002, "Destination Net Unreachable"},
            {11003, "Destination Host Unreachable"},
            {11004, "Destination Protocol Unreachable"},
            {11005, "Destination Port Unreachable"},
            {11006, "No Resources"},
            {11007, "Bad Option"},
            {11008, "Hardware Error"},
            {11009, "Packet Too Big"},
            {11010, "Request Timed Out"},
            {11011, "Bad Request"},
            {11012, "Bad Route"},
            {11013, "TimeToLive Expired Transit"},
            {11014, "TimeToLive Expired Reassembly"},
            {11015, "Parameter Problem"},
            {11016, "Source Quench"},
            {11017, "Option Too Big"},
            {11018, "Bad Destination"},
            {11032, "Negotiating IPSEC"},
            {11050, "General Failure"}
        };

    /// <summary>
    /// The ping status codes that should raise unavailable severity.
    /// </summary>
    private static readonly ISet<int> UnavailablePingStatusCodes =
        new HashSet<int>
        {
            -11001,
            -11002,
            11018
        };

    #region Ping functions

    /// <summary>
    ///     Builds the WQL where clause for the configured ping addresses
    /// </summary>
    /// <returns>The address conditions joined with "or"</returns>
    public static string PrepareWhereClause(GroupConfiguration windowsServer)
    {
        // The HashSet drops repeated conditions, so two options with the same sanitized address
        // add only one term. Every PingOption is included here, enabled or not; only enabled ones
        // are reported later.
        var whereClause = new HashSet<string>();

        foreach (var pingOption in windowsServer.PingOptions)
        {
            // A null or whitespace address throws here, so one bad option stops the whole clause
            // from being built.
            var validatedAndSanitizedAddress = ValidateAndSanitizeWmiValue(pingOption.Address);
            whereClause.Add($"Address='{validatedAndSanitizedAddress}'");
        }

        var whereClauseString = string.Empty;

        if (whereClause.Count > 0)
        {
            var whereClauseArray = new string[whereClause.Count];
            whereClause.CopyTo(whereClauseArray, 0);

            // Example: addresses A and B give "Address='A' or Address='B'", in HashSet enumeration
            // order rather than option order. With no options the empty string is returned.
            whereClauseString = string.Join(" or ", whereClauseArray); //Joins the conditions with "or".
        }

        return whereClauseString;
    }

    /// <summary>
    /// Validates and sanitizes a WMI query value for secure ping operations.
    /// Validates and sanitizes strings for WMI query usage with secure error handling.
    /// </summary>
    /// <param name="value">The ping address value to validate and sanitize.</param>
    /// <returns>The validated and sanitized address suitable for WMI queries.</returns>
    /// <exception cref="ArgumentException">Thrown when the ping address contains potentially dangerous content.</exception>
    private static string ValidateAndSanitizeWmiValue(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            throw new ArgumentNullException(nameof(value), "WMI value cannot be null or whitespace");
        // The value is trimmed before validation, so surrounding spaces never reach the query
        // text.
        return SecurityValidationHelper.ValidateServerAddress(
            value.Trim(),
            nameof(value));
    }

    /// <summary>
    /// Processes successful ping responses and creates ping response time objects.
    /// </summary>
    /// <param name="pingsTask">The task returning ping response data.</param>
    /// <param name="pingResponses">The collection to add processed ping responses to.</param>
    private static void OnPingTaskSucceddedCreateResponse(
        Task<IEnumerable<Ping>> pingsTask,
        List<PingResponseTime> pingResponses)
    {
        // Reading Result directly needs a task that has already finished without fault;
        // GetPingRemote checks for timeout and exception before calling this.
        foreach (var ping in pingsTask.Result)
        {
            var responseTime = double.NaN;
            // This is the fallback when the reply has no StatusCode. The resolution status is
            // negated to land on the table's negative keys: 11001 becomes -11001, "Authoritative
            // answer host not found", which GetStatusCodeName rates Unavailable.
            var statusCode = ping.PrimaryAddressResolutionStatus * -1;

            if (ping.StatusCode.HasValue)
            {
                statusCode = ping.StatusCode.Value;

                // A response time is kept only for status 0 with a reported time; every other case
                // leaves NaN, which later marks the sample as a failed ping.
                if (statusCode == 0)
                {
                    if (ping.ResponseTime.HasValue)
                    {
                        responseTime = ping.ResponseTime.Value;
                    }
                }
            }

            pingResponses.Add(
                new PingResponseTime
                {
                    Address = ping.Address,
                    ResponseTime = responseTime,
                    StatusCode = statusCode,
                    TimeToLive = ping.TimeToLive
                });
        }
    }

    /// <summary>
    ///     Gets a list with Address:s and ping response time (or error code) from WMI query
    /// </summary>
    /// <returns>List of ping addresses with response times</returns>
    public static List<PingResponseTime> GetPingRemote(
        Task<IEnumerable<Ping>>
            pingsTask,
        GroupConfiguration group,
        DateTime startTime)
    {
        if (pingsTask == null)
            throw new ArgumentNullException(nameof(pingsTask));

        if (group == null)
            throw new ArgumentNullException(nameof(group));

        var pingResponses = new List<PingResponseTime>();

        // The wait is derived from startTime by WorkerItemsHelper, and timeoutInfo becomes the
        // message of the TimeoutException below.
        var timeout = WorkerItemsHelper.GetTaskTimeoutFromStartTime(
            startTime,
            out var timeoutInfo,
            out var timeoutInSeconds);

        //Wait until timeout is reached. It is important to set a timeout for the query to avoid for long blocking calls.
        // Waiting on WhenAny does not rethrow a failed query, so its exception is recorded below.
        if (!Task.WhenAny(pingsTask).Wait(timeout))
        {
            // Identified failed ping as failure
            pingResponses.Add(
                new PingResponseTime { Exception = new TimeoutException(timeoutInfo) });

            // The failure entry has no address. As the only entry in the list, it is what
            // CheckForTaskException picks up to mark every enabled option Unavailable.
            return pingResponses;
        }

        if (pingsTask.Exception != null)
        {
            // A task exception is stored the same way as a timeout, as the sole entry, so it takes
            // the same task-level path.
            pingResponses.Add(new PingResponseTime { Exception = pingsTask.Exception });

            return pingResponses;
        }

        OnPingTaskSucceddedCreateResponse(pingsTask, pingResponses);

        return pingResponses;
    }

    /// <summary>
    /// Takes a collection of ping from the WMI Win32_PingStatus class and parses the ping statusCode and returns list of ping response times.
    /// </summary>
    /// <param name="scope">ManagementScope.</param>
    /// <param name="group">WindowsServer.</param>
    /// <returns>List of prepared ping response times.</returns>
    public static List<PingResponseTime> GetPingRemote(ManagementScope scope, GroupConfiguration group)
    {
        // One query covers all configured addresses through the combined where clause; each
        // returned instance is one ping result.
        var query = new SelectQuery("Win32_PingStatus", PrepareWhereClause(group));

        var responsTimes = new List<PingResponseTime>();

        ManagementObjectSearcher? searcher = null;
        try
        {
            // Exceptions from creating the searcher or running Get are not caught here and reach
            // the caller; only per-result parsing errors are kept on the entries.
            searcher = new ManagementObjectSearcher(scope, query);

            // Execute the GET command (the API blocks here).
            using (var objectCollection = searcher.Get())
            {
                foreach (var result in objectCollection.Cast<ManagementObject>())
                {
                    // Each ManagementObject is disposed right after it is mapped, so no WMI object
                    // outlives its loop pass.
                    using (result)
                    {
                        var responseTime = ProcessPingResult(result);
                        responsTimes.Add(responseTime);
                    }
                }
            }
        }
        finally
        {
            if (searcher != null)
            {
                try
                {
                    // Exceptions thrown while disposing the searcher are ignored, so they cannot
                    // replace the result or an exception already leaving the try block.
                    searcher.Dispose();
                }
                catch
                {
                }
            }
        }

        return responsTimes;
    }

    /// <summary>
    /// Parses a single ping management object returned from WMI and maps properties to a PingResponseTime instance.
    /// </summary>
    /// <param name="result">
    /// The ManagementObject representing a ping status result from Win32_PingStatus.
    /// Expected property "Address" maps to the host or IP that was probed.
    /// </param>
    /// <returns>
    /// A populated PingResponseTime containing the address and any parsing exception that occurred while interpreting the ping result.
    /// </returns>
    private static PingResponseTime ProcessPingResult(ManagementObject result)
    {
        // Address is read before the try, so the entry keeps its address even when parsing fails.
        // ProcessPingResponse can then still match it and report Unavailable.
        var server = new PingResponseTime { Address = (string)result["Address"] };

        try
        {
            ParsePingStatusCode(result, server);
        }
        catch (Exception ex)
        {
            // The exception is kept on the entry instead of thrown, so one bad result does not
            // drop the others.
            server.Exception = ex;
        }

        return server;
    }

    /// <summary>
    /// Parses the StatusCode from the ping management object and delegates to the
    /// appropriate handler based on whether the ping was successful or not.
    /// Parses ping status code and delegates to appropriate handler.
    /// </summary>
    /// <param name="result">
    /// The ManagementObject representing the ping Win32 status returned by WMI
    /// (expected to contain a "StatusCode" UInt32 property).
    /// </param>
    /// <param name="server">
    /// The PingResponseTime instance to populate with ResponseTime and StatusCode values.
    /// This object will be mutated: ResponseTime is set to NaN for failed pings, and StatusCode
    /// is set to the parsed integer code (or -1 when missing).
    /// </param>
    private static void ParsePingStatusCode(ManagementObject result, PingResponseTime server)
    {
        // A missing status becomes -1 with a NaN time. Since -1 has no table entry,
        // GetStatusCodeName later gives "-1 - Unknown" and Unhealthy.
        if (result[StatusCodeProperty] == null)
        {
            server.ResponseTime = double.NaN;
            server.StatusCode = -1;
            return;
        }

        // The cast expects a UInt32 value; any other type throws InvalidCastException, which
        // ProcessPingResult stores on the entry.
        var statusCode = (uint)result[StatusCodeProperty];

        if (statusCode == 0)
            SetSuccessfulPingResponse(result, server);
        else
        {
            server.ResponseTime = double.NaN;
            // Convert.ToInt32 throws OverflowException for values above int.MaxValue, which
            // ProcessPingResult also catches. A code such as 11010 keeps NaN as its time and later
            // reads "Request Timed Out".
            server.StatusCode = Convert.ToInt32(statusCode);
        }
    }

    /// <summary>
    /// Sets response time and status code for a successful ping response.
    /// </summary>
    /// <param name="result">The management object containing ping results.</param>
    /// <param name="server">The server response object to populate.</param>
    private static void SetSuccessfulPingResponse(ManagementObject result, PingResponseTime server)
    {
        // When WMI reports no time, ResponseTime is left as it was and only the status is set.
        if (result["ResponseTime"] != null)
        {
            var responseTimeValue = (uint)result["ResponseTime"];
            server.ResponseTime = Convert.ToDouble(responseTimeValue);
        }

        server.StatusCode = 0;
    }

    /// <summary>
    ///     Gets the status code in clear text
    /// </summary>
    /// <param name="statusCode">Current status code</param>
    /// <param name="resourceStatusCode">Resource status that should be used in accordance with the status code</param>
    /// <returns>text message</returns>
    public static string GetStatusCodeName(int statusCode, out ResourceStatusCode resourceStatusCode)
    {
        // Severity defaults to Unhealthy; only 0 raises it to Healthy, and only the listed codes
        // change it to Unavailable. Example: 11010 stays Unhealthy, while 11018 becomes
        // Unavailable.
        resourceStatusCode = ResourceStatusCode.Unhealthy;

        if (statusCode == 0)
        {
            resourceStatusCode = ResourceStatusCode.Healthy;
        }
        else if (UnavailablePingStatusCodes.Contains(statusCode))
        {
            resourceStatusCode = ResourceStatusCode.Unavailable;
        }

        // Unknown codes still get text: 12345 yields "12345 - Unknown".
        return PingStatusDescriptions.TryGetValue(statusCode, out var description)
            ? description
            : $"{statusCode} - Unknown";
    }

    /// <summary>
    ///     Convert ping settings to list of resources that can be sent to Gallerel Server.
    /// </summary>
    /// <param name="generalError"></param>
    /// <returns>List of resources</returns>
    internal static List<Resource> ConvertToResources(GroupConfiguration group, WindowsServerEntry windowsServer,
        bool generalError)
    {
        var resourceList = new List<Resource>();

        // Checked once for the whole server, because a task-level failure applies to every option
        // alike.
        var exceptionFromTask = CheckForTaskException(windowsServer);

        foreach (var pingOption in
                 from p in @group.PingOptions
                 where p.Enabled
                 select p)
        {
            // Disabled options produce no resource at all, even though their addresses were still
            // part of the query.
            var pingOptionResource = CreatePingResource(pingOption, windowsServer, exceptionFromTask);

            // Applied after the resource's status and log text have been set.
            PerformanceHelper.SetGeneralError(generalError, pingOptionResource);

            resourceList.Add(pingOptionResource);
        }

        return resourceList;
    }

    /// <summary>
    /// Checks if there's a task-level exception that should affect all resources.
    /// Checks for task exception from ping response.
    /// </summary>
    private static PingResponseTime? CheckForTaskException(WindowsServerEntry windowsServer)
    {
        // Exactly one entry carrying an exception is read as a failure of the whole query. A group
        // with a single address whose own result failed to parse also matches. That case ends with
        // the same Unavailable status and text as the per-address path.
        return windowsServer.PingResponseTimes.Count == 1 && windowsServer.PingResponseTimes[0].HasException
            ? windowsServer.PingResponseTimes[0]
            : null;
    }

    /// <summary>
    /// Creates a ping resource with appropriate configuration and status.
    /// Creates ping resource with appropriate configuration and status.
    /// </summary>
    private static Resource CreatePingResource(
        PingOptions pingOption,
        WindowsServerEntry windowsServer,
        PingResponseTime? exceptionFromTask)
    {
        // The name comes from the option and the address goes into Description, so the probed
        // address shows on the resource.
        var pingOptionResource =
            new Resource
            {
                CategoryId = WindowsServerCategories.Ping,
                ApplicationId = windowsServer.ApplicationId,
                Name = pingOption.Name,
                Description = pingOption.Address
            };

        if (exceptionFromTask != null)
        {
            SetExceptionStatus(pingOptionResource);
        }
        else
        {
            ProcessPingResponse(pingOptionResource, pingOption, windowsServer);
        }

        return pingOptionResource;
    }

    /// <summary>
    /// Sets resource status when task completion has an exception.
    /// Sets exception status on resource.
    /// </summary>
    private static void SetExceptionStatus(Resource resource)
    {
        resource.StatusCode = ResourceStatusCode.Unavailable;
        resource.LogText = LogTextPolicy.BuildWithAccessGuidance("Unable to execute ping check");
    }

    /// <summary>
    /// Processes ping response and updates resource status accordingly.
    /// Processes ping response and sets resource status.
    /// </summary>
    private static void ProcessPingResponse(
        Resource pingOptionResource,
        PingOptions pingOption,
        WindowsServerEntry windowsServer)
    {
        // If the query returned the same address more than once, the first matching reply wins.
        var pingResponse = windowsServer.PingResponseTimes.FirstOrDefault(
            po => Strings.Compare(po.Address, pingOption.Address, true));

        // When no reply matches the option's address, the result is Unavailable rather than a
        // judged status.
        if (pingResponse == null)
        {
            SetNotFoundStatus(pingOptionResource);
            return;
        }

        EvaluatePingResponse(pingOptionResource, pingResponse, pingOption, windowsServer);
    }

    /// <summary>
    /// Sets resource status when ping is not found.
    /// Sets not found status on resource.
    /// </summary>
    private static void SetNotFoundStatus(Resource resource)
    {
        resource.StatusCode = ResourceStatusCode.Unavailable;
        resource.LogText = "Cannot ping - 'Not found' cannot get the matching ping from the ping response";
    }

    /// <summary>
    /// Evaluates ping response and sets resource status and log text.
    /// Evaluates ping response and sets resource status.
    /// </summary>
    private static void EvaluatePingResponse(
        Resource pingOptionResource,
        PingResponseTime pingResponse,
        PingOptions pingOption,
        WindowsServerEntry windowsServer)
    {
        if (pingResponse.HasException)
        {
            pingOptionResource.StatusCode = ResourceStatusCode.Unavailable;
            pingOptionResource.LogText = LogTextPolicy.BuildWithAccessGuidance("Unable to execute ping check");
            return;
        }

        // The status is judged from the stored history for the address, not from this single
        // reply. The reply only decides whether the check ran without an exception.
        var pingHistory = GetPingHistory(pingResponse, windowsServer);
        pingOptionResource.StatusCode = EvaluatePing(pingHistory, pingOption, out var info);
        pingOptionResource.LogText = info;
    }

    /// <summary>
    /// Gets the ping history for the specified response, returns empty list if not available.
    /// Gets ping history from windows server entry.
    /// </summary>
    private static List<IStatistic> GetPingHistory(PingResponseTime pingResponse, WindowsServerEntry windowsServer)
    {
        // An address with no stored history gives an empty list, which EvaluatePing rates Healthy
        // with no log text.
        return windowsServer.PingResponseTimesHistory.ContainsKey(pingResponse.Address)
            ? windowsServer.PingResponseTimesHistory[pingResponse.Address].GetData()
            : [];
    }

    /// <summary>
    ///     Evaluates a PING Settings object to get a status.
    /// </summary>
    /// <returns>Resource Status Code for the evaluation</returns>
    internal static ResourceStatusCode EvaluatePing(List<IStatistic> pingHistory, PingOptions settings, out string logText)
    {
        logText = string.Empty;

        // A null settings object is checked before anything else and gives Unavailable.
        if (settings == null)
        {
            logText =
                "The settings for the Agent is not correct, verify that the PingOptions properly set";

            return ResourceStatusCode.Unavailable;
        }

        var durationPingHistory = GetDurationPingHistory(pingHistory, settings.Duration);

        // No values to evaluate
        if (!durationPingHistory.Any() || !settings.Enabled)
        {
            // Disabled options are always Healthy whatever their data, and an empty history also
            // ends here.
            logText = string.Empty;
            return ResourceStatusCode.Healthy;
        }

        return EvaluatePingMetrics(durationPingHistory, settings, out logText);
    }

    /// <summary>
    /// Gets ping history data points within the specified duration window, falls back to last point if no recent data.
    /// Gets ping history within the specified duration timeframe.
    /// </summary>
    private static IEnumerable<IStatistic> GetDurationPingHistory(List<IStatistic> pingHistory, int duration)
    {
        // Duration is in seconds counted back from the current UTC time, so history LogDateTime
        // values are compared as UTC. Example: a duration of 300 keeps samples newer than five
        // minutes ago; a sample exactly on the cut-off is excluded.
        var durationNow = DateTime.UtcNow.AddSeconds(-duration);
        // The Where is deferred and runs again each time the sequence is enumerated. Because
        // durationNow is fixed above, every run uses the same cut-off.
        var durationPingHistory = pingHistory.Where(h => h.LogDateTime > durationNow);
        
        // If we don't have any values within the duration timeframe, use the most recent one
        if (!durationPingHistory.Any())
        {
            // With nothing in the window, the last list item is judged alone; it is the newest
            // only if the history is kept in time order. An empty history stays empty.
            var lastPoint = pingHistory.LastOrDefault();
            if (lastPoint != null)
            {
                durationPingHistory = new List<IStatistic> { lastPoint };
            }
        }
        
        return durationPingHistory;
    }

    /// <summary>
    /// Evaluates ping metrics against configured thresholds and determines resource status.
    /// Evaluates ping metrics against threshold settings.
    /// </summary>
    private static ResourceStatusCode EvaluatePingMetrics(
        IEnumerable<IStatistic> durationPingHistory, 
        PingOptions settings, 
        out string logText)
    {
        // Every history item must be a PingResponseTimeStatistic; any other IStatistic makes the
        // cast throw when the sequence is enumerated.
        var validPingTimes = durationPingHistory.Cast<PingResponseTimeStatistic>()
            .Where(h => !double.IsNaN(h.ResponseTime));

        var minPingUsage = double.NaN;

        // Only evaluate if we have at least one valid value (not NaN)
        if (validPingTimes.Any())
        {
            // The minimum is used, so a limit counts as exceeded only when every valid sample in
            // the window is above it. Example: samples of 250, 90 and 260 ms with a warning limit
            // of 100 give a minimum of 90 and Healthy.
            minPingUsage = validPingTimes.Min(h => h.ResponseTime);
        }

        // The sequence is never empty here, because EvaluatePing returned early when it was.
        var lastPoint = (PingResponseTimeStatistic)durationPingHistory.Last();

        // A failed last ping decides the status from its code alone, whatever the earlier times
        // were. Example: last code 11003 gives "Destination Host Unreachable" and Unhealthy.
        if (double.IsNaN(lastPoint.ResponseTime))
        {
            logText = GetStatusCodeName(lastPoint.StatusCode, out var statusCode);
            return statusCode;
        }

        // At this point the last sample has a valid time, so it is among the valid samples and
        // minPingUsage is a real number, never NaN.
        return EvaluatePingThresholds(minPingUsage, settings, out logText);
    }

    /// <summary>
    /// Evaluates ping response times against configured warning and error thresholds.
    /// Evaluates response time against warning and error limits.
    /// </summary>
    private static ResourceStatusCode EvaluatePingThresholds(
        double minPingUsage, 
        PingOptions settings, 
        out string logText)
    {
        // Error is tested first, so a value above both limits reports only the error. Comparisons
        // are strict, so a minimum equal to a limit does not exceed it. With error 200 and warning
        // 100: a minimum of 210 gives Unhealthy, 150 gives Warning, and 100 gives Healthy.
        if (minPingUsage > settings.ErrorLimit)
        {
            logText = $"Error the ping response time has been above the threshold of {settings.ErrorLimit} ms for more than {settings.Duration} seconds";
            return ResourceStatusCode.Unhealthy;
        }

        if (minPingUsage > settings.WarningLimit)
        {
            logText = $"Warning the ping response time has been above the threshold of {settings.WarningLimit} ms for more than {settings.Duration} seconds";
            return ResourceStatusCode.Warning;
        }
        
        logText = string.Empty;
        return ResourceStatusCode.Healthy;
    }

    /// <summary>
    /// Determines wether the address is on the local machine or not
    /// </summary>
    /// <param name="host">Address to check</param>
    /// <returns>true if address is on the current machine, false otherwise</returns>
    public static bool IsLocalIpAddress(string host)
    {
        // Both the host and the machine's own name are resolved through DNS on every call. Any
        // exception, such as a name that cannot be resolved, is swallowed and the method returns
        // false.
        try
        {
            // Verify IP Address
            IPAddress[] hostIPs = Dns.GetHostAddresses(host);
            IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

            //match...
            if (hostIPs.Any(hostIP => IPAddress.IsLoopback(hostIP) ||
                                      localIPs.Any(localIP => hostIP.Equals(localIP))))
            {
                // A loopback address counts as local even when it is not among the machine's
                // resolved addresses, so a name resolving to loopback returns true.
                return true;
            }
        }
        catch
        {
        }

        return false;
    }

    /// <summary>
    ///     Convert a history response to a line data set
    /// </summary>
    /// <returns>Line Data set of values for the history.</returns>
    internal static LineDoubleDataSet ConvertToLineDoubleDataSet(
        ref ExtendedServiceSettings settings,
        List<IStatistic> history, string name)
    {
        // A null name gives an empty label.
        var lineDataSet = new LineDoubleDataSet();
        ((GraphDataSetLine)lineDataSet).label = name ?? "";

        // Values are rounded to one decimal, so 12.34 becomes 12.3. NaN entries from failed pings
        // stay NaN, keeping one value per history item. Every item must be a
        // PingResponseTimeStatistic.
        lineDataSet.data = history.Cast<PingResponseTimeStatistic>().Select(item =>
            !double.IsNaN(item.ResponseTime)
                ? Math.Round(item.ResponseTime, 1)
            : double.NaN).ToList(); //Remote Ping Time is sometimes not reported by ping, which then is NaN.

        return lineDataSet;
    }

    #endregion
}

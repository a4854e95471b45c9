using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Query;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers;

internal class PingHelper : HelperBase
{
    private const string StatusCodeProperty = "StatusCode";

    private static readonly ILog log = LogManager.GetLogger("PingHelper");

    /// <summary>
    /// Constructs the where clause filter to be used in WMI queries for pinging the configured addresses.
    /// (Address='a' or Address='b'...)
    /// </summary>
    public static string PrepareWhereClause(GroupConfiguration windowsServer)
    {
        // A set so that duplicate addresses in the options produce one term in the filter; set
        // order is not guaranteed, which does not matter for an OR chain.
        var filter = new HashSet<string>();
        string whereClause;

        foreach (var s in windowsServer.PingOptions)
        {
            // SECURITY: Validate ping address to prevent WMI injection
            var validatedAddress = ValidateAndSanitizeWmiValue(s.Address);
            // The quotes here are the WQL string delimiters; any quote inside the value was
            // already doubled by ValidateAndSanitizeWmiValue.
            filter.Add($"Address='{validatedAddress}'");
        }

        whereClause = string.Empty;

        // With no ping options the clause stays empty, and the query then carries no address
        // filter.
        if (filter.Count > 0)
        {
            var arrStates = new string[filter.Count];
            filter.CopyTo(arrStates, 0);

            whereClause = string.Join(" or ", arrStates);
        }

        return whereClause;
    }

    /// <summary>
    /// Validates and sanitizes a value to be safely used in WMI queries.
    /// Prevents WMI injection attacks by ensuring strict validation of the input.
    /// </summary>
    /// <param name="value">The value to validate and sanitize</param>
    /// <returns>Sanitized value safe for WMI queries</returns>
    /// <exception cref="ArgumentException">Thrown when value contains suspicious patterns</exception>
    private static string ValidateAndSanitizeWmiValue(string value)
    {
        // One bad address throws and aborts building the whole clause, not just that entry.
        if (string.IsNullOrWhiteSpace(value))
            throw new ArgumentNullException(nameof(value), "WMI value cannot be null or whitespace");

        // SECURITY: Trim the value
        var sanitized = value.Trim();

        // SECURITY CHECK: Reject suspicious WMI injection patterns
        var suspiciousPatterns = new[]
        {
            @"'.*'.*OR",      // Injection: 'server1' OR '1'='1'
            @"'.*'.*AND",     // Injection: 'server1' AND '1'='1'
            @"'.*'.*UNION",   // SQL-like injection
            @"'.*'.*SELECT",  // SQL-like injection
            @"'.*'.*INSERT",  // SQL-like injection
            @"'.*'.*UPDATE",  // SQL-like injection
            @"'.*'.*DELETE",  // SQL-like injection
            @"'.*'.*DROP",    // SQL-like injection
            @"'.*'.*EXEC",    // SQL-like injection
            @"'.*'.*;",       // Statement separator
            @"'.*'.*--",      // SQL comment
            @"'.*'.*\/\*",    // SQL comment
            @"\\\\.*\\.*\\",  // UNC path injection attempt
            @"\.\.",          // Directory traversal
            @"[;&|`$()]",     // Shell/command injection characters
            @"[\x00-\x1F\x7F-\x9F]"  // Control characters
        };

        // Patterns are tested on the trimmed value before quotes are doubled, and case is ignored,
        // so for example "or" inside a quoted span also matches.
        foreach (var pattern in suspiciousPatterns)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(sanitized, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                var errorMsg = $"Potentially dangerous WMI value detected: {value}";
                log.Error(errorMsg);
                throw new InvalidOperationException(errorMsg);
            }
        }

        // SECURITY: Escape single quotes for WMI WQL queries (WQL uses ' as string delimiter)
        // WQL requires quotes to be escaped as '' (two single quotes)
        sanitized = sanitized.Replace("'", "''");

        // SECURITY CHECK: Ensure reasonable length (max 255 chars for computer names/IPs)
        if (sanitized.Length > 255)
        {
            var errorMsg = $"WMI value exceeds maximum length of 255 characters: {value}";
            log.Error(errorMsg);
            throw new InvalidOperationException(errorMsg);
        }

        // SECURITY CHECK: Validate IP address format (for ping.Address)
        // Address can be IP address or hostname, validate format
        if (!IsValidAddressFormat(sanitized))
        {
            var errorMsg = $"Invalid address format: {value}";
            log.Error(errorMsg);
            throw new InvalidOperationException(errorMsg);
        }

        return sanitized;
    }

    /// <summary>
    /// Validates that an address is a valid IP address, hostname, or combination.
    /// </summary>
    /// <param name="address">The address to validate</param>
    /// <returns>True if valid, false otherwise</returns>
    private static bool IsValidAddressFormat(string address)
    {
        if (string.IsNullOrWhiteSpace(address))
            return false;

        // Check for valid characters: alphanumeric, dots, dashes, colons (for IPv6)
        // Allow formats like:
        // - 192.168.1.1 (IPv4)
        // - 2001:db8::1 (IPv6)
        // - example.com (hostname)
        // - server-1.local (hostname with dashes)
        var validAddressPattern = @"^[a-zA-Z0-9\.\-\:]+$";

        if (!System.Text.RegularExpressions.Regex.IsMatch(address, validAddressPattern))
            return false;

        // Additional validation: address shouldn't be too long
        if (address.Length > 253) // Max hostname length
            return false;

        // Address shouldn't start or end with special characters
        if (address.StartsWith(".") || address.EndsWith(".") || 
            address.StartsWith("-") || address.EndsWith("-"))
            return false;

        return true;
    }

    /// <summary>
    /// Gets the remote ping.
    /// </summary>
    /// <param name="pingsTask">The task that fetches the pings</param>
    /// <param name="windowsServer">The windows server.</param>
    /// <param name="startTime">The time when the check started</param>
    /// <returns></returns>
    internal static List<PingResponseTime> GetPingRemote(Task<IEnumerable<Ping>> pingsTask, GroupConfiguration windowsServer, DateTime startTime)
    {
        var pingResponses = new List<PingResponseTime>();
        try
        {
            var timeOut = WorkerItemsHelper.GetTaskTimeoutFromStartTime(startTime, out var errorMessage, out var elapsedMilliseconds);
            // The timeout shrinks with time already spent since startTime, so the whole check
            // stays within one overall budget.
            if (pingsTask.Wait(timeOut) == false)
            {
                // Timeout
                var message = $"Timeout Error. Cannot retrieve ping for server: {windowsServer.Name}. {errorMessage}, elapsed time in 'ms' is {elapsedMilliseconds}";
                HelperBase.GetLogger<PingHelper>().Error(message);

                var exceptionMessage = errorMessage;
                return OnPingTaskFailsCreatePingResponse(new TimeoutException(exceptionMessage));
            }

            // Rethrowing sends a faulted task to the catch below, which turns it into the same
            // single exception entry as a timeout.
            if (pingsTask.Exception != null)
                throw pingsTask.Exception;

            OnPingTaskSucceddedCreateResponse(pingsTask, pingResponses);
        }
        catch (Exception requestException)
        {
            HelperBase.GetLogger<PingHelper>().Error($"Cannot retrieve ping for server: {windowsServer.Name}", requestException);
            pingResponses = OnPingTaskFailsCreatePingResponse(requestException);
        }

        // pingResponses is never null here; the fallback only guards against a future change to
        // the failure path.
        return pingResponses ?? new List<PingResponseTime>();
    }

    /// <summary>
    /// Called when ping fails or is totaly fucked up and will result on an exception
    /// </summary>
    /// <param name="ex">The exception.</param>
    /// <returns></returns>
    private static List<PingResponseTime> OnPingTaskFailsCreatePingResponse(Exception ex)
    {
        return new List<PingResponseTime>
        {
            new()
            {
                // "Ping" is a placeholder address; this entry is recognised by being the only one
                // and having an exception, not by its address.
                Address = "Ping",
                Exception = ex
            }
        };
    }

    /// <summary>
    /// Called on succedd to create a ping response list, let the helper decide what has occurred when UnknownHost
    /// or success etc.
    /// </summary>
    /// <param name="pingsTask">The pings task.</param>
    /// <param name="pingResponses">The ping responses.</param>
    private static void OnPingTaskSucceddedCreateResponse(Task<IEnumerable<Ping>> pingsTask, List<PingResponseTime> pingResponses)
    {
        foreach (var ping in pingsTask.Result)
        {
            var pingResponseTime = double.NaN;
            // A negative value marks a name-resolution result rather than an ICMP status;
            // GetStatusCodeName maps the negative codes (for example -11001 for host not found)
            // separately from the positive ICMP codes.
            var pingResponseStatus = ping.PrimaryAddressResolutionStatus * -1;

            // StatusCode overrides the resolution status whenever present, so a negated resolution
            // code survives only when no ICMP status was returned.
            if (ping.StatusCode.HasValue)
            {
                pingResponseStatus = ping.StatusCode.Value;
                if (pingResponseStatus == 0)
                {
                    if (ping.ResponseTime.HasValue)
                        pingResponseTime = ping.ResponseTime.Value;
                    else
                        pingResponseTime = double.NaN;
                }
                else
                {
                    pingResponseTime = double.NaN;
                }
            }

            pingResponses.Add(new PingResponseTime
            {
                Address = ping.Address,
                ResponseTime = pingResponseTime,
                StatusCode = pingResponseStatus,
                TimeToLive = ping.TimeToLive
            });
        }
    }

    /// <summary>
    /// Gets the ping remote.
    /// </summary>
    /// <param name="scope">The scope.</param>
    /// <param name="group"></param>
    /// <returns></returns>
    public static List<PingResponseTime> GetPingRemote(ManagementScope scope, GroupConfiguration group)
    {
        // Each enumeration of Win32_PingStatus performs the pings on the remote machine, so this
        // call blocks for their duration.
        var selectQuery = new SelectQuery("Win32_PingStatus", PrepareWhereClause(group));
        var result = new List<PingResponseTime>();

        using (var watcher = new ManagementObjectSearcher(scope, selectQuery))
        {
            using var results = watcher.Get();
            foreach (ManagementObject blockResult in results)
            {
                var server = ProcessPingResult(blockResult);
                result.Add(server);
            }
        }

        return result;
    }

    /// <summary>
    /// Processes the ping result into a PingResponseTime object.
    /// </summary>
    private static PingResponseTime ProcessPingResult(ManagementObject result)
    {
        var server = new PingResponseTime { Address = (string)result["Address"] };
        try
        {
            // A failure reading one object is stored on that entry so the other addresses are
            // still reported.
            ParsePingStatusCode(result, server);
        }
        catch (Exception ex)
        {
            server.Exception = ex;
        }
        finally
        {
            // CODE QUALITY: Ensure ManagementObject is disposed (COM resource cleanup)
            if (result != null)
            {
                // Disposing here means the ManagementObject must not be used after
                // ProcessPingResult returns.
                try { result.Dispose(); }
                catch { /* Dispose may fail on already disposed objects */ }
            }
        }

        return server;
    }

    /// <summary>
    /// Parses the ping status code and sets appropriate values on the server response.
    /// </summary>
    private static void ParsePingStatusCode(ManagementObject result, PingResponseTime server)
    {
        if (result[StatusCodeProperty] == null)
        {
            server.ResponseTime = double.NaN;
            server.StatusCode = -1;
            return;
        }

        // StatusCode and ResponseTime arrive boxed as uint, so they must be unboxed as uint before
        // conversion; a direct int cast would throw.
        uint rawStatusCode = (uint)result[StatusCodeProperty];
        if (rawStatusCode == 0)
        {
            SetSuccessfulPingResponse(result, server);
            return;
        }

        server.ResponseTime = double.NaN;
        server.StatusCode = Convert.ToInt32(rawStatusCode);
    }

    /// <summary>
    /// Sets successful ping response values including response time and status code.
    /// </summary>
    private static void SetSuccessfulPingResponse(ManagementObject result, PingResponseTime server)
    {
        if (result["ResponseTime"] != null)
        {
            uint responseTime = (uint)result["ResponseTime"];
            server.ResponseTime = Convert.ToDouble(responseTime);
        }

        server.StatusCode = 0;
    }

    /// <summary>
    /// Gets the name of the status code.
    /// </summary>
    /// <param name="statusCode">The status code.</param>
    /// <param name="resourceStatusCode">The resource status code.</param>
    /// <returns></returns>
    public static string GetStatusCodeName(int statusCode, out ResourceStatusCode resourceStatusCode)
    {

        // Codes not listed, and listed codes without an explicit assignment, are treated as Error.
        resourceStatusCode = ResourceStatusCode.Error;

        switch (statusCode)
        {
            case 0:
                resourceStatusCode = ResourceStatusCode.UpAndRunning;
                return "Success";
            // Negative codes are negated Windows Sockets errors from address resolution; only the
            // host-not-found cases count as Unavailable.
            case -10093:
                return "A successful WSAStartup call must occur before using this function";
            case -10050:
                return "The network subsystem has failed";
            case -11001:
                resourceStatusCode = ResourceStatusCode.Unavailable;
                return "Authoritative answer host not found";
            case -11002:
                resourceStatusCode = ResourceStatusCode.Unavailable;
                return "Nonauthoritative host not found, or server failure";
            case -11003:
                return "A nonrecoverable error occurred";
            case -11004:
                return "Valid name, no data record of requested type";
            case -10036:
                return "A blocking Windows Sockets 1.1 call is in progress, or the service provider is still processing a callback function";
            case -10014:
                return "The name parameter is not a valid part of the user address space";
            case -10004:
                return "A blocking Windows Socket 1.1 call was canceled through WSACancelBlockingCall";

            // Positive codes are ICMP statuses as reported by Win32_PingStatus; only Bad
            // Destination counts as Unavailable.
            case 11001:
                return "Buffer Too Small";
            case 11002:
                return "Destination Net Unreachable";
            case 11003:
                return "Destination Host Unreachable";
            case 11004:
                return "Destination Protocol Unreachable";
            case 11005:
                return "Destination Port Unreachable";
            case 11006:
                return "No Resources";
            case 11007:
                return "Bad Option";
            case 11008:
                return "Hardware Error";
            case 11009:
                return "Packet Too Big";
            case 11010:
                return "Request Timed Out";
            case 11011:
                return "Bad Request";
            case 11012:
                return "Bad Route";
            case 11013:
                return "TimeToLive Expired Transit";
            case 11014:
                return "TimeToLive Expired Reassembly";
            case 11015:
                return "Parameter Problem";
            case 11016:
                return "Source Quench";
            case 11017:
                return "Option Too Big";
            case 11018:
                resourceStatusCode = ResourceStatusCode.Unavailable;
                return "Bad Destination";
            case 11032:
                return "Negotiating IPSEC";
            case 11050:
                return "General Failure";
        }

        return $"{statusCode} - Unknown";
    }

    /// <summary>
    /// Converts the ping query responses to statistical resource items.
    /// </summary>
    internal static List<Resource> ConvertToResources(GroupConfiguration group, WindowsServerEntry windowsServer, bool generalError)
    {
        var resources = new List<Resource>();
        PingResponseTime exceptionFromTask = CheckForTaskException(windowsServer);

        // Disabled options produce no resource at all.
        foreach (var pingOption in group.PingOptions.Where(p => p.Enabled))
        {
            var pingOptionResource = CreatePingResource(pingOption, windowsServer, exceptionFromTask);
            // The general error flag is applied after the ping state is set, so PerformanceHelper
            // can override it.
            PerformanceHelper.SetGeneralError(generalError, pingOptionResource);
            resources.Add(pingOptionResource);
        }

        return resources;
    }

    /// <summary>
    /// Checks for a single ping response (scheduled task).
    /// </summary>
    private static PingResponseTime CheckForTaskException(WindowsServerEntry windowsServer)
    {
        // A single entry carrying an exception is how the task path reports a whole-check failure
        // (see OnPingTaskFailsCreatePingResponse), so it applies to every enabled option instead
        // of being matched by address.
        if (windowsServer.PingResponseTimes.Count == 1 && windowsServer.PingResponseTimes[0].HasException)
            return windowsServer.PingResponseTimes[0];

        return null;
    }

    /// <summary>
    /// Creates a ping resource based on the ping options.
    /// </summary>
    private static Resource CreatePingResource(PingOptions pingOption, WindowsServerEntry windowsServer, PingResponseTime exceptionFromTask)
    {
        var pingOptionResource = new Resource
        {
            CategoryId = WindowsServerCategories.Ping,
            ApplicationId = windowsServer.ApplicationId,
            Name = pingOption.Name,
            Description = pingOption.Address
        };

        if (exceptionFromTask != null)
        {
            SetExceptionStatus(pingOptionResource, exceptionFromTask);
        }
        else
        {
            ProcessPingResponse(pingOptionResource, pingOption, windowsServer);
        }

        return pingOptionResource;
    }

    /// <summary>
    /// Sets the exception status on the resource.
    /// </summary>
    private static void SetExceptionStatus(Resource resource, PingResponseTime exceptionFromTask)
    {
        resource.StatusCode = ResourceStatusCode.Unavailable;
        // Assumes Exception is non-null, which holds because CheckForTaskException only returns
        // entries with HasException.
        resource.LogText = $"Cannot ping. Exception {exceptionFromTask.Exception.Message}";
    }

    /// <summary>
    /// Processes ping response and determines the resource status.
    /// </summary>
    private static void ProcessPingResponse(Resource pingOptionResource, PingOptions pingOption, WindowsServerEntry windowsServer)
    {
        // Address matching is case-insensitive here, while the history lookup in GetPingHistory
        // uses the dictionary's own key comparison.
        var pingResponse = windowsServer.PingResponseTimes.FirstOrDefault(po => Strings.Compare(po.Address, pingOption.Address, true));

        if (pingResponse == null)
        {
            SetNotFoundStatus(pingOptionResource);
            return;
        }

        EvaluatePingResponse(pingOptionResource, pingResponse, pingOption, windowsServer);
    }

    /// <summary>
    /// Sets the not found status on the resource.
    /// </summary>
    private static void SetNotFoundStatus(Resource resource)
    {
        resource.StatusCode = ResourceStatusCode.Unavailable;
        resource.LogText = "Cannot ping - 'Not found' cannot get the matching ping from the ping response";
    }

    /// <summary>
    /// Evaluates the ping response and sets the resource status.
    /// </summary>
    private static void EvaluatePingResponse(Resource pingOptionResource, PingResponseTime pingResponse, PingOptions pingOption, WindowsServerEntry windowsServer)
    {
        if (pingResponse.HasException)
        {
            pingOptionResource.StatusCode = ResourceStatusCode.Unavailable;
            pingOptionResource.LogText = $"Cannot ping. Exception {pingResponse.Exception.Message}";
            return;
        }

        var pingHistory = GetPingHistory(pingResponse, windowsServer);
        pingOptionResource.StatusCode = EvaluatePing(pingHistory, pingOption, out var logText);
        pingOptionResource.LogText = logText;
    }

    /// <summary>
    /// Gets the ping history for the specified ping response.
    /// </summary>
    private static List<IStatistic> GetPingHistory(PingResponseTime pingResponse, WindowsServerEntry windowsServer)
    {
        // With no stored history for the address, EvaluatePing receives an empty list and reports
        // UpAndRunning.
        if (windowsServer.PingResponseTimesHistory.ContainsKey(pingResponse.Address))
        {
            return windowsServer.PingResponseTimesHistory[pingResponse.Address].GetData();
        }

        return new List<IStatistic>();
    }

    /// <summary>
    /// Evaluates the ping.
    /// </summary>
    /// <param name="pingHistory">The ping history.</param>
    /// <param name="settings">The settings.</param>
    /// <param name="logText">The log text.</param>
    /// <returns></returns>
    internal static ResourceStatusCode EvaluatePing(List<IStatistic> pingHistory, PingOptions settings, out string logText)
    {
        logText = string.Empty;

        if (settings == null)
        {
            logText = "The settings for the Agent is not correct, verify that the PingOptions properly set";
            return ResourceStatusCode.Unavailable;
        }

        var durationPingHistory = GetDurationPingHistory(pingHistory, settings.Duration);

        // Either no history at all or a disabled option yields UpAndRunning with empty text rather
        // than an error.
        if (!durationPingHistory.Any() || !settings.Enabled)
        {
            logText = string.Empty;
            return ResourceStatusCode.UpAndRunning;
        }

        return EvaluatePingMetrics(durationPingHistory, settings, out logText);
    }

    /// <summary>
    /// Gets the ping history within the specified duration.
    /// </summary>
    private static IEnumerable<IStatistic> GetDurationPingHistory(List<IStatistic> pingHistory, int duration)
    {
        // Duration is in seconds; entries must be strictly newer than now minus Duration, compared
        // in UTC, so LogDateTime is expected to be UTC.
        var durationNow = DateTime.UtcNow.AddSeconds(-duration);
        var durationPingHistory = pingHistory.Where(h => h.LogDateTime > durationNow);

        // When nothing falls inside the window, the latest sample stands alone so the state is
        // still judged on the most recent answer instead of reporting up by default.
        if (!durationPingHistory.Any())
        {
            var lastHistory = pingHistory.LastOrDefault();
            if (lastHistory != null)
                durationPingHistory = new List<IStatistic> { lastHistory };
        }

        return durationPingHistory;
    }

    /// <summary>
    /// Evaluates the ping metrics against thresholds.
    /// </summary>
    private static ResourceStatusCode EvaluatePingMetrics(IEnumerable<IStatistic> durationPingHistory, PingOptions settings, out string logText)
    {
        // The cast assumes every history entry is a PingResponseTimeStatistic; any other
        // IStatistic throws InvalidCastException here.
        var validHistory = durationPingHistory.Cast<PingResponseTimeStatistic>().Where(h => !double.IsNaN(h.ResponseTime));

        double minPingUsage = double.NaN;

        if (validHistory.Any())
        {
            minPingUsage = validHistory.Min(h => h.ResponseTime);
        }

        // The status follows the most recent sample: if it failed, the failure is reported even
        // when earlier samples in the window succeeded.
        var lastHistory = (PingResponseTimeStatistic)durationPingHistory.Last();

        if (double.IsNaN(lastHistory.ResponseTime))
        {
            logText = GetStatusCodeName(lastHistory.StatusCode, out var statusCode);
            return statusCode;
        }

        // Using the minimum means a limit is breached only if every valid sample in the window
        // exceeded it. Example: samples 120, 40 and 130 ms with ErrorLimit 100 give a minimum of
        // 40, so no error.
        return EvaluatePingThresholds(minPingUsage, settings, out logText);
    }

    /// <summary>
    /// Evaluates ping thresholds and returns the appropriate status.
    /// </summary>
    private static ResourceStatusCode EvaluatePingThresholds(double minPingUsage, PingOptions settings, out string logText)
    {
        // NaN compares false against every limit, so a window with no valid sample ends up
        // UpAndRunning; this path is reached only when the last sample is valid, so the minimum is
        // never NaN here.
        if (minPingUsage > settings.ErrorLimit)
        {
            logText = $"Error the ping response time has been above the threshold of {settings.ErrorLimit} ms for more than {settings.Duration} seconds";
            return ResourceStatusCode.Error;
        }

        if (minPingUsage > settings.WarningLimit)
        {
            logText = $"Warning the ping response time has been above the threshold of {settings.WarningLimit} ms for more than {settings.Duration} seconds";
            return ResourceStatusCode.Warning;
        }

        logText = string.Empty;
        return ResourceStatusCode.UpAndRunning;
    }

    /// <summary>
    /// Determines whether the specified host is a local IP address.
    /// </summary>
    /// <param name="host">The host.</param>
    /// <returns></returns>
    public static bool IsLocalIpAddress(string host)
    {
        // Any resolution failure, for an unknown host or the local name, gives false instead of
        // throwing.
        try
        {
            // get host IP addresses
            var hostIPs = Dns.GetHostAddresses(host);
            // get local IP addresses
            var localIPs = Dns.GetHostAddresses(Dns.GetHostName());

            // test if any host IP equals to any local IP or to localhost
            if (hostIPs.Any(hostIP =>
                    IPAddress.IsLoopback(hostIP) ||
                    localIPs.Any(localIP =>
                        hostIP.Equals(localIP))))
            {
                return true;
            }
        }
        catch
        {
            // Die silently
        }

        return false;
    }

    /// <summary>
    /// Converts a ServiceData (history data) to LineDataSet.
    /// </summary>
    /// <returns></returns>
    internal static LineDoubleDataSet ConvertToLineDoubleDataSet(ref ExtendedServiceSettings settings, List<IStatistic> history, string name)
    {
        var lineDataSet = new LineDoubleDataSet();
        ((GraphDataSetLine)lineDataSet).label = name ?? "";
        // Values are rounded to one decimal place; failed samples stay NaN so the chart shows a
        // gap instead of a zero.
        lineDataSet.data = history.Cast<PingResponseTimeStatistic>().Select(item => !double.IsNaN(item.ResponseTime) ? Math.Round(item.ResponseTime, 1) : double.NaN).ToList();

        return lineDataSet;
    }
}

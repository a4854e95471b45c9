/*
 * Runs staged diagnostics against a Windows server over WMI and the Task Scheduler, and reports
 * only through log output. PerformFirstConnectionDiagnostics walks a fixed chain: ping, a WMI
 * connect with a check of core services, grading of the OS version, then per-type test queries and
 * a Task Scheduler probe. It stops at the first stage that fails, or when the grade is Poor or
 * Unknown. LogMonitoringFailureDiagnostics logs a failed monitoring exception, matches its message
 * against known phrases to log an analysis and advice, then runs two alternative queries for that
 * type. GetOptimalMonitoringStrategies grades the server and filters a fixed table of technique
 * names by that grade. Apart from the static logger no state is shared, and every WMI stage opens
 * its own root\CimV2 scope.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Gallerel.MonitoringAgent.WindowsServer.IIS;
using log4net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Microsoft.Win32.TaskScheduler;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Diagnostics helper for troubleshooting WMI and monitoring issues
    /// </summary>
    public static class DiagnosticsHelper
    {
        /// <summary>
        /// Shared by every method. Debug lines are also gated on DebugFlag.DebugMode, while
        /// warnings and errors are written whatever that flag says.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("DiagnosticsHelper");

        /// <summary>
        /// Comprehensive server diagnostics for first connections
        /// </summary>
        public static void PerformFirstConnectionDiagnostics(Models.WindowsServerEntry server)
        {
            // Read before the try, so a null server throws here and reaches the caller; from the
            // try onward every exception is swallowed.
            var serverName = server.Name;
            var serverAddress = server.Address;

            try
            {
                // The account is fetched once and passed to each WMI stage. Those stages catch
                // their own exceptions, so what reaches the catch below comes mainly from this
                // call.
                var account = server.GetAccount();

                if (DebugFlag.DebugMode)
                {
                    _log.DebugFormat("=== COMPREHENSIVE SERVER DIAGNOSTICS START for '{0}' ({1}) ===", serverName, serverAddress);
                }

                // Step 1: Basic connectivity test
                if (!TestBasicConnectivity(serverAddress))
                {
                    if (DebugFlag.DebugMode)
                    {
                        _log.DebugFormat("Basic connectivity failed for server '{0}' - skipping further diagnostics", serverName);
                    }
                    // Each stage acts as a gate: a host that does not answer the ping never gets a
                    // WMI connection attempt, and the caller sees only a normal return.
                    return;
                }

                // Step 2: WMI service and namespace availability
                if (!TestWmiCapabilities(serverAddress, account))
                {
                    if (DebugFlag.DebugMode)
                    {
                        _log.DebugFormat("WMI capabilities test failed for server '{0}' - skipping monitoring capability tests", serverName);
                    }
                    return;
                }

                // Step 3: Windows Version Compatibility Analysis
                var compatibilityLevel = AnalyzeWindowsVersionCompatibility(serverAddress, account);
                // Poor covers major versions 3 to 5 and version 6.0. Unknown covers unparsable
                // versions, 10.x builds below 14393, other major numbers, and any failure inside
                // the analysis, so a WMI error during the version query also stops here. Only
                // Excellent, Good and Limited go on to the capability tests.
                if (compatibilityLevel == CompatibilityLevel.Unknown || compatibilityLevel == CompatibilityLevel.Poor)
                {
                    // Unlike the other early exits, this one is logged as a warning whatever the
                    // debug flag says.
                    _log.WarnFormat("Server '{0}' has poor/unknown compatibility - skipping detailed monitoring capability tests", serverName);
                    return;
                }

                // Step 4: Monitoring Capability Assessment
                TestMonitoringCapabilities(serverAddress, account, compatibilityLevel);

                if (DebugFlag.DebugMode)
                {
                    _log.DebugFormat("=== COMPREHENSIVE SERVER DIAGNOSTICS END for '{0}' ===", serverName);
                }
            }
            catch (Exception ex)
            {
                if (DebugFlag.DebugMode)
                {
                    // Outside debug mode nothing is logged here, so a failure at this level leaves
                    // no trace beyond what the stages wrote themselves.
                    _log.Debug("Diagnostic exception details", ex);
                }
            }
        }

        /// <summary>
        /// Enhanced failure diagnostics with detailed logging
        /// </summary>
        public static void LogMonitoringFailureDiagnostics(Models.WindowsServerEntry server, MonitoringType monitoringType, Exception exception)
        {
            // As in PerformFirstConnectionDiagnostics, a null server throws before the try and
            // propagates.
            var serverName = server.Name;
            var serverAddress = server.Address;

            try
            {
                // The upper-cased name appears only in the two banner lines; the lines in between
                // use the enum's own casing.
                var monitoringTypeName = monitoringType.ToString().ToUpper();
                var diagnostics = new StringBuilder();

                diagnostics.AppendLine($"=== {monitoringTypeName} MONITORING FAILURE DIAGNOSTICS for '{serverName}' ({serverAddress}) ===");
                // A null exception throws here, and the catch at the end then logs that error
                // instead of these diagnostics.
                diagnostics.AppendLine($"{monitoringType} Exception: {exception.GetType().Name}: {exception.Message}");

                // Only one level of inner exception is summarised in the text. Deeper causes stay
                // available through the exception object attached to the error entry below.
                if (exception.InnerException != null)
                {
                    diagnostics.AppendLine($"{monitoringType} Inner Exception: {exception.InnerException.GetType().Name}: {exception.InnerException.Message}");
                }

                diagnostics.AppendLine($"=== {monitoringTypeName} MONITORING FAILURE DIAGNOSTICS END ===");

                // Written as one multi-line entry so the banner and exception lines stay together.
                // The analysis, suggestions and alternative queries that follow each log their own
                // lines.
                _log.Error(diagnostics.ToString(), exception);

                // Analyze failure patterns
                AnalyzeFailurePattern(monitoringType, exception);

                // Suggest solutions
                SuggestFailureSolutions(monitoringType, exception);

                // Alternative WMI queries test
                TestAlternativeMonitoringApproaches(serverAddress, server.GetAccount(), monitoringType);
            }
            catch (Exception diagEx)
            {
                // Reached mainly when the exception is null or GetAccount throws while the
                // arguments for the last step are built. The three helpers handle their own
                // failures, so lines they have already written remain.
                _log.Error("Error during monitoring failure diagnostics", diagEx);
            }
        }

        /// <summary>
        /// Gets optimal monitoring approach based on Windows version compatibility
        /// </summary>
        public static List<string> GetOptimalMonitoringStrategies(string serverAddress, MonitoringType monitoringType)
        {
            // Starts empty so that the catch can still append a fallback entry to it and return
            // it.
            var strategies = new List<string>();

            try
            {
                // Passes null for the account, so the connection uses whatever
                // ServerAccount.ConnectionOptionsFor builds for null. Any failure inside the
                // analysis becomes Unknown rather than an exception.
                var compatibilityLevel = AnalyzeWindowsVersionCompatibility(serverAddress, null);
                // Unknown has the largest enum value, so it fails every minLevel check and passes
                // every maxLevel check; see ShouldIncludeStrategy for a traced example.
                strategies = GetMonitoringStrategiesForCompatibilityLevel(monitoringType, compatibilityLevel);

                if (DebugFlag.DebugMode)
                {
                    _log.DebugFormat("Optimal {0} monitoring strategies for compatibility level {1}: {2}",
                        monitoringType, compatibilityLevel, string.Join(", ", strategies));
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error determining optimal monitoring strategies for {monitoringType}", ex);
                // The entry is appended to whatever list is current when the failure happens.
                // Since the mapping result replaces the list before the debug log, a failure in
                // that log call would return the mapped strategies plus this entry.
                strategies.Add("Win32_PerfFormattedData (default fallback)");
            }

            return strategies;
        }

        private static bool TestBasicConnectivity(string serverAddress)
        {
            try
            {
                if (DebugFlag.DebugMode)
                {
                    _log.Debug("Testing basic connectivity...");
                }

                // Ping test
                using var ping = new Ping();
                // Uses a 5000 ms ICMP timeout. Any status other than Success counts as
                // unreachable, and so does any exception from Send, such as a name that does not
                // resolve.
                var reply = ping.Send(serverAddress, 5000);

                if (DebugFlag.DebugMode)
                {
                    _log.DebugFormat("Ping test result: {0}, RTT: {1}ms", reply.Status, reply.RoundtripTime);
                }

                return reply.Status == IPStatus.Success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only if the connection to root\CimV2 succeeds. The service checks that
        /// follow only write log lines and cannot change the result.
        /// </summary>
        private static bool TestWmiCapabilities(string serverAddress, IIS.ServerAccount account)
        {
            try
            {
                if (DebugFlag.DebugMode)
                {
                    _log.Debug("Testing WMI capabilities...");
                }

                string wmiPath;
                try
                {
                    wmiPath = SecurityValidationHelper.ConstructSecureWmiConnectionString(serverAddress, @"root\CimV2", nameof(serverAddress));
                }
                catch (ArgumentException ex)
                {
                    _log.Error($"Security validation failed for WMI connection - Address: '{serverAddress}', Path: 'root\\CimV2'", ex);
                    // The rethrow is caught by the outer handler like any other failure and
                    // becomes false, so the error line above is the only record of why.
                    throw new InvalidOperationException($"WMI connection denied for security reasons: {ex.Message}", ex);
                }

                var wmiScope = new ManagementScope(wmiPath, ServerAccount.ConnectionOptionsFor(account))
                {
                    Options = { Timeout = TimeSpan.FromSeconds(10) }
                };

                // Connecting explicitly makes an unreachable host or refused credentials fail
                // here, before any query runs.
                wmiScope.Connect();

                if (DebugFlag.DebugMode)
                {
                    _log.Debug("WMI namespace test: SUCCESS - Connected to root\\CimV2");
                }

                TestWmiServices(wmiScope);
                // Reached even when Winmgmt is reported as not running, because that case is only
                // logged.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region Windows Version Compatibility Analysis

        /// <summary>
        /// Ordered best to worst, so comparisons elsewhere treat a smaller value as better support.
        /// Unknown carries the largest value, which decides how it fares in the &lt;= and &lt;
        /// checks in query and strategy selection.
        /// </summary>
        public enum CompatibilityLevel
        {
            Excellent = 0,  // Full WMI/Performance Counter support
            Good = 1,       // Most monitoring capabilities available
            Limited = 2,    // Some capabilities restricted
            Poor = 3,       // Significant limitations
            Unknown = 4     // Unable to determine
        }

        /// <summary>
        /// Opens its own root\CimV2 connection and reads Caption, Version and BuildNumber from the
        /// first Win32_OperatingSystem row. It then grades and logs the result. Every failure path,
        /// including an empty result set or a failed address validation, ends in Unknown rather
        /// than an exception.
        /// </summary>
        private static CompatibilityLevel AnalyzeWindowsVersionCompatibility(string serverAddress, IIS.ServerAccount account)
        {
            try
            {
                string wmiPath;
                try
                {
                    wmiPath = SecurityValidationHelper.ConstructSecureWmiConnectionString(serverAddress, @"root\CimV2", nameof(serverAddress));
                }
                catch (ArgumentException ex)
                {
                    _log.Error("Security validation failed for WMI connection", ex);
                    throw new InvalidOperationException($"WMI connection denied for security reasons: {ex.Message}", ex);
                }

                var scope = new ManagementScope(wmiPath, ServerAccount.ConnectionOptionsFor(account));
                scope.Options.Timeout = TimeSpan.FromSeconds(10);
                scope.Connect();

                // Query OS version
                var osQuery = new ObjectQuery("SELECT Caption,Version,BuildNumber FROM Win32_OperatingSystem");
                // Declared outside the try so the finally can dispose whatever was created before
                // a failure.
                ManagementObjectSearcher? searcher = null;
                ManagementObjectCollection? results = null;

                try
                {
                    searcher = new ManagementObjectSearcher(scope, osQuery);
                    results = searcher.Get();

                    // With no rows, execution leaves the try and falls through to the Unknown
                    // return.
                    if (results.Count > 0)
                    {
                        var result = results.Cast<ManagementBaseObject>().FirstOrDefault();
                        if (result != null)
                        {
                            // Only the first object is disposed here. The collection and searcher
                            // are released in the finally, which also runs on the return below.
                            using (result)
                            {
                                var caption = result["Caption"]?.ToString() ?? "Unknown";
                                var version = result["Version"]?.ToString() ?? "Unknown";
                                var buildNumber = result["BuildNumber"]?.ToString() ?? "Unknown";

                                if (DebugFlag.DebugMode)
                                {
                                    _log.DebugFormat("Windows Version Analysis: {0} ({1}, Build: {2})",
                                        caption, version, buildNumber);
                                }

                                // Analyze compatibility based on version
                                var compatibility = DetermineCompatibilityLevel(version, buildNumber);
                                // The grade is logged at a level matching its severity before it
                                // is returned, so first-connection diagnostics record it even when
                                // they stop afterwards.
                                LogCompatibilityAnalysis(compatibility, caption);

                                return compatibility;
                            }
                        }
                    }
                }
                finally
                {
                    DisposeWmiResources(results, searcher);
                }
            }
            catch (Exception ex)
            {
                var errorMsg = $"Windows version compatibility analysis failed for server '{serverAddress}'";
                // Always logged at error level; the method then returns Unknown.
                _log.Error(errorMsg, ex);
            }

            // Reached on any failure and when the query returns no rows.
            return CompatibilityLevel.Unknown;
        }

        /// <summary>
        /// Example: Version "6.3.9600" parses to major 6, minor 3 and grades Good. Version
        /// "10.0.17763" with build "17763" goes to the build check and grades Excellent. The
        /// "Unknown" placeholder fails TryParse and gives Unknown.
        /// </summary>
        private static CompatibilityLevel DetermineCompatibilityLevel(string version, string buildNumber)
        {
            if (!Version.TryParse(version, out var versionObj))
                return CompatibilityLevel.Unknown;

            var major = versionObj.Major;
            var minor = versionObj.Minor;

            // Windows Server 2016/2019/2022 (10.x)
            if (major == 10)
            {
                // For 10.x only the build number decides; the minor version plays no part.
                return DetermineCompatibilityForWindowsServer2016Plus(buildNumber);
            }
            // Windows Server 2008/2008R2/2012/2012R2 (6.x)
            else if (major == 6)
            {
                // For 6.x only the minor number decides; the build string is not consulted.
                return DetermineCompatibilityForWindowsServer2008Plus(minor);
            }
            // Windows 2000/2003 (5.x) and older (3.x/4.x) - Poor compatibility
            else if (major >= 3 && major <= 5)
            {
                return CompatibilityLevel.Poor;
            }

            // Any major number outside 3 to 6 other than 10, for example 2 or 11, lands here.
            return CompatibilityLevel.Unknown;
        }

        /// <summary>
        /// Returns Unknown when the build string is not an integer, such as the "Unknown"
        /// placeholder, or is below 14393. Example: build 19041 passes the 17763 check and grades
        /// Excellent, the same as 20348 and above; build 15063 grades Good.
        /// </summary>
        private static CompatibilityLevel DetermineCompatibilityForWindowsServer2016Plus(string buildNumber)
        {
            // Windows Server 2016 (14393), 2019 (17763), 2022 (20348+), and newer
            if (!int.TryParse(buildNumber, out var build))
                return CompatibilityLevel.Unknown;

            if (build >= 20348) // Windows Server 2022+
                return CompatibilityLevel.Excellent;
            if (build >= 17763) // Windows Server 2019+
                return CompatibilityLevel.Excellent;
            if (build >= 14393) // Windows Server 2016+
                return CompatibilityLevel.Good;

            return CompatibilityLevel.Unknown;
        }

        /// <summary>
        /// Example: minor 2 or 3 gives Good, and any higher minor also gives Good. Minor 1 gives
        /// Limited, and 0 falls through to Poor.
        /// </summary>
        private static CompatibilityLevel DetermineCompatibilityForWindowsServer2008Plus(int minorVersion)
        {
            // Windows Server 2012/2012 R2 (6.2/6.3) - Good
            if (minorVersion >= 2)
                return CompatibilityLevel.Good;

            // Windows Server 2008 R2 (6.1) - Limited
            if (minorVersion >= 1)
                return CompatibilityLevel.Limited;

            // Windows Server 2008 (6.0) - Poor
            return CompatibilityLevel.Poor;
        }

        /// <summary>
        /// Excellent and Good are logged only in debug mode. Limited and Unknown are always logged
        /// as warnings, and Poor as an error.
        /// </summary>
        private static void LogCompatibilityAnalysis(CompatibilityLevel level, string caption)
        {
            switch (level)
            {
                case CompatibilityLevel.Excellent:
                    if (DebugFlag.DebugMode)
                        _log.DebugFormat("COMPATIBILITY: {0} - EXCELLENT - Full WMI and performance counter support expected", caption);
                    break;
                case CompatibilityLevel.Good:
                    if (DebugFlag.DebugMode)
                        _log.DebugFormat("COMPATIBILITY: {0} - GOOD - Good WMI support with occasional counter variations", caption);
                    break;
                case CompatibilityLevel.Limited:
                    _log.WarnFormat("COMPATIBILITY: {0} - LIMITED - Some WMI capabilities may be restricted, fallback strategies recommended", caption);
                    break;
                case CompatibilityLevel.Poor:
                    _log.ErrorFormat("COMPATIBILITY: {0} - POOR - Significant WMI limitations, alternative approaches required", caption);
                    break;
                default:
                    _log.WarnFormat("COMPATIBILITY: {0} - UNKNOWN - Unable to determine compatibility level", caption);
                    break;
            }
        }

        /// <summary>
        /// Opens a separate scope and runs the WMI probes for CPU, Memory, Disk and Network in turn
        /// on it. It then probes the Task Scheduler over its own connection. Services, EventLogs,
        /// IIS, Certificates, Ping and PowerShell are not probed during first-connection
        /// diagnostics.
        /// </summary>
        private static void TestMonitoringCapabilities(string serverAddress, IIS.ServerAccount account, CompatibilityLevel compatibilityLevel)
        {
            try
            {
                string wmiPath;
                try
                {
                    wmiPath = SecurityValidationHelper.ConstructSecureWmiConnectionString(serverAddress, @"root\CimV2", nameof(serverAddress));
                }
                catch (ArgumentException ex)
                {
                    _log.Error($"Security validation failed for WMI connection - Address: '{serverAddress}'", ex);
                    throw new InvalidOperationException($"WMI connection denied for security reasons: {ex.Message}", ex);
                }

                var scope = new ManagementScope(wmiPath, ServerAccount.ConnectionOptionsFor(account));
                // If validation or the connect fails, none of the probes run, and the catch below
                // logs the failure once.
                scope.Connect();

                if (DebugFlag.DebugMode)
                    _log.Debug("Testing monitoring capabilities for all types...");

                // Test each monitoring type
                TestSpecificMonitoringCapability(scope, MonitoringType.CPU, compatibilityLevel);
                // Each probe catches and logs its own errors, so a failing type does not stop the
                // next one.
                TestSpecificMonitoringCapability(scope, MonitoringType.Memory, compatibilityLevel);
                TestSpecificMonitoringCapability(scope, MonitoringType.Disk, compatibilityLevel);
                TestSpecificMonitoringCapability(scope, MonitoringType.Network, compatibilityLevel);

                // Test ScheduledTasks via TaskScheduler COM API (RCW)
                TestTaskSchedulerCapability(serverAddress, account);
            }
            catch (Exception ex)
            {
                _log.Error($"Monitoring capabilities test failed for server '{serverAddress}'", ex);
            }
        }

        /// <summary>
        /// Its map entry holds null query strings, and the ScheduledTasks guard keeps them from
        /// reaching TestWmiQuery.
        /// </summary>
        private static void TestSpecificMonitoringCapability(ManagementScope scope, MonitoringType monitoringType, CompatibilityLevel compatibilityLevel)
        {
            try
            {
                // Skip WMI test for MonitoringType types without WMI queries
                if (monitoringType == MonitoringType.ScheduledTasks)
                {
                    return; // Tested separately via Task Scheduler COM API
                }

                // Queries run in insertion order: the primary first, then the fallback when one
                // was added.
                var queries = GetTestQueriesForMonitoringType(monitoringType, compatibilityLevel);

                foreach (var query in queries)
                {
                    TestWmiQuery(scope, query.Key, query.Value, monitoringType);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"{monitoringType} capability test failed", ex);
            }
        }

        /// <summary>
        /// Example: for Disk at Good (1) the result holds the Win32_LogicalDisk primary and the
        /// Win32_DiskDrive fallback, while at Poor (3) or Unknown (4) only the primary is returned.
        /// A type missing from the map gives an empty dictionary.
        /// </summary>
        private static Dictionary<string, string> GetTestQueriesForMonitoringType(MonitoringType monitoringType, CompatibilityLevel compatibilityLevel)
        {
            // Unified implementation handling both legacy and modern Windows versions
            // Includes primary and fallback queries for graceful degradation

            // Mapping from monitoring type to (primaryName, primaryQuery, fallbackName, fallbackQuery)
            if (BuildTestQueriesMap().TryGetValue(monitoringType, out var queryInfo))
            {
                var queries = new Dictionary<string, string>();

                // Add primary query (works on both legacy and modern Windows)
                queries.Add(queryInfo.Item1, queryInfo.Item2);

                // Add fallback query (CompatibilityLevel.Limited or better)
                if (compatibilityLevel <= CompatibilityLevel.Limited && !string.IsNullOrEmpty(queryInfo.Item4))
                {
                    // Limited is 2, so only Excellent, Good and Limited get the fallback, and a
                    // null or empty fallback query is skipped. For ScheduledTasks the fallback
                    // name equals the primary name, and only its null query keeps Add from
                    // throwing on the duplicate key.
                    queries.Add(queryInfo.Item3, queryInfo.Item4);
                }

                return queries;
            }

            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Built anew on every call. The tuple fields are read by position as Item1 to Item4 in
        /// GetTestQueriesForMonitoringType, and the names become dictionary keys. The primary and
        /// fallback names of one type must therefore differ whenever both queries are non-empty.
        /// </summary>
        private static Dictionary<MonitoringType, (string primaryName, string primaryQuery, string fallbackName, string fallbackQuery)> BuildTestQueriesMap()
        {
            return new Dictionary<MonitoringType, (string, string, string, string)>
            {
                { MonitoringType.CPU, (
                    "Primary CPU Query",
                    "SELECT Name,PercentProcessorTime FROM Win32_PerfFormattedData_PerfOS_Processor WHERE Name='_Total'",
                    "Fallback CPU Query",
                    "SELECT Name,LoadPercentage FROM Win32_Processor"
                )},
                { MonitoringType.Memory, (
                    "Primary Memory Query",
                    "SELECT TotalVisibleMemorySize,FreePhysicalMemory FROM Win32_OperatingSystem",
                    "Fallback Memory Query",
                    "SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"
                )},
                { MonitoringType.Disk, (
                    "Primary Disk Query",
                    "SELECT Name,Size,FreeSpace FROM Win32_LogicalDisk WHERE DriveType=3",
                    "Fallback Disk Query",
                    "SELECT DeviceID,Size FROM Win32_DiskDrive"
                )},
                { MonitoringType.Network, (
                    "Primary Network Query",
                    "SELECT Name,Speed,NetConnectionStatus FROM Win32_NetworkAdapter WHERE NetConnectionID IS NOT NULL",
                    "Fallback Network Query",
                    "SELECT Name,MACAddress FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL"
                )},
                { MonitoringType.Services, (
                    "Primary Services Query",
                    "SELECT Name,State,StartMode,Status FROM Win32_Service",
                    "Fallback Services Query",
                    "SELECT Name,State FROM Win32_Service WHERE State='Running'"
                )},
                { MonitoringType.ScheduledTasks, (
                    "ScheduledTasks (COM API)",
                    null,  // Uses Task Scheduler COM API, not WMI queries
                    "ScheduledTasks (COM API)",
                    null
                )},
                { MonitoringType.EventLogs, (
                    "Primary EventLogs Query",
                    "SELECT LogfileName,MaxFileSize,CurrentSize FROM Win32_NTEventlogFile",
                    "Fallback EventLogs Query",
                    "SELECT LogfileName FROM Win32_NTEventlogFile WHERE LogfileName IN ('System', 'Application')"
                )},
                { MonitoringType.IIS, (
                    "Primary IIS Query",
                    "SELECT Name,CurrentConnections,ServiceUptime FROM Win32_PerfRawData_W3SVC_WebService",
                    "Fallback IIS Query",
                    "SELECT Name,CurrentConnections FROM Win32_PerfRawData_W3SVC_WebService"
                )},
                { MonitoringType.Certificates, (
                    "Primary Certificates Query",
                    "SELECT Name,State,StartMode FROM Win32_Service WHERE Name='CryptSvc'",
                    "Fallback Certificates Query",
                    "SELECT Name,State FROM Win32_Service WHERE Name='CryptSvc'"
                )},
                { MonitoringType.Ping, (
                    "Primary Ping Query",
                    "SELECT Address,StatusCode,ResponseTime,TimeToLive FROM Win32_PingStatus WHERE Address='127.0.0.1'",
                    "Fallback Ping Query",
                    "SELECT Address,StatusCode FROM Win32_PingStatus WHERE Address='localhost'"
                )},
                { MonitoringType.PowerShell, (
                    "Primary PowerShell Query",
                    "SELECT Name,ProcessId,CommandLine,ExecutablePath FROM Win32_Process WHERE Name='powershell.exe'",
                    "Fallback PowerShell Query",
                    "SELECT Name,ProcessId FROM Win32_Process WHERE Name LIKE '%powershell%'"
                )}
            };
        }

        /// <summary>
        /// Runs one query with a 30-second searcher timeout. It logs SUCCESS with the row count, NO
        /// DATA as a warning, or FAILED as an error. It never rethrows, so callers can loop over
        /// several queries, and the finally releases the collection and searcher on every path.
        /// </summary>
        private static void TestWmiQuery(ManagementScope scope, string queryName, string queryString, MonitoringType monitoringType)
        {
            ManagementObjectSearcher? searcher = null;
            ManagementObjectCollection? results = null;

            try
            {
                var query = new ObjectQuery(queryString);
                searcher = new ManagementObjectSearcher(scope, query);
                searcher.Options.Timeout = TimeSpan.FromSeconds(30);

                results = searcher.Get();

                if (results.Count > 0)
                {
                    if (DebugFlag.DebugMode)
                        _log.DebugFormat("{0} {1}: SUCCESS - {2} results", monitoringType, queryName, results.Count);
                }
                else
                {
                    // Zero rows counts as NO DATA rather than a failure, and is logged as a
                    // warning even outside debug mode.
                    _log.WarnFormat("{0} {1}: NO DATA", monitoringType, queryName);
                }
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("{0} {1}: FAILED", monitoringType, queryName), ex);
            }
            finally
            {
                DisposeWmiResources(results, searcher);
            }
        }

        /// <summary>
        /// Runs the Task Scheduler probe on a thread-pool task and waits at most 30 seconds.
        /// Nothing cancels the task on timeout, so it may finish later and write its own lines. A
        /// false result needs no action here, because TestTaskSchedulerConnection has already
        /// logged the reason.
        /// </summary>
        private static void TestTaskSchedulerCapability(string serverAddress, IIS.ServerAccount account)
        {
            // Assigned before the task starts, and read only inside the lambda.
            string ndcContext = null!;
            try
            {
                // Determine target: null for local, FQDN/IP for remote
                var targetServer = GetTaskSchedulerTargetServer(serverAddress);
                // The description is used only in log text. targetServer itself is what is passed
                // on, with null meaning the local machine.
                var serverDescription = string.IsNullOrEmpty(targetServer) ? "local server" : $"remote server '{targetServer}'";

                if (DebugFlag.DebugMode)
                {
                    _log.DebugFormat("Testing Task Scheduler COM API connectivity to {0}...", serverDescription);
                }

                // Wrap in try-catch to properly handle exceptions from async operation
                ndcContext = NdcScope.Capture();
                var task = System.Threading.Tasks.Task.Run(() =>
                {
                    // Push returns a disposable, so the context is popped when the probe returns
                    // or throws.
                    using (log4net.NDC.Push(ndcContext))
                    {
                        return TestTaskSchedulerConnection(targetServer, account, serverDescription);
                    }
                });

                // Wait with timeout to prevent indefinite hanging on remote connections
                if (!task.Wait(TimeSpan.FromSeconds(30)))
                {
                    // Logged as an error whatever the debug flag says; a task that finishes later
                    // leaves its own result unread.
                    _log.ErrorFormat("ScheduledTasks: CONNECTION TIMEOUT after 30 seconds to {0}. This usually indicates: (1) Service account lacks permissions, (2) Firewall blocking RPC, (3) Authentication failure (Kerberos/NTLM). For domain controllers, ensure service account has 'Log on as a batch job' and Task Scheduler access rights.", serverDescription);
                }
                else if (task.Result && DebugFlag.DebugMode)
                {
                    // A true result is only logged in debug mode, so outside it a successful probe
                    // writes nothing here.
                    _log.DebugFormat("ScheduledTasks monitoring capability: OPERATIONAL for {0}", serverDescription);
                }
            }
            catch (Exception ex)
            {
                // Catch any exceptions from task.Wait() including AggregateException
                _log.Error($"Task Scheduler capability test failed for server '{serverAddress}'", ex);
            }
        }

        /// <summary>
        /// Returns true when the service reports Connected and either the target is local or the
        /// remote root folder shows at least one task or subfolder. Every failure is logged and
        /// turned into false rather than thrown.
        /// </summary>
        private static bool TestTaskSchedulerConnection(string targetServer, IIS.ServerAccount account, string serverDescription)
        {
            try
            {
                // Test local or remote Task Scheduler using WindowsScheduledTaskHelper
                using (var taskService = WindowsScheduledTaskHelper.OpenTaskService(targetServer, account))
                {
                    // The using disposes the service on every exit path, including the early
                    // returns below.
                    if (!taskService.Connected)
                    {
                        _log.WarnFormat("ScheduledTasks: Task Scheduler NOT CONNECTED to {0}", serverDescription);
                        return false;
                    }

                    // Try to enumerate root tasks and folders
                    var rootFolder = taskService.RootFolder;
                    // These reads go to the target's root folder; access errors they raise are
                    // handled by the catch blocks below.
                    int taskCount = rootFolder.Tasks.Count;
                    int folderCount = rootFolder.SubFolders.Count;

                    if (DebugFlag.DebugMode)
                    {
                        _log.DebugFormat("ScheduledTasks: SUCCESS - Connected to {0}, Root tasks: {1}, Subfolders: {2}",
                            serverDescription, taskCount, folderCount);
                    }

                    // Check for RPC permission issue (common on domain controllers)
                    // If we got 0 tasks AND 0 folders but connection succeeded, this strongly suggests
                    // enumeration is failing silently due to RPC permissions (HRESULT 0x80070032)
                    if (!string.IsNullOrEmpty(targetServer) && taskCount == 0 && folderCount == 0)
                    {
                        _log.WarnFormat("ScheduledTasks: WARNING - {0} returned 0 tasks and 0 subfolders. " +
                            "This indicates Task Scheduler RPC/COM folder enumeration permission issue (HRESULT: 0x80070032). " +
                            "Task Scheduler RPC requires different permissions than WMI. " +
                            "WORKAROUND: (1) Use PowerShell monitoring with Get-ScheduledTask, " +
                            "OR (2) Install monitoring agent locally, " +
                            "OR (3) Configure Task Scheduler COM/RPC permissions for remote access.",
                            serverDescription);

                        // Return false to indicate RPC permission issue
                        return false;
                    }

                    // Reached for a local target whatever the counts are, and for a remote target
                    // with at least one task or subfolder.
                    return true;
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Each catch logs at error level with its own wording and gives the caller only
                // false; the caller cannot tell the causes apart.
                _log.ErrorFormat("ScheduledTasks: ACCESS DENIED to Task Scheduler on {0} - {1}", serverDescription, ex.Message);
                return false;
            }
            catch (COMException ex)
            {
                // {1:X8} prints HResult as eight upper-case hex digits, so a negative HResult
                // shows as its two's-complement form.
                _log.ErrorFormat("ScheduledTasks: COM ERROR connecting to Task Scheduler on {0} - HRESULT: 0x{1:X8}, Message: {2}",
                    serverDescription, ex.HResult, ex.Message);

                // HRESULT 0x80070005 = Access denied
                // HRESULT 0x800706BA = RPC server unavailable
                // HRESULT 0x80070035 = Network path not found
                return false;
            }
            catch (Exception ex)
            {
                // Other exception types are reported with their type name, so they stay
                // distinguishable from the access and COM cases in the log.
                _log.ErrorFormat("ScheduledTasks: FAILED to connect to Task Scheduler on {0} - {1}: {2}",
                    serverDescription, ex.GetType().Name, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Determines whether to use local or remote Task Scheduler based on server address.
        /// Returns null for the local server (empty address, "." or "localhost"), otherwise the address itself.
        /// </summary>
        private static string GetTaskSchedulerTargetServer(string serverAddress)
        {
            if (string.IsNullOrWhiteSpace(serverAddress)
                || serverAddress.Equals(".", StringComparison.OrdinalIgnoreCase)
                || serverAddress.Equals("localhost", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return serverAddress;
        }

        /// <summary>
        /// Makes two independent checks. The if-chain picks at most one general cause from the
        /// exception type or message text, then the switch may add a line specific to the
        /// monitoring type. Matching uses case-sensitive substring search, so only messages
        /// containing these exact phrases produce a line.
        /// </summary>
        private static void AnalyzeFailurePattern(MonitoringType monitoringType, Exception exception)
        {
            if (exception is TimeoutException)
                _log.Warn("ANALYSIS: Query timeout - WMI response too slow");
            else if (exception.Message.Contains("RPC server is unavailable"))
                _log.Warn("ANALYSIS: RPC server unavailable - firewall or WMI service issues");
            else if (exception.Message.Contains("Access is denied"))
                _log.Warn("ANALYSIS: Access denied - insufficient WMI permissions");
            else if (exception.Message.Contains("Invalid namespace") || exception.Message.Contains("Invalid class"))
                _log.Warn("ANALYSIS: WMI namespace or class not found");

            // Only CPU, Memory, Disk and Network have a class-specific check, and it fires only
            // when the class name appears in the message.
            switch (monitoringType)
            {
                case MonitoringType.CPU:
                    if (exception.Message.Contains("Win32_PerfFormattedData_PerfOS_Processor"))
                        _log.Warn("ANALYSIS: CPU performance counter class unavailable");
                    break;
                case MonitoringType.Memory:
                    if (exception.Message.Contains("Win32_OperatingSystem"))
                        _log.Warn("ANALYSIS: Operating system information class unavailable");
                    break;
                case MonitoringType.Disk:
                    if (exception.Message.Contains("Win32_LogicalDisk"))
                        _log.Warn("ANALYSIS: Logical disk information class unavailable");
                    break;
                case MonitoringType.Network:
                    if (exception.Message.Contains("Win32_NetworkAdapter"))
                        _log.Warn("ANALYSIS: Network adapter information class unavailable");
                    break;
            }
        }

        /// <summary>
        /// Writes at most one recommendation line and checks access denial before RPC. A message
        /// containing both phrases therefore gets the RPC analysis above but the access advice
        /// here. Namespace and class errors get no advice.
        /// </summary>
        private static void SuggestFailureSolutions(MonitoringType monitoringType, Exception exception)
        {
            if (exception is TimeoutException)
            {
                _log.WarnFormat("RECOMMENDATIONS for {0} monitoring: Increase WMI query timeout values, check server performance and load, verify WMI service is running optimally", monitoringType);
            }
            else if (exception.Message.Contains("Access is denied"))
            {
                _log.WarnFormat("RECOMMENDATIONS for {0} monitoring: Verify account has WMI access permissions, check DCOM configuration for WMI, ensure account is in appropriate security groups", monitoringType);
            }
            else if (exception.Message.Contains("RPC server is unavailable"))
            {
                _log.WarnFormat("RECOMMENDATIONS for {0} monitoring: Check Windows Firewall settings, verify WMI service is running, test basic network connectivity", monitoringType);
            }
        }

        /// <summary>
        /// Opens its own root\CimV2 scope with the server's account and runs the alternative
        /// queries for the failed type through TestWmiQuery, one log line each. The outcome is only
        /// logged, never returned.
        /// </summary>
        private static void TestAlternativeMonitoringApproaches(string serverAddress, IIS.ServerAccount? account, MonitoringType monitoringType)
        {
            try
            {
                if (DebugFlag.DebugMode)
                {
                    _log.DebugFormat("Testing alternative {0} monitoring approaches...", monitoringType);
                }

                string wmiPath;
                try
                {
                    wmiPath = SecurityValidationHelper.ConstructSecureWmiConnectionString(serverAddress, @"root\CimV2", nameof(serverAddress));
                }
                catch (ArgumentException ex)
                {
                    _log.Error("Security validation failed for WMI connection", ex);
                    throw new InvalidOperationException($"WMI connection denied for security reasons: {ex.Message}", ex);
                }

                var scope = new ManagementScope(wmiPath, ServerAccount.ConnectionOptionsFor(account));
                // A failing connect skips every alternative query, and the catch logs it once.
                scope.Connect();

                // Specific alternative queries for each monitoring type
                var queries = GetAlternativeQueriesForMonitoringType(monitoringType);

                foreach (var query in queries)
                {
                    TestWmiQuery(scope, query.Key, query.Value, monitoringType);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Alternative {monitoringType} monitoring test failed", ex);
            }
        }

        /// <summary>
        /// Every monitoring type gets exactly two entries. For ScheduledTasks, which has no WMI
        /// queries in the test map, they check the Schedule service and the Win32_ScheduledJob
        /// class instead.
        /// </summary>
        private static Dictionary<string, string> GetAlternativeQueriesForMonitoringType(MonitoringType monitoringType)
        {
            var queries = new Dictionary<string, string>();

            switch (monitoringType)
            {
                case MonitoringType.CPU:
                    queries.Add("CPU Alternative 1", "SELECT Name,LoadPercentage FROM Win32_Processor");
                    queries.Add("CPU Alternative 2", "SELECT Name,PercentProcessorTime FROM Win32_PerfRawData_PerfOS_Processor WHERE Name='_Total'");
                    break;
                case MonitoringType.Memory:
                    queries.Add("Memory Alternative 1", "SELECT TotalPhysicalMemory FROM Win32_ComputerSystem");
                    queries.Add("Memory Alternative 2", "SELECT Capacity FROM Win32_PhysicalMemory");
                    break;
                case MonitoringType.Disk:
                    queries.Add("Disk Alternative 1", "SELECT DeviceID,Size FROM Win32_DiskDrive");
                    queries.Add("Disk Alternative 2", "SELECT Name,Capacity FROM Win32_Volume");
                    break;
                case MonitoringType.Network:
                    queries.Add("Network Alternative 1", "SELECT Name,MACAddress FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL");
                    queries.Add("Network Alternative 2", "SELECT Description,IPAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled=True");
                    break;
                case MonitoringType.Services:
                    queries.Add("Services Alternative 1", "SELECT Name,State FROM Win32_Service");
                    queries.Add("Services Alternative 2", "SELECT DisplayName,StartMode FROM Win32_Service WHERE State='Running'");
                    break;
                case MonitoringType.ScheduledTasks:
                    queries.Add("ScheduledTasks Service Test", "SELECT Name,State,Status FROM Win32_Service WHERE Name='Schedule'");
                    queries.Add("ScheduledTasks Legacy Jobs", "SELECT JobId,Command,JobStatus FROM Win32_ScheduledJob");
                    break;
                case MonitoringType.EventLogs:
                    queries.Add("EventLogs Alternative 1", "SELECT LogfileName,MaxFileSize FROM Win32_NTEventlogFile");
                    queries.Add("EventLogs Alternative 2", "SELECT LogFile,NumberOfRecords FROM Win32_NTLogEvent WHERE LogFile='System'");
                    break;
                case MonitoringType.IIS:
                    queries.Add("IIS Alternative 1", "SELECT Name,ServerState FROM Win32_PerfRawData_W3SVC_WebService");
                    queries.Add("IIS Alternative 2", "SELECT ServerComment,ServerState FROM IIsWebServer");
                    break;
                case MonitoringType.Certificates:
                    queries.Add("Certificates Alternative 1", "SELECT Name,State,Status FROM Win32_Service WHERE Name='CryptSvc'");
                    queries.Add("Certificates Alternative 2", "SELECT Name,StartMode,ProcessId FROM Win32_Service WHERE Name='CryptSvc'");
                    break;
                case MonitoringType.Ping:
                    queries.Add("Ping Alternative 1", "SELECT Address,StatusCode FROM Win32_PingStatus WHERE Address='127.0.0.1'");
                    queries.Add("Ping Alternative 2", "SELECT Address,ResponseTime FROM Win32_PingStatus WHERE Address='localhost'");
                    break;
                case MonitoringType.PowerShell:
                    queries.Add("PowerShell Alternative 1", "SELECT Name,ProcessId FROM Win32_Process WHERE Name='powershell.exe'");
                    queries.Add("PowerShell Alternative 2", "SELECT CommandLine,ExecutablePath FROM Win32_Process WHERE Name LIKE '%powershell%'");
                    break;
            }

            return queries;
        }

        /// <summary>
        /// Test WMI services availability
        /// </summary>
        private static void TestWmiServices(ManagementScope scope)
        {
            try
            {
                // A name with no matching service returns no rows, so nothing at all is logged for
                // it. Only Winmgmt not running is escalated to an error, through
                // CheckCriticalWmiService.
                var servicesToTest = new[] { "Winmgmt", "pla", "PerfLogsAlerts" };

                foreach (var service in servicesToTest)
                {
                    TestServiceStatus(scope, service);
                }
            }
            catch (Exception ex)
            {
                _log.Error("WMI services test failed", ex);
            }
        }

        /// <summary>
        /// Each service is checked on its own; sanitising or query errors become warnings, and the
        /// next service is still tried.
        /// </summary>
        private static void TestServiceStatus(ManagementScope scope, string serviceName)
        {
            try
            {
                // The raw name is kept for log text and for the Winmgmt comparison; only the
                // escaped copy goes into the WQL string.
                var sanitizedServiceName = SanitizeWmiQueryValue(serviceName);
                ExecuteServiceStatusQuery(scope, serviceName, sanitizedServiceName);
            }
            catch (ArgumentException ex)
            {
                _log.Warn("WMI value sanitization failed for service name", ex);
            }
            catch (Exception ex)
            {
                _log.Warn($"Could not check service", ex);
            }
        }

        private static void ExecuteServiceStatusQuery(ManagementScope scope, string serviceName, string sanitizedServiceName)
        {
            // Only the sanitised value is interpolated, with its single quotes already doubled,
            // inside the quoted Name literal.
            var serviceQuery = new ObjectQuery($"SELECT State,Status,StartMode FROM Win32_Service WHERE Name='{sanitizedServiceName}'");
            ManagementObjectSearcher? serviceSearcher = null;
            ManagementObjectCollection? services = null;

            try
            {
                serviceSearcher = new ManagementObjectSearcher(scope, serviceQuery);
                services = serviceSearcher.Get();

                // Each object is disposed inside ProcessServiceResult; the collection and searcher
                // are disposed afterwards in the finally.
                foreach (ManagementBaseObject service in services)
                {
                    ProcessServiceResult(service, serviceName);
                }
            }
            finally
            {
                DisposeWmiResources(services, serviceSearcher);
            }
        }

        /// <summary>
        /// A missing State or Status property value becomes the "Unknown" placeholder before
        /// logging and the critical check.
        /// </summary>
        private static void ProcessServiceResult(ManagementBaseObject obj, string serviceName)
        {
            try
            {
                var state = obj["State"]?.ToString() ?? "Unknown";
                var status = obj["Status"]?.ToString() ?? "Unknown";

                LogServiceStatus(serviceName, state, status);
                CheckCriticalWmiService(serviceName, state);
            }
            finally
            {
                try
                {
                    // Disposal errors are swallowed, so they cannot replace an exception raised by
                    // the logging above.
                    obj?.Dispose();
                }
                catch
                {
                }
            }
        }

        private static void LogServiceStatus(string serviceName, string state, string status)
        {
            if (DebugFlag.DebugMode)
                _log.DebugFormat("Service '{0}': State={1}, Status={2}", serviceName, state, status);
        }

        private static void CheckCriticalWmiService(string serviceName, string state)
        {
            // Compares exact, case-sensitive strings. Only the raw name "Winmgmt" with a State
            // other than "Running", including the "Unknown" placeholder, logs the critical error.
            if (state != "Running" && serviceName == "Winmgmt")
                _log.Error("CRITICAL: WMI service is not running");
        }

        /// <summary>
        /// Disposes the collection before its searcher, each in its own try, so a failure on the
        /// first still lets the second run. Either argument may be null when the failure came
        /// before it was created.
        /// </summary>
        private static void DisposeWmiResources(ManagementObjectCollection? results, ManagementObjectSearcher? searcher)
        {
            try
            {
                results?.Dispose();
            }
            catch
            {
            }

            try
            {
                searcher?.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets optimal monitoring strategies for specific monitoring types based on compatibility level
        /// </summary>
        private static List<string> GetMonitoringStrategiesForCompatibilityLevel(MonitoringType monitoringType, CompatibilityLevel compatibilityLevel)
        {
            // Keeps the map's order, filters it through ShouldIncludeStrategy and keeps only the
            // technique names. An unmapped type gives an empty list.
            if (BuildMonitoringStrategyMap().TryGetValue(monitoringType, out var allStrategies))
            {
                return allStrategies
                    .Where(strategy => ShouldIncludeStrategy(strategy, compatibilityLevel))
                    .Select(strategy => strategy.tech)
                    .ToList();
            }

            return new List<string>();
        }

        /// <summary>
        /// Each entry is a technique name with optional bounds: minLevel excludes levels
        /// numerically above it, maxLevel excludes levels numerically below it, and null means no
        /// bound. The map is rebuilt on every call.
        /// </summary>
        private static Dictionary<MonitoringType, List<(string tech, CompatibilityLevel? minLevel, CompatibilityLevel? maxLevel)>> BuildMonitoringStrategyMap()
        {
            return new Dictionary<MonitoringType, List<(string, CompatibilityLevel?, CompatibilityLevel?)>>
            {
                { MonitoringType.CPU, new List<(string, CompatibilityLevel?, CompatibilityLevel?)>
                    {
                        ("Win32_PerfFormattedData_PerfOS_Processor", CompatibilityLevel.Good, null),
                        ("Win32_Processor.LoadPercentage", null, CompatibilityLevel.Limited),
                        ("Win32_PerfRawData_PerfOS_Processor", null, null)
                    }
                },
                { MonitoringType.Memory, new List<(string, CompatibilityLevel?, CompatibilityLevel?)>
                    {
                        ("Win32_OperatingSystem", null, null),
                        ("Win32_ComputerSystem.TotalPhysicalMemory", null, CompatibilityLevel.Limited)
                    }
                },
                { MonitoringType.Disk, new List<(string, CompatibilityLevel?, CompatibilityLevel?)>
                    {
                        ("Win32_LogicalDisk", null, null),
                        ("Win32_DiskDrive", null, CompatibilityLevel.Limited),
                        ("Win32_Volume", null, CompatibilityLevel.Limited)
                    }
                },
                { MonitoringType.Network, new List<(string, CompatibilityLevel?, CompatibilityLevel?)>
                    {
                        ("Win32_NetworkAdapter", null, null),
                        ("Win32_NetworkAdapterConfiguration", null, null),
                        ("Win32_NetworkInterface", null, CompatibilityLevel.Limited)
                    }
                },
                { MonitoringType.Services, new List<(string, CompatibilityLevel?, CompatibilityLevel?)>
                    {
                        ("Win32_Service", null, null),
                        ("Win32_ServiceControl", CompatibilityLevel.Good, null),
                        ("Win32_BaseService", null, CompatibilityLevel.Limited)
                    }
                },
                { MonitoringType.ScheduledTasks, new List<(string, CompatibilityLevel?, CompatibilityLevel?)>
                    {
                        ("TaskService COM API (Microsoft.Win32.TaskScheduler)", null, null),
                        ("Task Scheduler RPC/COM", null, null)
                    }
                },
                { MonitoringType.EventLogs, new List<(string, CompatibilityLevel?, CompatibilityLevel?)>
                    {
                        ("Win32_NTEventlogFile", null, null),
                        ("Win32_NTLogEvent", null, null),
                        ("EventLog.ReadEventLogs", null, CompatibilityLevel.Limited)
                    }
                },
                { MonitoringType.IIS, new List<(string, CompatibilityLevel?, CompatibilityLevel?)>
                    {
                        ("Win32_PerfRawData_W3SVC_WebService", null, null),
                        ("IIsWebServer", CompatibilityLevel.Good, null),
                        ("IIS Manager API", null, CompatibilityLevel.Limited)
                    }
                },
                { MonitoringType.Certificates, new List<(string, CompatibilityLevel?, CompatibilityLevel?)>
                    {
                        ("Win32_Certificate", null, null),
                        ("X509Store enumeration", CompatibilityLevel.Good, null),
                        ("CertOpenSystemStore API", null, CompatibilityLevel.Limited)
                    }
                },
                { MonitoringType.Ping, new List<(string, CompatibilityLevel?, CompatibilityLevel?)>
                    {
                        ("Win32_PingStatus", null, null),
                        ("System.Net.NetworkInformation.Ping", null, null),
                        ("ICMP Echo Request", null, CompatibilityLevel.Limited)
                    }
                },
                { MonitoringType.PowerShell, new List<(string, CompatibilityLevel?, CompatibilityLevel?)>
                    {
                        ("Win32_Process (powershell.exe)", null, null),
                        ("PowerShell Runspace", CompatibilityLevel.Good, null),
                        ("Process.Start powershell", null, CompatibilityLevel.Limited)
                    }
                }
            };
        }

        /// <summary>
        /// Compares enum values numerically, from Excellent 0 to Unknown 4. Trace for CPU:
        /// Excellent and Good keep PerfFormattedData and PerfRawData, since 0 and 1 do not exceed
        /// Good's 1. Limited, Poor and Unknown keep LoadPercentage and PerfRawData, since 2 to 4
        /// are not below Limited's 2.
        /// </summary>
        private static bool ShouldIncludeStrategy((string strategy, CompatibilityLevel? minLevel, CompatibilityLevel? maxLevel) strategy, CompatibilityLevel compatibilityLevel)
        {
            // Check minimum compatibility requirement (strategy is disabled on machines below this level)
            if (strategy.minLevel.HasValue && compatibilityLevel > strategy.minLevel.Value)
                return false;

            // Check maximum compatibility requirement (strategy is preferred on machines at or below this level)
            if (strategy.maxLevel.HasValue && compatibilityLevel < strategy.maxLevel.Value)
                return false;

            // A strategy with neither bound passes at every level.
            return true;
        }

        /// <summary>
        /// Validates and sanitizes a value for use in WMI queries
        /// </summary>
        private static string SanitizeWmiQueryValue(string value)
        {
            // Null, empty or whitespace-only input is rejected before any pattern check, and
            // TestServiceStatus logs this as a sanitisation failure.
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException("Value cannot be null or empty.", nameof(value));

            // Trim surrounding whitespace
            var sanitized = value.Trim();

            // Check for dangerous WMI/SQL patterns
            string[] dangerousPatterns = {
                @"'.*'.*OR",     // SQL injection patterns
                @"'.*'.*AND",
                @"'.*'.*UNION",
                @"'.*'.*SELECT",
                @"'.*'.*INSERT",
                @"'.*'.*UPDATE",
                @"'.*'.*DELETE",
                @"'.*'.*DROP",
                @"'.*'.*EXEC",
                @"'.*'.*;",      // Command separator
                @"'.*'.*--",     // SQL comment
                @"'.*'.*/\*",    // SQL block comment
                @"[;&|`$]",      // Command injection characters
                @"[\x00-\x1F\x7F-\x9F]" // Control characters
            };

            // Each pattern is tested case-insensitively against the trimmed value, and any match
            // rejects it. Example: "'a' OR 1" has two quotes followed by OR and is refused, and
            // "name$1" is refused for the dollar sign. "O'Brien" has a single quote and no keyword
            // after a second one, so it passes.
            if (dangerousPatterns.Any(pattern => Regex.IsMatch(sanitized, pattern, RegexOptions.IgnoreCase)))
            {
                var ex = new ArgumentException("Value contains dangerous patterns for WMI queries.", nameof(value));
                _log.Error("Potentially dangerous WMI value detected", ex);
                throw ex;
            }

            // Validate length (WMI has limits)
            if (sanitized.Length > 255)
                throw new ArgumentException("Value exceeds maximum length of 255 characters.", nameof(value));

            // Properly escape single quotes for WMI queries
            sanitized = sanitized.Replace("'", "''");

            // Example: "O'Brien" comes back as "O''Brien", which keeps the value inside the
            // single-quoted WQL literal built by ExecuteServiceStatusQuery.
            return sanitized;
        }

        #endregion

        #region Enums
        
        /// <summary>
        /// Every member has an entry in the test-query map and the strategy map and a case in the
        /// alternative-query switch, so a new member needs all three to be covered. Its ToString
        /// form appears in log text, upper-cased in failure banners.
        /// </summary>
        public enum MonitoringType
        {
            CPU,
            Memory,
            Disk,
            Network,
            Services,
            ScheduledTasks,
            EventLogs,
            IIS,
            Certificates,
            Ping,
            PowerShell
        }
        
        #endregion
    }
}

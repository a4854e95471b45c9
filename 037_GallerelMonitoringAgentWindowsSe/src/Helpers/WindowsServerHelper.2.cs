/*
 * Reads operating system details from a remote Windows server and schedules reboots of it, using
 * the remote registry for the product name, version and install date, and WMI's
 * Win32_OperatingSystem class for boot time and reboot. WindowsServerDetails builds the server's
 * detail item and calls GetWindowsServerInformation, which validates the address, reads the
 * registry and then calls GetLastBootTimeUTC to work out uptime. GetLastBootTimeUTC and
 * RestartServer both get a connected WMI scope and query from GetWin32_OperatingSystem, which
 * validates the server address before connecting. Validation failures are logged and rethrown as
 * InvalidOperationException.
 */
using LazyCache;
using log4net;
using Microsoft.Win32;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using static Gallerel.Libraries.Common.Generic.TimeSpans;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;
using Field = Gallerel.Libraries.Models.Generic.Mustache.Fields.Field;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    internal static class WindowsServerHelper
    {
        /// <summary>
        /// One logger shared by every method here; errors are logged before an exception is
        /// rethrown or fallback text is returned.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("WindowsServerHelper");

        /// <summary>
        /// If the query returns several rows, the last one wins; if it returns none,
        /// DateTime.MinValue goes through ToUniversalTime.
        /// </summary>
        public static DateTime GetLastBootTimeUTC(WindowsServerEntry server)
        {
            // These are the same connection options RestartServer uses, where privileges are
            // needed for the Reboot call.
            var options = new ConnectionOptions
            {
                EnablePrivileges = true,
            };

            GetWin32_OperatingSystem(server, options, out ManagementScope scope, out ObjectQuery query);
            var lastBootTimeReadable = DateTime.MinValue;

            using (var win32Os = new ManagementObjectSearcher(scope, query))
            using (var collection = win32Os.Get())
            {
                foreach (var item in collection.Cast<ManagementObject>())
                {
                    using (item)
                    {
                        // The WMI value is a DMTF datetime string that the converter turns into
                        // local time, which is then converted to UTC on return.
                        lastBootTimeReadable = ManagementDateTimeConverter.ToDateTime(item["LastBootUpTime"].ToString());
                    }
                }
            }

            return lastBootTimeReadable.ToUniversalTime();
        }

        /// <summary>
        /// Any failure is logged and turned into fixed fallback text instead of being thrown,
        /// including a validation error, a registry error or a WMI error.
        /// </summary>
        internal static string TryGetWindowsNameAndVersion(string dnsName, WindowsServerEntry windowsServer)
        {
            try
            {
                var info = GetWindowsServerInformation(dnsName, windowsServer);
                // The install date is formatted with DateTime's default ToString, and the uptime
                // is left out of this text.
                return $"Windows: {info.ProductName}\r\nVersion: {info.Version} \r\n Install date: {info.InstallDate}";
            }
            catch (Exception e)
            {
                _log.Error($"Could not get Windows name and Version for Server '{dnsName}' (HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion)", e);
                return "Windows: Unknown\r\nVersion: Could not read the Windows version";
            }
        }

        /// <summary>
        /// Gets the installed name and version for Windows Server
        /// </summary>
        /// <returns>
        /// Windows name, version, install date and uptime
        /// </returns>
        private static WindowsServerInfo GetWindowsServerInformation(string dnsName, WindowsServerEntry windowsServer)
        {
            // Security validation: Validate DNS name to prevent SSRF attacks
            try
            {
                // The validated value replaces dnsName, and the ArgumentException is wrapped so
                // callers only have to handle InvalidOperationException.
                dnsName = SecurityValidationHelper.ValidateServerAddress(dnsName, nameof(dnsName));
            }
            catch (ArgumentException ex)
            {
                _log.Error($"Security validation failed for DNS name '{dnsName}'", ex);
                throw new InvalidOperationException($"Invalid DNS name for security reasons: {ex.Message}", ex);
            }

            // Security validation: Validate registry path to prevent unauthorized access
            string registryKeyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            try
            {
                // The path is a constant but still goes through the same validator, and its result
                // is what gets opened.
                registryKeyPath = SecurityValidationHelper.ValidateRegistryPath(registryKeyPath, "registryPath");
            }
            catch (ArgumentException ex)
            {
                _log.Error($"Security validation failed for registry path '{registryKeyPath}'", ex);
                throw new InvalidOperationException($"Registry access denied for security reasons: {ex.Message}", ex);
            }

            // This needs remote registry access on the target. OpenSubKey returns null for a
            // missing key, so the GetValue calls below would then throw.
            using (var microsoftWindowsKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, dnsName))
            using (var windowsVersionKey = microsoftWindowsKey.OpenSubKey(registryKeyPath))
            {
                // GetValue returns null for a missing value, so the ToString calls in the
                // initializer would then throw.
                var currentVersion = windowsVersionKey.GetValue("CurrentVersion");
                var productName = windowsVersionKey.GetValue("ProductName");

                // The raw InstallDate value is read as seconds since the Unix epoch by
                // HumanReadableInstallDateFormat.
                var readableInstallDate = HumanReadableInstallDateFormat(windowsVersionKey.GetValue("InstallDate"));
                // Opens a second connection, through WMI, using windowsServer.Address rather than
                // dnsName.
                var lastBootTime = GetLastBootTimeUTC(windowsServer);

                // Both times are UTC, so the difference is the real uptime, which is then floored
                // and formatted by the TimeSpans helpers.
                var readableProductUptime = Floor(DateTime.UtcNow - lastBootTime, 1).ToReadableString(1);

                return new WindowsServerInfo()
                {
                    Version = currentVersion.ToString(),
                    ProductName = productName.ToString(),
                    InstallDate = readableInstallDate.ToUniversalTime(),
                    Uptime = readableProductUptime,
                };
            }
        }

        /// <summary>
        /// Reads date from Windows Registry and convert to Readable date
        /// </summary>
        /// <param name="objValue">The unconverted version</param>
        /// <returns>Readable DateTime version</returns>
        private static DateTime HumanReadableInstallDateFormat(object objValue)
        {
            // The Unix epoch in UTC.
            DateTime dt = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Going through the string accepts either a numeric or a text registry value; a
            // non-numeric value throws FormatException. For example, 86400 gives the epoch plus
            // exactly one day.
            long seconds = Convert.ToInt64(objValue.ToString());

            return dt.AddSeconds(seconds);
        }

        /// <summary>
        /// Returns two fixed actions, both using GET, that share the same defaultFields list
        /// instance; their GUIDs are constant so each action keeps the same identity on every call.
        /// </summary>
        internal static IEnumerable<Action> GetActions(List<Field> defaultFields)
        {
            return new List<Action>()
            {
                new Action
                {
                    ActionId = Guid.Parse("630037BC-91FA-455C-AD54-83DF67C669D9"),
                    Name = "Details",
                    DisplayName = "Details",
                    Description = "Show Windows Server details",
                    Method= "GET",
                    Fields = defaultFields
                },
                new Action
                {
                    ActionId = Guid.Parse("8C31920D-6FD8-4CB7-881E-AA6867184A2D"),
                    Name = "Edit",
                    DisplayName = "Edit thresholds",
                    Description = "Edit the Windows Server configuration",
                    Method= "GET",
                    Fields = defaultFields
                }};
        }

        /// <summary>
        /// Show Windows Server detail info from the Agent.
        /// </summary>
        internal static IEnumerable<Item> WindowsServerDetails(GroupConfiguration group, WindowsServerEntry windowsServer)
        {
            // A null group throws a plain Exception; windowsServer itself is not checked here.
            if (group != null)
            {
                var current = MemoryHelper.GetCurrentForSettings(windowsServer.MemoryUsage);

                // The count of ignored disks comes back as an out value and feeds diskIgnored and
                // hasDiskErrors below.
                var diskUsage = DiskHelper.GetCurrentForSettings(windowsServer.DisksUsage, group, out int numberOfIgnoredDisks);

                // The count of ignored networks feeds networkIgnored and hasNetworkErrors below.
                var networkUsage = NetworkHelper.GetCurrentForSettings(windowsServer.NetworkUsage, group, windowsServer, out int numberOfIgnoredNetworks);

                return new List<Item>
                {
                    new()
                    {
                        // Anonymous object whose property names become the data keys. Unnamed
                        // members take their source names (Name, Address, Description,
                        // ProcessorDetails). hostname falls back to Name when HostName is null.
                        // groupIsMultiple is true only for two or more servers. windowsInformation
                        // makes live registry and WMI calls, and unlike
                        // TryGetWindowsNameAndVersion, their exceptions propagate from here.
                        Data = new
                        {
                            groupName = group.Name,
                            groupDescription = group.Description,
                            groupIsMultiple = group.Servers.Count > 1,
                            server = windowsServer.Name,
                            hostname = windowsServer.HostName ?? windowsServer.Name,
                            type = "Windows Server",
                            windowsServer.Name,
                            windowsServer.Address,
                            windowsServer.Description,
                            restartDurationInSeconds = group.RestartDuration,
                            memoryOk = current,
                            showMemoryOk = group.FreeMemory.EvaluationType != default,
                            diskOk = diskUsage,
                            diskIgnored = numberOfIgnoredDisks,
                            hasDiskErrors = numberOfIgnoredDisks > 0,
                            networkOk = networkUsage,
                            networkIgnored = numberOfIgnoredNetworks,
                            hasNetworkErrors = numberOfIgnoredNetworks > 0,
                            windowsServer.ProcessorDetails,
                            tooltip = group.CpuUsageLimitOverall.Enabled,
                            windowsInformation = GetWindowsServerInformation(windowsServer.Address, windowsServer),
                            restartServerEnabled = group.EnabledRestartServer,
                            uptimeWarningTimeSpan = group.UptimeWarningTimeSpan,
                            uptimeErrorTimeSpan = group.UptimeErrorTimeSpan
                        }
                    }
                };
            }
            else
            {
                throw new Exception("Windows Server should not be null.");
            }
        }

        /// <summary>
        /// Returns as soon as the background tasks are queued, without waiting. Each
        /// Win32_OperatingSystem instance gets its own task, and exceptions inside those tasks are
        /// not observed by the caller.
        /// </summary>
        internal static void RestartServer(GroupConfiguration group, WindowsServerEntry windowsServer)
        {
            var options = new ConnectionOptions
            {
                EnablePrivileges = true,
            };

            GetWin32_OperatingSystem(windowsServer, options, out ManagementScope scope, out ObjectQuery query);

            using (var win32Os = new ManagementObjectSearcher(scope, query))
            using (var collection = win32Os.Get())
            {
                foreach (var item in collection.Cast<ManagementObject>())
                {
                    // The queued task calls InvokeMethod on item after the delay, so item is
                    // disposed inside that task once the reboot call has run.
                    {
                        // log4net's NDC stack is per thread, so the caller's context is captured
                        // here and pushed again inside the task so the background work logs under
                        // it.
                        var ndcContext = NdcScope.Capture();

                        Task.Run(async () =>
                        {
                            using (NDC.Push(ndcContext))
                            using (item)
                            {
                                // RestartDuration is in seconds, so 30 becomes 30000 ms. Values
                                // above 2,147,483 overflow the int multiplication, and a negative
                                // result other than -1 makes Task.Delay throw inside the task.
                                await Task.Delay(group.RestartDuration * 1000).ConfigureAwait(false);
                                // Calls the WMI Reboot method with no arguments on the remote
                                // operating system instance.
                                item.InvokeMethod("Reboot", null);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Gets scope and query for calling WIN32_OperatingSystem.
        /// </summary>
        /// <param name="windowsServer">Windows Server entry containing address</param>
        /// <param name="options">Connection options</param>
        /// <param name="scope">Output scope</param>
        /// <param name="query">Output query</param>
        internal static void GetWin32_OperatingSystem(WindowsServerEntry windowsServer, ConnectionOptions options, out ManagementScope scope, out ObjectQuery query)
        {
            // Security validation: Use secure WMI connection string construction
            string wmiConnectionString;
            try
            {
                // Builds the connection string for the root\CIMV2 namespace on the server's
                // address; a validation failure is logged and rethrown as
                // InvalidOperationException.
                wmiConnectionString = SecurityValidationHelper.ConstructSecureWmiConnectionString(windowsServer.Address, @"root\CIMV2", nameof(windowsServer.Address));
            }
            catch (ArgumentException ex)
            {
                _log.Error($"Security validation failed for WMI connection", ex);
                throw new InvalidOperationException($"WMI connection denied for security reasons: {ex.Message}", ex);
            }

            scope = new ManagementScope(wmiConnectionString, options);
            // Connecting here means connection or credential failures surface from this method, so
            // both callers receive an already connected scope.
            scope.Connect();

            // Selects every property; GetLastBootTimeUTC reads LastBootUpTime, and RestartServer
            // invokes Reboot on each returned object.
            query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
        }
    }
}

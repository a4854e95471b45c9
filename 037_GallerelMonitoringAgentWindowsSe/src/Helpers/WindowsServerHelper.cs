/*
 * Reads a remote Windows server's operating-system facts, builds its details view data, and
 * schedules a reboot. Product name, version and install date come from the remote registry, read
 * while impersonating the server's account. Last boot time and the reboot go through WMI's
 * Win32_OperatingSystem class, reached through GetWin32_OperatingSystem, which connects the scope
 * and builds the query for both callers. GetWindowsServerInformation combines the registry values
 * with the boot time into a WindowsServerInfo, which feeds both the text summary and the details
 * item. RestartServer returns as soon as the reboot is queued on a background task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using ORMi;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.MonitoringAgent.WindowsServer.IIS;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;
using WindowsServerInfo = Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels.WindowsServerInfo;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    internal static class WindowsServerHelper
    {
        /// <summary>
        /// Logger shared by every method here; it records validation failures, failed reads and
        /// failed reboots.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(nameof(WindowsServerHelper));

        /// <summary>
        /// Queries Win32_OperatingSystem over the server's own credentials and returns its
        /// LastBootUpTime as UTC.
        /// </summary>
        public static DateTime GetLastBootTimeUTC(WindowsServerEntry server)
        {
            var options = new ConnectionOptions
            {
                EnablePrivileges = true
            };

            // Connects the scope before returning, so an unreachable server or a rejected address
            // throws here, before any query runs.
            GetWin32_OperatingSystem(server, options, out ManagementScope scope, out ObjectQuery query);

            // Stays DateTime.MinValue when the query returns no objects.
            var lastBootUTC = DateTime.MinValue;

            using ( var searcher = new ManagementObjectSearcher(scope, query) )
            { 
                using ( var queryCollection = searcher.Get() ) 
                { 
                    // Each returned object overwrites lastBootUTC, so if several come back the
                    // last one wins.
                    foreach ( var managementObject in queryCollection.Cast<ManagementObject>() )
                    { 
                        using ( managementObject )
                        { 
                            lastBootUTC = ManagementDateTimeConverter.ToDateTime(managementObject["LastBootUpTime"].ToString());
                        } 
                    } 
                } 
            }

            return lastBootUTC.ToUniversalTime();
        }

        /// <summary>
        /// Gets the Windows name and version of the specified windows server.
        /// </summary>
        /// <param name="dnsName">The DNS name of the server.</param>
        /// <param name="windowsServer">The windows server.</param>
        /// <returns></returns>
        internal static string TryGetWindowsNameAndVersion(string dnsName, WindowsServerEntry windowsServer)
        {
            // Any exception from validation, the registry read or the WMI boot-time query ends in
            // the fallback text below instead of reaching the caller.
            try
            {
                var windowsServerInfo = GetWindowsServerInformation(dnsName, windowsServer);

                // The install date is printed with DateTime's default formatting after being
                // converted to UTC.
                return $"Windows: {windowsServerInfo.ProductName}\r\nVersion: {windowsServerInfo.Version} \r\n Install date: {windowsServerInfo.InstallDate}";
            }
            catch (Exception exception)
            { 
                _log.Error($"Could not get Windows name and Version for Server '{dnsName}' (HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion)", exception);
                // The fallback has no install date line.
                return string.Format("Windows: Unknown\r\nVersion: Could not read the Windows version");
            }
        }

        /// <summary>
        /// Steps run in order: validate the address, validate the registry path, read the registry
        /// under impersonation, convert the install date, then query the boot time over WMI. A
        /// failed validation raises InvalidOperationException before any remote call is made.
        /// </summary>
        private static WindowsServerInfo GetWindowsServerInformation(string dnsName, WindowsServerEntry windowsServer)
        {
            // Security validation
            try
            {
                // The value returned by validation replaces dnsName and is the host opened in the
                // remote registry call.
                dnsName = SecurityValidationHelper.ValidateServerAddress(dnsName, nameof(dnsName));
            }
            catch (ArgumentException argEx)
            {
                _log.Error($"Security validation failed for DNS name '{dnsName}'", argEx);
                // Wrapping as InvalidOperationException keeps the original ArgumentException as
                // the inner exception for the log.
                throw new InvalidOperationException($"Invalid DNS name for security reasons: {argEx.Message}", argEx);
            }

            var registryPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            
            // Validate registry path
            try
            {
                registryPath = SecurityValidationHelper.ValidateRegistryPath(registryPath, nameof(registryPath));
            }
            catch (ArgumentException argEx)
            {
                _log.Error($"Security validation failed for registry path '{registryPath}'", argEx);
                throw new InvalidOperationException($"Registry access denied for security reasons: {argEx.Message}", argEx);
            }

            // The registry values are returned as plain objects from the impersonated delegate,
            // and all conversion happens after impersonation ends.
            var (version, productName, installDate) = ServerAccount.RunAsNetworkUser(windowsServer.GetAccount(), () =>
            {
                // Registry read must be done with account impersonation to authenticate against remote server.

                using RegistryKey localKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, dnsName);
                using RegistryKey key = localKey.OpenSubKey(registryPath);

                var version = key.GetValue(@"CurrentVersion");
                var productName = key.GetValue(@"ProductName");

                // InstallDate holds seconds since the Unix epoch; HumanReadableInstallDateFormat
                // turns it into a UTC DateTime.
                var installdate = key.GetValue("InstallDate");

                return (version, productName, installdate);
            });

            // A missing InstallDate value throws here, because ToString is called on null.
            var humanDateTime = HumanReadableInstallDateFormat(installDate);

            // Boot time comes from windowsServer.Address, not from dnsName, so the two reads can
            // reach different hosts if the values differ.
            var lastBootUTC = WindowsServerHelper.GetLastBootTimeUTC(windowsServer);

            // Uptime is now minus last boot, for example 3 days 5 hours. The difference is passed
            // through TimeSpans.Floor and then formatted with at most one part.
            var uptime = TimeSpans.ToReadableString(TimeSpans.Floor(DateTime.UtcNow - lastBootUTC, 1), DoubleTimeSpanValuesToShow: 1);

            // A missing CurrentVersion or ProductName value throws a NullReferenceException on
            // ToString.
            return new WindowsServerInfo
            {
                Version = version.ToString(),
                ProductName = productName.ToString(),
                InstallDate = humanDateTime.Kind != DateTimeKind.Utc ? humanDateTime.ToUniversalTime() : humanDateTime,
                Uptime = uptime
            };
        }

        /// <summary>
        /// Adds the stored seconds to 1970-01-01 UTC. For example, 86400 gives 1970-01-02 00:00
        /// UTC, and the Kind of the result is Utc.
        /// </summary>
        private static DateTime HumanReadableInstallDateFormat(object objValue)
        {
            var startDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Value is in seconds since the Unix epoch
            var secondsSinceEpoch = Convert.ToInt64(objValue.ToString());

            return startDate.AddSeconds(secondsSinceEpoch);
        }

        /// <summary>
        /// Get Actions for Windows Server
        /// </summary>
        /// <param name="defaultFields">Default fields to display in GetFeedFields and GetFormFields (Form for Windows Server).</param>
        /// <returns></returns>
        internal static IEnumerable<Action> GetActions(List<Gallerel.Libraries.Models.Generic.Mustache.Fields.Field> defaultFields)
        { 
            // Both actions use GET and share the same defaultFields list instance. Their ActionIds
            // are fixed literals, so every call returns the same ids.
            return new List<Action>
            {
                new Action
                {
                    ActionId = Guid.Parse("630037BC-91FA-455C-AD54-83DF67C669D9"),
                    Name = "Details",
                    DisplayName = "Details",
                    Description = "Show Windows Server details",
                    Method = "GET",
                    Fields = defaultFields
                },
                new Action
                {
                    ActionId = Guid.Parse("8C31920D-6FD8-4CB7-881E-AA6867184A2D"),
                    Name = "Edit",
                    DisplayName = "Edit thresholds",
                    Description = "Edit the Windows Server configuration",
                    Method = "GET",
                    Fields = defaultFields
                }
            };
        }

        /// <summary>
        /// Get Windows Server Details
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="windowsServer">The windows server.</param>
        /// <returns></returns>
        /// <exception cref="Exception">Windows Server should not be null.</exception>
        internal static IEnumerable<Item> WindowsServerDetails(GroupConfiguration group, WindowsServerEntry windowsServer)
        {
            // Only group is checked for null; windowsServer is dereferenced further down without a
            // check.
            if (group == null)
                throw new Exception("Windows Server should not be null.");

            return new List<Item>
            {
                new Item
                {
                    // The anonymous object becomes the item's Data, and its property names are the
                    // keys the details view reads.
                    Data = new
                    {
                        Server = new
                        {
                            GroupName = group.Name,
                            GroupDescription = group.Description,
                            MultipleServersInGroup = group.Servers.Count > 1,
                            Name = windowsServer.Name,
                            ServerName = windowsServer.HostName ?? windowsServer.Name,
                            CategoryName = "Windows Server",
                            ApplicationName = windowsServer.Name,
                            Address = windowsServer.Address,
                            ServerDescription = windowsServer.Description,
                            RestartDuration = group.RestartDuration,
                            Memory = MemoryHelper.GetCurrentForSettings(windowsServer.MemoryUsage),
                            MemoryEnabled = group.FreeMemory.EvaluationType != default,
                            Disks = DiskHelper.GetCurrentForSettings(windowsServer.DisksUsage, group, out int diskOverrideCount),
                            DiskCount = diskOverrideCount,
                            DiskEnabled = diskOverrideCount > 0,
                            Networks = NetworkHelper.GetCurrentForSettings(windowsServer.NetworkUsage, group, windowsServer, out int networkOverrideCount),
                            NetworkCount = networkOverrideCount,
                            NetworkEnabled = networkOverrideCount > 0,
                            CpuInfo = windowsServer.ProcessorDetails,
                            CPUEnabled = group.CpuUsageLimitOverall.Enabled,
                            WindowsServerInfo = WindowsServerHelper.GetWindowsServerInformation(windowsServer.Address, windowsServer),
                            EnabledRestartServer = group.EnabledRestartServer,
                            UptimeWarningTimeSpan = group.UptimeWarningTimeSpan,
                            UptimeErrorTimeSpan = group.UptimeErrorTimeSpan
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Finds the server's Win32_OperatingSystem object, then schedules a background task that
        /// waits RestartDuration seconds and invokes Reboot on it. Returns without waiting for the
        /// reboot.
        /// </summary>
        internal static void RestartServer(GroupConfiguration group, WindowsServerEntry windowsServer)
        {
            var options = new ConnectionOptions
            {
                EnablePrivileges = true
            };

            GetWin32_OperatingSystem(windowsServer, options, out ManagementScope scope, out ObjectQuery query);

            using ( var searcher = new ManagementObjectSearcher(scope, query) )
            {
                using ( var queryCollection = searcher.Get() )
                {
                    foreach ( var managementObject in queryCollection.Cast<ManagementObject>() )
                    {
                            using ( managementObject )
                            {
                                // Only the path string is kept, because managementObject is
                                // disposed when the using block ends, before the task runs.
                                var objectPath = managementObject.Path?.Path;
                                if ( string.IsNullOrWhiteSpace(objectPath) )
                                { 
                                    _log.WarnFormat("Could not determine WMI object path for reboot target on server '{0}' ({1}); skipping reboot invocation", windowsServer.Name, windowsServer.Address);
                                    continue;
                                }

                                // Capture the NDC token before crossing the thread boundary.
                                var ndcContext = NdcScope.Capture();

                                // Fire-and-forget: the task is discarded, so its outcome is seen
                                // only through the log in the catch block.
                                _ = Task.Run(async () =>
                                {
                                    // Restore the NDC token captured on the calling thread.
                                    using ( log4net.NDC.Push(ndcContext) )
                                    { 
                                        try
                                        {
                                            // RestartDuration is in seconds. For example, 30 gives
                                            // a 30000 ms delay.
                                            await Task.Delay(group.RestartDuration * 1000).ConfigureAwait(false);

                                            // A new scope is built from the original path and the
                                            // same options object, so the task does not use the
                                            // searcher's scope after it has been disposed.
                                            var rebootScope = new ManagementScope(scope.Path.Path, options);
                                            rebootScope.Connect();

                                            // Binds to the operating-system instance by the path
                                            // captured earlier.
                                            using var restartToRun = new ManagementObject(rebootScope, new ManagementPath(objectPath), null);
                                            // Reboot is invoked with no input parameters.
                                            restartToRun.InvokeMethod("Reboot", null);
                                        }
                                        catch ( Exception exception )
                                        {
                                            // Any failure during the delay, connect or invocation
                                            // is only logged, with the NDC context restored from
                                            // the calling thread.
                                            _log.Error($"Failed to restart server '{windowsServer.Name}' at '{windowsServer.Address}'", exception);
                                        }
                                    } // end NDC scope
                                });
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the account's user name and password when an account is given; otherwise connects
        /// without explicit credentials. Both cases use the default authentication level.
        /// </summary>
        internal static WMIHelper CreateWmiHelper(string wmiNamespace, string address, ServerAccount account)
        {
            if ( account != null )
            { 
                return new WMIHelper(wmiNamespace, address, account.UserName, account.Password,
                    AuthenticationLevel.Default);
            }

            return new WMIHelper(wmiNamespace, address, AuthenticationLevel.Default);
        }

        /// <summary>
        /// Shared setup for the WMI reads and reboot. Callers reuse the same options object
        /// afterwards, as RestartServer does for its reboot scope.
        /// </summary>
        internal static void GetWin32_OperatingSystem(WindowsServerEntry windowsServer, ConnectionOptions options,
            out ManagementScope scope, out ObjectQuery query)
        {
            // The server's account and the caller's options go to ConnectionOptionsFor before the
            // scope is created from those options.
            ServerAccount.ConnectionOptionsFor(windowsServer.GetAccount(), options);

            string ManagementScopePath;
            try 
            {
                // The connection string is built from the address for the root\CimV2 namespace; an
                // ArgumentException from validation becomes InvalidOperationException below.
                ManagementScopePath = SecurityValidationHelper.ConstructSecureWmiConnectionString(windowsServer.Address, "root\\CimV2", nameof(windowsServer.Address));
            }
            catch (ArgumentException argEx)
            { 
                _log.Error("Security validation failed for WMI connection", argEx);
                throw new InvalidOperationException($"WMI connection denied for security reasons: {argEx.Message}", argEx);
            }

            scope = new ManagementScope(ManagementScopePath, options);
            // Connecting here makes connection and credential errors surface in this method, not
            // later in the searcher.
            scope.Connect();

            // Selects every property of every Win32_OperatingSystem instance; callers read
            // LastBootUpTime or the object path from the results.
            query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
        }
    }
}

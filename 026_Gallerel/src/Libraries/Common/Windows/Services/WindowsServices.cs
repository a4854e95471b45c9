/*
 * Reads and controls services on a local or remote machine through two routes: ServiceController
 * for existence, status, dependency trees, start and stop, and the WMI Win32_Service class for
 * details, full listings and startup-type changes. The WMI methods always follow one order: the
 * service name goes through SanitizeWmiQueryValue before it is joined into the WQL text, the host
 * goes through SecurityValidationHelper to build the \\host\root\cimv2 path, and then a scope is
 * connected and searched. Get and GetAll share CreateWindowsServiceDetails to turn each result row
 * into a model. Only ChangeStartupType accepts alternate credentials; the other methods run as the
 * current identity. Start and Stop report every failure as false, while the WMI methods throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Windows.Services;
using Gallerel.MonitoringAgent.WindowsServer.IIS;
using Gallerel.MonitoringAgent.WindowsServer.IIS.Helpers;

namespace Gallerel.Libraries.Common.Windows.Services
{
    /// <summary>
    /// Helper class for managing Windows Services.
    /// </summary>
    public static class WindowsServices
    {
        /// <summary>
        /// Name of the Win32_Service property that CreateWindowsServiceDetails reads, and also the
        /// parameter name that ChangeStartMode takes, so reading and writing the startup type share
        /// one spelling.
        /// </summary>
        private const string WMI_PROPERTY_START_MODE = "StartMode";

        /// <summary>
        /// Checks if the specified service exists.
        /// </summary>
        /// <param name="name">The name of the service to check.</param>
        /// <param name="machine">The name of the machine where the service is located.</param>
        /// <returns>True if the service exists, false otherwise.</returns>
        public static bool ServiceExists(string name, string machine)
        {
            // Enumerates every service on the machine and compares ServiceName with ordinal,
            // case-sensitive equality, so a name that differs from the installed one only in
            // letter case returns false; display names are never matched.
            return ServiceController.GetServices(machine).Any(sc => sc.ServiceName == name);
        }

        /// <summary>
        /// Gets the status of the specified service.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="machine">The name of the machine where the service is located.</param>
        /// <returns>The status of the service.</returns>
        public static ServiceControllerStatus GetServiceStatus(string serviceName, string machine)
        {
            // A new controller is created and disposed on each call, so Status is fetched on this
            // access rather than reused from an earlier one; an unknown service or unreachable
            // machine surfaces as an exception from the Status read, not as a status value.
            using (var sc = new ServiceController(serviceName, machine))
            {
                return sc.Status;
            }
        }

        /// <summary>
        /// Gets the services that the specified service depends on.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="machine">The name of the machine where the service is located.</param>
        /// <returns>A list of services that the specified service depends on.</returns>
        public static List<WindowsServiceDependency> GetServicesDependedOn(string serviceName, string machine)
        {
            using (var sc = new ServiceController(serviceName, machine))
            {
                // The controller is disposed only after the whole tree has been built, because the
                // recursive overload reads its ServicesDependedOn throughout the call.
                return GetServicesDependedOn(sc);
            }
        }

        /// <summary>
        /// Gets the services that depend on the specified service.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="machine">The name of the machine where the service is located.</param>
        /// <returns>A list of services that depend on the specified service.</returns>
        public static List<WindowsServiceDependency> GetDependentServices(string serviceName, string machine)
        {
            using (var sc = new ServiceController(serviceName, machine))
            {
                return GetDependentServices(sc);
            }
        }

        /// <summary>
        /// Recursively gets the services that the specified service depends on.
        /// </summary>
        /// <param name="sc">The service controller object.</param>
        /// <returns>A list of services that the specified service depends on.</returns>
        internal static List<WindowsServiceDependency> GetServicesDependedOn(ServiceController sc)
        {
            // Ends the recursion: a service with no prerequisites yields an empty list rather than
            // null, so every node's WindowsServiceDependencies is always non-null.
            if (sc.ServicesDependedOn == null || !sc.ServicesDependedOn.Any())
                return new List<WindowsServiceDependency>();

            var wsds = new List<WindowsServiceDependency>();

            foreach (var servicesDependedOn in sc.ServicesDependedOn)
            {
                var wsd = new WindowsServiceDependency
                {
                    DisplayName = servicesDependedOn.DisplayName,
                    ServiceName = servicesDependedOn.ServiceName
                };

                wsds.Add(wsd);
                // The node is added before its own subtree is filled in by recursing on the child
                // controller, so a service reached by two paths appears, with its full subtree,
                // under both. Example: if A needs B and C, and B needs C, C is listed once
                // directly under A and once under B.
                wsd.WindowsServiceDependencies = GetServicesDependedOn(servicesDependedOn);
            }

            return wsds;
        }

        /// <summary>
        /// Recursively gets the services that depend on the specified service.
        /// </summary>
        /// <param name="sc">The service controller object.</param>
        /// <returns>A list of services that depend on the specified service.</returns>
        internal static List<WindowsServiceDependency> GetDependentServices(ServiceController sc)
        {
            // Mirror of the recursion above, walking DependentServices instead; a service nothing
            // depends on yields an empty list, so leaves never carry null.
            if (sc.DependentServices == null || !sc.DependentServices.Any())
                return new List<WindowsServiceDependency>();

            var wsds = new List<WindowsServiceDependency>();

            foreach (var dependantService in sc.DependentServices)
            {
                var wsd = new WindowsServiceDependency
                {
                    DisplayName = dependantService.DisplayName,
                    ServiceName = dependantService.ServiceName
                };

                wsds.Add(wsd);
                // Recursing on each dependent adds the dependents of that dependent, one nesting
                // level per step, so the tree holds every service further down the chain.
                wsd.WindowsServiceDependencies = GetDependentServices(dependantService);
            }

            return wsds;
        }

        /// <summary>
        /// Gets the details of the specified service.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="hostName">The name of the host where the service is located.</param>
        /// <returns>The details of the service.</returns>
        public static WindowsServiceDetails Get(string serviceName, string hostName)
        {
            // SECURITY: Sanitize serviceName to prevent WMI injection attacks
            var sanitizedServiceName = SanitizeWmiQueryValue(serviceName);

            // SanitizeWmiQueryValue returns the empty string only for null or blank input, so this
            // branch rejects missing names; suspicious or over-long values never reach here,
            // because the sanitizer throws SecurityException or ArgumentException itself and Get
            // does not catch them.
            if (string.IsNullOrEmpty(sanitizedServiceName))
            {
                throw new ArgumentException($"Invalid or dangerous service name detected: '{serviceName}' - operation blocked for security");
            }

            // The name is joined into the WQL text only after its single quotes have been escaped,
            // and it is matched against Name, not DisplayName. Example: MyService gives Select *
            // from Win32_Service WHERE name = 'MyService'.
            var wmiQuery = "Select * from Win32_Service WHERE name = '" + sanitizedServiceName + "'";
            var wmiQueryObject = new ObjectQuery(wmiQuery);

            // SECURITY: Validate hostName and construct secure WMI connection using security-focused validation helper
            string wmiConnectionString;
            try
            {
                // Builds \\host\root\cimv2 from the trimmed, checked host; an ArgumentException
                // from the host or namespace checks is rethrown as InvalidOperationException with
                // the original as InnerException, so callers see one exception type for a refused
                // connection.
                wmiConnectionString = SecurityValidationHelper
                    .ConstructSecureWmiConnectionString(hostName, @"root\cimv2", nameof(hostName));
            }
            catch (ArgumentException ex)
            {
                // Convert to InvalidOperationException for consistent error handling in this context
                throw new InvalidOperationException($"WMI connection denied for security reasons: {ex.Message}", ex);
            }

            var wmiManager = new ManagementScope(wmiConnectionString);
            // Connect is called explicitly with no credentials, so an unreachable host or denied
            // access fails here under the current identity, before any query runs.
            wmiManager.Connect();

            ManagementObjectSearcher wmiSearcher = null;
            try
            {
                wmiSearcher = new ManagementObjectSearcher(wmiManager, wmiQueryObject);

                using (var wmiCollection = wmiSearcher.Get())
                {

                    // Only the first row is converted; any further rows are ignored.
                    var wmiServiceObject = wmiCollection.Cast<ManagementObject>().FirstOrDefault();

                    if (wmiServiceObject != null)
                    {
                        using (wmiServiceObject)
                        {
                            // Returning from inside the nested using blocks disposes the row and
                            // then the collection, and only after that does the finally block
                            // dispose the searcher.
                            return CreateWindowsServiceDetails(wmiServiceObject);
                        }
                    }
                }
            }
            finally
            {
                if (wmiSearcher != null)
                {
                    try
                    {
                        // Errors from Dispose are swallowed so they cannot replace the value being
                        // returned or an exception already propagating from the query.
                        wmiSearcher.Dispose();
                    }
                    catch { }
                }
            }

            // Reached only when the query returned no rows: a missing service is reported as
            // InvalidOperationException, never as null, and the message uses the caller's original
            // name and host.
            throw new InvalidOperationException("Not Found. Service: '" + serviceName + "', Windows Server: " + hostName);
        }

        /// <summary>
        /// Gets a list of all services on the specified machine.
        /// </summary>
        /// <param name="machineName">The name of the machine to get the services from.</param>
        /// <returns>A list of WindowsServiceDetails objects representing the services.</returns>
        public static List<WindowsServiceDetails> GetAll(string machineName)
        {
            var wsds = new List<WindowsServiceDetails>();
            // The query text has no WHERE clause and no caller input, so only the machine name
            // needs validating.
            var wmiQueryObject = new ObjectQuery("Select * from Win32_Service");

            // SECURITY: Use security-focused validation helper to validate machineName and construct secure WMI connection
            string wmiConnectionString;
            try
            {
                wmiConnectionString = SecurityValidationHelper
                    .ConstructSecureWmiConnectionString(machineName, @"root\cimv2", nameof(machineName));
            }
            catch (ArgumentException ex)
            {
                // Convert to InvalidOperationException for consistent error handling in this context
                throw new InvalidOperationException($"WMI connection denied for security reasons: {ex.Message}", ex);
            }

            var wmiManager = new ManagementScope(wmiConnectionString);
            wmiManager.Connect();

            ManagementObjectSearcher wmiSearcher = null;
            try
            {
                wmiSearcher = new ManagementObjectSearcher(wmiManager, wmiQueryObject);

                using (var services = wmiSearcher.Get())
                {
                    // Each row is converted and disposed at once, so the list holds plain
                    // WindowsServiceDetails objects and no live WMI objects; a row whose
                    // conversion throws, for example on an unknown State, aborts the whole listing
                    // with that exception.
                    foreach (var m in services.Cast<ManagementObject>())
                    {
                        using (m)
                        {
                            wsds.Add(CreateWindowsServiceDetails(m));
                        }
                    }
                }
            }
            finally
            {
                if (wmiSearcher != null)
                {
                    try
                    {
                        wmiSearcher.Dispose();
                    }
                    catch { }
                }
            }

            // An empty list means the query succeeded but matched no services; connection and
            // query failures throw instead.
            return wsds;
        }

        /// <summary>
        /// Creates an instance of <see cref="WindowsServiceDetails"/> based on the provided <see cref="ManagementObject"/>.
        /// </summary>
        /// <param name="m">The <see cref="ManagementObject"/> representing the Windows service.</param>
        /// <returns>An instance of <see cref="WindowsServiceDetails"/> containing the details of the Windows service.</returns>
        private static WindowsServiceDetails CreateWindowsServiceDetails(ManagementObject m)
        {
            // Name is copied as is and can be null, while the other text properties fall back to
            // empty strings so consumers can use them without null checks.
            var wsd = new WindowsServiceDetails
            {
                ServiceName = (string)m["Name"],
                Description = (string)m["Description"] ?? string.Empty,
                DisplayName = (string)m["DisplayName"] ?? string.Empty,
                PathToExecutable = (string)m["PathName"] ?? string.Empty,
                AccountName = (string)m["StartName"] ?? string.Empty,
            };

            if (!string.IsNullOrWhiteSpace((string)m["State"]))
            {
                // WMI state text is turned into an enum name by removing its spaces and is then
                // parsed case-insensitively. Example: Stop Pending becomes StopPending. A state
                // with no matching WindowsServiceStatus member makes Enum.Parse throw, and a blank
                // state leaves Status at its default.
                wsd.Status = (WindowsServiceStatus)Enum.Parse(typeof(WindowsServiceStatus), ((string)m["State"]).Replace(" ", string.Empty), true);
            }

            var startType = (string)m[WMI_PROPERTY_START_MODE];
            if (string.IsNullOrWhiteSpace(startType) == false)
            {
                // Only Auto, Manual and Disabled are mapped; any other StartMode value, such as
                // Boot or System, and a blank one leave StartupType at its default.
                if (Strings.Compare(startType, "Auto", true))
                {
                    wsd.StartupType = WindowsServiceStartupType.Automatic;
                    try
                    {
                        // DelayedAutoStart is read only for automatic services; if the property
                        // cannot be read or is null, the read or cast throws, the exception is
                        // swallowed and DelayedAutoStart keeps its default.
                        wsd.DelayedAutoStart = (bool)m["DelayedAutoStart"];
                    }
                    catch { }
                }
                else if (Strings.Compare(startType, "Manual", true))
                {
                    wsd.StartupType = WindowsServiceStartupType.Manual;
                }
                else if (Strings.Compare(startType, "Disabled", true))
                {
                    wsd.StartupType = WindowsServiceStartupType.Disabled;
                }
            }

            return wsd;
        }

        /// <summary>
        /// Retrieves all service controllers for the specified machine.
        /// </summary>
        /// <param name="machineName">The name of the machine.</param>
        /// <returns>A list of service controllers.</returns>
        public static List<ServiceController> GetAllServiceControllers(string machineName)
        {
            // Returns every controller undisposed, so the caller owns them and is responsible for
            // disposing each one.
            return ServiceController.GetServices(machineName).ToList();
        }

        /// <summary>
        /// Starts the specified Windows service.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="machineName">The name of the machine where the service is located.</param>
        /// <param name="timeout">The time to wait for the service to start; two minutes when not given.</param>
        public static bool Start(string serviceName, string machineName = "", TimeSpan? timeout = null)
        {
            // Only a null timeout becomes two minutes; an explicit value, including TimeSpan.Zero,
            // is passed through unchanged.
            if (timeout == null)
                timeout = TimeSpan.FromMinutes(2);

            try
            {
                // A blank machineName selects the constructor without a machine, which targets the
                // local computer; otherwise the named machine is used.
                using (var sc = string.IsNullOrWhiteSpace(machineName) ? new ServiceController(serviceName) : new ServiceController(serviceName, machineName))
                {
                    // Refresh makes Status reflect the service manager now rather than a value
                    // cached on the controller.
                    sc.Refresh();
                    // A service that is already running counts as success without a start request
                    // being sent.
                    if (sc.Status == ServiceControllerStatus.Running)
                        return true;

                    // Only a stopped service is started; any other state, such as StartPending or
                    // Paused, skips this block and ends in the final return false.
                    if (sc.Status == ServiceControllerStatus.Stopped)
                    {
                        sc.Start();
                        // WaitForStatus polls until Running and throws
                        // System.ServiceProcess.TimeoutException once the timeout passes, which
                        // the first catch turns into false; the status is then refreshed and
                        // checked once more.
                        sc.WaitForStatus(ServiceControllerStatus.Running, timeout.Value);
                        sc.Refresh();
                        // Controllera att det gick som det skulle.
                        return sc.Status == ServiceControllerStatus.Running;
                    }
                }
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                // Timeouts and every other failure, including a missing service or denied access,
                // all become false, so callers cannot tell the causes apart.
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            // Reached when the service was neither running nor stopped at the time of the check.
            return false;
        }

        /// <summary>
        /// Stops the specified Windows service.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="machineName">The name of the machine where the service is located.</param>
        /// <param name="timeout">The time to wait for the service to stop; two minutes when not given.</param>
        public static bool Stop(string serviceName, string machineName = "", TimeSpan? timeout = null)
        {
            if (timeout == null)
                timeout = TimeSpan.FromMinutes(2);

            try
            {
                using (var sc = string.IsNullOrWhiteSpace(machineName) ? new ServiceController(serviceName) : new ServiceController(serviceName, machineName))
                {
                    // Refresh first so an already stopped service is recognised from its current
                    // state and counts as success.
                    sc.Refresh();
                    if (sc.Status == ServiceControllerStatus.Stopped)
                        return true;

                    // CanStop is read after the refresh; when it is false the method returns
                    // without sending a stop request.
                    if (sc.CanStop == false)
                        return false;

                    sc.Stop();
                    // Waits up to the timeout for Stopped; a timeout throws and is caught as
                    // false, otherwise the refreshed status decides the result.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout.Value);
                    sc.Refresh();
                    //Controllera att det gick som det skulle.
                    return sc.Status == ServiceControllerStatus.Stopped ? true : false;
                }
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                return false;
            }
            catch (Exception)
            {
                // Any other failure, such as a missing service or denied access, is also reported
                // as false.
                return false;
            }
        }

        /// <summary>
        /// Changes the startup type of the specified service on a remote machine.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="machineName">The name of the remote machine.</param>
        /// <param name="startupType">The desired startup type.</param>
        /// <param name="account">The account to connect with, or null to connect as the current identity.</param>
        public static bool ChangeStartupType(string serviceName, string machineName, WindowsServiceStartupType startupType, ServerAccount account = null)
        {
            // SECURITY: Sanitize serviceName to prevent WMI injection attacks
            var sanitizedServiceName = SanitizeWmiQueryValue(serviceName);

            // Same name check as in Get but with IsNullOrWhiteSpace; since the sanitizer trims and
            // returns empty for blank input, both checks reject the same values.
            if (string.IsNullOrWhiteSpace(sanitizedServiceName))
            {
                throw new ArgumentException($"Invalid or dangerous service name detected: '{serviceName}' - operation blocked for security");
            }

            // SECURITY: Validate machineName and construct secure WMI connection using security-focused validation helper
            string wmiConnectionString;
            try
            {
                wmiConnectionString = SecurityValidationHelper
                    .ConstructSecureWmiConnectionString(machineName, @"root\cimv2", nameof(machineName));
            }
            catch (ArgumentException ex)
            {
                // Convert to InvalidOperationException for consistent error handling in this context
                throw new InvalidOperationException($"WMI connection denied for security reasons: {ex.Message}", ex);
            }

            // Unlike the other WMI methods, this scope carries connection options: a null account
            // leaves them without credentials so the current identity is used, otherwise the
            // account's combined DOMAIN\User name and password are supplied.
            var scope = new ManagementScope(wmiConnectionString, ServerAccount.ConnectionOptionsFor(account, null));
            scope.Connect();

            // The escaped name is matched against Name, not DisplayName.
            var query = new ObjectQuery("SELECT * FROM Win32_Service WHERE Name = '" + sanitizedServiceName + "'");

            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                using (var collection = searcher.Get())
                {
                    var wmiService = collection.Cast<ManagementObject>().FirstOrDefault();

                    // A service that does not exist returns false here, whereas Get throws in the
                    // same case.
                    if (wmiService == null)
                        return false;

                    using (wmiService)
                    {
                        using (var wmiMethodParameters = wmiService.GetMethodParameters("ChangeStartMode"))
                        {
                            // The enum is translated to the words written to ChangeStartMode;
                            // CreateWindowsServiceDetails matches Auto when reading, while the
                            // value written here is Automatic. Any other enum value leaves
                            // StartMode unset in the parameters that are passed.
                            if (startupType == WindowsServiceStartupType.Automatic)
                            {
                                wmiMethodParameters[WMI_PROPERTY_START_MODE] = "Automatic";
                            }
                            else if (startupType == WindowsServiceStartupType.Manual)
                            {
                                wmiMethodParameters[WMI_PROPERTY_START_MODE] = "Manual";
                            }
                            else if (startupType == WindowsServiceStartupType.Disabled)
                            {
                                wmiMethodParameters[WMI_PROPERTY_START_MODE] = "Disabled";
                            }

                            using (var wmiResult = wmiService.InvokeMethod("ChangeStartMode", wmiMethodParameters, null))
                            {
                                if (wmiResult != null && Convert.ToUInt32(wmiResult["ReturnValue"]) != 0)
                                    return false;
                            }
                        }
                    }
                }
            }
            // True means a matching service was found and ChangeStartMode was invoked without
            // throwing and reported success.
            return true;
        }

        /// <summary>
        /// Sanitizes a value for use in WMI queries to prevent injection attacks.
        /// Comprehensive protection against WMI injection and dangerous characters.
        /// </summary>
        /// <param name="value">The value to sanitize</param>
        /// <returns>Sanitized value safe for WMI queries</returns>
        /// <exception cref="ArgumentException">Thrown when dangerous content is detected</exception>
        /// <exception cref="System.Security.SecurityException">Thrown when potential security threat detected</exception>
        private static string SanitizeWmiQueryValue(string value)
        {
            // Blank or null input maps to the empty string, which each caller treats as an invalid
            // name and rejects with ArgumentException.
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            // Trimming comes first, so the pattern checks, the quote escaping and the length limit
            // all see the trimmed value; ' MyService ' is queried as MyService.
            var sanitized = value.Trim();

            // SECURITY: Comprehensive attack pattern detection for WMI injection
            var dangerousPatterns = new[]
            {
                // WMI injection patterns
                @"'.*'.*OR",           // ' OR '1'='1'
                @"'.*'.*AND",          // ' AND '1'='1'
                @"'.*'.*UNION",        // ' UNION
                @"'.*'.*SELECT",       // ' SELECT
                @"'.*'.*INSERT",       // ' INSERT
                @"'.*'.*UPDATE",       // ' UPDATE
                @"'.*'.*DELETE",       // ' DELETE
                @"'.*'.*DROP",         // ' DROP
                @"'.*'.*EXEC",         // ' EXEC

                // Command injection through WMI
                @"'.*'.*;",            // Command chaining
                @"'.*'.*--",           // SQL comment
                @"'.*'.*\/\*",         // SQL block comment

                // Shell injection
                @"[;&|`()]",           // Shell metacharacters

                // Control characters and escapes
                @"[\x00-\x1F\x7F-\x9F]" // Control characters
            };

            // Check for injection patterns
            if (dangerousPatterns.Any(pattern => System.Text.RegularExpressions.Regex.IsMatch(sanitized, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
            {
                // Every pattern is tested case-insensitively against the trimmed value, and the
                // first match throws SecurityException. Example: MyService;x is refused because
                // the semicolon is in the metacharacter class, as is any name containing
                // parentheses or a control character such as a tab.
                throw new System.Security.SecurityException($"Potentially dangerous WMI value detected and blocked: '{value}'. " +
                    "This may indicate a WMI injection attack attempt.");
            }

            // Escape single quotes safely for WMI
            sanitized = sanitized.Replace("\\", "\\\\").Replace("'", "\\'");

            // Limit length to prevent buffer overflow and other attacks
            if (sanitized.Length > 255)
            {
                // The 255 limit is checked after quotes are escaped, so each single quote counts
                // twice. Example: a'b passes and becomes a\'b, while a 200-character name
                // containing 60 quotes grows to 260 characters and is refused.
                throw new ArgumentException($"WMI value exceeds maximum length of 255 characters: '{value}' (length: {sanitized.Length}). " +
                    "This may indicate an attack attempt.");
            }

            // Callers place this value between single quotes in their WQL text.
            return sanitized;
        }
    }
}

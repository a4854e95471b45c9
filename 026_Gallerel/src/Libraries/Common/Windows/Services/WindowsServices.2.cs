/*
 * Reads and controls Windows services on the local or a named machine by two routes:
 * ServiceController for existence checks, status, dependency trees, start and stop, and the WMI
 * Win32_Service class for detailed properties and startup-type changes. Get and GetAll build a
 * connection string through SecurityValidationHelper, connect a ManagementScope, run a query, and
 * pass each returned object to CreateWindowsServiceDetails, which maps it into
 * WindowsServiceDetails and disposes it. Get also passes the service name through
 * SanitizeWmiQueryValue before placing it inside the query text. Start and Stop report every
 * failure as false, while Get and GetAll throw on bad input, refused validation or a missing
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.ServiceProcess;

namespace Gallerel.Libraries.Common.Windows.Services
{
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Models.Generic.Windows.Services;
    using Gallerel.MonitoringAgent.WindowsServer.IIS.Helpers;

    public static class WindowsServices
    {
        /// <summary>
        /// Shared by the reader and by ChangeStartupType, so the same WMI property name is used
        /// when reading and when writing the startup mode.
        /// </summary>
        private const string WMI_PROPERTY_START_MODE = "StartMode";

        /// <summary>
        /// ServiceName is compared with ordinal, case-sensitive equality, so 'Spooler' and
        /// 'spooler' differ, and display names are never matched.
        /// </summary>
        public static bool ServiceExists(string name, string machine)
        {
            ServiceController[] scServices;
            scServices = ServiceController.GetServices(machine);

            return scServices.Any(sc => sc.ServiceName == name);
        }

        public static ServiceControllerStatus GetServiceStatus(string serviceName, string machine)
        {
            using (ServiceController sc = new(serviceName, machine))
            {
                return sc.Status;
            }
        }

        /// <summary>
        /// Returns the whole tree of services this one requires, not only the direct ones; each
        /// entry holds its own requirements in WindowsServiceDependencies.
        /// </summary>
        public static List<WindowsServiceDependency> GetServicesDependedOn(string serviceName, string machine)
        {
            using (ServiceController sc = new(serviceName, machine))
            {
                return GetServicesDependedOn(sc);
            }
        }

        public static List<WindowsServiceDependency> GetDependentServices(string serviceName, string machine)
        {
            using (ServiceController sc = new(serviceName, machine))
            {
                return GetDependentServices(sc);
            }
        }

        internal static List<WindowsServiceDependency> GetServicesDependedOn(ServiceController sc)
        {
            // A null or empty array ends the recursion with an empty list rather than null, so
            // every leaf entry carries a non-null list.
            if (sc.ServicesDependedOn == null || !sc.ServicesDependedOn.Any())
            {
                return new List<WindowsServiceDependency>();
            }

            List<WindowsServiceDependency> result = new List<WindowsServiceDependency>();

            foreach (ServiceController service in sc.ServicesDependedOn)
            {
                WindowsServiceDependency windowsServiceDependencie = new WindowsServiceDependency
                {
                    DisplayName = service.DisplayName,
                    ServiceName = service.ServiceName
                };

                // The entry is added before its subtree is filled; the list holds the reference,
                // so the children assigned next still appear in the result.
                result.Add(windowsServiceDependencie);

                // The walk is depth-first: if A requires B and B requires C, A's result holds B
                // and B's WindowsServiceDependencies holds C. A service reached by two paths
                // appears once under each path.
                windowsServiceDependencie.WindowsServiceDependencies = WindowsServices.GetServicesDependedOn(service);
            }

            return result;
        }

        internal static List<WindowsServiceDependency> GetDependentServices(ServiceController sc)
        {
            if (sc.DependentServices == null || !sc.DependentServices.Any())
            {
                return new List<WindowsServiceDependency>();
            }

            List<WindowsServiceDependency> result = new List<WindowsServiceDependency>();

            foreach (ServiceController service in sc.DependentServices)
            {
                WindowsServiceDependency windowsServiceDependencie = new WindowsServiceDependency
                {
                    DisplayName = service.DisplayName,
                    ServiceName = service.ServiceName
                };

                result.Add(windowsServiceDependencie);

                // Same depth-first walk as GetServicesDependedOn, but it follows
                // DependentServices, so the tree lists the services that depend on this one.
                windowsServiceDependencie.WindowsServiceDependencies = WindowsServices.GetDependentServices(service);
            }

            return result;
        }

        public static WindowsServiceDetails Get(string serviceName, string hostName)
        {
            // Comprehensive security validation for service names
            string sanitizedServiceName = WindowsServices.SanitizeWmiQueryValue(serviceName);
            // SanitizeWmiQueryValue returns empty only for null or whitespace; pattern hits and
            // over-length values throw inside it, so only blank names reach this exception.
            if (string.IsNullOrEmpty(sanitizedServiceName))
            {
                throw new ArgumentException($"Invalid or dangerous service name detected: '{serviceName}' - operation blocked for security");
            }

            // The name was escaped beforehand, so O'Brien reaches the query as O\'Brien inside the
            // single quotes.
            ObjectQuery objectQuery = new($"Select * from Win32_Service WHERE name = '{sanitizedServiceName}'");

            string secureConnectionString;
            try
            {
                // SECURITY: Construct secure connection string with comprehensive validation
                secureConnectionString = SecurityValidationHelper.ConstructSecureWmiConnectionString(hostName, "root\\cimv2", "hostName");
            }
            catch (ArgumentException ex)
            {
                // Validation failures become InvalidOperationException, with the original kept as
                // the inner exception; the third argument passed above is only the parameter name
                // used in the helper's messages.
                throw new InvalidOperationException($"WMI connection denied for security reasons: {ex.Message}", ex);
            }

            ManagementScope managementScope = new(secureConnectionString);
            // Connecting explicitly makes an unreachable or refusing host fail here, before the
            // searcher is created.
            managementScope.Connect();

            // I need to explicitly dispose of ManagementObjectSearcher
            using ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(managementScope, objectQuery);
            using ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
            // Only the first matching object is mapped.
            ManagementObject service = managementObjectCollection.Cast<ManagementObject>().FirstOrDefault();

            if (service != null)
            {
                return CreateWindowsServiceDetails(service);
            }

            // A name with no matching Win32_Service row is reported by exception, never by a null
            // return.
            throw new InvalidOperationException($"Not Found. Service: '{serviceName}', Windows Server: {hostName}");
        }

        public static List<WindowsServiceDetails> GetAll(string machineName)
        {
            List<WindowsServiceDetails> result = new List<WindowsServiceDetails>();

            // No user input enters this query text, so no sanitizing is needed here; only the
            // machine name is validated.
            ObjectQuery objectQuery = new("Select * from Win32_Service");

            string secureConnectionString;
            try
            {
                // SECURITY: Construct secure connection string with comprehensive validation
                secureConnectionString = SecurityValidationHelper.ConstructSecureWmiConnectionString(machineName, "root\\cimv2", "machineName");
            }
            catch (ArgumentException ex)
            {
                throw new InvalidOperationException($"WMI connection denied for security reasons: {ex.Message}", ex);
            }

            ManagementScope managementScope = new(secureConnectionString);
            managementScope.Connect();

            // I need to explicitly dispose of ManagementObjectSearcher
            using ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(managementScope, objectQuery);

            // Each object is mapped in turn, so the result holds plain WindowsServiceDetails
            // values that are still readable after the WMI objects are gone.
            foreach (ManagementObject managementObject in managementObjectSearcher.Get().Cast<ManagementObject>())
            {
                using (managementObject)
                {
                    result.Add(CreateWindowsServiceDetails(managementObject));
                }
            }

            return result;
        }

        private static WindowsServiceDetails CreateWindowsServiceDetails(ManagementObject m)
        {
            // Null text properties become empty strings, but ServiceName is cast directly and
            // stays null if WMI supplies none.
            WindowsServiceDetails details = new WindowsServiceDetails
            {
                ServiceName = (string)m["Name"],
                Description = (string)m["Description"] ?? string.Empty,
                DisplayName = (string)m["DisplayName"] ?? string.Empty,
                PathToExecutable = (string)m["PathName"] ?? string.Empty,
                AccountName = (string)m["StartName"] ?? string.Empty
            };


            string winServiceStatusAsString = (string)m["State"];
            if (!string.IsNullOrWhiteSpace(winServiceStatusAsString))
            {
                // WMI states contain spaces, for example 'Start Pending', which becomes
                // 'StartPending' and is parsed case-insensitively; a state with no matching
                // WindowsServiceStatus member makes Enum.Parse throw out of this method.
                details.Status = (WindowsServiceStatus)Enum.Parse(typeof(WindowsServiceStatus), winServiceStatusAsString.Replace(" ", string.Empty), true);
            }

            // Only Auto, Manual and Disabled are mapped; any other StartMode value leaves
            // StartupType at its default.
            string winServiceStartTypeInString = (string)m[WMI_PROPERTY_START_MODE];
            if (!string.IsNullOrWhiteSpace(winServiceStartTypeInString))
            {
                if (Strings.Compare(winServiceStartTypeInString, "Auto", true))
                {
                    details.StartupType = WindowsServiceStartupType.Automatic;

                    // I need to Catch DelayedAutoStart. Could happen if the Operation System does not support.
                    try
                    {
                        // If the property is absent or null, the cast throws, the exception is
                        // swallowed and DelayedAutoStart keeps its default.
                        details.DelayedAutoStart = (bool)m["DelayedAutoStart"];
                    }
                    catch
                    {
                    }
                }
                else if (Strings.Compare(winServiceStartTypeInString, "Manual", true))
                {
                    details.StartupType = WindowsServiceStartupType.Manual;
                }
                else if (Strings.Compare(winServiceStartTypeInString, "Disabled", true))
                {
                    details.StartupType = WindowsServiceStartupType.Disabled;
                }
            }

            // The method disposes the object it was given, so callers must not read m after this
            // call.
            m.Dispose();

            return details;
        }

        public static List<ServiceController> GetAllServiceControllers(string machineName)
        {
            // The controllers are returned undisposed; the caller owns them.
            List<ServiceController> list = ServiceController.GetServices(machineName).ToList();
            return list;
        }

        #region Class methods
        /// <summary>
        /// Starts a Windows service on a computer and waits for it to enter the given status or until the specified timeout period expires.
        /// </summary>
        /// <remarks>Method fails if the Windows service startup type is Disabled.</remarks>
        /// <param name="serviceName"></param>
        /// <param name="machineName"></param>
        /// <param name="timeout">Default 2 minutes.</param>
        /// <returns></returns>
        public static bool Start(string serviceName, string machineName = "", TimeSpan? timeout = default)
        {
            // A null timeout means two minutes; any supplied value, including TimeSpan.Zero, is
            // used as given.
            if (!timeout.HasValue)
            {
                timeout = TimeSpan.FromMinutes(2);
            }

            // I need to try/catch ServiceController.Start.
            try
            {
                using ServiceController serviceController =
                    string.IsNullOrWhiteSpace(machineName) ?
                    new ServiceController(serviceName) :
                    new ServiceController(serviceName, machineName);

                #region Refresh Windows Service Controller Status
                // Refresh makes the status checks below read the service's current state instead
                // of a cached value.
                serviceController.Refresh();
                #endregion

                #region Service OK?
                if (serviceController.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
                #endregion

                #region Try to start a stopped Windows Service and return success or not. Will fail if Windows Service Startup type is Disabled or on any error.
                // Only a Stopped service is started; pending or paused states skip this block and
                // end in the final return false.
                if (serviceController.Status == ServiceControllerStatus.Stopped)
                {
                    serviceController.Start();
                    // WaitForStatus throws System.ServiceProcess.TimeoutException if Running is
                    // not reached within the timeout, which the catch below turns into false.
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout.Value);
                    // Refreshing after the wait makes the comparison read the state actually
                    // reached.
                    serviceController.Refresh();

                    return serviceController.Status == ServiceControllerStatus.Running;
                }
                #endregion
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                // I need to catch timeout exceptions
                return false;
            }
            catch (System.Exception)
            {
                // Every other failure, such as an unknown service name, missing rights or a
                // Disabled startup type, is also reported as false, so callers cannot tell the
                // causes apart.
                return false;
            }

            // Reached when the service was neither Running nor Stopped, for example while a start
            // or stop is pending.
            return false;
        }

        /// <summary>
        /// Stops a Windows service on a computer and waits for it to enter the given status or until the specified timeout period expires.
        /// </summary>
        /// <param name="serviceName">Windows service name.</param>
        /// <param name="machineName"></param>
        /// <param name="timeout">Default 2 minutes.</param>
        /// <returns></returns>
        /// <remarks>A service also fails if it CAN not be stopped.</remarks>
        public static bool Stop(string serviceName, string machineName = "", TimeSpan? timeout = default)
        {
            if (!timeout.HasValue)
            {
                timeout = TimeSpan.FromMinutes(2);
            }

            // I need to try/catch ServiceController.Stop.
            try
            {
                using ServiceController serviceController =
                    string.IsNullOrWhiteSpace(machineName) ?
                    new ServiceController(serviceName) :
                    new ServiceController(serviceName, machineName);

                #region Refresh Windows Service Controller Status
                serviceController.Refresh();
                #endregion

                #region Service is Already Stopped
                if (serviceController.Status == ServiceControllerStatus.Stopped)
                {
                    return true;
                }
                #endregion

                #region Service is CanStop?
                // A service that reports CanStop as false is not asked to stop and the method
                // returns false.
                if (serviceController.CanStop)
                {
                    serviceController.Stop();
                    // A stop that does not finish within the timeout throws and is turned into
                    // false by the catch below.
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout.Value);
                    serviceController.Refresh();
                    return serviceController.Status == ServiceControllerStatus.Stopped;
                }
                #endregion
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                // I need to catch timeout exceptions
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Changes the Windows service startup type.
        /// Supports WindowsServiceStartupType.Automatic, Manual, Disabled.
        /// </summary>
        public static bool ChangeStartupType(string serviceName, string machineName, WindowsServiceStartupType startupType)
        {
            // For machine SRV01 the path is \\SRV01\root\cimv2.
            string path = $"\\\\{machineName}\\root\\cimv2";

            // Backslashes are doubled before quotes are escaped so the backslash added for a quote
            // is not doubled again; a null name becomes an empty name in the object path.
            string escapedServiceName = serviceName?.Replace("\\", "\\\\").Replace("'", "\\'");

            ManagementObject service = new($"{path}", $"Win32_Service.Name='{escapedServiceName}'", null);

            ManagementBaseObject methodParams = service.GetMethodParameters("ChangeStartMode");
            // Any other enum value leaves StartMode unset, and ChangeStartMode is still invoked
            // with that parameter empty.
            if (startupType == WindowsServiceStartupType.Automatic)
            {
                methodParams[WMI_PROPERTY_START_MODE] = "Automatic";
            }
            else if (startupType == WindowsServiceStartupType.Manual)
            {
                methodParams[WMI_PROPERTY_START_MODE] = "Manual";
            }
            else if (startupType == WindowsServiceStartupType.Disabled)
            {
                methodParams[WMI_PROPERTY_START_MODE] = "Disabled";
            }

            // True means the call did not throw and ChangeStartMode returned zero.
            ManagementBaseObject outParams = service.InvokeMethod("ChangeStartMode", methodParams, null);

            // Unlike Start and Stop, exceptions from binding to the service or invoking the method
            // are not caught and reach the caller.
            return outParams != null && Convert.ToUInt32(outParams["ReturnValue"]) == 0;
        }
        #endregion

        /// <summary>
        /// Sanitizes input for use in WMI queries to prevent WMI injection attacks.
        /// </summary>
        /// <param name="value">The value to sanitize.</param>
        /// <returns>Sanitized value safe for WMI queries.</returns>
        private static string SanitizeWmiQueryValue(string value)
        {
            // Blank input yields an empty string, which Get treats as an invalid name.
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            // Trim any leading/trailing whitespace
            string sanitized = value.Trim();

            // Check for dangerous patterns before sanitization to detect attack attempts
            string[] dangerousPatterns = new[]
            {
                @"'.*'.*OR", @"'.*'.*AND", @"'.*'.*UNION", @"'.*'.*SELECT",
                @"'.*'.*INSERT", @"'.*'.*UPDATE", @"'.*'.*DELETE", @"'.*'.*DROP",
                @"'.*'.*EXEC", @"'.*'.*;", @"'.*'.*--", @"'.*'.*\/\*",
                @"[;&|`()]", @"[\x00-\x1F\x7F-\x9F]"
            };

            // If any dangerous pattern is detected, reject the input completely
            if (dangerousPatterns.Any(pattern =>
                System.Text.RegularExpressions.Regex.IsMatch(sanitized, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
            {
                // For example, "a'b'OR" matches the first pattern. Any of ; & | ` ( ) or a
                // control character is also rejected, even without quotes.
                throw new System.Security.SecurityException($"Potentially dangerous WMI value detected and blocked: '{value}'. This may indicate a WMI injection attack attempt.");
            }

            // SECURITY: After pattern check, escape any remaining single quotes to prevent injection
            // Replace single quotes with escaped quotes to prevent WMI query injection
            sanitized = sanitized.Replace("\\", "\\\\").Replace("'", "\\'");

            // SECURITY: Enforce strict length limits
            const int MAX_WMI_VALUE_LENGTH = 255;
            // The length is checked after quote escaping, so a 200-character value with 60 quotes
            // becomes 260 characters and is rejected.
            if (sanitized.Length > MAX_WMI_VALUE_LENGTH)
            {
                // This is an ArgumentException, while pattern hits raise SecurityException, so
                // callers of Get can see either type for a rejected name.
                throw new ArgumentException($"WMI value exceeds maximum length of {MAX_WMI_VALUE_LENGTH} characters: '{value}' (length: {sanitized.Length}). This may indicate an attack attempt.");
            }

            // The result is the trimmed input with each backslash doubled and then each quote
            // escaped, so a\b'c becomes a\\b\'c; escaping quotes first would double the backslash
            // added for the quote.
            return sanitized;
        }
    }
}

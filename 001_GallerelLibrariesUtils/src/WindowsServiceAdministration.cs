/*
 * Administers Windows services on the local machine or a named one through three routes. The sc
 * command-line tool creates, reconfigures, describes and deletes services. ServiceController lists
 * services, reads their status, and starts, pauses, continues and stops them. WMI queries on
 * Win32_Service in root\cimv2 read properties and details. The sc changes other than install first
 * call ServiceExists, which lists services through ServiceController and leads to
 * InvalidOperationException when the name is absent. No state is kept between calls: each method
 * opens its own process, controller or WMI scope.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using Gallerel.Libraries.Model.Utils;

namespace Gallerel.Libraries.Utils
{
    public static class WindowsServiceAdministration
    {
        /// <summary>
        /// Member names double as the sc start= keywords through GetStartTypeString; delayed_auto
        /// is the one member whose name must be translated.
        /// </summary>
        public enum StartType
        {
            boot,
            system,
            auto,
            demand,
            disabled,
            delayed_auto
        }

        /// <summary>
        /// Returns true only when sc's combined output contains "SUCCESS". The output parameter
        /// receives the masked command line followed by every stdout line and then every stderr
        /// line.
        /// </summary>
        public static bool InstallService(string serviceName, string binPath, StartType startType, string username, string password, string serverName, out string output)
        {
            var startTypeString = GetStartTypeString(startType);

            // This copy carries the real password and is the one sc actually runs.
            var arguments = $@"\\{serverName} create ""{serviceName}"" displayname= ""{serviceName}"" binpath= ""{binPath}"" start= ""{startTypeString}"" obj= ""{username}"" password= ""{password}""";
            // This copy matches the line above except that the password is replaced by asterisks;
            // only it reaches the trace and the output text.
            var argumentsSafe = $@"\\{serverName} create ""{serviceName}"" displayname= ""{serviceName}"" binpath= ""{binPath}"" start= ""{startTypeString}"" obj= ""{username}"" password= ""*****""";

            Trace.WriteLine($@"Gallerel Install Service: {argumentsSafe}");
            return ExecuteServiceControlCommand(out output, arguments, argumentsSafe);
        }

        /// <summary>
        /// Enum.GetName returns the member name verbatim, so demand becomes "demand".
        /// </summary>
        private static string GetStartTypeString(StartType startType)
        {
            string startTypeString;
            // Without this branch delayed_auto would yield "delayed_auto", but sc expects the
            // hyphenated "delayed-auto".
            if (startType == StartType.delayed_auto)
                startTypeString = @"delayed-auto";
            else
                startTypeString = Enum.GetName(typeof(StartType), startType);
            return startTypeString;
        }

        /// <summary>
        /// Runs sc description without waiting and without capturing output, so the caller learns
        /// nothing about success. Disposing the Process object only releases the handle; it does
        /// not stop sc.
        /// </summary>
        public static void ChangeDescription(string serviceName, string description, string serverName = "")
        {
            if (!ServiceExists(serviceName, serverName))
                throw new InvalidOperationException("Can't update a service that does not exist. Name: " + serviceName + " on Server: " + serverName);

            var arguments = $@"\\{serverName} description ""{serviceName}"" ""{description}""";

            // Process.Start can return null when no new process is created, hence the
            // null-conditional before Dispose.
            Process.Start(new ProcessStartInfo
            {
                FileName = "sc",
                Arguments = arguments
            })?.Dispose();
        }

        /// <summary>
        /// Like ChangeDescription, this issues sc delete and returns at once. The deletion may
        /// still be running, and its result is not reported.
        /// </summary>
        public static void UninstallService(string serviceName, string serverName = "")
        {
            if (!ServiceExists(serviceName, serverName))
                throw new InvalidOperationException("Cannot uninstall a service that does not exist. Name: " + serviceName + " on Server: " + serverName);

            var arguments = $@"\\{serverName} delete ""{serviceName}""";

            // Delete the service.
            Process.Start(new ProcessStartInfo
            {
                FileName = "sc",
                Arguments = arguments
            })?.Dispose();
        }


        /// <summary>
        /// Also resets the display name to the service name. The same string is passed as both real
        /// and masked text because it holds no password.
        /// </summary>
        public static bool ChangePathForService(string serviceName, string binPath, string serverName, out string output)
        {
            if (!ServiceExists(serviceName, serverName))
                throw new InvalidOperationException("Cannot change path for a service that does not exist. Name: " + serviceName + " on Server: " + serverName);

            var arguments = $@"\\{serverName} config ""{serviceName}"" displayname= ""{serviceName}"" binpath= ""{binPath}""";

            return ExecuteServiceControlCommand(out output, arguments, arguments);
        }

        /// <summary>
        /// Checks existence, maps the start type the same way as InstallService and runs sc config.
        /// Success is reported by the same "SUCCESS" search.
        /// </summary>
        public static bool ChangeStartTypeForService(string serviceName, StartType startType, string serverName, out string output)
        {
            if (!ServiceExists(serviceName, serverName))
                throw new InvalidOperationException("Cannot change start type for a service that does not exist. Name: " + serviceName + " on Server: " + serverName);

            var startTypeString = GetStartTypeString(startType);
            var arguments = $@"\\{serverName} config ""{serviceName}"" displayname= ""{serviceName}"" start= ""{startTypeString}""";

            return ExecuteServiceControlCommand(out output, arguments, arguments);
        }

        /// <summary>
        /// The result depends only on the text sc prints; the process exit code is never consulted.
        /// </summary>
        private static bool ExecuteServiceControlCommand(out string output, string arguments, string argumentsSafe)
        {
            using var process = new Process();
            process.StartInfo.FileName = "sc";
            process.StartInfo.Arguments = arguments;
            // Redirecting both streams requires UseShellExecute to be false, which is set below.
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            // CreateNoWindow keeps a console window from appearing for each sc call.
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.Start();

            // The text starts with "sc " and the masked arguments, so callers can log output
            // without exposing the password.
            output = "sc " + argumentsSafe + Environment.NewLine;
            // Stdout is read to its end first, then stderr, so stderr lines always follow the
            // stdout lines in output.
            while (!process.StandardOutput.EndOfStream)
                output += process.StandardOutput.ReadLine() + Environment.NewLine;
            while (!process.StandardError.EndOfStream)
                output += process.StandardError.ReadLine() + Environment.NewLine;

            // Once both streams have ended, this waits for the process itself to exit before the
            // method returns.
            process.WaitForExit();

            // This is a case-sensitive substring test: a line containing "SUCCESS" gives true,
            // while "success" does not.
            return output.Contains("SUCCESS");
        }


        /// <summary>
        /// Returns the first controller whose ServiceName matches exactly with ordinal,
        /// case-sensitive comparison, or null when none matches.
        /// </summary>
        public static ServiceController GetService(string serviceName, string machine = "")
        {
            return GetServices(machine).FirstOrDefault(sc => sc.ServiceName == serviceName);
        }

        /// <summary>
        /// Because == compares ordinally, "myservice" does not match a service named "MyService".
        /// The guarded methods therefore throw for a name that differs only in case.
        /// </summary>
        public static bool ServiceExists(string name, string machine = "")
        {
            return GetServices(machine).Any(sc => sc.ServiceName == name);
        }

        /// <summary>
        /// A null or empty machine selects the local overload; any other value is passed through as
        /// a machine name.
        /// </summary>
        private static ServiceController[] GetServices(string machine)
        {
            return string.IsNullOrEmpty(machine) ? ServiceController.GetServices() : ServiceController.GetServices(machine);
        }

        /// <summary>
        /// Reading Status throws InvalidOperationException when the service cannot be found;
        /// constructing the controller alone does not.
        /// </summary>
        public static ServiceControllerStatus GetServiceStatus(string serviceName, string machine = "")
        {
            if (string.IsNullOrEmpty(machine))
            {
                using (var sc = new ServiceController(serviceName))
                {
                    return sc.Status;
                }
            }
            else
            {
                using (var sc = new ServiceController(serviceName, machine))
                {
                    return sc.Status;
                }
            }
        }

        /// <summary>
        /// Backslashes are doubled first and quotes escaped second, so the backslash added before a
        /// quote is not doubled again. For example, a'b\c becomes a\'b\\c. A null value stays null
        /// through the null-conditional chain.
        /// </summary>
        private static string EscapeWql(string value)
        {
            return value?.Replace(@"\", @"\\").Replace("'", @"\'");
        }

        /// <summary>
        /// Connects to \\machine\root\cimv2, where "." is the local machine. Returns the requested
        /// property of the first matching Win32_Service instance as a string. Both a null property
        /// value and no match yield an empty string.
        /// </summary>
        public static string GetServiceProperty(string property, string serviceName, string machine = ".")
        {
            const string queryString = @"Select * from Win32_Service WHERE name = '{0}'";
            var machineString = string.Format(@"\\{0}\root\cimv2", machine);
            var managementObjectScope = new ManagementScope(machineString);
            managementObjectScope.Connect();

            // The escaped name is placed inside single quotes in the WHERE clause.
            var objectQuery = new ObjectQuery(string.Format(queryString, EscapeWql(serviceName)));
            using (var managementObjectSearcher = new ManagementObjectSearcher(managementObjectScope, objectQuery))
            using (var results = managementObjectSearcher.Get())
            {
                foreach (var result in results.Cast<ManagementObject>())
                {
                    // Returning inside the loop reads only the first match. The enclosing using
                    // blocks dispose the collection and the searcher on the way out.
                    return result[property] == null ? string.Empty : result[property].ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Get Information about all services.
        /// </summary>
        /// <param name="machineName">"." equals localhost</param>
        public static List<ServiceInformation> GetAllServicesInformation(string machineName = ".")
        {
            // One ServiceInformation is added per Win32_Service instance on the machine, in the
            // order WMI returns them.
            var services = new List<ServiceInformation>();
            const string queryString = @"Select * from Win32_Service";
            var machineString = string.Format(@"\\{0}\root\cimv2", machineName);
            var managementObjectScope = new ManagementScope(machineString);
            managementObjectScope.Connect();

            var objectQuery = new ObjectQuery(queryString);
            using (var managementObjectSearcher = new ManagementObjectSearcher(managementObjectScope, objectQuery))
            {
                foreach (var result in managementObjectSearcher.Get().Cast<ManagementObject>())
                {
                    // Name is converted without a null check, while Description, StartMode and
                    // StartName fall back to an empty string when WMI reports null.
                    var serviceInformation = new ServiceInformation
                    {
                        Name = result["Name"].ToString(),
                        Description = result["Description"] == null ? string.Empty : result["Description"].ToString(),
                        StartMode = result["StartMode"] == null ? string.Empty : result["StartMode"].ToString(),
                        StartName = result["StartName"] == null ? string.Empty : result["StartName"].ToString()
                    };
                    services.Add(serviceInformation);
                }
            }

            return services;
        }

        /// <summary>
        /// Get Information about specific service.
        /// </summary>
        /// <param name="serviceName">"Gallerel.Host.BizTalk"</param>
        /// <param name="machineName">"."</param>
        public static ServiceInformation GetServiceInformation(string serviceName, string machineName)
        {
            // Runs the same query as GetServiceProperty but maps the first match to
            // ServiceInformation with the same null handling.
            const string queryString = @"Select * from Win32_Service WHERE name = '{0}'";
            var managementObjectScope = new ManagementScope($@"\\{machineName}\root\cimv2");
            managementObjectScope.Connect();

            var objectQuery = new ObjectQuery(string.Format(queryString, EscapeWql(serviceName)));
            using (var managementObjectSearcher = new ManagementObjectSearcher(managementObjectScope, objectQuery))
            {
                foreach (var result in managementObjectSearcher.Get().Cast<ManagementObject>())
                {
                    return new ServiceInformation
                    {
                        Name = result["Name"].ToString(),
                        Description = result["Description"] == null ? string.Empty : result["Description"].ToString(),
                        StartMode = result["StartMode"] == null ? string.Empty : result["StartMode"].ToString(),
                        StartName = result["StartName"] == null ? string.Empty : result["StartName"].ToString()
                    };
                }
            }

            // Reached only when the query returns no instance; a plain Exception is thrown instead
            // of returning null.
            throw new Exception($@"Service Name '{serviceName}' not found.");
        }

        /// <summary>
        /// Same as GetServices but only return servicename.
        /// </summary>
        public static List<string> GetAllServices()
        {
            // Lists the local machine only and keeps just each ServiceName, discarding the
            // controllers.
            return ServiceController.GetServices().Select(sc => sc.ServiceName).ToList();
        }

        /// <summary>
        /// To get all services installed in computer pass parameter "."
        /// </summary>
        /// <param name="machineName">. for localhost computer</param>
        public static List<ServiceController> GetAllServices(string machineName)
        {
            // machineName is passed straight through; unlike GetServices, an empty string is not
            // mapped to the local machine.
            return ServiceController.GetServices(machineName).ToList();
        }

        /// <summary>
        /// Start a Windows service.
        /// </summary>
        /// <param name="serviceName">Name as it is visible at services.msc</param>
        /// <param name="server">Skip if local server</param>
        /// <returns>true if success</returns>
        public static bool StartService(string serviceName, string server = "")
        {
            // ServiceController treats "." as the local machine, so an empty or null server is
            // normalized to it.
            server = string.IsNullOrEmpty(server) ? "." : server;
            using (var sc = new ServiceController(serviceName, server))
            {
                // Only a Stopped service is started. Any other state, including StartPending or
                // Running, returns false without acting.
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    // The following WaitForStatus has no timeout, so this call blocks until the
                    // service reports Running.
                    sc.Start();
                    // Wait for the service to reach the running status.
                    sc.WaitForStatus(ServiceControllerStatus.Running);

                    // WaitForStatus refreshes the controller, so Status here reflects the state
                    // after the wait.
                    return sc.Status == ServiceControllerStatus.Running;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Pause a Windows service.
        /// </summary>
        /// <param name="name">Name as it is visible at services.msc</param>
        /// <param name="machine">Skip if local server</param>
        /// <returns>true if success</returns>
        public static bool PauseService(string name, string machine = "")
        {
            machine = string.IsNullOrEmpty(machine) ? "." : machine;
            using (var sc = new ServiceController(name, machine))
            {
                // Both conditions must hold. A running service that does not accept pause requests
                // returns false and is left running.
                if (sc.Status == ServiceControllerStatus.Running && sc.CanPauseAndContinue)
                {
                    sc.Pause();
                    // The wait has no timeout, so the call blocks until the service reports
                    // Paused.
                    sc.WaitForStatus(ServiceControllerStatus.Paused);

                    return sc.Status == ServiceControllerStatus.Paused;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Continue a Windows service in paused state.
        /// </summary>
        /// <param name="name">Name as it is visible at services.msc</param>
        /// <param name="machine">Skip if local server</param>
        /// <returns>true if success</returns>
        public static bool ContinueService(string name, string machine = "")
        {
            machine = string.IsNullOrEmpty(machine) ? "." : machine;
            using (var sc = new ServiceController(name, machine))
            {
                // Continue is attempted only from Paused and only when the service accepts pause
                // and continue.
                if (sc.Status == ServiceControllerStatus.Paused && sc.CanPauseAndContinue)
                {
                    sc.Continue();
                    sc.WaitForStatus(ServiceControllerStatus.Running);

                    return sc.Status == ServiceControllerStatus.Running;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Stop a Windows service.
        /// </summary>
        /// <param name="serviceName">Name as it is visible at services.msc</param>
        /// <param name="server">Skip if local server</param>
        /// <returns>true if success</returns>
        public static bool StopService(string serviceName, string server = "")
        {
            server = string.IsNullOrEmpty(server) ? "." : server;
            using (var sc = new ServiceController(serviceName, server))
            {
                // Only CanStop is checked, not the current status, and when it is false the method
                // returns false without acting.
                if (sc.CanStop)
                {
                    // The wait that follows has no timeout, so the call blocks until the service
                    // reports Stopped.
                    sc.Stop();
                    // Wait for the service to reach the stopped status.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);

                    return sc.Status == ServiceControllerStatus.Stopped;
                }
                else
                    return false;
            }
        }
    }
}

using VALRITO.Libraries.Cloned.ORMi;
using log4net;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Query;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// IIS Helper.
    /// </summary>
    public class IISHelper
    {
        private static readonly ILog _log = LogManager.GetLogger("IISHelper");

        internal static void GetApplicationPoolsAndsites(Task<InternetInformationServiceDetails> iisTask, WindowsServerEntry windowsServer, DateTime startTime, out List<IISApplicationPool> appPools, out List<IISWebsite> WebSites, out List<IISWebsite> ftpSites)
        {
            appPools = new List<IISApplicationPool>();
            WebSites = new List<IISWebsite>();
            ftpSites = new List<IISWebsite>();

            if (windowsServer.IIS == null)
            {
                windowsServer.IIS = new IIS();
            }

            try
            {
                windowsServer.IIS.Status = (int)Status.OK;

                var iisTaskTimeout = WorkerItemsHelper.GetTaskTimeoutFromStartTime(startTime, out var timingStatus, out var duration);

                // Wait for task to complete.
                if (!iisTask.Wait(iisTaskTimeout))
                {
                    var ex = new TimeoutException(timingStatus);

                    const string timeoutMessage = "Task did not finish execution within the allotted time. One or more resources are consuming too much time";

                    _log.Error($"Timeout Error. Failed to get details for Application Pools/Sites from IIS server: {windowsServer.Name}. {timeoutMessage}, Elapsed time {duration}'ms'.");

                    const string resourceName = "IIS - Application pool"; // No Category specific for this, use Server default.
                    const string websiteResourceName = "IIS - WebSite";
                    appPools.Add(new IISApplicationPool { Name = resourceName, Exception = ex });
                    WebSites.Add(new IISWebsite { Name = websiteResourceName, Exception = ex });

                    windowsServer.IIS.Status = (int)Status.Error;
                    windowsServer.IIS.LogText = $"Failed to get IIS resources for: {windowsServer.Name}, {timeoutMessage} Elapsed time {duration}'ms'.";

                    return;
                }

                if (iisTask.Exception == null && iisTask.Result.Exception == null)
                {
                    appPools = iisTask.Result.ApplicationPools;
                    WebSites = iisTask.Result.WebSites;
                    ftpSites = WebSites.Where(f => f.IsFTP).ToList();
                }
                else
                {
                    throw iisTask.Exception ?? iisTask.Result.Exception; // This will force the next catch-block.
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to get details about the Application Pools from the IIS Server: {windowsServer.Name}, Address: {windowsServer.Address}", ex);
                windowsServer.IIS.Name = string.Empty;
                windowsServer.IIS.Status = (int)Status.Error;
                windowsServer.IIS.LogText = $"There is a problem to access the IIS service on Server: {ex.Message}";
            }
        }

        /// <summary>
        /// Gets the internet information service performance.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>IISUsage.</returns>
        internal static IISUsage GetIISPerformance(string address)
        {
            // Tasks
            Task<IEnumerable<W3SVC_WebService>> webServices = null;
            Task<IEnumerable<NETCLRExceptions>> cLRExceptions = null;
            Task<IEnumerable<NETCLRMemory>> cLRMemory = null;
            Task<IEnumerable<ASPNETApplications>> aspApplications = null;

            var performance = new IISUsage();

            try
            {
                var wMIHelper = new WMIHelper(@"root\cimv2", address);
                webServices = wMIHelper.QueryAsync<W3SVC_WebService>(@"SELECT Name, BytesReceivedPersec, BytesSentPersec, CurrentConnections FROM Win32_PerfFormattedData_W3SVC_WebService WHERE Name='_Total'");
                cLRExceptions = wMIHelper.QueryAsync<NETCLRExceptions>(@"SELECT Name, NumberofExcepsThrown, NumberofExcepsThrownPersec FROM Win32_PerfFormattedData_NETFramework_NETCLRExceptions WHERE Name = '_Global_'");
                cLRMemory = wMIHelper.QueryAsync<NETCLRMemory>(@"SELECT Name, PercentTimeInGC FROM Win32_PerfFormattedData_NETFramework_NETCLRMemory WHERE Name = '_Global_'");
                aspApplications = wMIHelper.QueryAsync<ASPNETApplications>(@"SELECT Name, RequestsPerSec, RequestsInApplicationQueue, ErrorsUnhandledDuringExecution, ErrorsTotalPerSec FROM Win32_PerfFormattedData_ASPNET_ASPNETApplications WHERE Name = '__Total__'");

                Task.WhenAll(
                        new List<Task>
                        {
                            Task.Run(() => webServices),
                            Task.Run(() => cLRExceptions),
                            Task.Run(() => cLRMemory),
                            Task.Run(() => aspApplications)
                        }
                    );


                var webService = webServices.Result.FirstOrDefault();
                if (webService != null)
                {
                    performance.BytesSentPerSec = webService.BytesSentPerSec;
                    performance.BytesReceivedPerSec = webService.BytesReceivedPerSec;
                    performance.CurrentConnections = webService.CurrentConnections;
                }
                var aspApplication = aspApplications.Result.FirstOrDefault();
                if (aspApplication != null)
                {
                    performance.ErrorsTotalPerSec = aspApplication.ErrorsTotalPerSec;
                    performance.ErrorsUnhandledDuringExecution = aspApplication.ErrorsUnhandledDuringExecution;
                    performance.RequestsInApplicationQueue = aspApplication.RequestsInApplicationQueue;
                    performance.RequestsPerSec = aspApplication.RequestsPerSec;
                }
                var clrMemoryItem = cLRMemory.Result.FirstOrDefault();
                if (clrMemoryItem != null)
                {
                    performance.PercentTimeInGC = clrMemoryItem.PercentTimeInGC;
                }
                var clrExceptionsItem = cLRExceptions.Result.FirstOrDefault();
                if (clrExceptionsItem != null)
                {
                    performance.NumberOfExcepsThrown = clrExceptionsItem.NumberOfExcepsThrown;
                    performance.NumberOfExcepsThrownPerSec = clrExceptionsItem.NumberOfExcepsThrownPerSec;
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to fetch WMI information from server: {address}", ex);
                throw ex; // Forward error to originator
            }

            return performance;
        }

        /// <summary>
        /// Creates the resources to be monitored for IIS.
        /// </summary>
        internal static List<Resource> CreateIISResources(GroupConfiguration group, WindowsServerEntry windowsServer, bool generalError)
        {
            var resourceStatusCode = ResourceStatusCode.OK;
            var logText = string.Empty;

            if (windowsServer.IIS.Status != (int)Status.OK)
            {
                resourceStatusCode = (ResourceStatusCode)windowsServer.IIS.Status;
                logText = windowsServer.IIS.LogText;
            }

            var iisResource = new Resource
            {
                CategoryId = WindowsServerCategories.IIS,
                ApplicationId = windowsServer.ApplicationId,
                Name = $"Internet Information Services (IIS)",
                Description = group.IISOptions.Description,
                StatusCode = resourceStatusCode,
                LogText = logText
            };

            // Check log size
            if (resourceStatusCode != ResourceStatusCode.Unavailable && group.IISOptions.LogFiles.Enabled)
            {
                var logPath = GetIISLogLocation(windowsServer);
                var totalSize = GetIISLogSize(windowsServer, logPath).totalSize;
                if (totalSize > group.IISOptions.LogFiles.ErrorLimit * 1024L * 1024L)
                {
                    iisResource.StatusCode = ResourceStatusCode.Error;
                    iisResource.LogText = "The total size of the IIS Logs are above the Error Monitoring threshold";
                }
                else if (totalSize > group.IISOptions.LogFiles.WarningLimit * 1024L * 1024L)
                {
                    iisResource.StatusCode = ResourceStatusCode.Warning;
                    iisResource.LogText = "The total size of the IIS Logs are above the Warning Monitoring threshold";
                }
            }

            var resources = new List<Resource>();

            if (!generalError) // Only get details about applciation pools if there is no general error when fetching from the server.
            {
                if (windowsServer.ApplicationPools != null)
                {
                    var appPoolResources = CreateApplicationPoolsResources(windowsServer, iisResource);

                    resources.AddRange(appPoolResources);
                }

                if (windowsServer.WebSites != null)
                {
                    var webSiteResources = CreateWebSitesResources(windowsServer, iisResource);

                    resources.AddRange(webSiteResources);
                }

                if (windowsServer.FtpSites != null)
                {
                    var ftpResources = CreateFTPSiteResources(windowsServer, iisResource);

                    resources.AddRange(ftpResources);
                }
            }

            PerformanceHelper.SetGeneralError(generalError, iisResource);
            resources.Add(iisResource);

            return resources;
        }

        private static List<Resource> CreateFTPSiteResources(WindowsServerEntry windowsServer, Resource iisResource)
        {
            var ResourceList = new List<Resource>();

            foreach (var FtpSite in windowsServer.FtpSites)
            {
                var resource = new Resource
                {
                    CategoryId = WindowsServerCategories.IISFtpSite,
                    ApplicationId = windowsServer.ApplicationId,
                    Name = FtpSite.Name
                };

                if (FtpSite.HasException)
                {
                    iisResource.StatusCode = ResourceStatusCode.Unavailable;
                    if (string.IsNullOrEmpty(iisResource.LogText))
                    {
                        iisResource.LogText =
                            $"Failed to get IIS - FTP Site Resource for {FtpSite.Name} Exception {FtpSite.Exception.Message}";
                    }

                    _log.Error(
                        $"Failed to get IIS - FTP Site Resource for {FtpSite.Name} Exception {FtpSite.Exception.Message}");
                    continue;
                }

                var logText = string.Empty;
                var status = ResourceStatusCode.OK;

                EvaluateState(IISResourceType.FTPSITE, (IISResourceState)FtpSite.State, ref status, ref logText);

                resource.StatusCode = status;
                resource.LogText = logText;

                ResourceList.Add(resource);
            }

            return ResourceList;
        }

        private static List<Resource> CreateWebSitesResources(WindowsServerEntry windowsServer, Resource iisResource)
        {
            var ResourceList = new List<Resource>();

            foreach (var website in windowsServer.WebSites?.Where(ws => ws.IsFTP == false))
            {
                var resource = new Resource
                {
                    CategoryId = WindowsServerCategories.IISWebSite,
                    ApplicationId = windowsServer.ApplicationId,
                    Name = website.Name
                };

                if (website.HasException)
                {
                    iisResource.StatusCode = ResourceStatusCode.Unavailable;
                    if (string.IsNullOrEmpty(iisResource.LogText))
                    {
                        iisResource.LogText =
                            $"Failed to get IIS - WebSite Resource for {website.Name} Exception {website.Exception.Message}";
                    }


                    _log.Error(
                        $"Failed to get IIS - WebSite Resource for {website.Name} Exception {website.Exception.Message}");
                    continue;
                }

                var logText = string.Empty;
                var status = ResourceStatusCode.OK;

                EvaluateState(IISResourceType.WEBSITE, (IISResourceState)website.State, ref status, ref logText);

                resource.StatusCode = status;
                resource.LogText = logText;

                ResourceList.Add(resource);
            }

            return ResourceList;
        }

        private static List<Resource> CreateApplicationPoolsResources(WindowsServerEntry windowsServer, Resource iisResource)
        {
            var ResourceList = new List<Resource>();

            foreach (var appPool in windowsServer.ApplicationPools)
            {
                var resource = new Resource
                {
                    CategoryId = WindowsServerCategories.IISApplicationPool,
                    ApplicationId = windowsServer.ApplicationId,
                    Name = appPool.Name
                };

                if (appPool.HasException)
                {
                    iisResource.StatusCode = ResourceStatusCode.Unavailable;
                    if (string.IsNullOrEmpty(iisResource.LogText))
                    {
                        iisResource.LogText =
                            $"Failed to get IIS Application pool.{appPool.Name}, Exception {appPool.Exception.Message}";
                    }

                    _log.Error(
                        $"Failed to get IIS Application pool.{appPool.Name}, Exception {appPool.Exception.Message}");
                    continue;
                }

                var logText = string.Empty;
                var status = ResourceStatusCode.OK;

                EvaluateState(IISResourceType.APPLICATIONPOOL, (IISResourceState)appPool.State, ref status, ref logText);

                resource.StatusCode = status;
                resource.LogText = logText;

                ResourceList.Add(resource);
            }

            return ResourceList;
        }

        private static void EvaluateState(string siteType, IISResourceState State, ref ResourceStatusCode status, ref string logText)
        {
            switch (State)
            {
                case IISResourceState.Starting:
                    status = ResourceStatusCode.Warning;
                    logText = $"{siteType} is starting";
                    break;
                case IISResourceState.Stopped:
                    status = ResourceStatusCode.Error;
                    logText = $"{siteType} is stopped";
                    break;
                case IISResourceState.Stopping:
                    status = ResourceStatusCode.Error;
                    logText = $"{siteType} is stopping";
                    break;
                case IISResourceState.Unknown:
                    status = ResourceStatusCode.Error;
                    logText = $"{siteType} state is unknown";
                    break;
                case IISResourceState.Unavailable:
                    status = ResourceStatusCode.Unavailable;
                    logText =
                        $"There is a problem evaluating the state. Name: '{siteType}'. Please review the diagnostics file for additional information.";
                    break;
                case IISResourceState.Started:
                default:
                    break;
            }
        }

        private static ManagementScope CreateManagementScope(string address, string path)
        {
            var options = new ConnectionOptions
            {
                Impersonation = ImpersonationLevel.Impersonate,
                Authentication = AuthenticationLevel.PacketPrivacy
            };

            var managementScope = new ManagementScope(@"\\" + address + @"\" + path, options);
            managementScope.Connect();

            return managementScope;
        }

        /// <summary>
        /// Escapes a value for use inside a single-quoted WQL string literal.
        /// </summary>
        private static string EscapeWql(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Escapes a value for use inside a single-quoted PowerShell string literal.
        /// </summary>
        private static string EscapePowerShellLiteral(string value)
        {
            return value?
                .Replace("'", "''")
                .Replace("\u2018", "\u2018\u2018")
                .Replace("\u2019", "\u2019\u2019")
                .Replace("\u201A", "\u201A\u201A")
                .Replace("\u201B", "\u201B\u201B");
        }

        /// <summary>
        /// Get the Application for a WebSite
        /// </summary>
        public static List<IISWebApplication> GetIISWebApplications(WindowsServerEntry windowsServer, string siteName)
        {
            var applicationList = new List<IISWebApplication>();

            var query = new ObjectQuery("SELECT * FROM Application WHERE SiteName = '" + EscapeWql(siteName) + "'");
            using (var searcher = new ManagementObjectSearcher(CreateManagementScope(windowsServer.Address, @"root\WebAdministration"), query))
                foreach (ManagementObject service in searcher.Get().Cast<ManagementObject>())
                {
                    applicationList.Add(new IISWebApplication
                    {
                        Name = $"{service["Path"]}",
                        ApplicationPoolName = $"{service["ApplicationPool"]}"
                    });
                    service.Dispose();
                }

            return applicationList;
        }

        /// <summary>
        /// Get the WebSites.
        /// </summary>
        public static List<IISWebsite> GetIISWebsites(WindowsServerEntry windowsServer)
        {
            var webSiteList = new List<IISWebsite>();

            var query = new ObjectQuery("SELECT * FROM Site");
            using (var searcher = new ManagementObjectSearcher(CreateManagementScope(windowsServer.Address, @"root\WebAdministration"), query))
                foreach (ManagementObject obj in searcher.Get().Cast<ManagementObject>())
                {
                    var bindingsArray = obj["Bindings"] as ManagementBaseObject[];
                    var binding = bindingsArray != null && bindingsArray.Length > 0
                        ? bindingsArray[0]["BindingInformation"].ToString().Split(':')[1]
                        : "Unknown";

                    // Determine if it's an FTP site based on bindings protocol
                    bool isFTP = bindingsArray != null && bindingsArray.Length > 0 &&
                               bindingsArray[0]["Protocol"].ToString().Equals("ftp", StringComparison.OrdinalIgnoreCase);

                    webSiteList.Add(new IISWebsite
                    {
                        Name = obj["Name"].ToString(),
                        State = isFTP
                            ? IIS_FTPGetState(windowsServer, obj["Name"].ToString()) // Use FTP state method
                            : (uint)obj.InvokeMethod("GetState", null), // Use WebSite state method
                        Port = binding,
                        IsFTP = isFTP // Set IsFTP flag
                    });

                    obj.Dispose();
                }

            return webSiteList;
        }

        public static List<IISApplicationPool> GetIISApplicationPools(WindowsServerEntry windowsServer)
        {
            var appPoolList = new List<IISApplicationPool>();

            var query = new ObjectQuery("SELECT * FROM ApplicationPool");
            using (var searcher = new ManagementObjectSearcher(CreateManagementScope(windowsServer.Address, @"root\WebAdministration"), query))
                foreach (ManagementObject service in searcher.Get().Cast<ManagementObject>())
                {
                    appPoolList.Add(new IISApplicationPool
                    {
                        Name = service["Name"].ToString(),
                        State = (uint)service.InvokeMethod("GetState", null),
                        Is32BitMode = (bool)service["Enable32BitAppOnWin64"],
                    });
                    service.Dispose();
                }

            return appPoolList;
        }

        public static bool StartWebSite(WindowsServerEntry windowsServer, string webSiteName)
        {
            return ExecuteWebSiteMethod(windowsServer, webSiteName, "Start");
        }

        public static bool StopWebSite(WindowsServerEntry windowsServer, string webSiteName)
        {
            return ExecuteWebSiteMethod(windowsServer, webSiteName, "Stop");
        }

        public static bool RecycleWebSite(WindowsServerEntry windowsServer, string webSiteName)
        {
            ExecuteWebSiteMethod(windowsServer, webSiteName, "Stop");
            return ExecuteWebSiteMethod(windowsServer, webSiteName, "Start");
        }

        private static bool ExecuteWebSiteMethod(WindowsServerEntry windowsServer, string webSiteName, string methodName)
        {
            try
            {
                var query = new ObjectQuery(@$"SELECT * FROM Site WHERE Name = '{EscapeWql(webSiteName)}'");

                using (var managementObjectSearcher = new ManagementObjectSearcher(CreateManagementScope(windowsServer.Address, @"root\WebAdministration"), query))
                {
                    foreach (ManagementObject managementObject in managementObjectSearcher.Get().Cast<ManagementObject>())
                    {
                        managementObject.InvokeMethod(methodName, new object[] { });
                        System.Threading.Thread.Sleep(1000);
                        managementObject.Dispose();
                    }
                }

            }
            catch (ManagementException ex)
            {
                _log.Error($"WMI ManagementException: Failed to execute method '{methodName}' on Web Site '{webSiteName}' on server '{windowsServer.Address}'.", ex);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                _log.Error($"UnauthorizedAccessException: Access denied when trying to execute method '{methodName}' on Web Site '{webSiteName}' on server '{windowsServer.Address}'.", ex);
                return false;
            }
            catch (Exception ex)
            {
                _log.Error($"Exception: An error occurred while trying to execute method '{methodName}' on Web Sitel '{webSiteName}' on server '{windowsServer.Address}'.", ex);
                return false;
            }
            return true;
        }

        public static bool ExecuteFtpSiteMethod(WindowsServerEntry windowsServer, string ftpSiteName, string methodName)
        {
            try
            {
                var noConfirm = methodName == "Stop" ? " -Confirm:$false" : string.Empty;

                var scriptWebAdmin = @$"
            Import-Module IISAdministration
            {methodName}-IISSite -Name '{EscapePowerShellLiteral(ftpSiteName)}' {noConfirm}
            ";


                PowerShellHelper.RunPowerShell(new WindowsServer.Models.Settings.PowerShellScript
                {
                    Address = windowsServer.Address,
                    Script = scriptWebAdmin,
                    UseAuthentication = false,
                    Enabled = true,
                    DisplayName = $"IIS FTP Site {methodName}"
                });

            }
            catch (Exception ex)
            {
                _log.Error($"Failed to execute method '{methodName}' on FTP site '{ftpSiteName}' on server '{windowsServer.Address}'.", ex);
                return false;
            }
            return true;
        }

        public static uint IIS_FTPGetState(WindowsServerEntry windowsServer, string ftpSiteName)
        {
            Models.Data.IISResourceState resultState;
            try
            {
                var scipt = @$"
                Import-Module WebAdministration
                $ftpSite = Get-Item 'IIS:\Sites\{EscapePowerShellLiteral(ftpSiteName)}'
                $ftpSite.State
            ";

                var result = PowerShellHelper.RunPowerShell(new Gallerel.MonitoringAgent.WindowsServer.Models.Settings.PowerShellScript
                {
                    Address = windowsServer.Address,
                    Script = scipt,
                    UseAuthentication = false,
                    Enabled = true,
                    DisplayName = $"IIS FTP Site {ftpSiteName}"
                });

                var resultValue = result.LogText;

                if (resultValue?.Contains("Started") ?? false)
                {
                    resultState = Models.Data.IISResourceState.Started;
                }
                else
                {
                    resultState = Models.Data.IISResourceState.Stopped; // Default to 'Stopped' if unknown
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to get status for FTP site '{ftpSiteName}' on server '{windowsServer.Address}'.", ex);
                resultState = Models.Data.IISResourceState.Unknown;
            }

            return (uint)resultState;
        }

        public static bool StartApplicationPool(WindowsServerEntry windowsServer, string appPoolName)
        {
            return ExecuteAppPoolMethod(windowsServer, appPoolName, "Start");
        }

        public static bool StopApplicationPool(WindowsServerEntry windowsServer, string appPoolName)
        {
            return ExecuteAppPoolMethod(windowsServer, appPoolName, "Stop");
        }

        public static bool RecycleApplicationPool(WindowsServerEntry windowsServer, string appPoolName)
        {
            return ExecuteAppPoolMethod(windowsServer, appPoolName, "Recycle");
        }

        private static bool ExecuteAppPoolMethod(WindowsServerEntry windowsServer, string appPoolName, string methodName)
        {
            try
            {
                var query = new ObjectQuery(@$"SELECT * FROM ApplicationPool WHERE Name = '{EscapeWql(appPoolName)}'");

                using (var managementObjectSearcher = new ManagementObjectSearcher(CreateManagementScope(windowsServer.Address, @"root\WebAdministration"), query))
                {
                    foreach (ManagementObject managementObject in managementObjectSearcher.Get().Cast<ManagementObject>())
                    {
                        var currentState = (uint)managementObject.InvokeMethod("GetState", null);
                        bool shouldInvokeMethod = false;

                        switch (methodName)
                        {
                            case "Start":
                                if (currentState != 1) // ApplicationPoolState.Started
                                {
                                    shouldInvokeMethod = true;
                                }
                                break;

                            case "Stop":
                                if (currentState != 3) // ApplicationPoolState.Stopped
                                {
                                    shouldInvokeMethod = true;
                                }
                                break;

                            case "Recycle":
                                if (currentState == 1) // ApplicationPoolState.Started
                                {
                                    shouldInvokeMethod = true;
                                }
                                break;
                        }

                        if (shouldInvokeMethod)
                        {
                            managementObject.InvokeMethod(methodName, new object[] { });
                            System.Threading.Thread.Sleep(1000);
                        }

                        managementObject.Dispose();
                    }
                }

            }
            catch (ManagementException ex)
            {
                _log.Error($"WMI ManagementException: Failed to execute method '{methodName}' on application pool '{appPoolName}' on server '{windowsServer.Address}'.", ex);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                _log.Error($"UnauthorizedAccessException: Access denied when trying to execute method '{methodName}' on application pool '{appPoolName}' on server '{windowsServer.Address}'.", ex);
                return false;
            }
            catch (Exception ex)
            {
                _log.Error($"Exception: An error occurred while trying to execute method '{methodName}' on application pool '{appPoolName}' on server '{windowsServer.Address}'.", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the internet information service.
        /// </summary>
        internal static async Task<InternetInformationServiceDetails> GetInternetInformationServiceAsync(string address)
        {
            return await Task.Run(() => GetInternetInformationService(address));
        }

        /// <summary>
        /// Gets the internet information service.
        /// </summary>
        internal static InternetInformationServiceDetails GetInternetInformationService(string address)
        {
            var iisDetails = new InternetInformationServiceDetails();

            try
            {
                iisDetails.ApplicationPools = IISHelper.GetIISApplicationPools(new WindowsServerEntry { Address = address });
                iisDetails.WebSites = IISHelper.GetIISWebsites(new WindowsServerEntry { Address = address });
            }
            catch (Exception ex)
            {
                // Return the exception as we are  running in a Task.
                iisDetails.Exception = ex;
                _log.Error($"An error occurred while getting information about Internet Information Service from Server: '{address}' running on host: '{Environment.MachineName}'", ex);
            }

            return iisDetails;
        }

        private static void LogDebug(string msg)
        {
            if (DebugFlag.DebugMode)
            {
                _log.Debug(msg);
            }
        }
        /// <summary>
        /// Gets the iis log location.
        /// </summary>
        /// <returns></returns>
        public static string GetIISLogLocation(WindowsServerEntry windowsServer)
        {
            try
            {
                using (var rk = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(
                    Microsoft.Win32.RegistryHive.LocalMachine, windowsServer.Address))
                {
                    using (var sk = rk.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\W3SVC\Parameters\"))
                    {
                        if (sk != null)
                        {
                            string installPath = sk.GetValue("LogFileDirectory")?.ToString();

                            if (!string.IsNullOrWhiteSpace(installPath))
                            {
                                return installPath;
                            }
                        }
                    }
                }


                // Fallback: derive the default log location from the system drive.
                using var rk2 = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(
                    Microsoft.Win32.RegistryHive.LocalMachine, windowsServer.Address);

                using var vk = rk2.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                if (vk != null)
                {
                    string systemDrive = vk.GetValue("SystemRoot")?.ToString(); // e.g. "C:\Windows"
                    if (!string.IsNullOrWhiteSpace(systemDrive))
                    {
                        var pathRoot = Path.GetPathRoot(systemDrive); // "C:\"
                        if (!string.IsNullOrWhiteSpace(pathRoot))
                        {
                            return Path.Combine(pathRoot, "inetpub", "logs", "LogFiles");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error finding IIS log location: {ex.Message} on Windows Server: '{windowsServer.Address}'");
                return null;
            }

            return null;
        }

        /// <summary>
        /// Gets the size of all IIS logs (Optimized for high-performance).
        /// </summary>
        /// <param name="logDir">The IIS Log directory to measure.</param>
        /// <returns>Returns the number of log files and their total size (in bytes).</returns>
        public static (int, long totalSize) GetIISLogSize(WindowsServerEntry windowsServer, string logDir)
        {
            int filesCounted = 0;
            long totalSize = 0;

            try
            {
                // Convert relative path to UNC path
                string logDirUnc = @$"\\{windowsServer.Address}\{logDir.Replace(":", "$")}";

                if (!Directory.Exists(logDirUnc))
                {
                    _log.Warn($"Log directory does not exist: {logDirUnc}");
                    return (0, 0); // Zero files and zero bytes to count.
                }

                var logFilesInfo = Directory.EnumerateFiles(logDirUnc, "*.log", SearchOption.AllDirectories)
                    .AsParallel() // Process in parallel
                    .Select(file => new FileInfo(file)); // Get FileInfo for each file

                foreach (var fileInfo in logFilesInfo)
                {
                    try
                    {
                        totalSize += fileInfo.Length; // Calculate total size in bytes
                        filesCounted++; // Calculate number of files

                    }
                    catch (UnauthorizedAccessException)
                    {
                        _log.Warn($"Skipping locked file: {fileInfo.FullName}");
                    }
                    catch (Exception ex)
                    {
                        _log.Error($"Failed to delete {fileInfo.FullName}: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error cleaning IIS Logs on Server: {windowsServer.Address}, Folder: '{logDir}'", ex);
            }

            return (filesCounted, totalSize);
        }

        public static (int, long totalSize) CleanOldIISLogs(WindowsServerEntry windowsServer, string logDir, int daysToKeep)
        {
            int filesDeleted = 0;
            long totalSize = 0;
            DateTime cutoffDate = DateTime.Now.AddDays(-daysToKeep);

            try
            {
                // Convert relative path to UNC path
                string logDirUnc = @$"\\{windowsServer.Address}\{logDir.Replace(":", "$")}";

                if (!Directory.Exists(logDirUnc))
                {
                    _log.Warn($"Log directory does not exist: {logDirUnc}");
                    return (0, 0); // Zero files and zero bytes to count.
                }

                var filesToDelete = Directory.EnumerateFiles(logDirUnc, "*.log", SearchOption.AllDirectories)
                    .AsParallel() // Process in parallel
                    .Select(file => new FileInfo(file)) // Get FileInfo for each file
                    .Where(fileInfo => fileInfo.LastWriteTime < cutoffDate); // Filter by date

                foreach (var fileInfo in filesToDelete)
                {
                    try
                    {
                        var fileLength = fileInfo.Length;
                        File.Delete(fileInfo.FullName);
                        totalSize += fileLength; // Calculate total size in bytes
                        filesDeleted++; // Number of files deleted
                    }
                    catch (UnauthorizedAccessException)
                    {
                        _log.Warn($"Skipping locked file: {fileInfo.FullName}");
                    }
                    catch (Exception ex)
                    {
                        _log.Error($"Failed to delete {fileInfo.FullName}: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error cleaning IIS Logs on Server: {windowsServer.Address}, Folder: '{logDir}'", ex);
            }

            return (filesDeleted, totalSize);
        }

    }
}

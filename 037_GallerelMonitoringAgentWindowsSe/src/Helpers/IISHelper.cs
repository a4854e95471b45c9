namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    using ORMi;
    using log4net;
    using Microsoft.Win32;
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Contracts.DataContracts;
    using Gallerel.MonitoringAgent.WindowsServer.IIS;
    using Gallerel.MonitoringAgent.WindowsServer.Models;
    using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
    using Gallerel.MonitoringAgent.WindowsServer.Models.Query;
    using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using IISApplicationPool = Gallerel.MonitoringAgent.WindowsServer.Models.Query.IISApplicationPool;

    /// <summary>
    /// Public helper methods for IIS.
    /// </summary>
    public static class IisHelper
    {
        /// <summary>
        /// Single logger shared by every method in this class; messages are tagged with the name
        /// passed here rather than with the type's full name.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("IisHelper");

        /// <summary>
        /// Detailed information about an IIS application pool.
        /// </summary>
        public sealed class IisApplicationPoolDetailsModel
        {
            /// <summary>
            /// The pool entry found by enumerating all pools, so its name and state come from that
            /// list rather than from the per-pool query.
            /// </summary>
            public IISApplicationPool Summary { get; set; }

            /// <summary>
            /// GetApplicationPoolDetails throws when this is still null after the per-pool query,
            /// so callers receive it set or get an exception.
            /// </summary>
            public ApplicationPoolGeneralInfo General { get; set; }

            /// <summary>
            /// Null when the pool object has no ProcessModel embedded object; Recycling and Cpu
            /// below follow the same rule.
            /// </summary>
            public ApplicationPoolProcessModelDetails ProcessModel { get; set; }

            public ApplicationPoolRecyclingDetails Recycling { get; set; }

            public ApplicationPoolCpuDetails Cpu { get; set; }

            /// <summary>
            /// Starts empty and is replaced by the application rows whose ApplicationPool matches
            /// this pool.
            /// </summary>
            public List<ApplicationAssignment> Applications { get; set; } = new List<ApplicationAssignment>();
        }

        /// <summary>
        /// Display-ready pool settings: numbers and enum codes arrive here already formatted as
        /// text, for example StartMode code 1 becomes "Always running".
        /// </summary>
        public sealed class ApplicationPoolGeneralInfo
        {
            public string Name { get; set; }
            public bool AutoStart { get; set; }
            public string ManagedPipelineMode { get; set; }
            public string ManagedRuntimeVersion { get; set; }
            public string StartMode { get; set; }
            public bool Enable32BitAppOnWin64 { get; set; }
            /// <summary>
            /// Formatted by FormatNullableNumber, so an unsigned WMI value such as 1000 becomes
            /// "1000" and a missing one stays null.
            /// </summary>
            public string QueueLength { get; set; }
            /// <summary>
            /// Read from the pool object itself, while ProcessModel.MaxProcesses is read from the
            /// embedded ProcessModel object; both are kept.
            /// </summary>
            public string MaxProcesses { get; set; }
        }

        /// <summary>
        /// Process model settings as text: time spans go through FormatTimeSpanValue, flags through
        /// FormatBoolDisplay ("Yes"/"No"/null) and IdentityType through its code table.
        /// </summary>
        public sealed class ApplicationPoolProcessModelDetails
        {
            public string IdentityType { get; set; }
            public string UserName { get; set; }
            public string IdleTimeout { get; set; }
            public string MaxProcesses { get; set; }
            public string PingEnabled { get; set; }
            public string PingInterval { get; set; }
            public string PingResponseTime { get; set; }
            public string RapidFailProtection { get; set; }
            public string RapidFailProtectionInterval { get; set; }
            public string RapidFailProtectionMaxCrashes { get; set; }
            public string ShutdownTimeLimit { get; set; }
            public string StartupTimeLimit { get; set; }
            public string LoadUserProfile { get; set; }
        }

        /// <summary>
        /// Recycling settings; the five periodic-restart fields stay null when the Recycling object
        /// has no PeriodicRestart sub-object.
        /// </summary>
        public sealed class ApplicationPoolRecyclingDetails
        {
            public string RegularTime { get; set; }
            public string Requests { get; set; }
            /// <summary>
            /// Memory thresholds arrive in kilobytes and are converted to bytes before formatting;
            /// a value of 0 is shown as "Disabled".
            /// </summary>
            public string Memory { get; set; }
            public string PrivateMemory { get; set; }
            public string VirtualMemory { get; set; }
            public string DisallowOverlappingRotation { get; set; }
            public string DisallowRotationOnConfigChange { get; set; }
            public string LogEvents { get; set; }
        }

        /// <summary>
        /// CPU settings; Limit shows "Unlimited" for zero or less and Action maps codes 0 to 3 to
        /// names.
        /// </summary>
        public sealed class ApplicationPoolCpuDetails
        {
            public string Limit { get; set; }
            public string Action { get; set; }
            public string ResetInterval { get; set; }
        }

        /// <summary>
        /// One application that uses the pool, identified by its site and its path inside that
        /// site.
        /// </summary>
        public sealed class ApplicationAssignment
        {
            public string SiteName { get; set; }
            public string Path { get; set; }
        }

        #region Internal Methods

        /// <summary>
        /// Collests application pools and sites from IIS.
        /// </summary>
        /// <param name="iisTask">The IIS task.</param>
        /// <param name="windowsServer">The windows server.</param>
        /// <param name="startTime">Task start time used for elapsed-time diagnostics.</param>
        /// <param name="appPools">The application pools.</param>
        /// <param name="webSites">The web sites.</param>
        /// <param name="ftpSites">The FTP sites.</param>
        internal static void GetApplicationPoolsAndsites(Task<InternetInformationServiceDetails> iisTask, WindowsServerEntry windowsServer, DateTime startTime, out List<IISApplicationPool> appPools, out List<IISWebsite> webSites, out List<IISWebsite> ftpSites)
        {
            // Outputs start as empty lists so every early exit below, including the null-result
            // return and the catch, gives callers empty collections rather than null.
            appPools = new List<IISApplicationPool>();
            webSites = new List<IISWebsite>();
            ftpSites = new List<IISWebsite>();

            // IIS holds the status and log text that CreateIISResources reads later, so it must
            // exist before any branch below writes to it.
            if (windowsServer.IIS == null)
            {
                windowsServer.IIS = new IIS();
            }

            try
            {
                // PROD_FIX: Reset IIS status to healthy baseline before evaluating fresh results.
                windowsServer.IIS.Status = (int)ResourceStatusCode.Ok;

                // The wait budget is what remains of the task timeout measured from startTime, so
                // time already spent by earlier checks shortens this wait; the message and elapsed
                // time are used only for logging.
                var maxTime = WorkerItemsHelper.GetTaskTimeoutFromStartTime(startTime, out string timeoutMessage, out var elapsedMilliseconds);

                // Wait does not cancel iisTask; on timeout the task keeps running in the
                // background while this method records the failure.
                if (!iisTask.Wait(maxTime))
                {
                    TimeoutException ex = new TimeoutException(timeoutMessage);
                    _log.Error($"Timeout Error. Cannot retrieve details for Application Pools/Sites from IIS server: {windowsServer.Name}. {timeoutMessage}, Elapsed time {elapsedMilliseconds}'ms'.");

                    // Placeholder entries carry the timeout exception, so the resource builders
                    // meet an item with an exception and mark the IIS resource Unavailable instead
                    // of reporting an empty, healthy server.
                    appPools.Add(new IISApplicationPool() { Name = "IIS - Application pool", Exception = ex });
                    webSites.Add(new IISWebsite() { Name = "IIS - WebSite", Exception = ex });

                    // PROD_FIX: Mark IIS as unavailable so failed checks are visible on monitoring dashboards.
                    windowsServer.IIS.Status = (int)ResourceStatusCode.Unavailable;

                    // PROD_FIX: Standardized actionable human message.
                    windowsServer.IIS.LogText = LogTextPolicy.BuildWithRetryGuidance("Unable to retrieve IIS resources");
                }
                else if (iisTask.Exception == null)
                {
                    // Reading Result is non-blocking here: Wait returned true and Exception is
                    // null, so the task has finished without faulting.
                    var serverDetails = iisTask.Result;

                    // PROD_FIX: Prevent NullReferenceException if the IIS task completes without details payload.
                    if (serverDetails == null)
                    {
                        string nullResultMessage = $"IIS monitoring task returned no data for server '{windowsServer.Name}' ({windowsServer.Address}).";
                        _log.Error(nullResultMessage);

                        windowsServer.IIS.Status = (int)ResourceStatusCode.Unavailable;
                        windowsServer.IIS.LogText = LogTextPolicy.BuildWithRetryGuidance("IIS monitoring returned no data");
                        return;
                    }

                    // Null collections from the task are replaced with empty lists so the FTP
                    // filter below and later consumers never see null.
                    appPools = serverDetails.ApplicationPools ?? new List<IISApplicationPool>();
                    webSites = serverDetails.WebSites ?? new List<IISWebsite>();
                    // FTP sites are a filtered view of the same site list; they stay in webSites
                    // as well, and CreateWebSitesResources skips them by IsFTP.
                    ftpSites = webSites.Where(f => f.IsFTP).ToList();

                    // PROD_FIX: IIS details can include non-fatal inner exceptions; evaluate and flag them explicitly.
                    if (serverDetails.Exception != null)
                    {
                        // The lists assigned above are kept even when the task reports an inner
                        // exception, so partial pool and site data still reaches the caller
                        // alongside the Unavailable status.
                        _log.Error($"IIS monitoring task completed with an inner exception for server '{windowsServer.Name}' ({windowsServer.Address}).", serverDetails.Exception);

                        windowsServer.IIS.Status = (int)ResourceStatusCode.Unavailable;
                        windowsServer.IIS.LogText = LogTextPolicy.BuildRetrievalFailure("IIS service details");
                    }
                }
                else
                {
                    // Rethrowing the task's AggregateException sends a faulted task through the
                    // same catch, and the same status and text, as any other failure.
                    throw iisTask.Exception;
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Cannot retrieve details about the Application Pools from the IIS Server: {windowsServer.Name}, Address: {windowsServer.Address}", ex);
                // Clearing the name together with setting Unavailable is how this path records
                // that the web server could not be reached at all.
                windowsServer.IIS.Name = string.Empty;
                windowsServer.IIS.Status = (int)ResourceStatusCode.Unavailable;
                windowsServer.IIS.LogText = LogTextPolicy.BuildWithAccessGuidance("Unable to access IIS service");
            }
        } // End of Method GetApplicationPoolsAndsites

        /// <summary>
        /// Gets the iis performance.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="account">The resolved impersonation account used for the WMI scope.</param>
        /// <returns></returns>
        internal static IISUsage GetIISPerformance(string address, ServerAccount account)
        {
            // Declared before the try; each holds one asynchronous WMI performance-counter query
            // started below.
            Task<IEnumerable<W3SVC_WebService>> webServices = null;
            Task<IEnumerable<NETCLRExceptions>> cLRExceptions = null;
            Task<IEnumerable<NETCLRMemory>> cLRMemory = null;
            Task<IEnumerable<ASPNETApplications>> aspApplications = null;

            // Any failure below throws, so a partly filled object is never returned to the caller.
            IISUsage wmi = new IISUsage();

            try
            {
                // PROD_FIX-IIS-PERF: Use ServerAccount-aware WMI scope so the connection runs as the configured monitor user.
                WMIHelper wmiHelper = WindowsServerHelper.CreateWmiHelper(@"root\CimV2", address, account);

                // The four queries start together, each filtered to its aggregate instance
                // (_Total, _Global_ or __Total__), so at most one row per class is expected.
                webServices = wmiHelper.QueryAsync<W3SVC_WebService>("SELECT Name, BytesReceivedPersec, BytesSentPersec, CurrentConnections FROM Win32_PerfFormattedData_W3SVC_WebService WHERE Name='_Total'");
                cLRExceptions = wmiHelper.QueryAsync<NETCLRExceptions>("SELECT Name, NumberofExcepsThrown, NumberofExcepsThrownPersec FROM Win32_PerfFormattedData_NETFramework_NETCLRExceptions WHERE Name = '_Global_'");
                cLRMemory = wmiHelper.QueryAsync<NETCLRMemory>("SELECT Name, PercentTimeInGC FROM Win32_PerfFormattedData_NETFramework_NETCLRMemory WHERE Name = '_Global_'");
                aspApplications = wmiHelper.QueryAsync<ASPNETApplications>("SELECT Name, RequestsPerSec, RequestsInApplicationQueue, ErrorsUnhandledDuringExecution, ErrorsTotalPerSec FROM Win32_PerfFormattedData_ASPNET_ASPNETApplications WHERE Name = '__Total__'");

                Task.WhenAll(new List<Task>() { Task.Run(() => webServices), Task.Run(() => cLRExceptions), Task.Run(() => cLRMemory), Task.Run(() => aspApplications) });

                // Reading Result blocks until that query completes. If a query returns no rows,
                // FirstOrDefault yields null and that query's counters stay 0; the others are
                // still read.
                wmi.BytesSentPerSec = webServices.Result.FirstOrDefault()?.BytesSentPerSec ?? 0;
                wmi.BytesReceivedPerSec = webServices.Result.FirstOrDefault()?.BytesReceivedPerSec ?? 0;
                wmi.CurrentConnections = webServices.Result.FirstOrDefault()?.CurrentConnections ?? 0;

                wmi.ErrorsTotalPerSec = aspApplications.Result.FirstOrDefault()?.ErrorsTotalPerSec ?? 0;
                wmi.ErrorsUnhandledDuringExecution = aspApplications.Result.FirstOrDefault()?.ErrorsUnhandledDuringExecution ?? 0;
                wmi.RequestsInApplicationQueue = aspApplications.Result.FirstOrDefault()?.RequestsInApplicationQueue ?? 0;
                wmi.RequestsPerSec = aspApplications.Result.FirstOrDefault()?.RequestsPerSec ?? 0;

                wmi.PercentTimeInGC = cLRMemory.Result.FirstOrDefault()?.PercentTimeInGC ?? 0;

                wmi.NumberOfExcepsThrown = cLRExceptions.Result.FirstOrDefault()?.NumberOfExcepsThrown ?? 0;
                wmi.NumberOfExcepsThrownPerSec = cLRExceptions.Result.FirstOrDefault()?.NumberOfExcepsThrownPerSec ?? 0;
            }
            catch (Exception ex)
            {
                // Log and rethrow with the original exception so the caller marks the metric as errored instead of returning stale zeros.
                var msg = "Cannot fetch WMI information from server: " + address + ". Failed to retrieve IIS performance data.";
                _log.Error(msg, ex);
                throw new InvalidOperationException(msg, ex);
            }

            return wmi;
        }
        #endregion
        
        /// <summary>
        /// Builds the IIS resource's error text for a log-size scan that could not complete.
        /// </summary>
        /// <param name="reason">Short cause clause describing why the log size could not be calculated.</param>
        /// <returns>User-facing explanatory LogText for the IIS resource.</returns>
        internal static string LogReadErrorText(string reason)
        {
            // The prefix is fixed and the reason is appended unchanged; for example reason "Access
            // is denied." yields "Cannot read the IIS log files: Access is denied.".
            return "Cannot read the IIS log files: " + reason;
        }

        /// <summary>
        /// Create resources.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="windowsServer">The windows server.</param>
        /// <param name="generalError">if set to <c>true</c> [general error].</param>
        /// <returns>List&lt;Resource&gt;.</returns>
        internal static List<Resource> CreateIISResources(GroupConfiguration group, WindowsServerEntry windowsServer, bool generalError)
        {
            // PROD_FIX: Carry forward the diagnostics already captured for IIS access/WMI failures.
            ResourceStatusCode status = ResourceStatusCode.Ok;
            // Starts from Ok with no text; only a non-Ok status recorded during collection
            // replaces both.
            string logText = string.Empty;

            // Status and text recorded by GetApplicationPoolsAndsites are copied as a pair, so an
            // Unavailable status always arrives with its explanation.
            if (windowsServer.IIS.Status != (int)ResourceStatusCode.Ok)
            {
                status = (ResourceStatusCode)windowsServer.IIS.Status;
                logText = windowsServer.IIS.LogText;
            }

            Resource iisResource = new Resource()
            {
                CategoryId = WindowsServerCategories.IIS,
                ApplicationId = windowsServer.ApplicationId,
                Name = "Internet Information Services (IIS)",
                Description = group.IISOptions.Description,
                StatusCode = status,
                LogText = logText
            };

            // Log size checks run only when collection did not mark the server Unavailable and log
            // monitoring is enabled for the group; otherwise the collection status stands alone.
            if (status != ResourceStatusCode.Unavailable && group.IISOptions.LogFiles.Enabled)
            {
                // Total bytes of all .log files found under the server's log folder during
                // collection; it is 0 when the scan failed.
                long totalSize = windowsServer.IIS.LogTotalSizeBytes;

                // PROD_FIX-LOG-ERROR: A failed log-size scan records the OS message in IIS.LogError; surface it as a Warning with a user-facing message.
                if (windowsServer.IIS.LogError != null)
                {
                    // A recorded scan error takes precedence over the size thresholds, because the
                    // total is 0 in that case and would otherwise read as healthy.
                    iisResource.StatusCode = ResourceStatusCode.Warning;
                    iisResource.LogText = LogReadErrorText(windowsServer.IIS.LogError);
                }
                else if (totalSize > group.IISOptions.LogFiles.ErrorLimit * 1024d * 1024d)
                {
                    // Limits are configured in megabytes and converted to bytes: ErrorLimit 500
                    // gives 500 × 1024 × 1024 = 524,288,000, so a 600 MB total lands here. The
                    // error check runs before the warning check so a size over both limits reports
                    // Error.
                    iisResource.StatusCode = ResourceStatusCode.Error;
                    iisResource.LogText = "The total size of the IIS Logs are above the Error Monitoring threshold";
                }
                else if (totalSize > group.IISOptions.LogFiles.WarningLimit * 1024d * 1024d)
                {
                    // Reached only when the size is at or below the error limit but above the
                    // warning limit; a size exactly equal to a limit does not trigger it because
                    // the comparison is strict.
                    iisResource.StatusCode = ResourceStatusCode.Warning;
                    iisResource.LogText = "The total size of the IIS Logs are above the Warning Monitoring threshold";
                }
            }

            List<Resource> resources = new List<Resource>();

            // When generalError is set no child resources are built, and only the IIS resource
            // itself is returned.
            if (!generalError)
            {
                // Create ApplicationPool resources.
                if (windowsServer.ApplicationPools != null)
                {
                    // The child builders may change iisResource: any pool, site or FTP entry that
                    // carries an exception sets it to Unavailable, so they must run before the
                    // resource is finalized and appended.
                    var appPoolResources = CreateApplicationPoolsResources(windowsServer, iisResource);
                    resources.AddRange(appPoolResources);
                }

                // Create Website resources.
                if (windowsServer.WebSites != null)
                {
                    var websitesResources = CreateWebSitesResources(windowsServer, iisResource);
                    resources.AddRange(websitesResources);
                }

                // Create FTPSite resources.
                if (windowsServer.GetFtpSites() != null)
                {
                    var ftpSiteResources = CreateFTPSiteResources(windowsServer, iisResource);
                    resources.AddRange(ftpSiteResources);
                }
            }

            // Called after the child builders have finished adjusting iisResource; the IIS
            // resource is appended after all children, so it is always the last item in the list.
            PerformanceHelper.SetGeneralError(generalError, iisResource);
            resources.Add(iisResource);

            return resources;
        } // End of Method CreateIISResources

        /// <summary>
        /// Create FTP Site resources.
        /// </summary>
        /// <param name="windowsServer">The woindows server.</param>
        /// <param name="iisResource">The resource for the IIS.</param>
        /// <returns>List&lt;Resource&gt;.</returns>
        private static List<Resource> CreateFTPSiteResources(WindowsServerEntry windowsServer, Resource iisResource)
        {
            // Create FTP Site resources.
            List<Resource> ftpSites = new List<Resource>();

            // Each FTP entry becomes one child resource; entries carrying an exception produce no
            // child and instead mark the parent IIS resource.
            foreach (var ftp in windowsServer.GetFtpSites())
            {
                Resource resource = new Resource()
                {
                    CategoryId = WindowsServerCategories.IISFtpSite,
                    ApplicationId = windowsServer.ApplicationId,
                    Name = ftp.Name
                };

                if (ftp.HasException)
                {
                    // One failing entry is enough to make the whole IIS resource Unavailable,
                    // overriding any log-size Warning or Error set earlier.
                    iisResource.StatusCode = ResourceStatusCode.Unavailable;

                    // PROD_FIX: Standardized retrieval failure message.
                    if (string.IsNullOrEmpty(iisResource.LogText))
                    {
                        // Text is set only when empty, so an earlier message, such as a log-size
                        // or a previous retrieval message, is kept and later failures do not
                        // replace it.
                        iisResource.LogText = LogTextPolicy.BuildRetrievalFailure("IIS FTP site state");
                    }
                }
                else
                {
                    var logText = string.Empty;
                    ResourceStatusCode status = ResourceStatusCode.Ok;
                    // State arrives as a raw uint and is cast to the enum; Started, and any value
                    // outside the handled cases, leave status Ok with empty text.
                    EvaluateState(IISResourceType.FTPSITE, (IISResourceState)ftp.State, ref status, ref logText);

                    resource.StatusCode = status;
                    resource.LogText = logText;

                    ftpSites.Add(resource);
                }
            }

            return ftpSites;
        }

        // End of Method CreateFTPSiteResources

        /// <summary>
        /// Create WebSite resources.
        /// </summary>
        /// <param name="windowsServer">The windowsServer.</param>
        /// <param name="iisResource">The resource for the IIS.</param>
        /// <returns>List&lt;Resource&gt;.</returns>
        private static List<Resource> CreateWebSitesResources(WindowsServerEntry windowsServer, Resource iisResource)
        {
            // Create WebSite resources, skipping FTP sites.
            List<Resource> webSites = new List<Resource>();

            // FTP sites share the WebSites list, so they are filtered out here to avoid creating a
            // second resource for the same site.
            foreach (var ws in windowsServer.WebSites?.Where(ws => !ws.IsFTP))
            {
                Resource resource = new Resource()
                {
                    CategoryId = WindowsServerCategories.IISWebSite,
                    ApplicationId = windowsServer.ApplicationId,
                    Name = ws.Name
                };

                // Same rule as for FTP sites: a site that could not be read adds no child resource
                // and forces the parent to Unavailable.
                if (ws.HasException)
                {
                    iisResource.StatusCode = ResourceStatusCode.Unavailable;

                    // PROD_FIX: Standardized retrieval failure message.
                    if (string.IsNullOrEmpty(iisResource.LogText))
                    {
                        iisResource.LogText = LogTextPolicy.BuildRetrievalFailure("IIS website state");
                    }
                }
                else
                {
                    var logText = string.Empty;
                    ResourceStatusCode status = ResourceStatusCode.Ok;
                    // Same evaluation as for FTP sites with the website label inserted into the
                    // text; for example a stopped site yields Error with the label followed by "is
                    // stopped".
                    EvaluateState(IISResourceType.WEBSITE, (IISResourceState)ws.State, ref status, ref logText);

                    resource.StatusCode = status;
                    resource.LogText = logText;

                    webSites.Add(resource);
                }
            }

            return webSites;
        } // End of Method CreateWebSitesResources

        /// <summary>
        /// Create ApplicationPool resources.
        /// </summary>
        /// <param name="windowsServer">The windowsServer.</param>
        /// <param name="iisResource">The resource for the IIS.</param>
        /// <returns>List&lt;Resource&gt;.</returns>
        private static List<Resource> CreateApplicationPoolsResources(WindowsServerEntry windowsServer, Resource iisResource)
        {
            // Create ApplicationPool resources.
            List<Resource> applicationPools = new List<Resource>();

            // The pool list is used as it stands; the caller has already checked it for null.
            foreach (var ap in windowsServer.ApplicationPools)
            {
                Resource resource = new Resource()
                {
                    CategoryId = WindowsServerCategories.IISApplicationPool,
                    ApplicationId = windowsServer.ApplicationId,
                    Name = ap.Name
                };

                // A pool that could not be read adds no child and forces the parent to
                // Unavailable, keeping any text already on the parent.
                if (ap.HasException)
                {
                    iisResource.StatusCode = ResourceStatusCode.Unavailable;

                    // PROD_FIX: Standardized retrieval failure message.
                    if (string.IsNullOrEmpty(iisResource.LogText))
                    {
                        iisResource.LogText = LogTextPolicy.BuildRetrievalFailure("IIS application pool state");
                    }
                }
                else
                {
                    var logText = string.Empty;
                    ResourceStatusCode status = ResourceStatusCode.Ok;
                    // Pool states go through the same mapping as sites, so Starting gives Warning
                    // and Stopped, Stopping or Unknown give Error.
                    EvaluateState(IISResourceType.APPLICATIONPOOL, (IISResourceState)ap.State, ref status, ref logText);

                    resource.StatusCode = status;
                    resource.LogText = logText;

                    applicationPools.Add(resource);
                }
            }

            return applicationPools;
        }

        // End of Method CreateApplicationPoolsResources

        /// <summary>
        /// PROD_FIX: Shared evaluation for runtime states of IIS resources (pool, website, FTP site).
        ///
        /// STATE SEMANTICS:
        ///   - Started         → unchanged
        ///   - Starting        → Warning
        ///   - Stopped         → Error
        ///   - Stopping        → Error
        ///   - Unknown         → Error
        ///   - Unavailable     → Unavailable
        ///   - Other values    → unchanged
        /// </summary>
        private static void EvaluateState(string siteType, IISResourceState State, ref ResourceStatusCode status, ref string logText)
        {
            // Only the listed states change the ref values, so callers must preset status to Ok
            // and text to empty; siteType is inserted as the label in every message.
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
                    logText = $"There is a problem evaluating the state. Name: '{siteType}'. Please review the diagnostics file for additional information.";
                    break;
            }
        } // End of Method EvaluateState

        /// <summary>
        /// Create a ManagementScope that connects to a remote server using the supplied ServerAccount (or current Windows identity).
        ///
        /// RATIONALE:
        ///   - Impersonation(credentials) MUST pass identity down to WMI query.
        ///   - AuthenticationLevel.PacketPrivacy ensures WMI channel is encrypted.
        ///
        /// SECURITY VALIDATION: Uses SecurityValidationHelper for comprehensive security checks.
        /// </summary>
        private static ManagementScope CreateManagementScope(string address, string path, ServerAccount account)
        {
            // Impersonate and PacketPrivacy are the defaults handed in;
            // ServerAccount.ConnectionOptionsFor decides how the account is applied to them, and
            // CollectIISBindings passes a null account here.
            ConnectionOptions oConn = ServerAccount.ConnectionOptionsFor(account, new ConnectionOptions()
            {
                Impersonation = ImpersonationLevel.Impersonate,
                Authentication = AuthenticationLevel.PacketPrivacy
            });

            // Use SecurityValidationHelper for comprehensive security validation
            string fullPath;
            try
            {
                // The helper builds the full scope path from the address and namespace and throws
                // ArgumentException when either fails its checks.
                fullPath = SecurityValidationHelper.ConstructSecureWmiConnectionString(address, path);
            }
            catch (ArgumentException ex)
            {
                // Security validation failed - log and throw
                string logMessage = $"Security validation failed for WMI connection - Address: '{address}', Path: '{path}'. Exception: {ex.Message}";
                _log.Error(logMessage, ex);
                // Validation failures are re-thrown as InvalidOperationException, so callers that
                // catch only ArgumentException, such as GetIISWebApplications, let them pass.
                throw new InvalidOperationException($"WMI connection denied for security reasons: {ex.Message}", ex);
            }

            ManagementScope scope = new ManagementScope(fullPath, oConn);
            // Connecting here makes connection and access errors surface from this method rather
            // than from the first query that uses the scope.
            scope.Connect();

            return scope;
        }

        /// <summary>
        /// Get applications in IIS from Website
        /// </summary>
        /// <param name="windowsServer">The windows server to connect to.</param>
        /// <param name="siteName">Name of the website to get applications for.</param>
        /// <exception cref="ArgumentNullException">Thrown when windowsServer is null.</exception>
        /// <exception cref="ArgumentException">Thrown when address is null/empty or WMI query sanitization fails.</exception>
        public static List<IISWebApplication> GetIISWebApplications(WindowsServerEntry windowsServer, string siteName)
        {
            if (windowsServer == null)
                throw new ArgumentNullException(nameof(windowsServer));

            if (string.IsNullOrWhiteSpace(windowsServer.Address))
                throw new ArgumentException("Server address cannot be null or empty.", nameof(windowsServer));

            if (string.IsNullOrWhiteSpace(siteName))
                throw new ArgumentException("Site name cannot be null or empty.", nameof(siteName));

            var webapps = new List<IISWebApplication>();

            try
            {
                // PROD_FIX-WMI-SANITIZE-1: Sanitize siteName for WMI query to prevent injection attacks
                // SanitizeWmiQueryValue validates for dangerous patterns and escapes backslashes and single quotes with a backslash
                string sanitizedSiteName = SanitizeWmiQueryValue(siteName);

                // The scope connects immediately, so a wrong address or denied access throws here;
                // those exceptions are not ArgumentException and pass straight to the caller
                // unlogged.
                ManagementScope scope = CreateManagementScope(windowsServer.Address, @"root\WebAdministration", windowsServer.GetAccount());
                ObjectQuery q = new ObjectQuery($"SELECT * FROM Application WHERE SiteName = '{sanitizedSiteName}'");

                // PROD_FIX-IIS-OBJ-MUST-8: Dispose query audit object to prevent resource leaks
                ManagementObjectSearcher? mos = null;

                try
                {
                    mos = new ManagementObjectSearcher(scope, q);

                    using (ManagementObjectCollection collection = mos.Get())
                    {
                        foreach (ManagementObject m in collection.Cast<ManagementObject>())
                        {
                            using (m)  // Dispose ManagementObject
                            {
                                // Values are formatted by string interpolation, so a missing
                                // property becomes an empty string rather than null.
                                webapps.Add(new IISWebApplication()
                                {
                                    Name = $"{m["Path"]}",
                                    ApplicationPoolName = $"{m["ApplicationPool"]}"
                                });
                            }
                        }
                    }
                }
                finally
                {
                    // PROD_FIX-IIS-OBJ-MUST-8: Dispose query audit object to prevent resource leaks
                    if (mos != null)
                    {
                        try { mos.Dispose(); } catch { /* Suppress disposal exceptions */ }
                    }
                }
            }
            catch (ArgumentException ex)
            {
                // PROD_FIX-WMI-SANITIZE-2: Catch sanitization failures for site name
                _log.Error($"Invalid site name for WMI query. Site name: {siteName}. Additional context: Site name validation or WMI query sanitization failed.", ex);
                // Only sanitization and argument failures are logged here before rethrowing; every
                // other exception leaves the method without being logged.
                throw;
            }

            return webapps;
        }

        /// <summary>
        /// Get Web Sites in IIS
        /// </summary>
        /// <param name="windowsServer">The windows server to connect to.</param>
        /// <exception cref="ArgumentNullException">Thrown when windowsServer is null.</exception>
        /// <exception cref="ArgumentException">Thrown when address is null or empty.</exception>
        public static List<IISWebsite> GetIISWebsites(WindowsServerEntry windowsServer)
        {
            if (windowsServer == null)
                throw new ArgumentNullException(nameof(windowsServer));

            if (string.IsNullOrWhiteSpace(windowsServer.Address))
                throw new ArgumentException("Server address cannot be null or empty.", nameof(windowsServer));

            // Each Site row becomes one IISWebsite, FTP sites included; failures while reading a
            // single site are stored on that item instead of being thrown.
            List<IISWebsite> webSites = [];
            ObjectQuery q = new ObjectQuery("SELECT * FROM Site");

            // PROD_FIX-IIS-OBJ-MUST-6: Dispose query audit object to prevent resource leaks
            // MUST hold reference on variable outside scope as the query DOES NOT WORK with context.Query
            ManagementObjectSearcher? mos = null;

            try
            {
                // Scope creation and the query itself are not caught here, so connection failures
                // propagate and GetInternetInformationService records them as the collection's
                // exception.
                mos = new ManagementObjectSearcher(CreateManagementScope(windowsServer.Address, @"root\WebAdministration", windowsServer.GetAccount()), q);
                using (ManagementObjectCollection collection = mos.Get())
                {
                    foreach (ManagementObject m in collection.Cast<ManagementObject>())
                    {
                        using (m)  // Dispose ManagementObject
                        {
                            // All reads happen while m is alive; the using block disposes it once
                            // the IISWebsite has been built from plain values.
                            IISWebsite webSite = ProcessWebsiteManagementObject(m, windowsServer);
                            webSites.Add(webSite);
                        }
                    }
                }
            }
            finally
            {
                // PROD_FIX-IIS-OBJ-MUST-6: Dispose query audit object to prevent resource leaks
                if (mos != null)
                {
                    try { mos.Dispose(); } catch { /* Suppress disposal exceptions */ }
                }
            }

            return webSites;
        }

        /// <summary>
        /// PROD_FIX: Extracted method to read and process IIS Website ManagementObject.
        /// RATIONALE: Encapsulates the logic for reading website properties from IIS WMI.
        /// Extracts properties, parses bindings, and retrieves the current state.
        /// </summary>
        private static IISWebsite ProcessWebsiteManagementObject(ManagementObject m, WindowsServerEntry windowsServer)
        {
            // Defaults stand for a site that could not be read: 4 is the same fallback state the
            // GetState helpers return on failure, and the port stays "Unknown".
            string siteName = "(unknown)";
            string siteId = string.Empty;
            string port = "Unknown";
            bool isFtp = false;
            uint state = 4; // Unavailable

            // Exception captured per-site so a single broken site does not abort enumeration of the rest.
            Exception? siteException = null;

            try
            {
                // Read basic properties
                siteName = ExtractWebsiteName(m);
                // The Id is kept as text; PopulateSiteLog and GetIISLogSizeForSite later strip it
                // to digits to build the W3SVC or FTPSVC folder name.
                siteId = Convert.ToString(GetManagementPropertyValue(m, "Id"), CultureInfo.InvariantCulture) ?? string.Empty;

                // Parse bindings to determine port and protocol
                (port, isFtp) = ExtractWebsiteBindingInfo(m, siteName, windowsServer.Address);

                // Get state - requires site name for FTP check
                state = GetWebsiteState(m, windowsServer, siteName, isFtp);
            }
            catch (Exception ex)
            {
                // Whatever was read before the failure is kept, for example the name, so the
                // broken site still appears under its own name with the fallback state.
                siteException = ex;

                // Surface as Warning so ops can see which sites are broken; keep going for others.
                _log.Warn($"Error reading site information for '{siteName}' on '{windowsServer.Address}': {ex.Message}", ex);
            }

            // An item is built in every case so enumeration returns exactly one entry per Site
            // row.
            var webSite = new IISWebsite()
            {
                Name = siteName,
                SiteId = siteId,
                State = state,
                Port = port,
                IsFTP = isFtp
            };

            // Propagate per-site exception to the Resource layer via the HasException flag.
            if (siteException != null)
            {
                webSite.Exception = siteException;
            }

            return webSite;
        }

        /// <summary>
        /// Extracts the website name from a ManagementObject.
        /// </summary>
        private static string ExtractWebsiteName(ManagementObject m)
        {
            // A missing Name property yields the same "(unknown)" label the caller uses as its
            // default.
            return GetManagementPropertyValue(m, "Name")?.ToString() ?? "(unknown)";
        }

        /// <summary>
        /// Extracts binding information and determines if site is FTP.
        /// </summary>
        private static (string port, bool isFtp) ExtractWebsiteBindingInfo(ManagementObject m, string siteName, string serverAddress)
        {
            // PROD_FIX-IIS-PORT-WRONG-6: Extract actual port from Site.Bindings
            var port = "Unknown";
            var isFtp = false;

            // Only the first binding decides both the reported port and whether the site is
            // treated as FTP; later bindings are not examined here.
            var bindings = GetManagementPropertyValue(m, "Bindings") as ManagementBaseObject[];
            if (bindings != null && bindings.Length > 0)
            {
                try
                {
                    // Parse port from first binding (BindingInformation format: "IP:PORT:HOSTNAME")
                    port = ParsePortFromBinding(bindings[0]);

                    // Check if the first binding is FTP protocol
                    isFtp = IsFtpProtocol(bindings[0]);
                }
                catch (Exception ex)
                {
                    // A failure keeps whatever was already set; if it happens before the protocol
                    // check, the site is treated as an HTTP site and its state is read through
                    // WMI.
                    _log.WarnFormat("Failed to parse Bindings for site '{0}' on '{1}': {2}", siteName, serverAddress, ex.Message);
                }
            }

            return (port, isFtp);
        }

        /// <summary>
        /// Parses the port number from a binding's BindingInformation property.
        /// </summary>
        private static string ParsePortFromBinding(ManagementBaseObject binding)
        {
            // BindingInformation format: "IP:PORT:HOSTNAME"
            string? bindingInfo = binding["BindingInformation"]?.ToString();
            if (!string.IsNullOrEmpty(bindingInfo))
            {
                // Splitting "*:80:" gives ["*", "80", ""], so parts[1] is "80"; a value without
                // any colon leaves one part and returns "Unknown".
                string[] parts = bindingInfo.Split(':');
                if (parts.Length > 1)
                {
                    return parts[1]; // Port is second part
                }
            }
            return "Unknown";
        }

        /// <summary>
        /// Checks if a binding uses FTP protocol.
        /// </summary>
        private static bool IsFtpProtocol(ManagementBaseObject binding)
        {
            string? protocol = binding["Protocol"]?.ToString();
            // The comparison ignores case, so "FTP" and "ftp" both count; a null protocol compares
            // unequal and gives false.
            return string.Equals(protocol, "ftp", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the current state of a website.
        /// </summary>
        private static uint GetWebsiteState(ManagementObject m, WindowsServerEntry windowsServer, string siteName, bool isFtp)
        {
            // Get state - FTP sites handled differently
            if (isFtp)
            {
                // FTP sites are queried through a PowerShell run against the target server instead
                // of the WMI GetState method.
                return IIS_FTPGetState(windowsServer, siteName);
            }

            // Use managementObject invocation for HTTP sites
            return InvokeGetStateMethod(m, siteName, windowsServer.Address);
        }

        /// <summary>
        /// Invokes the GetState method on a website ManagementObject with robust parsing.
        /// </summary>
        private static uint InvokeGetStateMethod(ManagementObject m, string siteName, string serverAddress)
        {
            try
            {
                // Parsing happens inside the try, so a failure while reading the result also ends
                // in one of the handlers below and yields 4.
                var ret = m.InvokeMethod("GetState", null);
                return ParseStateFromInvokeResult(ret);
            }
            catch (ManagementException mex)
            {
                _log.WarnFormat("WMI GetState failed for site '{0}' on '{1}': {2}", siteName, serverAddress, mex.Message);
                // Every failure path returns 4, the value used throughout this class for a state
                // that could not be read; the site itself is still listed.
                return 4;
            }
            catch (COMException cex)
            {
                _log.WarnFormat("COMException invoking GetState for site '{0}' on '{1}': {2}", siteName, serverAddress, cex.Message);
                return 4;
            }
            catch (Exception ex)
            {
                _log.WarnFormat("Unexpected error invoking GetState for site '{0}' on '{1}': {2}", siteName, serverAddress, ex.Message);
                return 4;
            }
        }

        /// <summary>
        /// Parses state from the invoke result, handling multiple formats.
        /// </summary>
        private static uint ParseStateFromInvokeResult(object? ret)
        {
            // Prefer direct numeric parse
            if (ret != null && uint.TryParse(ret.ToString(), out uint parsedDirect))
                return parsedDirect;

            // If an object exposing ReturnValue was returned, try to read it
            if (ret is ManagementBaseObject mbo)
            {
                // The case-insensitive property scan runs first; the indexer is the fallback, and
                // it throws when the property does not exist, which InvokeGetStateMethod turns
                // into 4.
                object? retValue = GetManagementPropertyValue(mbo, "ReturnValue") ?? mbo["ReturnValue"];
                // A ReturnValue of "1" parses to 1; a non-numeric value falls through to the
                // default 4.
                if (retValue != null && uint.TryParse(retValue.ToString(), out uint parsedValue))
                    return parsedValue;
            }

            // Fallback to Unavailable
            return 4;
        }

        /// <summary>
        /// Collect detailed information about a specific IIS site or FTP site.
        ///
        /// SECURITY VALIDATION: Uses SecurityValidationHelper for comprehensive security checks.
        /// </summary>
        /// <param name="windowsServer">The windows server</param>
        /// <param name="siteName">Name of the IIS website or FTP site</param>
        /// <param name="isFtp">True when siteName refers to an FTP site, otherwise false</param>
        public static IISSiteDetails GetWebSiteDetails(WindowsServerEntry windowsServer, string siteName, bool isFtp)
        {
            if (windowsServer == null)
                throw new ArgumentNullException(nameof(windowsServer));

            if (string.IsNullOrWhiteSpace(windowsServer.Address))
                throw new ArgumentException("Server address cannot be null or empty.", nameof(windowsServer));

            if (string.IsNullOrWhiteSpace(siteName))
                throw new ArgumentException("Site name cannot be null or empty.", nameof(siteName));

            // WMI query values use single-quoted string literals; SanitizeWmiQueryValue rejects dangerous patterns and escapes quotes.
            string sanitizedSiteName = SanitizeWmiQueryValue(siteName);

            // State starts at 4 so a site that the Site query does not find is reported as
            // unreadable; the original name is kept for display while the sanitized one goes into
            // queries.
            var details = new IISSiteDetails()
            {
                SiteName = siteName,
                IsFtp = isFtp,
                State = 4
            };

            try
            {
                // One connected scope serves all reads below except the pool state lookup, which
                // opens its own through GetIISApplicationPools.
                ManagementScope scope = CreateManagementScope(windowsServer.Address, @"root\WebAdministration", windowsServer.GetAccount());

                // Must run first: it fills SiteId, which PopulateSiteLog needs to locate the
                // site's log folder, and the state shown in the view.
                ReadSiteObject(scope, sanitizedSiteName, windowsServer, siteName, isFtp, details);

                // Root application (ApplicationPath = '/') only applies to HTTP sites.
                if (!isFtp)
                {
                    // Fills ApplicationPool, which decides below whether pool runtime data is read
                    // at all.
                    ReadRootApplication(scope, sanitizedSiteName, details);
                }

                ReadRootVirtualDirectory(scope, sanitizedSiteName, details);

                // Counted for FTP sites as well as HTTP sites.
                details.ApplicationCount = CountSiteApplications(scope, sanitizedSiteName);

                // Application pool runtime state/workers only apply to HTTP sites.
                if (!isFtp && !string.IsNullOrWhiteSpace(details.ApplicationPool))
                {
                    // Runs only when the root application named a pool, since both the state
                    // lookup and the worker query need that name.
                    PopulateAppPoolRuntime(windowsServer, scope, details);
                }

                // SSL certificate is resolved from the binding-aware monitoring data (shared per IIS server).
                details.Certificate = ResolveSiteCertificate(windowsServer, siteName);

                // Authentication methods are only relevant for HTTP sites.
                details.Authentication = ReadSiteAuthentication(scope, siteName, isFtp);

                // Log location and size for the site.
                PopulateSiteLog(windowsServer, details, isFtp);
            }
            catch (ManagementException mex)
            {
                // Only WMI and access errors become a flagged result; any other exception,
                // including the InvalidOperationException from scope validation, propagates to the
                // caller. Fields filled before the failure are kept in the returned object.
                details.HasException = true;
                details.ErrorMessage = $"Cannot retrieve WMI details for IIS site '{siteName}' on server '{windowsServer.Address}'.";
                _log.Error(details.ErrorMessage, mex);
            }
            catch (UnauthorizedAccessException uae)
            {
                details.HasException = true;
                details.ErrorMessage = $"Unauthorized access while retrieving IIS site '{siteName}' details on server '{windowsServer.Address}'.";
                _log.Error(details.ErrorMessage, uae);
            }

            return details;
        }

        /// <summary>
        /// Reads the core Site object and binding-aware properties.
        /// </summary>
        private static void ReadSiteObject(
            ManagementScope scope,
            string sanitizedSiteName,
            WindowsServerEntry windowsServer,
            string siteName,
            bool isFtp,
            IISSiteDetails details)
        {
            // Each WMI read builds its own searcher and disposes it in finally, the pattern
            // repeated by the Read helpers below.
            ObjectQuery query = new ObjectQuery($"SELECT * FROM Site WHERE Name = '{sanitizedSiteName}'");
            ManagementObjectSearcher? searcher = null;

            try
            {
                searcher = new ManagementObjectSearcher(scope, query);

                using (ManagementObjectCollection siteCollection = searcher.Get())
                {
                    // If several rows match, each overwrites the previous values, so the last row
                    // wins; if none match, details keep their defaults.
                    foreach (ManagementObject site in siteCollection.Cast<ManagementObject>())
                    {
                        using (site)
                        {
                            details.SiteId = Convert.ToString(GetManagementPropertyValue(site, "Id"), CultureInfo.InvariantCulture) ?? string.Empty;
                            details.AutoStart = ConvertToBool(GetManagementPropertyValue(site, "ServerAutoStart"));
                            // For an FTP site this triggers a PowerShell run against the server in
                            // addition to the WMI query.
                            details.State = GetWebsiteState(site, windowsServer, siteName, isFtp);
                            details.Bindings = ReadSiteBindings(site);

                            // Limits is an embedded object; when it is absent the three limit
                            // fields stay null.
                            if (GetManagementPropertyValue(site, "Limits") is ManagementBaseObject limits)
                            {
                                // A TimeSpan or a time string is converted to whole seconds;
                                // MaxBandwidth and MaxConnections below show "Unlimited" for
                                // 4294967295.
                                details.ConnectionTimeout = FormatConnectionTimeoutSeconds(GetManagementPropertyValue(limits, "ConnectionTimeout"));
                                details.MaxBandwidth = FormatUnlimitedNumber(GetManagementPropertyValue(limits, "MaxBandwidth"), " bytes/sec");
                                details.MaxConnections = FormatUnlimitedNumber(GetManagementPropertyValue(limits, "MaxConnections"), string.Empty);
                            }

                            if (isFtp)
                            {
                                details.Ftp = ReadFtpSettings(site);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (searcher != null)
                {
                    try { searcher.Dispose(); } catch { /* Suppress disposal exceptions */ }
                }
            }

            // PROD_FIX-PR100-IIS-STATE-TEXT-7: Normalize state text
            var stateModel = new IISWebsite() { State = details.State };
            // A throwaway IISWebsite with only State set is used to reuse that model's description
            // and icon mapping, so this view and the site list use the same text for the same
            // state.
            details.StateDescription = stateModel.StateDescription;
            details.StateIcon = stateModel.StateIcon;
        }

        /// <summary>
        /// Reads and parses Site bindings.
        /// </summary>
        private static List<IISSiteBinding> ReadSiteBindings(ManagementObject site)
        {
            // Every binding is listed here, not only HTTPS ones, unlike the certificate collection
            // further down.
            var bindings = new List<IISSiteBinding>();
            var rawBindings = GetManagementPropertyValue(site, "Bindings") as ManagementBaseObject[];
            // A missing Bindings property or a value that is not an object array returns an empty
            // list.
            if (rawBindings == null) return bindings;

            foreach (var binding in rawBindings)
            {
                try
                {
                    // Missing or unparsable BindingInformation falls back to IP "*", port 443 and
                    // an empty hostname, which is then displayed as "*".
                    ParseBindingInformation(binding, out var ipAddress, out var port, out var hostname);

                    bindings.Add(new IISSiteBinding()
                    {
                        Protocol = Convert.ToString(GetManagementPropertyValue(binding, "Protocol"), CultureInfo.InvariantCulture) ?? string.Empty,
                        IPAddress = NormalizeBindingIPAddress(ipAddress),
                        Port = port.ToString(CultureInfo.InvariantCulture),
                        Hostname = string.IsNullOrWhiteSpace(hostname) ? "*" : hostname,
                        UsesSni = IsSniEnabled(binding)
                    });
                }
                catch (Exception ex)
                {
                    // A bad row is skipped and the remaining bindings are still returned.
                    _log.WarnFormat("Failed to read an IIS binding row for site: {0}", ex.Message);
                }
            }

            return bindings;
        }

        /// <summary>
        /// Reads the root application settings (application path = '/').
        /// </summary>
        private static void ReadRootApplication(ManagementScope scope, string sanitizedSiteName, IISSiteDetails details)
        {
            // Path '/' selects only the root application, so ApplicationPool reflects the pool of
            // the site root, not of child applications.
            ObjectQuery query = new ObjectQuery($"SELECT * FROM Application WHERE SiteName = '{sanitizedSiteName}' AND Path = '/'");
            ManagementObjectSearcher? searcher = null;

            try
            {
                searcher = new ManagementObjectSearcher(scope, query);

                using (ManagementObjectCollection appCollection = searcher.Get())
                {
                    foreach (ManagementObject app in appCollection.Cast<ManagementObject>())
                    {
                        using (app)
                        {
                            details.ApplicationPool = Convert.ToString(GetManagementPropertyValue(app, "ApplicationPool"), CultureInfo.InvariantCulture);
                            details.EnabledProtocols = Convert.ToString(GetManagementPropertyValue(app, "EnabledProtocols"), CultureInfo.InvariantCulture);

                            // PreloadEnabled with a fallback to ServiceAutoStartEnabled.
                            object? preload = GetManagementPropertyValue(app, "PreloadEnabled")
                                ?? GetManagementPropertyValue(app, "ServiceAutoStartEnabled");
                            // Stays null when neither property exists, so the view can tell an
                            // unknown value apart from "No".
                            details.PreloadEnabled = preload != null ? FormatBoolDisplay(preload) : null;
                        }
                    }
                }
            }
            finally
            {
                if (searcher != null)
                {
                    try { searcher.Dispose(); } catch { /* Suppress disposal exceptions */ }
                }
            }
        }

        /// <summary>
        /// Reads the root virtual directory settings (application path = '/' and path = '/').
        /// </summary>
        private static void ReadRootVirtualDirectory(ManagementScope scope, string sanitizedSiteName, IISSiteDetails details)
        {
            // Both paths equal to '/' select the root directory of the root application, whose
            // PhysicalPath is shown as the site's path.
            ObjectQuery query = new ObjectQuery($"SELECT * FROM VirtualDirectory WHERE SiteName = '{sanitizedSiteName}' AND ApplicationPath = '/' AND Path = '/'");
            ManagementObjectSearcher? searcher = null;

            try
            {
                searcher = new ManagementObjectSearcher(scope, query);

                using (ManagementObjectCollection vdirCollection = searcher.Get())
                {
                    foreach (ManagementObject vdir in vdirCollection.Cast<ManagementObject>())
                    {
                        using (vdir)
                        {
                            details.PhysicalPath = Convert.ToString(GetManagementPropertyValue(vdir, "PhysicalPath"), CultureInfo.InvariantCulture);

                            string? userName = Convert.ToString(GetManagementPropertyValue(vdir, "UserName"), CultureInfo.InvariantCulture);
                            // An empty UserName means no explicit credentials are set, which is
                            // displayed as pass-through authentication.
                            details.PhysicalPathCredentials = string.IsNullOrWhiteSpace(userName) ? "Pass-through authentication" : userName;

                            // Codes 0 to 3 map to names; any other value is shown as its raw text
                            // and a missing one stays null.
                            details.LogonMethod = FormatLogonMethod(GetManagementPropertyValue(vdir, "LogonMethod"));
                        }
                    }
                }
            }
            finally
            {
                if (searcher != null)
                {
                    try { searcher.Dispose(); } catch { /* Suppress disposal exceptions */ }
                }
            }
        }

        /// <summary>
        /// Counts the number of applications (rows) registered for the site.
        /// </summary>
        private static int CountSiteApplications(ManagementScope scope, string sanitizedSiteName)
        {
            int count = 0;
            // Selecting only Path keeps the rows small because only the number of rows is used;
            // the root application is counted too.
            ObjectQuery query = new ObjectQuery($"SELECT Path FROM Application WHERE SiteName = '{sanitizedSiteName}'");
            ManagementObjectSearcher? searcher = null;

            try
            {
                searcher = new ManagementObjectSearcher(scope, query);

                using (ManagementObjectCollection appCollection = searcher.Get())
                {
                    count = appCollection.Cast<ManagementObject>().Count();
                }
            }
            catch (ManagementException mex)
            {
                // A WMI failure here does not fail the detail view; the count simply stays 0.
                _log.WarnFormat("Could not count applications for site: {0}", mex.Message);
            }
            finally
            {
                if (searcher != null)
                {
                    try { searcher.Dispose(); } catch { /* Suppress disposal exceptions */ }
                }
            }

            return count;
        }

        /// <summary>
        /// Populates application pool runtime state and active worker process ids.
        /// </summary>
        private static void PopulateAppPoolRuntime(WindowsServerEntry windowsServer, ManagementScope scope, IISSiteDetails details)
        {
            try
            {
                // Enumerates every pool on the server through a new WMI scope and picks the one
                // named by the root application, ignoring case; the scope argument is used only
                // for the worker process query.
                var pool = GetIISApplicationPools(windowsServer)
                    .FirstOrDefault(p => string.Equals(p.Name, details.ApplicationPool, StringComparison.OrdinalIgnoreCase));

                // PROD_FIX-PR100-IIS-DESC-MISSING-3: Normalize app pool state text
                if (pool != null)
                {
                    details.AppPoolState = pool.StateDescription;
                    details.AppPoolStateIcon = pool.StateIcon;
                }
            }
            catch (Exception ex)
            {
                // Pool state failures are only logged; worker process ids are still read
                // afterwards.
                _log.WarnFormat("Could not read application pool state for pool '{0}': {1}", details.ApplicationPool, ex.Message);
            }

            // Runs even when the state lookup failed or found no matching pool.
            details.WorkerProcessIds = ReadWorkerProcessIds(scope, details.ApplicationPool);
        }

        /// <summary>
        /// Enumerates worker process ids assigned to an application pool.
        /// </summary>
        private static List<string> ReadWorkerProcessIds(ManagementScope scope, string appPoolName)
        {
            List<string> workerProcessIds = new List<string>();
            ManagementObjectSearcher? searcher = null;

            try
            {
                // Sanitizing inside the try means an invalid pool name gives an empty list and a
                // warning rather than an exception.
                var sanitizedAppPoolName = SanitizeWmiQueryValue(appPoolName);
                ObjectQuery query = new ObjectQuery($"SELECT ProcessId FROM WorkerProcess WHERE AppPoolName = '{sanitizedAppPoolName}'");
                searcher = new ManagementObjectSearcher(scope, query);

                using (ManagementObjectCollection workerCollection = searcher.Get())
                {
                    foreach (ManagementObject worker in workerCollection.Cast<ManagementObject>())
                    {
                        using (worker)
                        {
                            var processId = GetManagementPropertyValue(worker, "ProcessId");

                            if (processId != null)
                            {
                                // Process ids are kept as invariant-culture strings for display;
                                // rows without a ProcessId are skipped.
                                workerProcessIds.Add(Convert.ToString(processId, CultureInfo.InvariantCulture));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.WarnFormat("Could not enumerate worker processes for pool '{0}': {1}", appPoolName, ex.Message);
            }
            finally
            {
                if (searcher != null)
                {
                    try { searcher.Dispose(); } catch { /* Suppress disposal exceptions */ }
                }
            }

            return workerProcessIds;
        }

        /// <summary>
        /// PROD_FIX: Resolves the SSL certificate to display for a specific IIS web site from the binding-aware monitoring data.
        ///
        /// BEHAVIOUR:
        ///   - Uses the IIS binding collection already stored on the server entry.
        ///   - Prefers a binding whose certificate was found, then the one expiring first.
        /// </summary>
        private static IISSiteCertificate? ResolveSiteCertificate(WindowsServerEntry windowsServer, string siteName)
        {
            // Uses the binding data already stored on the server entry, so no WMI call is made;
            // bindings without a thumbprint, including the missing-binding entries, are excluded.
            var bindings = windowsServer.IISBindings?
                .Where(b => Strings.Compare(b.SiteName, siteName, true) && !string.IsNullOrWhiteSpace(b.Thumbprint))
                .ToList();

            if (bindings == null || bindings.Count == 0) return null;

            // Bindings whose certificate was found sort first, then the earliest expiry wins, with
            // a null expiry treated as DateTime.MaxValue so it sorts last. Example: a found
            // certificate expiring in 30 days beats a found one expiring in 300 days and any
            // binding whose certificate was not found.
            var best = bindings
                .OrderByDescending(b => b.CertificateFound)
                .ThenBy(b => b.CertificateValidToDateTime ?? DateTime.MaxValue)
                .First();

            return new IISSiteCertificate()
            {
                Found = best.CertificateFound,
                Thumbprint = best.Thumbprint,
                FriendlyName = best.CertificateFriendlyName,
                Subject = best.CertificateSubject,
                Issuer = best.CertificateIssuer,
                ValidTo = best.CertificateValidToDateTime,
                HasExpired = best.CertificateHasExpired,
                DaysUntilExpiry = best.CertificateDaysUntilExpiry
            };
        }

        /// <summary>
        /// Reads the enabled state of the site authentication modules (IIS http server only). Best effort: a missing/unsupported section simply yields null per-method states.
        /// </summary>
        private static IISSiteAuthentication? ReadSiteAuthentication(ManagementScope scope, string siteName, bool isFtp)
        {
            if (isFtp)
            {
                // Authentication sections are not read for FTP sites.
                return null;
            }

            // Three independent reads; each gives "Yes", "No" or null when its section cannot be
            // read.
            return new IISSiteAuthentication()
            {
                Anonymous = ReadAuthSectionEnabled(scope, "AnonymousAuthenticationSection", siteName),
                Basic = ReadAuthSectionEnabled(scope, "BasicAuthenticationSection", siteName),
                Windows = ReadAuthSectionEnabled(scope, "WindowsAuthenticationSection", siteName)
            };
        }

        /// <summary>
        /// Reads the Enabled flag of one authentication section class at the site's configuration
        /// path and formats it as "Yes" or "No"; the result is null when no row has the property or
        /// the read fails.
        /// </summary>
        private static string? ReadAuthSectionEnabled(ManagementScope scope, string sectionClassName, string siteName)
        {
            ManagementObjectSearcher? searcher = null;

            try
            {
                // The path addresses the site's own level, for example site name Shop gives
                // MACHINE/WEBROOT/APPHOST/Shop; the name is sanitized because the path goes into
                // the quoted WQL value.
                string path = $"MACHINE/WEBROOT/APPHOST/{SanitizeWmiQueryValue(siteName)}";
                // The class name is inserted directly; only the three fixed class names from
                // ReadSiteAuthentication are passed here.
                ObjectQuery query = new ObjectQuery($"SELECT Enabled FROM {sectionClassName} WHERE Path = '{path}'");
                searcher = new ManagementObjectSearcher(scope, query);

                using (ManagementObjectCollection sectionCollection = searcher.Get())
                {
                    foreach (ManagementObject section in sectionCollection.Cast<ManagementObject>())
                    {
                        using (section)
                        {
                            object? enabled = GetManagementPropertyValue(section, "Enabled");
                            // The first row with a non-null Enabled decides the result and ends
                            // the loop.
                            if (enabled != null) return FormatBoolDisplay(enabled);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged only when debug mode is on, so an unreadable section stays
                // quiet in normal runs and simply yields null.
                LogDebug($"IIS authentication section '{sectionClassName}' not readable via WMI for site '{siteName}': {ex.Message}");
            }
            finally
            {
                if (searcher != null)
                {
                    try { searcher.Dispose(); } catch { /* Suppress disposal exceptions */ }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads FTP-specific settings from the site's ftpServer element.
        /// </summary>
        private static IISFtpSettings ReadFtpSettings(ManagementObject site)
        {
            // Settings come from nested embedded objects, ftpServer then Connections, FileHandling
            // and Security with Ssl and Authentication; each missing level leaves its fields null.
            var ftp = new IISFtpSettings();

            // Without an ftpServer object an empty settings object is returned rather than null.
            if (GetManagementPropertyValue(site, "ftpServer") is not ManagementBaseObject ftpServer)
            {
                return ftp;
            }

            object? allowUtf8 = GetManagementPropertyValue(ftpServer, "AllowUTF8");
            ftp.AllowUtf8 = allowUtf8 != null ? FormatBoolDisplay(allowUtf8) : null;

            if (GetManagementPropertyValue(ftpServer, "Connections") is ManagementBaseObject connections)
            {
                ftp.ControlChannelTimeout = FormatNullableNumber(GetManagementPropertyValue(connections, "ControlChannelTimeout"));
                ftp.DataChannelTimeout = FormatNullableNumber(GetManagementPropertyValue(connections, "DataChannelTimeout"));
                // FormatBoolDisplay returns null for a missing property, so absent flags stay null
                // instead of showing "No".
                ftp.DisableSocketPooling = FormatBoolDisplay(GetManagementPropertyValue(connections, "DisableSocketPooling"));
                ftp.MaxConnections = FormatUnlimitedNumber(GetManagementPropertyValue(connections, "MaxConnections"), string.Empty);
                ftp.ResetOnMaxConnections = FormatBoolDisplay(GetManagementPropertyValue(connections, "ResetOnMaxConnections"));
                ftp.ServerListenBacklog = FormatNullableNumber(GetManagementPropertyValue(connections, "ServerListenBacklog"));
                ftp.UnauthenticatedTimeout = FormatNullableNumber(GetManagementPropertyValue(connections, "UnauthenticatedTimeout"));
            }

            if (GetManagementPropertyValue(ftpServer, "FileHandling") is ManagementBaseObject fileHandling)
            {
                ftp.AllowReadWhileUpload = FormatBoolDisplay(GetManagementPropertyValue(fileHandling, "AllowReadUploadUnderConstruction"));
                ftp.AllowReplaceOnRename = FormatBoolDisplay(GetManagementPropertyValue(fileHandling, "AllowReplaceOnRename"));
                ftp.KeepPartialUploads = FormatBoolDisplay(GetManagementPropertyValue(fileHandling, "KeepPartialUploads"));
            }

            if (GetManagementPropertyValue(ftpServer, "Security") is ManagementBaseObject security)
            {
                if (GetManagementPropertyValue(security, "Ssl") is ManagementBaseObject ssl)
                {
                    // Policy codes 0 and 1 map to Allow and Require; other values are shown as
                    // their raw text.
                    ftp.SslControlChannelPolicy = FormatFtpSslPolicy(GetManagementPropertyValue(ssl, "ControlChannelPolicy"));
                    ftp.SslDataChannelPolicy = FormatFtpSslPolicy(GetManagementPropertyValue(ssl, "DataChannelPolicy"));
                }

                if (GetManagementPropertyValue(security, "Authentication") is ManagementBaseObject auth)
                {
                    if (GetManagementPropertyValue(auth, "AnonymousAuthentication") is ManagementBaseObject anonymousAuthentication)
                    {
                        ftp.AnonymousAuthentication = FormatBoolDisplay(GetManagementPropertyValue(anonymousAuthentication, "Enabled"));
                    }

                    if (GetManagementPropertyValue(auth, "BasicAuthentication") is ManagementBaseObject basicAuthentication)
                    {
                        ftp.BasicAuthentication = FormatBoolDisplay(GetManagementPropertyValue(basicAuthentication, "Enabled"));
                    }
                }
            }

            return ftp;
        }

        /// <summary>
        /// Populates IIS log location and size for the site.
        /// </summary>
        private static void PopulateSiteLog(WindowsServerEntry windowsServer, IISSiteDetails details, bool isFtp)
        {
            try
            {
                // The log root is looked up through the remote registry on every call; nothing is
                // cached between calls.
                var logRoot = GetIISLogLocation(windowsServer);
                // Only the digits of the site id are kept, so "2" stays "2" and an id without
                // digits becomes empty and leads to N/A.
                var siteId = new string((details.SiteId ?? string.Empty).Where(char.IsDigit).ToArray());

                if (string.IsNullOrWhiteSpace(logRoot) || string.IsNullOrWhiteSpace(siteId))
                {
                    details.LogPath = "N/A";
                    details.LogSize = "N/A";
                    return;
                }

                // One folder per site, named by service and id: FTP site 3 under root R gives
                // R\FTPSVC3, web site 3 gives R\W3SVC3.
                string logDir = Path.Combine(logRoot, ((isFtp) ? "FTPSVC" : "W3SVC") + siteId);
                // A missing folder yields 0 files and 0 bytes from GetIISLogSize rather than an
                // exception.
                var (fileCount, size) = GetIISLogSize(windowsServer, logDir);

                details.LogPath = logDir;
                details.LogFileCount = fileCount;
                details.LogSize = Doubles.ConvertByteSizeToString(size, 1);
            }
            catch (Exception ex)
            {
                // Any failure, including registry or UNC errors, turns both fields into N/A;
                // LogFileCount keeps its previous value.
                _log.WarnFormat("Could not compute IIS log size for site '{0}': {1}", details.SiteName, ex.Message);
                details.LogPath = "N/A";
                details.LogSize = "N/A";
            }
        }

        #region Display Formatting Helpers

        /// <summary>
        /// Turns a connection timeout into whole seconds; fractions are dropped by the cast, so
        /// 90.7 seconds shows as "90 seconds", and null stays null.
        /// </summary>
        private static string? FormatConnectionTimeoutSeconds(object? value)
        {
            if (value == null) return null;

            if (value is TimeSpan ts) return ((long)ts.TotalSeconds).ToString(CultureInfo.InvariantCulture) + " seconds";

            string raw = Convert.ToString(value, CultureInfo.InvariantCulture);

            // A string such as "00:02:00" parses as two minutes and becomes "120 seconds".
            if (TimeSpan.TryParse(raw, CultureInfo.InvariantCulture, out var parsed))
            {
                return ((long)parsed.TotalSeconds).ToString(CultureInfo.InvariantCulture) + " seconds";
            }

            // Fallback: value already expressed in seconds.
            if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out long seconds))
            {
                return seconds.ToString(CultureInfo.InvariantCulture) + " seconds";
            }

            return raw;
        }

        /// <summary>
        /// Adds the suffix to numbers: 100 with " bytes/sec" gives "100 bytes/sec", 4294967295
        /// gives "Unlimited", and non-numeric text is returned unchanged without the suffix.
        /// </summary>
        private static string? FormatUnlimitedNumber(object? value, string suffix)
        {
            if (value == null) return null;

            string raw = Convert.ToString(value, CultureInfo.InvariantCulture);

            // 4294967295 (UInt32.MaxValue) represents unlimited.
            if (ulong.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
            {
                if (number == 4294967295UL) return "Unlimited";

                return number.ToString(CultureInfo.InvariantCulture) + suffix;
            }

            return raw;
        }

        /// <summary>
        /// Maps logon method codes to names; unknown codes and non-numeric text are returned as
        /// their raw text, and null stays null.
        /// </summary>
        private static string? FormatLogonMethod(object? value)
        {
            if (value == null) return null;

            if (int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int method))
            {
                switch (method)
                {
                    case 0: return "Interactive";
                    case 1: return "Batch";
                    case 2: return "Network";
                    case 3: return "ClearText";
                }
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Maps FTP SSL policy codes 0 and 1 to names; other values come back as raw text and null
        /// stays null.
        /// </summary>
        private static string? FormatFtpSslPolicy(object? value)
        {
            if (value == null) return null;

            if (int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int policy))
            {
                switch (policy)
                {
                    case 0: return "Allow";
                    case 1: return "Require";
                }
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion

        /// <summary>
        /// Get Application Pools in IIS.
        ///
        /// SECURITY VALIDATION: Uses SecurityValidationHelper for comprehensive security checks.
        /// </summary>
        /// <param name="windowsServer">The windows server to connect to.</param>
        /// <exception cref="ArgumentNullException">Thrown when windowsServer is null.</exception>
        /// <exception cref="ArgumentException">Thrown when address is null or empty.</exception>
        public static List<IISApplicationPool> GetIISApplicationPools(WindowsServerEntry windowsServer)
        {
            if (windowsServer == null)
                throw new ArgumentNullException(nameof(windowsServer));

            if (string.IsNullOrWhiteSpace(windowsServer.Address))
                throw new ArgumentException("Server address cannot be null or empty.", nameof(windowsServer));

            // Pools are read through a fresh scope on each call; PopulateAppPoolRuntime and
            // GetApplicationPoolDetails also call this to look up one pool by name.
            List<IISApplicationPool> applicationPools = [];
            ObjectQuery q = new("SELECT * FROM ApplicationPool");

            // PROD_FIX-IIS-OBJ-MUST-7: Dispose ManagementObjectSearcher to prevent resource leaks
            ManagementObjectSearcher? mos = null;

            try
            {
                // Scope and query failures propagate; GetInternetInformationService catches them
                // and stores them as the collection's exception.
                mos = new ManagementObjectSearcher(CreateManagementScope(windowsServer.Address, @"root\WebAdministration", windowsServer.GetAccount()), q);

                using (ManagementObjectCollection collection = mos.Get())
                {
                    foreach (ManagementObject m in collection.Cast<ManagementObject>())
                    {
                        using (m)  // Dispose ManagementObject
                        {
                            // The casts expect Name to be present, GetState to return a uint and
                            // Enable32BitAppOnWin64 to be a bool; a value of another type throws
                            // and ends the whole enumeration.
                            applicationPools.Add(new IISApplicationPool()
                            {
                                Name = m["Name"].ToString(),
                                State = (uint)m.InvokeMethod("GetState", null),
                                Is32BitMode = (bool)m["Enable32BitAppOnWin64"]
                            });
                        }
                    }
                }
            }
            finally
            {
                // PROD_FIX-IIS-OBJ-MUST-7: Dispose ManagementObjectSearcher to prevent resource leaks
                if (mos != null)
                {
                    try { mos.Dispose(); } catch { /* Suppress disposal exceptions */ }
                }
            }

            return applicationPools;
        }

        /// <summary>
        /// Collects detailed configuration for a specific IIS application pool.
        /// </summary>
        /// <param name="windowsServer">The windows server.</param>
        /// <param name="applicationPoolName">Name of the IIS application pool.</param>
        /// <returns>The details.</returns>
        public static IisApplicationPoolDetailsModel GetApplicationPoolDetails(WindowsServerEntry windowsServer, string applicationPoolName)
        {
            if (windowsServer == null)
                throw new ArgumentNullException(nameof(windowsServer));

            if (string.IsNullOrWhiteSpace(windowsServer.Address))
                throw new ArgumentException("Server address cannot be null or empty.", nameof(windowsServer));

            if (string.IsNullOrWhiteSpace(applicationPoolName))
                throw new ArgumentException("Application pool name cannot be null or empty.", nameof(applicationPoolName));

            // Sanitized before the try, so an invalid pool name throws ArgumentException straight
            // to the caller.
            var sanitizedApplicationPoolName = SanitizeWmiQueryValue(applicationPoolName);

            var details = new IisApplicationPoolDetailsModel()
            {
                Applications = new List<ApplicationAssignment>()
            };

            try
            {
                // Full enumeration first: it confirms the pool exists, matching the name without
                // regard to case, and supplies the summary state.
                var summaryPools = GetIISApplicationPools(windowsServer);

                details.Summary = summaryPools.FirstOrDefault(pool =>
                    string.Equals(pool.Name, applicationPoolName, StringComparison.OrdinalIgnoreCase));

                if (details.Summary == null)
                {
                    // The message lists at most 25 non-blank pool names so it stays bounded on
                    // servers with many pools.
                    var availablePoolList = string.Join(", ", summaryPools.Select(pool => pool.Name).Where(name => !string.IsNullOrWhiteSpace(name)).Take(25));
                    var notFoundMessage = $"Cannot locate IIS application pool '{applicationPoolName}' on server '{windowsServer.Address}'. Available pools: {availablePoolList}";

                    _log.Error(notFoundMessage);

                    // This InvalidOperationException is not caught by the handlers at the end of
                    // the method and reaches the caller as thrown.
                    throw new InvalidOperationException(notFoundMessage);
                }

                // A second connected scope serves the per-pool query and the application lookup
                // below.
                ManagementScope scope = CreateManagementScope(windowsServer.Address, @"root\WebAdministration", windowsServer.GetAccount());
                ObjectQuery apQuery = new ObjectQuery($"SELECT * FROM ApplicationPool WHERE Name = '{sanitizedApplicationPoolName}'");

                // PROD_FIX-IIS-OBJ-MUST-11: Dispose query audit object to prevent resource leaks
                ManagementObjectSearcher? apSearcher = null;

                try
                {
                    apSearcher = new ManagementObjectSearcher(scope, apQuery);

                    using (ManagementObjectCollection apCollection = apSearcher.Get())
                    {
                        foreach (ManagementObject poolObject in apCollection.Cast<ManagementObject>())
                        {
                            using (poolObject)
                            {
                                try
                                {
                                    // The nested objects are read with the indexer, which throws
                                    // when the property does not exist; that throw is wrapped
                                    // below as InvalidOperationException naming the pool.
                                    details.General = BuildApplicationPoolGeneralInfo(details.Summary, poolObject);
                                    details.ProcessModel = BuildApplicationPoolProcessModelDetails(poolObject["ProcessModel"] as ManagementBaseObject);
                                    details.Recycling = BuildApplicationPoolRecyclingDetails(poolObject["Recycling"] as ManagementBaseObject);
                                    details.Cpu = BuildApplicationPoolCpuDetails(poolObject["Cpu"] as ManagementBaseObject);
                                }
                                catch (Exception ex)
                                {
                                    string conversionErrorMessage = $"Failed while reading IIS application pool configuration for '{applicationPoolName}' on server '{windowsServer.Address}'.";
                                    _log.Error(conversionErrorMessage, ex);
                                    throw new InvalidOperationException(conversionErrorMessage, ex);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // PROD_FIX-IIS-OBJ-MUST-11: Dispose query audit object to prevent resource leaks
                    if (apSearcher != null)
                    {
                        try { apSearcher.Dispose(); } catch { /* Suppress disposal exceptions */ }
                    }
                }

                // General stays null only when the per-pool query returned no row, which is
                // reported as a failure rather than returning partial details.
                if (details.General == null)
                {
                    string poolConfigNotFoundMessage = $"Failed to retrieve IIS application pool configuration for '{applicationPoolName}' on server '{windowsServer.Address}'.";
                    _log.Error(poolConfigNotFoundMessage);
                    throw new InvalidOperationException(poolConfigNotFoundMessage);
                }

                try
                {
                    // Receives the sanitized name because it is placed directly into a quoted WQL
                    // string.
                    details.Applications = GetApplicationAssignmentsForPool(scope, sanitizedApplicationPoolName);
                }
                catch (Exception ex)
                {
                    string applicationsRetrievalMessage = $"Failed while reading IIS applications assigned to pool '{applicationPoolName}' on server '{windowsServer.Address}'.";
                    _log.Error(applicationsRetrievalMessage, ex);
                    throw new InvalidOperationException(applicationsRetrievalMessage, ex);
                }
            }
            catch (ManagementException mex)
            {
                // Only WMI and access errors reach these handlers; they are logged and wrapped
                // with the pool name and server address.
                string errorMessage = $"Cannot retrieve WMI details for IIS application pool '{applicationPoolName}' on server '{windowsServer.Address}'.";
                _log.Error(errorMessage, mex);
                throw new InvalidOperationException(errorMessage, mex);
            }
            catch (UnauthorizedAccessException uae)
            {
                string errorMessage = $"Unauthorized access while retrieving IIS application pool '{applicationPoolName}' details on server '{windowsServer.Address}'.";
                _log.Error(errorMessage, uae);
                throw new InvalidOperationException(errorMessage, uae);
            }

            return details;
        }

        /// <summary>
        /// Builds the general section from the pool object, preferring the summary's name over the
        /// object's own Name property.
        /// </summary>
        private static ApplicationPoolGeneralInfo BuildApplicationPoolGeneralInfo(IISApplicationPool summary, ManagementObject poolObject)
        {
            // Applies only when no pool object is given; the result then carries just the name and
            // two false flags.
            if (poolObject == null)
            {
                return new ApplicationPoolGeneralInfo()
                {
                    Name = summary?.Name ?? string.Empty,
                    AutoStart = false,
                    Enable32BitAppOnWin64 = false
                };
            }

            return new ApplicationPoolGeneralInfo()
            {
                Name = summary?.Name ?? Convert.ToString(GetManagementPropertyValue(poolObject, "Name"), CultureInfo.InvariantCulture) ?? string.Empty,
                AutoStart = ConvertToBool(GetManagementPropertyValue(poolObject, "AutoStart")),
                ManagedPipelineMode = FormatApplicationPoolPipelineMode(GetManagementPropertyValue(poolObject, "ManagedPipelineMode")),
                ManagedRuntimeVersion = Convert.ToString(GetManagementPropertyValue(poolObject, "ManagedRuntimeVersion"), CultureInfo.InvariantCulture),
                StartMode = FormatApplicationPoolStartMode(GetManagementPropertyValue(poolObject, "StartMode")),
                Enable32BitAppOnWin64 = ConvertToBool(GetManagementPropertyValue(poolObject, "Enable32BitAppOnWin64")),
                QueueLength = FormatNullableNumber(GetManagementPropertyValue(poolObject, "QueueLength")),
                MaxProcesses = FormatNullableNumber(GetManagementPropertyValue(poolObject, "MaxProcesses"))
            };
        }

        /// <summary>
        /// Formats the ProcessModel embedded object; null input gives null so the details model
        /// shows the section as missing.
        /// </summary>
        private static ApplicationPoolProcessModelDetails BuildApplicationPoolProcessModelDetails(ManagementBaseObject processModel)
        {
            if (processModel == null)
            {
                return null;
            }

            return new ApplicationPoolProcessModelDetails()
            {
                IdentityType = FormatApplicationPoolIdentityType(GetManagementPropertyValue(processModel, "IdentityType")),
                UserName = Convert.ToString(GetManagementPropertyValue(processModel, "UserName"), CultureInfo.InvariantCulture),
                IdleTimeout = FormatTimeSpanValue(GetManagementPropertyValue(processModel, "IdleTimeout")),
                MaxProcesses = FormatNullableNumber(GetManagementPropertyValue(processModel, "MaxProcesses")),
                PingEnabled = FormatBoolDisplay(GetManagementPropertyValue(processModel, "PingEnabled")),
                PingInterval = FormatTimeSpanValue(GetManagementPropertyValue(processModel, "PingInterval")),
                PingResponseTime = FormatTimeSpanValue(GetManagementPropertyValue(processModel, "PingResponseTime")),
                RapidFailProtection = FormatBoolDisplay(GetManagementPropertyValue(processModel, "RapidFailProtection")),
                RapidFailProtectionInterval = FormatTimeSpanValue(GetManagementPropertyValue(processModel, "RapidFailProtectionInterval")),
                RapidFailProtectionMaxCrashes = FormatNullableNumber(GetManagementPropertyValue(processModel, "RapidFailProtectionMaxCrashes")),
                ShutdownTimeLimit = FormatTimeSpanValue(GetManagementPropertyValue(processModel, "ShutdownTimeLimit")),
                StartupTimeLimit = FormatTimeSpanValue(GetManagementPropertyValue(processModel, "StartupTimeLimit")),
                LoadUserProfile = FormatBoolDisplay(GetManagementPropertyValue(processModel, "LoadUserProfile"))
            };
        }

        /// <summary>
        /// Formats the Recycling embedded object; LogEventOnRecycle is shown as its raw text.
        /// </summary>
        private static ApplicationPoolRecyclingDetails BuildApplicationPoolRecyclingDetails(ManagementBaseObject recycling)
        {
            if (recycling == null)
            {
                return null;
            }

            var details = new ApplicationPoolRecyclingDetails()
            {
                DisallowOverlappingRotation = FormatBoolDisplay(GetManagementPropertyValue(recycling, "DisallowOverlappingRotation")),
                DisallowRotationOnConfigChange = FormatBoolDisplay(GetManagementPropertyValue(recycling, "DisallowRotationOnConfigChange")),
                LogEvents = Convert.ToString(GetManagementPropertyValue(recycling, "LogEventOnRecycle"), CultureInfo.InvariantCulture)
            };

            // PeriodicRestart lives as an embedded sub-object in the Recycling WMI class.
            if (GetManagementPropertyValue(recycling, "PeriodicRestart") is ManagementBaseObject periodicRestart)
            {
                details.RegularTime = FormatTimeSpanValue(GetManagementPropertyValue(periodicRestart, "Time"));
                details.Requests = FormatNullableNumber(GetManagementPropertyValue(periodicRestart, "Requests"));
                details.Memory = FormatBytesFromKilobytes(GetManagementPropertyValue(periodicRestart, "Memory"));
                details.PrivateMemory = FormatBytesFromKilobytes(GetManagementPropertyValue(periodicRestart, "PrivateMemory"));
                details.VirtualMemory = FormatBytesFromKilobytes(GetManagementPropertyValue(periodicRestart, "VirtualMemory"));
            }

            return details;
        }

        /// <summary>
        /// Formats the Cpu embedded object; null input gives null.
        /// </summary>
        private static ApplicationPoolCpuDetails BuildApplicationPoolCpuDetails(ManagementBaseObject cpu)
        {
            if (cpu == null)
            {
                return null;
            }

            return new ApplicationPoolCpuDetails()
            {
                Limit = FormatApplicationPoolCpuLimit(GetManagementPropertyValue(cpu, "Limit")),
                Action = FormatApplicationPoolCpuAction(GetManagementPropertyValue(cpu, "Action")),
                ResetInterval = FormatTimeSpanValue(GetManagementPropertyValue(cpu, "ResetInterval"))
            };
        }

        /// <summary>
        /// Lists every application whose ApplicationPool equals the name; the caller must pass an
        /// already sanitized name because it goes straight into the quoted WQL value.
        /// </summary>
        private static List<ApplicationAssignment> GetApplicationAssignmentsForPool(ManagementScope scope, string sanitizedApplicationPoolName)
        {
            List<ApplicationAssignment> assignments = new List<ApplicationAssignment>();
            ObjectQuery applicationsQuery = new ObjectQuery($"SELECT * FROM Application WHERE ApplicationPool = '{sanitizedApplicationPoolName}'");

            // PROD_FIX-IIS-OBJ-MUST-13: Dispose query audit object to prevent resource leaks
            ManagementObjectSearcher? applicationsSearcher = null;

            try
            {
                applicationsSearcher = new ManagementObjectSearcher(scope, applicationsQuery);

                using (ManagementObjectCollection applicationsCollection = applicationsSearcher.Get())
                {
                    foreach (ManagementObject appObject in applicationsCollection.Cast<ManagementObject>())
                    {
                        using (appObject)
                        {
                            assignments.Add(new ApplicationAssignment()
                            {
                                SiteName = Convert.ToString(GetManagementPropertyValue(appObject, "SiteName"), CultureInfo.InvariantCulture),
                                Path = Convert.ToString(GetManagementPropertyValue(appObject, "Path"), CultureInfo.InvariantCulture)
                            });
                        }
                    }
                }
            }
            finally
            {
                // PROD_FIX-IIS-OBJ-MUST-13: Dispose query audit object to prevent resource leaks
                if (applicationsSearcher != null)
                {
                    try { applicationsSearcher.Dispose(); } catch { /* Suppress disposal exceptions */ }
                }
            }

            return assignments;
        }

        /// <summary>
        /// Maps pipeline mode codes 0 and 1 to names; another number such as 5 shows as "Unknown
        /// (5)", and null shows "Unknown".
        /// </summary>
        private static string FormatApplicationPoolPipelineMode(object value)
        {
            if (value == null)
            {
                return "Unknown";
            }

            if (int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
            {
                switch (parsed)
                {
                    case 0:
                        return "Integrated";
                    case 1:
                        return "Classic";
                    default:
                        return $"{"Unknown"} ({parsed})";
                }
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing StartMode is shown as "On demand", the same text as code 0.
        /// </summary>
        private static string FormatApplicationPoolStartMode(object value)
        {
            if (value == null)
            {
                return "On demand";
            }

            if (int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
            {
                switch (parsed)
                {
                    case 0:
                        return "On demand";
                    case 1:
                        return "Always running";
                    default:
                        return $"{"Unknown"} ({parsed})";
                }
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing IdentityType shows "ApplicationPoolIdentity", the same text as code 4.
        /// </summary>
        private static string FormatApplicationPoolIdentityType(object value)
        {
            if (value == null)
            {
                return "ApplicationPoolIdentity";
            }

            if (int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
            {
                switch (parsed)
                {
                    case 0:
                        return "LocalSystem";
                    case 1:
                        return "LocalService";
                    case 2:
                        return "NetworkService";
                    case 3:
                        return "SpecificUser";
                    case 4:
                        return "ApplicationPoolIdentity";
                    default:
                        return $"{"Unknown"} ({parsed})";
                }
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Zero or negative limits show "Unlimited"; a positive value is shown as it is with a
        /// percent sign appended.
        /// </summary>
        private static string FormatApplicationPoolCpuLimit(object value)
        {
            if (value == null)
            {
                return "N/A";
            }

            if (int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
            {
                return parsed <= 0 ? "Unlimited" : $"{parsed}%";
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing action shows "No Action", the same text as code 0.
        /// </summary>
        private static string FormatApplicationPoolCpuAction(object value)
        {
            if (value == null)
            {
                return "No Action";
            }

            if (int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
            {
                switch (parsed)
                {
                    case 0:
                        return "No Action";
                    case 1:
                        return "Kill W3wp";
                    case 2:
                        return "Throttle";
                    case 3:
                        return "Throttle Under Load";
                    default:
                        return $"{"Unknown"} ({parsed})";
                }
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Zero spans print as "0" instead of "00:00:00"; other spans use TimeSpan's default
        /// format, so 20 minutes prints "00:20:00".
        /// </summary>
        private static string FormatTimeSpanValue(object value)
        {
            if (value == null)
            {
                return null;
            }

            if (value is TimeSpan ts)
            {
                return ts == TimeSpan.Zero ? "0" : ts.ToString();
            }

            string raw = Convert.ToString(value, CultureInfo.InvariantCulture);

            if (string.IsNullOrWhiteSpace(raw))
            {
                return null;
            }

            // String input is parsed with the invariant culture, so "1.00:00:00" becomes one day
            // and prints in the same form.
            if (TimeSpan.TryParse(raw, CultureInfo.InvariantCulture, out TimeSpan parsed))
            {
                return parsed == TimeSpan.Zero ? "0" : parsed.ToString();
            }

            return raw;
        }

        /// <summary>
        /// Integer types print directly; anything else is tried as a double, so "1.50" prints
        /// "1.5", and unparsable text is returned unchanged.
        /// </summary>
        private static string FormatNullableNumber(object value)
        {
            if (value == null)
            {
                return null;
            }

            if (value is int i)
            {
                return i.ToString(CultureInfo.InvariantCulture);
            }

            if (value is uint u)
            {
                return u.ToString(CultureInfo.InvariantCulture);
            }

            if (value is long l)
            {
                return l.ToString(CultureInfo.InvariantCulture);
            }

            if (value is ulong ul)
            {
                return ul.ToString(CultureInfo.InvariantCulture);
            }

            if (double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out double d))
            {
                return d.ToString(CultureInfo.InvariantCulture);
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null stays null so a missing flag can be told apart from "No".
        /// </summary>
        private static string FormatBoolDisplay(object value)
        {
            if (value == null)
            {
                return null;
            }

            return ConvertToBool(value) ? "Yes" : "No";
        }

        /// <summary>
        /// Converts kilobytes to bytes before size formatting, so 1024 becomes 1,048,576 bytes; 0
        /// means the limit is off and shows "Disabled", and non-numeric text is returned unchanged.
        /// </summary>
        private static string FormatBytesFromKilobytes(object value)
        {
            if (value == null)
            {
                return null;
            }

            if (!ulong.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out var kb))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            if (kb == 0)
            {
                return "Disabled";
            }

            return Doubles.ConvertByteSizeToString(kb * 1024d, 1);
        }

        /// <summary>
        /// Tolerant boolean read: a bool is used as is, numeric text is true when non-zero ("1"
        /// gives true, "0" false), "True" and "False" parse regardless of case, and anything else,
        /// including null, gives false.
        /// </summary>
        private static bool ConvertToBool(object value)
        {
            if (value == null)
            {
                return false;
            }

            if (value is bool b)
            {
                return b;
            }

            if (int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int numeric))
            {
                return numeric != 0;
            }

            if (bool.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out bool parsed))
            {
                return parsed;
            }

            return false;
        }

        /// <summary>
        /// Reads a WMI property safely (case-insensitive, returns null when missing).
        /// </summary>
        private static object GetManagementPropertyValue(ManagementBaseObject managementObject, string propertyName)
        {
            if (managementObject == null || string.IsNullOrWhiteSpace(propertyName))
            {
                return null;
            }

            try
            {
                // Scans the property collection instead of using the indexer, so a missing
                // property returns null rather than throwing, and the name match ignores case.
                foreach (PropertyData propertyData in managementObject.Properties)
                {
                    if (string.Equals(propertyData.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                    {
                        return propertyData.Value;
                    }
                }
            }
            catch (ManagementException mex) when (mex.ErrorCode == ManagementStatus.NotFound || mex.ErrorCode == ManagementStatus.InvalidProperty)
            {
                // Missing properties are logged only in debug mode; other WMI errors are logged as
                // warnings. Both paths return null.
                if (DebugFlag.DebugMode)
                {
                    _log.DebugFormat("WMI property '{0}' not available on object '{1}'.", propertyName, managementObject.ClassPath?.ClassName);
                }

                return null;
            }
            catch (ManagementException mex)
            {
                _log.Warn($"Failed to read WMI property '{propertyName}' on object '{managementObject.ClassPath?.ClassName}'.", mex);

                return null;
            }

            return null;
        }

        /// <summary>
        /// Start Website in IIS.
        /// </summary>
        /// <param name="windowsServer">The windows server to connect to.</param>
        /// <param name="webSiteName">Name of the website to start.</param>
        /// <returns>True if successful, false otherwise.</returns>
        /// <exception cref="ArgumentException">Thrown when website name validation fails.</exception>
        public static bool StartWebSite(WindowsServerEntry windowsServer, string webSiteName)
        {
            return ExecuteWebSiteMethod(windowsServer, webSiteName, "Start");
        }

        /// <summary>
        /// Stop Website in IIS.
        /// </summary>
        /// <param name="windowsServer">The windows server to connect to.</param>
        /// <param name="webSiteName">Name of the website to stop.</param>
        /// <returns>True if successful, false otherwise.</returns>
        /// <exception cref="ArgumentException">Thrown when website name validation fails.</exception>
        public static bool StopWebSite(WindowsServerEntry windowsServer, string webSiteName)
        {
            return ExecuteWebSiteMethod(windowsServer, webSiteName, "Stop");
        }

        /// <summary>
        /// Recycle Website in IIS by stopping and then starting it.
        /// </summary>
        /// <param name="windowsServer">The windows server to connect to.</param>
        /// <param name="webSiteName">Name of the website to recycle.</param>
        /// <returns>True if the start succeeded, false otherwise.</returns>
        /// <exception cref="ArgumentException">Thrown when website name validation fails.</exception>
        public static bool RecycleWebSite(WindowsServerEntry windowsServer, string webSiteName)
        {
            // The Stop result is ignored; only Start decides the return value. Each call opens its
            // own scope and waits one second after its invoke.
            ExecuteWebSiteMethod(windowsServer, webSiteName, "Stop");
            return ExecuteWebSiteMethod(windowsServer, webSiteName, "Start");
        }

        /// <summary>
        /// Executes website methods with proper error handling and WMI value sanitization.
        /// </summary>
        /// <param name="windowsServer">The windows server to connect to.</param>
        /// <param name="webSiteName">Name of the website.</param>
        /// <param name="methodName">The method to execute (Start, Stop).</param>
        /// <returns>True if successful, false otherwise.</returns>
        /// <exception cref="ArgumentException">Thrown when website name contains dangerous patterns.</exception>
        private static bool ExecuteWebSiteMethod(WindowsServerEntry windowsServer, string webSiteName, string methodName)
        {
            try
            {
                // PROD_FIX-WMI-SANITIZE-3: Sanitize webSiteName for WMI query to prevent injection
                string sanitizedSiteName = SanitizeWmiQueryValue(webSiteName);

                // Matches by the exact Name in WQL; if no site matches, the loop runs zero times
                // and the method still returns true.
                ObjectQuery q = new ObjectQuery($"SELECT * FROM Site WHERE Name = '{sanitizedSiteName}'");

                // PROD_FIX-IIS-OBJ-MUST-15: Dispose query audit object to prevent resource leaks
                ManagementObjectSearcher? mos = null;

                try
                {
                    mos = new ManagementObjectSearcher(CreateManagementScope(windowsServer.Address, @"root\WebAdministration", windowsServer.GetAccount()), q);

                    using (ManagementObjectCollection collection = mos.Get())
                    {
                        foreach (ManagementObject m in collection.Cast<ManagementObject>())
                        {
                            using (m)  // Dispose ManagementObject
                            {
                                // No state check is made before Start or Stop, unlike the pool
                                // path, which consults GetState first.
                                m.InvokeMethod(methodName, (object[])null);
                                // Blocks the calling thread for one second after each invoke,
                                // spacing consecutive calls such as the Stop and Start of a
                                // recycle by at least that long.
                                Task.Delay(1000).ConfigureAwait(false).GetAwaiter().GetResult();
                            }
                        }
                    }
                }
                finally
                {
                    // PROD_FIX-IIS-OBJ-MUST-15: Dispose query audit object to prevent resource leaks
                    if (mos != null)
                    {
                        try { mos.Dispose(); } catch { /* Suppress disposal exceptions */ }
                    }
                }
            }
            catch (ArgumentException ex)
            {
                // PROD_FIX-WMI-SANITIZE-4: Provide clear error message for sanitization failures
                _log.Error($"WMI value sanitization failed for website name: {webSiteName}. Additional context: Website name contains dangerous patterns or invalid content.", ex);
                // Validation failures are rethrown so callers see bad names as exceptions; every
                // other failure is logged and reported as false.
                throw;
            }
            catch (ManagementException mex)
            {
                _log.Error("WMI ManagementException: Cannot execute method on website", mex);
                return false;
            }
            catch (UnauthorizedAccessException uae)
            {
                _log.Error("UnauthorizedAccessException: Access denied when trying to execute method on Web Site", uae);
                return false;
            }
            catch (Exception e)
            {
                _log.Error("Exception: An error occurred while trying to execute method on Web Site", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// PROD_FIX-FTP-PUBLIC-STATE-2: Execute FTP site method (Start/Stop) using PowerShell and the IISAdministration module.
        /// </summary>
        /// <param name="windowsServer">The windows server to connect to.</param>
        /// <param name="ftpSiteName">Name of the FTP site.</param>
        /// <param name="methodName">The method to execute (Start, Stop).</param>
        /// <returns>True if successful, false otherwise.</returns>
        public static bool ExecuteFtpSiteMethod(WindowsServerEntry windowsServer, string ftpSiteName, string methodName)
        {
            // Only Start and Stop are accepted, in any letter case; anything else is logged and
            // returns false before PowerShell runs.
            if (!string.Equals(methodName, "Start", StringComparison.OrdinalIgnoreCase) && !string.Equals(methodName, "Stop", StringComparison.OrdinalIgnoreCase))
            {
                _log.Error($"Unsupported method '{methodName}' for FTP site '{ftpSiteName}'.");
                return false;
            }

            // The helper's result is not inspected, so any run that completes without throwing
            // counts as success.
            try
            {
                // Stop receives -Confirm:$false so the cmdlet runs without a confirmation prompt.
                string stateAction = string.Equals(methodName, "Stop", StringComparison.OrdinalIgnoreCase) ? " -Confirm:$false" : string.Empty;

                // Escape single quotes for the PowerShell single-quoted string literal.
                string escapedSiteName = ftpSiteName?.Replace("'", "''");

                // PROD_FIX-FTP-PUBLIC-STATE-3: Use IISAdministration cmdlets which work on both W3SVC (HTTP) and FTPSVC sites.
                string script = $@"
            Import-Module IISAdministration
            {methodName}-IISSite -Name '{escapedSiteName}' {stateAction}
            ";

                // Execute the PowerShell script and wait for completion
                PowerShellHelper.RunPowerShellAsync(new PowerShellScript()
                {
                    Script = script,
                    Enabled = true,
                    DisplayName = $"IIS FTP Site {methodName}"
                }, new PowerShellAuthentication()
                {
                    Address = windowsServer.Address
                }).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                _log.Error($"Cannot execute method '{methodName}' on FTP site '{ftpSiteName}' on server '{windowsServer.Address}'.", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// PROD_FIX-FTP-PUBLIC-STATE-4: Get state of FTP site using IIS PowerShell provider.
        /// </summary>
        /// <param name="windowsServer">The windows server to connect to.</param>
        /// <param name="ftpSiteName">Name of the FTP site.</param>
        /// <returns>Started = 1, otherwise Stopped = 3; 4 when the state cannot be read.</returns>
        public static uint IIS_FTPGetState(WindowsServerEntry windowsServer, string ftpSiteName)
        {
            try
            {
                // Escape single quotes for the PowerShell single-quoted string literal.
                string escapedSiteName = ftpSiteName?.Replace("'", "''");

                // The site is read through the IIS: drive that the WebAdministration module
                // provides, and its State is written to output for the helper to capture.
                string script = $@"
                Import-Module WebAdministration
                $ftpSite = Get-Item 'IIS:\Sites\{escapedSiteName}'
                $ftpSite.State
            ";

                // Blocks until the remote script finishes; during site enumeration this runs once
                // for every FTP site.
                var result = PowerShellHelper.RunPowerShellAsync(new PowerShellScript()
                {
                    Script = script,
                    Enabled = true,
                    DisplayName = $"IIS FTP Site {ftpSiteName}"
                }, new PowerShellAuthentication()
                {
                    Address = windowsServer.Address
                }).GetAwaiter().GetResult();

                // Output containing "Started" maps to Started; everything else, including empty
                // output, is treated as Stopped, so Starting or Stopping is never reported for FTP
                // sites.
                if (result.LogText?.Contains("Started") == true)
                    return (uint)IISResourceState.Started;

                return (uint)IISResourceState.Stopped;
            }
            catch (Exception e)
            {
                _log.Error($"Cannot retrieve status for FTP site '{ftpSiteName}' on server '{windowsServer.Address}'.", e);
                // Exceptions give 4, the same unreadable-state value the WMI path uses.
                return 4;
            }
        }

        /// <summary>
        /// Start Application Pool in IIS.
        /// </summary>
        /// <param name="windowsServer">The windows server to connect to.</param>
        /// <param name="appPoolName">Name of the application pool to start.</param>
        /// <returns>True if successful, false otherwise.</returns>
        /// <exception cref="ArgumentException">Thrown when application pool name validation fails.</exception>
        public static bool StartApplicationPool(WindowsServerEntry windowsServer, string appPoolName)
        {
            return ExecuteAppPoolMethod(windowsServer, appPoolName, "Start");
        }

        /// <summary>
        /// Stop Application Pool in IIS.
        /// </summary>
        /// <param name="windowsServer">The windows server to connect to.</param>
        /// <param name="appPoolName">Name of the application pool to stop.</param>
        /// <returns>True if successful, false otherwise.</returns>
        /// <exception cref="ArgumentException">Thrown when application pool name validation fails.</exception>
        public static bool StopApplicationPool(WindowsServerEntry windowsServer, string appPoolName)
        {
            return ExecuteAppPoolMethod(windowsServer, appPoolName, "Stop");
        }

        /// <summary>
        /// Recycle Application Pool in IIS.
        /// </summary>
        /// <param name="windowsServer">The windows server to connect to.</param>
        /// <param name="appPoolName">Name of the application pool to recycle.</param>
        /// <returns>True if successful, false otherwise.</returns>
        /// <exception cref="ArgumentException">Thrown when application pool name validation fails.</exception>
        public static bool RecycleApplicationPool(WindowsServerEntry windowsServer, string appPoolName)
        {
            return ExecuteAppPoolMethod(windowsServer, appPoolName, "Recycle");
        }

        /// <summary>
        /// Executes application pool methods with proper error handling and WMI value sanitization.
        /// </summary>
        /// <param name="windowsServer">The windows server to connect to.</param>
        /// <param name="appPoolName">Name of the application pool.</param>
        /// <param name="methodName">The method to execute (Start, Stop, Recycle).</param>
        /// <returns>True if successful, false otherwise.</returns>
        /// <exception cref="ArgumentException">Thrown when a parameter is missing.</exception>
        private static bool ExecuteAppPoolMethod(WindowsServerEntry windowsServer, string appPoolName, string methodName)
        {
            // PROD_FIX-PR100-IIS-VALIDATION-1: Validate method parameters
            ValidateAppPoolMethodParameters(windowsServer, appPoolName, methodName);

            try
            {
                // Validation above runs outside the try, so missing arguments throw; a name
                // rejected by SanitizeWmiQueryValue inside the core call is caught below and
                // returns false instead.
                ExecuteAppPoolMethodCore(windowsServer, appPoolName, methodName);
                return true;
            }
            catch (ManagementException mex)
            {
                // PROD_FIX-PR100-IIS-VALIDATION-3: Enhanced error logging
                _log.Error($"WMI ManagementException: Cannot execute method '{methodName}' on application pool '{appPoolName}' on server '{windowsServer.Address}'", mex);
                return false;
            }
            catch (UnauthorizedAccessException uae)
            {
                _log.Error($"UnauthorizedAccessException: Access denied when trying to execute method '{methodName}' on application pool '{appPoolName}' on server '{windowsServer.Address}'", uae);
                return false;
            }
            catch (Exception e)
            {
                _log.Error($"Exception: An error occurred while trying to execute method '{methodName}' on application pool '{appPoolName}' on server '{windowsServer.Address}'", e);
                return false;
            }
        }

        /// <summary>
        /// PROD_FIX-PR100-IIS-VALIDATION-1: Validates application pool method parameters.
        /// </summary>
        private static void ValidateAppPoolMethodParameters(WindowsServerEntry windowsServer, string appPoolName, string methodName)
        {
            if (windowsServer == null)
                throw new ArgumentNullException(nameof(windowsServer));

            if (string.IsNullOrWhiteSpace(windowsServer.Address))
                throw new ArgumentException("Server address cannot be null or empty.", nameof(windowsServer));

            if (string.IsNullOrWhiteSpace(appPoolName))
                throw new ArgumentException("Application pool name cannot be null or empty.", nameof(appPoolName));

            if (string.IsNullOrWhiteSpace(methodName))
                throw new ArgumentException("Method name cannot be null or empty.", nameof(methodName));
        }

        /// <summary>
        /// PROD_FIX-PR100-IIS-VALIDATION-2: Core execution method for application pool operations.
        /// </summary>
        private static void ExecuteAppPoolMethodCore(WindowsServerEntry windowsServer, string appPoolName, string methodName)
        {
            // PROD_FIX-WMI-SANITIZE-5: Sanitize appPoolName for WMI query to prevent injection
            string sanitizedAppPoolName = SanitizeWmiQueryValue(appPoolName);

            // MUST hold reference on variable outside scope as the query DOES NOT WORK with context.Query
            ObjectQuery q = new ObjectQuery($"SELECT * FROM ApplicationPool WHERE Name = '{sanitizedAppPoolName}'");

            // PROD_FIX-IIS-OBJ-MUST-10: Dispose query audit object to prevent resource leaks
            ManagementObjectSearcher? mos = null;

            try
            {
                // Each operation opens a new connected scope; with no matching pool the loop body
                // never runs and the caller still reports success.
                mos = new ManagementObjectSearcher(CreateManagementScope(windowsServer.Address, @"root\WebAdministration", windowsServer.GetAccount()), q);

                using (ManagementObjectCollection collection = mos.Get())
                {
                    foreach (ManagementObject m in collection.Cast<ManagementObject>())
                    {
                        // ProcessAppPoolMethod disposes each object, so no using block is needed
                        // here.
                        ProcessAppPoolMethod(m, methodName);
                    }
                }
            }
            finally
            {
                // PROD_FIX-IIS-OBJ-MUST-10: Dispose query audit object to prevent resource leaks
                if (mos != null)
                {
                    try { mos.Dispose(); } catch { /* Suppress disposal exceptions */ }
                }
            }
        }

        /// <summary>
        /// PROD_FIX-IIS-OBJ-MUST-10: Process individual application pool method and ensure disposal.
        /// </summary>
        private static void ProcessAppPoolMethod(ManagementObject m, string methodName)
        {
            try
            {
                // The current state is read first so redundant calls are skipped; for example
                // Start on a Started pool does nothing.
                var state = (uint)m.InvokeMethod("GetState", null);

                if (ShouldInvokeMethod(methodName, state))
                {
                    m.InvokeMethod(methodName, null);
                    // The one-second pause follows a real invoke only; skipped calls return at
                    // once.
                    Task.Delay(1000).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
            finally
            {
                // PROD_FIX-IIS-OBJ-MUST-10: Ensure ManagementObject is disposed
                if (m != null)
                {
                    // Disposal runs whether or not the state read or the invoke threw; exceptions
                    // from those still propagate to the caller.
                    try { m.Dispose(); } catch { /* Suppress disposal exceptions */ }
                }
            }
        }

        /// <summary>
        /// PROD_FIX-IIS-OBJ-MUST-10: Determine if method should be invoked based on current state.
        /// </summary>
        private static bool ShouldInvokeMethod(string methodName, uint state)
        {
            // Names compare with exact case, and the public wrappers pass "Start", "Stop" and
            // "Recycle" exactly. Start is sent for any non-Started state, Starting included, and
            // Recycle only for Started, so recycling a stopped pool does nothing yet still returns
            // true.
            switch (methodName)
            {
                case "Start":
                    return state != (uint)IISResourceState.Started;
                case "Stop":
                    return state != (uint)IISResourceState.Stopped;
                case "Recycle":
                    return state == (uint)IISResourceState.Started;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Get information about Internet Information Service.
        ///
        /// PROD_FIX: Async wrapper around GetInternetInformationService for unified parallel monitoring.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <returns>Task&lt;InternetInformationServiceDetails&gt;.</returns>
        internal static async Task<InternetInformationServiceDetails> GetInternetInformationServiceAsync(WindowsServerEntry server)
        {
            // PROD_FIX-NDC: Capture server-scoped NDC so the worker thread can reattach it before sync work runs.
            var ndcContext = NdcScope.Capture();
            if (DebugFlag.DebugMode)
            {
                _log.DebugFormat("GetInternetInformationServiceAsync: Captured NDC = '{0}'", ndcContext ?? "(null)");
            }

            // Execute synchronous IIS retrieval inside a thread pool task and await completion.
            return await Task.Run(() =>
            {
                // log4net's NDC is per thread, so the captured context is pushed again on the pool
                // thread to keep log lines tagged with the server; disposing pops it before the
                // thread is reused.
                using (log4net.NDC.Push(ndcContext))
                {
                    if (DebugFlag.DebugMode)
                    {
                        _log.DebugFormat("GetInternetInformationServiceAsync Task.Run: Pushed NDC = '{0}'", ndcContext ?? "(null)");
                    }
                    // All WMI and registry work here is synchronous; Task.Run keeps it off the
                    // caller's thread so several servers can be collected in parallel.
                    return GetInternetInformationService(server);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Get informartion about Internet Information Service
        /// </summary>
        /// <param name="server">The server.</param>
        /// <returns>Internet Information Service</returns>
        internal static InternetInformationServiceDetails GetInternetInformationService(WindowsServerEntry server)
        {
            string address = server.Address;
            // PROD_FIX-ARRAY-IIS-POOL-MISSING-1: Rebuild the complete IIS details fresh from the server.
            InternetInformationServiceDetails iis = new InternetInformationServiceDetails();

            try
            {
                // A trimmed copy with only the name, address and credential fields is passed to
                // the readers, so GetAccount on it sees just those values.
                WindowsServerEntry serverDef = new WindowsServerEntry
                {
                    Name = server.Name,
                    Address = address,

                    UseAuthentication = server.UseAuthentication,
                    UserName = server.UserName,
                    Password = server.Password
                };

                // Pools are read before sites; if pool enumeration throws, sites and logs are
                // skipped and the exception lands on iis.Exception.
                iis.ApplicationPools = GetIISApplicationPools(serverDef);
                iis.WebSites = GetIISWebsites(serverDef);

                try
                {
                    // The log folder lookup and the size scan share one try, so a failure in
                    // either keeps the pools and sites already read and records only the log
                    // error.
                    iis.LogDirectory = GetIISLogLocation(serverDef);
                    (iis.LogFileCount, iis.LogTotalSizeBytes) = GetIISLogSize(serverDef, iis.LogDirectory);
                }
                catch (Exception logEx)
                {
                    // PROD_FIX-ARRAY-IIS-POOL-MISSING-2: Do not lose WMI application-pool/site state when log collection fails.
                    _log.WarnFormat("Could not collect IIS log information for server '{0}': {1}", address, logEx.Message);
                    // Values are reset so a half-finished scan never reports partial totals, and
                    // LogError below carries the innermost exception's message.
                    iis.LogDirectory = null;
                    iis.LogTotalSizeBytes = 0;
                    iis.LogFileCount = 0;
                    // PROD_FIX-LOG-ERROR: Preserve the real OS cause so the IIS resource can show a human-readable error.
                    iis.LogError = logEx.GetBaseException().Message;
                }
            }
            catch (Exception ex)
            {
                // Only the error is stored; GetApplicationPoolsAndsites sees it as
                // serverDetails.Exception, marks the server Unavailable and keeps any lists
                // already read.
                iis.Exception = ex;
                _log.Error($"An error occurred while getting information about Internet Information Service from Server: '{address}' running on host: '{Environment.MachineName}'", ex);
            }

            return iis;
        }

        // Gates debug-level diagnostic output behind the DebugFlag.DebugMode flag.
        private static void LogDebug(string msg)
        {
            if (DebugFlag.DebugMode)
            {
                _log.Debug(msg);
            }
        } // End of Method LogDebug

        /// <summary>
        /// Gets the IIS log file directory of the server from the registry, falling back to the default location on the system drive.
        /// </summary>
        /// <param name="windowsServer">The windows server.</param>
        /// <returns>The log directory, or null when it cannot be determined.</returns>
        public static string GetIISLogLocation(WindowsServerEntry windowsServer)
        {
            ServerAccount account = windowsServer.GetAccount();

            try
            {
                // SECURITY VALIDATION: Use SecurityValidationHelper for comprehensive security checks
                string validatedAddress;
                try
                {
                    // An invalid address becomes InvalidOperationException before any registry
                    // access is attempted.
                    validatedAddress = SecurityValidationHelper.ValidateServerAddress(windowsServer.Address);
                }
                catch (ArgumentException ex)
                {
                    _log.Error("Security validation failed for server address", ex);
                    throw new InvalidOperationException($"Invalid server address for security reasons: {ex.Message}", ex);
                }

                string registryPath = @"SYSTEM\CurrentControlSet\Services\W3SVC\Parameters";
                try
                {
                    registryPath = SecurityValidationHelper.ValidateRegistryPath(registryPath);
                }
                catch (ArgumentException ex)
                {
                    _log.Error("Security validation failed for registry path", ex);
                    throw new InvalidOperationException($"Registry access denied for security reasons: {ex.Message}", ex);
                }

                // Both registry reads run through ServerAccount.RunAsNetworkUser with the server's
                // account; the base key and subkey are disposed before the lambda returns.
                string? logPath = ServerAccount.RunAsNetworkUser(account, () =>
                {
                    using var hklm = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, validatedAddress);
                    using var key = hklm.OpenSubKey(registryPath);
                    // A missing key or value gives null, which moves on to the default location
                    // below.
                    return key?.GetValue("LogFileDirectory")?.ToString();
                });

                if (!string.IsNullOrWhiteSpace(logPath))
                {
                    return logPath;
                }

                // If not found, try common default location
                string systemVersionPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
                try
                {
                    systemVersionPath = SecurityValidationHelper.ValidateRegistryPath(systemVersionPath);
                }
                catch (ArgumentException ex)
                {
                    _log.Error("Security validation failed for system version registry path", ex);
                    throw new InvalidOperationException($"Registry access denied for security reasons: {ex.Message}", ex);
                }

                string? systemRoot = ServerAccount.RunAsNetworkUser(account, () =>
                {
                    using var hklm = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, validatedAddress);
                    using var key = hklm.OpenSubKey(systemVersionPath);
                    return key?.GetValue("SystemRoot")?.ToString();
                });
                if (!string.IsNullOrWhiteSpace(systemRoot))
                {
                    // Only the drive root of SystemRoot is kept: "C:\Windows" gives "C:\", so the
                    // result is C:\inetpub\logs\LogFiles.
                    var driveLetter = Path.GetPathRoot(systemRoot);
                    if (!string.IsNullOrWhiteSpace(driveLetter))
                    {
                        return Path.Combine(driveLetter, @"inetpub\logs\LogFiles");
                    }
                }
            }
            catch (Exception ex) when (account == null)
            {
                _log.Error($"Error finding IIS log location on Windows Server: '{windowsServer.Address}'", ex);
            }

            // Null means neither the registry value nor a usable SystemRoot was found.
            return null;
        } // End of Method GetIISLogLocation

        /// <summary>
        /// Collest IIS log size.
        ///
        /// SECURITY VALIDATION: Uses SecurityValidationHelper for comprehensive security checks.
        /// </summary>
        /// <param name="windowsServer">The windows server.</param>
        /// <param name="logDir">The log dir.</param>
        public static (int FileCount, long TotalSizeBytes) GetIISLogSize(WindowsServerEntry windowsServer, string logDir)
        {
            int totalCount = 0;
            long totalSize = 0;

            ServerAccount account = windowsServer.GetAccount();

            try
            {
                // SECURITY VALIDATION: Use SecurityValidationHelper for comprehensive security checks
                string uncPath;
                try
                {
                    // Combines the server address and the local log path into a UNC path; a
                    // rejected value returns zero files and bytes, the same result as an empty
                    // folder.
                    uncPath = SecurityValidationHelper.ConstructSecureUncPath(windowsServer.Address, logDir);
                }
                catch (ArgumentException ex)
                {
                    _log.Error("Security validation failed for UNC path construction", ex);
                    return (0, 0L);
                }

                // Enumeration is materialized inside the callback so the directory walk happens
                // within RunAsNetworkUser and its account.
                var files = ServerAccount.RunAsNetworkUser(account, () =>
                {
                    DirectoryInfo di = new(uncPath);
                    // Only *.log files count, in every subfolder, so all per-site W3SVC and FTPSVC
                    // folders under the root add up to one total.
                    return di.EnumerateFiles("*.log", SearchOption.AllDirectories).ToList();
                });

                foreach (var file in files)
                {
                    totalSize += file.Length;
                    totalCount++;
                }
            }
            catch (DirectoryNotFoundException)
            {
                // Log directory might not exist - return 0
                _log.WarnFormat("Log directory does not exist: {0}", logDir);
                // A missing folder is treated as empty rather than as an error.
                return (0, 0L);
            }
            catch (Exception ex) when (account == null)
            {
                _log.Error($"Error reading IIS Logs on Server: '{windowsServer.Address}'", ex);
                throw;
            }

            return (totalCount, totalSize);
        } // End of Method GetIISLogSize

        /// <summary>
        /// PROD_FIX: Resolves the site identifier for a specific IIS site so site-level log metrics can be calculated from the IIS log directory naming convention.
        /// </summary>
        public static string GetIISSiteIdByName(WindowsServerEntry windowsServer, string siteName, bool isFtpSite)
        {
            // Uses the site list already stored on the server entry; returns null when that list
            // is not loaded, the name is blank or no site of the requested kind matches.
            if (windowsServer?.WebSites == null || string.IsNullOrWhiteSpace(siteName))
            {
                return null;
            }

            // IsFTP must equal isFtpSite, so a web site and an FTP site with the same name are
            // told apart.
            return windowsServer.WebSites.FirstOrDefault(ws => ws.IsFTP == isFtpSite && Strings.Compare(ws.Name, siteName, true))?.SiteId;
        }

        /// <summary>
        /// PROD_FIX: Collects total file count and size for a specific IIS site log folder (rootLogDir\W3SVC{id}).
        /// </summary>
        public static (int FileCount, long TotalSizeBytes, string? LogDirectory) GetIISLogSizeForSite(WindowsServerEntry windowsServer, string rootLogDir, string siteId)
        {
            if (string.IsNullOrWhiteSpace(rootLogDir) || string.IsNullOrWhiteSpace(siteId))
            {
                return (0, 0L, null);
            }

            // Keeps digits only, so "3" stays "3"; an id with no digits is rejected just below.
            var numericSiteId = new string(siteId.Where(char.IsDigit).ToArray());

            if (string.IsNullOrWhiteSpace(numericSiteId))
            {
                _log.WarnFormat(
                    "Cannot calculate site-specific IIS log size for server '{0}'. Invalid site id: '{1}'.",
                    windowsServer?.Address ?? "Unknown",
                    siteId);

                return (0, 0L, null);
            }

            // Uses the W3SVC prefix, so root R and id 3 give R\W3SVC3.
            var siteLogDirectory = Path.Combine(rootLogDir, "W3SVC" + numericSiteId);
            var sizeResult = GetIISLogSize(windowsServer, siteLogDirectory);

            // The directory is returned even when it does not exist, in which case both counts are
            // 0.
            return (sizeResult.FileCount, sizeResult.TotalSizeBytes, siteLogDirectory);
        }

        /// <summary>
        /// PROD_FIX: Centralized IIS log cleanup entry point. Returns the number of deleted files and their total size in bytes.
        ///
        /// SECURITY VALIDATION: Uses SecurityValidationHelper for comprehensive security checks.
        /// </summary>
        /// <param name="windowsServer">The server running IIS.</param>
        /// <param name="logDir">Absolute log directory (UNC accessed).</param>
        /// <param name="daysToKeep">Files with LastWriteTime &lt; now - daysToKeep are removed.</param>
        /// <returns>(files removed, total bytes reclaimed).</returns>
        public static (int FilesRemoved, long TotalBytes) CleanOldIISLogs(WindowsServerEntry windowsServer, string logDir, int daysToKeep)
        {
            int totalCount = 0;
            long totalSize = 0;
            // The cutoff uses local time: daysToKeep 30 removes files last written more than 30
            // days before now, and 0 removes every file last written before this moment.
            DateTime cutoffDate = DateTime.Now.AddDays(-daysToKeep);
            ServerAccount account = windowsServer.GetAccount();

            try
            {
                // SECURITY VALIDATION: Use SecurityValidationHelper for comprehensive security checks
                string uncPath;
                try
                {
                    uncPath = SecurityValidationHelper.ConstructSecureUncPath(windowsServer.Address, logDir);
                }
                catch (ArgumentException ex)
                {
                    _log.Error("Security validation failed for UNC path construction", ex);
                    return (0, 0L);
                }

                ServerAccount.RunAsNetworkUser(account, () =>
                {
                    DirectoryInfo di = new(uncPath);
                    // Candidates are listed in full before any deletion starts, so deleting does
                    // not disturb the enumeration.
                    var filesToDelete = di.EnumerateFiles("*.log", SearchOption.AllDirectories)
                        .Where(fileInfo => fileInfo.LastWriteTime < cutoffDate)
                        .ToList();

                    foreach (var file in filesToDelete)
                    {
                        try
                        {
                            // The count and byte total grow only after File.Delete returns, so a
                            // failed deletion is not counted.
                            File.Delete(file.FullName);
                            totalSize += file.Length;
                            totalCount++;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            _log.WarnFormat("Skipping locked file: {0}", file.FullName);
                        }
                        catch (Exception ex)
                        {
                            _log.Error($"Cannot delete file", ex);
                        }
                    }

                    return totalCount;
                });
            }
            catch (DirectoryNotFoundException)
            {
                _log.WarnFormat("Log directory does not exist: {0}", logDir);
                return (0, 0L);
            }
            catch (Exception ex) when (account == null)
            {
                _log.Error($"Error cleaning old IIS Logs on Server: '{windowsServer.Address}'", ex);
            }

            return (totalCount, totalSize);
        } // End of Method CleanOldIISLogs

        /// <summary>
        /// Sanitizes a value for use in WMI queries to prevent WMI injection attacks.
        /// Combines security pattern detection with proper escaping for defense-in-depth protection.
        /// </summary>
        /// <param name="value">The value to sanitize for WMI queries.</param>
        /// <returns>Sanitized value safe for WMI query inclusion with single quotes properly escaped.</returns>
        /// <exception cref="ArgumentException">Thrown when value contains dangerous patterns or invalid content.</exception>
        private static string SanitizeWmiQueryValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException("Value cannot be null or empty.", nameof(value));

            // Basic validation: value should be trimmed and reasonable length
            string sanitized = value.Trim();

            // WMI query injection attempts (SQL-based pattern detection)
            string[] wmiInjectionPatterns = new[]
            {
                // SQL-based WMI injection patterns
                @"'.*'.*OR",           // ' OR ' or similar patterns
                @"'.*'.*AND",          // ' AND ' or similar patterns
                @"'.*'.*UNION",        // ' UNION ' attempts
                @"'.*'.*SELECT",       // ' SELECT ' attempts
                @"'.*'.*INSERT",       // ' INSERT ' attempts
                @"'.*'.*UPDATE",       // ' UPDATE ' attempts
                @"'.*'.*DELETE",       // ' DELETE ' attempts
                @"'.*'.*DROP",         // ' DROP ' attempts
                @"'.*'.*EXEC",         // ' EXEC ' attempts
                @"'.*'.*;",            // ' ; ' statement termination
                @"'.*'.*--",           // ' -- ' comment introduction
                @"'.*'.*\/\*",         // ' /* ' block comment introduction

                // Special characters that shouldn't be in names
                @"[;&|`$]",            // Shell metacharacters
                @"[\x00-\x1F\x7F-\x9F]" // Control characters
            };

            // Patterns are checked on the trimmed value and ignore case, so a value with a quoted
            // part followed later by the letters "or", as in "'a' Orders", is rejected, as are ; &
            // | ` $ and control characters anywhere.
            foreach (var pattern in wmiInjectionPatterns)
            {
                if (Regex.IsMatch(sanitized, pattern, RegexOptions.IgnoreCase))
                {
                    var ex = new ArgumentException($"Value contains dangerous patterns and cannot be used in WMI queries: {value}", nameof(value));
                    _log.Error("Potentially dangerous WMI value detected and blocked", ex);
                    throw ex;
                }
            }

            // Additional length validation for WMI query safety
            if (sanitized.Length > 255) // Reasonable length limit for WMI query values
            {
                // The limit applies to the trimmed value, so a 256-character name is rejected.
                throw new ArgumentException($"Value exceeds maximum length of 255 characters: {sanitized.Length}", nameof(value));
            }

            // Escape backslashes and single quotes using WQL syntax (backslash escape)
            // Example: "Team's Pool" becomes "Team\'s Pool"
            sanitized = sanitized.Replace("\\", "\\\\").Replace("'", "\\'");

            // The trimmed value is returned, so leading and trailing spaces in a name never reach
            // the query.
            return sanitized;
        }

        /// <summary>
        /// Collects IIS certificate binding metadata from the IIS sites on the current server, grouped by certificate thumbprint.
        /// </summary>
        public static Dictionary<string, List<IISCertificateBinding>> GetIISCertificateBindings(GroupConfiguration group, Dictionary<string, Certificate> certificatesByThumbprint)
        {
            // Keys compare without regard to case; the empty key collects sites and HTTPS bindings
            // that have no certificate.
            var bindingsByThumbprint = new Dictionary<string, List<IISCertificateBinding>>(StringComparer.OrdinalIgnoreCase);

            // With the feature off, or its options missing, an empty dictionary is returned
            // without touching WMI.
            if (group.IISOptions?.Bindings?.Enabled != true)
            {
                return bindingsByThumbprint;
            }

            try
            {
                // When set, sites without any HTTPS binding are added as placeholder entries so
                // they can raise an alert.
                bool includeSitesWithoutHttpsBinding = group.IISOptions?.Bindings?.AlertOnMissingHttpsBinding == true;

                CollectIISBindings(certificatesByThumbprint, bindingsByThumbprint, includeSitesWithoutHttpsBinding);

                if (DebugFlag.DebugMode)
                {
                    _log.DebugFormat("Collected {0} IIS HTTPS bindings across {1} certificates",
                        bindingsByThumbprint.Sum(kvp => kvp.Value.Count),
                        bindingsByThumbprint.Count);
                }

                return bindingsByThumbprint;
            }
            catch (Exception ex)
            {
                _log.Error("Error collecting IIS certificate bindings", ex);
                // Returns whatever was collected before the failure.
                return bindingsByThumbprint;
            }
        }

        /// <summary>
        /// Enumerates IIS sites and collects typed HTTPS binding metadata for the certificates monitored by this agent.
        /// </summary>
        private static void CollectIISBindings(Dictionary<string, Certificate> certificatesByThumbprint, Dictionary<string, List<IISCertificateBinding>> bindingsByThumbprint, bool includeSitesWithoutHttpsBinding)
        {
            try
            {
                // Targets the local machine with a null account, so this path reads the server the
                // agent itself runs on.
                var scope = CreateManagementScope(Environment.MachineName, @"root\WebAdministration", null);

                // SSLBinding lookups are used only to enrich metadata WMI omits from CertificateHash.
                // A failure here must not abort certificate binding discovery.
                SslBindingLookups sslBindingLookups;
                try
                {
                    sslBindingLookups = BuildSslBindingLookups(scope);
                }
                catch (Exception ssslEx)
                {
                    _log.Warn("Failed to build IIS SSL metadata lookup cache. Continuing with direct site binding metadata only.", ssslEx);
                    sslBindingLookups = new SslBindingLookups();
                }

                // Only Name, Id and Bindings are requested because nothing else is used.
                var query = new ObjectQuery("SELECT Name, Id, Bindings FROM Site");

                // The searcher and collection are disposed at the end of the try block, after
                // every site has been processed.
                using var searcher = new ManagementObjectSearcher(scope, query);
                using var collection = searcher.Get();

                foreach (var site in collection.Cast<ManagementObject>())
                {
                    using (site)
                    {
                        try
                        {
                            ProcessSiteBindings(site, certificatesByThumbprint, bindingsByThumbprint, includeSitesWithoutHttpsBinding, sslBindingLookups);
                        }
                        catch (Exception siteEx)
                        {
                            // Continue processing other sites if one site fails.
                            var siteName = Convert.ToString(GetManagementPropertyValue(site, "Name"), CultureInfo.InvariantCulture) ?? "Unknown";
                            var siteId = Convert.ToString(GetManagementPropertyValue(site, "Id"), CultureInfo.InvariantCulture) ?? "Unknown";

                            _log.Warn(string.Format(
                                CultureInfo.InvariantCulture,
                                "Failed to process IIS HTTPS bindings for site '{0}' (Id: {1}). Continuing with remaining sites.",
                                siteName,
                                siteId), siteEx);
                        }
                    }
                }
            }
            catch (ManagementException mex) when (mex.ErrorCode == ManagementStatus.InvalidNamespace || mex.ErrorCode == ManagementStatus.NotFound)
            {
                // A missing WebAdministration namespace yields no bindings at all and is logged
                // only in debug mode.
                LogDebug("IIS binding monitoring enabled but WMI namespace root\\WebAdministration is unavailable - IIS may not be installed.");
            }
            catch (ManagementException mex)
            {
                // Other failures keep the bindings already added to the dictionary.
                _log.Warn("IIS Site enumeration failed while collecting certificate bindings. Returning partial binding data when available.", mex);
            }
            catch (COMException cex)
            {
                _log.Warn("IIS Site enumeration failed with COM exception while collecting certificate bindings. Returning partial binding data when available.", cex);
            }
        }

        private static void ProcessSiteBindings(
            ManagementObject site,
            Dictionary<string, Certificate> certificatesByThumbprint,
            Dictionary<string, List<IISCertificateBinding>> bindingsByThumbprint,
            bool includeSitesWithoutHttpsBinding,
            SslBindingLookups sslBindingLookups)
        {
            var siteName = Convert.ToString(GetManagementPropertyValue(site, "Name"), CultureInfo.InvariantCulture) ?? string.Empty;
            long siteId = 0;
            var siteIdValue = GetManagementPropertyValue(site, "Id");
            if (siteIdValue != null)
            {
                // An unparsable Id leaves siteId at 0.
                long.TryParse(Convert.ToString(siteIdValue, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out siteId);
            }

            var bindings = GetManagementPropertyValue(site, "Bindings") as ManagementBaseObject[];

            // A site with no bindings at all is handled as a site lacking HTTPS.
            if (bindings == null || bindings.Length == 0)
            {
                if (includeSitesWithoutHttpsBinding)
                {
                    AddSiteWithoutHttpsBinding(siteName, siteId, bindingsByThumbprint);
                }

                return;
            }
            var hasHttpsBinding = false;

            foreach (var binding in bindings)
            {
                // Non-HTTPS bindings are skipped entirely.
                if (IsHttpsBinding(binding))
                {
                    hasHttpsBinding = true;
                    try
                    {
                        ProcessHttpsBinding(binding, siteName, siteId, certificatesByThumbprint, bindingsByThumbprint, sslBindingLookups);
                    }
                    catch (Exception bindingEx)
                    {
                        // Continue processing other bindings if one binding fails.
                        var bindingInfo = Convert.ToString(GetManagementPropertyValue(binding, "BindingInformation"), CultureInfo.InvariantCulture) ?? "Unknown";
                        _log.Warn(string.Format(
                            CultureInfo.InvariantCulture,
                            "Failed to process IIS HTTPS binding '{0}' on site '{1}' (Id: {2}). Continuing with remaining bindings.",
                            bindingInfo,
                            siteName,
                            siteId), bindingEx);
                    }
                }
            }

            // A placeholder is added only when none of the bindings was HTTPS; an HTTPS binding
            // that failed to process still counts as present.
            if (includeSitesWithoutHttpsBinding && !hasHttpsBinding)
            {
                AddSiteWithoutHttpsBinding(siteName, siteId, bindingsByThumbprint);
            }
        }

        private static void AddSiteWithoutHttpsBinding(
            string siteName,
            long siteId,
            Dictionary<string, List<IISCertificateBinding>> bindingsByThumbprint)
        {
            // Port 0 with empty host and IP marks that there is no endpoint; MatchType
            // "MissingHttpsBinding" distinguishes it from an HTTPS binding whose certificate is
            // missing.
            var iisBinding = new IISCertificateBinding
            {
                SiteName = siteName,
                SiteId = siteId.ToString(CultureInfo.InvariantCulture),
                Hostname = string.Empty,
                Port = 0,
                IPAddress = string.Empty,
                UsesSNI = false,
                HostnameMatches = false,
                MatchType = "MissingHttpsBinding",
                MismatchReason = "No HTTPS binding configured for this IIS web site"
            };

            if (!bindingsByThumbprint.ContainsKey(string.Empty))
            {
                bindingsByThumbprint[string.Empty] = new List<IISCertificateBinding>();
            }

            // Sentinel empty thumbprint: bindings without an HTTPS certificate are grouped under the empty key.
            bindingsByThumbprint[string.Empty].Add(iisBinding);
        }

        private static void ProcessHttpsBinding(
            ManagementBaseObject binding,
            string siteName,
            long siteId,
            Dictionary<string, Certificate> certificatesByThumbprint,
            Dictionary<string, List<IISCertificateBinding>> bindingsByThumbprint,
            SslBindingLookups sslBindingLookups)
        {
            var parsedBinding = ParseHttpsBinding(binding);
            // The binding's own CertificateHash is tried first; only when it is empty does the
            // SSLBinding lookup by IP and port supply one.
            var thumbprint = TryGetThumbprintFromBinding(binding);

            if (string.IsNullOrWhiteSpace(thumbprint))
            {
                thumbprint = ResolveThumbprintFromLookups(sslBindingLookups, parsedBinding.IPAddress, parsedBinding.Port);
            }

            // Still empty means neither source had a certificate, so the binding is stored under
            // the empty key as Missing.
            if (string.IsNullOrWhiteSpace(thumbprint))
            {
                const string mismatchReason = "No certificate configured for this HTTPS binding, or certificate metadata is unavailable from IIS WMI for this endpoint";
                AddOrphanedBinding(siteName, siteId, parsedBinding, bindingsByThumbprint, mismatchReason);
                return;
            }

            var iisBinding = new IISCertificateBinding
            {
                SiteName = siteName,
                SiteId = siteId.ToString(CultureInfo.InvariantCulture),
                Hostname = parsedBinding.Hostname,
                Port = parsedBinding.Port,
                IPAddress = parsedBinding.IPAddress,
                UsesSNI = parsedBinding.UsesSni
            };

            // Sets the match fields before the binding is filed under its thumbprint.
            ValidateCertificateMatch(iisBinding, thumbprint, certificatesByThumbprint);
            AddBindingToDictionary(iisBinding, thumbprint, bindingsByThumbprint);
        }

        private static void AddOrphanedBinding(string siteName, long siteId, ParsedHttpsBinding parsedBinding, Dictionary<string, List<IISCertificateBinding>> bindingsByThumbprint, string mismatchReason)
        {
            // The default reason is used only when the caller passes blank text.
            var orphanBinding = new IISCertificateBinding
            {
                SiteName = siteName,
                SiteId = siteId.ToString(),
                Hostname = parsedBinding.Hostname,
                Port = parsedBinding.Port,
                IPAddress = parsedBinding.IPAddress,
                UsesSNI = parsedBinding.UsesSni,
                HostnameMatches = false,
                MatchType = "Missing",
                MismatchReason = string.IsNullOrWhiteSpace(mismatchReason)
                    ? "No certificate configured for this HTTPS binding"
                    : mismatchReason
            };

            if (!bindingsByThumbprint.ContainsKey(string.Empty))
            {
                bindingsByThumbprint[string.Empty] = new List<IISCertificateBinding>();
            }

            // Sentinel empty thumbprint: see AddSiteWithoutHttpsBinding.
            bindingsByThumbprint[string.Empty].Add(orphanBinding);
        }

        private static ParsedHttpsBinding ParseHttpsBinding(ManagementBaseObject binding)
        {
            // Uses the same parser as the detail view, so the defaults are "*", 443 and an empty
            // hostname.
            ParseBindingInformation(binding, out var ipAddress, out var port, out var hostname);

            return new ParsedHttpsBinding()
            {
                IPAddress = ipAddress,
                Port = port,
                Hostname = hostname,
                UsesSni = IsSniEnabled(binding)
            };
        }

        private static SslBindingLookups BuildSslBindingLookups(ManagementScope scope)
        {
            SslBindingLookups lookups = new SslBindingLookups();
            // Only port buckets are built; ResolveThumbprintFromLookups picks within a bucket by
            // IP.
            BuildSslBindingLookup(scope, lookups.PortBindings);

            return lookups;
        }

        private static void BuildSslBindingLookup(
            ManagementScope scope,
            Dictionary<int, List<SslBindingReference>> portBindings)
        {
            // Reads the server's SSL endpoint registrations, each carrying the certificate hash
            // for one IP and port.
            var query = new ObjectQuery("SELECT IPAddress, Port, CertificateHash FROM SSLBinding");

            try
            {
                using var searcher = new ManagementObjectSearcher(scope, query);
                using var collection = searcher.Get();

                foreach (ManagementObject sslBinding in collection.Cast<ManagementObject>())
                {
                    using (sslBinding)
                    {
                        // The hash is normalized the same way as binding hashes so both sources
                        // produce comparable keys.
                        var thumbprint = NormalizeThumbprint(Convert.ToString(
                            GetManagementPropertyValue(sslBinding, "CertificateHash"),
                            CultureInfo.InvariantCulture));

                        // Registrations without a hash, or with a non-numeric port below, are
                        // skipped.
                        if (string.IsNullOrWhiteSpace(thumbprint))
                        {
                            continue;
                        }

                        if (!int.TryParse(
                            Convert.ToString(GetManagementPropertyValue(sslBinding, "Port"), CultureInfo.InvariantCulture),
                            NumberStyles.Integer,
                            CultureInfo.InvariantCulture,
                            out var port))
                        {
                            continue;
                        }

                        var ipAddress = NormalizeBindingIPAddress(Convert.ToString(
                            GetManagementPropertyValue(sslBinding, "IPAddress"),
                            CultureInfo.InvariantCulture));

                        // Several registrations can share a port with different IPs, so each port
                        // keeps a list.
                        if (!portBindings.TryGetValue(port, out var bindingsOnPort))
                        {
                            bindingsOnPort = new List<SslBindingReference>();
                            portBindings[port] = bindingsOnPort;
                        }

                        bindingsOnPort.Add(new SslBindingReference()
                        {
                            IPAddress = ipAddress,
                            Port = port,
                            Thumbprint = thumbprint
                        });
                    }
                }
            }
            catch (ManagementException mex)
            {
                // A failure leaves the lookup partly or fully empty; bindings without their own
                // hash then end up as Missing.
                _log.Warn("Could not read IIS SSLBinding metadata. IIS HTTPS bindings may be reported without certificate thumbprints.", mex);
            }
            catch (COMException cex)
            {
                _log.Warn("IIS SSLBinding metadata enumeration failed (COM). IIS HTTPS bindings may be reported without certificate thumbprints.", cex);
            }
        }

        private static string TryGetThumbprintFromBinding(ManagementBaseObject binding)
        {
            var value = GetManagementPropertyValue(binding, "CertificateHash");

            if (value == null)
            {
                return string.Empty;
            }

            // Byte hashes become hyphenated hex through BitConverter and the hyphens are then
            // removed, giving the same upper-case form as string hashes.
            if (value is byte[] bytes && bytes.Length > 0)
            {
                return NormalizeThumbprint(BitConverter.ToString(bytes));
            }

            // Any other value is read as text and normalized.
            return NormalizeThumbprint(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static string ResolveThumbprintFromLookups(SslBindingLookups lookups, string ipAddress, int port)
        {
            if (lookups == null)
            {
                return string.Empty;
            }

            var normalizedIp = NormalizeBindingIPAddress(ipAddress);

            // Preference on the same port: exact IP, then a registration for any IP, then the
            // first one registered. Example: a binding on port 443 with IP A and registrations for
            // * and A gives A's thumbprint; with only * it gives that one; with only B it gives
            // B's.
            if (lookups.PortBindings.TryGetValue(port, out var sslBindings) && sslBindings.Count > 0)
            {
                var exactMatch = sslBindings.FirstOrDefault(candidate => string.Equals(candidate.IPAddress, normalizedIp, StringComparison.OrdinalIgnoreCase));

                if (exactMatch != null)
                {
                    return exactMatch.Thumbprint;
                }

                var wildcardMatch = sslBindings.FirstOrDefault(candidate => string.Equals(candidate.IPAddress, "*", StringComparison.OrdinalIgnoreCase));

                if (wildcardMatch != null)
                {
                    return wildcardMatch.Thumbprint;
                }

                // Falls back to any registration on the port, even one for a different IP.
                return sslBindings[0].Thumbprint;
            }

            return string.Empty;
        }

        private static string NormalizeBindingIPAddress(string ipAddress)
        {
            var normalized = (ipAddress ?? string.Empty).Trim();

            if (string.IsNullOrWhiteSpace(normalized) || string.Equals(normalized, "0.0.0.0", StringComparison.OrdinalIgnoreCase) || string.Equals(normalized, "+", StringComparison.OrdinalIgnoreCase))
            {
                return "*";
            }

            return normalized;
        }

        private static string NormalizeThumbprint(string rawThumbprint)
        {
            if (string.IsNullOrWhiteSpace(rawThumbprint))
            {
                return string.Empty;
            }

            // Removes hyphens and spaces and uppercases, so "ab-cd ef" becomes "ABCDEF"; null or
            // blank input gives an empty string.
            return rawThumbprint.Replace("-", string.Empty).Replace(" ", string.Empty).Trim().ToUpperInvariant();
        }

        private static bool IsHttpsBinding(ManagementBaseObject binding)
        {
            var protocol = Convert.ToString(GetManagementPropertyValue(binding, "Protocol"), CultureInfo.InvariantCulture);
            // The protocol match ignores case; a missing protocol gives false.
            return string.Equals(protocol, "https", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSniEnabled(ManagementBaseObject binding)
        {
            var sslFlagsValue = GetManagementPropertyValue(binding, "SslFlags");

            if (sslFlagsValue == null)
            {
                return false;
            }

            // Only bit 1 of SslFlags is tested: 1 and 3 give true, 0 and 2 give false; a missing
            // or non-numeric value gives false.
            return int.TryParse(
                Convert.ToString(sslFlagsValue, CultureInfo.InvariantCulture),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out var sslFlags) && ((sslFlags & 1) == 1);
        }

        private static void ParseBindingInformation(ManagementBaseObject binding, out string ipAddress, out int port, out string hostname)
        {
            // The defaults remain whenever the string is missing or lacks the expected parts.
            ipAddress = "*";
            port = 443;
            hostname = string.Empty;

            var bindingInfo = Convert.ToString(GetManagementPropertyValue(binding, "BindingInformation"), CultureInfo.InvariantCulture);
            if (string.IsNullOrWhiteSpace(bindingInfo))
            {
                return;
            }

            // Parsing works from the right because the hostname comes last and an IPv6 address
            // contains colons itself. Example: "*:8443:shop" gives hostname "shop", endpoint
            // "*:8443", port 8443 and IP "*".
            var lastColon = bindingInfo.LastIndexOf(':');
            if (lastColon < 0)
            {
                return;
            }

            hostname = bindingInfo.Substring(lastColon + 1);
            var endpoint = bindingInfo.Substring(0, lastColon);
            var portSeparator = endpoint.LastIndexOf(':');

            // An endpoint without a colon is read as a bare port, so "8080:" gives port 8080 and
            // IP "*".
            if (portSeparator < 0)
            {
                if (int.TryParse(endpoint, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedPortOnlyValue))
                {
                    port = parsedPortOnlyValue;
                }

                return;
            }

            // A non-numeric port keeps 443 while the address part is still taken.
            if (int.TryParse(endpoint.Substring(portSeparator + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedPort))
            {
                port = parsedPort;
            }

            var addressPortion = endpoint.Substring(0, portSeparator);

            // An empty address part, as in ":443:", keeps "*".
            if (!string.IsNullOrWhiteSpace(addressPortion))
            {
                ipAddress = addressPortion;
            }
        }

        private static void ValidateCertificateMatch(IISCertificateBinding iisBinding, string thumbprint, Dictionary<string, Certificate> certificatesByThumbprint)
        {
            // The thumbprint here is already upper-case without separators, so a hit depends on
            // the caller's dictionary keys matching that form under its comparer.
            if (certificatesByThumbprint.TryGetValue(thumbprint, out var cert))
            {
                ValidateHostnameMatch(iisBinding, cert);
            }
            else
            {
                iisBinding.HostnameMatches = false;
                iisBinding.MatchType = "Missing";
                iisBinding.MismatchReason = $"Certificate with thumbprint {thumbprint} not found in monitored certificate stores";
            }
        }

        private static void AddBindingToDictionary(IISCertificateBinding iisBinding, string thumbprint, Dictionary<string, List<IISCertificateBinding>> bindingsByThumbprint)
        {
            // The list is created on first use so each thumbprint maps to all of its bindings
            // across every site.
            if (!bindingsByThumbprint.ContainsKey(thumbprint))
            {
                bindingsByThumbprint[thumbprint] = new List<IISCertificateBinding>();
            }

            bindingsByThumbprint[thumbprint].Add(iisBinding);
        }

        /// <summary>
        /// Validates that the IIS binding hostname matches the certificate subject name or SANs,
        /// including single-label wildcard matching.
        /// </summary>
        private static void ValidateHostnameMatch(IISCertificateBinding binding, Certificate cert)
        {
            // Hostname and subject are lowercased so the exact checks ignore case; the checks
            // below run in a fixed order and the first success sets the result.
            var hostname = binding.Hostname?.ToLowerInvariant() ?? string.Empty;
            if (string.IsNullOrEmpty(hostname))
            {
                // A binding without a host header accepts any name, so it is counted as matching.
                SetNoHostHeaderMatch(binding);
                return;
            }

            var subject = cert.SubjectSimpleName?.ToLowerInvariant() ?? string.Empty;

            // Step 1: Exact match on subject name
            if (TryExactMatch(binding, hostname, subject)) return;

            // Step 2: Exact match on SAN
            if (TrySANMatch(binding, hostname, cert.SubjectAlternativeNames)) return;

            // Step 3: Wildcard match on subject name (*.domain.com matches exactly one level deep)
            if (TryWildcardSubjectMatch(binding, hostname, subject)) return;

            // Step 4: Wildcard match on SANs
            if (TryWildcardSANMatch(binding, hostname, cert.SubjectAlternativeNames)) return;

            // No match found
            SetMismatch(binding, hostname, subject, cert.SubjectAlternativeNames);
        }

        private static void SetNoHostHeaderMatch(IISCertificateBinding binding)
        {
            binding.HostnameMatches = true;
            binding.MatchType = "NoHostHeader";
            binding.IsWildcardMatch = false;
        }

        private static bool TryExactMatch(IISCertificateBinding binding, string hostname, string subject)
        {
            if (subject == hostname)
            {
                binding.HostnameMatches = true;
                binding.MatchType = "Exact";
                binding.IsWildcardMatch = false;
                return true;
            }
            return false;
        }

        private static bool TrySANMatch(IISCertificateBinding binding, string hostname, List<string> sans)
        {
            // A null SAN list counts as no match.
            if (sans?.Any(san => san.Equals(hostname, StringComparison.OrdinalIgnoreCase)) == true)
            {
                binding.HostnameMatches = true;
                binding.MatchType = "SAN";
                binding.IsWildcardMatch = false;
                return true;
            }
            return false;
        }

        private static bool TryWildcardSubjectMatch(IISCertificateBinding binding, string hostname, string subject)
        {
            // Only a leading "*." is treated as a wildcard; the remainder must follow the
            // hostname's first label exactly.
            if (subject.StartsWith("*."))
            {
                string wildcardDomain = subject.Substring(2);
                if (IsValidWildcardMatch(hostname, wildcardDomain))
                {
                    binding.HostnameMatches = true;
                    binding.MatchType = "Wildcard";
                    binding.IsWildcardMatch = true;
                    return true;
                }
            }
            return false;
        }

        private static bool TryWildcardSANMatch(IISCertificateBinding binding, string hostname, List<string> sans)
        {
            if (sans == null) return false;

            var wildcardMatch = sans
                .Where(san => san.StartsWith("*."))
                .FirstOrDefault(san => IsValidWildcardMatch(hostname, san.Substring(2)));

            if (wildcardMatch != null)
            {
                binding.HostnameMatches = true;
                binding.MatchType = "Wildcard";
                binding.IsWildcardMatch = true;
                return true;
            }
            return false;
        }

        private static bool IsValidWildcardMatch(string hostname, string wildcardDomain)
        {
            // Hostname must end with wildcard domain and have exactly one additional label
            // Example: *.contoso.com matches test.contoso.com but NOT www.test.contoso.com
            if (!hostname.EndsWith("." + wildcardDomain, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // The label is the part before "." plus the wildcard domain: hostname "a.b.test" with
            // domain "b.test" leaves "a", which matches, while "x.a.b.test" leaves "x.a", which
            // contains a dot and fails.
            var label = hostname.Substring(0, hostname.Length - wildcardDomain.Length - 1);
            return label.Length > 0 && label.IndexOf('.') < 0;
        }

        private static void SetMismatch(IISCertificateBinding binding, string hostname, string subject, List<string> sans)
        {
            binding.HostnameMatches = false;
            binding.MatchType = "Mismatch";
            binding.IsWildcardMatch = false;

            binding.MismatchReason = $"Hostname '{hostname}' does not match certificate subject '{subject}'";

            if (sans != null && sans.Count > 0)
            {
                // Example: host "shop", subject "other" and 2 SANs give "Hostname 'shop' does not
                // match certificate subject 'other' or any of 2 Subject Alternative Name(s)".
                binding.MismatchReason += $" or any of {sans.Count} Subject Alternative Name(s)";
            }
        }

        /// <summary>
        /// SSL registrations grouped by port, built once per collection run and shared across all
        /// sites.
        /// </summary>
        private sealed class SslBindingLookups
        {
            internal Dictionary<int, List<SslBindingReference>> PortBindings { get; } = new();
        }

        /// <summary>
        /// One SSL registration with its normalized IP, port and normalized thumbprint.
        /// </summary>
        private sealed class SslBindingReference
        {
            internal string IPAddress { get; set; }
            internal int Port { get; set; }
            internal string Thumbprint { get; set; }
        }

        /// <summary>
        /// BindingInformation split into address, port and hostname, plus the SNI flag, for one
        /// HTTPS binding.
        /// </summary>
        private sealed class ParsedHttpsBinding
        {
            internal string IPAddress { get; set; }
            internal int Port { get; set; }
            internal string Hostname { get; set; }
            internal bool UsesSni { get; set; }
        }
    }
}

/*
 * Part of the ServiceApi class that serves four kinds of administrator requests: orchestration
 * diagrams, CSV exports, tracking-setting lists and a group summary. For a diagram,
 * CreateOrchestrationOverviewImage finds the orchestration's assembly as installed on this machine
 * and builds an OrchestrationOverviewImage, which RenderOrchestrationImage draws on a separate STA
 * thread and returns as PNG bytes. CSV_Download validates its arguments, then picks one of three
 * handlers by category and resource name; each handler adds a single Transfer to a one-item
 * Collection. List and BizTalkGroupInformation each build an anonymous data object and pair it
 * with named templates before wrapping it in an OK response.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.BizTalk.ExplorerOM;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Actions;
using Gallerel.MonitoringAgent.BizTalk.Models.BizTalk;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.ViewModels;

namespace Gallerel.MonitoringAgent.BizTalk
{
    public partial class ServiceApi : ServiceApiBase, Contracts.IBizTalkContract
    {
        /// <summary>
        /// Creates the orchestration overview image by locating the local assembly and rendering it.
        /// </summary>
        private Microsoft.Services.Tools.BizTalkOM.OrchestrationOverviewImage CreateOrchestrationOverviewImage(BtsOrchestration orchestration)
        {
            IServiceSettings settings = _settings;
            var assemblyHelper = new AssemblyHelper(ref settings, _sourceManager);
            var allAssemblies = assemblyHelper.GetAllAssemblies();
            // Matches the orchestration's assembly DisplayName against each assembly's FullName
            // with an exact, case-sensitive comparison; the first match wins and null means the
            // assembly is not registered.
            var biztalkAssembly = allAssemblies.FirstOrDefault(x => x.FullName == orchestration.BtsAssembly.DisplayName);

            if (biztalkAssembly == null)
            {
                LogDebug($"CreateOrchestrationOverviewImage() - BizTalk Assembly with full name {orchestration.BtsAssembly.DisplayName} not found.");
            }

            // Runs even when no assembly was found, because GetLocalAssemblyLocation returns null
            // for a null assembly; the single check below then handles both failures.
            var assemblyLocation = GetLocalAssemblyLocation(biztalkAssembly);

            if (biztalkAssembly == null || assemblyLocation == null)
            {
                // The helper builds and logs the exception and this line throws it; the message
                // reports whether the current process runs as a local administrator.
                throw CreateAssemblyNotFoundException(biztalkAssembly, assemblyLocation, IsCurrentUserLocalAdmin());
            }

            // Appends ".dll" only when the name lacks it, ignoring case. For example
            // "Orders.Processes" becomes "Orders.Processes.dll", while "Orders.Processes.DLL"
            // stays unchanged.
            var dllExtension = (biztalkAssembly.Name.ToLower().EndsWith(".dll") ? String.Empty : ".dll");
            var assemblyName = $"{biztalkAssembly.Name}{dllExtension}";

            LogDebug($"CreateOrchestrationOverviewImage() - Using AssemblyLocations: {JsonConvert.SerializeObject(assemblyLocation)}");

            // The file path is the location folder registered for this server joined with the
            // assembly file name from above.
            var assemblyPath = Path.Combine(assemblyLocation.Path, assemblyName);
            LogDebug($"CreateOrchestrationOverviewImage() - Calling OrchestrationOverviewImage with path '{assemblyPath}'");

            var orchestrationOverviewImage = new Microsoft.Services.Tools.BizTalkOM.OrchestrationOverviewImage(orchestration, assemblyPath);

            return orchestrationOverviewImage;
        }

        /// <summary>
        /// Gets the assembly location for the current machine.
        /// </summary>
        private static AssemblyLocations GetLocalAssemblyLocation(BizTalkAssembly biztalkAssembly)
        {
            if (biztalkAssembly == null)
                return null;

            // Both names are lower-cased so the server match ignores case; returns the first
            // location on this machine, or null if the assembly is not deployed here.
            return biztalkAssembly.LocationList.FirstOrDefault(x => x.Server.Name.ToLower() == Environment.MachineName.ToLower());
        }

        /// <summary>
        /// Checks if the current user is a local administrator.
        /// </summary>
        private static bool IsCurrentUserLocalAdmin()
        {
            // The identity is disposed once the role check returns; the check tests the groups in
            // the current process token.
            using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
            {
                var principal = new System.Security.Principal.WindowsPrincipal(identity);
                return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Renders a BizTalk orchestration image on an STA thread and returns the PNG bytes.
        /// </summary>
        private static byte[] RenderOrchestrationImage(BtsOrchestration orchestration, Microsoft.Services.Tools.BizTalkOM.OrchestrationOverviewImage orchestrationOverviewImage)
        {
            // Both locals are captured by the worker lambda, written on that thread and read here
            // only after Join succeeds.
            System.Drawing.Bitmap imageBitmap = null;
            Exception renderException = null;

            // GetImage runs on a dedicated thread so that thread can be set to STA. Its exception
            // is stored rather than rethrown, because an unhandled exception on a worker thread
            // would end the whole process.
            var thread = new Thread(() =>
            {
                try
                {
                    imageBitmap = orchestrationOverviewImage.GetImage(false);
                }
                catch (Exception exception)
                {
                    renderException = exception;
                }
            });

            // The apartment state must be set before Start; setting it on a thread that has
            // already started throws.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Waits at most 120000 ms, that is two minutes. On timeout the worker is not stopped
            // and keeps running, while the caller gets a TimeoutException.
            if (!thread.Join(120000))
                throw new TimeoutException("Attempt to generate orchestration image timed out.");

            // A null bitmap covers both a rendering failure, whose exception becomes the inner
            // exception, and a GetImage call that returned null, where the inner exception is
            // null.
            if (imageBitmap == null)
            {
                throw new InvalidOperationException(
                    $"Rendering the image for orchestration '{orchestration.FullName}' produced no image.",
                    renderException);
            }

            // The bitmap is disposed after it is encoded; ToArray copies the encoded PNG so the
            // returned bytes outlive the stream.
            using (imageBitmap)
            using (var memoryStream = new MemoryStream())
            {
                imageBitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Creates a FileNotFoundException for assembly not found scenarios.
        /// </summary>
        private Exception CreateAssemblyNotFoundException(BizTalkAssembly biztalkAssembly, AssemblyLocations assemblyLocation, bool localAdmin)
        {
            // GetServerInfo accepts a null location and then yields "Unknown server".
            var serverInfo = GetServerInfo(assemblyLocation);
            // The null-conditional access matters: the assembly itself may be null here, and the
            // name in the message is then empty.
            LogError($"CreateOrchestrationOverviewImage() - Assembly '{biztalkAssembly?.FullName}' for Orchestration not found for server: ({serverInfo})", null);

            return new FileNotFoundException($"Assembly: {biztalkAssembly?.Name} not found on the same server: {serverInfo} as the agent. Local administrator privileges: '{localAdmin}'");
        }

        /// <summary>
        /// Gets server information from an assembly location.
        /// </summary>
        private static string GetServerInfo(AssemblyLocations assemblyLocation)
        {
            // Any exception while reading server properties is swallowed, so the error text simply
            // lacks server details.
            try
            {
                if (assemblyLocation?.Server == null)
                {
                    return "Unknown server";
                }

                // The status message is appended only when the status is not Success. For example,
                // a server "BTS01" with Success gives "BTS01 Status: Success" with no suffix.
                var statusMessage = assemblyLocation.Server.Status != ResourceStatusCode.Success
                    ? $" - {assemblyLocation.Server.StatusMessage}"
                    : String.Empty;

                return $"{assemblyLocation.Server.Name} Status: {assemblyLocation.Server.Status}{statusMessage}";
            }
            catch (Exception)
            {
                // ignored
                return String.Empty;
            }
        }

        /// <summary>
        /// Creates a Transfer object from content bytes.
        /// </summary>
        private static Transfer CreateFileTransfer(string name, string contentType, byte[] content)
        {
            // A null content array gives Size 0 rather than throwing; every transfer is marked for
            // download.
            return new Transfer
            {
                Name = name,
                ContentType = contentType,
                Size = content == null ? 0 : content.Length,
                Content = content,
                Format = FileFormat.RAW
            };
        }

        /// <summary>
        /// Export a BizTalk Artifact based on its type.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="identifier">The identifier that should contain the name of the Host to export Host Instances for.</param>
        /// <returns></returns>
        public ApiCollection CSV_Download(string resourceName, string categoryName, string applicationName, string identifier)
        {
            try
            {
                // The three names are rewritten in place before validation, so validation and the
                // category checks below see the same values.
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // A non-null result is an error response, returned unchanged to the caller.
                var validationError = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

                if (validationError != null)
                {
                    return validationError;
                }

                // The settings are passed by reference into InstanceHelper; the same local is
                // later handed to HostHelper for the configuration overview.
                var settings = _settings as IServiceSettings;
                var handler = new InstanceHelper(ref settings, _sourceManager);

                var widget = new Collection();
                widget.Items = new List<Item>();

                // Checks run in this order and the first match wins. The suspended-instance
                // categories, including "Group", are tested on category alone, while both
                // health-check branches also need a matching resource name.
                if (IsSuspendedInstancesCategory(categoryName))
                {
                    return HandleSuspendedInstancesCsv(resourceName, categoryName, applicationName, identifier, handler, widget);
                }

                if (IsHealthCheckSuspendedInstances(categoryName, resourceName))
                {
                    return HandleHealthCheckSuspendedCsv(resourceName, categoryName, handler, widget);
                }

                if (IsHealthCheckConfigurationOverview(categoryName, resourceName))
                {
                    return HandleHealthCheckConfigurationCsv(settings, handler, widget);
                }

                // Any category or resource name that matches none of the branches gets a not-found
                // response with ORCHESTRATION_NOT_FOUND_CODE.
                return Response_NotFound(ORCHESTRATION_NOT_FOUND_CODE, "Wrong Category", "The category used for this action has no implementation");
            }
            catch (Exception exception)
            {
                // The exception details go only to the log; the caller receives a generic message
                // that points to the diagnostics file.
                var resultMessage = "There is a problem creating the CSV file";
                LogError(resultMessage, exception);

                return Response_FromMessage($"{resultMessage}. Please contact the System Administrator to troubleshoot this issue. There is additional information in the diagnostics file.");
            }
        }

        private static bool IsSuspendedInstancesCategory(string categoryName)
        {
            // Prefix matching lets category names with extra trailing text still match. "Group" is
            // compared through Strings.Compare with its third argument set to true.
            return categoryName.StartsWith("Suspended instance(s) (resumable)")
                || categoryName.StartsWith("Suspended instance(s) (not resumable)")
                || Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Group", true);
        }

        private static bool IsHealthCheckSuspendedInstances(string categoryName, string resourceName)
        {
            return Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Health Check", true)
                   && Gallerel.Libraries.Common.Generic.Strings.Compare(resourceName, "Suspended instances");
        }

        private static bool IsHealthCheckConfigurationOverview(string categoryName, string resourceName)
        {
            return Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Health Check", true)
                   && Gallerel.Libraries.Common.Generic.Strings.Compare(resourceName, "BizTalk configuration overview");
        }

        private ApiCollection HandleSuspendedInstancesCsv(string resourceName, string categoryName, string applicationName, string identifier, InstanceHelper handler, Collection widget)
        {
            // Preconditions run in order: the monitor-agent database must be enabled, reachable,
            // and the identifier must parse, before any data is read.
            if (!_settings.UseMonitorAgentDatabase)
            {
                return Response_MonitorAgentDatabase_NotActivated();
            }

            var suspendedInstancesDataAccess = new SuspendedInstancesDataAccess(_settings.MonitorAgentConnectionString);

            if (!suspendedInstancesDataAccess.CanConnect)
            {
                return Response_MonitorAgentDatabase_NoConnection();
            }

            // The identifier carries the filter as JSON. The literal null parses to a null filter
            // and is rejected as bad input; malformed JSON throws and is caught by CSV_Download's
            // handler.
            var historyFilter = JsonConvert.DeserializeObject<HistoryFilter>(identifier);

            if (historyFilter == null)
            {
                return Response_BadInput();
            }

            // For the Group category this can overwrite applicationName, so it must run before the
            // null check below.
            var filteredApplicationNames = BuildFilteredApplicationNames(categoryName, historyFilter, ref applicationName);

            // A Group request may omit the application name if its filter lists at least one
            // application, because the first filtered name fills it in.
            if (applicationName == null)
            {
                return Response_BadInput();
            }

            var fileTransfer = GenerateSuspendedInstancesCsv(resourceName, categoryName, applicationName, historyFilter, filteredApplicationNames, suspendedInstancesDataAccess, handler);

            widget.Items.Add(new Item
            {
                Data = fileTransfer
            });

            return Response_Ok(widget);
        }

        private List<App> BuildFilteredApplicationNames(string categoryName, HistoryFilter historyFilter, ref string applicationName)
        {
            var filteredApplicationNames = new List<App>();

            // Only the Group category with a non-empty filter list changes anything. For example,
            // a filter listing apps A and B yields a list of A and B, and applicationName becomes
            // "A".
            if (Gallerel.Libraries.Common.Generic.Strings.Compare(categoryName, "Group") && historyFilter.FilterApplicationName.Count > 0)
            {
                foreach (var app in historyFilter.FilterApplicationName)
                {
                    filteredApplicationNames.Add(new App
                    {
                        Name = app.Name
                    });
                }

                applicationName = historyFilter.FilterApplicationName[0].Name;
            }

            return filteredApplicationNames;
        }

        private Transfer GenerateSuspendedInstancesCsv(string resourceName, string categoryName, string applicationName, HistoryFilter historyFilter, List<App> filteredApplicationNames, SuspendedInstancesDataAccess suspendedInstancesDataAccess, InstanceHelper handler)
        {
            // A single first page of up to 50000 rows is fetched, so larger result sets are cut at
            // that size in the export.
            var pageIndex = 1;
            var csvDelimiter = _settings.CSVDelimiter;
            SuspendedInstancesPagingListViewModel model;

            // History requests read archived records through the passed data-access object and use
            // the history converter; otherwise current instances are read and use the instance
            // converter. Both use the configured CSV delimiter.
            if (historyFilter.IsHistory)
            {
                model = GetSuspendedHistoryViewModel(resourceName, categoryName, applicationName, pageIndex,
                    historyFilter.DateTimeFrom, historyFilter.DateTimeTo, historyFilter.ErrorDescription,
                    historyFilter.ReasonsIds, historyFilter.FilterActivityIdentity, suspendedInstancesDataAccess, 50000, filteredApplicationNames);

                return handler.ConvertSuspendedHistoryToCSV(model, csvDelimiter);
            }
            else
            {
                model = GetSuspendedInstancesByFilter(resourceName, categoryName, applicationName, pageIndex, 50000,
                    historyFilter.DateTimeFrom, historyFilter.DateTimeTo, historyFilter.ErrorDescription,
                    historyFilter.ReasonsIds, historyFilter.FilterActivityIdentity, filteredApplicationNames, true);

                return handler.ConvertSuspendedInstancesToCSV(model, csvDelimiter);
            }
        }

        private ApiCollection HandleHealthCheckSuspendedCsv(string resourceName, string categoryName, InstanceHelper handler, Collection widget)
        {
            // The per-month view for this resource and category is turned directly into the CSV
            // transfer.
            var byMonthViewModel = GetSuspendedInstancesByMonthViewModel(resourceName, categoryName);
            var fileTransfer = handler.ConvertSuspendedHistoryByMonthToCSV(byMonthViewModel, _settings.CSVDelimiter);

            widget.Items.Add(new Item
            {
                Data = fileTransfer
            });

            return Response_Ok(widget);
        }

        private ApiCollection HandleHealthCheckConfigurationCsv(IServiceSettings settings, InstanceHelper handler, Collection widget)
        {
            var hostHelper = new HostHelper(ref settings, _sourceManager);
            // Requests page 1 with a page size of 1000000 so that the whole overview comes back in
            // one page.
            var overviewList = hostHelper.GetBizTalkConfigurationOverview(1, 1000000);
            var fileTransfer = handler.ConvertBizTalkOverviewToCSV(overviewList, _settings.CSVDelimiter);

            widget.Items.Add(new Item
            {
                Data = fileTransfer
            });

            return Response_Ok(widget);
        }


        /// <summary>
        /// List action.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        public ApiCollection List(string resourceName, string categoryName, string applicationName)
        {
            // Validation runs outside the try block, so an exception thrown during validation is
            // not turned into the 500 response below.
            var validationError = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (validationError != null)
            {
                return validationError;
            }

            try
            {
                // totalResources comes back through the out parameter and is reported as
                // NumberOfResources.
                var resources = GetBizTalkTrackingForListAction(resourceName, out var totalResources, null);
                var nrOfPorts = 0;

                switch (resourceName)
                {
                    case "Pipelines":
                        // Uses reflection to count, across all resources, the ports whose Status
                        // equals Trilean.True. For example, one resource with port statuses True
                        // and False plus another with True gives 2. Each item must expose a Ports
                        // property of type List<object>, and each port an int-convertible Status.
                        if (resources != null && resources.Count > 0)
                            nrOfPorts = resources.SelectMany(x => (List<object>)x.GetType().GetProperty("Ports").GetValue(x, null)).Count(y => (int)y.GetType().GetProperty("Status").GetValue(y, null) == (int)Trilean.True);
                        break;
                    case "Orchestrations":
                        if (resources != null && resources.Count > 0)
                            nrOfPorts = resources.SelectMany(x => (List<object>)x.GetType().GetProperty("Ports").GetValue(x, null)).Count(y => (int)y.GetType().GetProperty("Status").GetValue(y, null) == (int)Trilean.True);
                        break;
                }

                var widget = new Collection();

                // A resource name not listed here leaves Template unset, though the data is still
                // returned.
                switch (resourceName)
                {
                    case "Orchestrations":
                        widget.Template = GetTemplates(new List<string> { "_CommonScripts", "TrackingList_Scripts", "TrackingListOrchestrations" });
                        break;
                    case "Receive ports":
                        widget.Template = GetTemplates(new List<string> { "_CommonScripts", "TrackingList_Scripts", "TrackingListReceivePorts" });
                        break;
                    case "Receive ports Request/Response":
                        widget.Template = GetTemplates(new List<string> { "_CommonScripts", "TrackingList_Scripts", "TrackingListReceivePortsReqResp" });
                        break;
                    case "Send Ports":
                        widget.Template = GetTemplates(new List<string> { "_CommonScripts", "TrackingList_Scripts", "TrackingListSendPorts" });
                        break;
                    case "Send ports Solicit/Response":
                        widget.Template = GetTemplates(new List<string> { "_CommonScripts", "TrackingList_Scripts", "TrackingListSendPortsReqResp" });
                        break;
                    case "Pipelines":
                        widget.Template = GetTemplates(new List<string> { "_CommonScripts", "TrackingList_Scripts", "TrackingListPipelines" });
                        break;
                }

                // The anonymous object is what the templates consume; the port count above appears
                // as NumberOfMismatches.
                var data = new
                {
                    Name = resourceName,
                    CategoryName = categoryName,
                    Title = "Tracking settings for",
                    GroupName = _sourceManager.BizTalkGroupName,
                    ResourceName = resourceName,
                    NumberOfResources = totalResources,
                    NumberOfMismatches = nrOfPorts,
                    Applications = resources,
                    Action = "List",
                    TrackingSettings = new
                    {
                        DisableOrchestrationTracking = _settings.Tracking.DisableOrchestrationTracking
                    }
                };

                widget.Items = new List<Item> { new Item { Data = data } };

                return Response_Ok(widget);
            }
            catch (Exception exception)
            {
                // LogFailure yields the message text sent to the caller in the 500 response.
                var message = new ExecutedActionMessage
                {
                    Message = LogFailure($"Could not list tracking for '{resourceName}' from BizTalk",
                        exception),
                    StatusOk = false
                };

                LogError($"Could not list tracking for '{resourceName}' from BizTalk",
                    exception);

                return Response_InternalServerError("500", "Exception", message.Message);
            }
        }

        /// <summary>
        /// Get information from BizTalk Group and return a collection representing it in List Action.
        /// </summary>
        public ApiCollection BizTalkGroupInformation(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                var settings = _settings as IServiceSettings;

                // Get group with all information
                var group = _sourceManager.Connector.GetExtendedGroupInformation();

                // Populate Host Running State
                var hostHelper = new HostHelper(ref settings);

                foreach (var host in group.ServiceHosts)
                {
                    // Sets each host's running state in place; it must run before the stopped-host
                    // count below, which reads IsRunning.
                    hostHelper.GetHostRunningState(host);
                }

                // Calculate
                var nrOfDisabledReceiveLocations = group.ReceiveLocations.Count(rl => rl.Enabled == false);
                // Each count is a number of problems: disabled receive locations, send ports not
                // Started, send port groups without Success status, and orchestrations not
                // Started.
                var nrOfStoppedSendPorts = group.SendPorts.Count(sp => sp.PortStatus != (int)PortStatus.Started);
                var notStartedSendPortGroups = group.SendPortGroups.Count(spg => spg.StatusCode != ResourceStatusCode.Success);
                var stoppedOrchestrations = group.Orchestrations.Count(o => o.Status != (int)OrchestrationStatus.Started);
                var nrOfStoppedHostProcess = group.ServiceHosts.Count(h => h.IsRunning == false);

                // The suspended count is read only if the monitor-agent database can be reached;
                // otherwise it stays 0.
                var suspendedInstancesDataAccess = new SuspendedInstancesDataAccess(_settings.MonitorAgentConnectionString);

                long totalSuspended = 0;

                if (suspendedInstancesDataAccess.CanConnect)
                {
                    // The async count is waited on synchronously; GetAwaiter().GetResult()
                    // rethrows the original exception rather than an AggregateException, and the
                    // catch below turns it into a 500 response.
                    totalSuspended = suspendedInstancesDataAccess.CountAllActiveAsync(_settings.SqlCommandTimeoutSeconds).GetAwaiter().GetResult();
                }

                // Fill information
                var group_ = new
                {
                    Name = group.FullName,
                    ApplicationsCount = group.Applications.Count,
                    ReceiveLocationsCount = nrOfDisabledReceiveLocations,
                    SendPortsCount = nrOfStoppedSendPorts,
                    StoppedHostInstanceCount = nrOfStoppedHostProcess,
                    ReceiveLocationsCountClass = nrOfDisabledReceiveLocations > 0 ? "danger" : string.Empty,
                    SendPortGroupsCount = notStartedSendPortGroups,
                    OrchestrationsCount = stoppedOrchestrations,
                    SuspendedMessagesCount = totalSuspended,
                    SuspendedMessagesThreshold = _settings.SuspendedInstancesThreshold
                };

                // Connection was successful
                var widget = new Collection
                {
                    Items = new List<Item> { new Item { Data = group_, } },
                    Template = GetTemplates(new List<string>
                        { "_CommonScripts", "GroupInformation" })
                };

                return Response_Ok(widget);
            }
            catch (Exception exception)
            {
                var message = new ExecutedActionMessage
                {
                    Message = LogFailure($"Failed to retrieve BizTalk Group information '{resourceName}'",
                        exception),
                    StatusOk = false
                };

                // Failures reading group or host state come back as a 500 response whose text is
                // produced by LogFailure.
                return Response_InternalServerError("500", "Exception", message.Message);
            }
        }
    }
}

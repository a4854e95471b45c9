/*
 * Serves dashboard and export actions for a monitored BizTalk group, returning every result as an
 * ApiCollection built through the Response_ helpers. CSV_Download checks the category, then hands
 * off to one of three CSV builders: current or historical suspended instances, suspended instances
 * by month, or the configuration overview. Each builder wraps one file transfer in a single Item.
 * List, BizTalkGroupInformation and InstanceInformationOverview read tracking, group and instance
 * data through _sourceManager and the helper classes, and send it back with named templates.
 * SaveThresholds writes Spool or Tracking Data thresholds into the settings file. All actions read
 * the shared _settings, and each catches exceptions and turns them into an error response.
 */
using Microsoft.BizTalk.ExplorerOM;
using Microsoft.BizTalk.Operations;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.BizTalk.Contracts;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Actions;
using Gallerel.MonitoringAgent.BizTalk.Models.BizTalk;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;
using Gallerel.MonitoringAgent.BizTalk.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using File = Gallerel.Libraries.Models.Generic.File;

namespace Gallerel.MonitoringAgent.BizTalk
{
    /// <summary>
    /// This class contains the implementation of the BizTalk MonitorAgent service 
    /// handling all the triggered actions.
    /// </summary>
    public partial class ServiceApi : ServiceApiBase, IBizTalkContract
    {
        #region Settings

        /// <summary>
        /// Holds a port name, its suspended-instances port type and whether the port belongs to an
        /// application rather than the group.
        /// </summary>
        private sealed class SuspendedInstancePortInfo
        {
            public string PortName
            {
                get;
                set;
            }

            public SuspendedInstansesPortType PortType
            {
                get;
                set;
            }

            public bool IsApplicationLevel
            {
                get;
                set;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Create file transfer object from orchestration and bitmap
        /// </summary>
        private File.Transfer CreateFileTransfer(BtsOrchestration orchestration, byte[] rawBitmap)
        {
            // Content is passed through as given, so a null bitmap gives a transfer with null
            // Content and Size 0. The Name comes from the orchestration's FullName.
            var file = new File.Transfer
            {
                Name = orchestration.FullName,
                ContentType = "application/octet-stream",
                Size = (rawBitmap == null ? 0 : rawBitmap.Length),
                Content = rawBitmap,
                Format = File.FileFormat.image
            };
            return file;
        }
        #endregion
        #region CSV Download Action

        /// <summary>
        /// Action: Download CSV content for BizTalk as Base64 for Suspended Instances tab with Resource "Suspended instance(s) (resumable)."
        /// </summary>
        /// <param name="resourceName">Resource Name, typically the BizTalk Group or Application that are being monitored.</param>
        /// <param name="categoryName">The Category type of the Resource Name</param>
        /// <param name="applicationName">The Application that are being monitored</param>
        /// <param name="identifier">The Filters used</param>
        /// <returns>ApiCollection</returns>
        public ApiCollection CSV_Download(string resourceName, string categoryName, string applicationName, string identifier)
        {
            try
            {
                // The three values are passed by ref, so any rewrite made here is what validation,
                // the category checks and the CSV builders all see.
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // A non-null result is an error response that ends the action before any helper is
                // built.
                var validation = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
                if (validation != null) return validation;

                // The helpers take settings by ref, so a local copy is passed; if a helper
                // reassigns it, only this local changes, not the _settings field.
                IServiceSettings settings = this._settings;

                var handler = new InstanceHelper(ref settings, _sourceManager);
                var collection = new Collection();
                collection.Items = new List<Item>();

                // The checks run in this order, and "Group" counts as a suspended-instances
                // category, so a Group request never reaches the Health Check branches.
                if (IsSuspendedInstancesCategory(categoryName))
                {
                    return HandleSuspendedInstancesCsv(resourceName, categoryName, applicationName, identifier, handler, collection);
                }

                // Health Check dashboard: Suspended instances
                if (IsHealthCheckSuspendedInstances(categoryName, resourceName))
                {
                    return HandleHealthCheckSuspendedCsv(resourceName, categoryName, handler, collection);
                }

                // Health Check dashboard: Configuration ConfigurationOverview
                if (IsHealthCheckConfigurationOverview(categoryName, resourceName))
                {
                    return HandleHealthCheckConfigurationCsv(settings, handler, collection);
                }

                // Reached only when none of the three category tests matched.
                return Response_NotFound("404", "Wrong Category", "The category used for this action has no implementation");
            }
            catch (Exception error)
            {
                var message = "There is a problem creating the CSV file";
                // The full exception goes to the log, while the caller gets only a generic message
                // pointing to the diagnostics file.
                LogError(message, error);

                return Response_FromMessage(message + ". Please contact the System Administrator to troubleshoot this issue. There is additional information in the diagnostics file.");
            }
        }

        /// <summary>
        /// Matches the two suspended-instance tab categories by prefix, so names with trailing text
        /// such as counts still match, and matches "Group" by comparison. A null categoryName makes
        /// StartsWith throw, which CSV_Download's catch turns into its generic error.
        /// </summary>
        private static bool IsSuspendedInstancesCategory(string categoryName)
        {
            return categoryName.StartsWith("Suspended instance(s) (resumable)") ||
                   categoryName.StartsWith("Suspended instance(s) (not resumable)") ||
                   Strings.Compare(categoryName, "Group", true);
        }

        /// <summary>
        /// Both values must match: a Health Check category and the exact resource "Suspended
        /// instances".
        /// </summary>
        private static bool IsHealthCheckSuspendedInstances(string categoryName, string resourceName)
        {
            return Strings.Compare(categoryName, "Health Check", true) &&
                   Strings.Compare(resourceName, "Suspended instances");
        }

        /// <summary>
        /// Same pattern as the suspended check, but for the "BizTalk configuration overview"
        /// resource.
        /// </summary>
        private static bool IsHealthCheckConfigurationOverview(string categoryName, string resourceName)
        {
            return Strings.Compare(categoryName, "Health Check", true) &&
                   Strings.Compare(resourceName, "BizTalk configuration overview");
        }

        private ApiCollection HandleSuspendedInstancesCsv(
            string resourceName,
            string categoryName,
            string applicationName,
            string identifier,
            InstanceHelper handler,
            Collection collection)
        {
            // This export reads only from the monitor agent database, so it stops early when that
            // database is switched off in settings or cannot be reached.
            if (!_settings.UseMonitorAgentDatabase)
            {
                return Response_MonitorAgentDatabase_NotActivated();
            }

            var suspendedInstancesDataAccess = new SuspendedInstancesDataAccess(_settings.MonitorAgentConnectionString);
            if (!suspendedInstancesDataAccess.CanConnect)
            {
                return Response_MonitorAgentDatabase_NoConnection();
            }

            // The identifier carries the filter as JSON. A JSON literal null gives a null filter
            // and a bad-input response, while malformed JSON throws and is handled by
            // CSV_Download's catch.
            var historyFilter = JsonConvert.DeserializeObject<HistoryFilter>(identifier);
            if (historyFilter == null)
            {
                return Response_BadInput();
            }

            // This call may replace applicationName with the first filtered application. The null
            // check that follows tests the value after that replacement, so a Group request with
            // at least one filter application passes even if no application name was sent.
            var filteredApplicationNames = BuildFilteredApplicationNames(categoryName, historyFilter, ref applicationName);
            if (applicationName == null)
            {
                return Response_BadInput();
            }

            var csvTransfer = GenerateSuspendedInstancesCsv(
                resourceName,
                categoryName,
                applicationName,
                historyFilter,
                filteredApplicationNames,
                suspendedInstancesDataAccess,
                handler);

            collection.Items.Add(new Item
            {
                Data = csvTransfer
            });

            return Response_Ok(collection);
        }

        /// <summary>
        /// Fills the list only when the category compares equal to "Group" and the filter names at
        /// least one application. Example: filters [A, B] give a list of A and B and set
        /// applicationName to A. In every other case the list is empty and applicationName is
        /// unchanged.
        /// </summary>
        private List<App> BuildFilteredApplicationNames(string categoryName, HistoryFilter historyFilter, ref string applicationName)
        {
            var filteredApplicationNames = new List<App>();

            if (Strings.Compare(categoryName, "Group") && historyFilter.FilterApplicationName.Count > 0)
            {
                foreach (var filterApp in historyFilter.FilterApplicationName)
                {
                    filteredApplicationNames.Add(new App
                    {
                        Name = filterApp.Name
                    });
                }

                // The first filter entry becomes the single application name passed on to the
                // query methods, next to the full list.
                applicationName = historyFilter.FilterApplicationName[0].Name;
            }

            return filteredApplicationNames;
        }

        private File.Transfer GenerateSuspendedInstancesCsv(
            string resourceName,
            string categoryName,
            string applicationName,
            HistoryFilter historyFilter,
            List<App> filteredApplicationNames,
            SuspendedInstancesDataAccess suspendedInstancesDataAccess,
            InstanceHelper handler)
        {
            // The export asks for page 1 with a page size of 50000, so at most 50000 rows are
            // exported in one file and any further rows are left out.
            int pageIndex = 1;
            const int historyExportRowLimit = 50000;
            var csvDelimiter = _settings.CSVDelimiter;

            // IsHistory picks the source: the history view model for archived records, or the
            // current suspended instances query. Each result goes to its matching CSV converter
            // with the configured delimiter.
            if (historyFilter.IsHistory)
            {
                // The history query takes the data-access object that was already checked to
                // connect, plus the row limit as its page size.
                var suspendedHistoryViewModel = GetSuspendedHistoryViewModel(
                    resourceName,
                    categoryName,
                    applicationName,
                    pageIndex,
                    historyFilter.DateTimeFrom,
                    historyFilter.DateTimeTo,
                    historyFilter.ErrorDescription,
                    historyFilter.ReasonsIds,
                    historyFilter.FilterActivityIdentity,
                    suspendedInstancesDataAccess,
                    historyExportRowLimit,
                    filteredApplicationNames);

                return handler.ConvertSuspendedHistoryToCSV(suspendedHistoryViewModel, csvDelimiter);
            }

            // This query has no data-access argument; the page size here comes before the date
            // range, while the history call above puts it after the filters.
            var suspendedInstancesPagingListViewModel = GetSuspendedInstancesByFilter(
                resourceName,
                categoryName,
                applicationName,
                pageIndex,
                historyExportRowLimit,
                historyFilter.DateTimeFrom,
                historyFilter.DateTimeTo,
                historyFilter.ErrorDescription,
                historyFilter.ReasonsIds,
                historyFilter.FilterActivityIdentity,
                filteredApplicationNames,
                true);

            return handler.ConvertSuspendedInstancesToCSV(suspendedInstancesPagingListViewModel, csvDelimiter);
        }

        private ApiCollection HandleHealthCheckSuspendedCsv(
            string resourceName,
            string categoryName,
            InstanceHelper handler,
            Collection collection)
        {
            // Builds a month-by-month view from the resource and category and converts it to CSV.
            // Unlike the suspended-instances path, this one checks neither the monitor agent
            // database setting nor its connection.
            var suspendedByMonth = GetSuspendedInstancesByMonthViewModel(resourceName, categoryName);
            var csvTransfer = handler.ConvertSuspendedHistoryByMonthToCSV(suspendedByMonth, _settings.CSVDelimiter);

            collection.Items.Add(new Item
            {
                Data = csvTransfer
            });

            return Response_Ok(collection);
        }

        private ApiCollection HandleHealthCheckConfigurationCsv(
            IServiceSettings settings,
            InstanceHelper handler,
            Collection collection)
        {
            // Receives the same local settings copy given to InstanceHelper in CSV_Download, not
            // the _settings field itself.
            var hostHelper = new HostHelper(ref settings, _sourceManager);
            // Requests page 1 with a page size of one million, so the whole overview fits on one
            // page in practice.
            var overviewItems = hostHelper.GetBizTalkConfigurationOverview(1, 1000000);
            var csvTransfer = handler.ConvertBizTalkOverviewToCSV(overviewItems, _settings.CSVDelimiter);

            collection.Items.Add(new Item
            {
                Data = csvTransfer
            });

            return Response_Ok(collection);
        }

        #endregion
        #region List Action
        /// <summary>
        /// Action: List content for BizTalk as ApiCollection for "Tracking configuration" in modal.
        /// </summary>
        /// <param name="resourceName">Resource Name, typically the BizTalk Group or Application that are being monitored.</param>
        /// <param name="categoryName">The Category type of the Resource Name</param>
        /// <param name="applicationName">The Application that are being monitored</param>
        /// <returns>ApiCollection</returns>
        public ApiCollection List(string resourceName, string categoryName, string applicationName)
        {
            // Validation runs outside the try, so an exception thrown during validation is not
            // caught by this method's handler.
            var validation = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (validation != null) return validation;

            try
            {
                int totalPorts = 0;
                int totalResourcesCount;

                // Null is passed for the last argument; the total resource count comes back
                // through the out parameter and is used in the response whatever branch the switch
                // below takes.
                var resources = GetBizTalkTrackingForListAction(resourceName, out totalResourcesCount, null);


                Collection collection;
                // The switch on strings is exact and case-sensitive. Each known resource type gets
                // the common scripts, the shared tracking list scripts and its own list template.
                // An unknown name gets a collection with no template, but still carries the data
                // below.
                switch (resourceName)
                {
                    //Receive Ports
                    case "Receive ports":

                        collection = new Collection();
                        collection.Template = this.GetTemplates(new List<string>() { "_CommonScripts", "TrackingList_Scripts", "TrackingListReceivePorts" });
                        break;
                    case "Receive ports Request/Response":
                        collection = new Collection();
                        collection.Template = this.GetTemplates(new List<string>() { "_CommonScripts", "TrackingList_Scripts", "TrackingListReceivePortsReqResp" });
                        break;
                    case "Send Ports":
                        collection = new Collection();
                        collection.Template = this.GetTemplates(new List<string>() { "_CommonScripts", "TrackingList_Scripts", "TrackingListSendPorts" });
                        break;
                    case "Send ports Solicit/Response":
                        collection = new Collection();
                        collection.Template = this.GetTemplates(new List<string>() { "_CommonScripts", "TrackingList_Scripts", "TrackingListSendPortsReqResp" });
                        break;
                    case "Orchestrations":
                        if (resources != null && resources.Count > 0)
                        {
                            // Uses reflection: each resource must expose a Ports property holding
                            // a List<object>, and each port an int Status. Only ports with Status
                            // 0 are counted. Example: resources whose ports have statuses [0, 1]
                            // and [0] give 2. A missing property or other type throws, and the
                            // catch reports it as a 500.
                            totalPorts = resources.SelectMany(x => (List<object>)x.GetType().GetProperty("Ports").GetValue(x)).Where(y => (int)y.GetType().GetProperty("Status").GetValue(y) == 0).Count();
                        }
                        collection = new Collection();
                        collection.Template = this.GetTemplates(new List<string>() { "_CommonScripts", "TrackingList_Scripts", "TrackingListOrchestrations" });

                        break;
                    case "Pipelines":
                        if (resources != null && resources.Count > 0)
                        {
                            // Same reflection count as for orchestrations. For the four port cases
                            // above, totalPorts stays 0.
                            totalPorts = resources.SelectMany(x => (List<object>)x.GetType().GetProperty("Ports").GetValue(x)).Where(y => (int)y.GetType().GetProperty("Status").GetValue(y) == 0).Count();
                        }
                        collection = new Collection();
                        collection.Template = this.GetTemplates(new List<string>() { "_CommonScripts", "TrackingList_Scripts", "TrackingListPipelines" });

                        break;
                    default:
                        collection = new Collection();
                        break;
                }

                // The anonymous payload is what the template binds to. TrackedResourceCount is
                // non-zero only for Orchestrations and Pipelines, and Tracking passes on just the
                // orchestration-tracking switch from settings.
                var data = new
                {
                    ResourceName = resourceName,
                    CategoryName = categoryName,
                    Phrase = "Tracking settings for",
                    BizTalkGroupCnn = _sourceManager.BizTalkGroupName,
                    ResourceType = resourceName,
                    TotalResourcesCount = totalResourcesCount,
                    TrackedResourceCount = totalPorts,
                    TrackedResources = resources,
                    Action = "List",
                    Tracking = new
                    {
                        DisableOrchestrationTracking = _settings.Tracking.DisableOrchestrationTracking
                    }
                };
                collection.Items = new List<Item> { new Item { Data = data } };

                return Response_Ok(collection);
            }
            catch (Exception ex)
            {

                // The caller's message adds ex.Message after a line break, while the log entry
                // gets the exception object itself.
                var message = new ExecutedActionMessage
                {
                    Message = "Could not list tracking for '" + resourceName + "' from BizTalk\r\n" + ex.Message,
                    StatusOk = false
                };
                LogError("Could not list tracking for '" + resourceName + "' from BizTalk", ex);

                return Response_InternalServerError("500", "Exception", message.Message);
            }
        }

        #region Dashboard Action
        /// <summary>
        /// Action: List content for BizTalk for dashboard information as ApiCollection
        /// </summary>
        /// <param name="resourceName">Resource Name, typically the BizTalk Group or Application that are being monitored.</param>
        /// <param name="categoryName">The Category type of the Resource Name</param>
        /// <param name="applicationName">The Application that are being monitored</param>
        /// <returns>ApiCollection</returns>
        public ApiCollection BizTalkGroupInformation(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // Create a new instance of HostHelper class.
                IServiceSettings settings = this._settings;

                // One call fetches the group snapshot; every count below is taken from it.
                var groupObject = _sourceManager.Connector.GetExtendedGroupInformation();

                var handler = new HostHelper(ref settings);

                // GetHostRunningState runs on each host before the hostsStopped count, which reads
                // IsRunning from these same host objects.
                foreach (var serviceHost in groupObject.ServiceHosts)
                {
                    handler.GetHostRunningState(serviceHost);
                }


                int disabledReceiveLocations = groupObject.ReceiveLocations.Count(rl => !rl.Enabled);
                // Counts every send port whose status is anything other than Started, so stopped
                // and merely bound ports are both counted as disabled.
                int disabledSendPorts = groupObject.SendPorts.Count(sp => !(sp.PortStatus == (int)PortStatus.Started));
                // Send port groups count by a non-zero StatusCode, while orchestrations on the
                // next line count by a status other than Started.
                int disabledSendPortGroups = groupObject.SendPortGroups.Count(spg => spg.StatusCode != 0);
                int disabledOrchestrations = groupObject.Orchestrations.Count(o => !(o.Status == (int)OrchestrationStatus.Started));
                int hostsStopped = groupObject.ServiceHosts.Count(h => h.IsRunning == false);

                // Unlike the CSV export, this does not check UseMonitorAgentDatabase; when the
                // database cannot be reached, the suspended count is left at 0 instead of failing
                // the action.
                var suspendedInstancesDataAccess = new SuspendedInstancesDataAccess(_settings.MonitorAgentConnectionString);
                long suspendedInstancesCount = 0;
                if (suspendedInstancesDataAccess.CanConnect)
                {
                    // Blocks on the async count. GetAwaiter().GetResult() rethrows the original
                    // exception rather than an AggregateException, and the catch below handles it.
                    suspendedInstancesCount = suspendedInstancesDataAccess
                        .CountAllActiveAsync(this._settings.SqlCommandTimeoutSeconds)
                        .GetAwaiter()
                        .GetResult();
                }

                var collection = new Collection()
                {
                    Items = new List<Item>()
                    {
                        new Item
                        {
                            // DisabledClassTotalHosts holds "danger" when at least one host is
                            // stopped and an empty string otherwise, for the template to style
                            // with.
                            Data = new {
                                Name = groupObject.FullName,
                                ApplicationCount = groupObject.Applications.Count,
                                TotalDisabledReceiveLocations = disabledReceiveLocations,
                                TotalDisabledSendPorts = disabledSendPorts,
                                HostsStopped = hostsStopped,
                                DisabledClassTotalHosts = hostsStopped > 0 ? "danger" : string.Empty,
                                TotalDisabledSendPortGroups = disabledSendPortGroups,
                                TotalDisabledOrchestrations = disabledOrchestrations,
                                TotalSuspendedInstances = suspendedInstancesCount,
                                SuspendedInstancesThreshold = this._settings.SuspendedInstancesThreshold,
                            }
                        }
                    },
                    Template = this.GetTemplates(new List<string>() { "_CommonScripts", "GroupInformation" })
                };

                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                // This catch returns the error without logging it.
                var message = new ExecutedActionMessage
                {
                    Message = "Failed to retrieve BizTalk Group information '" + resourceName + "'.\r\n" + ex.Message,
                    StatusOk = false
                };

                return Response_InternalServerError("500", "Exception", message.Message);
            }
        }

        /// <summary>
        /// Action: Gets content for BizTalk instances overview as ApiCollection
        /// </summary>
        /// <param name="resourceName">Resource Name, typically the BizTalk Group or Application that are being monitored.</param>
        /// <param name="categoryName">The Category type of the Resource Name</param>
        /// <param name="applicationName">The Application that are being monitored</param>
        /// <returns>ApiCollection</returns>
        public ApiCollection InstanceInformationOverview(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                IServiceSettings settings = this._settings;

                var handler = new InstanceHelper(ref settings, _sourceManager);

                int activeInstances = 0;
                int dehydartedInstances = 0;
                int retryingInstances = 0;
                int readyToRunInstances = 0;
                int scheduledInstances = 0;
                int suspendedInstances = 0;
                int triggeringInstances = 0;

                var suspendedInstancesFromCache = new List<Microsoft.BizTalk.Operations.MessageBoxServiceInstance>();

                // Both branches load the same full instance list. Only the non-Group branch then
                // keeps instances whose Application matches applicationName, and it skips the
                // filter for a null or empty list.
                if (Strings.Compare(categoryName, "Group"))
                {
                    suspendedInstancesFromCache = handler.GetAllServiceInstancesList();
                }
                else
                {
                    suspendedInstancesFromCache = handler.GetAllServiceInstancesList();

                    if (suspendedInstancesFromCache != null && suspendedInstancesFromCache.Count > 0)
                    {
                        suspendedInstancesFromCache = suspendedInstancesFromCache.Where(s => Strings.Compare(applicationName, s.Application)).ToList();
                    }
                }

                // Active, ready-to-run and the two suspended counts each match one status value.
                activeInstances = suspendedInstancesFromCache.Count(msi => msi.InstanceStatus == InstanceStatus.Active);
                // Dehydrated instances are split by class: orchestrations count as dehydrated, and
                // any other class counts as retrying on the next line.
                dehydartedInstances = suspendedInstancesFromCache.Count(i => i.InstanceStatus == InstanceStatus.Dehydrated && i.Class == ServiceClass.Orchestration);
                retryingInstances = suspendedInstancesFromCache.Count(msi => (msi.InstanceStatus == InstanceStatus.Dehydrated && !(msi.Class == ServiceClass.Orchestration)));
                readyToRunInstances = suspendedInstancesFromCache.Count(msi => msi.InstanceStatus == InstanceStatus.ReadyToRun);
                // Compares the raw status value 256 instead of an enum member.
                scheduledInstances = suspendedInstancesFromCache.Count(msi => (int)msi.InstanceStatus == 256);
                suspendedInstances = suspendedInstancesFromCache.Count(msi => msi.InstanceStatus == InstanceStatus.SuspendedResumable);
                // Suspended-not-resumable instances are reported as TriggeringInstances, and this
                // is the only count sent without a threshold.
                triggeringInstances = suspendedInstancesFromCache.Count(msi => msi.InstanceStatus == InstanceStatus.SuspendedNotResumable);

                var collection = new Collection()
                {
                    Items = new List<Item>()
                    {
                        new Item
                        {
                            // Name is applicationName even in the Group case, where no application
                            // filter was applied.
                            Data = new
                            {
                                Name = applicationName,
                                ActiveInstances = activeInstances,
                                ActiveInstancesThreshold = this._settings.ActiveInstancesThreshold,
                                DehydartedInstances = dehydartedInstances,
                                DehydartedInstancesThreshold = this._settings.DehydratedInstancesThreshold,
                                RetryingInstances = retryingInstances,
                                RetryingInstancesThreshold = this._settings.RetryingInstancesThreshold,
                                ReadyToRunInstances = readyToRunInstances,
                                ReadyToRunInstancesThreshold = this._settings.ReadyToRunInstancesThreshold,
                                ScheduledInstances= scheduledInstances,
                                ScheduledInstancesThreshold = this._settings.ScheduledInstancesThreshold,
                                SuspendedInstances = suspendedInstances,
                                SuspendedInstancesThreshold = this._settings.SuspendedInstancesThreshold,
                                TriggeringInstances = triggeringInstances
                            }
                        }
                    },
                    Template = this.GetTemplates(new List<string>() { "_CommonScripts", "InstanceInformationOverview" })
                };

                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                var message = new ExecutedActionMessage
                {
                    Message = "Failed to retrieve BizTalk Group instances Overview '" + resourceName + "'.\r\n" + ex.Message,
                    StatusOk = false
                };

                return Response_InternalServerError("500", "Exception", message.Message);
            }
        }

        #endregion

        #region Settings Action
        /// <summary>
        /// Action: Save thresholds for Spool and Tracking from tracking modal as ApiCollection.
        /// </summary>
        /// <param name="resourceName">Resource Name, typically the BizTalk Group or Application that are being monitored.</param>
        /// <param name="categoryName">The Category type of the Resource Name</param>
        /// <param name="applicationName">The Application that are being monitored</param>
        /// <returns>ApiCollection</returns>
        public ApiCollection SaveThresholds(string resourceName, string categoryName, string applicationName, string data)
        {
            //Define output Collection with no Items.
            // We have no Items for Editing techniques
            var collection = new Collection() { Items = new List<Item>() };

            // StatusOk starts true but is set false on every path that does not return Ok.
            var executedActionMessage = new ExecutedActionMessage { StatusOk = true };

            CountWithGraceTimeThreshold countWithGraceTimeThreshold = null;
            try
            {
                // Try to get Data as a CountWithGraceTimeThreshold object
                // Service returns data thresholds for Spool or Tracking

                if (!string.IsNullOrEmpty(data))
                {
                    // Malformed JSON throws here and ends in the catch below; a literal "null",
                    // like empty or null data, leaves the object null and falls to the
                    // parse-failure branch.
                    countWithGraceTimeThreshold = JsonConvert.DeserializeObject<CountWithGraceTimeThreshold>(data);
                }

                if (countWithGraceTimeThreshold != null)
                {
                    // Read settings in order to Save new values for the Resource
                    var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

                    // Resource names are matched exactly. Any other name writes nothing into the
                    // model, but the unchanged settings are still saved and the action returns Ok.
                    if (resourceName == "Spool count")
                    {
                        // All four Spool values are overwritten from the request, so a field
                        // missing in the JSON is saved as that property's default value.
                        settingsModel.HealthCheckConfiguration.Spool.ErrorThreshold = countWithGraceTimeThreshold.ErrorThreshold;
                        settingsModel.HealthCheckConfiguration.Spool.WarningThreshold = countWithGraceTimeThreshold.WarningThreshold;
                        settingsModel.HealthCheckConfiguration.Spool.ErrorGraceTime = countWithGraceTimeThreshold.ErrorGraceTime;
                        settingsModel.HealthCheckConfiguration.Spool.WarningGraceTime = countWithGraceTimeThreshold.WarningGraceTime;
                    }
                    else if (resourceName == "Tracking Data count")
                    {
                        settingsModel.HealthCheckConfiguration.TrackingData.ErrorThreshold = countWithGraceTimeThreshold.ErrorThreshold;
                        settingsModel.HealthCheckConfiguration.TrackingData.WarningThreshold = countWithGraceTimeThreshold.WarningThreshold;
                        settingsModel.HealthCheckConfiguration.TrackingData.ErrorGraceTime = countWithGraceTimeThreshold.ErrorGraceTime;
                        settingsModel.HealthCheckConfiguration.TrackingData.WarningGraceTime = countWithGraceTimeThreshold.WarningGraceTime;
                    }

                    // Save to Settings file and refresh Cache
                    SaveSettingsAndClearCache(settingsModel);

                    return Response_Ok(collection);
                }
                else
                {
                    // If data could not be parsed, return internal server error
                    var message = $"There is a problem parsing data: '{data}' for Resource: '{resourceName}'";
                    // Logs without an exception object, because this failure comes from data that
                    // gave no threshold object, not from a thrown error.
                    LogError(message, null);
                    executedActionMessage.Message = message ?? string.Empty;
                    executedActionMessage.StatusOk = false;
                }
            }
            catch (Exception ex)
            {
                // Read, write and parse exceptions all end here and return a 500 with the
                // exception text, without being logged.
                executedActionMessage.Message = "There is a problem to Save the Tracking settings for Resource '" + resourceName + "'.\r\n" + ex.Message;
                executedActionMessage.StatusOk = false;

                return Response_InternalServerError("500", "Exception", executedActionMessage.Message);
            }

            // Reached only from the parse-failure branch, which returns a "Failed to save" 500
            // carrying the parse message.
            return Response_InternalServerError("500", "Failed to save", executedActionMessage.Message);
        }

        #endregion
        #endregion
    }
}

/*
 * Builds the responses for the monitoring agent's instance and orchestration endpoints.
 * Suspended-instance history is counted and paged from the agent's database, then merged with
 * stored comments and the application and reason filter lists into one view model. Other instance
 * kinds are fetched through an InstanceHelper and wrapped with paging and page-size options.
 * Orphan removal runs as a fire-and-forget task, and reference-count repair runs inline; each
 * reruns the health-check work item when it finishes or changes something. Orchestration images
 * are rendered once and kept in a shared ten-minute cache behind a lock. ODX files are read afresh
 * on every request.
 */
using CsvHelper;
using Dapper;
using Microsoft.BizTalk.ExplorerOM;
using Microsoft.BizTalk.Operations;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.BizTalk.Contracts;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.BizTalk;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.WorkerItems;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.MonitoringAgent.BizTalk
{
    public partial class ServiceApi : ServiceApiBase, IBizTalkContract
    {
        /// <summary>
        /// Builds one page of suspended-instance history. A count query and a page query run with
        /// the same filters, so the pagination total matches the rows that were selected. Both
        /// database calls block the calling thread until they finish.
        /// </summary>
        private SuspendedInstancesPagingListViewModel GetSuspendedHistoryViewModel(string resourceName, string categoryName, string applicationName, int page,
          string dateTimeFrom, string dateTimeTo, string errorDescription, List<int> reasonsIds,
          string filterActivityIdentity, SuspendedInstancesDataAccess suspendedInstancesDataAccess, int numberOfItems,
          List<Gallerel.MonitoringAgent.BizTalk.Models.BizTalk.App> filterApplicationNames)
        {
            IServiceSettings baseSettings = _settings;
            // Status selector passed to both history queries. It stays 32 unless the category
            // matches one of the names tested below.
            var orchestrationOnly = 32;

            // Page numbers are 1-based. Zero or negative input is clamped to the first page before
            // it reaches the page query and the pagination model.
            if (page <= 0)
            {
                page = 1;
            }

            // Which category names count as resumable or group views depends on
            // InstancesByService. Without it, the plain resumable name and "Group" match. With it,
            // only the three per-port or per-orchestration resumable names match.
            if ((!_settings.InstancesByService && (categoryName.Equals(@"Suspended instance(s) (resumable)") || categoryName.Equals("Group"))) ||
                (_settings.InstancesByService && (categoryName.Equals(@"Suspended instance(s) (resumable) - Send Port") || categoryName.Equals(@"Suspended instance(s) (resumable) - Receive Port") || categoryName.Equals(@"Suspended instance(s) (resumable) - Orchestration"))))
            {
                orchestrationOnly = 0b100;
            }

            // Non-group views are limited to their own application. This happens only when the
            // caller gave no application filter, so an explicit filter list always wins.
            if (!Strings.Compare(categoryName, "Group"))
            {
                if (filterApplicationNames == null || filterApplicationNames.Count == 0)
                {
                    // Build a filter of applications to query on
                    filterApplicationNames = new List<BizTalk.Models.BizTalk.App>
                    {
                        new Gallerel.MonitoringAgent.BizTalk.Models.BizTalk.App { Name = applicationName }
                    };
                }
            }

            int numberOfEntries;
            // A missing start date defaults to three months before the current UTC time. A missing
            // end date defaults to now, so an unfiltered request covers the last three months.
            DateTime filterDateTimeFrom = string.IsNullOrEmpty(dateTimeFrom) ? DateTime.UtcNow.AddMonths(-3) : TryParseFilterDateTime(dateTimeFrom);
            DateTime filterDateTimeTo = string.IsNullOrEmpty(dateTimeTo) ? DateTime.UtcNow : TryParseFilterDateTime(dateTimeTo);
            string filterErrorDesc = string.IsNullOrEmpty(errorDescription) ? string.Empty : errorDescription;
            // The service name is derived from all three route values and then narrows both
            // queries below.
            string servicenName = GetServiceName(resourceName, categoryName, applicationName);

            var filteredItems = suspendedInstancesDataAccess.CountHistoryAsync(orchestrationOnly, reasonsIds, filterDateTimeFrom, filterDateTimeTo, filterApplicationNames, filterErrorDesc, servicenName, filterActivityIdentity, _settings.SqlCommandTimeoutSeconds).GetAwaiter().GetResult();
            numberOfEntries = filteredItems;

            // numberOfItems is the page size. The page query and the pagination model receive the
            // same value.
            var suspendedInitancesFromDatabase = suspendedInstancesDataAccess.SelectHistoryAsync(orchestrationOnly, numberOfItems, page, reasonsIds, filterDateTimeFrom, filterDateTimeTo, filterApplicationNames, filterErrorDesc, servicenName, filterActivityIdentity, _settings.SqlCommandTimeoutSeconds).GetAwaiter().GetResult();
            var suspendedInstances = new List<ServiceInstance>();

            var count = 0;
            foreach (var dbInstance in suspendedInitancesFromDatabase)
            {
                // The running counter gives each converted instance its position on this page,
                // counting from 0.
                suspendedInstances.Add((ServiceInstance)InstanceHelper.ConvertDBServiceInstanceToIMServiceInstance(dbInstance, count++, _settings));
            }

            // Get comments from Monitoring database
            var instanceIds = suspendedInstances.Where(f => f.HasComments).Select(t => t.InstanceId).ToList();
            // Comments are loaded in one database call, and only when at least one instance on the
            // page is flagged as having comments. If none is flagged, Comments and CommentsCount
            // keep whatever the conversion set.
            if (instanceIds != null && instanceIds.Count > 0)
            {
                var instanceHighlightHelper = new InstanceHelper(ref baseSettings, _sourceManager);
                var comments = instanceHighlightHelper.GetCommentsFromDB(instanceIds);

                foreach (var item in suspendedInstances)
                {
                    // Every instance is matched against the batch, newest first. An instance with
                    // no matching rows ends up with an empty list and a count of 0.
                    item.Comments = comments.Where(c => c.SuspendedInstanceId == item.InstanceId).OrderByDescending(c => c.Created).ToList();
                    item.CommentsCount = item.Comments.Count; // Set count to exact number of comments in database
                }
            }
            // End Comments

            var suspendedInstancePagingListViewModel = new SuspendedInstancesPagingListViewModel
            {
                GroupName = _sourceManager.Connector.GetGroupInformation().FullName,
                VisibleBody = false,
                VisibleContext = false,
                ApplicationName = applicationName,
                CategoryName = categoryName,
                ResourceName = resourceName,
                SuspendedInstances = suspendedInstances
            };

            // The group view lists every non-excluded application in the catalog, so the user can
            // pick a filter. Any other view offers only its own application.
            if (Strings.Compare(categoryName, "Group"))
            {
                var applications = GetApplicationsForFilter();
                suspendedInstancePagingListViewModel.Group.IsGroupSearch = true;

                if (applications.Count > 0)
                {
                    // Applications are sorted by name with a plain string CompareTo before they
                    // are stored and serialized. The list and its JSON copy therefore show the
                    // same order.
                    applications.Sort(delegate (BizTalk.Models.BizTalk.App a, BizTalk.Models.BizTalk.App b)
                    {
                        return a.Name.CompareTo(b.Name);
                    });

                    suspendedInstancePagingListViewModel.Applications = applications;
                    suspendedInstancePagingListViewModel.ApplicationsJSON = JsonConvert.SerializeObject(applications);
                }
            }
            else
            {
                var applications = new List<Gallerel.MonitoringAgent.BizTalk.Models.BizTalk.App>()
                {
                   new Gallerel.MonitoringAgent.BizTalk.Models.BizTalk.App { Name = applicationName }
                };

                suspendedInstancePagingListViewModel.Applications = applications;
                suspendedInstancePagingListViewModel.ApplicationsJSON = JsonConvert.SerializeObject(applications);
            }

            // Resumable views turn off the group-search flag set above. A view that is both
            // "Group" and resumable when InstancesByService is off therefore ends with
            // IsGroupSearch false.
            if ((!_settings.InstancesByService && categoryName.Equals(@"Suspended instance(s) (resumable)")) ||
                (_settings.InstancesByService && (categoryName.Equals(@"Suspended instance(s) (resumable) - Send Port") || categoryName.Equals(@"Suspended instance(s) (resumable) - Receive Port") || categoryName.Equals(@"Suspended instance(s) (resumable) - Orchestration"))))
            {
                suspendedInstancePagingListViewModel.Resumable = true;
                suspendedInstancePagingListViewModel.Group.IsGroupSearch = false;
            }

            suspendedInstancePagingListViewModel.CultureInfo = _settings.CultureInfo;
            // The bounds actually used, defaults included, are written back in universal sortable
            // format. This shows the applied range in the view.
            suspendedInstancePagingListViewModel.FilterDateTimeFrom = filterDateTimeFrom.ToString("u");
            suspendedInstancePagingListViewModel.FilterDateTimeTo = filterDateTimeTo.ToString("u");
            suspendedInstancePagingListViewModel.FilterErrorDesc = filterErrorDesc;
            suspendedInstancePagingListViewModel.FilterReasonIds = reasonsIds;
            suspendedInstancePagingListViewModel.FilterActivityIdentity = filterActivityIdentity;
            // The reason list is ordered by its Reason value and serialized once, so the view and
            // its JSON copy hold the same order.
            suspendedInstancePagingListViewModel.Reasons = ReasonHelper.GetCompletedReasons().OrderBy(cr => cr.Reason).ToList();
            suspendedInstancePagingListViewModel.ReasonsJSON = JsonConvert.SerializeObject(suspendedInstancePagingListViewModel.Reasons);
            suspendedInstancePagingListViewModel.FilterApplicationNames = filterApplicationNames;
            suspendedInstancePagingListViewModel.FilterApplicationNamesJSON = JsonConvert.SerializeObject(filterApplicationNames);

            // The total comes from the count query, not from the rows on this page, so the page
            // links reflect every matching entry.
            suspendedInstancePagingListViewModel.Pagination = new PaginationViewModel(numberOfEntries, page, numberOfItems);
            suspendedInstancePagingListViewModel.Pagination.GeneratePages();

            return suspendedInstancePagingListViewModel;
        }

        /// <summary>
        /// Lists the catalog's non-system applications, minus any application whose name matches an
        /// enabled filter. The catalog connection is closed when the using block ends.
        /// </summary>
        private List<Gallerel.MonitoringAgent.BizTalk.Models.BizTalk.App> GetApplicationsForFilter()
        {
            var applications = new List<BizTalk.Models.BizTalk.App>();

            using (var catalog = new BtsCatalogExplorer { ConnectionString = _settings.ConnectionString })
            {
                for (var i = 0; i < catalog.Applications.Count; i++)
                {
                    if (!catalog.Applications[i].IsSystem)
                    {
                        // The filters act as an exclude list. A regex only has to match part of
                        // the name, so an enabled filter "^Test" drops "TestApp" and "TestOrders",
                        // while disabled filters are ignored. A pattern that is not a valid regex
                        // throws here.
                        if (_settings.ApplicationFilters.Any(f => f.Enabled && System.Text.RegularExpressions.Regex.IsMatch(catalog.Applications[i].Name, f.Filter)) == false)
                        { // Keep application - Not found in Exclude List
                            applications.Add(new Gallerel.MonitoringAgent.BizTalk.Models.BizTalk.App
                            {
                                Name = catalog.Applications[i].Name,
                                Description = catalog.Applications[i].Description
                            });
                        }
                    }
                }
            }

            return applications;
        }

        /// <summary>
        /// Builds the paged view for non-suspended instance lists. InstanceHelper returns the page
        /// together with the total count and the oldest instance date through out parameters, and
        /// both feed the view.
        /// </summary>
        private void GetInstanceDetails(string resourceName, string categoryName, string applicationName, InstanceListQuery query, Guid serviceTypeId, InstanceHelper handler, out InstancesPagingListViewModel instanceViewModel)
        {
            BizTalkGroup bizTalkGroup = _sourceManager.Connector.GetGroupInformation();
            int totalItems;
            DateTime? oldestDate;

            List<ServiceInstance> instances = handler.GetInstanceDetails(resourceName, applicationName, serviceTypeId, query, out totalItems, out oldestDate);

            instanceViewModel = new InstancesPagingListViewModel
            {
                GroupName = bizTalkGroup.FullName,
                Title = "Manage " + resourceName,
                CategoryName = categoryName,
                ApplicationName = applicationName,
                Instances = instances,
                Pagination = new PaginationViewModel(totalItems, query.Page, query.PageSize),
                InstanceWord = GetInstanceWord(resourceName),
                PageSize = query.PageSize,
                PageSizes = InstanceListQuery.PageSizes.Select(size => new PageSizeOption
                {
                    Size = size,
                    ActiveClass = size == query.PageSize ? "active" : string.Empty
                }).ToList(),
                OldestFirst = query.OldestFirst,
                Filter = query.Filter,
                OldestAge = oldestDate.HasValue ? ServiceInstance.FormatAge(oldestDate.Value) : string.Empty,
                ShowRetry = Strings.Compare(resourceName, "Retrying instance(s)", true),
                ShowSchedule = Strings.Compare(resourceName, "Scheduled instance(s)", true)
            };

            instanceViewModel.Pagination.GeneratePages();
        }

        /// <summary>
        /// Maps a resource name to the word used in the list's wording. The names are checked in
        /// order, and any name not listed gives an empty string.
        /// </summary>
        internal static string GetInstanceWord(string resourceName)
        {
            if (Strings.Compare(resourceName, "Retrying instance(s)", true))
            {
                return "retrying";
            }

            if (Strings.Compare(resourceName, "Scheduled instance(s)", true))
            {
                return "scheduled";
            }

            if (Strings.Compare(resourceName, "Ready to run instance(s)", true))
            {
                return "ready to run";
            }

            if (Strings.Compare(resourceName, "Dehydrated orchestration instance(s)", true))
            {
                return "dehydrated";
            }

            if (Strings.Compare(resourceName, "Active instance(s)", true))
            {
                return "active";
            }

            return string.Empty;
        }

        /// <inheritdoc />
        public ApiCollection GroupHostInstancesAudit(string resourceName, string categoryName, string applicationName)
        {
            IServiceSettings baseSettings = _settings;

            if (!_settings.UseMonitorAgentDatabase)
            {
                return Response_InternalServerError("500", "Bad Request", "This Feature is not available as the Monitoring Database option is not enabled. Please contact your system administrator to resolve this matter.");
            }

            ApiCollection validateArgsAndConnection = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            // A non-null result from validation is an error response that is already built, and it
            // is returned as it is.
            if (validateArgsAndConnection != null)
            {
                return validateArgsAndConnection;
            }

            var helper = new HostHelper(ref baseSettings, _sourceManager);

            var collection = new Collection
            {
                Items = new List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item>()
            };

            // The audit result is the single item's data. The template list pairs the shared
            // scripts with the audit view.
            collection.Items.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item { Data = helper.Action_GroupHostInstancesAudit(applicationName, 1) });
            collection.Template = GetTemplates(new List<string> { "_CommonScripts", "GroupHostInstancesAudit" });

            return Response_Ok(collection);
        }

        /// <inheritdoc />
        public ApiCollection RemoveOrphanedInstances(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            IServiceSettings baseSettings = _settings;

            var helper = new HealthCheckHelper(ref baseSettings);

            var count = 0;
            // The data value is only used in the status message and is not passed to the helper.
            // Input that is empty or not a number leaves the count at 0.
            if (!string.IsNullOrEmpty(data))
            {
                int.TryParse(data, out count);
            }

            var message = new ExecutedActionMessage()
            {
                Message = string.Empty,
                StatusOk = true
            };

            CancellationTokenSource cts = null;
            try
            {
                // The message is set before the task starts. The catch block below replaces it
                // only if starting the task throws.
                message.Message = string.Format("Background task started successfully to remove {0} orphaned instances. Refresh this modal to monitor the progress", count);
                LogDebug("Remove Orphaned Instances task started.");

                cts = new CancellationTokenSource();

                // Task.Run unwraps the async helper's task, so the continuations below see the
                // real completion, fault or cancellation of the removal.
                var task = Task.Run(() => helper.RemoveOrphanedInstancesAsync(cts.Token));

                // Runs only when removal completes without error. It reruns the health-check work
                // item, found by exact type, so its figures reflect the removal. It then disposes
                // the token source.
                _ = task.ContinueWith(t =>
                {
                    LogDebug("Removing orphaned instances task completed successfully.");

                    var workItem = _sourceManager.workItemController.GetWorkItems().FirstOrDefault(wi => wi.GetType() == typeof(BizTalkHealthCheckWorkItem));

                    workItem?.RunNow();

                    cts.Dispose();
                    return;
                }, TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously);

                // Runs only on a fault. It logs the aggregate exception and disposes the token
                // source in finally, so a logging failure cannot skip the disposal.
                _ = task.ContinueWith(t =>
                {
                    try
                    {
                        LogError("RemoveOrphanedInstances background task failed.", t.Exception);
                    }
                    catch { }
                    finally { cts.Dispose(); }
                }, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
            }
            catch (Exception ex)
            {
                cts?.Dispose();

                message.Message = LogFailure("Remove orphaned instances failed", ex);
                message.StatusOk = false;
            }

            var collection = new Collection
            {
                Items = new List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item>()
            };

            collection.Items.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item { Data = message });

            return Response_Ok(collection);
        }

        /// <inheritdoc />
        public ApiCollection RepairRefCountsForAllMessages(string resourceName, string categoryName, string applicationName, string userIdentity)
        {
            var response = new ExecutedActionMessage();
            response.Message = string.Empty;
            response.StatusOk = true;

            IServiceSettings baseSettings = _settings;
            var instanceHandler = new HealthCheckHelper(ref baseSettings);

            try
            {
                var orphanedInstancesRemoved = instanceHandler.RepairRefCountsForAllMessages();

                // A zero result means nothing was found or removed, so the health check is not
                // rerun. Any other count is reported and triggers a health-check run.
                if (orphanedInstancesRemoved == 0)
                {
                    response.Message = "No messages with negative ref count or messages without ref count found / removed";
                }
                else
                {
                    response.Message = String.Format("Removed {0} messages with negative ref count or messages without ref count", orphanedInstancesRemoved);

                    var workItem = _sourceManager.workItemController.GetWorkItems().FirstOrDefault(wi => wi.GetType() == typeof(BizTalkHealthCheckWorkItem));

                    workItem?.RunNow();
                }
            }
            catch (Exception ex)
            {
                response.Message = LogFailure("Repairing of messages with negative ref count or messages without ref count failed", ex);
                response.StatusOk = false;
                // On failure the logged message is returned as a 500 response, so the status-based
                // response below is only reached on success.
                return Response_InternalServerError("500", "Exception", response.Message);
            }

            return Response_FromStatus(response);
        }

        /// <inheritdoc />
        public ApiCollection GetOrchestrationImage(string resourceName, string categoryName, string applicationName)
        {
            LogDebug(@"GetOrchestrationImage() - Resource Name: " + resourceName + ", Application Name: " + applicationName);

            var collection = new Collection
            {
                Items = new List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item>()
            };

            try
            {
                using (var catalogExplorer = new BtsCatalogExplorer { ConnectionString = _settings.ConnectionString })
                {
                    var orchestration = _sourceManager.GetBtsOrchestrationFromResource(catalogExplorer, resourceName, applicationName);
                    if (orchestration == null)
                    {
                        LogError("Orchestration not found from GetBtsOrchestrationFromResource()");
                        return Response_NotFound(ORCHESTRATION_NOT_FOUND_CODE, ORCHESTRATION_NOT_FOUND_TITLE,
                            "Orchestration: " + resourceName + " not found.");
                    }

                    // The bytes come from the shared cache when a fresh entry exists. Otherwise
                    // they are rendered, which can take the orchestration lock.
                    var bytes = GetOrchestrationImageBytes(orchestration);
                    var fileTransfer = CreateFileTransfer(
                        orchestration.FullName + ".png",
                        "image/png",
                        bytes);

                    LogDebug("GetOrchestrationImage - adding Transfer to collection.");
                    collection.Items.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item { Data = fileTransfer });
                }
            }
            catch (Exception ex)
            {
                LogError("Failed with generating orchestration image for Application: " + applicationName + " Resource: " + resourceName, ex);
                return Response_FromMessage("There was a problem generating the orchestration image.");
            }

            return Response_Ok(collection);
        }

        /// <inheritdoc />
        public ApiCollection GetOrchestrationOdx(string resourceName, string categoryName, string applicationName)
        {
            LogDebug(@"GetOrchestrationOdx() - Resource Name: " + resourceName + ", Application Name: " + applicationName);

            var collection = new Collection
            {
                Items = new List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item>()
            };

            try
            {
                using (var catalogExplorer = new BtsCatalogExplorer { ConnectionString = _settings.ConnectionString })
                {
                    var orchestration = _sourceManager.GetBtsOrchestrationFromResource(catalogExplorer, resourceName, applicationName);
                    if (orchestration == null)
                    {
                        LogError("GetOrchestrationOdx() - Orchestration not found from GetBtsOrchestrationFromResource()");
                        return Response_NotFound(ORCHESTRATION_NOT_FOUND_CODE, ORCHESTRATION_NOT_FOUND_TITLE,
                            "Orchestration: " + resourceName + " not found.");
                    }

                    // This path does not use the image cache. The overview artifact is created
                    // again on every request, and only its ArtifactData is kept.
                    var odx = CreateOrchestrationOverviewImage(orchestration).ArtifactData;
                    if (string.IsNullOrEmpty(odx))
                    {
                        LogDebug("GetOrchestrationOdx() - No ODX available for orchestration '" + orchestration.FullName + "'.");
                        return Response_NotFound(
                            ORCHESTRATION_NOT_FOUND_CODE,
                            "ODX not available",
                            "No ODX is available for orchestration: " + orchestration.FullName + ".");
                    }

                    // The ODX text is encoded as UTF-8 bytes for the file transfer.
                    var fileTransfer = CreateFileTransfer(
                        orchestration.FullName + ".odx",
                        "application/xml",
                        System.Text.Encoding.UTF8.GetBytes(odx));

                    collection.Items.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item { Data = fileTransfer });
                }
            }
            catch (Exception ex)
            {
                LogError("Failed with getting orchestration ODX for Application: " + applicationName + " Resource: " + resourceName, ex);
                return Response_FromMessage("There was a problem getting the orchestration ODX.");
            }

            return Response_Ok(collection);
        }

        /// <summary>
        /// Cache-first lookup keyed by assembly-qualified name. This first check takes no lock, so
        /// requests for cached images never wait on a render in progress.
        /// </summary>
        private byte[] GetOrchestrationImageBytes(BtsOrchestration orchestration)
        {
            LogDebug(@"GetOrchestrationImage() - Trying to get Orchestration image for orchestration '" + orchestration.AssemblyQualifiedName + @"' from cache.");

            var bytes = TryGetCachedImage(orchestration.AssemblyQualifiedName);
            if (bytes == null)
            {
                bytes = GenerateOrchestrationImage(orchestration);
            }

            return bytes;
        }

        /// <summary>
        /// Shared by all callers because the cache field is static. An entry is valid for ten
        /// minutes after it was stored. For example, one stored at minute 0 is returned at minute
        /// 9, while a read at minute 10 or later removes it and returns null. The caller then
        /// renders it again.
        /// </summary>
        private static byte[] TryGetCachedImage(string assemblyQualifiedName)
        {
            if (_orchestrationImageCache.TryGetValue(assemblyQualifiedName, out var cached))
            {
                if (DateTimeOffset.UtcNow - cached.StoredAt < TimeSpan.FromMinutes(10))
                {
                    return cached.Data; // cache hit (valid)
                }
                // Removing the expired entry means the next writer replaces it. TryRemove does not
                // fail if another thread already removed it.
                _orchestrationImageCache.TryRemove(assemblyQualifiedName, out _); // expired
            }
            return null;
        }

        /// <summary>
        /// Renders and caches an image under one lock, which serializes rendering for all
        /// orchestrations.
        /// </summary>
        private byte[] GenerateOrchestrationImage(BtsOrchestration orchestration)
        {
            LogDebug(@"GetOrchestrationImage() - Orchestration image for assembly '" + orchestration.BtsAssembly.DisplayName + @"', type '" + orchestration.AssemblyQualifiedName + @"' not in cache, trying to generate from dll.");

            lock (_orchestrationlock)
            {
                // re-check inside lock (double-checked locking pattern)
                var bytes = TryGetCachedImage(orchestration.AssemblyQualifiedName);
                if (bytes == null)
                {
                    bytes = GenerateImageFromAssembly(orchestration);
                    // The timestamp is taken after rendering, so the ten-minute lifetime counts
                    // from when the image became available.
                    _orchestrationImageCache[orchestration.AssemblyQualifiedName] = new CachedBytes
                    {
                        Data = bytes,
                        StoredAt = DateTimeOffset.UtcNow
                    };
                }
                return bytes;
            }
        }

        /// <summary>
        /// Builds the overview artifact and draws it. On failure it logs the orchestration name and
        /// rethrows. The exception then passes out of the lock before the cache assignment, so
        /// nothing is cached and GetOrchestrationImage turns it into its error response.
        /// </summary>
        private byte[] GenerateImageFromAssembly(BtsOrchestration orchestration)
        {
            try
            {
                var orchestrationOverviewImage = CreateOrchestrationOverviewImage(orchestration);

                return RenderOrchestrationImage(orchestration, orchestrationOverviewImage);
            }
            catch (Exception ex)
            {
                LogError(@"Failed to generate orchestration image for orchestration " + orchestration.FullName, ex);
                throw;
            }
        }
    }
}

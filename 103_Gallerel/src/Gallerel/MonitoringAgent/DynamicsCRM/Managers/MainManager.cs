/*
 * Connects to a Dynamics CRM organization through CrmServiceClient and reads licence and version
 * data, workflows, plugin processing steps, async-operation history, system users and login
 * audits. Some results come back as model lists. Login audits and the incremental history are
 * paged and written straight to the monitoring database through the data-access objects. The
 * constructor must create the connection before storing the settings. Per-solution and per-step
 * lookups run as thread-pool tasks that share the one client, and the paged readers stop early
 * when the WorkItem leaves Idle or Running.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Service.WorkItems.Base;
using log4net;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data;
using Gallerel.MonitoringAgent.DynamicsCRM.Models;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Data;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DbWorkflowHistory = Gallerel.MonitoringAgent.DynamicsCRM.Models.Database.DbWorkflowHistory;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Managers
{
    /// <summary>
    /// Every query method goes through the single _serviceProxy, and the task-based helpers call it
    /// from several thread-pool threads at the same time.
    /// </summary>
    internal class MainManager : _BaseManager
    {
        private static readonly ILog _log = LogManager.GetLogger("Main Manager");

        /// <summary>
        /// Created once in the constructor from the base class connection string, and left null
        /// when that string is empty.
        /// </summary>
        private Microsoft.Xrm.Tooling.Connector.CrmServiceClient _serviceProxy;
        /// <summary>
        /// Read by LogDebug and used as the source of the database connection string; assigned in
        /// CreateSettings.
        /// </summary>
        private ExtendedServiceSettings _settings;

		public Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data.DynamicsInstancesDataAccess DynamicsInstancesDataAccess { get; internal set; }
		
		public Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data.SystemUsersDataAccess SystemUsersDataAccess { get; internal set; }
		
		public Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data.WorkflowDataAccess WorkflowDataAccess { get; internal set; }
		
		public Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data.ProcessingStepDataAccess ProcessingStepDataAccess { get; internal set; }

		public Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data.WorkflowHistoryDataAccess WorkflowHistoryDataAccess { get; internal set; }

		/// <summary>
		/// The proxy is created before the settings are stored, so a failed connection throws out
		/// of the constructor before any data-access object exists. LogDebug reads _settings and
		/// must not run before CreateSettings.
		/// </summary>
		public MainManager(ref DynamicsCrmConnectionManager dynamicsCrmManagerManager, ExtendedServiceSettings settings) : base(ref dynamicsCrmManagerManager)
        {
            this.CreateServiceProxy();
            this.CreateSettings(settings);
        }

        private void LogDebug(string msg)
        {
            // Debug lines are dropped unless EnableDebugOutput is set, on top of whatever level
            // log4net is configured with.
            if (_settings.EnableDebugOutput)
            {
                _log.Debug(msg);
            }
        }

        private void CreateServiceProxy()
        {
            // With an empty connection string no client is built and _serviceProxy stays null.
            if (!string.IsNullOrEmpty(_connectionString))
            {
                this._serviceProxy = new Microsoft.Xrm.Tooling.Connector.CrmServiceClient(_connectionString);

				// CrmServiceClient reports a failed connection through LastCrmError. This check
				// logs it and rethrows it with the inner exception, so the constructor fails.
				if (!String.IsNullOrWhiteSpace(this._serviceProxy.LastCrmError))
				{
					_log.Error("Could not connect. " + this._serviceProxy.LastCrmError, this._serviceProxy.LastCrmException);
					throw new Exception("Could not connect. " + this._serviceProxy.LastCrmError, this._serviceProxy.LastCrmException);
				}
			}
        }

        /// <summary>
        /// Stores the settings and builds the five data-access objects, each given the same
        /// MonitorAgentConnectionString.
        /// </summary>
        private void CreateSettings(ExtendedServiceSettings settings)
        {
            this._settings = settings;

			// Init. DataAccess objects
			this.DynamicsInstancesDataAccess = new Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data.DynamicsInstancesDataAccess(settings.MonitorAgentConnectionString);
			this.SystemUsersDataAccess = new Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data.SystemUsersDataAccess(settings.MonitorAgentConnectionString);
			this.WorkflowDataAccess = new Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data.WorkflowDataAccess(settings.MonitorAgentConnectionString);
			this.ProcessingStepDataAccess = new Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data.ProcessingStepDataAccess(settings.MonitorAgentConnectionString);
			this.WorkflowHistoryDataAccess = new Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data.WorkflowHistoryDataAccess(settings.MonitorAgentConnectionString);
		}

        /// <summary>
        /// Sends two separate organization requests, one for the deployment licence type and one
        /// for the counts, and merges them into one LicenseInformation. GrantedLicenseCount is
        /// stored as UsingCount.
        /// </summary>
        public LicenseInformation GetLicenseInformation()
        {
            var licenseInformation = new LicenseInformation();
            var response = (RetrieveDeploymentLicenseTypeResponse)this._serviceProxy.Execute(new RetrieveDeploymentLicenseTypeRequest());
            licenseInformation.LicenseTypeId = response.licenseType;

			var request = new RetrieveLicenseInfoRequest();
            var licenseInfo = (RetrieveLicenseInfoResponse)this._serviceProxy.Execute(request);
            licenseInformation.AvailableCount = licenseInfo.AvailableCount;
            licenseInformation.UsingCount = licenseInfo.GrantedLicenseCount;

            return licenseInformation;
        }

        /// <summary>
        /// Returns the organization version string from a single RetrieveVersionRequest.
        /// </summary>
        internal string GetVersion()
        {
            var versionResponse = (RetrieveVersionResponse)this._serviceProxy.Execute(new RetrieveVersionRequest());
            return versionResponse.Version;
        }

		/// <summary>
		/// Reads login audit records created at or after lastCreatedDateTimeInAuditsTable, oldest
		/// first, and writes them to the database page by page through
		/// SystemUsersDataAccess.InsertAudits. A null workItem skips the stop check, so the loop
		/// then runs until paging ends.
		/// </summary>
		public List<Models.Database.DbSystemUserAudit> GetCrmSystemUserAudits_Logins(WorkItem workItem, DbDynamicsInstance dynamicsInstance, DateTimeOffset lastCreatedDateTimeInAuditsTable)
		{
			var result = new List<Models.Database.DbSystemUserAudit>();

			// Only audits whose action is one of the listed codes are requested, and the codes are
			// matched exactly as given.
			var query = new QueryExpression("audit")
			{
				ColumnSet = new ColumnSet("objectid"
					, "createdon"
					, "operation"
					, "action"
					, "userid"),
				Criteria = new FilterExpression
				{
					FilterOperator = LogicalOperator.And,
					Conditions =
					{
						new ConditionExpression("action", ConditionOperator.In, new object[] { 112, 113, 65, 64 }) }
				}
			};

			query.AddOrder("createdon", OrderType.Ascending);

			// GreaterEqual includes audits whose created time equals the given value, so a record
			// at that exact boundary is fetched again by the next call that starts from it.
			query.Criteria.AddCondition("createdon", ConditionOperator.GreaterEqual, lastCreatedDateTimeInAuditsTable.UtcDateTime);
			query.Criteria.AddCondition("operation", ConditionOperator.Equal, 4); // 4 = Entity is accessed from this source.

			// Uses a page size of 2000 with paging cookies. Together with the page limit below, at
			// most 50 pages are read per call.
			query.PageInfo = new PagingInfo()
			{
				Count = 2000,
				PageNumber = 1,
				PagingCookie = null
			};

			while (true)
			{
				// Exit if service is stopping...
				if (workItem != null)
				{
					// Any state other than Idle or Running ends the loop before the next request.
					// Pages already inserted stay in the database.
					if (workItem.State != WorkItemState.Idle && workItem.State != WorkItemState.Running)
					{
						break;
					}
				}

				// A fresh table is built for each page, so each InsertAudits call receives only
				// that page's rows.
				DataTable systemUserAudit = SystemUsersDataAccess.CreateSystemUserAuditTableType();

				var systemUserLoggedOnEvents = _serviceProxy.RetrieveMultiple(query);

				if (systemUserLoggedOnEvents.Entities != null)
				{
					foreach (Audit entity in systemUserLoggedOnEvents.Entities)
					{
						// An audit without an Id gets a locally generated sequential Guid.
						// ObjectId refers to the user, so its Id and Name fill both the internal
						// user id and the nested DbSystemUser.
						var dbObject = new DbSystemUserAudit()
						{
							SystemUsersAuditId = entity.Id == Guid.Empty ? (Guid)SequentialGuid.NewSequentialGuid() : entity.Id,
							SystemUserId_Internal = entity.ObjectId.Id,
							CreatedOn = (DateTimeOffset)entity.CreatedOn.Value,
							Action = entity.Action.Value,
							Operation = entity.Operation.Value,
							LogText = null,
							SystemUser = new DbSystemUser()
							{
								FullName = entity.ObjectId.Name,
								SystemUserId = entity.ObjectId.Id
							}
						};

						systemUserAudit.Rows.Add(SystemUsersDataAccess.CreateDataRowFromSystemUserAudit(systemUserAudit, dynamicsInstance.DynamicsInstanceId, dbObject));
					}
				}

				// Save
				if (systemUserLoggedOnEvents.MoreRecords && query.PageInfo.PageNumber < 50) // 100.000 audits
				{
					// Pages 1 to 49 that report more records are saved, and the query then
					// advances with the paging cookie. Page 50, or the last page, goes to the else
					// branch. Example: with 120,000 matching audits the loop ends after page 50
					// with 100,000 saved, and the remaining 20,000 are not read in this call.
					SystemUsersDataAccess.InsertAudits(dynamicsInstance, systemUserAudit);

					// 2000 * 50 = 100.000 records
					query.PageInfo.PageNumber++;
					query.PageInfo.PagingCookie = systemUserLoggedOnEvents.PagingCookie;
				}
				else
				{
					// The final page is saved only when it has rows, so an empty last page causes
					// no insert.
					if (systemUserAudit.Rows.Count > 0)
					{
						SystemUsersDataAccess.InsertAudits(dynamicsInstance, systemUserAudit);
					}
					break;
				}


			}

			return result;
		}

        /// <summary>
        /// Reads the workflow records of one fixed solution id and maps each one to a
        /// Models.Data.Workflow. The query sets no paging info, so the result is whatever one
        /// RetrieveMultiple response holds.
        /// </summary>
        public List<Models.Data.Workflow> GetWorkflows(WorkflowOptions workflowOptions)
        {
            var result = new List<Models.Data.Workflow>();

            var query = new QueryExpression("workflow")
            {
                ColumnSet = new ColumnSet(
                    "createdon",
                    "name",
                    "description",
                    "statecode",
                    "category",
                    "workflowid",
                    "activeworkflowid")
            };
            // The solution id is compared as a fixed value, so only workflows in that solution are
            // returned.
            var customizationsFilter = new ConditionExpression("solutionid", ConditionOperator.Equal, Guid.Parse("{FD140AAE-4DF4-11DD-BD17-0019B9312238}"));

            var filter1 = new FilterExpression();
            filter1.Conditions.Add(customizationsFilter);

            query.Criteria.AddFilter(filter1);

            EntityCollection customizationsQueryResult = this._serviceProxy.RetrieveMultiple(query);
            foreach (var entity in customizationsQueryResult.Entities)
            {
                var workflow = (Workflow)entity;
                var item = new Gallerel.MonitoringAgent.DynamicsCRM.Models.Data.Workflow();
                item.Id = workflow.WorkflowId.Value;
                item.Name = workflow.Name;
                // A missing state code becomes -1 instead of a cast of null.
                item.State = workflow.StateCode == null ? -1 : (int)workflow.StateCode.Value;
                item.Category = (WorkflowCategory)workflow.Category.Value;
                item.Created = workflow.CreatedOn.Value;
                item.Description = workflow.Description;

                // For records whose logical name is "workflow", category values above 4 are folded
                // into WorkflowCategory.Workflow, while values up to 4 keep their direct cast.
                // Example: category 5 becomes Workflow, and category 2 stays (WorkflowCategory)2.
                if (Strings.Compare(workflow.LogicalName, "workflow", true))
                {
                    if (workflow.Category.Value > 4)
                    {
                        item.Category = WorkflowCategory.Workflow;
                    }
                }

                // ActiveWorkflowId stays null when the record has no active workflow reference.
                if (workflow.ActiveWorkflowId != null)
                {
                    item.ActiveWorkflowId = workflow.ActiveWorkflowId.Id;
                }
                else
                {
                    item.ActiveWorkflowId = null;
                }

                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Starts one history task per distinct non-null ActiveWorkflowId, waits for all of them,
        /// and returns the histories keyed by that id. Distinct keeps the keys unique, so Add never
        /// meets a duplicate. If any task fails, the await rethrows and no dictionary is returned.
        /// </summary>
        private async Task<Dictionary<Guid, List<WorkflowHistory>>> AsyncGetWorkflowsHistory(WorkflowOptions workflowOptions, List<Models.Data.Workflow> result)
        {
            var historyTasks = new List<Task<KeyValuePair<Guid, List<WorkflowHistory>>>>();

            foreach (var activeWorkflowId in result.Select(w => w.ActiveWorkflowId).Distinct())
            {
                if (activeWorkflowId != null)
                {
                    historyTasks.Add(AsyncGetWorkFlowHistory(workflowOptions, ((Guid)activeWorkflowId)));
                }
            }

            await Task.WhenAll(historyTasks);

            var retVal = new Dictionary<Guid, List<WorkflowHistory>>();

            foreach (var task in historyTasks)
            {
                var item = task.Result;

                retVal.Add(item.Key, item.Value);
            }

            return retVal;
        }

        /// <summary>
        /// Wraps GetWorkFlowHistory for one workflow activation id in a thread-pool task and pairs
        /// the result with that id.
        /// </summary>
        private Task<KeyValuePair<Guid, List<WorkflowHistory>>> AsyncGetWorkFlowHistory(WorkflowOptions workflowOptions, Guid workflowId)
        {
            System.Security.Principal.WindowsIdentity impersonatedUser = System.Security.Principal.WindowsIdentity.GetCurrent();

            return Task<KeyValuePair<Guid, List<WorkflowHistory>>>.Factory.StartNew(() =>
            {
                // The identity is captured on the calling thread and impersonated inside the task,
                // because the thread-pool thread that runs the task does not carry it over on its
                // own. The identity is disposed when the task ends.
                using (impersonatedUser)
                using (impersonatedUser.Impersonate())
                {
                    return new KeyValuePair<Guid, List<WorkflowHistory>>(workflowId, GetWorkFlowHistory(workflowOptions, workflowId));
                }
            });
        }

        /// <summary>
        /// Lists visible managed solutions, fetches the plugin processing steps of each solution in
        /// parallel, and flattens them into one list. Blocking on .Result makes the calling thread
        /// wait for every solution task, and a failure in any task surfaces here as an
        /// AggregateException.
        /// </summary>
        public List<ProcessingStep> GetSolutions(WorkflowOptions workflowOptions)
        {
            var result = new List<ProcessingStep>();

            var queryGetSolutions = new QueryExpression("solution")
            {
                ColumnSet = new ColumnSet(
                    "solutionid",
                    "uniquename")
            };

            var condition1 = new ConditionExpression("isvisible", ConditionOperator.Equal, true);
            var condition2 = new ConditionExpression("ismanaged", ConditionOperator.Equal, true);

            var filter1 = new FilterExpression()
            {
                FilterOperator = LogicalOperator.And,
                Conditions = { condition1, condition2 }
            };

            queryGetSolutions.Criteria.AddFilter(filter1);

            EntityCollection queryResult = this._serviceProxy.RetrieveMultiple(queryGetSolutions);

            var solutions = new Dictionary<Guid, string>();

            // Solutions are sorted by unique name on the client before being keyed by solution id.
            foreach (Solution entity in queryResult.Entities.OrderBy(k => ((Solution)k).UniqueName))
            {
                solutions.Add(entity.SolutionId.Value, entity.UniqueName);
            }

            var pluginStepsTask = AsyncGetSolutions(workflowOptions, solutions);

            var responses = pluginStepsTask.Result;

            foreach (var item in responses)
            {
                result.AddRange(item.Value);
            }

            return result;

        }

        /// <summary>
        /// Starts one GetPluginFlows task per solution all at once, with no cap on how many run
        /// together, then collects the results keyed by solution id.
        /// </summary>
        private async Task<Dictionary<Guid, List<ProcessingStep>>> AsyncGetSolutions(WorkflowOptions workflowOptions, Dictionary<Guid, string> solutions)
        {
            var solutionTasks = new List<Task<KeyValuePair<Guid, List<ProcessingStep>>>>();

            foreach (var solution in solutions)
            {
                solutionTasks.Add(AsyncGetPluginFlows(workflowOptions, solution.Key, solution.Value));
            }

            await Task.WhenAll(solutionTasks);

            var retVal = new Dictionary<Guid, List<ProcessingStep>>();

            foreach (var task in solutionTasks)
            {
                var item = task.Result;

                retVal.Add(item.Key, item.Value);
            }

            return retVal;
        }

        /// <summary>
        /// Runs GetPluginFlows for one solution on a thread-pool task under the caller's Windows
        /// identity, which is captured before the task starts. The identity object is disposed when
        /// the task completes.
        /// </summary>
        private Task<KeyValuePair<Guid, List<ProcessingStep>>> AsyncGetPluginFlows(WorkflowOptions workflowOptions, Guid solutionId, string solutionName)
        {
            System.Security.Principal.WindowsIdentity impersonatedUser = System.Security.Principal.WindowsIdentity.GetCurrent();

            return Task<KeyValuePair<Guid, List<ProcessingStep>>>.Factory.StartNew(() =>
            {
                using (impersonatedUser)
                using (impersonatedUser.Impersonate())
                {
                    var sw = new Stopwatch();
                    sw.Start();
                    // Timing output goes to the console only when the process runs interactively,
                    // so a non-interactive service writes nothing here.
                    if (Environment.UserInteractive) Console.WriteLine("URI: " + _dynamicsCrmManagerManager.OrganizationUri + " - Start AsyncGetPluginFlows: " + solutionName);

                    var r = new KeyValuePair<Guid, List<ProcessingStep>>(solutionId, GetPluginFlows(workflowOptions, solutionId, solutionName));

                    if (Environment.UserInteractive) Console.WriteLine($"URI: {_dynamicsCrmManagerManager.OrganizationUri} - End AsyncGetPluginFlows: {solutionName} {sw.Elapsed.TotalMilliseconds} ms");

                    return r;
                }
            });

        }

        /// <summary>
        /// Reads the processing steps of one solution in a single unpaged RetrieveMultiple call,
        /// sorts them by name, and tags each with the solution id and name.
        /// </summary>
        private List<ProcessingStep> GetPluginFlows(WorkflowOptions workflowOptions, Guid solutionId, string solutionName)
        {
            var result = new List<ProcessingStep>();

            var queryGetPluginSteps = new QueryExpression("sdkmessageprocessingstep")
            {
                ColumnSet = new ColumnSet(
                    "createdon",
                    "name",
                    "description",
                    "statecode",
                    "introducedversion",
                    "mode")
            };

            var condition1 = new ConditionExpression("solutionid", ConditionOperator.Equal, solutionId);

            var filter1 = new FilterExpression();
            filter1.Conditions.Add(condition1);

            queryGetPluginSteps.Criteria.AddFilter(filter1);

            EntityCollection queryResult = this._serviceProxy.RetrieveMultiple(queryGetPluginSteps);
            var count = 0;

            foreach (SdkMessageProcessingStep entity in queryResult.Entities.OrderBy(k => ((SdkMessageProcessingStep)k).Name))
            {
                count++;
                // Enabled is true only when a state code is present and equals Enabled.
                // IsAsynchronous is true only for mode value 1, and any other mode counts as
                // synchronous.
                var item = new ProcessingStep()
                {
                    SolutionId = solutionId,
                    SolutionName = solutionName,
                    Name = entity.Name,
                    Created = entity.CreatedOn.Value,
                    Description = entity.Description,
                    Enabled = entity.StateCode.HasValue && entity.StateCode.Value == SdkMessageProcessingStepState.Enabled ? true : false,
                    Version = entity.IntroducedVersion,
                    IsAsynchronous = entity.Mode.Value == 1 ? true : false,
                    ProcessingStepId = entity.SdkMessageProcessingStepId.Value
                };

                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Fetches the history of each distinct processing step in batches of ten. A CountdownEvent
        /// sized to the batch is waited on after every tenth task starts, so at most ten history
        /// queries overlap. The Wait runs before the first await, so it blocks the calling thread
        /// until each full batch finishes.
        /// </summary>
        private async Task<Dictionary<Guid, List<WorkflowHistory>>> AsyncGetPluginFlowsHistory(WorkflowOptions workflowOptions, List<ProcessingStep> result, string solutionName)
        {
            var historyTasks = new List<Task<KeyValuePair<Guid, List<WorkflowHistory>>>>();
            var processingStepIds = result.Select(w => w.ProcessingStepId).Distinct();
            var processingStepIdsCount = processingStepIds.Count();
            var processingStepIdsCountStart = processingStepIdsCount;

            CountdownEvent counterGetHistory;
            // Example with 23 ids: the event starts at 10 with 13 remaining. After ten tasks it
            // resets to 10 with 3 left, and after the next ten it resets to 3 with 0 left. The
            // last three tasks never bring i to 10, and WhenAll waits for them.
            if (processingStepIdsCount > 10)
            {
                counterGetHistory = new CountdownEvent(10);
                processingStepIdsCount = processingStepIdsCount - 10;
            }
            else
            {
                counterGetHistory = new CountdownEvent(processingStepIdsCount);
                processingStepIdsCount = 0;
            }

            // i is both the position inside the current batch and the stagger passed to
            // AsyncGetHistory, so it runs from 0 to 9 and restarts after each Wait.
            var i = 0;

            foreach (var processingStepId in processingStepIds)
            {
                historyTasks.Add(AsyncGetHistory(i, workflowOptions, processingStepId, counterGetHistory, solutionName));

                i++;

                if (i == 10)
                {
                    counterGetHistory.Wait();
                    i = 0;

                    // With exactly 10 or 20 ids, the last full batch ends with Reset(0), and no
                    // task is started after it.
                    if (processingStepIdsCount > 10)
                    {
                        counterGetHistory.Reset(10);
                        processingStepIdsCount = processingStepIdsCount - 10;
                    }
                    else
                    {
                        counterGetHistory.Reset(processingStepIdsCount);
                        processingStepIdsCount = 0;
                    }
                }
            }

            await Task.WhenAll(historyTasks);

            var retVal = new Dictionary<Guid, List<WorkflowHistory>>();

            foreach (var task in historyTasks)
            {
                var item = task.Result;

                // Keys come from Distinct, so Add never sees a duplicate processing step id.
                retVal.Add(item.Key, item.Value);
            }

            return retVal;
        }

        /// <summary>
        /// Runs one step's history query on the thread pool after a delay of i times 500 ms, and
        /// signals the batch countdown when it finishes.
        /// </summary>
        private Task<KeyValuePair<Guid, List<WorkflowHistory>>> AsyncGetHistory(int i, WorkflowOptions workflowOptions, Guid processingStepId, CountdownEvent counterGetHistory, String solutionName)
        {
            return Task<KeyValuePair<Guid, List<WorkflowHistory>>>.Factory.StartNew(() =>
            {
                // Staggers the starts inside a batch: position 0 starts at once, and position 9
                // waits 4.5 seconds.
                Thread.Sleep(i * 500);

                try
                {
                    var sw = new Stopwatch();
                    sw.Start();

                    Console.WriteLine($"{_dynamicsCrmManagerManager.OrganizationUri} MidS : {solutionName}: {processingStepId}");

                    // No workflow id is passed, so only the owningextensionid condition narrows
                    // the query.
                    var history = new KeyValuePair<Guid, List<WorkflowHistory>>(processingStepId, GetWorkFlowHistory(workflowOptions, null, processingStepId));

                    Console.WriteLine($"{_dynamicsCrmManagerManager.OrganizationUri} MidE : {solutionName}: {processingStepId}. {sw.Elapsed.TotalMilliseconds} ms");

                    Console.ResetColor();

                    return history;
                }
                finally
                {
                    // Every task must signal exactly once, after its query, or the Wait in
                    // AsyncGetPluginFlowsHistory blocks. The Signal also runs when
                    // GetWorkFlowHistory throws.
                    counterGetHistory.Signal();
                }
            });
        }

        /// <summary>
        /// Builds one asyncoperation query filtered by a workflow activation id, a processing step
        /// id, or both combined with And. It returns the first page sorted newest first on the
        /// client. With neither id, only the optional time filter applies.
        /// </summary>
        private List<WorkflowHistory> GetWorkFlowHistory(WorkflowOptions workflowOptions, Guid? workflowId = null, Guid? sdkMessageProcessingStepId = null)
        {
            var result = new List<WorkflowHistory>();

            var query = new QueryExpression("asyncoperation")
            {
                Criteria = new FilterExpression(LogicalOperator.And)
            };

            // A HistorySize of zero or less falls back to 100, and only page 1 is requested.
            // Example: HistorySize 0 gives at most 100 records, and HistorySize 250 gives at most
            // 250.
            query.PageInfo = new PagingInfo
            {
                Count = workflowOptions.HistorySize > 0 ? workflowOptions.HistorySize : 100, // Defined by Gallerel
                PageNumber = 1 // Defined by Gallerel
            };

            query.ColumnSet = new ColumnSet(
                "startedon",
                "createdon",
                "modifiedon",
                "completedon",
                "statecode",
                "statuscode",
                "primaryentitytype",
                "regardingobjectid",
                "friendlymessage",
                "message");

            if (workflowId.HasValue)
            {
                query.Criteria.AddCondition("workflowactivationid", ConditionOperator.Equal, (Guid)workflowId);
            }

            if (sdkMessageProcessingStepId.HasValue)
            {
                query.Criteria.AddCondition("owningextensionid", ConditionOperator.Equal, (Guid)sdkMessageProcessingStepId);
            }

            // A HistoryTimeSpan below one minute, including zero, adds no time restriction. When
            // it applies, the cutoff is measured from DateTime.Now.
            if (workflowOptions.HistoryTimeSpan.TotalMinutes >= 1)
            {
                query.Criteria.AddCondition("createdon", ConditionOperator.GreaterThan, DateTime.Now.Subtract(workflowOptions.HistoryTimeSpan));
            }

            EntityCollection queryResult = this._serviceProxy.RetrieveMultiple(query);

            foreach (AsyncOperation entity in queryResult.Entities.OrderByDescending(k => ((AsyncOperation)k).CreatedOn))
            {
                int? stateCode = null;
                if (entity.StateCode != null)
                {
                    stateCode = (int)entity.StateCode.Value;
                }

                // A missing regarding record yields empty strings and Guid.Empty instead of null,
                // and a missing state code leaves OperationState null.
                var item = new WorkflowHistory()
                {
                    StartedOn = entity.StartedOn,
                    RegardingEntityType = entity.RegardingObjectId != null ? entity.RegardingObjectId.LogicalName : "",
                    RegardingObjectName = entity.RegardingObjectId != null ? entity.RegardingObjectId.Name : "",
                    RegardingObjectId = entity.RegardingObjectId != null ? entity.RegardingObjectId.Id : Guid.Empty,
                    CreatedOn = entity.CreatedOn.Value,
                    ModifiedOn = entity.ModifiedOn,
                    CompletedOn = entity.CompletedOn,
                    OperationState = stateCode == null ? (WorkflowOperationState?)null : (WorkflowOperationState)stateCode,
                    Status = (WorkflowStatus)entity.StatusCode.Value,
                    FriendlyMessage = entity.FriendlyMessage,
                    Message = entity.Message
                };

                result.Add(item);
            }

            return result;
        }

		/// <summary>
		/// Copies workflow and plugin async operations modified after lastModifiedOn into the
		/// database, oldest modification first, 5000 per page. Nothing is returned, and each saved
		/// page goes through WorkflowHistoryDataAccess.InsertHistory. workItem must not be null,
		/// because its State is read on every pass.
		/// </summary>
		public void GetWorkFlowHistoryV2(Guid correlationId, WorkItem workItem, DbDynamicsInstance dynamicsInstance, DateTimeOffset lastModifiedOn, bool firstRun)
		{

            this.LogDebug($"{correlationId} GetWorkFlowHistoryV2: DynamicsInstanceId: {dynamicsInstance.DynamicsInstanceId}, lastModifiedOn = {lastModifiedOn}, firstRun: {firstRun}");

			var query = new QueryExpression("asyncoperation")
			{
				Criteria = new FilterExpression(LogicalOperator.And)
			};

			// Set up paging. This will fetch 5000 records per page.
			query.PageInfo = new PagingInfo
			{
				Count = 5000,
				PageNumber = 1,
				PagingCookie = null
			};

			// Ascending modifiedon order with the strict GreaterThan below makes each page newer
			// than the one before. Records whose modifiedon equals lastModifiedOn are excluded.
			query.AddOrder("modifiedon", OrderType.Ascending);

			query.ColumnSet = new ColumnSet(
				"startedon",
				"workflowactivationid",
				"owningextensionid",
				"createdon",
				"completedon",
				"modifiedon",
				"statecode",
				"statuscode",
				"primaryentitytype",
				"regardingobjectid",
				"friendlymessage",
				"message");

			query.Criteria.AddCondition("modifiedon", ConditionOperator.GreaterThan, lastModifiedOn.UtcDateTime);

			var subFilter = new Microsoft.Xrm.Sdk.Query.FilterExpression(Microsoft.Xrm.Sdk.Query.LogicalOperator.Or);
			// Only WorkFlow and Plugin executions for instance are monitored
			subFilter.AddCondition("workflowactivationid", ConditionOperator.NotNull);
			subFilter.AddCondition("owningextensionid", ConditionOperator.NotNull);

			query.Criteria.Filters.Add(subFilter);

			// Any state other than Idle or Running ends the loop before the next request, keeping
			// pages already inserted.
			while (true)
			{
				// Exit if service is stopping...
				if (workItem.State != WorkItemState.Idle && workItem.State != WorkItemState.Running)
				{
					break;
				}

				// A new table is built for each page, so each insert holds only that page's rows.
				var workflowHistoryTable = WorkflowHistoryDataAccess.CreateWorkflowHistoryTableType();

				EntityCollection historyQueryResult = this._serviceProxy.RetrieveMultiple(query);

				if (historyQueryResult.Entities != null && historyQueryResult.Entities.Any())
				{
					// The descending CreatedOn sort only changes row order inside the page table;
					// paging itself follows modifiedon.
					foreach (AsyncOperation entity in historyQueryResult.Entities.OrderByDescending(k => ((AsyncOperation)k).CreatedOn))
					{
						int? stateCode = null;
						if (entity.StateCode != null)
						{
							stateCode = (int)entity.StateCode.Value;
						}

						// entity.Id becomes the row key, and absent lookups and dates are turned
						// into nulls instead of being dereferenced.
						var item = new DbWorkflowHistory()
						{
							WorkflowHistoryId = entity.Id,
							WorkflowActivationId = entity.WorkflowActivationId == null ? (Guid?)null : entity.WorkflowActivationId.Id,
							ProcessingStepId_Internal = entity.OwningExtensionId == null ? (Guid?)null : entity.OwningExtensionId.Id,
							CreatedOn = entity.CreatedOn.Value,
							ModifiedOn = entity.ModifiedOn == null ? (DateTimeOffset?)null : entity.ModifiedOn.Value,
							StartedOn = entity.StartedOn == null ? (DateTimeOffset?)null : entity.StartedOn.Value,
							CompletedOn = entity.CompletedOn == null ? (DateTimeOffset?)null : entity.CompletedOn.Value,
							FriendlyMessage = entity.FriendlyMessage,
							Message = entity.Message,
							OperationState = stateCode == null ? (Gallerel.MonitoringAgent.DynamicsCRM.Models.Data.WorkflowOperationState?)null : (Gallerel.MonitoringAgent.DynamicsCRM.Models.Data.WorkflowOperationState?)stateCode,
							Status = (WorkflowStatus)entity.StatusCode.Value,
							RegardingObjectId = entity.RegardingObjectId != null ? entity.RegardingObjectId.Id : Guid.Empty,
							RegardingEntityType = entity.RegardingObjectId != null ? entity.RegardingObjectId.LogicalName : "",
							RegardingObjectName = entity.RegardingObjectId != null ? entity.RegardingObjectId.Name : ""
						};

						// Create row
						var rows = WorkflowHistoryDataAccess.CreateDataRowFromWorkflowHistory(workflowHistoryTable, dynamicsInstance.DynamicsInstanceId, item);
						workflowHistoryTable.Rows.Add(rows);

					}
				}

				// Save to SQL tables.
				if (historyQueryResult.MoreRecords && query.PageInfo.PageNumber < 50 && !firstRun)
				{
					// 5000 * 50 = 250.000 records
					try
					{
						// A failed insert is retried once after five seconds. A second failure
						// propagates out of the method, and no further pages are read.
						WorkflowHistoryDataAccess.InsertHistory(dynamicsInstance, workflowHistoryTable);

					}
					catch (Exception)
					{
						System.Threading.Thread.Sleep(5000);
						WorkflowHistoryDataAccess.InsertHistory(dynamicsInstance, workflowHistoryTable);

					}

					// The paging cookie from this response must travel with the next page number
					// for the server to continue where this page ended.
					query.PageInfo.PageNumber++;
					query.PageInfo.PagingCookie = historyQueryResult.PagingCookie;

					// Pauses half a second between pages before the next RetrieveMultiple.
					System.Threading.Thread.Sleep(500);
				}
				else
				{
					// Reached on the last page, on page 50, or on any first run. On a first run,
					// only the first page of up to 5000 rows is read and saved.
					if (workflowHistoryTable.Rows.Count > 0)
						WorkflowHistoryDataAccess.InsertHistory(dynamicsInstance, workflowHistoryTable);

					break;
				}

			} // End while

		}

		/// <summary>
		/// Reads every system user in one unpaged RetrieveMultiple and maps each to a DbSystemUser,
		/// storing the domain name as Username.
		/// </summary>
		public List<DbSystemUser> GetSystemUsers()
        {
            var result = new List<DbSystemUser>();

            var query = new QueryExpression("systemuser")
            {
                ColumnSet = new ColumnSet(
                    "systemuserid",
                    "domainname",
                    "fullname",
                    "createdon",
                    "isdisabled",
                    "islicensed",
                    "userlicensetype",
                    "caltype",
                    "accessmode"),
                Criteria = new FilterExpression(LogicalOperator.And)
            };

            EntityCollection queryResult = this._serviceProxy.RetrieveMultiple(query);

            foreach (var entity in queryResult.Entities)
            {
                SystemUser systemUser = (SystemUser)entity;

                var item = new DbSystemUser()
                {
                    SystemUserId = systemUser.SystemUserId.Value,
                    Username = systemUser.DomainName,
                    FullName = systemUser.FullName,
                    CreatedOn = systemUser.CreatedOn.Value,
                    IsLicensed = systemUser.IsLicensed.Value,
                    IsDisabled = systemUser.IsDisabled.Value,
                    UserLicenseType = systemUser.UserLicenseType.Value,
                    CALType = systemUser.CALType.Value,
                    AccessMode = systemUser.AccessMode.Value
                };

                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Fills LastLogon by reading login audits in seven-day windows going back from now. It
        /// recurses until every user has a value or the window passes maxBackFromNow before the
        /// current UTC time. The User objects are updated in place, and the same list is returned.
        /// </summary>
        private List<User> GetLastLogon(List<User> users, DateTime now, TimeSpan maxBackFromNow)
        {
            // Stop rule: no more windows are read once now is earlier than UtcNow minus
            // maxBackFromNow. Example with maxBackFromNow of 30 days, starting today: windows end
            // today and 7, 14, 21 and 28 days back, and the call for 35 days back returns at once.
            if (DateTime.UtcNow.Subtract(maxBackFromNow) > now)
            {
                return users;
            }

            var fromDate = now.Subtract(new TimeSpan(7, 0, 0, 0));
            var untilDate = now;

            var query = new QueryExpression("audit");

            query.ColumnSet = new ColumnSet("objectid", "createdon", "action");

            query.Criteria = new FilterExpression(LogicalOperator.And);
            query.Criteria.AddCondition("action", ConditionOperator.In, new object[] { 112, 113, 65, 64 });

            // Users that already have a LastLogon are excluded with one NotEqual condition each,
            // so only audits of users still missing a value come back. The deferred sequence is
            // read by Count and foreach before the search loop changes any LastLogon.
            var userIds = users.Where(au => au.LastLogon.HasValue).Select(au => au.UserId);

            if (userIds.Count() > 0)
            {
                foreach (var userId in userIds)
                {
                    query.Criteria.AddCondition("objectid", ConditionOperator.NotEqual, userId);
                }
            }

            query.Criteria.AddCondition("createdon", ConditionOperator.Between, fromDate, untilDate);
            query.Criteria.AddCondition("operation", ConditionOperator.Equal, 4); // 4 = Entity is accessed from this source.

            query.AddOrder("createdon", OrderType.Descending);
            query.PageInfo = new PagingInfo
            {
                Count = 5000,
                PageNumber = 1,
                PagingCookie = null
            };

            var auditEntities = new List<Entity>();
            // All pages of the window are gathered before any is processed. This loop has no page
            // limit and no stop check.
            while (true)
            {
                EntityCollection auditPage = this._serviceProxy.RetrieveMultiple(query);
                auditEntities.AddRange(auditPage.Entities);

                if (!auditPage.MoreRecords)
                {
                    break;
                }

                query.PageInfo.PageNumber++;
                query.PageInfo.PagingCookie = auditPage.PagingCookie;
            }

            EntityCollection auditLoggedOnEvents = new EntityCollection(auditEntities);

            var completed = false;

            // Events are newest first, so the first event found for a user is the latest in the
            // window. The LastLogon comparison then keeps that user's older events from replacing
            // it.
            foreach (Audit logonEvents in auditLoggedOnEvents.Entities.OrderByDescending(k => ((Audit)k).CreatedOn))
            {
                var found = false;
                foreach (var user in users)
                {
                    if ((user.LastLogon == null || user.LastLogon.Value < logonEvents.CreatedOn.Value) && user.UserId == logonEvents.ObjectId.Id)
                    {
                        found = true;
                        user.LastLogon = logonEvents.CreatedOn.Value;
                        break;
                    }
                }

                if (found)
                {
                    // The scan stops as soon as every user has a LastLogon, which also skips the
                    // next recursion.
                    if (users.All(au => au.LastLogon.HasValue))
                    {
                        completed = true;
                        break;
                    }
                }
            }

            if (!completed)
            {
                // The next window ends where this one started, seven days earlier.
                users = GetLastLogon(users, fromDate, maxBackFromNow);
            }

            return users;
        }

    }
}

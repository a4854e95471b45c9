/*
 * Polls one Dynamics CRM instance per run and mirrors what it finds into the monitor agent
 * database. Run opens a new CRM connection and refreshes each data set only when its window has
 * lapsed. The version is refreshed daily and the license every 15 minutes. Users are refreshed
 * when the newest stored login audit is over 15 minutes old, and workflows every five minutes or
 * after a failed workflow fetch. Each refresh method catches its own errors and records them on
 * the shared DynamicsCRMObject, through which Run also reports Error, IsUpdated and RunCount.
 * Users, workflows and processing steps are merged by id: new rows are inserted, changed rows
 * updated, and rows absent from CRM deleted.
 */
namespace Gallerel.MonitoringAgent.DynamicsCRM.WorkerItems
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Common.Time;
    using Gallerel.Libraries.Service.Contracts;
    using Gallerel.Libraries.Service.WorkItems.Base;

    using Gallerel.MonitoringAgent.DynamicsCRM.Managers;
    using Gallerel.MonitoringAgent.DynamicsCRM.Models;
    using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database;

    public class RequestWorkerItem : WorkItem
    {
        private readonly SourceManager _sourceManager;
        private readonly ExtendedServiceSettings _settings;
        /// <summary>
        /// The monitored instance passed in at construction; the refresh methods read its options
        /// and write its error fields, and Run replaces its DynamicsInstance after any refresh.
        /// </summary>
        private readonly DynamicsCRMObject _self;

        private int ApplicationId => this._self.ApplicationId;
        /// <summary>
        /// Time of the last successful workflow history fetch. It starts at MinValue, so the first
        /// Run always fetches workflows.
        /// </summary>
        private DateTimeOffset lastUpdatedWorkflows = DateTimeOffset.MinValue;


        internal RequestWorkerItem(ref DynamicsCRMObject obj, ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings, long requesterIndex)
            : base(interval, currentUser, ref settings)
        {
            // The requester index keeps names distinct between several of these items, for example
            // index 3 gives "RequestWorkerItem(3)".
            this.WorkItemName = $"{nameof(RequestWorkerItem)}({requesterIndex})";

            this._sourceManager = sourceManager;

            // Throws InvalidCastException if the settings are not ExtendedServiceSettings.
            _settings = (ExtendedServiceSettings)settings;


            _self = obj;
        }

        protected override void Run()
        {
            // One id per run prefixes the log lines so that a run's messages can be grouped.
            var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
            this.LogDebug($"{correlationId} Start run for {this.WorkItemName}");

            

            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // A fresh connection manager is built every run from the instance's address and
                // credentials; MainManager wraps it together with the data-access objects used
                // below.
                var connectionManager = new DynamicsCrmConnectionManager(_self.OrganizationUri, _self.Username, (string)_self.Password);

                var mainManager = new MainManager(ref connectionManager, this._settings);

                // Clearing the run-level error first means any value left here after Run comes
                // from this run's catch block.
                this._self.Error = null;

                // Counts the refreshes attempted. Version, users and workflows count even if they
                // failed, since their methods absorb errors, while the license counts only when it
                // left no error.
                var result = 0;
                var now = DateTimeOffset.UtcNow;

                
                // The version is refetched when none is stored, it was never checked, or more than
                // a day has passed. If it was checked at 10:00, a run at 09:59 the next day skips
                // it and one at 10:01 refetches.
                if (String.IsNullOrWhiteSpace(this._self.DynamicsInstance.Version)
                    || !this._self.DynamicsInstance.VersionChecked.HasValue
                    || now > this._self.DynamicsInstance.VersionChecked.Value.AddDays(1))
                {
                    GetVersion(correlationId, sw, mainManager);
                    result++;
                }

                // The same rule with a 15-minute window: if checked at 10:00, a run at 10:14 skips
                // it and one at 10:16 refetches.
                if (String.IsNullOrWhiteSpace(this._self.DynamicsInstance.LicenseTypeId)
                    || !this._self.DynamicsInstance.LicenseChecked.HasValue
                    || now > this._self.DynamicsInstance.LicenseChecked.Value.AddMinutes(15))
                {
                    GetLicenseInformation(correlationId, sw, mainManager);
                    if (_self.LicenseInformationError == null)
                    {
                        result++;
                    }
                }

                var systemUserLastCreatedOn = mainManager.SystemUsersDataAccess.SelectAuditLastCreatedOn(this._self.DynamicsInstance);
                // User sync is driven by the newest stored login audit rather than a timer: with
                // none stored (MinValue) or the newest over 15 minutes old, users and audits are
                // reloaded.
                if (systemUserLastCreatedOn == DateTimeOffset.MinValue || now > systemUserLastCreatedOn.AddMinutes(15))
                {
                    GetUsers(correlationId, sw, mainManager);
                    result++;
                }

                // A pending workflow error forces a retry on every run, regardless of the
                // five-minute window.
                if (this._self.WorkflowsError != null || now > this.lastUpdatedWorkflows.AddMinutes(5))
                {
                    GetWorkflows(correlationId, sw, mainManager);
                    result++;
                }


                if (result > 0)
                {
                    // Reloading the row means the next run's checks read the version and license
                    // check times stored by the update calls, not the older in-memory copy.
                    _self.DynamicsInstance = mainManager.DynamicsInstancesDataAccess.SelectById(_self.DynamicsInstance.DynamicsInstanceId);
                    _self.IsUpdated = true;
                    _self.RunCount += 1;
                }

                this.LogDebug($"{correlationId} Time used to get resources status {sw.Elapsed.TotalMilliseconds} ms");

                sw.Stop();
            }
            catch (Exception ex)
            {
                // General exception.
                this._self.Error = ex.Message;
                // IsUpdated is set on failure as well, so the error message is reported like a
                // normal result.
                this._self.IsUpdated = true;
                this.LogError("Failed to get resource status", ex);
            }
        }

        /// <summary>
        /// Runs two independent stages: merging workflow and processing-step definitions, then
        /// fetching workflow history. A failure in the first stage does not stop the second, and
        /// only the second moves lastUpdatedWorkflows forward.
        /// </summary>
        private void GetWorkflows(Guid correlationId, Stopwatch sw, MainManager mainManager)
        {
            try
            {
                this.LogDebug($"{correlationId} start GetWorkflows {sw.Elapsed.TotalMilliseconds} ms");

                // The Select is deferred, so each lookup in the merge's second loop re-projects
                // the fetched workflows; matching is by WorkflowId only, so the outcome is
                // unchanged.
                var workflows = mainManager.GetWorkflows(this._self.WorkflowOptions).Select(w => new DbWorkflow(w));
                
                MergeWorkflows(mainManager, workflows);

                var workflowsFromDb = mainManager.WorkflowDataAccess.SelectAll(this._self.DynamicsInstance);


                this.LogDebug($"{correlationId} work GetWorkflows ProcessingSteps {sw.Elapsed.TotalMilliseconds} ms");

                var processingSteps = mainManager.GetSolutions(this._self.WorkflowOptions).Select(w => new DbProcessingStep(w));
                MergeProcessingSteps(mainManager, processingSteps);

                var processingStepsFromDb = mainManager.ProcessingStepDataAccess.SelectAll(this._self.DynamicsInstance);


                // Reached only when both merges succeed, and clears any error kept from earlier
                // runs.
                _self.WorkflowsError = null;

                this.LogDebug($"{correlationId} end GetWorkflows {sw.Elapsed.TotalMilliseconds} ms");
            }
            catch (Exception ex)
            {
                // A first failure stores its time and logs a warning. Later consecutive failures
                // keep that first time, replace the exception and log as errors, so the stored
                // time shows when the failure began.
                if (_self.WorkflowsError != null)
                {
                    this.LogError($"{correlationId} failed GetWorkflows first time was {_self.WorkflowsError.UtcDateTime}, {sw.Elapsed.TotalMilliseconds} ms", ex);
                    _self.WorkflowsError.Exception = ex;
                }
                else
                {
                    this.LogWarning($"{correlationId} failed GetWorkflows will try again next run, {sw.Elapsed.TotalMilliseconds} ms", ex);
                    _self.WorkflowsError = new CrmConnectionError { Exception = ex, UtcDateTime = DateTime.UtcNow };
                }
            }


            try
            {
                this.LogDebug($"{correlationId} start GetWorkflows Logs {sw.Elapsed.TotalMilliseconds} ms");

                var lastModifiedOn = mainManager.WorkflowHistoryDataAccess.SelectHistoryLastModifiedOn(this._self.DynamicsInstance);
                // With no history stored, the fetch starts at today's UTC midnight minus
                // HistoryTimeSpan; a 30-day span starts 30 days before that midnight.
                if (lastModifiedOn == DateTimeOffset.MinValue)
                {
                    var today = new DateTimeOffset(DateTimeOffset.UtcNow.Date, TimeSpan.Zero);
                    lastModifiedOn = today.Subtract(_self.WorkflowOptions.HistoryTimeSpan);
                }

                // The last argument is true only until a history fetch in this work item has
                // completed, because lastUpdatedWorkflows stays MinValue until then.
                mainManager.GetWorkFlowHistoryV2(correlationId, this, this._self.DynamicsInstance, lastModifiedOn, this.lastUpdatedWorkflows == DateTimeOffset.MinValue);

                this.LogDebug($"{correlationId} end GetWorkflows Logs {sw.Elapsed.TotalMilliseconds} ms");

                // Set only after a successful history fetch, so a failure leaves the previous time
                // in place for Run's five-minute check.
                this.lastUpdatedWorkflows = DateTimeOffset.UtcNow;
            }
            catch (Exception ex)
            {
                this.LogError($"{correlationId} failed GetWorkflows Logs {sw.Elapsed.TotalMilliseconds} ms", ex);
            }
        }

        /// <summary>
        /// Syncs the stored processing steps for this instance with those fetched from CRM. It
        /// inserts unknown ids, updates stored rows whose compared fields differ, and deletes
        /// stored rows whose id CRM no longer returns.
        /// </summary>
        private void MergeProcessingSteps(MainManager mainManager, System.Collections.Generic.IEnumerable<DbProcessingStep> crmProcessingSteps)
        {
            var dbProcessingSteps = mainManager.ProcessingStepDataAccess.SelectAll(this._self.DynamicsInstance);

            foreach (var crmProcessingStep in crmProcessingSteps)
            {
                DbProcessingStep processingStep = dbProcessingSteps.FirstOrDefault(w => w.ProcessingStepId == crmProcessingStep.ProcessingStepId);
                if (processingStep == null)
                {
                    mainManager.ProcessingStepDataAccess.Insert(this._self.DynamicsInstance, crmProcessingStep);
                }
                else
                {
                    // True when every compared field matches; an update is written only when at
                    // least one differs, for example a step renamed in CRM but otherwise
                    // unchanged.
                    var hasCustomProperties = processingStep.Enabled == crmProcessingStep.Enabled
                        && string.Equals(processingStep.Name, crmProcessingStep.Name)
                        && string.Equals(processingStep.Description, crmProcessingStep.Description)
                        && string.Equals(processingStep.SolutionName, crmProcessingStep.SolutionName)
                        && string.Equals(processingStep.Version, crmProcessingStep.Version)
                        && processingStep.CreatedOn == crmProcessingStep.CreatedOn
                        && processingStep.IsAsynchronous == crmProcessingStep.IsAsynchronous
                        && processingStep.SolutionId == crmProcessingStep.SolutionId;

                    if (!hasCustomProperties)
                    {
                        // IsDeleted is cleared on the CRM copy before the update, so the row is
                        // written back as not deleted.
                        crmProcessingStep.IsDeleted = false;
                        mainManager.ProcessingStepDataAccess.Update(this._self.DynamicsInstance, crmProcessingStep);
                    }
                }
            }

            // Iterates the list read before the inserts, so rows inserted above are never deletion
            // candidates.
            foreach (DbProcessingStep oldDbProcessingStep in dbProcessingSteps)
            {
                var crmprocessingStep = crmProcessingSteps.FirstOrDefault(w => oldDbProcessingStep.ProcessingStepId == w.ProcessingStepId);
                if (crmprocessingStep == null)
                {
                    mainManager.ProcessingStepDataAccess.Delete(this._self.DynamicsInstance, oldDbProcessingStep);
                }
            }
        }

        /// <summary>
        /// Same three-way merge as MergeProcessingSteps, keyed on WorkflowId, with its own set of
        /// compared fields.
        /// </summary>
        private void MergeWorkflows(MainManager mainManager, System.Collections.Generic.IEnumerable<DbWorkflow> crmWorkflows)
        {
            var dbWorkflows = mainManager.WorkflowDataAccess.SelectAll(this._self.DynamicsInstance);

            foreach (var crmWorkflow in crmWorkflows)
            {
                DbWorkflow workflow = dbWorkflows.FirstOrDefault(w => w.WorkflowId == crmWorkflow.WorkflowId);
                if (workflow == null)
                {
                    mainManager.WorkflowDataAccess.Insert(this._self.DynamicsInstance, crmWorkflow);
                }
                else
                {
                    var hasCustomProperties = workflow.ActiveWorkflowId == crmWorkflow.ActiveWorkflowId
                        && workflow.State == crmWorkflow.State
                        && string.Equals(workflow.Name, crmWorkflow.Name)
                        && string.Equals(workflow.Description, crmWorkflow.Description)
                        && workflow.Category == crmWorkflow.Category
                        && workflow.CreatedOn == crmWorkflow.CreatedOn;

                    if (!hasCustomProperties)
                    {
                        crmWorkflow.IsDeleted = false;
                        mainManager.WorkflowDataAccess.Update(this._self.DynamicsInstance, crmWorkflow);
                    }
                }
            }

            foreach (DbWorkflow oldDbWorkflow in dbWorkflows)
            {
                var crmworkflow = crmWorkflows.FirstOrDefault(w => oldDbWorkflow.WorkflowId == w.WorkflowId);
                if (crmworkflow == null)
                {
                    mainManager.WorkflowDataAccess.Delete(this._self.DynamicsInstance, oldDbWorkflow);
                }
            }
        }


        /// <summary>
        /// Get SystemUsers and Audit logins, including updating the database.
        /// </summary>
        private void GetUsers(Guid correlationId, Stopwatch sw, MainManager mainManager)
        {
            try
            {
                this.LogDebug($"{correlationId} start GetSystemUsers {sw.Elapsed.TotalMilliseconds} ms");

                var crmSystemUsers = mainManager.GetSystemUsers();
                var dbSystemUsers = mainManager.SystemUsersDataAccess.SelectAll(this._self.DynamicsInstance);

                foreach (var crmSystemUser in crmSystemUsers)
                {
                    var systemUserFromDb = dbSystemUsers.FirstOrDefault(su => su.SystemUserId == crmSystemUser.SystemUserId);

                    if (systemUserFromDb == null)
                    {
                        mainManager.SystemUsersDataAccess.Insert(this._self.DynamicsInstance, crmSystemUser);
                    }
                    else
                    {
                        // Any single differing field triggers an update, written from the CRM copy
                        // with IsDeleted cleared.
                        if (systemUserFromDb.IsDisabled != crmSystemUser.IsDisabled
                            || systemUserFromDb.UserLicenseType != crmSystemUser.UserLicenseType
                            || systemUserFromDb.CALType != crmSystemUser.CALType
                            || systemUserFromDb.AccessMode != crmSystemUser.AccessMode
                            || systemUserFromDb.IsLicensed != crmSystemUser.IsLicensed
                            || systemUserFromDb.FullName != crmSystemUser.FullName
                            || systemUserFromDb.Username != crmSystemUser.Username
                            || systemUserFromDb.CreatedOn != crmSystemUser.CreatedOn)
                        {
                            crmSystemUser.IsDeleted = false;
                            mainManager.SystemUsersDataAccess.Update(this._self.DynamicsInstance, crmSystemUser);
                        }

                    }
                }

                foreach (var oldDbSystemUser in dbSystemUsers)
                {
                    var crmSystemUser = crmSystemUsers.FirstOrDefault(item => oldDbSystemUser.SystemUserId == item.SystemUserId);

                    if (crmSystemUser == null)
                    {
                        mainManager.SystemUsersDataAccess.Delete(this._self.DynamicsInstance, oldDbSystemUser);
                    }
                }

                var systemUsersFromDb = mainManager.SystemUsersDataAccess.SelectAll(this._self.DynamicsInstance);

                this.LogDebug($"{correlationId} end GetSystemUsers {sw.Elapsed.TotalMilliseconds} ms");
                this.LogDebug($"{correlationId} start GetAuditLogUserLogins {sw.Elapsed.TotalMilliseconds} ms");

                DateTimeOffset lastCreatedOn = DateTimeOffset.MinValue;
                
                try 
                {
                    // If reading the newest audit fails, lastCreatedOn stays MinValue and the
                    // login fetch below still runs with it.
                    lastCreatedOn = mainManager.SystemUsersDataAccess.SelectAuditLastCreatedOn(this._self.DynamicsInstance);
                    if (lastCreatedOn == DateTimeOffset.MinValue)
                    {
                        // With no audits stored, the fetch starts HistoryTimeSpan before today's
                        // UTC midnight, the same rule as for workflow history.
                        var today = new DateTimeOffset(DateTimeOffset.UtcNow.Date, TimeSpan.Zero);
                        lastCreatedOn = today.Subtract(_self.InactiveUserOptions.HistoryTimeSpan);
                    }
                }
                catch (Exception ex)
                { 
                    this.LogError($"{correlationId} Failed to get SystemUsersAudits Last CreatedOn. LastCreatedOn: {lastCreatedOn.UtcDateTime}, HistoryTimeSpan: {_self.InactiveUserOptions.HistoryTimeSpan}, {sw.Elapsed.TotalMilliseconds} ms",ex);
                }

                this.LogDebug($"{correlationId} GetAuditLogUserLogins {sw.Elapsed.TotalMilliseconds} ms");

                mainManager.GetCrmSystemUserAudits_Logins(this, this._self.DynamicsInstance, lastCreatedOn);

                this.LogDebug($"{correlationId} end GetAuditLogUserLogins {sw.Elapsed.TotalMilliseconds} ms");

                // Reached only if the user merge and the login audit fetch both succeed.
                _self.AuditLogUserLoginsError = null;
            }
            catch (Exception ex)
            {
                // Failures of either the user merge or the audit fetch land in
                // AuditLogUserLoginsError, following the same first-failure and repeat pattern as
                // workflows.
                if (_self.AuditLogUserLoginsError != null)
                {
                    this.LogError($"{correlationId} failed GetAuditLogUserLogins first time was {_self.AuditLogUserLoginsError.UtcDateTime}, {sw.Elapsed.TotalMilliseconds} ms", ex);
                    _self.AuditLogUserLoginsError.Exception = ex;
                }
                else
                {
                    this.LogWarning($"{correlationId} failed GetAuditLogUserLogins will try again next run, {sw.Elapsed.TotalMilliseconds} ms", ex);
                    _self.AuditLogUserLoginsError = new CrmConnectionError { Exception = ex, UtcDateTime = DateTime.UtcNow };
                }
            }
        }


        private void GetLicenseInformation(Guid correlationId, Stopwatch sw, MainManager mainManager)
        {
            try
            {
                this.LogDebug($"{correlationId} start GetLicenseInformation {sw.Elapsed.TotalMilliseconds} ms");

                var licensingInformation = mainManager.GetLicenseInformation();

                mainManager.DynamicsInstancesDataAccess.UpdateLicense(this._self.DynamicsInstance, licensingInformation.LicenseTypeId, licensingInformation.AvailableCount, licensingInformation.UsingCount, DateTimeOffset.UtcNow);

                // Run reads this field right after the call to decide whether the license refresh
                // counts.
                _self.LicenseInformationError = null;

                this.LogDebug($"{correlationId} end GetLicenseInformation {sw.Elapsed.TotalMilliseconds} ms");
            }
            catch (Exception ex)
            {
                if (_self.LicenseInformationError != null)
                {
                    this.LogError($"{correlationId} failed GetLicenseInformation first time was {_self.LicenseInformationError.UtcDateTime}, {sw.Elapsed.TotalMilliseconds} ms", ex);
                    _self.LicenseInformationError.Exception = ex;
                }
                else
                {
                    this.LogWarning($"{correlationId} failed GetLicenseInformation will try again next run, {sw.Elapsed.TotalMilliseconds} ms", ex);
                    _self.LicenseInformationError = new CrmConnectionError { Exception = ex, UtcDateTime = DateTime.UtcNow };
                }
            }
        }

        /// <summary>
        /// Unlike the other refresh methods, a failure here is only logged and sets no error field.
        /// </summary>
        private void GetVersion(Guid correlationId, Stopwatch sw, MainManager mainManager)
        {
            try
            {
                this.LogDebug($"{correlationId} start GetVersion {sw.Elapsed.TotalMilliseconds} ms");

                var version = mainManager.GetVersion();

                mainManager.DynamicsInstancesDataAccess.UpdateVersion(this._self.DynamicsInstance, version, DateTimeOffset.UtcNow);

                this.LogDebug($"{correlationId} end GetVersion {sw.Elapsed.TotalMilliseconds} ms");
            }
            catch (Exception ex)
            {
                this.LogError("Failed to get version", ex);
            }
        }

        /// <summary>
        /// Applies a changed polling interval: PollingInterval is given in seconds, and the work
        /// item's interval is set from its millisecond conversion.
        /// </summary>
        internal void Update(DynamicsCRMObject service)
        {
            var interval = TimeHelper.SecondsToMilliseconds(service.PollingInterval);

            this.UpdateInterval(interval);
        }
    }
}

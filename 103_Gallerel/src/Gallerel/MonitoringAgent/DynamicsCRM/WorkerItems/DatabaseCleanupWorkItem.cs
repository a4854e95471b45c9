/*
 * Removes aged login-audit and workflow-history rows from the monitor agent database for each
 * configured Dynamics CRM online instance. Run pauses the controller's other work items and builds
 * one user and one workflow-history data access on the shared connection string. For each instance
 * that has a DynamicsInstance, it calls the two cleanup methods with that instance's own retention
 * spans, and resumes the other items after the loop.
 */
namespace Gallerel.MonitoringAgent.DynamicsCRM.WorkerItems
{
    using System;

    using Gallerel.Libraries.Service.Contracts;
    using Gallerel.Libraries.Service.WorkItems.Base;

    using Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data;
    using Gallerel.MonitoringAgent.DynamicsCRM.Models;

    /// <summary>
    /// Handles the cleanup of DynamicsDB, removes old history in both the system users and the workflows.
    /// </summary>
    public class DatabaseCleanupWorkItem : WorkItem
    {
        private ExtendedServiceSettings _settings;
        private SourceManager _sourceManager;
        
        /// <summary>
        /// The settings must be an ExtendedServiceSettings, or the cast below throws
        /// InvalidCastException.
        /// </summary>
        internal DatabaseCleanupWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            this.WorkItemName = nameof(DatabaseCleanupWorkItem);

            this._sourceManager = sourceManager;

            this._settings = (ExtendedServiceSettings)settings;
        }

        /// <summary>
        /// The worker item implementation.
        /// </summary>
        protected override void Run()
        {
            try
            {
                // Other work items are held while rows are deleted; ResumeAllExcept releases them.
                this.workItemController.PauseAllExcept(this, TimeSpan.FromMinutes(5));


                var workflowHistoryDataAccess = new WorkflowHistoryDataAccess(this._settings.MonitorAgentConnectionString);
                var systemUsersDataAccess = new SystemUsersDataAccess(this._settings.MonitorAgentConnectionString);

                foreach (var crmInstance in _settings.DynamicCRMOnlines)
                {
                    // Both data-access calls key on DynamicsInstance, so entries without one are
                    // skipped.
                    if (crmInstance.DynamicsInstance == null)
                    {
                        continue;
                    }

                    // The purge runs whenever any audit is stored; the cleanup call itself removes
                    // only audits older than the retention window.
                    var lastCreatedOn = systemUsersDataAccess.SelectAuditLastCreatedOn(crmInstance.DynamicsInstance);
                    if (lastCreatedOn != DateTimeOffset.MinValue)
                    {
                        systemUsersDataAccess.CleanupAudit(crmInstance.DynamicsInstance, crmInstance.InactiveUserOptions.HistoryTimeSpan);
                    }

                    var lastModifiedOn = workflowHistoryDataAccess.SelectHistoryLastModifiedOn(crmInstance.DynamicsInstance);
                    if (lastModifiedOn != DateTimeOffset.MinValue)
                    {
                        workflowHistoryDataAccess.Cleanup(crmInstance.DynamicsInstance, crmInstance.WorkflowOptions.HistoryTimeSpan);
                    }
                }
            }
            catch
            {
            }

            // The catch above absorbs any exception, so this line is reached even when a cleanup
            // fails part-way.
            this.workItemController.ResumeAllExcept(this);
        }
    }
}

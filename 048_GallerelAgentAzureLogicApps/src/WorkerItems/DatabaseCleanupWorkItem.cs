/*
 * Deletes old workflow run rows from the agent database on a timer. When a connection can be made,
 * it pauses every other work item for up to five minutes, runs two age-based cleanup passes with
 * their own retention settings, and then resumes the others. Any error is logged and not thrown.
 */
using System;
using Gallerel.Agent.AzureLogicApps.DAL.Data;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;

namespace Gallerel.Agent.AzureLogicApps.WorkerItems
{
    public class DatabaseCleanupWorkItem : WorkItem
    {
        private readonly ExtendedServiceSettings _settings;

        internal DatabaseCleanupWorkItem(double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings, null)
        {
            WorkItemName = "DatabaseCleanupWorkItem";
            _settings = (ExtendedServiceSettings)settings;
        }

        protected override void Run()
        {
            // Set to true before the pause call, so the resume at the end also runs if pausing or
            // either cleanup throws.
            var pausedAllOtherWorkItemsSuccessfully = false;

            try
            {
                var workflowRunsDataAccess = new WorkflowRunsDataAccess(_settings.MonitorAgentConnectionString);
                // If the database cannot be reached, nothing is paused, cleaned or logged on this
                // run.
                if (workflowRunsDataAccess.CanConnect)
                {
                    pausedAllOtherWorkItemsSuccessfully = true;

                    workItemController.PauseAllExcept(this, TimeSpan.FromMinutes(5));

                    // Runs with status 12 or 7, and status 1 runs not marked deleted, are kept by this
                    // pass; everything else older than DaysToKeepWorkflowRuns is removed.
                    workflowRunsDataAccess.Cleanup(_settings.DaysToKeepWorkflowRuns, "(([StatusCode] <> 12 AND[StatusCode] <> 1 AND[StatusCode] <> 7) OR([StatusCode] = 1 AND[IsDeleted] = 1))");
                    // This second pass clears the status 7 rows that the first pass kept, using
                    // their own retention in days.
                    workflowRunsDataAccess.Cleanup(_settings.DaysToKeepSuccessfulWorkflowRuns, "[StatusCode] = 7");

                    LogDebug("Database cleanup ran successfully.");
                }
            }
            catch (Exception exc)
            {
                LogError(
                     $"Error during cleanup of database Days To Keep data in agent database. Resource Log days to keep: {_settings.DaysToKeepResourceLogs}, Workflow runs days to keep: {_settings.DaysToKeepWorkflowRuns}",
                     exc);
            }

            // Sits outside the try, so the other work items are resumed after a failure too.
            if (pausedAllOtherWorkItemsSuccessfully) workItemController.ResumeAllExcept(this);
        }
    }
}

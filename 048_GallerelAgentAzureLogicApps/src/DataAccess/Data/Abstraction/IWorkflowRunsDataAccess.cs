using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction
{
    /// <summary>
    /// Data access for workflow runs. It also covers trigger records and index maintenance for a
    /// named table.
    /// </summary>
    public interface IWorkflowRunsDataAccess
    {
        Task InsertAsync(DbWorkflowRun workflowRun);
        Task UpdateAsync(DbWorkflowRun dbWorkflowRun);
        /// <summary>
        /// Applies the same flag value to every id in the list in one call.
        /// </summary>
        Task UpdateIsDeletedAsync(List<Guid> workflowRunIds, bool value);
        Task<int> UpdateIsResubmittedAsync(List<Guid> workflowRunIds, bool value);
        /// <summary>
        /// One call records the whole logging outcome of a run: flag, record count, status and
        /// error message.
        /// </summary>
        Task UpdateIsLoggedAsync(Guid workflowRunId, bool isLogged, int loggedEventHubRecordsCount, LoggingStatus loggingStatus, string loggingErrorMessage);
        /// <summary>
        /// Returns the run after the comment is stored, so callers need no separate select.
        /// </summary>
        Task<DbWorkflowRun> UpdateRunDetailsAsync(Guid workflowRunId, string comment);
        /// <summary>
        /// Scoped by both resource group id and workflow id, not by individual run ids.
        /// </summary>
        Task UpdateIsDeletedByWorkflowAsync(Guid resourceGroupId, Guid workflowId, bool value);

        Task<List<DbWorkflowRun>> SelectByIdsAsync(List<Guid> workflowRunIds);
        /// <summary>
        /// Limited to runs under the given subscription id.
        /// </summary>
        Task<List<DbWorkflowRun>> SelectNotLoggedRecordsAsync(Guid subscriptionId);
        /// <summary>
        /// The retention window is given in days, and statusCodeEquals7 is passed through
        /// unchanged.
        /// </summary>
        Task CleanupAsync(int daysToKeepWorkflowRuns, bool statusCodeEquals7);
        Task<DbWorkflowRun> GetWorkflowRunByFullyQualifiedByAzureNameAndWokflowIdAsync(Guid workflowId, string azureName);

        /// <summary>
        /// Rebuilds indexes for a specific table.
        /// </summary>
        Task<List<DbIndexFragmentation>> RebuildIndexesAsync(string tableName, bool? onlineCapable = null);

        /// <summary>
        /// Rebuilds specific index for a specific table using offline operation.
        /// </summary>
        Task RebuildIndexOfflineAsync(string tableName, string indexName);



        // WorkflowRuns
        /// <summary>
        /// Selects workflow runs for a specific workflow.
        /// </summary>
        /// <param name="workflowId">The ID of the workflow.</param>
        /// <param name="statusCodeIds">The IDs of the status codes.</param>
        /// <param name="isFired">Indicates whether the workflow is fired.</param>
        /// <returns>A list of DbWorkflowRun objects.</returns>
        Task<(List<DbWorkflowRun>, int TotalCount)> SelectWorkflowRunsAsync(Guid workflowId, int numberOfItems, int page,
               List<int> statusCodeIds, bool isFired, DateTime? filterDateTimeFrom = null,
               DateTime? filterDateTimeTo = null, string filterIdentifier = null);

        /// <summary>
        /// Selects workflow runs with status 'Failed' for a specific workflow.
        /// </summary>
        /// <param name="workflowId">The ID of the workflow.</param>
        /// <returns>A list of DbWorkflowRun objects with status 'Failed'.</returns>
        Task<(List<DbWorkflowRun>, int TotalCount)> SelectFailedWorkflowRunsAsync(Guid workflowId, int numberOfItems, int page,
            List<int> statusCodeIds, bool isFired);




        // WorkflowTriggers
        Task UpdateIsDeletedTriggersByWorkflowAsync(Guid resourceGroupId, Guid workflowId, bool value);

        /// <summary>
        /// Selects workflow runs for a specific workflow and category. TRIGGER
        /// </summary>
        Task<(List<DbWorkflowRun>, int TotalCount)> SelectWorkflowTriggersAsync(Guid workflowId, int numberOfItems, int page,
            List<int> statusCodeIds, bool isFired, DateTime? filterDateTimeFrom,
            DateTime? filterDateTimeTo = null, string filterIdentifier = null);

        /// <summary>
        /// Selects workflow runs with status 'Failed' for a specific workflow and category. TRIGGER
        /// </summary>
        Task<(List<DbWorkflowRun>, int TotalCount)> SelectFailedWorkflowTriggersAsync(Guid workflowId, int numberOfItems, int page,
            List<int> statusCodeIds, bool isFired);
    }
}

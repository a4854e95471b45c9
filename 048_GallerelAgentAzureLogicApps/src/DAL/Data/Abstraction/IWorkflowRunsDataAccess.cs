using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;

/// <summary>
/// Represents the published IWorkflowRunsDataAccess contract
/// </summary>
public interface IWorkflowRunsDataAccess
{
    /// <summary>
    /// Insert RunRecord
    /// </summary>
    /// <param name="workflowRun">The workflow run.</param>
    /// <returns>Task.</returns>
    Task InsertAsync(DbWorkflowRun workflowRun);

    /// <summary>
    /// Updates WorkflowRun.
    /// </summary>
    /// <param name="dbWorkflowRun">The database Workflow run.</param>
    /// <returns>System.Threading.Tasks.Task.</returns>
    Task UpdateAsync(DbWorkflowRun dbWorkflowRun);

    /// <summary>
    /// Asynchronously update IsDeleted with List&lt;WorkflowRunIds&gt; identifiers.
    /// </summary>
    /// <param name="workflowRunIds">The workflow run ids.</param>
    /// <param name="value">if set to <c>true</c> [value].</param>
    /// <returns>Task.</returns>
    Task UpdateIsDeletedAsync(List<Guid> workflowRunIds, bool value);

    /// <summary>
    /// Asynchronously update IsResubmitted with List&lt;WorkflowRunIds&gt; identifiers.
    /// </summary>
    /// <param name="workflowRunIds">The workflow run ids.</param>
    /// <param name="value">if set to <c>true</c> [value].</param>
    /// <returns>Task&lt;int&gt;.</returns>
    Task<int> UpdateIsResubmittedAsync(List<Guid> workflowRunIds, bool value);

    /// <summary>
    /// Updates the is logged asynchronous.
    /// </summary>
    /// <param name="workflowRunId">The workflow run identifier.</param>
    /// <param name="isLogged">if set to <c>true</c> [is logged].</param>
    /// <param name="loggedEventHubRecordsCount">The logged event hub records count.</param>
    /// <param name="loggingStatus">The logging status.</param>
    /// <param name="loggingErrorMessage">The logging error message.</param>
    /// <returns>Task.</returns>
    Task UpdateIsLoggedAsync(Guid workflowRunId, bool isLogged, int loggedEventHubRecordsCount, LoggingStatus loggingStatus, string loggingErrorMessage);

    /// <summary>
    /// Updates the run details asynchronous.
    /// </summary>
    /// <param name="workflowRunId">The workflow run identifier.</param>
    /// <param name="comment">The comment.</param>
    /// <returns>Task&lt;DbWorkflowRun&gt;.</returns>
    Task<DbWorkflowRun> UpdateRunDetailsAsync(Guid workflowRunId, string comment);

    /// <summary>
    /// Updates IsDeleted by Workflow.
    /// </summary>
    /// <param name="workflowId">The workflow identifier.</param>
    /// <param name="value">The value.</param>
    /// <returns>System.Threading.Tasks.Task.</returns>
    Task UpdateIsDeletedByWorkflowAsync(Guid workflowId, bool value);

    /// <summary>
    /// Asynchronously selects the by ids.
    /// </summary>
    /// <param name="workflowRunIds">The workflow run ids.</param>
    /// <returns>List&lt;DbWorkflowRun&gt;.</returns>
    Task<List<DbWorkflowRun>> SelectByIdsAsync(List<Guid> workflowRunIds);

    /// <summary>
    /// Count Workflow Runs
    /// </summary>
    /// <param name="workflowId">The workflow identifier.</param>
    /// <param name="filterDateTimeFrom">The filter date time from.</param>
    /// <param name="filterDateTimeTo">The filter date time to.</param>
    /// <param name="statusCodeIds">The status code ids.</param>
    /// <returns>Task&lt;int&gt;.</returns>
    Task<int> CountWorkflowRunsAsync(Guid workflowId, DateTime filterDateTimeFrom, DateTime filterDateTimeTo, List<int> statusCodeIds);

    /// <summary>
    /// Asynchronously selects the not logged records.
    /// </summary>
    /// <param name="subscriptionId">The subscription identifier.</param>
    /// <returns>List&lt;DbWorkflowRun&gt;.</returns>
    Task<List<DbWorkflowRun>> SelectNotLoggedRecordsAsync(Guid subscriptionId);

    /// <summary>
    /// Count by Workflow Identifier
    /// </summary>
    /// <param name="workflowId">The workflow identifier.</param>
    /// <param name="statusCode">The status code.</param>
    /// <returns>Task&lt;int&gt;.</returns>
    Task<int> CountByWorkflowIdAsync(Guid workflowId, int statusCode);

    /// <summary>
    /// Selects WorkflowRuns by Workflow.
    /// </summary>
    /// <param name="workflowId">The workflow identifier.</param>
    /// <param name="statusCode">The status code.</param>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <returns>Task&lt;List&lt;DbWorkflowRun&gt;&gt;.</returns>
    Task<List<DbWorkflowRun>> SelectByWorkflowIdAsync(Guid workflowId, int statusCode, int numberOfItems, int page);

    /// <summary>
    /// Cleanup Database
    /// </summary>
    /// <param name="daysToKeepWorkflowRuns">The days to keep workflow runs.</param>
    /// <param name="filter">The filter.</param>
    /// <returns>System.Threading.Tasks.Task.</returns>
    Task CleanupAsync(int daysToKeepWorkflowRuns, string filter);

    /// <summary>
    /// Asynchronously gets the Workflow run by fully qualified azure identifier.
    /// </summary>
    /// <param name="azureId">The azure identifier.</param>
    /// <returns>Task&lt;DbWorkflowRun&gt;.</returns>
    Task<DbWorkflowRun> GetWorkflowRunByFullyQualifiedAzureIdAsync(string azureId);

    /// <summary>
    /// Select WorkflowRuns by Workflow.
    /// </summary>
    /// <param name="workflowId">The workflow identifier.</param>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filterDateTimeFrom">The filter date time from.</param>
    /// <param name="filterDateTimeTo">The filter date time to.</param>
    /// <param name="statusCodeIds">The status code ids.</param>
    /// <returns>List&lt;DbWorkflowRun&gt;.</returns>
    Task<List<DbWorkflowRun>> SelectWorkflowRunsAsync(Guid workflowId, int numberOfItems, int page, DateTime filterDateTimeFrom, DateTime filterDateTimeTo, List<int> statusCodeIds);
}

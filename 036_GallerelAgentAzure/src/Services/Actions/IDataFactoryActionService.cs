using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service interface for Azure Data Factory action operations with clean typed parameters.
/// Controllers resolve ResourceId â†’ individual typed parameters before calling these methods.
/// </summary>
public interface IDataFactoryActionService
{
    /// <summary>
    /// Runs an Azure Data Factory pipeline.
    /// </summary>
    Task<DataFactoryActionResult> RunPipelineAsync(
        string pipelineName,
        string dataFactoryName,
        string subscriptionId,
        string resourceGroupName,
        string? parameters = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Stops an Azure Data Factory pipeline run.
    /// </summary>
    Task<DataFactoryActionResult> StopPipelineAsync(
        string pipelineName,
        string runId,
        string dataFactoryName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets pipeline execution history.
    /// </summary>
    Task<DataFactoryHistoryResult> GetHistoryAsync(
        string pipelineName,
        string dataFactoryName,
        string subscriptionId,
        string resourceGroupName,
        int page = 1,
        int pageSize = 25,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Reruns an Azure Data Factory pipeline run with optional recovery mode.
    /// </summary>
    Task<DataFactoryActionResult> RerunPipelineAsync(
        string pipelineName,
        string runId,
        string dataFactoryName,
        SubscriptionSettings subscription,
        string resourceGroupName,
        bool isRecoveryMode = false,
        bool startFromFailure = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Ignores all failed pipeline runs up to the specified date.
    /// </summary>
    Task<DataFactoryActionResult> IgnoreFailedRunsAsync(
        string pipelineName,
        string dataFactoryName,
        SubscriptionSettings subscription,
        string resourceGroupName,
        DateTime? clearDateTime = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Saves settings for a specific pipeline, deactivating parent data factory monitoring if applicable.
    /// </summary>
    Task<DataFactoryActionResult> SaveSpecificPipelineAsync(
        string pipelineName,
        string dataFactoryName,
        SubscriptionSettings subscription,
        string resourceGroupName,
        string? lookbackTimeSpan = null,
        DateTime? clearDateTimeUTC = null,
        int? maxExecutionCountWarning = null,
        int? maxExecutionCountError = null,
        int? minExecutionCountWarning = null,
        int? minExecutionCountError = null,
        int? durationWarning = null,
        int? durationError = null,
        string? description = null,
        bool? useGlobalThresholds = null,
        bool? enableRunDurationTolerance = null,
        int? allowedThresholdExceedCount = null,
        string? interimStatusCode = null,
        CancellationToken cancellationToken = default);
        /// <summary>
       /// Evaluates run duration against configured thresholds.
          /// Returns the traffic light icon string (ðŸŸ¢/ðŸŸ /ðŸ”´) or null if no threshold exceeded.
         /// </summary>
          string? GetRunDurationEvaluationStatusIcon(TimeSpan? duration, TimeSpan? warningThreshold, TimeSpan? errorThreshold);
    /// <summary>
    /// Gets the details view model for a Data Factory resource.
    /// </summary>
    Task<object> GetDataFactoryDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the details view model for a pipeline resource.
    /// </summary>
    Task<object> GetPipelineDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the edit view model for a pipeline resource (group settings form).
    /// </summary>
    Task<object> GetPipelineEditViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the history view model for a pipeline resource.
    /// Uses options pattern for run ID filter parameters to keep the method signature clean.
    /// </summary>
    Task<object> GetPipelineHistoryViewModelAsync(
        string resourceName,
        string applicationName,
        int page = 1,
        DataFactoryPipelineHistoryOptions? options = null,
        CancellationToken cancellationToken = default);
}

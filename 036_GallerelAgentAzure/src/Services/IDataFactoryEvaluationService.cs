namespace Gallerel.Agent.Azure.Services;

using DataPipelines.DataFactory.Monitoring.Models;

/// <summary>
/// Defines the contract for evaluating Azure Data Factory pipeline monitoring data.
/// </summary>
public interface IDataFactoryEvaluationService
{
    /// <summary>
    /// Evaluates Azure Data Factory pipeline monitoring data against configured thresholds.
    /// </summary>
    /// <param name="pipelineRunData">The pipeline run monitoring data.</param>
    /// <param name="activityFailureCountWarning">The activity failure count warning threshold.</param>
    /// <param name="activityFailureCountError">The activity failure count error threshold.</param>
    /// <param name="durationWarning">The optional duration warning threshold.</param>
    /// <param name="durationError">The optional duration error threshold.</param>
    /// <param name="clearDateTime">The optional clear date/time. If set in future, returns OK.</param>
    /// <returns>Evaluation result including status, reason, and metrics.</returns>
    DataFactoryPipelineEvaluationResult EvaluatePipeline(
        PipelineRunData pipelineRunData,
        int activityFailureCountWarning,
        int activityFailureCountError,
        TimeSpan? durationWarning = null,
        TimeSpan? durationError = null,
        DateTimeOffset? clearDateTime = null);
}

using Microsoft.Extensions.Logging;

using Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.Processors;

/// <summary>
/// Processes Azure Data Factory pipeline monitoring messages and evaluates health for all pipelines.
/// </summary>
public class DataFactoryPipelineMonitorDataProcessor(
  ICategoryTypeService categoryTypes,
  ILogger<DataFactoryPipelineMonitorDataProcessor> logger)
  : IMonitorProcessor<MonitorUnionType, SourceType>
{
  /// <summary>
  /// Gets the resource collection.
  /// </summary>
  public ResourceCollection Resources { get; } = [];

  /// <summary>
  /// Gets a value indicating whether initial processing is complete.
  /// </summary>
  public bool InitialProsessingComplete { get; private set; }

  /// <summary>
  /// Gets the source type handled by this processor.
  /// </summary>
  public SourceType HandledType => SourceType.MonitoringDataFactoryPipelineRun;

  /// <summary>
  /// Processes the pipeline message and evaluates health.
  /// </summary>
  /// <param name="message">The monitor data.</param>
  /// <param name="token">The cancellation token.</param>
  /// <returns>A completed task.</returns>
  public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
  {
    // Exceptions are logged and swallowed here as well. Pipelines handled earlier in the batch
    // keep their updates.
    try
    {
      var monitoringMessage = message.DataFactoryMonitoringType;

      if (monitoringMessage is null)
      {
        logger.LogWarning("Received message with null DataFactoryMonitoringType");
        return Task.CompletedTask;
      }

      if (monitoringMessage.InitialCollectionComplete)
      {
        InitialProsessingComplete = true;
      }
      else
      {
        foreach (var evaluationData in monitoringMessage.PipelineEvaluations)
        {
          if (evaluationData.Delete)
          {
            // Both the pipeline entry (24) and the failed-runs entry (25) are removed. This holds
            // even if run monitoring was never enabled for the pipeline.
            HandleResourceDeletion(evaluationData);
          }
          else
          {
            // Pipeline resource (CategoryId 24)
            var pipelineAlarm = EvaluatePipeline(evaluationData);
            // The pipeline and failed-runs resources share the same name and application. Only
            // CategoryId tells them apart, so each upsert matches on its own category.
            AddOrUpdate(pipelineAlarm);

            // Failed runs resource (CategoryId 25) - if enabled
            if (evaluationData.PipelineRunsMonitoringIsEnabled)
            {
              var failedRunsAlarm = EvaluateFailedPipelineRuns(evaluationData);
              AddOrUpdateFailedRuns(failedRunsAlarm);
            }
          }
        }
      }
    }
    catch (Exception ex)
    {
      logger.LogError(ex, "Error processing Azure Data Factory pipeline run data - skipping and continuing.");
    }

    return Task.CompletedTask;
  }

  /// <summary>
  /// Evaluates the health of a pipeline and creates a resource.
  /// </summary>
  /// <param name="data">The pipeline evaluation data to evaluate.</param>
  /// <returns>The evaluated resource.</returns>
  public Resource EvaluatePipeline(PipelineEvaluationData data)
  {
    var pipelineCategoryId = 24;

    var resource = new Resource
    {
      Name = data.PipelineName,
      Description = data.Description,
      CategoryId = pipelineCategoryId,
      Application = $"{data.SubscriptionDisplayName}/{data.ResourceGroup}/{data.DataFactoryName}",
      ApplicationDescription = $"{data.SubscriptionDisplayName}/{data.ResourceGroup}/{data.DataFactoryName}",
      StatusCode = ResourceStatusCodeDto.Ok,
      LogText = string.Empty,
      ErrorCode = 0
    };

    // A pipeline with no activities is an Error. That Error then skips every run-count and
    // duration check below.
    if (!data.HasActivities)
    {
      resource.StatusCode = ResourceStatusCodeDto.Error;
      resource.LogText = $"Incomplete/not operational; The {data.PipelineName} pipeline should have at least one Activity";
    }

    if (data.PipelineRunsMonitoringIsEnabled && resource.StatusCode != ResourceStatusCodeDto.Error)
    {
      var runCount = data.Runs.Count;

      // Execution count evaluation
      if (data.MaxExecutionCountError > -1 && runCount > data.MaxExecutionCountError)
      {
        resource.StatusCode = ResourceStatusCodeDto.Error;
        resource.LogText = $"There are too many runs within the monitoring lookback period";
      }
      else if (data.MaxExecutionCountWarning > -1 && runCount > data.MaxExecutionCountWarning)
      {
        resource.StatusCode = ResourceStatusCodeDto.Warning;
        resource.LogText = $"There are too many runs within the monitoring lookback period";
      }
      else if (data.MinExecutionCountError > -1 && runCount < data.MinExecutionCountError)
      {
        // Too few runs only counts once the clear time is more than one lookback period in the
        // past. For example, with a lookback of 60 minutes and a clear time 30 minutes ago, the
        // status stays Ok. A null clear time never raises the status.
        if (data.ClearDateTimeUTC is not null
            &&
            DateTime.UtcNow.AddMinutes(-data.LookbackTimeSpanMinutes) > data.ClearDateTimeUTC)
        {
          resource.StatusCode = ResourceStatusCodeDto.Error;
          resource.LogText = $"There are too few runs within the monitoring lookback period";
        }
      }
      else if (data.MinExecutionCountWarning > -1 && runCount < data.MinExecutionCountWarning)
      {
        if (data.ClearDateTimeUTC is not null
            &&
            DateTime.UtcNow.AddMinutes(-data.LookbackTimeSpanMinutes) > data.ClearDateTimeUTC)
        {
          resource.StatusCode = ResourceStatusCodeDto.Warning;
          resource.LogText = $"There are too few runs within the monitoring lookback period";
        }
      }
      else if (data.EnableRunDurationTolerance && data.AllowedThresholdExceedCount > 0)
      {
        // Duration tolerance check — count runs above the error threshold, or else above the warning threshold.
        var exceedingCount = data.DurationError > -1 ? data.Runs.Count(r => r.Duration is not null && r.Duration.Value.TotalMilliseconds > data.DurationError) : 0;
        // If any run is over the error limit, only those runs are counted; otherwise runs over the
        // warning limit are counted. A limit of -1 is off and counts no run.
        if (exceedingCount == 0 && data.DurationWarning > -1)
        {
          exceedingCount = data.Runs.Count(r => r.Duration is not null && r.Duration.Value.TotalMilliseconds > data.DurationWarning);
        }

        // When between 1 and AllowedThresholdExceedCount runs exceed the limit, the interim status
        // is returned at once. It has no log text, and the duration and in-progress checks are
        // skipped.
        if (exceedingCount > 0 && exceedingCount <= data.AllowedThresholdExceedCount)
        {
          resource.StatusCode = ParseInterimStatusCode(data.InterimStatusCode);
          return resource;
        }
      }

      // Duration evaluation (only if execution count passed and no tolerance applied)
      if (data.DurationError > -1)
      {
        if (data.Runs.Any(r => r.Duration is not null && r.Duration.Value.TotalMilliseconds > data.DurationError))
        {
          resource.StatusCode = ResourceStatusCodeDto.Error;
          resource.LogText = "One or more runs took longer than expected to complete within the monitoring lookback period\r\n";
        }

        // A long in-progress run can still raise the status to Error, even when no finished run
        // exceeded the limit.
        EvaluateInProgressRuns(data, ref resource, data.DurationError, isError: true);
      }

      if (data.DurationWarning > -1 && resource.StatusCode != ResourceStatusCodeDto.Error)
      {
        if (data.Runs.Any(r => r.Duration is not null && r.Duration.Value.TotalMilliseconds > data.DurationWarning))
        {
          resource.StatusCode = ResourceStatusCodeDto.Warning;
          resource.LogText = "One or more runs took longer than expected to complete within the monitoring lookback period";
        }

        // The warning pass runs only while the status is not Error. An in-progress run over the
        // warning limit can overwrite a "too many runs" Warning text.
        EvaluateInProgressRuns(data, ref resource, data.DurationWarning, isError: false);
      }
    }

    return resource;
  }

  /// <summary>
  /// Evaluates in-progress pipeline runs for duration thresholds.
  /// </summary>
  private static void EvaluateInProgressRuns(PipelineEvaluationData data, ref Resource resource, int thresholdMs, bool isError)
  {
    // Runs are sorted by start ascending, so this picks the earliest-started unfinished run. Runs
    // without a start time are skipped.
    var latestInProgressRun = data.Runs
        .Where(r => r.Duration is null && r.RunEnd is null && r.RunStart.HasValue)
        .OrderBy(r => r.RunStart)
        .FirstOrDefault();

    if (latestInProgressRun is not null && latestInProgressRun.RunStart.HasValue)
    {
      var runDuration = (DateTimeOffset.UtcNow - latestInProgressRun.RunStart.Value).TotalMilliseconds;

      if (runDuration > thresholdMs)
      {
        resource.StatusCode = isError ? ResourceStatusCodeDto.Error : ResourceStatusCodeDto.Warning;
        resource.LogText = isError
            ? "Error: The allowed runtime threshold has been surpassed for one or more pipeline runs"
            : "Warning: The allowed runtime threshold has been surpassed for one or more pipeline runs";
      }
    }
  }

  /// <summary>
  /// Evaluates failed pipeline runs and creates a resource.
  /// </summary>
  /// <param name="data">The Data Factory evaluation data.</param>
  /// <returns>The failed runs evaluation resource.</returns>
  private Resource EvaluateFailedPipelineRuns(PipelineEvaluationData data)
  {
    var pipelineFailedRunsCategoryId = 25;

    var resource = new Resource
    {
      Name = data.PipelineName,
      Description = string.Empty,
      CategoryId = pipelineFailedRunsCategoryId,
      Application = $"{data.SubscriptionDisplayName}/{data.ResourceGroup}/{data.DataFactoryName}",
      ApplicationDescription = $"{data.SubscriptionDisplayName}/{data.ResourceGroup}/{data.DataFactoryName}",
      StatusCode = ResourceStatusCodeDto.Ok,
      LogText = string.Empty,
      ErrorCode = 0
    };

    // Status is compared without regard to case. A null status is never counted as failed.
    var failedRuns = data.Runs.Where(r => string.Equals(r.Status, "Failed", StringComparison.OrdinalIgnoreCase)).ToList();

    if (failedRuns.Count > 0)
    {
      resource.StatusCode = ResourceStatusCodeDto.Error;
      resource.LogText = "There is one or more failed pipeline runs within the monitoring lookback period";
    }

    return resource;
  }

  /// <summary>
  /// Parses an interim status code string to a ResourceStatusCodeDto.
  /// </summary>
  private static ResourceStatusCodeDto ParseInterimStatusCode(string interimStatusCode)
  {
    // A null, empty or unknown value maps to Ok. Matching is not case-sensitive.
    if (string.IsNullOrEmpty(interimStatusCode))
    {
      return ResourceStatusCodeDto.Ok;
    }

    return interimStatusCode.ToUpperInvariant() switch
    {
      "ERROR" => ResourceStatusCodeDto.Error,
      "WARNING" => ResourceStatusCodeDto.Warning,
      _ => ResourceStatusCodeDto.Ok
    };
  }

  /// <summary>
  /// Adds or updates a resource in the collection.
  /// </summary>
  /// <param name="resource">The resource to add or update.</param>
  private void AddOrUpdate(Resource resource)
  {
    Predicate<Resource> match = r => r.Name == resource.Name && r.Application == resource.Application && r.CategoryId == 24;
    Resources.AddOrReplace(resource, match);
  }

  /// <summary>
  /// Adds or updates a failed runs resource in the collection.
  /// </summary>
  /// <param name="resource">The resource to add or update.</param>
  private void AddOrUpdateFailedRuns(Resource resource)
  {
    Predicate<Resource> match = r => r.Name == resource.Name && r.Application == resource.Application && r.CategoryId == 25;
    Resources.AddOrReplace(resource, match);
  }

  /// <summary>
  /// Handles deletion of a Data Factory Pipeline.
  /// </summary>
  private void HandleResourceDeletion(PipelineEvaluationData evaluationData)
  {
    var application = $"{evaluationData.SubscriptionDisplayName}/{evaluationData.ResourceGroup}/{evaluationData.DataFactoryName}";

    // Remove Pipeline resource (CategoryId = 24)
    RemoveResource(evaluationData.PipelineName, application, 24);

    // Remove associated Failed Runs resource (CategoryId = 25)
    RemoveResource(evaluationData.PipelineName, application, 25);
  }

  /// <summary>
  /// Removes a resource from the collection by name and category.
  /// </summary>
  private void RemoveResource(string name, string application, int categoryId)
  {
    var removed = Resources.RemoveAll(r => r.Name == name && r.Application == application && r.CategoryId == categoryId);

    if (removed == 0)
    {
      logger.LogWarning("Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion", name, application, categoryId);
    }
    else
    {
      logger.LogDebug("Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources", name, categoryId);
    }
  }
}

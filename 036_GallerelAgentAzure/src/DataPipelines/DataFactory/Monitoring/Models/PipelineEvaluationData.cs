namespace Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.Models;

/// <summary>
/// Represents health evaluation data for a single Azure Data Factory pipeline.
/// </summary>
public class PipelineEvaluationData
{
  /// <summary>
  /// Gets or sets the description.
  /// </summary>
  public string Description { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets a value indicating whether the pipeline has activities.
  /// </summary>
  public bool HasActivities { get; set; } = true;

  /// <summary>
  /// Gets or sets the name of the pipeline.
  /// </summary>
  public required string PipelineName { get; set; }

  /// <summary>
  /// Gets or sets the name of the Data Factory.
  /// </summary>
  public required string DataFactoryName { get; set; }

  /// <summary>
  /// Gets or sets the subscription display name.
  /// </summary>
  public string SubscriptionDisplayName { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the resource group name.
  /// </summary>
  public required string ResourceGroup { get; set; }

  /// <summary>
  /// Gets or sets whether pipeline runs monitoring is enabled.
  /// </summary>
  public bool PipelineRunsMonitoringIsEnabled { get; set; }

  /// <summary>
  /// Gets or sets the run history used for evaluation.
  /// </summary>
  public List<PipelineRunData> Runs { get; set; } = [];

  /// <summary>
  /// Gets or sets the maximum execution count for error.
  /// </summary>
  public int MaxExecutionCountError { get; set; } = -1;

  /// <summary>
  /// Gets or sets the maximum execution count for warning.
  /// </summary>
  public int MaxExecutionCountWarning { get; set; } = -1;

  /// <summary>
  /// Gets or sets the minimum execution count for error.
  /// </summary>
  public int MinExecutionCountError { get; set; } = -1;

  /// <summary>
  /// Gets or sets the minimum execution count for warning.
  /// </summary>
  public int MinExecutionCountWarning { get; set; } = -1;

  /// <summary>
  /// Gets or sets the duration threshold for error in milliseconds.
  /// </summary>
  public int DurationError { get; set; } = -1;

  /// <summary>
  /// Gets or sets the duration threshold for warning in milliseconds.
  /// </summary>
  public int DurationWarning { get; set; } = -1;

  /// <summary>
  /// Gets or sets whether run duration tolerance is enabled.
  /// </summary>
  public bool EnableRunDurationTolerance { get; set; }

  /// <summary>
  /// Gets or sets the allowed threshold exceed count.
  /// </summary>
  public int AllowedThresholdExceedCount { get; set; }

  /// <summary>
  /// Gets or sets the interim status code during tolerance period.
  /// </summary>
  public string InterimStatusCode { get; set; } = string.Empty;

  /// <summary>
  /// Gets or sets the clear date time in UTC.
  /// </summary>
  public DateTime? ClearDateTimeUTC { get; set; }

  /// <summary>
  /// Gets or sets the lookback time span in minutes.
  /// </summary>
  public int LookbackTimeSpanMinutes { get; set; }

  /// <summary>
  /// Gets or sets the delete flag indicating if this resource should be removed.
  /// </summary>
  public bool Delete { get; set; }
}

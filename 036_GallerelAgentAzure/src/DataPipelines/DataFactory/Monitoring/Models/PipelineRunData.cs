namespace Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.Models;

/// <summary>
/// Represents health evaluation data for an Azure Data Factory pipeline run.
/// </summary>
public class PipelineRunData
{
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
  /// Gets or sets the run ID.
  /// </summary>
  public string? RunId { get; set; }

  /// <summary>
  /// Gets or sets the status.
  /// </summary>
  public string? Status { get; set; }

  /// <summary>
  /// Gets or sets the run start datetime.
  /// </summary>
  public DateTimeOffset? RunStart { get; set; }

  /// <summary>
  /// Gets or sets the run end datetime.
  /// </summary>
  public DateTimeOffset? RunEnd { get; set; }

  /// <summary>
  /// Gets or sets the duration.
  /// </summary>
  public TimeSpan? Duration { get; set; }

  /// <summary>
  /// Gets or sets the error message.
  /// </summary>
  public string? ErrorMessage { get; set; }

  /// <summary>
  /// Gets or sets the number of activities.
  /// </summary>
  public int ActivityCount { get; set; }

  /// <summary>
  /// Gets or sets the number of succeeded activities.
  /// </summary>
  public int SucceededActivityCount { get; set; }

  /// <summary>
  /// Gets or sets the number of failed activities.
  /// </summary>
  public int FailedActivityCount { get; set; }

  /// <summary>
  /// Gets or sets the run trigger type.
  /// </summary>
  public string? TriggerType { get; set; }

  /// <summary>
  /// Gets or sets the run trigger name.
  /// </summary>
  public string? TriggerName { get; set; }
}

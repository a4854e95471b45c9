namespace Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.Models;

/// <summary>
/// Represents health evaluation data for a single Azure Data Factory.
/// </summary>
public class DataFactoryData
{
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
  /// Gets or sets the subscription ID.
  /// </summary>
  public string? SubscriptionId { get; set; }

  /// <summary>
  /// Gets or sets the resource ID.
  /// </summary>
  public string? ResourceId { get; set; }

  /// <summary>
  /// Gets or sets the provisioning state.
  /// </summary>
  public string? ProvisioningState { get; set; }

  /// <summary>
  /// Gets or sets the factory version.
  /// </summary>
  public string? Version { get; set; }

  /// <summary>
  /// Gets or sets the location.
  /// </summary>
  public string? Location { get; set; }

  /// <summary>
  /// Gets or sets the creation timestamp.
  /// </summary>
  public DateTimeOffset? CreatedOn { get; set; }

  /// <summary>
  /// Gets or sets the number of pipelines configured in this factory.
  /// </summary>
  public int PipelineCount { get; set; }

  /// <summary>
  /// Gets or sets the number of integration runtimes configured in this factory.
  /// </summary>
  public int IntegrationRuntimeCount { get; set; }

  /// <summary>
  /// Gets or sets the number of linked services configured in this factory.
  /// </summary>
  public int LinkedServiceCount { get; set; }

  /// <summary>
  /// Gets or sets the number of datasets configured in this factory.
  /// </summary>
  public int DatasetCount { get; set; }

  /// <summary>
  /// Gets or sets the number of triggers configured in this factory.
  /// </summary>
  public int TriggerCount { get; set; }

  /// <summary>
  /// Gets or sets the delete flag indicating if this resource should be removed.
  /// </summary>
  public bool Delete { get; set; }
}

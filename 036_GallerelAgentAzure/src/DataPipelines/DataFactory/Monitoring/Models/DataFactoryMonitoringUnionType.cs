namespace Gallerel.Agent.Azure.DataPipelines.DataFactory.Monitoring.Models;

public class DataFactoryMonitoringUnionType
{
  // Initial collection complete flag
  public bool InitialCollectionComplete { get; set; }

  // Lists of monitoring data types
  public List<DataFactoryData> DataFactories { get; set; } = [];
  /// <summary>
  /// Neither processor reads this list; they read DataFactories and PipelineEvaluations.
  /// </summary>
  public List<PipelineRunData> Pipelines { get; set; } = [];

  public List<PipelineEvaluationData> PipelineEvaluations { get; set; } = [];
}

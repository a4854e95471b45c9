namespace Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Models;

/// <summary>
/// Aggregate container model for all Azure App Services monitoring data collected by the monitoring provider.
/// </summary>
public class AppServicesMonitoringUnionType
{
    /// <summary>
    /// Flag to indicate that initial collection is complete and the agent can start processing data.
    /// </summary>
    public bool InitialCollectionComplete { get; set; } = false;

    /// <summary>
    /// Collection of triggered WebJob monitoring data.
    /// </summary>
    public List<WebJobTriggeredMonitoringData> TriggeredWebJobs { get; set; } = [];

    /// <summary>
    /// Collection of continuous WebJob monitoring data.
    /// </summary>
    public List<WebJobContinuousMonitoringData> ContinuousWebJobs { get; set; } = [];

    /// <summary>
    /// Collection of Web App monitoring data.
    /// </summary>
    public List<WebAppMonitoringData> WebApps { get; set; } = [];

    /// <summary>
    /// Collection of Function App monitoring data.
    /// </summary>
    public List<FunctionAppMonitoringData> FunctionApps { get; set; } = [];
}

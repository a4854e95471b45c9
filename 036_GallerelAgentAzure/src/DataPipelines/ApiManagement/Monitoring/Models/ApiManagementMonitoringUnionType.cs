namespace Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring.Models;

/// <summary>
///     Union type holding all API Management monitoring data collected from Azure.
/// </summary>
public class ApiManagementMonitoringUnionType
{
    /// <summary>
    ///     Set to true after the initial collection pass completes, unblocking the agent startup.
    /// </summary>
    public bool InitialCollectionComplete { get; set; }

    /// <summary>
    /// Each list may mix live entries and Delete-flagged entries; the processor handles each entry
    /// by its Delete flag, so an empty list leaves existing resources untouched.
    /// </summary>
    public List<ApiManagementServiceData> Services { get; set; } = [];
    public List<ApiData> Apis { get; set; } = [];
    public List<LoggerData> Loggers { get; set; } = [];
    public List<ApiManagementCertificateData> Certificates { get; set; } = [];
    public List<NetworkStatusData> NetworkStatuses { get; set; } = [];
}

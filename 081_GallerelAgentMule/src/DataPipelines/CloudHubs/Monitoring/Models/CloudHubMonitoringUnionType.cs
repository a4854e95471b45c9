using Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring.Models;

namespace Gallerel.Agent.Mule.DataPipelines.CloudHubs.Monitoring.Models;

/// <summary>
/// Per-environment CloudHub payload; the InitialCollectionComplete and IsDelete flags reuse it for
/// control and deletion messages.
/// </summary>
public class CloudHubMonitoringUnionType
{
    public string MuleName { get; set; }

    public string Environment { get; set; }

    public bool IsCloudhub20 { get; set; }

    // List of deployed applications
    public List<CloudHubApplicationData> Applications { get; set; } = [];

    public bool InitialCollectionComplete { get; set; } = false;

    /// <summary>
    /// On deletion messages, MuleName holds the full resource name, matched together with
    /// CategoryType and ApplicationName.
    /// </summary>
    public bool IsDelete { get; set; }

    public string CategoryType { get; set; }

    public string ApplicationName { get; set; }

    /// <summary>
    /// Indicates whether an error occurred while collecting data from the Mule environment
    /// </summary>
    public bool HasCollectionError { get; set; } = false;

    /// <summary>
    /// Error message if data collection failed
    /// </summary>
    public string? CollectionErrorMessage { get; set; }
}

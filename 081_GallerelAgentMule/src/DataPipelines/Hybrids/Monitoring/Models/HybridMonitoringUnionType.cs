namespace Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring.Models;

/// <summary>
/// Message payload for one hybrid environment; the InitialCollectionComplete and IsDelete flags
/// turn it into a control or deletion message instead of a data snapshot.
/// </summary>
public class HybridMonitoringUnionType
{
    public string MuleName { get; set; }

    public string Environment { get; set; }

    // List of deployed applications
    public List<HybridApplicationData> Applications { get; set; } = [];

    public List<Gallerel.Agent.Mule.Models.Hybrid.HybridsServer> Servers { get; set; } = [];

    public bool InitialCollectionComplete { get; set; } = false;

    /// <summary>
    /// When set, the message asks for one resource to be removed; CategoryType and ApplicationName
    /// then identify which one.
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

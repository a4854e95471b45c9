namespace Gallerel.Agent.Mule.DataPipelines.Mule.Monitoring.Models;

/// <summary>
/// One message type serves three uses: a full status snapshot, a delete request, or the
/// initial-collection-complete marker.
/// </summary>
public class MuleMonitoringUnionType
{
    /// <summary>
    /// Mule Host Name.
    /// </summary>
    public string? MuleName { get; set; }

    /// <summary>
    /// Mule Category Type.
    /// </summary>
    public string? CategoryType { get; set; }

    /// <summary>
    /// Mule Applications.
    /// </summary>
    public List<MuleApplicationData> Applications { get; set; } = [];
    /// <summary>
    /// Mule Application.
    /// </summary>
    public string? ApplicationName { get; set; }

    /// <summary>
    /// Has Collection Error.
    /// </summary>
    public bool HasCollectionError { get; set; }

    /// <summary>
    /// Collection Error Message.
    /// </summary>
    public string? CollectionErrorMessage { get; set; }

    /// <summary>
    /// Initial Data Collection was Complete.
    /// </summary>
    public bool InitialCollectionComplete { get; set; }
    /// <summary>
    /// Indicates that this is a delete request.
    /// </summary>
    public bool IsDelete { get; set; }
}

namespace Gallerel.Agent.Boomi.Models.ViewModels;

/// <summary>
/// View model for displaying Boomi molecule details in modals
/// </summary>
public class MoleculeDetailsViewModel
{
    /// <summary>
    /// Molecule ID
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Molecule name
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Current molecule status (ONLINE OFFLINE WARNING etc.)
    /// </summary>
    public string Status { get; set; } = "UNKNOWN";

    /// <summary>
    /// Host name where molecule is installed
    /// </summary>
    public string HostName { get; set; } = string.Empty;

    /// <summary>
    /// Date when molecule was installed
    /// </summary>
    public string DateInstalled { get; set; } = string.Empty;

    /// <summary>
    /// Current version of the molecule
    /// </summary>
    public string CurrentVersion { get; set; } = string.Empty;

    /// <summary>
    /// Environment the molecule is connected to
    /// </summary>
    public string Environment { get; set; } = "No environment";

    /// <summary>
    /// Cluster nodes information (if molecule is clustered)
    /// </summary>
    public List<MoleculeNodeViewModel> Nodes { get; set; } = new();

    /// <summary>
    /// Gets the CSS class for the status badge
    /// </summary>
    public string StatusBadgeClass => Status.ToLower() switch
    {
        "online" => "badge-success",
        "offline" => "badge-danger",
        "warning" => "badge-warning",
        "unknown" => "badge-primary",
        _ => "badge-secondary"
    };

    /// <summary>
    /// Gets a value indicating whether the molecule has cluster nodes
    /// </summary>
    public bool HasNodes => Nodes != null && Nodes.Count > 0;

    /// <summary>
    /// Gets the number of cluster nodes
    /// </summary>
    public int NodesCount => Nodes?.Count ?? 0;
}

/// <summary>
/// Represents a cluster node in molecule details view
/// </summary>
public class MoleculeNodeViewModel
{
    /// <summary>
    /// Node ID
    /// </summary>
    public string NodeId { get; set; } = string.Empty;

    /// <summary>
    /// Host name of the node
    /// </summary>
    public string HostName { get; set; } = string.Empty;

    /// <summary>
    /// Node status (ONLINE, OFFLINE, etc.)
    /// </summary>
    public string Status { get; set; } = "UNKNOWN";

    /// <summary>
    /// Cluster problem description (if any)
    /// </summary>
    public string ClusterProblem { get; set; } = string.Empty;

    /// <summary>
    /// Gets the CSS class for the node status badge
    /// </summary>
    public string StatusBadgeClass => Status.ToLower() switch
    {
        "online" => "badge-success",
        "offline" => "badge-danger",
        "warning" => "badge-warning",
        _ => "badge-secondary"
    };

    /// <summary>
    /// Gets a value indicating whether the node has a cluster problem
    /// </summary>
    public bool HasClusterProblem => !string.IsNullOrEmpty(ClusterProblem);
}
